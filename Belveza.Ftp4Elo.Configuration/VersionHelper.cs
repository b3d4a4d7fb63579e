using System;
using System.IO;

namespace Belveza.Ftp4Elo.Configuration
{
    public static class VersionHelper
    {
        /// <summary>
        /// The installed package's version: the first line of home/version.txt (e.g. 1.2.3.4).
        /// </summary>
        public static Version GetPackageVersion()
        {
            return new Version(File.ReadAllLines(Path.Combine(Ftp4EloGlobals.HomePath, "version.txt"))[0].Trim());
        }
    }
}
