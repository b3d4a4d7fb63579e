using Belveza.Security;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// A repository the server files documents into.
    /// </summary>
    public abstract class RepositoryBase
    {
        public string AliasName { get; set; }

        public string EndPointURL { get; set; }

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
    /// An ELO repository (index server URL).
    /// </summary>
    public class Repository : RepositoryBase
    {
    }

    /// <summary>
    /// A SAP repository, answering also to the aliases of its comma list SAPRepositories.
    /// </summary>
    public class SAPRepository : RepositoryBase
    {
        public string SAPRepositories { get; set; }
    }
}
