namespace Belveza.Management.Tomcat
{
	/// <summary>
	/// The service a TomcatManager belongs to, set by the caller.
	/// </summary>
	public class TomcatServiceInfo
	{
	}
}
