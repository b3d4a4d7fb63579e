/*
 * Builds a Tomcat Context descriptor, a root Context element with docBase, path and unpackWAR
 * attributes and a list of Environment children, and writes it as indented UTF-8 XML. Save(string)
 * opens the file and hands the stream to Save(Stream), which does all of the serialization.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
namespace Belveza.Management.Tomcat
{

    [XmlRoot("Context")]
    public class TomcatContextDescriptor
    {
        #region public properties
        [XmlAttribute("docBase")]
        public string DocBase { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("unpackWAR")]
        public bool UnpackWAR { get; set; }

        /// <summary>
        /// Each entry is written as a separate Environment child element directly under Context,
        /// with no wrapping list element; the list starts empty, so an empty list writes no
        /// children.
        /// </summary>
        [XmlElement("Environment")]
        public List<TomcatContextEnv> Enviroment { get; set; } = new List<TomcatContextEnv>();
        #endregion
        #region public methods

        public void Save(string fileName)
        {
            // FileMode.Create replaces any existing file at fileName, so an earlier descriptor
            // there is overwritten.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                Save(fs);
            }
        }
        public void Save(Stream stm )
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xmlns:xsi and xmlns:xsd declarations to the root element.
            ns.Add(string.Empty, string.Empty);

            XmlSerializer xml = new XmlSerializer(typeof(TomcatContextDescriptor), new XmlRootAttribute("Context"));

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;

            XmlWriter writer = XmlWriter.Create(stm, settings);


            // The declaration is written by hand so that it carries standalone="no", which the
            // writer settings alone do not set.
            writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"");

            xml.Serialize(writer, this, ns);
            // Flush pushes buffered output into stm before returning, because the caller may close
            // the stream right after this call.
            writer.Flush();


        }
        #endregion
    }
    #region public classes
    /// <summary>
    /// One Environment entry of a context; if Type and Override are not set, the entry is a string
    /// value that does not allow an override.
    /// </summary>
    public class TomcatContextEnv
    {
        #region public properies
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("override")]
        public bool Override { get; set; } = false;

        [XmlAttribute("type")]
        public string Type { get; set; } = "java.lang.String";
        #endregion

    }
    #endregion
}
