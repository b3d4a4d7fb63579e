namespace Belveza.Management.ELO
{
    /// <summary>
    /// Java clent globals is a helper to modify the java client helper
    /// </summary>
    public static class JavaClientGlobals
    {
        /// <summary>
        /// Regex for the main windows title for finding the window
        /// </summary>
        public static string MainWindowTitleLoggedIn { get; set; } = @"ELO - (?<ProfileName>.+)\((?<UserName>[^\)]+)\)";

        /// <summary>
        /// ProgId for Java client
        /// </summary>
        public static string ProgId { get; set; } = "elo.enterprise";
    }
}
