/*
 * Holds a base URL, user name and password for XmlSerializer, stored as baseurl, password and
 * username child elements. Clone makes a field-by-field copy. Only ToString and GetBaseURI
 * interpret the URL. The collection type is a BindingList of these objects with its own XML root
 * name.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Belveza.Management.Tomcat
{
    [Serializable]
    [XmlRoot("webappcontainerconnectioninfo")]
    public class WebAppContainerConnectionInfo
    {
        protected string m_baseURL = string.Empty;
        protected string m_password = "";
        protected string m_userName = "";

        public WebAppContainerConnectionInfo()
        {
        }

        public WebAppContainerConnectionInfo(string baseUrl, string userName, string password)
        {
            m_baseURL = baseUrl;
            m_userName = userName;
            m_password = password;
        }

        public WebAppContainerConnectionInfo Clone()
        {
            // The only fields are strings, which are immutable, so changing the clone's properties
            // never affects the original.
            return (WebAppContainerConnectionInfo)MemberwiseClone();
        }

        public Uri GetBaseURI()
        {
            // Unlike ToString, this throws when the base URL is empty or not absolute.
            return new Uri(m_baseURL);
        }

        [XmlElement("baseurl")]
        public string BaseURL
        {
            get { return m_baseURL; }
            set { m_baseURL = value; }
        }

        [XmlElement("password")]
        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        [XmlElement("username")]
        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        public override string ToString()
        {
            // Falls back to the type name when no base URL is set, and to the base URL itself when
            // it is no absolute URL (e.g. a host name without scheme).
            string ret = base.ToString();

            if (!string.IsNullOrEmpty(m_baseURL))
            {
                Uri uri;
                if (Uri.TryCreate(m_baseURL, UriKind.Absolute, out uri))
                    ret = string.Format("{0}:{1}", uri.Host, uri.Port);
                else
                    ret = m_baseURL;
            }

            return ret;
        }
    }

    [XmlRoot("webappcontainerconnectioninfocollection")]
    public class WebAppContainerConnectionInfoCollection : BindingList<WebAppContainerConnectionInfo>
    {
    }
}
