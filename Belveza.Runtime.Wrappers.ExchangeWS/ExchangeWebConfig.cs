/*
 * Holds the connection settings ExchangeWebClient2 reads: mail address, user and domain, password,
 * endpoint URL, shared mailbox, app-only OAuth identifiers and flags. Properties map to lowercase
 * XML elements for XmlSerializer, while the computed flags and the extra-parameter dictionary are
 * excluded. FromArgs builds an instance from switch/value argument pairs by matching property
 * names. The Password setter keeps only an encrypted form, which GetPasswordDecrypted reverses
 * when credentials are built.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Belveza.Security;
using System.Reflection;

namespace Belveza.Runtime.Wrappers.ExchangeWS
{
    public class ExchangeWebConfig : IExchangeWebConfig
    {
        #region code
        /// <summary>
        /// Reads args as switch/value pairs: for example "-url X --impersonateuser true" sets Url
        /// and ImpersonateUser. Up to two leading '-' and then one '/' are stripped, and the rest
        /// is matched case-insensitively to a public instance property. The value is converted with
        /// Convert.ChangeType to that property's type, so "true" becomes a bool, and unmatched
        /// names go to OtherParameters. A switch with no value after it throws
        /// IndexOutOfRangeException, a repeated unmatched name throws from Dictionary.Add, and
        /// read-only names such as IsValid fail in SetValue.
        /// </summary>
        public static ExchangeWebConfig FromArgs(string[] args)
        {
            ExchangeWebConfig wc = new ExchangeWebConfig();
            for (int i = 0; i < args.Length; i++)
            {
                string argName = args[i];

                //remove all known switch characters
                if (argName.StartsWith("-"))
                    argName = argName.Substring(1);
                if (argName.StartsWith("-"))
                    argName = argName.Substring(1);
                if (argName.StartsWith("/"))
                    argName = argName.Substring(1);

                PropertyInfo pi= typeof(ExchangeWebConfig).GetProperty(argName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                if (pi != null)
                {
                    // The value is assigned through the property setter, so a password given here
                    // is stored encrypted.
                    pi.SetValue(wc, Convert.ChangeType(args[++i], pi.PropertyType), null);
                }
                else
                {
                    wc.m_otherParameters.Add(argName, args[++i]);
                }
            }
            return wc;
        }

        #endregion code

    #region members

    private string m_appId = null;
    private string m_caption = null;
    private string m_clientSecret = null;
    private string m_mailAddress = null;
    private string m_userName = null;
    private string m_userDomain = null;
    private string m_password = null;
    private string m_sharedMailboxName = null;
    private string m_url = null;
    private string m_tenantId = null;

    /// <summary>
    /// Case-insensitive store for arguments FromArgs could not map to a property; not serialized.
    /// </summary>
    private Dictionary<string, string> m_otherParameters = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        private bool m_impersonateUser=false;
        private bool m_traceAutoDiscover=false;

        #endregion members

        #region public

        //required for serialization
        public ExchangeWebConfig()
        {
        }

        /// <summary>
        /// The arguments go through the property setters, so the password is encrypted on
        /// assignment.
        /// </summary>
        public ExchangeWebConfig(string mailAddress, string userName, string password, string url)
        {
            MailAddress = mailAddress;
            UserName = userName;
            Password = password;
            Url = url;
        }

        [XmlIgnore()]
        public Dictionary<string, string> OtherParameters
        {
            get { return m_otherParameters; }

        }

        [XmlElement("appid")]
        public string AppId
        {
            get
            {
                return m_appId;
            }

            set
            {
                m_appId = value;
            }
        }

        [XmlElement("caption")]
        public string Caption
        {
            get
            {
                return m_caption;
            }

            set
            {
                m_caption = value;
            }
        }

        [XmlElement("clientsecret")]
        public string ClientSecret
        {
            get
            {
                return m_clientSecret;
            }

            set
            {
                m_clientSecret = value;
            }
        }

        [XmlElement("impersonateuser")]
        public bool ImpersonateUser
        {
            get
            {
                return m_impersonateUser;
            }

            set
            {
                m_impersonateUser = value;
            }
        }

        [XmlElement("mailaddress")]
        public string MailAddress
        {
            get
            {
                return m_mailAddress;
            }

            set
            {
                m_mailAddress = value;
            }
        }

        /// <summary>
        /// Stores the value encrypted unless it is null, empty or already recognised as encrypted,
        /// so an encrypted value read back from XML is not encrypted twice. The getter returns the
        /// stored form, so serialization writes the encrypted text.
        /// </summary>
        [XmlElement("password")]
        public string Password
        {
            get
            {
                return m_password;
            }

            set
            {
                m_password = value;
                if(!string.IsNullOrEmpty(value))
                { 
                    if(!Belveza.Security.Utils.IsEncrypted(value))
                    {
                        m_password = Belveza.Security.Utils.EncryptPassword(value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns plain text for an encrypted stored value; any other stored value, including null
        /// or empty, comes back unchanged.
        /// </summary>
        public string GetPasswordDecrypted()
        {
            if (!string.IsNullOrEmpty(m_password))
            {
                if (Belveza.Security.Utils.IsEncrypted(m_password))
                {
                    return Belveza.Security.Utils.DecryptPassword(m_password);
                }
            }
            return m_password;
        }

        [XmlElement("sharedmailboxaddress")]
        public string SharedMailboxAddress
        {
            get
            {
                return m_sharedMailboxName;
            }

            set
            {
                m_sharedMailboxName = value;
            }
        }

        [XmlElement("url")]
        public string Url
        {
            get
            {
                return m_url;
            }

            set
            {
                m_url = value;
            }
        }

        [XmlElement("userdomain")]
        public string UserDomain
        {
            get
            {
                return m_userDomain;
            }

            set
            {
                m_userDomain = value;
            }
        }

        [XmlElement("username")]
        public string UserName
        {
            get
            {
                return m_userName;
            }

            set
            {
                m_userName = value;
            }
        }

        [XmlElement("tenantid")]
        public string TenantId
        {
            get
            {
                return m_tenantId;
            }

            set
            {
                m_tenantId = value;
            }
        }


        [XmlElement("traceautodiscover")]
        public bool TraceAutoDiscover
        {
            get
            {
                return m_traceAutoDiscover;
            }

            set
            {
                m_traceAutoDiscover = value;
            }
        }

        /// <summary>
        /// True when both user name and password are set, or when app-only OAuth is fully
        /// configured; a config that relies on default Windows credentials reports false.
        /// </summary>
        [XmlIgnore()]
        public bool IsValid
        {
            get
            {
                bool b = !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
                    if (!b)
                        b = this.IsAdvancedAuth;
                return b;
            }

        }

        /// <summary>
        /// Tenant id, client secret and app id must all be non-empty; if any is missing, the client
        /// falls back to password or default credentials.
        /// </summary>
        [XmlIgnore()]
        public bool IsAdvancedAuth
        {
            get
            {
                return !string.IsNullOrEmpty(TenantId) && !string.IsNullOrEmpty(ClientSecret) && !string.IsNullOrEmpty(AppId); 
            }
        }

        #endregion
    }

    /// <summary>
    /// The settings contract ExchangeWebClient2 depends on. Its Init writes UserName, MailAddress
    /// and UserDomain back through the setters, so implementations have to accept those writes.
    /// </summary>
    public interface IExchangeWebConfig
    {
        string AppId { get; set; }
        string Caption { get; set; }
        string ClientSecret { get; set; }
        bool IsValid { get; }
        bool IsAdvancedAuth { get; }
        bool ImpersonateUser { get; set; }
        string MailAddress { get; set; }
        Dictionary<string, string> OtherParameters { get; }
        string Password { get; set; }
        string SharedMailboxAddress { get; set; }
        string TenantId { get; set; }
        bool TraceAutoDiscover { get; set; }
        string Url { get; set; }
        string UserName { get; set; }
        string UserDomain { get; set; }

        /// <summary>
        /// Supplies the plain-text password for WebCredentials; null or empty makes the client use
        /// the process's default credentials.
        /// </summary>
        string GetPasswordDecrypted();
    }
}
