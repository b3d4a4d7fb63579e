/*
 * XML-serializable Tomcat connection details with root element tomcatconnectioninfo; both
 * constructors defer entirely to WebAppContainerConnectionInfo.
 */
using System;
using System.Xml.Serialization;
using System.Security;
using log4net;

namespace Belveza.Management.Tomcat
{
	[Serializable]
	[XmlRoot("tomcatconnectioninfo")]
    public class TomcatConnectionInfo : WebAppContainerConnectionInfo
    {
		public TomcatConnectionInfo(){}

		public TomcatConnectionInfo(string baseUrl, string userName, string password)
			: base(baseUrl, userName, password)
		{}
    }
}
