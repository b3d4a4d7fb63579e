using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// A tree of link categories, read from an XML file embedded in this assembly
    /// (&lt;Links&gt;&lt;Category Id=".." Name=".."&gt;&lt;Url Name=".." Web=".." File=".."/&gt;...&lt;/Category&gt;&lt;/Links&gt;).
    /// </summary>
    [XmlRoot("Links")]
    public class LinkFile
    {
        [XmlElement("Category")]
        public List<LinkCategory> Categories { get; } = new List<LinkCategory>();

        /// <summary>
        /// Reads the embedded resource of that name.
        /// </summary>
        public static LinkFile FromResource(string name)
        {
            using (Stream s = typeof(LinkFile).Assembly.GetManifestResourceStream(name))
            {
                return (LinkFile)new XmlSerializer(typeof(LinkFile)).Deserialize(s);
            }
        }

        /// <summary>
        /// The category with that id, searched through the whole tree, or null.
        /// </summary>
        public LinkCategory GetCategoryById(string id)
        {
            return LinkCategory.Find(Categories, id);
        }
    }

    public class LinkCategory
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Category")]
        public List<LinkCategory> Categories { get; } = new List<LinkCategory>();

        [XmlElement("Url")]
        public List<LinkURL> Urls { get; } = new List<LinkURL>();

        internal static LinkCategory Find(List<LinkCategory> categories, string id)
        {
            foreach (LinkCategory c in categories)
            {
                LinkCategory found = c.Id == id ? c : Find(c.Categories, id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>
    /// A link: a web page and/or a file to download.
    /// </summary>
    public class LinkURL
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Web { get; set; }

        [XmlAttribute]
        public string File { get; set; }

        public bool HasWeb { get { return !String.IsNullOrEmpty(Web); } }

        public bool HasFile { get { return !String.IsNullOrEmpty(File); } }
    }
}
