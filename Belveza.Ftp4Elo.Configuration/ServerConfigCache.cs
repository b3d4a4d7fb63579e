using System.IO;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The configuration program's cache file (configcache.xml) beside server.xml.
    /// </summary>
    public class ServerConfigCache
    {
        private static readonly XmlSerializer m_serializer = new XmlSerializer(typeof(ServerConfigCache));

        public ServerConfigCache()
        {
        }

        /// <summary>
        /// An empty cache bound to a file.
        /// </summary>
        public ServerConfigCache(string fileName)
        {
            FileName = fileName;
        }

        [XmlIgnore]
        public string FileName { get; set; }

        public static ServerConfigCache FromFile(string fileName)
        {
            using (Stream s = File.OpenRead(fileName))
            {
                ServerConfigCache c = (ServerConfigCache)m_serializer.Deserialize(s);
                c.FileName = fileName;
                return c;
            }
        }
    }
}
