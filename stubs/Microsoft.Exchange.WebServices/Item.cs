// Stand-in for the EWS Managed API's items (Item, EmailMessage): an item is an .eml file of the local mailbox
// tree (see ExchangeService), read and written with MimeKit; sending stores the mail in the Sent Items folder
// and delivers it to the Inbox of each recipient whose mailbox is under the same root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Item
    {
        private readonly Dictionary<int, object> m_extendedProperties = new Dictionary<int, object>();

        internal Item(ExchangeService service)
        {
            Service = service;
        }

        internal ExchangeService Service { get; }

        /// <summary>
        /// The item's path below the mailbox root; null until it is stored.
        /// </summary>
        internal string UniqueId { get; set; }

        public string Subject { get; set; }

        public MessageBody Body { get; set; }

        public MimeContent MimeContent { get; set; }

        public bool HasAttachments { get; internal set; }

        /// <summary>
        /// Reads the item's .eml into MimeContent.
        /// </summary>
        public void Load(PropertySet propertySet)
        {
            MimeContent = new MimeContent("UTF-8", File.ReadAllBytes(ExchangeService.FullPath(UniqueId)));
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            m_extendedProperties[extendedPropertyDefinition.Tag] = value;
        }

        /// <summary>
        /// Stores the item (its MimeContent, else a mail made of its properties) in the folder; PR_MESSAGE_FLAGS
        /// (0x0E07), when set, become its flags.
        /// </summary>
        public void Save(FolderId parentFolderId)
        {
            m_extendedProperties.TryGetValue(0x0E07, out object flags);
            Service.Store(parentFolderId, MimeContent?.Content ?? ToMime(), Convert.ToInt32(flags));
        }

        internal virtual byte[] ToMime()
        {
            throw new NotSupportedException("Only mails can be stored.");
        }
    }

    public class EmailMessage : Item
    {
        private readonly List<string> m_attachments = new List<string>();

        public EmailMessage(ExchangeService service) : base(service)
        {
            Attachments = new AttachmentCollection(m_attachments);
        }

        public EmailAddress From { get; set; }

        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();

        public EmailAddressCollection CcRecipients { get; } = new EmailAddressCollection();

        public EmailAddressCollection BccRecipients { get; } = new EmailAddressCollection();

        public AttachmentCollection Attachments { get; }

        /// <summary>
        /// The To recipients' names (or addresses), separated by "; ".
        /// </summary>
        public string DisplayTo { get; private set; }

        public DateTime DateTimeReceived { get; private set; }

        public bool IsRead { get; private set; }

        /// <summary>
        /// Reads a stored mail's properties from its .eml; flags are the folder's index.
        /// </summary>
        internal static EmailMessage Load(ExchangeService service, string id, Dictionary<string, int> flags)
        {
            MimeMessage m = MimeMessage.Load(ExchangeService.FullPath(id));
            EmailMessage msg = new EmailMessage(service) { UniqueId = id, Subject = m.Subject, DateTimeReceived = m.Date.LocalDateTime };
            MailboxAddress from = m.From.Mailboxes.FirstOrDefault();
            msg.From = from == null ? null : new EmailAddress(from.Name, from.Address, "SMTP");
            msg.ToRecipients.AddRange(m.To.Mailboxes.Select(a => new EmailAddress(a.Name, a.Address, "SMTP")));
            msg.CcRecipients.AddRange(m.Cc.Mailboxes.Select(a => new EmailAddress(a.Name, a.Address, "SMTP")));
            msg.DisplayTo = string.Join("; ", m.To.Mailboxes.Select(a => string.IsNullOrEmpty(a.Name) ? a.Address : a.Name));
            msg.HasAttachments = m.Attachments.Any();
            msg.IsRead = flags.TryGetValue(Path.GetFileName(id), out int f) && (f & 1) != 0;
            return msg;
        }

        /// <summary>
        /// The mail as MIME: From (else the logged-on mailbox), recipients, subject, HTML body, attached files.
        /// </summary>
        internal override byte[] ToMime()
        {
            MimeMessage m = new MimeMessage();
            m.From.Add(MailboxAddress.Parse(From?.Address ?? Service.MailboxName(null)));
            m.To.AddRange(ToRecipients.Select(a => MailboxAddress.Parse(a.Address)));
            m.Cc.AddRange(CcRecipients.Select(a => MailboxAddress.Parse(a.Address)));
            m.Bcc.AddRange(BccRecipients.Select(a => MailboxAddress.Parse(a.Address)));
            m.Subject = Subject;
            m.Date = DateTimeOffset.Now;
            BodyBuilder body = new BodyBuilder { HtmlBody = Body?.Text };
            foreach (string file in m_attachments)
                body.Attachments.Add(file);
            m.Body = body.ToMessageBody();
            using (MemoryStream ms = new MemoryStream())
            {
                m.WriteTo(ms);
                return ms.ToArray();
            }
        }

        public void SendAndSaveCopy()
        {
            SendAndSaveCopy(new FolderId(WellKnownFolderName.SentItems));
        }

        /// <summary>
        /// Stores a read copy in the folder and an unread one in the Inbox of each recipient with a mailbox here.
        /// </summary>
        public void SendAndSaveCopy(FolderId savedCopyDestinationFolderId)
        {
            byte[] mime = ToMime();
            Service.Store(savedCopyDestinationFolderId, mime, 1);
            foreach (EmailAddress a in ToRecipients.Concat(CcRecipients).Concat(BccRecipients).Where(a => ExchangeService.FindMailbox(a.Address) != null))
                Service.Store(new FolderId(WellKnownFolderName.Inbox, a.Address), mime, 0);
        }
    }

    public class MessageBody
    {
        public MessageBody(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static implicit operator MessageBody(string textBody)
        {
            return new MessageBody(textBody);
        }
    }

    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; }
    }

    public class AttachmentCollection
    {
        private readonly List<string> m_files;

        internal AttachmentCollection(List<string> files)
        {
            m_files = files;
        }

        /// <summary>
        /// The file is read when the mail is sent.
        /// </summary>
        public void AddFileAttachment(string fileName)
        {
            m_files.Add(fileName);
        }
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
        public EmailAddress Add(string smtpAddress)
        {
            EmailAddress a = new EmailAddress(smtpAddress);
            Add(a);
            return a;
        }
    }
}
