// Stand-in for LumiSoft.Net's MIME_* types (LumiSoft.Net.MIME), handing on to MimeKit.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using LumiSoft.Net.Mail;
using MimeKit;

namespace LumiSoft.Net.MIME
{
    public static class MIME_Utils
    {
        /// <summary>
        /// The unfolded, still encoded value of the first field named fieldName (e.g. "From:")
        /// in a header block, or "" when there is none.
        /// </summary>
        public static string ParseHeaderField(string fieldName, string text)
        {
            Match match = Regex.Match(text, "^" + Regex.Escape(fieldName) + @"(?<value>.*(\r?\n[ \t].*)*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return match.Success ? Regex.Replace(match.Groups["value"].Value, @"\r?\n", "").Trim() : "";
        }
    }

    /// <summary>
    /// A MIME part.
    /// </summary>
    public class MIME_Entity
    {
        private readonly MimeEntity m_entity;

        internal MIME_Entity(MimeEntity entity)
        {
            m_entity = entity;
        }

        public MIME_h_ContentType ContentType
        {
            get { return new MIME_h_ContentType(m_entity.ContentType); }
        }

        /// <summary>
        /// Null without a Content-Disposition header.
        /// </summary>
        public MIME_h_ContentDisposition ContentDisposition
        {
            get { return m_entity.ContentDisposition == null ? null : new MIME_h_ContentDisposition(m_entity.ContentDisposition); }
        }

        public MIME_b Body
        {
            get
            {
                if (m_entity is MessagePart message)
                {
                    return new MIME_b_MessageRfc822(new Mail_Message(message.Message));
                }
                return m_entity is MimePart part ? new MIME_b_SinglepartBase(part) : null;
            }
        }
    }

    public class MIME_h_Collection
    {
        private readonly HeaderList m_headers;

        internal MIME_h_Collection(HeaderList headers)
        {
            m_headers = headers;
        }

        public override string ToString()
        {
            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Dos;
            using (var stream = new MemoryStream())
            {
                m_headers.WriteTo(options, stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }

    public class MIME_h_ContentType
    {
        private readonly ContentType m_contentType;

        internal MIME_h_ContentType(ContentType contentType)
        {
            m_contentType = contentType;
        }

        /// <summary>
        /// Parameter values by name; null for a missing one.
        /// </summary>
        public ParameterList Parameters
        {
            get { return m_contentType.Parameters; }
        }

        /// <summary>
        /// E.g. "application/pdf".
        /// </summary>
        public string TypeWithSubtype
        {
            get { return m_contentType.MimeType; }
        }
    }

    public class MIME_h_ContentDisposition
    {
        private readonly ContentDisposition m_disposition;

        internal MIME_h_ContentDisposition(ContentDisposition disposition)
        {
            m_disposition = disposition;
        }

        public string Param_FileName
        {
            get { return m_disposition.FileName; }
        }
    }

    /// <summary>
    /// A MIME body.
    /// </summary>
    public abstract class MIME_b
    {
    }

    /// <summary>
    /// The body of a single part: its data, decoded.
    /// </summary>
    public class MIME_b_SinglepartBase : MIME_b
    {
        private readonly MimePart m_part;

        internal MIME_b_SinglepartBase(MimePart part)
        {
            m_part = part;
        }

        /// <summary>
        /// The byte count of the data still in its transfer encoding.
        /// </summary>
        public int EncodedDataSize
        {
            get { return m_part.Content == null ? 0 : (int)m_part.Content.Stream.Length; }
        }

        public byte[] Data
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    m_part.Content?.DecodeTo(stream);
                    return stream.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// The body of a message/rfc822 part.
    /// </summary>
    public class MIME_b_MessageRfc822 : MIME_b
    {
        internal MIME_b_MessageRfc822(Mail_Message message)
        {
            Message = message;
        }

        public Mail_Message Message { get; }
    }

    /// <summary>
    /// Header word encoder; the stand-in's ToStream keeps the words as MimeKit writes them.
    /// </summary>
    public class MIME_Encoding_EncodedWord
    {
    }
}
