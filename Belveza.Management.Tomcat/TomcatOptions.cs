using System.IO;
using System.ServiceProcess;

namespace Belveza.Management.Tomcat
{
	/// <summary>
	/// The settings a configurator reads: the service, the installation, the host reached over SSH
	/// (Linux) and how user passwords are stored.
	/// </summary>
	public class TomcatOptions
	{
		private string m_confDir = null;

		public string ServiceName { get; set; }
		public string ServiceDisplayName { get; set; }
		/// <summary>
		/// The service runner (procrun) on Windows.
		/// </summary>
		public string ServiceExePath { get; set; }
		public ServiceStartMode ServiceStartMode { get; set; } = ServiceStartMode.Automatic;
		/// <summary>
		/// The account the Linux service runs as; empty means "tomcat".
		/// </summary>
		public string ServiceUserName { get; set; }
		public string HomePath { get; set; }

		/// <summary>
		/// The directory of server.xml and context.xml; unset, it is HomePath/conf.
		/// </summary>
		public string ConfDir
		{
			get { return m_confDir ?? (HomePath == null ? null : Path.Combine(HomePath, "conf")); }
			set { m_confDir = value; }
		}

		/// <summary>
		/// Empty or "auto" finds java on the Linux host.
		/// </summary>
		public string JvmPath { get; set; }
		public string DownloadURL { get; set; }
		public PasswordHashType PasswordHashType { get; set; }

		public string ComputerName { get; set; }
		public int ComputerPort { get; set; } = 22;
		public string ComputerUserName { get; set; }
		public string ComputerPassword { get; set; }
	}
}
