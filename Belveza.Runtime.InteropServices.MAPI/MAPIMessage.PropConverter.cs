using MimeKit;

using System.IO.Packaging;
using System.Net.Mail;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Interop;

using Microsoft.Win32;

using Attachment = System.Net.Mail.Attachment;

namespace Belveza.Runtime.InteropServices.MAPI
{
    /// <summary>
    /// Values follow declaration order from 0, with IET_BINARY = 0 through IET_LAST = 13, so
    /// inserting or reordering members shifts every later value. IET_LAST is one past the last real
    /// member.
    /// </summary>
    public enum ENCODINGTYPE
    {
        IET_BINARY,
        IET_BASE64,   // BASE64 == MIME encoding for SMTP
        IET_UUENCODE, // UUENCODE == historical SMTP encoding
        IET_QP,       // Encoding used by MIME and SMTP
        IET_7BIT,     // 7-bit text
        IET_8BIT,     // 8-bit text
        IET_INETCSET, // IETF recommends converting this to Content_Transfer_Encoding and IET_SEVENBIT but some don't
        IET_UNICODE,  // Encoding used by Microsoft Exchange for its internal streams. Do not use for external conversions.
        IET_RFC1522,  // InternetCodepage property says store encoded as 1522 string.
        IET_ENCODED,  // some tag we don't know about is already encoded. Do not change.
        IET_CURRENT,  // Encoding currently in the MIME stream -- never actually returned by HrGetPropType,
                      // but can be set to prevent conversion in some conversion functions
        IET_UNKNOWN,  // PR_ENCODING_TYPE not set, and the property has a tag we don't know about
        IET_BINHEX40, // BINHEX40 == historical Mac encoding
        IET_LAST
    }
}
