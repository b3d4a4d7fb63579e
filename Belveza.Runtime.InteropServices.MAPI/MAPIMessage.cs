/*
 * Reads mail messages into one flat set of properties plus an attachment collection, either from
 * compound-file .msg storages (opened from a file, a stream or a drag-and-drop data object) or
 * from EML text parsed with LumiSoft. For .msg input, readStorageDirect walks the storage's
 * children. Value streams are decoded by the tag and type encoded in their names, the fixed-size
 * property stream goes through processPropStream for dates and attachment sizes, and attachment
 * sub-storages are read recursively into MAPIAttachment objects. The root storage, and the lock
 * bytes when the input was a stream, stay on the message so SaveToFile and the instance
 * ConvertToEML can use them; Dispose releases them after the attachments. Header helpers search
 * the TransportHeaders text, and the static patch helpers overwrite property values in place
 * inside a storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iwantedue.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using LumiSoft.Net;
using LumiSoft.Net.Mail;
using System.Text.RegularExpressions;
using Extensions = Belveza.Runtime.InteropServices.MAPI.Extensions;

namespace Belveza.Runtime.InteropServices.MAPI
{
    /// <summary>
    /// Class for representing a MAPI message.
    /// </summary>
    public class MAPIMessage : MAPIObject, IDisposable
    {
        /// <summary>
        /// Matches one header field at a time: a key of letters, digits and hyphens, a colon with
        /// optional spaces or tabs, then a value that may run across folded lines (CRLF followed by
        /// space or tab), ending at a CRLF. Multiline mode lets ^ match at each line start. For
        /// "Received: from a\r\n\tby b\r\n" the key is "Received" and the value is "from a\r\n\tby
        /// b", with the fold kept. A header line ending in a bare LF, or a last header with no CRLF
        /// after it, does not match.
        /// </summary>
        private const string HeaderRegex = @"^(?<header_key>[-A-Za-z0-9]+)(?<seperator>:[ \t]*)(?<header_value>([^\r\n]|\r\n[ \t]+)*)(?<terminator>\r\n)";

        /// <summary>
        /// Created in the constructor with this message as owner; readStorageDirect and fromFileEml
        /// add to it, and Dispose disposes every entry.
        /// </summary>
        private MAPIAttachmentCollection m_attachments = null;
        private string m_carbonCopy = string.Empty;
        /// <summary>
        /// DateTime.MinValue marks "not set"; GetReceiveDate relies on that to decide whether to
        /// fall back to the Received headers.
        /// </summary>
        private DateTime m_dateCreated = DateTime.MinValue;
        private DateTime m_dateReceived = DateTime.MinValue;
        private string m_htmlBody = string.Empty;
        private string m_messageID = string.Empty;
        private Int32 m_priority = 0;
        private string m_receiverName = string.Empty;
        private string m_receiverAddress = string.Empty;
        /// <summary>
        /// readStorageDirect appends one entry per references value stream instead of replacing the
        /// list, so several such streams all end up here.
        /// </summary>
        private List<string> m_references = new List<string>();
        private string m_rtfBody = string.Empty;
        private string m_senderAddress = string.Empty;
        private string m_senderName = string.Empty;
        private string m_subject = string.Empty;
        private string m_textBody = string.Empty;
        /// <summary>
        /// Root storage of a message read from a .msg file, a stream or a data object; it stays
        /// null for EML input. SaveToFile and the instance ConvertToEML read from it, and Dispose
        /// releases it.
        /// </summary>
        private IStorage m_storage = null;
        private string m_transportHeaders = string.Empty;
        /// <summary>
        /// Named-property sub-storage of a top-level message, kept open after reading and released
        /// in Dispose.
        /// </summary>
        private IStorage m_nameIdStorage = null;
        /// <summary>
        /// Set only when the message was opened from a Stream. The storage reads through these lock
        /// bytes, so Dispose releases the storage first and disposes these afterwards.
        /// </summary>
        private UnsafeLockBytesOnStream m_lockBytes = null;
        /// <summary>
        /// Name taken from the data object's file group descriptor at the same index as the
        /// message, set by fromDataObject.
        /// </summary>
        string m_dataObjectFileName = null;
        /// <summary>
        /// Path handed to FromFile; null for messages obtained from a data object.
        /// </summary>
        private string m_fileName = null;

        /// <summary>
        /// Initializes a new instance of the MAPIMessageClass class.
        /// </summary>
        public MAPIMessage()
        {
            // The collection is given its owner here, so Attachments is non-null on every instance
            // and Dispose can iterate it without a check.
            m_attachments = new MAPIAttachmentCollection(this);
        }



        /// <summary>
        /// Implementation of IDisposable interface
        /// </summary>
        public void Dispose()
        {
            // Attachments go first because an attachment read from a .msg holds sub-storages
            // opened from m_storage, such as its ParentStorage.
            foreach (var attachment in Attachments)
            {
                attachment.Dispose();
            }

            if (m_storage != null)
            {
                // Releasing the root storage before the lock bytes matters for stream input, since
                // the storage was opened on top of them.
                Marshal.ReleaseComObject(m_storage);
                m_storage = null;
            }

            if (m_lockBytes != null)
            {
                m_lockBytes.Dispose();
                m_lockBytes = null;
            }

            // Only a top-level message read from a .msg or a data object has this storage; the
            // reference is released but the field is left as it was.
            if (m_nameIdStorage != null)
                Marshal.ReleaseComObject(m_nameIdStorage);
        }

        #region Utility functions
        /// <summary>
        /// Looks up one field by passing "name:" and the whole TransportHeaders text to LumiSoft's
        /// header parser, then runs the raw value through DecodeWords. When TransportHeaders is
        /// null or empty the parser is never called and null is returned.
        /// </summary>
        public string GetHeaderValue(string fieldName)
        {
            string headerValue = null;

            if (!string.IsNullOrEmpty(TransportHeaders))
            {
                var val = LumiSoft.Net.MIME.MIME_Utils.ParseHeaderField(fieldName + ":", TransportHeaders);

                headerValue = LumiSoft.Net.Mime.MimeUtils.DecodeWords(val);

            }

            return headerValue;
            
        }
        /// <summary>
        /// Shortcut to parse the actual sender email address from RFC822 headers
        /// </summary>
        public string From
        {
            get
            {
                // Unlike SenderAddress, which comes from MAPI properties or the parsed EML sender,
                // this is the From header text, so it is null when the message carries no
                // transport headers.
                return GetHeaderValue("From");
            }
        }

        /// <summary>
        /// Shortcut to parse the actual receiver email address from RFC822 headers
        /// </summary>
        public string To
        {
            get
            {
                // Header text of the To field, possibly holding several addresses; ReceiverName
                // holds the separately read display form.
                return GetHeaderValue("To");
            }
        }

        /// <summary>
        /// Shortcut to parse the actual cc email addresses (separated by semicolon) from RFC822 headers
        /// </summary>
        public string CC
        {
            get
            {
                // Reads the CC header text; CarbonCopy holds the separately read display string
                // and can differ from it.
                return GetHeaderValue("CC");
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the attachment collection
        /// </summary>
        public MAPIAttachmentCollection Attachments
        {
            get
            {
                return m_attachments;
            }
        }

        /// <summary>
        /// Gets or sets the CC
        /// </summary>
        public string CarbonCopy
        {
            // Filled from the display-CC value stream of a .msg, or from the Cc address list
            // joined with "; " for EML input.
            get
            {
                return m_carbonCopy;
            }

            set
            {
                m_carbonCopy = value;
            }
        }

        /// <summary>
        /// Gets or sets the creation date
        /// </summary>
        public DateTime DateCreated
        {
            // Holds the creation time from the property stream, converted from UTC to local time,
            // or the Date header value for EML input.
            get
            {
                return m_dateCreated;
            }

            set
            {
                m_dateCreated = value;
            }
        }

        /// <summary>
        /// Gets or sets the receive date
        /// </summary>
        public DateTime DateReceived
        {
            // Set from either the delivery time or the client submit time in the property stream,
            // whichever entry comes later, or from the Date header for EML; GetReceiveDate reads
            // it before trying any header.
            get
            {
                return m_dateReceived;
            }

            set
            {
                m_dateReceived = value;
            }
        }

        /// <summary>
        /// For initial from data object operations: get file name
        /// </summary>
        public string DataObjectFileName
        {
            get
            {
                return m_dataObjectFileName;
            }

            set
            {
                m_dataObjectFileName = value;
            }
        }

        /// <summary>
        /// Read-only; only FromFile assigns it, to the path it was given, so it stays null for
        /// messages obtained from a data object.
        /// </summary>
        public string FileName
        {
            get
            {
                return m_fileName;
            }
            
        }

        /// <summary>
        /// Gets or sets the HTML body of the message
        /// </summary>
        public string HTMLBody
        {
            get
            {
                return m_htmlBody;
            }

            set
            {
                m_htmlBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the MessageID (from header in case of EML file)
        /// </summary>
        public string MessageID
        {
            get
            {
                return m_messageID;
            }

            set
            {
                m_messageID = value;
            }
        }

        /// <summary>
        /// Exposes the named-property storage that readStorageDirect kept on a top-level message;
        /// the message still releases it in Dispose.
        /// </summary>
        internal IStorage NameIDStorage
        {
            get
            {
                return m_nameIdStorage;
            }
        }

        /// <summary>
        /// Gets or sets the priority
        /// </summary>
        public Int32 Priority
        {
            // Written from either the importance or the priority value stream, so whichever the
            // enumeration meets last wins.
            get
            {
                return m_priority;
            }

            set
            {
                m_priority = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the recipient
        /// </summary>
        public string ReceiverName
        {
            // Holds the MAPI display-To string for .msg input, but the full To addresses joined
            // with "; " for EML input.
            get
            {
                return m_receiverName;
            }

            set
            {
                m_receiverName = value;
            }
        }

        /// <summary>
        /// Filled only from the received-representing SMTP address stream of a .msg; EML reading
        /// leaves it empty.
        /// </summary>
        public string ReceiverAddress
        {
            get
            {
                return m_receiverAddress;
            }

            set
            {
                m_receiverAddress = value;
            }
        }


        /// <summary>
        /// The setter replaces the list reference; readStorageDirect appends to whichever list the
        /// field holds at that moment.
        /// </summary>
        public List<string> References
        {
            get
            {
                return m_references;
            }

            set
            {
                m_references = value;
            }
        }

        /// <summary>
        /// Gets or sets the RTF body of the message
        /// </summary>
        public string RTFBody
        {
            get
            {
                return m_rtfBody;
            }

            set
            {
                m_rtfBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the sender's address
        /// </summary>
        public string SenderAddress
        {
            get
            {
                return m_senderAddress;
            }

            set
            {
                m_senderAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the sender's name
        /// </summary>
        public string SenderName
        {
            get
            {
                return m_senderName;
            }

            set
            {
                m_senderName = value;
            }
        }

        /// <summary>
        /// Gets or sets the subject of the message
        /// </summary>
        public string Subject
        {
            get
            {
                return m_subject;
            }

            set
            {
                m_subject = value;
            }
        }

        /// <summary>
        /// Raw header block, either the transport-headers stream of a .msg or the parsed EML header
        /// rendered back to text. GetHeader, GetHeaderValue, From, To, CC and GetReceiveDate all
        /// read from it.
        /// </summary>
        public string TransportHeaders
        {
            get
            {
                return m_transportHeaders;
            }

            set
            {
                m_transportHeaders = value;
            }
        }

        /// <summary>
        /// Gets or sets the plaintext body of the message
        /// </summary>
        public string TextBody
        {
            get
            {
                return m_textBody;
            }

            set
            {
                m_textBody = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets an integer out of a byte array by bit shifting each byte to its position in the integer.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private static int getInteger(Byte[] data, Int32 offset)
        {
            Int32 value = 0;
            for (int i = 0; i < 4; i++)
            {
                // Assembles a little-endian 32-bit value, since i << 3 gives shifts of 0, 8, 16
                // and 24. For bytes 1F 00 37 00 the result is 0x0037001F. Four bytes must exist
                // from offset, or the array indexer throws IndexOutOfRangeException.
                value |= (data[offset + i] & 0xFF) << (i << 3);
            }

            return value;
        }

        /// <summary>
        /// Gets the receive date
        /// </summary>
        /// <returns></returns>
        public DateTime? GetReceiveDate()
        {
            DateTime? ret = null;
            // A stored receive time wins; only when none was set are the Received headers
            // searched.
            if (m_dateReceived != DateTime.MinValue)
            {
                ret = m_dateReceived;
            }
            else
            {
                // A Received value ends with ';' and a timestamp, optionally followed by a
                // parenthesised comment. The text after the last ';' is cut at the first '(' and
                // trimmed, so "from x by y; <date> (UTC)" becomes "<date>". Values without ';' are
                // skipped.
                var lines = GetHeader("Received");
                foreach (var received in lines)
                {
                    if (received.Contains(";"))
                    {
                        var smaller = received.Substring(received.LastIndexOf(";") + 1);
                        if (smaller.Contains("("))
                            smaller = smaller.Substring(0, smaller.IndexOf("("));
                        smaller = smaller.Trim();
                        DateTimeOffset dt;
                        // The first Received value, in header-text order, whose date parses ends
                        // the search. dt.DateTime keeps the clock time written in the header and
                        // drops its offset.
                        if (MimeKit.Utils.DateUtils.TryParse(smaller, out dt))
                        {
                            ret = dt.DateTime;
                            break;
                        }
                    }
                }
            }

            // Null when no receive time was stored and no Received header yields a parsable date.
            return ret;
        }

        /// <summary>
        /// Retrieves all values for header field from TransportHeaders
        /// </summary>
        /// <param name="headerName"></param>
        /// <returns></returns>
        public string[] GetHeader(string headerName)
        {
            // Returns every value of the named field in header-text order, with names compared
            // case-insensitively, or an empty array when none match. Folded values keep their CRLF
            // and leading whitespace. TransportHeaders must not be null here, since Regex.Matches
            // rejects a null input.
            var matches = Regex.Matches(TransportHeaders, HeaderRegex, RegexOptions.Multiline);
            List<string> headers = new List<string>();
            foreach (Match match in matches)
            {
                string key = match.Groups["header_key"].Value;
                if (string.Compare(key, headerName, true) == 0)
                {
                    headers.Add(match.Groups["header_value"].Value);
                }
            }

            return headers.ToArray();
        }

        /// <summary>
        /// Copies the properties of this message to the specified dictionary.
        /// </summary>
        /// <param name="target">Target dictionary of copying.</param>
        /// <param name="prefix">Prefix for each key, e.g. "message."</param>
        /// <param name="quotePrefix">Quotation mark to put before each key, e.g. "[".</param>
        /// <param name="quoteSuffix">Quotation mark to put after each key, e.g. "]".</param>
        public void CopyPropsToDictionary(IDictionary target, string prefix = null, string quotePrefix = null, string quoteSuffix = null)
        {
            // Reflects over the public instance properties of the runtime type, so subclasses add
            // theirs too. Key example: prefix "message", quotePrefix "[" and quoteSuffix "]" turn
            // Subject into "[message.Subject]". Interface-typed properties are skipped, null
            // values are not written, and any getter that throws is ignored, so the dictionary can
            // end up with fewer keys than there are properties. Existing keys are overwritten.
            foreach (var prop in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                string key = prop.Name;
                if (!string.IsNullOrEmpty(prefix))
                {
                    key = prefix + "." + key;
                }
                if (!string.IsNullOrEmpty(quotePrefix))
                {
                    key = quotePrefix + key;
                }
                if (!string.IsNullOrEmpty(quoteSuffix))
                {
                    key += quoteSuffix;
                }

                if (prop.CanRead)
                {
                    Type propType = prop.PropertyType;
                    if ((propType.IsInterface == false) && (!propType.IsAssignableFrom(typeof(IDisposable))))
                    {
                        try
                        {
                            if (prop.GetValue(this) is object value)
                                target[key] = value;
                        }
                        catch (Exception) { /* Bah.  You can't be sure which properties can throw! */ }

                    }
                }
            }
        }

        /// <summary>
        /// Parses a property stream
        /// </summary>
        /// <param name="iStream">Source IStream COM interface</param>
        /// <param name="mapiObject">Destination MAPIObject</param>
        private static void processPropStream(IStream iStream, MAPIObject mapiObject, bool topLevel)
        {
            // The stream is read completely and released here, so the caller hands over its
            // reference and must not release it again.
            byte[] bytes = readIStreamToByteArray(iStream);
            Marshal.ReleaseComObject(iStream);

            // The start offset skips the stream's fixed header. The attachment check comes first,
            // so topLevel only affects objects that are not attachments.
            int i;
            //---- Find property stream    

            if (mapiObject is MAPIAttachment)
            {
                // skip header
                i = 8;
            }
            else if (!topLevel)
            {
                // this is for sub attachments, same as for attachments
                i = 24;
            }
            else
            {
                // for main message
                // this is the length of the fixed header at the beginning of this stream
                // in future versions, there may be an system/application defined header of variable length to be skipped
                i = 32;
            }

            // Property entries have the following structure at the stream level e.g. __properties_version1.0:
            // PtagConstant   = The first four bytes are a constant which identifies the property.
            // Unknown Flags  = Second four bytes are unknown, possibly something to do with changeability or include in recipient row?
            // PropValue      = Eight bytes which contain the value of the property, length and content depends on type (see above and particular property type)
            for (; i + 16 <= bytes.Length; i += 16)
            {
                // PROPERTY TYPES (only the ones we need here and their descriptions are listed below!)
                // http://msdn.microsoft.com/en-us/library/cc979584.aspx
                // MAPI Properties have nothing to do with properties like object.public_property on an 
                // object oriented sense. There are many properties available on a MAPI message like
                // common, transport, message and appointment properties. See http://msdn.microsoft.com/en-us/library/cc765775.aspx
                // Specifies a 32-bit, signed, twos complement integer. The byte order is little endian.

                int tagLookup = 0x0000FFFF;

                // Each entry is 16 bytes: tag and type at offset 0, flags at 4, value at 8. Only
                // fixed-size values are interpreted, and the loop condition stops before a
                // trailing partial entry.
                int tagConstant = getInteger(bytes, i);
                // Masking keeps the low 16 bits as the type, and shifting right by 16 gives the
                // tag; 0x0037001F splits into type 0x001F and tag 0x0037.
                PropType propType = (PropType)(ushort)((tagConstant & tagLookup));
                PropTag propTag = (PropTag)(ushort)((tagConstant >> 16));

                if (propType == PropType.PT_SYSTIME)
                {
                    // This is a SYSTEMTIME struct, 64-bit value representing the number of 100-nanosecond 
                    // intervals that have elapsed since January 1, 1601 Coordinated Universal Time (UTC).
                    byte[] array = new byte[8];
                    // Copies the eight value bytes at i + 8 so they can be pinned on their own and
                    // marshalled as a FILETIME.
                    int ii = 0;
                    for (int j = i + 8; ii < array.Length; j++)
                    {
                        array[ii++] = bytes[j];
                    }
                    // The pin is held only while the bytes are copied into the managed struct and
                    // is freed right after.
                    GCHandle arr = GCHandle.Alloc(array, GCHandleType.Pinned);
                    FILETIME filetime = (FILETIME)(Marshal.PtrToStructure(arr.AddrOfPinnedObject(), typeof(FILETIME)));
                    arr.Free();
                    long higherOrder = filetime.DateTimeHigh;
                    long lowerOrder = filetime.DateTimeLow;
                    // Joins the two 32-bit halves into the 64-bit count of 100-nanosecond ticks
                    // that FromFileTimeUtc expects; the result is then shifted to the machine's
                    // local time zone.
                    long longVal = (higherOrder << 32) | lowerOrder;
                    DateTime dt = DateTime.FromFileTimeUtc(longVal).ToLocalTime();
                    // Dates on attachments are decoded but dropped; only messages keep them.
                    // Delivery time and client submit time both feed DateReceived, so the later
                    // entry in the stream overwrites the earlier one.
                    if (mapiObject is MAPIMessage)
                    {
                        MAPIMessage msg = (MAPIMessage)mapiObject;
                        if (propTag == PropTag.PR_MESSAGE_DELIVERY_TIME)
                        {
                            msg.DateReceived = dt;
                        }
                        else if (propTag == PropTag.PR_CREATION_TIME)
                        {
                            msg.DateCreated = dt;
                        }
                        else if (propTag == PropTag.MAPI_CLIENT_SUBMIT_TIME)
                        {
                            msg.DateReceived = dt;
                        }
                    }
                }
                else if (propType == PropType.PT_LONG)
                {
                    // This is for the property PR_MESSAGE_SIZE as obtained from the message property
                    // stream. This holds details about attachments. We get the attachment size 
                    GCHandle arr = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    // Reads the four-byte value at i + 8 directly from the pinned stream buffer.
                    Int32 val = Marshal.ReadInt32(arr.AddrOfPinnedObject(), i + 8);
                    arr.Free();

                    // Long values are kept only for attachments, as size and attachment number;
                    // for messages they are read and discarded.
                    if (mapiObject is MAPIAttachment)
                    {
                        MAPIAttachment attachment = (MAPIAttachment)mapiObject;
                        if (propTag == PropTag.PR_ATTACH_SIZE)
                        {
                            attachment.Size = val;
                        }
                        else if (propTag == PropTag.PR_ATTACH_NUM)
                        {
                            attachment.Index = val;
                        }
                    }
                }
            }
        }

        private static byte[] readIStreamToByteArray(IStream iStream)
        {
            // Seeks to the start (origin 0) so the whole stream is returned whatever its current
            // position, then copies 256-byte chunks until Read reports zero bytes. An empty stream
            // yields an empty array.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            long currentPosition = 0;
            long ret = 0;
            iStream.Seek(currentPosition, 0, out ret);

            //---- Read file 256 byte chunks and write them into memorystream
            byte[] buff = new byte[256];
            while (true)
            {
                UInt32 byteCounter = 0;
                iStream.Read(buff, 256, out byteCounter);
                if (byteCounter != 0)
                    ms.Write(buff, 0, (int)byteCounter);
                else
                    break;
            }

            byte[] bytes = ms.ToArray();
            ms.Close();
            return bytes;
        }

        /// <summary>
        /// Describes one value stream found by processProperties: the type and tag parsed from its
        /// name, plus the full element name so a handler can reopen that stream.
        /// </summary>
        internal class PropertyHandle
        {
            public PropType Type;
            public PropTag Tag;
            public string Name;
        }

        /// <summary>
        /// Called once per value stream; an exception thrown by the handler propagates out of
        /// processProperties.
        /// </summary>
        internal delegate void ProcessPropertyHandler(PropertyHandle handle);

        /// <summary>
        /// Enumerates the direct children of stg one at a time and passes each element whose name
        /// starts with "__substg1." to the handler. Every other element, including the property
        /// stream and any sub-storage with another prefix, is skipped, and nothing is recursed
        /// into.
        /// </summary>
        internal static void processProperties(IStorage stg, ProcessPropertyHandler handler)
        {
            IEnumSTATSTG enumSTGTG = null;

            stg.EnumElements(0, IntPtr.Zero, 0, out enumSTGTG);

            System.Runtime.InteropServices.ComTypes.STATSTG[] rgElt = new System.Runtime.InteropServices.ComTypes.STATSTG[1];
            UInt32 celtFetched = 0;

            while (true)
            {
                enumSTGTG.Next(1, rgElt, out celtFetched);


                if (celtFetched == 0)
                {
                    break;
                }

                string name = rgElt[0].pwcsName;
                const string tagPrefix = "__substg1.";
                PropType propType = PropType.PT_UNSPECIFIED;
                PropTag propTag = PropTag.PR_INVALID;


                if (rgElt[0].pwcsName.StartsWith(tagPrefix))
                {
                    // Skips the prefix plus two more characters and lowercases the rest. For
                    // "__substg1.0_0037001F" this leaves "0037001f", giving tag "0037" and type
                    // "001f". Int32.Parse throws FormatException on non-hex text, which is not
                    // caught here.
                    string propTagValue = name.Substring(tagPrefix.Length + 2).ToLower();

                    string formattedPropTag = propTagValue.Substring(0, 4);
                    string formattedPropType = propTagValue.Substring(4);

                    propType = (PropType)(ushort)System.Int32.Parse(formattedPropType, System.Globalization.NumberStyles.HexNumber);
                    propTag = (PropTag)(ushort)System.Int32.Parse(formattedPropTag, System.Globalization.NumberStyles.HexNumber);

                    PropertyHandle handle = new PropertyHandle() { Type = propType, Tag = propTag, Name = name };
                    // A new handle is built for every element, so a handler may keep the one it
                    // receives.
                    handler(handle);
                }
            }

            Marshal.ReleaseComObject(enumSTGTG);

        }

        /// <summary>
        /// Overwrites fixed-size values in the property stream. offset must skip the stream header
        /// the same way processPropStream does, with 8, 24 or 32 bytes. Each 16-byte entry whose
        /// tag appears in ptagArray gets the matching valArray element written into its value slot:
        /// an int writes four bytes, an Int64 eight, and any other type throws. The stream keeps
        /// its length.
        /// </summary>
        internal static void patchPropertyStream(int offset, IStorage stg, PropTag[] ptagArray, object[] valArray)
        {
            string name = (@"__properties_version1.0");
            IStream iStreamMessage = null;
            GCHandle ba = default(GCHandle);
            try
            {
                // Opened read-write and exclusive; the whole content is buffered before any byte
                // is changed.
                stg.OpenStream(name, System.IntPtr.Zero, (int)(STGM.READWRITE | STGM.SHARE_EXCLUSIVE), 0, out iStreamMessage);

                byte[] bytes = readIStreamToByteArray(iStreamMessage);
                // Pinned so Marshal.WriteInt32 and WriteInt64 can patch the managed array through
                // its address.
                ba = GCHandle.Alloc(bytes, GCHandleType.Pinned);

                for (int i = offset; i < bytes.Length; i += 16)
                {
                    int tagLookup = 0x0000FFFF;

                    int tagConstant = getInteger(bytes, i);

                    PropType propType = (PropType)(ushort)((tagConstant & tagLookup));
                    PropTag propTag = (PropTag)(ushort)((tagConstant >> 16));

                    for (int j = 0; j < ptagArray.Length; j++)
                    {
                        if (propTag == ptagArray[j])
                        {
                            object value = valArray[j];

                            if (value is int)
                            {
                                // Only the first four value bytes change; the upper four keep
                                // their old content.
                                Marshal.WriteInt32(ba.AddrOfPinnedObject(), i + 8, (int)value);
                            }
                            else if (value is Int64)
                            {
                                Marshal.WriteInt64(ba.AddrOfPinnedObject(), i + 8, (long)value);
                            }
                            else
                            {
                                throw new Exception("Unsupported patch type");
                            }

                            // Stops at the first tag match, so a later duplicate of the same tag
                            // in ptagArray never takes effect.
                            break;
                        }
                    }
                }

                uint dw = 0;

                // The open stream has to be released before its element can be destroyed and
                // created again under the same name.
                Marshal.ReleaseComObject(iStreamMessage); iStreamMessage = null;

                // Destroying and recreating the element gives an empty stream with the same name,
                // which the patched buffer then fills completely.
                stg.DestroyElement(name);
                stg.CreateStream(name,
                         (int)(STGM.READWRITE | STGM.SHARE_EXCLUSIVE),
                         0,
                         0,
                         out iStreamMessage);

                // Freed here once the patches are written; the finally block frees it if an
                // exception comes first.
                ba.Free();

                // Writes the full patched buffer, and the byte count returned in dw is not
                // checked. If stg was opened in transacted mode, the change takes effect only once
                // the caller commits it.
                iStreamMessage.Write(bytes, (uint)bytes.Length, out dw);


            }
            finally
            {
                if (ba.IsAllocated)
                    ba.Free();
                if (iStreamMessage != null)
                {
                    Marshal.ReleaseComObject(iStreamMessage); iStreamMessage = null;
                }
            }
        }

        /// <summary>
        /// Rewrites variable-size property value streams. processProperties walks the value streams
        /// of stg, and for each one whose tag appears in ptagArray the handler encodes the matching
        /// valArray entry according to the stream's own type: ANSI text through Encoding.Default,
        /// UTF-16, or a four-byte integer, with a terminating NUL added to strings. Streams of any
        /// other type are left untouched.
        /// </summary>
        internal static void patchProperty(IStorage stg, PropTag[] ptagArray, object[] valArray)
        {

            ProcessPropertyHandler ph = (handle) =>
            {
                IStream iStreamMessage = null;
                GCHandle? data = null;
                try
                {
                    for (int i = 0; i < ptagArray.Length; i++)
                    {
                        PropTag ptag = ptagArray[i];
                        if (ptag == handle.Tag)
                        {
                            object value = valArray[i];
                            byte[] rawData = null;
                            switch (handle.Type)
                            {
                                case PropType.PT_STRING8:
                                    {
                                        // Convert.ToString accepts any value and turns null into
                                        // an empty string, in which case the stream receives only
                                        // the terminating NUL.
                                        string strValue = System.Convert.ToString(value) + "\0";
                                        rawData = Encoding.Default.GetBytes(strValue);
                                        data = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                                        break;
                                    }
                                case PropType.PT_UNICODE:
                                    {
                                        string strValue = System.Convert.ToString(value) + "\0";
                                        rawData = Encoding.Unicode.GetBytes(strValue);
                                        data = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                                        break;
                                    }
                                case PropType.PT_LONG:
                                    {
                                        rawData = new byte[4];
                                        data = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                                        // Convert.ToInt32 throws for a value it cannot convert,
                                        // and that exception propagates out of the handler and out
                                        // of processProperties.
                                        Marshal.WriteInt32(data.Value.AddrOfPinnedObject(), System.Convert.ToInt32(value));
                                        break;
                                    }
                            }

                            if (data.HasValue)
                            {
                                // Opened write-only and exclusive; writing starts at offset zero
                                // of the existing stream.
                                stg.OpenStream(handle.Name, System.IntPtr.Zero, (int)(STGM.WRITE | STGM.SHARE_EXCLUSIVE), 0, out iStreamMessage);
                                uint dw = 0;

                                iStreamMessage.Write(rawData, (uint)rawData.Length, out dw);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrows unchanged; the finally block still releases the stream and frees
                    // the pin.
                    throw;
                }
                finally
                {
                    if (iStreamMessage != null)
                    {
                        Marshal.ReleaseComObject(iStreamMessage); iStreamMessage = null;
                    }
                    if (data.HasValue)
                    {
                        data.Value.Free();
                    }
                }
            };
            // All patching happens inside this enumeration, and nothing is committed here.
            processProperties(stg, ph);


        }

        /// <summary>
        /// Reads a storage file
        /// </summary>
        /// <param name="stg">Source IStorage COM interface</param>
        /// <param name="mapiObject">Destinatin MAPIObject</param>
        internal static void readStorageDirect(IStorage stg, MAPIObject mapiObject, bool topLevel)
        {
            // Walks the direct children of stg and fills mapiObject. Value streams (names starting
            // "__substg1.") are decoded into strings or integers and assigned by tag, the property
            // stream goes to processPropStream, attachment sub-storages are read recursively into
            // new MAPIAttachment objects, and the named-property storage is kept on a top-level
            // message. A failure while reading one value stream is swallowed, so one bad property
            // does not stop the rest.
            IEnumSTATSTG enumSTGTG = null;
            IStream iStreamMessage = null;

            stg.EnumElements(0, IntPtr.Zero, 0, out enumSTGTG);

            System.Runtime.InteropServices.ComTypes.STATSTG[] rgElt = new System.Runtime.InteropServices.ComTypes.STATSTG[1];
            UInt32 celtFetched = 0;

            while (true)
            {
                // Fetches one STATSTG per call; a fetched count of zero ends the walk.
                enumSTGTG.Next(1, rgElt, out celtFetched);


                if (celtFetched == 0)
                {
                    break;
                }

                string name = rgElt[0].pwcsName;
                const string tagPrefix = "__substg1.";
                PropType propType = PropType.PT_UNSPECIFIED;
                PropTag propTag = PropTag.PR_INVALID;


                if (rgElt[0].pwcsName.StartsWith(@"__substg1.") == true)
                {

                    try
                    {
                        // Parsed the same way as in processProperties. Only the tag decides the
                        // switches below, so two streams with the same tag number but different
                        // types reach the same case.
                        string propTagValue = name.Substring(tagPrefix.Length + 2).ToLower();

                        string formattedPropTag = propTagValue.Substring(0, 4);
                        string formattedPropType = propTagValue.Substring(4);

                        propType = (PropType)(ushort)Int32.Parse(formattedPropType, System.Globalization.NumberStyles.HexNumber);
                        propTag = (PropTag)(ushort)Int32.Parse(formattedPropTag, System.Globalization.NumberStyles.HexNumber);


                        // An exception from OpenStream or from the decoding below sends control to
                        // the catch block, which gives the attachment-data element a second try as
                        // a sub-storage.
                        stg.OpenStream(name,
                                       System.IntPtr.Zero,
                                       (int)(STGM.READ | STGM.SHARE_EXCLUSIVE),
                                       0,
                                       out iStreamMessage);
                        object propValue = null;

                        if (propTag != PropTag.PR_ATTACH_DATA_BIN) //excluded from reading as binary, this will be an embedded storage or an encoded stream that we'll need to read differently
                        {
                            //read data as byte array
                            byte[] bytes = readIStreamToByteArray(iStreamMessage);

                            // Pins the buffer so the Marshal readers can treat it as native
                            // memory. Unicode and ANSI strings stop at their first NUL, a long
                            // reads the first four bytes, and any other type leaves propValue
                            // null.
                            GCHandle pinnedBytes = GCHandle.Alloc(bytes, GCHandleType.Pinned);

                            //---- Get the Data
                            if (propType == PropType.PT_UNICODE)
                            {
                                propValue = Marshal.PtrToStringUni(pinnedBytes.AddrOfPinnedObject());
                            }
                            else if (propType == PropType.PT_STRING8)
                            {
                                propValue = Marshal.PtrToStringAnsi(pinnedBytes.AddrOfPinnedObject());
                            }
                            else if (propType == PropType.PT_LONG)
                            {
                                propValue = Marshal.ReadInt32(pinnedBytes.AddrOfPinnedObject());
                            }
                            pinnedBytes.Free();
                            // Ordinary value streams are released right after reading; the
                            // attachment-data stream skips this block and stays open.
                            Marshal.ReleaseComObject(iStreamMessage);
                        }

                        if (propValue is string)
                        {
                            // Debug output only; it has no effect on the parsed values.
                            if (((string)propValue).Contains("@"))
                            {
                                System.Diagnostics.Debug.Print(propTag.ToString("X") + " --> " + propValue.ToString());
                            }
                        }
                        if (mapiObject is MAPIMessage)
                        {
                            MAPIMessage mapiMessage = (MAPIMessage)mapiObject;
                            // Tags not listed here fall to the default case and only produce debug
                            // output.
                            switch (propTag)
                            {
                                case PropTag.PR_BODY_HTML:
                                    mapiMessage.HTMLBody = (string)propValue;
                                    break;
                                case PropTag.PR_BODY:
                                    mapiMessage.TextBody = (string)propValue;

                                    break;
                                case PropTag.PR_SENDER_NAME:
                                    mapiMessage.SenderName = (string)propValue;

                                    break;
                                case PropTag.PR_SENDER_SMTP_ADDRESS:
                                case PropTag.PR_SENDER_ADDRESS3:
                                case PropTag.PR_SENDER_ADDRESS2:
                                    {
                                        // Three tags feed SenderAddress, and a null or empty value
                                        // never overwrites one already set, so the last non-empty
                                        // one in enumeration order wins.
                                        string senderAddress = (string)propValue;
                                        if (!string.IsNullOrEmpty(senderAddress))
                                            mapiMessage.SenderAddress = senderAddress;

                                        break;
                                    }
                                case PropTag.PR_RTF_COMPRESSED:

                                    mapiMessage.RTFBody = (string)propValue;

                                    break;
                                case PropTag.PR_IMPORTANCE:
                                case PropTag.PR_PRIORITY:

                                    // The unboxing cast needs propValue to be a boxed Int32, which
                                    // holds when the stream's type is long; otherwise the cast
                                    // throws and the catch block skips this property.
                                    mapiMessage.Priority = (Int32)propValue;

                                    break;
                                case PropTag.PR_DISPLAY_CC:

                                    mapiMessage.CarbonCopy = (string)propValue;

                                    break;
                                case PropTag.PR_DISPLAY_TO:
                                    mapiMessage.ReceiverName = (string)propValue;
                                    break;
                                case PropTag.PR_SUBJECT:

                                    mapiMessage.Subject = (string)propValue;

                                    break;
                                case PropTag.PR_TRANSPORT_MESSAGE_HEADERS:
                                    mapiMessage.TransportHeaders = (string)propValue;
                                    break;
                                case PropTag.PR_INTERNET_MESSAGE_ID:
                                    // Writes the field directly, with the same effect as the
                                    // MessageID setter.
                                    mapiMessage.m_messageID = (string)propValue;
                                    break;
                                case PropTag.PR_INTERNET_REFERENCES:
                                    // Appended rather than assigned, so several reference streams
                                    // all end up in the list.
                                    mapiMessage.m_references.Add((string)propValue);
                                    break;
                                case PropTag.MAPI_RECEIVED_REPRESENTING_SMTP_ADDRESS:
                                    mapiMessage.ReceiverAddress = (string)propValue;
                                    break;
                                default:
                                    System.Diagnostics.Debug.Print("Other tag -- >" + propTag.ToString());
                                    break;
                            }
                        }
                        else if (mapiObject is MAPIAttachment)
                        {
                            // Attachment values go onto the attachment; tags not listed here are
                            // ignored without any debug output.
                            MAPIAttachment mapiAttachment = (MAPIAttachment)mapiObject;

                            switch (propTag)
                            {
                                case PropTag.PR_ATTACH_FILENAME:
                                    mapiAttachment.FileName = (string)propValue;
                                    break;
                                case PropTag.PR_ATTACH_LONG_FILENAME:
                                    mapiAttachment.LongFileName = (string)propValue;
                                    break;
                                case PropTag.PR_ATTACH_NUM:
                                    mapiAttachment.Index = (int)propValue;
                                    break;
                                case PropTag.PR_ATTACH_MIME_TAG:
                                    mapiAttachment.MIMETag = (string)propValue;
                                    break;

                                case PropTag.PR_ATTACH_DATA_BIN:
                                    // The still-open stream is handed over as the attachment's
                                    // data instead of being read into memory, and the attachment
                                    // now holds the only reference to it.
                                    mapiAttachment.AttachmentData = iStreamMessage;
                                    break;
                                case PropTag.PR_DISPLAY_NAME:
                                    mapiAttachment.DisplayName = (string)propValue;
                                    break;
                                case PropTag.PR_ATTACH_CONTENT_DISPOSITION:
                                    mapiAttachment.ContentDisposition = (string)propValue;
                                    break;
                            }
                        }

                        // Trace output of each tag that was processed without an exception.
                        System.Diagnostics.Trace.WriteLine(propTag.ToString());
                    }
                    catch (Exception)
                    {
                        // Reached when opening or decoding a value stream throws. Only the
                        // attachment-data tag gets a second attempt, opening the element as a
                        // sub-storage (an embedded message); a failure there is swallowed as well,
                        // and every other property is simply skipped.
                        try
                        {
                            //check for embedded storage 
                            if (propTag == PropTag.PR_ATTACH_DATA_BIN)
                            {

                                IStorage attachmentStorage;
                                stg.OpenStorage(name, null, (int)(STGM.TRANSACTED | STGM.SHARE_EXCLUSIVE), IntPtr.Zero, 0, out attachmentStorage);

                                // DisplayName is set only if its stream was enumerated before this
                                // element; then the embedded message is named "<DisplayName>.msg",
                                // so "Quote" becomes "Quote.msg".
                                if (!string.IsNullOrEmpty(((MAPIAttachment)mapiObject).DisplayName))
                                    ((MAPIAttachment)mapiObject).FileName = string.Format("{0}.msg", ((MAPIAttachment)mapiObject).DisplayName);

                                ((MAPIAttachment)mapiObject).AttachmentData = attachmentStorage;
                            }

                        }
                        catch (Exception) { }
                    }

                }

                //check for embedded storage
                else if (rgElt[0].pwcsName.StartsWith(@"__attach_version1.0"))
                {
                    // Each attachment sub-storage is read recursively with topLevel false into a
                    // fresh MAPIAttachment and added to the owning message's collection; the casts
                    // below expect mapiObject to be a MAPIMessage.
                    IStorage attachmentStorage;
                    MAPIAttachment mapiAttachment = new MAPIAttachment();

                    stg.OpenStorage(rgElt[0].pwcsName, null, (int)STGM.SHARE_EXCLUSIVE, IntPtr.Zero, 0, out attachmentStorage);
                    readStorageDirect(attachmentStorage, mapiAttachment, false);

                    ((MAPIMessage)mapiObject).Attachments.Add(mapiAttachment);
                    mapiAttachment.Parent = ((MAPIMessage)mapiObject).Attachments;

                    // The sub-storage is kept open on the attachment rather than released, because
                    // values such as its data stream or embedded storage were opened from it.
                    mapiAttachment.ParentStorage = attachmentStorage;
                }

                else if (rgElt[0].pwcsName == @"__properties_version1.0")
                {
                    stg.OpenStream(rgElt[0].pwcsName,
                                 System.IntPtr.Zero,
                                 (int)(STGM.READ | STGM.SHARE_EXCLUSIVE),
                                 0,
                                 out iStreamMessage);
                    // processPropStream reads this stream completely and releases it itself.
                    processPropStream(iStreamMessage, mapiObject, topLevel);
                }
                else if (rgElt[0].pwcsName == "__nameid_version1.0")
                {
                    IStorage streamStorage;
                    stg.OpenStorage(rgElt[0].pwcsName, null, (int)STGM.SHARE_EXCLUSIVE, IntPtr.Zero, 0, out streamStorage);

                    // For a message, the named-property storage is kept for NameIDStorage and
                    // released in Dispose.
                    if (mapiObject is MAPIMessage)
                        ((MAPIMessage)mapiObject).m_nameIdStorage = streamStorage;
                }

            }

            // Enumeration is done. Value streams are released once read; the attachment data
            // stream is handed to its attachment and the property stream to processPropStream.
            Marshal.ReleaseComObject(enumSTGTG);
        }

        /// <summary>
        /// Creates an IConverterSession instance
        /// </summary>
        /// <returns></returns>
        public static IConverterSession GetConverterSession()
        {


            // Creates the converter in process through CoCreateInstance. Success is judged by a
            // non-null out object, not by the HRESULT in rv. The caller owns the returned COM
            // object and releases it with Marshal.ReleaseComObject, as ConvertToEML does.
            IConverterSession session = null;
            object converterSession = null;

            uint rv = APIWrapper.CoCreateInstance(ref APIWrapper.CLSID_IConverterSession,
                                                  null,
                                                  CLSCTX.CLSCTX_INPROC_SERVER,
                                                  ref APIWrapper.IID_IConverterSession,
                                                  out converterSession);
            if (converterSession == null)
                throw new Exception("Unable to create IConverterSessionObject");

            session = (IConverterSession)converterSession;


            return session;
        }

        /// <summary>
        /// Simple test function for IConverterSession availability
        /// </summary>
        /// <returns></returns>
        public static bool TestConverterSession()
        {
            // Returns false if creating a session throws for any reason; the session created by a
            // successful test is discarded.
            try
            {
                GetConverterSession();

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts a MAPI file into an Internet EML file
        /// </summary>
        /// <param name="outputFile">Output filename</param>
        /// <remarks>Don't use this function as this does not convert and check stream formatting correctly</remarks>
        [Obsolete("Don't use this function as it might lead to errors.")]
        public void ConvertToEML(string outputFile)
        {
            // Needs m_storage, so it works only for messages read from a .msg, a stream or a data
            // object. Whether m_mapiOpenIMsgOnStg is zero decides which of the two OpenIMsgOnIStg
            // wrappers wraps the storage in an IMessage; both get the same arguments.
            int er = 0;
            IMessage iMessage = null;

            if (APIWrapper.m_mapiOpenIMsgOnStg == IntPtr.Zero)
                er = APIWrapper.OpenIMsgOnIStg2(System.IntPtr.Zero,
                                               APIWrapper.MAPIAllocateBuffer,
                                               APIWrapper.MAPIAllocateMore,
                                               APIWrapper.MAPIFreeBuffer,
                                               APIWrapper.MAPIAlloc,
                                               System.IntPtr.Zero,
                                               m_storage,
                                               System.IntPtr.Zero,
                                               0,
                                               0,
                                               out iMessage);
            else
                er = APIWrapper.OpenIMsgOnIStg(System.IntPtr.Zero,
                                               APIWrapper.MAPIAllocateBuffer,
                                               APIWrapper.MAPIAllocateMore,
                                               APIWrapper.MAPIFreeBuffer,
                                               APIWrapper.MAPIAlloc,
                                               System.IntPtr.Zero,
                                               m_storage,
                                               System.IntPtr.Zero,
                                               0,
                                               0,
                                               out iMessage);

            // A failure to wrap the storage throws, with the numeric code appended to the message
            // text.
            if (er != 0)
                throw new IOException("Cannot open MAPI file" + er.ToString());

            IConverterSession session = null;

            session = GetConverterSession();


            // SAVE_RFC1521 selects MIME output, and IET_RFC1522 selects encoded words for
            // non-ASCII header text.
            session.SetSaveFormat(MIMESAVETYPE.SAVE_RFC1521);
            session.SetEncoding(ENCODINGTYPE.IET_RFC1522);

            IStream iStreamMessage = null;

            // CREATE makes a new output file or truncates an existing one.
            er = APIWrapper.OpenStreamOnFile(APIWrapper.MAPIAllocateBuffer,
                                               APIWrapper.MAPIFreeBuffer,
                                               STGM.READWRITE | STGM.CREATE,
                                               outputFile,
                                               null,
                                               out iStreamMessage);
            if (er != 0)
                throw new Exception("");

            // Writes the MIME form of iMessage into the output stream; a nonzero result becomes an
            // IOException with the code in hex.
            er = session.MAPIToMIMEStm(iMessage, iStreamMessage, 0);

            if (er != 0)
                throw new IOException("Error while conversion to EML: " + er.ToString("X"));

            Marshal.ReleaseComObject(session);
            Marshal.ReleaseComObject(iStreamMessage);
            Marshal.ReleaseComObject(iMessage);
        }

        /// <summary>
        /// Saves the message to an .msg file
        /// </summary>
        /// <param name="outputFile"></param>
        /// <remarks>The outputFile filename is not checked for protected characters and allows to write 
        /// to any write-permitted directory</remarks>
        public void SaveToFile(string outputFile)
        {

            // Creates a new compound file at outputFile (CREATE replaces an existing one) and
            // copies the whole storage tree of m_storage into it, attachments and named properties
            // included. m_storage must be set, so EML-loaded messages cannot be saved this way.
            // The destination is released in finally whether or not the copy succeeds.
            IStorage dest = null;
            var iid = typeof(IStorage).GUID;
            try
            {
                int er = APIWrapper.StgCreateStorageEx(outputFile, STGM.READWRITE | STGM.SHARE_EXCLUSIVE | STGM.CREATE,
                    STGFMT.STGFMT_DOCFILE, 0, System.IntPtr.Zero, System.IntPtr.Zero, ref iid, out dest);

                m_storage.CopyTo(0, IntPtr.Zero, IntPtr.Zero, dest);
            }
            finally
            {
                if (dest != null)
                    Marshal.ReleaseComObject(dest);
            }

        }

        /// <summary>
        /// Converts a MAPI file into an Internet EML file
        /// </summary>
        /// <param name="inputFile">Source MAPI file</param>
        /// <param name="outputFile">Destination EML file</param>
        /// <remarks>The outputFile filename is not checked for protected characters and allows to write 
        /// to any write-permitted directory</remarks>
        public static void ConvertToEML(string inputFile, string outputFile)
        {
            // Opens inputFile transacted with deny-write sharing, so others may read it but not
            // write it, and nothing is committed back to it. Apart from that it runs the same
            // pipeline as the instance method, except that it creates the converter itself and
            // puts the HRESULT into the error text.
            IStorage iStorage = null;

            int er = APIWrapper.StgOpenStorage(inputFile,
                                        null,
                                        STGM.TRANSACTED | STGM.SHARE_DENY_WRITE,
                                        System.IntPtr.Zero,
                                        0, out iStorage);
            IMessage iMessage = null;
            if (er == 0)
            {
                if (APIWrapper.m_mapiOpenIMsgOnStg == System.IntPtr.Zero)
                    er = APIWrapper.OpenIMsgOnIStg2(System.IntPtr.Zero,
                                                 APIWrapper.MAPIAllocateBuffer,
                                                 APIWrapper.MAPIAllocateMore,
                                                 APIWrapper.MAPIFreeBuffer,
                                                 APIWrapper.MAPIAlloc,
                                                 System.IntPtr.Zero,
                                                 iStorage,
                                                 System.IntPtr.Zero,
                                                 0,
                                                 0,
                                                 out iMessage);
                else
                    er = APIWrapper.OpenIMsgOnIStg(System.IntPtr.Zero,
                                                   APIWrapper.MAPIAllocateBuffer,
                                                   APIWrapper.MAPIAllocateMore,
                                                   APIWrapper.MAPIFreeBuffer,
                                                   APIWrapper.MAPIAlloc,
                                                   System.IntPtr.Zero,
                                                   iStorage,
                                                   System.IntPtr.Zero,
                                                   0,
                                                   0,
                                                   out iMessage);

                if (er != 0)
                    throw new Exception("Unable to create message instance");
                //---- Convert this file to EML file using a converter session
                IConverterSession session = null;
                object i = null;
                // The HRESULT is used only for the error text; failure is detected by a null out
                // object.
                er = (int)APIWrapper.CoCreateInstance(ref APIWrapper.CLSID_IConverterSession,
                                        null,
                                        CLSCTX.CLSCTX_INPROC_SERVER,
                                        ref APIWrapper.IID_IConverterSession,
                                        out i);
                if (i == null)
                    throw new Exception(String.Format("Unable to create IConverterSessionObject: 0x{0:X8}", er));

                session = (IConverterSession)i;

                session.SetSaveFormat(MIMESAVETYPE.SAVE_RFC1521);
                session.SetEncoding(ENCODINGTYPE.IET_RFC1522);


                IStream iStreamMessage = null;

                er = APIWrapper.OpenStreamOnFile(APIWrapper.MAPIAllocateBuffer,
                                             APIWrapper.MAPIFreeBuffer,
                                              STGM.READWRITE | STGM.CREATE,
                                             outputFile,
                                             null,
                                             out iStreamMessage);
                if (er != 0)
                    throw new Exception("Cannot open output stream file");

                er = session.MAPIToMIMEStm(iMessage, iStreamMessage, 0);

                if (er != 0)
                    throw new IOException("Error while conversion to EML: " + er.ToString("X"));

                Marshal.ReleaseComObject(session);

                if (iStreamMessage != null)
                    Marshal.ReleaseComObject(iStreamMessage);
            }
            else
            {
                throw new IOException("Cannot open IMsg: " + er.ToString("X"));
            }
            // Released once conversion is done; the IMessage was opened on this storage.
            if (iStorage != null)
                Marshal.ReleaseComObject(iStorage);

            if (iMessage != null)
                Marshal.ReleaseComObject(iMessage);


        }


        #region Data object (drag & drop)
        /// <summary>
        /// Gets an array of MAPIMessage objects out of a data object
        /// </summary>
        /// <param name="dataObj">.Net data object</param>
        /// <returns>Array of MAPIMessage objects</returns>
        public static MAPIMessage[] FromDataObject(System.Windows.Forms.IDataObject dataObj)
        {
            // -1 selects every file in the data object.
            return fromDataObject(dataObj, -1);
        }

        /// <summary>
        /// Gets a MAPIMessage object out of a data object (typically from clipboard or anywhere else)
        /// Use this with 'idx' argument if you know how many messages the data object should contain.
        /// The index is zero-based.
        /// <example>To convert the first message</example>
        /// <code>
        /// MAPIMessage.FromDataObject(clipboard.GetDataObject(), 0);
        /// </code>
        /// </summary>
        /// <param name="dataObj">.Net data object</param>
        /// <param name="idx">Message index</param>
        /// <returns>MAPIMessage</returns>
        public static MAPIMessage FromDataObject(System.Windows.Forms.IDataObject dataObj, int idx)
        {
            // The array holds at most one element when idx is not -1; an idx outside the
            // descriptor's range yields an empty array and therefore IndexOutOfRangeException.
            MAPIMessage[] messages = fromDataObject(dataObj, idx);

            if (messages.Length > 0)
                return messages[0];
            else
                throw new IndexOutOfRangeException("MAPI message " + idx.ToString() + " does not exist");
        }

        /// <summary>
        /// Reads dropped or pasted messages. The file group descriptor lists one name per file, and
        /// for each selected index the FileContents format, with lindex set to that index, delivers
        /// the message. The ANSI descriptor is tried first, and the Unicode one only when that
        /// throws.
        /// </summary>
        internal static MAPIMessage[] fromDataObject(System.Windows.Forms.IDataObject dataObj, int idx)
        {

            List<MAPIMessage> messages = new List<MAPIMessage>();
            OutlookDataObject dataObject = new OutlookDataObject(dataObj);

            string[] filenames = null;
            try
            {
                filenames = (string[])dataObject.GetData("FileGroupDescriptor");
            }
            catch (Exception)
            {
                filenames = (string[])dataObject.GetData("FileGroupDescriptorW");
            }

            //---- Traverse files
            for (int fileIndex = 0; fileIndex < filenames.Length; fileIndex++)
            {
                if (fileIndex == idx || idx == -1)
                {


                    //---- Retrive data from dataobject
                    System.Runtime.InteropServices.ComTypes.FORMATETC formatetc = new System.Runtime.InteropServices.ComTypes.FORMATETC();
                    // lindex picks which file of the group is fetched.
                    formatetc.cfFormat = (short)System.Windows.Forms.DataFormats.GetFormat("FileContents").Id;
                    formatetc.dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
                    formatetc.lindex = fileIndex;
                    formatetc.ptd = new IntPtr(0);
                    // Several media are offered, but the result is used as an IStorage, so the
                    // source must answer with a storage medium.
                    formatetc.tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL | System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM | System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTORAGE;
                    System.Runtime.InteropServices.ComTypes.STGMEDIUM stgMedium = new System.Runtime.InteropServices.ComTypes.STGMEDIUM();
                    dataObject.comUnderlyingDataObject.GetData(ref formatetc, out stgMedium);
                    IStorage iStorage = (IStorage)Marshal.GetObjectForIUnknown(stgMedium.unionmember);

                    MAPIMessage mapiMessage = new MAPIMessage();
                    // Read as a top-level message; the storage is then kept on the message for
                    // SaveToFile, ConvertToEML and Dispose.
                    readStorageDirect(iStorage, mapiMessage, true);


                    mapiMessage.m_storage = iStorage;
                    mapiMessage.DataObjectFileName = filenames[fileIndex];
                    messages.Add(mapiMessage);

                }
            }


            return messages.ToArray();
        }

        /// <summary>
        /// Gets an array of MAPIMessage objects out of a data object
        /// </summary>
        /// <param name="dataObj">.Net data object</param>
        /// <returns>Array of MAPIMessage objects</returns>
        public static MAPIMessage[] FromDataObject(System.Windows.IDataObject dataObj)
        {
            return fromDataObject(dataObj, -1);
        }

        /// <summary>
        /// Gets a MAPIMessage object out of a data object (typically from clipboard or anywhere else)
        /// Use this with 'idx' argument if you know how many messages the data object should contain.
        /// The index is zero-based.
        /// <example>To convert the first message</example>
        /// <code>
        /// MAPIMessage.FromDataObject(clipboard.GetDataObject(), 0);
        /// </code>
        /// </summary>
        /// <param name="dataObj">.Net data object</param>
        /// <param name="idx">Message index</param>
        /// <returns>MAPIMessage</returns>
        public static MAPIMessage FromDataObject(System.Windows.IDataObject dataObj, int idx)
        {
            MAPIMessage[] messages = fromDataObject(dataObj, idx);

            if (messages.Length > 0)
                return messages[0];
            else
                throw new IndexOutOfRangeException("MAPI message " + idx.ToString() + " does not exist");
        }

        /// <summary>
        /// Same steps as the Windows Forms overload, but wrapping a WPF data object; the
        /// FileContents format id still comes from the Windows Forms registry of named clipboard
        /// formats.
        /// </summary>
        internal static MAPIMessage[] fromDataObject(System.Windows.IDataObject dataObj, int idx)
        {

            List<MAPIMessage> messages = new List<MAPIMessage>();
            OutlookDataObjectWPF dataObject = new OutlookDataObjectWPF(dataObj);


            string[] filenames = null;
            try
            {
                filenames = (string[])dataObject.GetData("FileGroupDescriptor");
            }
            catch (Exception)
            {
                filenames = (string[])dataObject.GetData("FileGroupDescriptorW");
            }

            //---- Traverse files
            for (int fileIndex = 0; fileIndex < filenames.Length; fileIndex++)
            {
                if (fileIndex == idx || idx == -1)
                {


                    //---- Retrive data from dataobject
                    System.Runtime.InteropServices.ComTypes.FORMATETC formatetc = new System.Runtime.InteropServices.ComTypes.FORMATETC();
                    formatetc.cfFormat = (short)System.Windows.Forms.DataFormats.GetFormat("FileContents").Id;
                    formatetc.dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
                    formatetc.lindex = fileIndex;
                    formatetc.ptd = new IntPtr(0);
                    formatetc.tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL | System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM | System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTORAGE;
                    System.Runtime.InteropServices.ComTypes.STGMEDIUM stgMedium = new System.Runtime.InteropServices.ComTypes.STGMEDIUM();
                    dataObject.comUnderlyingDataObject.GetData(ref formatetc, out stgMedium);
                    IStorage iStorage = (IStorage)Marshal.GetObjectForIUnknown(stgMedium.unionmember);

                    MAPIMessage mapiMessage = new MAPIMessage();
                    readStorageDirect(iStorage, mapiMessage, true);


                    mapiMessage.m_storage = iStorage;
                    mapiMessage.DataObjectFileName = filenames[fileIndex];
                    messages.Add(mapiMessage);

                }
            }


            return messages.ToArray();


        }
        #endregion

        /// <summary>
        /// Removes characters that are invalid in paths from a string
        /// </summary>
        /// <param name="strin">The source string</param>
        /// <returns>The filtered string</returns>
        private static string filterInvalidPathChars(string strin)
        {
            // Builds the result one character at a time, keeping only characters not in
            // Path.GetInvalidPathChars. For "a\0b" the NUL is dropped and "ab" is returned. An
            // empty input returns an empty string, and a null input throws.
            string strout = string.Empty;

            string invalid = new string(Path.GetInvalidPathChars());

            for (int strindex = 0; strindex < strin.Length; strindex++)
            {
                var cur = strin[strindex];
                if (invalid.IndexOf(cur) == -1)
                {
                    strout += cur.ToString();

                }
            }
            return strout;
        }

        /// <summary>
        /// Parses with LumiSoft's Mail_Message, from stm when it is given and from fileName
        /// otherwise. The resulting MAPIMessage has no storage, so SaveToFile and ConvertToEML
        /// cannot be used with it. Both dates take the Date header value.
        /// </summary>
        internal static MAPIMessage fromFileEml(string fileName, Stream stm = null)
        {

            MAPIMessage mapiMessage = new MAPIMessage();

            Mail_Message message = null;
            if (stm != null)
                message = Mail_Message.ParseFromStream(stm);
            else
                message = Mail_Message.ParseFromFile(fileName);
            LumiSoft.Net.MIME.MIME_b_MessageRfc822 embedded = null;


            //---- Getting data ..........................................
            mapiMessage.HTMLBody = message.BodyHtmlText;
            mapiMessage.TextBody = message.BodyText;
            mapiMessage.Subject = message.Subject;
            mapiMessage.TransportHeaders = message.Header.ToString();
            mapiMessage.DateCreated = message.Date;
            mapiMessage.DateReceived = message.Date;

            if (message.Sender != null)
            {
                mapiMessage.SenderAddress = message.Sender.Address;
                mapiMessage.SenderName = message.Sender.DisplayName;
            }

            // From is applied after Sender and overrides it whenever at least one From address
            // exists.
            if (message.From != null && message.From.Count > 0)
            {
                mapiMessage.SenderName = message.From[0].DisplayName;
                mapiMessage.SenderAddress = message.From[0].Address;
            }


            // Index 0 is To and index 1 is Cc. Each list is rendered as full address text joined
            // with "; ", so two recipients give "a; b"; an empty or missing list leaves the field
            // at its default.
            Mail_t_AddressList[] addresses = new Mail_t_AddressList[] { message.To, message.Cc };
            for (int i = 0; i < addresses.Length; i++)
            {
                var al = addresses[i];
                if (al != null)
                {
                    var list = new List<string>();
                    foreach (Mail_t_Address item in al)
                    {
                        list.Add(item.ToString());
                    }
                    if (list.Count > 0)
                    {
                        var res = string.Join("; ", list.ToArray());
                        switch (i)
                        {
                            case 0: //To
                                mapiMessage.ReceiverName = res;
                                break;
                            case 1: //Cc
                                mapiMessage.CarbonCopy = res;
                                break;
                        }
                    }
                }
            }

            // Each attachment entity becomes a MAPIAttachment named, in order of preference, from
            // the Content-Type filename parameter, the Content-Type name parameter, or one of the
            // fallbacks below.
            foreach (LumiSoft.Net.MIME.MIME_Entity en in message.Attachments)
            {
                MAPIAttachment mapiAttachment = new MAPIAttachment();

                string attachmentFileName = string.Empty;
                string extension = string.Empty;
                // in case of an embedded message, this should be probably an eml file
                // there is also the possibility to get the embedded rfc822 message as an object of type LumiSoft.Net.MIME.MIME_b_MessageRfc822
                // by following others
                // (LumiSoft.Net.MIME.MIME_b_MessageRfc822)en.Body
                embedded = null;

                if (!string.IsNullOrEmpty(en.ContentType.Parameters["filename"]))
                {
                    attachmentFileName = en.ContentType.Parameters["filename"];

                }
                else if (!string.IsNullOrEmpty(en.ContentType.Parameters["name"]))
                {
                    attachmentFileName = en.ContentType.Parameters["name"];

                }
                else
                {
                    //no file name. if an email forward follow that.
                    if (en.ContentType.TypeWithSubtype.CompareTo("message/rfc822") == 0)
                    {
                        // A forwarded message without a name is named from its own subject plus
                        // ".eml", so "Status" gives "Status.eml", or "nosubject.eml" when the
                        // subject is empty.
                        extension = ".eml";
                        if (en.Body is LumiSoft.Net.MIME.MIME_b_MessageRfc822)
                        {
                            embedded = (LumiSoft.Net.MIME.MIME_b_MessageRfc822)en.Body;
                            attachmentFileName = embedded.Message.Subject;

                        }
                        if (string.IsNullOrEmpty(attachmentFileName))
                        {
                            attachmentFileName = "nosubject";

                        }

                    }
                    else if (en.ContentDisposition != null && !string.IsNullOrEmpty(en.ContentDisposition.Param_FileName))
                    {
                        // The Content-Disposition filename is used as it is, since extension stays
                        // empty on this path.
                        attachmentFileName = en.ContentDisposition.Param_FileName;
                    }
                    else
                    {
                        // With no name anywhere, the resulting file name is just ".bin".
                        extension = ".bin";

                    }
                    // if not filename at all use the message subject plus an extension to come up with a filename
                    attachmentFileName += extension;

                }
                // DisplayName keeps the raw name, while FileName and LongFileName drop characters
                // that are invalid in paths.
                mapiAttachment.DisplayName = attachmentFileName;
                mapiAttachment.FileName = filterInvalidPathChars(attachmentFileName);
                mapiAttachment.LongFileName = filterInvalidPathChars(attachmentFileName);
                mapiAttachment.MIMETag = en.ContentType.TypeWithSubtype;
                // Size comes from EncodedDataSize for single-part bodies; any other body leaves it
                // unset.
                if (en.Body is LumiSoft.Net.MIME.MIME_b_SinglepartBase)
                    mapiAttachment.Size = ((LumiSoft.Net.MIME.MIME_b_SinglepartBase)en.Body).EncodedDataSize;

                try
                {
                    if (embedded != null)
                    {
                        // The embedded message is serialised into a memory stream and rewound, so
                        // readers start at its beginning.
                        var ms = new MemoryStream();
                        embedded.Message.ToStream(ms, (LumiSoft.Net.MIME.MIME_Encoding_EncodedWord)null, (Encoding)null);
                        ms.Seek(0, SeekOrigin.Begin);
                        mapiAttachment.AttachmentData = ms;

                    }
                    else if (en.Body is LumiSoft.Net.MIME.MIME_b_SinglepartBase)
                    {
                        LumiSoft.Net.MIME.MIME_b_SinglepartBase bdy = (LumiSoft.Net.MIME.MIME_b_SinglepartBase)en.Body;
                        mapiAttachment.AttachmentData = bdy.Data;
                    }
                }
                catch (Exception) { }

                mapiMessage.Attachments.Add(mapiAttachment);
                mapiAttachment.Parent = mapiMessage.Attachments;

            }

            return mapiMessage;

        }

        /// <summary>
        /// Reads an .msg or .eml file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="stm"></param>


        public static MAPIMessage FromFile(string fileName, Stream stm = null)
        {
            MAPIMessage mapiMessage = null;
            // The extension alone, compared case-insensitively, picks the format, even when stm
            // supplies the content; any name not ending in ".eml" is opened as a compound .msg
            // file. fileName must not be null.
            if (fileName.EndsWith(".eml", true, null))
            {
                mapiMessage = fromFileEml(fileName, stm);

            }
            else
                mapiMessage = fromFileMsg(fileName, stm);
            mapiMessage.m_fileName = fileName;
            return mapiMessage;

        }
        internal static MAPIMessage fromFileMsg(string fileName, Stream stm = null)
        {
            IStorage iStorage = null;
            MAPIMessage mapiMessage = null;
            int rv = 0;
            UnsafeLockBytesOnStream ulb = null;
            // With a file path, the storage is opened transacted with deny-write sharing, so
            // reading never changes the file and no one else can write it meanwhile.
            STGM mode = (STGM.TRANSACTED | STGM.SHARE_DENY_WRITE);
            if (stm == null)
                rv = APIWrapper.StgOpenStorage(fileName,
                                       null,
                                       mode,
                                       System.IntPtr.Zero,
                                       0, out iStorage);
            else
            {
                // With a stream, the content is wrapped as lock bytes and opened exclusively; the
                // storage reads through that wrapper, so it is kept on the message until Dispose.
                mode = STGM.SHARE_EXCLUSIVE;
                ulb = Extensions.GetLockBytes(stm);
                rv = APIWrapper.StgOpenStorageOnILockBytes(ulb, null, mode, IntPtr.Zero, 0, out iStorage);
            }


            if (rv == 0)
            {
                mapiMessage = new MAPIMessage();
                try
                {
                    // If reading throws, the storage and lock bytes are released before the
                    // exception is rethrown, so no half-built message is returned.
                    readStorageDirect(iStorage, mapiMessage, true);

                    mapiMessage.m_storage = iStorage;
                    mapiMessage.m_lockBytes = ulb;
                }
                catch (Exception)
                {
                    Marshal.ReleaseComObject(iStorage);
                    if (ulb != null)
                        ulb.Dispose();
                    throw;
                }
                return mapiMessage;

            }
            else
            {
                // A nonzero result from either open call ends here with a generic exception that
                // does not include the HRESULT.
                throw new Exception("Unable to open storage file");
            }

        }

    }
}
