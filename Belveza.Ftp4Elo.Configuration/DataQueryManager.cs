using System.IO;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The data queries (SQL files) of the server.
    /// </summary>
    public class DataQueryManager
    {
        private readonly string m_queriesPath;

        /// <param name="queriesPath">The queries' folder; null for the config folder's "queries".</param>
        public DataQueryManager(string queriesPath)
        {
            m_queriesPath = queriesPath;
        }

        /// <summary>
        /// The folder of the query files (created when missing).
        /// </summary>
        public string QueriesPath
        {
            get { return Directory.CreateDirectory(m_queriesPath ?? Path.Combine(Ftp4EloGlobals.ConfigPath, "queries")).FullName; }
        }
    }
}
