using Belveza.Security;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// A named JDBC data source.
    /// </summary>
    public class DataSource
    {
        public string Name { get; set; }

        public string JdbcUrl { get; set; }

        public string Database { get; set; }

        public string UserName { get; set; }

        [XmlIgnore]
        public string Password { get; set; }

        /// <summary>
        /// Password as stored in server.xml: encrypted (a plain one is read as is).
        /// </summary>
        [XmlElement("Password")]
        public string StoredPassword
        {
            get { return Password == null ? null : Utils.EncryptPassword(Password); }
            set { Password = Utils.IsEncrypted(value) ? Utils.DecryptPassword(value) : value; }
        }
    }

    /// <summary>
    /// The data sources of a <see cref="ServerConfig"/>.
    /// </summary>
    public class DataSources : List<DataSource>
    {
        /// <summary>
        /// The data source of that name (ignoring case), or null.
        /// </summary>
        public DataSource GetByName(string name)
        {
            return Find(d => String.Compare(d.Name, name, true) == 0);
        }
    }
}
