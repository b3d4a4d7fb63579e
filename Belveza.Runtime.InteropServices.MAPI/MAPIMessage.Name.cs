/*
 * Works out who sent a MAPIMessage. GetSenderInfo takes the first address-like text in the From
 * header. If there is none, it uses SenderName and then SenderAddress, but only a field that
 * contains '@'. It then passes the display part of From to ParseName, which splits it into two
 * names. GetSenderEmailAddress runs the same steps and keeps only the address.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;

namespace Belveza.Runtime.InteropServices.MAPI
{
    public class MAPISenderInfo
    {
        public string SurName { get; set; }
        public string GivenName { get; set; }
        public string EmailAddress { get; set; }

        public void ParseName(string name)
        {
            string n = name;
            //clean up

            if (n.Contains(@"<"))
                n = n.Substring(0, Math.Max(0, n.IndexOf(@"<") - 1));

            if (n.Contains(@" "))
            {
                string[] components = n.Split(new char[] { ' ' }, 2);
                SurName = components[0];
                GivenName = components[1];
            }
        }
    }



    public static class MAPIMessageExtensions
    {
        public static string GetSenderEmailAddress(this MAPIMessage mm)
        {
            var si = mm.GetSenderInfo();
            return si.EmailAddress;
        }

        public static MAPISenderInfo GetSenderInfo(this MAPIMessage mm)
        {
            Regex rg = new Regex(@"[\w-\.]+@([\w-]+\.)+[\w-]{2,4}");
            Match m = rg.Match(mm.From ?? string.Empty);
            string result = null;
            if (m.Success)
            {

                result = m.Value;
            }
            else
            {
                // Reached only when From has no match. A field is used unchanged, with SenderName
                // tried first; if neither field qualifies, EmailAddress stays null.
                var senderName = mm.SenderName;
                var senderAddr = mm.SenderAddress;
                if (senderName != null && senderName.Contains("@"))
                    result = senderName;
                else if (senderAddr != null && senderAddr.Contains("@"))
                    result = senderAddr;
            }

            
            MAPISenderInfo senderInfo = new MAPISenderInfo();
            senderInfo.EmailAddress = result;

            if(!string.IsNullOrEmpty(mm.From))
            {
                var firstheadername = mm.From;
                if (firstheadername.Contains(@"<"))
                    firstheadername = firstheadername.Substring(0, Math.Max(0, firstheadername.IndexOf(@"<") - 1));
                senderInfo.ParseName(firstheadername);
            }

            return senderInfo;
        }
    }
}
