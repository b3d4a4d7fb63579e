// Stand-in for LumiSoft.Net's legacy MimeUtils (LumiSoft.Net.Mime), handing on to MimeKit.
using System.Text;
using MimeKit.Utils;

namespace LumiSoft.Net.Mime
{
    public static class MimeUtils
    {
        /// <summary>
        /// Decodes RFC 2047 encoded words, e.g. "=?utf-8?Q?Zo=C3=AB?=" gives "Zoë".
        /// </summary>
        public static string DecodeWords(string text)
        {
            return text == null ? null : Rfc2047.DecodeText(Encoding.UTF8.GetBytes(text));
        }
    }
}
