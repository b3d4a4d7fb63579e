using Belveza.Security;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// Something an import job does.
    /// </summary>
    [XmlInclude(typeof(EWSDownloadAction))]
    public abstract class Action
    {
    }

    /// <summary>
    /// Downloads the mails of an Exchange mailbox folder into the job's folder.
    /// </summary>
    public class EWSDownloadAction : Action
    {
        public string EWSUrl { get; set; }

        public string TenantId { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string UserName { get; set; }

        public string UserDomain { get; set; }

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

        public string Mailbox { get; set; }

        public bool Impersonate { get; set; }

        public string SearchFolder { get; set; }

        public bool Recursive { get; set; }

        public string MoveFolder { get; set; }

        public int? MaxItems { get; set; }

        public bool Attachments { get; set; }

        public bool MetaFiles { get; set; }

        public bool WriteSignalFiles { get; set; }

        public bool TagMails { get; set; }

        public string LogFile { get; set; }
    }
}
