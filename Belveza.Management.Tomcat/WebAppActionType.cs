namespace Belveza.Management.Tomcat
{
    /// <summary>
    /// Aktionen die auf einer Web-Application ausgeführt werden können.
    /// </summary>
	public enum WebappActionType
    {
        /// <summary>
        /// Zero is the default, so an unset action is never a real one.
        /// </summary>
        Invalid = 0,
        Start = 1,
        Stop = 2,
        Reload = 3,
        Undeploy = 4
    }
}
