using System.IO;
using Belveza.ECM.Formats.Xml;
using Microsoft.Exchange.WebServices.Data;

namespace Belveza.Runtime.Wrappers.ExchangeWS.ExportImport
{
    /// <summary>
    /// Writes mails as .eml files into the session's target directory, with meta files if the config asks for them.
    /// </summary>
    public class EWSMailExporter
    {
        private EWSMailDownloadSession m_session;

        internal EWSMailExporter(EWSMailDownloadSession session)
        {
            m_session = session;
        }

        /// <summary>
        /// Writes the mail as "&lt;guid&gt;.eml" (or fileName) and, with meta files on, "&lt;name&gt;.xml" beside it: a meta
        /// document with the subject as short name, the received date, and the keys Subject, From, To, Date, Folder, Mailbox.
        /// </summary>
        /// <param name="folderPath">the mail's folder, e.g. "\Inbox\Projects"</param>
        /// <param name="fileName">the .eml's name, or null</param>
        /// <param name="folderTotalCount">the number of mails in the folder (the caller's progress; not written)</param>
        /// <param name="mailbox">the mailbox's address</param>
        /// <returns>the .eml's path</returns>
        public string ProcessEmailMessage(EmailMessage msg, string folderPath, string fileName, int folderTotalCount, string mailbox)
        {
            XMLMetaDocument doc = new XMLMetaDocument();
            doc.EnsureGuid();
            doc.FileName = fileName ?? doc.Guid + ".eml";
            string emlFile = Path.Combine(m_session.m_config.m_targetDir, doc.FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(emlFile));
            m_session.m_client.SaveAsEml(msg, emlFile);

            if (m_session.m_config.m_writeMetaFiles)
            {
                doc.ShortName = msg.Subject;
                doc.Date = msg.DateTimeReceived;
                doc.SetMetaKey("Subject", msg.Subject);
                doc.SetMetaKey("From", msg.From?.Address);
                doc.SetMetaKey("To", msg.DisplayTo);
                doc.SetMetaKey("Date", msg.DateTimeReceived);
                doc.SetMetaKey("Folder", folderPath);
                doc.SetMetaKey("Mailbox", mailbox);
                doc.Save(Path.ChangeExtension(emlFile, ".xml"));
            }
            return emlFile;
        }
    }
}
