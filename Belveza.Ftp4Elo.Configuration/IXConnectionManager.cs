using System;
using System.Collections.Generic;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The index-server connections the program opened, closed together when it ends.
    /// </summary>
    public static class IXConnectionManager
    {
        public static List<IDisposable> Connections { get; } = new List<IDisposable>();

        /// <summary>
        /// Closes and forgets every connection.
        /// </summary>
        public static void FreeConnections()
        {
            foreach (IDisposable connection in Connections)
                connection.Dispose();
            Connections.Clear();
        }
    }
}
