namespace Belveza.Ftp4Elo.Configuration.UI
{
	/// <summary>
	/// The actions the ribbon runs on the active section.
	/// </summary>
	public enum ContextAction
	{
		New,
		Edit,
		Delete
	}

	/// <summary>
	/// A section that runs some of the <see cref="ContextAction"/>s.
	/// </summary>
	public interface IContextControl
	{
		bool SupportsAction(ContextAction action);

		void Execute(ContextAction action);
	}

	/// <summary>
	/// Settings shared by the configuration dashboards.
	/// </summary>
	public class ConfigDashboard
	{
		/// <summary>
		/// The customer the support tool is told about; none when empty.
		/// </summary>
		public static string LicenseeName { get; set; }
	}
}
