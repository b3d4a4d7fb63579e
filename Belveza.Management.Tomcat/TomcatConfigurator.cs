/*
 * Abstract base for managing a Tomcat installation, holding a TomcatOptions that subclasses read.
 * Subclasses supply service creation and deletion, configuration of data sources, users, valves,
 * connectors and contexts, download and an existence check.
 */
using System;

namespace Belveza.Management.Tomcat
{
	public abstract class TomcatConfigurator : IDisposable
	{
		/// <summary>
		/// Leaves the home path null in the options.
		/// </summary>
		public TomcatConfigurator(string serviceName):
			this(serviceName, null) {}

		protected TomcatOptions m_options = null;

		public TomcatConfigurator(string serviceName, string homeDir)
		{
			m_options = new TomcatOptions();

			m_options.ServiceName = serviceName;
			m_options.HomePath = homeDir;
		}

		/// <summary>
		/// Stores the caller's options object itself, so later changes on either side are seen by
		/// both.
		/// </summary>
		public TomcatConfigurator(TomcatOptions options)
		{
			m_options = options;

		}

		public TomcatOptions Options
		{
			get { return m_options; }
		}

		#region IDisposable Members

		/// <summary>
		/// Does nothing here; virtual so subclasses can release their own resources.
		/// </summary>
		public virtual void Dispose()
		{
		}

		#endregion

		#region public members

		public abstract void CreateService();
		public abstract void DeleteService();

		public abstract void ConfigureDataSource(TomcatDataSource dataSource);
		public abstract void ConfigureUser(string userName, string password, string roles);
		public abstract void ConfigureValve(TomcatValve valve);
		public abstract void ConfigureConnector(TomcatConnector connector);
		public abstract void ConfigureContext( string path, string docBase, bool crossContext);

		public abstract void Download();

		public abstract bool ServiceExists();
		#endregion
	}
}
