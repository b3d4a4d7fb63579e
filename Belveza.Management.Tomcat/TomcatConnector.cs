/*
 * Describes one Tomcat connector element, with each public property mapped by XmlSerializer
 * attributes to an XML attribute of the same spelling. Several properties carry the values a
 * connector gets when nothing else is set: port 8080, protocol HTTP/1.1, URI encoding UTF-8, debug
 * 0, and tracing and SSL off. NewPort and IsAJP are marked XmlIgnore, so they live only on the
 * object and are never read from or written to XML.
 */
using System;
using System.Xml.Serialization;

namespace Belveza.Management.Tomcat
{
    public class TomcatConnector : TomcatXmlElement<TomcatConnector>
    {

        /// <summary>
        /// Backing store for NewPort, the only state here that is kept out of serialization; null
        /// means no new port was given.
        /// </summary>
        int? m_newPort = null;
        #region public properties

        [XmlAttribute("acceptCount")]
        public int? AcceptCount { get; set; }

        [XmlAttribute("allowTrace")]
        public bool AllowTrace { get; set; } = false;

        [XmlAttribute("asyncTimeout")]
        public int? AsyncTimeout { get; set; }


        [XmlAttribute("compression")]
        public string Compression { get; set; }

        [XmlAttribute("compressionMinSize")]
        public int? CompressionMinSize { get; set; }


        [XmlAttribute("compressableMimeType")]
        public string CompressableMimeType { get; set; }


        [XmlAttribute("enableLookups")]
        public bool? EnableLookups { get; set; }

        [XmlAttribute("debug")]
        public int Debug { get; set; } = 0;

        [XmlAttribute("keyAlias")]
        public string KeyAlias { get; set; }


        [XmlAttribute("keystoreFile")]
        public string KeystoreFile { get; set; }

        [XmlAttribute("keystorePass")]
        public string KeystorePass { get; set; }

        [XmlAttribute("keystoreType")]
        public string KeystoreType { get; set; }

        [XmlAttribute("maxHeaderCount")]
        public int? MaxHeaderCount { get; set; }

        [XmlAttribute("maxConnections")]
        public int? MaxConnections { get; set; }

        [XmlAttribute("minSpareThreads")]
        public int? MinSpareThreads { get; set; }

        [XmlAttribute("maxThreads")]
        public int? MaxThreads { get; set; }

        /// <summary>
        /// Excluded from XML, so a value set here exists only in memory and is lost on a serialize
        /// and deserialize round trip.
        /// </summary>
        [XmlIgnore()]
        public int? NewPort { get => m_newPort; set => m_newPort = value; }

        [XmlAttribute("port")]
        public int Port { get; set; } = 8080;

        [XmlAttribute("protocol")]
        public string Protocol { get; set; } = "HTTP/1.1";


        [XmlAttribute("proxyName")]
        public string ProxyName { get; set; }

        [XmlAttribute("proxyPort")]
        public int? ProxyPort { get; set; }

        [XmlAttribute("redirectPort")]
        public int? RedirectPort { get; set; }

        [XmlAttribute("scheme")]
        public string Scheme { get; set; }

        [XmlAttribute("secure")]
        public bool? Secure { get; set; }


        [XmlAttribute("secret")]
        public string Secret { get; set; }

        [XmlAttribute("SSLEnabled")]
        public bool SSLEnabled { get; set; } = false;


        /// <summary>
        /// Derived from Protocol and never stored, so XmlIgnore keeps the serializer from treating
        /// it as an attribute.
        /// </summary>
        [XmlIgnore()]
        public bool IsAJP {
            get
            {
                // Case-insensitive prefix test: "AJP/1.3" or "ajp/1.3" gives true, "HTTP/1.1"
                // gives false, and a null or empty Protocol gives false without calling ToUpper.
                return !string.IsNullOrEmpty(Protocol) && Protocol.ToUpper().StartsWith("AJP");
            }
        }

        [XmlAttribute("URIEncoding")]
        public string URIEncoding { get; set; } = "UTF-8";
        #endregion
    }
}
