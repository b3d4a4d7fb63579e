// Stand-in for LumiSoft.Net's Mail_* types (LumiSoft.Net.Mail), handing on to MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LumiSoft.Net.MIME;
using MimeKit;

namespace LumiSoft.Net.Mail
{
    /// <summary>
    /// An internet mail message.
    /// </summary>
    public class Mail_Message
    {
        private readonly MimeMessage m_message;

        internal Mail_Message(MimeMessage message)
        {
            m_message = message;
        }

        public static Mail_Message ParseFromStream(Stream stream)
        {
            return new Mail_Message(MimeMessage.Load(stream));
        }

        public static Mail_Message ParseFromFile(string file)
        {
            return new Mail_Message(MimeMessage.Load(file));
        }

        /// <summary>
        /// The header block, as "Name: value" lines ending in CRLF.
        /// </summary>
        public MIME_h_Collection Header
        {
            get { return new MIME_h_Collection(m_message.Headers); }
        }

        public string Subject
        {
            get { return m_message.Subject; }
        }

        /// <summary>
        /// The Date header's wall-clock time; DateTime.MinValue without one.
        /// </summary>
        public DateTime Date
        {
            get { return m_message.Date.DateTime; }
        }

        /// <summary>
        /// Null without a Sender header.
        /// </summary>
        public Mail_t_Mailbox Sender
        {
            get { return m_message.Sender == null ? null : new Mail_t_Mailbox(m_message.Sender); }
        }

        public Mail_t_MailboxList From
        {
            get
            {
                var list = new Mail_t_MailboxList();
                list.AddRange(m_message.From.Mailboxes.Select(m => new Mail_t_Mailbox(m)));
                return list;
            }
        }

        public Mail_t_AddressList To
        {
            get { return Mail_t_AddressList.From(m_message.To); }
        }

        public Mail_t_AddressList Cc
        {
            get { return Mail_t_AddressList.From(m_message.Cc); }
        }

        public string BodyText
        {
            get { return m_message.TextBody; }
        }

        public string BodyHtmlText
        {
            get { return m_message.HtmlBody; }
        }

        /// <summary>
        /// The parts marked as attachments, embedded messages included.
        /// </summary>
        public MIME_Entity[] Attachments
        {
            get { return m_message.Attachments.Select(e => new MIME_Entity(e)).ToArray(); }
        }

        /// <summary>
        /// Writes the message as MIME text.
        /// </summary>
        public void ToStream(Stream stream, MIME_Encoding_EncodedWord headerWordEncoder, Encoding headerParmetersCharset)
        {
            m_message.WriteTo(stream);
        }
    }

    /// <summary>
    /// A To/Cc address: a mailbox or a group.
    /// </summary>
    public class Mail_t_Address
    {
        private readonly InternetAddress m_address;

        internal Mail_t_Address(InternetAddress address)
        {
            m_address = address;
        }

        /// <summary>
        /// The address as written in a header, e.g. Anna Berg &lt;anna@example.com&gt;.
        /// </summary>
        public override string ToString()
        {
            return m_address.ToString();
        }
    }

    public class Mail_t_Mailbox : Mail_t_Address
    {
        private readonly MailboxAddress m_mailbox;

        internal Mail_t_Mailbox(MailboxAddress mailbox) : base(mailbox)
        {
            m_mailbox = mailbox;
        }

        public string DisplayName
        {
            get { return m_mailbox.Name; }
        }

        public string Address
        {
            get { return m_mailbox.Address; }
        }
    }

    public class Mail_t_MailboxList : List<Mail_t_Mailbox>
    {
    }

    public class Mail_t_AddressList : List<Mail_t_Address>
    {
        internal static Mail_t_AddressList From(InternetAddressList addresses)
        {
            var list = new Mail_t_AddressList();
            list.AddRange(addresses.Select(a => a is MailboxAddress m ? new Mail_t_Mailbox(m) : new Mail_t_Address(a)));
            return list;
        }
    }
}
