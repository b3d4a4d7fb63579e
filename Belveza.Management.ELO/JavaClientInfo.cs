namespace Belveza.Management.ELO
{
    /// <summary>
    /// Represents client information
    /// </summary>
    public class JavaClientInfo
    {
        /// <summary>
        /// Path to client exe
        /// </summary>
        public string ClientExe { get; set; }

        /// <summary>
        /// Client version as string
        /// </summary>
        public string ClientVersion { get; set; }

        /// <summary>
        /// Indicating whether client is installed
        /// </summary>
        public bool IsInstalled { get; set; }

        /// <summary>
        /// is client exe missing within psth
        /// </summary>
        public bool IsClientExeMissing { get; set; }
    }
}
