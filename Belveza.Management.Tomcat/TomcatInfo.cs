/*
 * Plain holder for the server details that TomcatManager.GetServerInfo reads from the manager's
 * serverinfo text: operating system name, version and architecture, JVM vendor and version, and
 * the Tomcat version. Each property simply reads and writes its own private field, with no checks
 * or conversions. Because every field starts as an empty string, a value the server never reported
 * reads as "" and not as null, unless a caller assigns null directly.
 */
using System;

namespace Belveza.Management.Tomcat
{
    public class TomcatInfo
    {
        #region public properties
        public string JVMVendor
        {
            get
            {
                return m_jvmVendor;
            }
            set
            {
                m_jvmVendor = value;
            }
        }
        public string JVMVersion
        {
            get
            {
                return m_jvmVersion;
            }
            set
            {
                m_jvmVersion = value;
            }
        }
        public string OSArchitecture
        {
            get
            {
                return m_osArchitecture;
            }
            set
            {
                m_osArchitecture = value;
            }
        }
        public string OSName
        {
            get
            {
                return m_osName;
            }
            set
            {
                m_osName = value;
            }
        }
        public string OSVersion
        {
            get
            {
                return m_osVersion;
            }
            set
            {
                m_osVersion = value;
            }
        }
        public string Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        #endregion
        #region private members
        /// <summary>
        /// Starting values of "" let callers compare or display any property without a null check
        /// when a line was missing from the server response.
        /// </summary>
        private string m_osArchitecture = "";
        private string m_osName = "";
        private string m_osVersion = "";
        private string m_jvmVendor = "";
        private string m_jvmVersion = "";
        private string m_version = "";
        #endregion
    }
}
