namespace Belveza.Management.Tomcat
{
	/// <summary>
	/// A web application deployed on the server of its manager.
	/// </summary>
	public class TomcatWebapp
	{
		private TomcatManager m_manager = null;

		public TomcatWebapp(TomcatManager manager)
		{
			m_manager = manager;
		}

		public TomcatManager Manager
		{
			get { return m_manager; }
		}

		/// <summary>
		/// The context path, e.g. "/manager".
		/// </summary>
		public string Name { get; set; }
	}
}
