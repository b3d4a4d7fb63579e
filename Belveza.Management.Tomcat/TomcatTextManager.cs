using System;
using System.Collections.Generic;
using System.Net;

namespace Belveza.Management.Tomcat
{
	/// <summary>
	/// A TomcatManager speaking the manager application's text interface (/manager/text/...),
	/// which needs a user with the manager-script role.
	/// </summary>
	public class TomcatTextManager : TomcatManager
	{
		public TomcatTextManager(string baseUrl, string userName, string password) : base(baseUrl, userName, password)
		{
		}

		/// <summary>
		/// Reads /manager/text/list: after the "OK - ..." line one "path:state:sessions:docBase" line
		/// per web application.
		/// </summary>
		public override TomcatWebapp[] GetWebappList()
		{
			var ret = new List<TomcatWebapp>();
			string url = m_connectionInfo.BaseURL;
			if (!url.EndsWith("/"))
				url = url + "/";
			using (WebClient client = new WebClient())
			{
				client.Credentials = new NetworkCredential(m_connectionInfo.UserName, m_connectionInfo.Password);
				string[] lines = client.DownloadString(url + "manager/text/list").Replace("\r", "").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 1; i < lines.Length; i++)
				{
					bool skip = false;
					TomcatWebapp webapp = CreateWebAppInstance(lines[i].Split(':')[0], ref skip);
					if (!skip)
						ret.Add(webapp);
				}
			}
			return ret.ToArray();
		}
	}
}
