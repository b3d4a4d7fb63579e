/*
 * Abstract base for talking to a Tomcat manager application over HTTP. The constructor stores the
 * base URL and credentials in a TomcatConnectionInfo, which GetServerInfo uses to fetch and parse
 * the plain-text serverinfo page into a TomcatInfo. Subclasses supply GetWebappList, and can
 * override CreateWebAppInstance to control how each listed web app becomes a TomcatWebapp. The
 * remaining helpers fetch any page without credentials and pull a meta-refresh target or an x.y.z
 * version number out of HTML text.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace Belveza.Management.Tomcat
{
    abstract public class TomcatManager : WebAppContainer
    {




        #region protected virtual methods
        /// <summary>
        /// The default builds a TomcatWebapp tied to this manager and always clears skipWebApp. An
        /// override can return a different instance or set the flag through the ref parameter.
        /// </summary>
        protected virtual TomcatWebapp CreateWebAppInstance(string webAppName, ref bool skipWebApp)
        {
            TomcatWebapp webapp = new TomcatWebapp(this);
            webapp.Name = webAppName;
            skipWebApp = false;
            return webapp;
        }
        #endregion

        #region public abstract methods
        abstract public TomcatWebapp[] GetWebappList();

        #endregion
        #region public ctors

        protected TomcatConnectionInfo m_connectionInfo = null;
        /// <summary>
        /// Stays null until a caller assigns ServiceInfo; nothing in this class fills it in.
        /// </summary>
        protected TomcatServiceInfo m_serviceInfo = null;


        public TomcatManager(string baseUrl, string userName, string password)
        {
            m_connectionInfo = new TomcatConnectionInfo( baseUrl,
                                                         userName,
                                                         password
                                                         );
         }
        #endregion



        #region public properties
        public TomcatConnectionInfo ConnectionInfo
        {
            get
            {
                return m_connectionInfo;
            }
        }

        public TomcatServiceInfo ServiceInfo
        {
            get
            {
                return m_serviceInfo;
            }
            set
            {
                m_serviceInfo = value;
            }
        }
        #endregion



        #region other public methods
        public TomcatInfo GetServerInfo()
        {
            TomcatInfo ret = new TomcatInfo();
            string url = m_connectionInfo.BaseURL;
            if (!url.EndsWith("/"))
                url = url + "/";
            using (WebClient client = new WebClient())
            {

                client.Credentials = new NetworkCredential(m_connectionInfo.UserName,
                                                     m_connectionInfo.Password
                                                     );
                // Uses the stored credentials; WebClient throws a WebException if the request
                // fails, and in that case no partial TomcatInfo is returned.
                string data = client.DownloadString(url + "manager/text/serverinfo");
                string[] lines = data.Split('\n');
                for(int i = 0; i< lines.Length; i++)
                {
                    // Splits at the first colon only, so a value that itself contains colons stays
                    // whole. "JVM Version: 11.0.2" gives the key "jvm version" and, after Trim,
                    // the value "11.0.2". Trim also removes any trailing carriage return left by
                    // splitting on '\n'.
                    string[] parts = lines[i].Split(new char[] { ':' }, 2);
                    // Keys are matched in lower case; any line whose key is not listed is ignored,
                    // and its TomcatInfo field keeps its "" default.
                    switch(parts[0].ToLower())
                    {
                        case "os name":
                            ret.OSName = parts[1].Trim();
                            break;
                        case "os version":
                            ret.OSVersion = parts[1].Trim();
                            break;
                        case "os architecture":
                            ret.OSArchitecture = parts[1].Trim();
                            break;
                        case "jvm version":
                            ret.JVMVersion = parts[1].Trim();
                            break;
                        case "jvm vendor":
                            ret.JVMVendor = parts[1].Trim();
                            break;
                        case "tomcat version":
                            ret.Version = parts[1].Trim();
                            break;
                    }
                }
            }
            return ret;
        }

        public string ExtractForwardUrl(string data)
        {
            string ret = null;
            // Case-insensitive, but it matches only http-equiv followed by content, both
            // double-quoted. For example, content="0; URL=/docs/" gives "/docs/", and the method
            // returns null when there is no such tag.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("meta http-equiv=\"refresh\" content=\"[0-9]+; URL=([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var match = regex.Match(data);
            if (match.Success)
            {
                ret = match.Groups[1].Value;
            }
            return ret;
        }
        public string ExtractVersion(string data)
        {
            string ret = null;
            // Returns the first three-part number found: "Apache Tomcat/9.0.65" gives "9.0.65",
            // while a two-part "8.5" alone gives null.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("([0-9]+\\.[0-9]+\\.[0-9]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var match = regex.Match(data);
            if (match.Success)
            {
                ret = match.Groups[1].Value;
            }
            return ret;
        }
        public string GetPageURLAsString(string url)
        {
            string ret = null;
            // Unlike GetServerInfo, no credentials are attached, so pages that need authentication
            // fail here.
            using (WebClient client = new WebClient())
            {
                
                ret = client.DownloadString(url);

            }
            return ret;
        }

        #endregion
    }
}
