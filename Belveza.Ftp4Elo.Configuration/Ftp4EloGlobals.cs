using System;
using System.IO;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The folders of an installation, derived from its home folder, and the settings given at start.
    /// The folder paths are created when read.
    /// </summary>
    public static class Ftp4EloGlobals
    {
        private static string m_homePath;
        private static string m_configPath;
        private static string m_libPath;

        /// <summary>
        /// The installation's home; by default two levels above the current directory (home/bin/x64).
        /// </summary>
        public static string HomePath
        {
            get { return m_homePath ?? Path.GetFullPath(Path.Combine(Environment.CurrentDirectory, "..", "..")); }
            set { m_homePath = value; }
        }

        /// <summary>
        /// The folder of server.xml; by default home/res/conf.
        /// </summary>
        public static string ConfigPath
        {
            get { return folder(m_configPath ?? Path.Combine(HomePath, "res", "conf")); }
            set { m_configPath = value; }
        }

        /// <summary>
        /// The server's jar folder; by default home/common/lib.
        /// </summary>
        public static string LibPath
        {
            get { return folder(m_libPath ?? Path.Combine(HomePath, "common", "lib")); }
            set { m_libPath = value; }
        }

        public static string BinPath { get { return folder(Path.Combine(HomePath, "bin")); } }

        public static string ExportPath { get { return folder(Path.Combine(HomePath, "export")); } }

        public static string PropertyBagsPath { get { return folder(Path.Combine(ConfigPath, "propertybags")); } }

        /// <summary>
        /// Where downloads (JDK zips) are kept.
        /// </summary>
        public static string RepositoryPath { get { return folder(Path.Combine(HomePath, "repository")); } }

        /// <summary>
        /// Where downloaded JDKs are unpacked.
        /// </summary>
        public static string JavaPath { get { return folder(Path.Combine(HomePath, "common", "java")); } }

        public static string LoggerConfigFile { get { return Path.Combine(ConfigPath, "log4j.properties"); } }

        public static string StageName { get; set; }

        public static string SourcePath { get; set; }

        public static string IXPluginsPath { get; set; }

        public static string SideBarPath { get; set; }

        /// <summary>
        /// A monitor of the server's status, disposed when the program ends.
        /// </summary>
        public static IDisposable StatusMonitor { get; set; }

        private static string folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
