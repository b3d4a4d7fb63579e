/*
 * Builds a flat list of typed addresses from a MAPI message's To, From and CC data. Each of the
 * three slots takes either the raw header text or the message's separate name and address fields.
 * A non-empty header is split into entries by a regular expression, with a bracket-stripping
 * fallback when nothing matches. Otherwise the semicolon-separated names are paired by position
 * with semicolon-separated addresses. A last pass fills in missing display names from the name
 * list by index. MAPIAttachmentCollection is a list of attachments that keeps a reference to the
 * message it belongs to.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Belveza.Runtime.InteropServices.MAPI
{
    /// <summary>
    /// Extension utilities for converting between email models and MAPI models.
    /// </summary>
    public static class MAILExtensions
    {
        /// <summary>
        /// Converts a MAPI message to a collection of MAIL addresses.
        /// </summary>
        /// <param name="mm">The MAPI message to convert</param>
        /// <returns>An array of MAIL addresses extracted from the message</returns>
        public static MAILAddress[] GetMAILAddresses(this MAPIMessage mm)
        {
            // The four lists below are parallel: index 0 is To, 1 is From and 2 is CC, and every
            // list must keep that order.
            List<MAILAddress> result = new List<MAILAddress>();
            List<string> names = new List<string>();
            List<string> emails = new List<string>();
            List<string> emails2 = new List<string>();
            List<MAILAddress.MailAddressType> types = new List<MAILAddress.MailAddressType>();

            Regex reg = new Regex(@"(?<Name>(""|')([^\""'])+(""|'))(\s)?(?<Email>((<|\()([^>)])+(>|\))))?|(?<Email2>([^\s,;<>]+@[^\s,;<>]+\.[^\s,;<>]+))");

            names.Add(mm.ReceiverName);
            names.Add(mm.SenderName);
            names.Add(mm.CarbonCopy);

            emails2.Add(mm.ReceiverAddress);
            emails2.Add(mm.SenderAddress);
            // CC has no separate address field, so its slot is an empty placeholder and CC names
            // get no paired address.
            emails2.Add("");

            emails.Add(mm.To);
            emails.Add(mm.From);
            emails.Add(mm.CC);

            types.Add(MAILAddress.MailAddressType.To);
            types.Add(MAILAddress.MailAddressType.From);
            types.Add(MAILAddress.MailAddressType.CC);

            for (int i = 0; i < types.Count; i++)
            {
                string em = emails[i];
                string nam = names[i];
                List<MAILAddress> tmpRes = new List<MAILAddress>();

                if (string.IsNullOrEmpty(em))
                {
                    if (!string.IsNullOrEmpty(nam))
                    {
                        string[] naml = nam.Split(';');
                        string[] em2l = (!string.IsNullOrEmpty(emails2[i]) ? emails2[i].Split(';') : new string[] { });

                        for (int j = 0; j < naml.Length; j++)
                        {
                            MAILAddress ma = new MAILAddress();
                            if (naml[j].Contains("@")) ma.EmailAddress = naml[j].Trim();
                            else
                            {
                                ma.DisplayName = naml[j].Trim();
                                if (j < em2l.Length)
                                {
                                    ma.EmailAddress = em2l[j];
                                }
                            }
                            ma.AddressType = types[i];
                            tmpRes.Add(ma);
                        }
                    }
                }
                else
                {
                    MatchCollection mc = reg.Matches(em);
                    if (mc.Count > 0)
                    {
                        foreach (Match m in reg.Matches(em))
                        {
                            MAILAddress ma = new MAILAddress();
                            ma.DisplayName = m.Groups["Name"].Value;
                            ma.EmailAddress = m.Groups["Email"].Value;
                            ma.AddressType = types[i];
                            // A bare address fills only Email2, so it is used when no bracketed
                            // Email was captured.
                            if (string.IsNullOrEmpty(ma.EmailAddress)) ma.EmailAddress = m.Groups["Email2"].Value;
                            tmpRes.Add(ma);
                        }
                    }
                    else
                    {
                        MAILAddress ma = new MAILAddress();
                        // Fallback when nothing matches: the text after the first '<' is kept and
                        // every '>' is removed, so "x <abc>" becomes "abc".
                        if (em.Contains("<") && em.Contains(">"))
                        {
                            ma.EmailAddress = em.Substring(em.IndexOf("<") + 1).Replace(">", "");
                        }
                        else ma.EmailAddress = em;
                        ma.AddressType = types[i];
                        tmpRes.Add(ma);
                    }
                }

                // Entries whose display name is empty or looks like an address take the name at
                // the same index in the name field. A name field without ';' gives only one name,
                // so it can fill only the first entry.
                if (!string.IsNullOrEmpty(nam))
                {
                    string[] lnamn = null;
                    if (nam.Contains(";")) lnamn = nam.Split(';');
                    else lnamn = new string[] { nam };
                    for (int k = 0; k < tmpRes.Count; k++)
                    {
                        if (string.IsNullOrEmpty(tmpRes[k].DisplayName) || tmpRes[k].DisplayName.Contains("@"))
                        {
                            if (k < lnamn.Length)
                            {
                                tmpRes[k].DisplayName = lnamn[k];
                            }
                        }
                    }
                }

                result.AddRange(tmpRes.ToArray());
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Collection of MAPI message attachments.
    /// </summary>
    public class MAPIAttachmentCollection : System.Collections.Generic.List<MAPIAttachment>
    {
        /// <summary>
        /// Reference to the owning message, set at construction and replaceable through Parent.
        /// </summary>
        private MAPIMessage m_parentMessage = null;

        /// <summary>
        /// Initializes a new instance of the MAPIAttachmentCollection class.
        /// </summary>
        /// <param name="parentMessage">The parent MAPI message</param>
        public MAPIAttachmentCollection(MAPIMessage parentMessage)
        {
            m_parentMessage = parentMessage;
        }

        /// <summary>
        /// Gets or sets the parent MAPI message.
        /// </summary>
        public MAPIMessage Parent 
        {
            get { return m_parentMessage; }
            set { m_parentMessage = value;
            }
        }
    }

    /// <summary>
    /// Tools for working with email addresses in MAPI.
    /// </summary>
    public class MAPIEmailTools
    {
        /// <summary>
        /// Placeholder for parsing sender information from a sender line.
        /// </summary>
        /// <param name="senderLine">The sender line to parse</param>
        /// <returns>Always null</returns>
        public static MAPISenderInfo ExtractSenderInfo(string senderLine)
        {
            return null;
        }
    }
}
