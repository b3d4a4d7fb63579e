namespace Belveza.Management.ELO
{
    /// <summary>
    /// Options for setting up ELO Database on Oracle
    /// </summary>
    public class OracleSetupOptions
    {
        /// <summary>
        /// DataPath (root path)
        /// </summary>
        public string DataPath { get; set; }

        /// <summary>
        /// TableSpace for log (e.g. elolog)
        /// </summary>
        public string TableSpaceLog { get; set; } = "elolog";

        /// <summary>
        /// TableSpace for SYS (e.g. eloSys)
        /// </summary>
        public string TableSpaceSys { get; set; } = "elosys";

        /// <summary>
        /// Archive name e.g. Archive1
        /// </summary>
        public string ArcName { get; set; } = "Archiv1";

        /// <summary>
        /// Database name     (e.g. eloam)
        /// </summary>
        public string AmDBName { get; set; } = "eloam";

        /// <summary>
        /// admin user name (e.g. elodbadmin)
        /// </summary>
        public string AdminUserName { get; set; } = "elodbadmin";
    }
}
