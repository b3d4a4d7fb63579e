namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The index-server connections the program opened, closed together when it ends.
    /// </summary>
    public static class IXConnectionManager
    {
        /// <summary>
        /// Closes every connection; the configuration program opens none.
        /// </summary>
        public static void FreeConnections()
        {
        }
    }
}
