using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// Builds, inspects and unpacks zip files.
    /// </summary>
    public class ZipUtils
    {
        /// <summary>
        /// The sharing the files being zipped are opened with (ReadWrite for log files still written to).
        /// </summary>
        public FileShare FileShareMode { get; set; } = FileShare.Read;

        /// <summary>
        /// Writes the files into a new zip (replacing zipFile): as paths relative to baseDir, or by file name when baseDir is null.
        /// </summary>
        public void ProcessFiles(string[] files, string zipFile, string baseDir)
        {
            string root = baseDir == null ? null : Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipArchive zip = new ZipArchive(File.Create(zipFile), ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    string full = Path.GetFullPath(file);
                    string name = root != null && full.StartsWith(root) ? full.Substring(root.Length) : Path.GetFileName(full);
                    ZipArchiveEntry entry = zip.CreateEntry(name.Replace('\\', '/'));
                    entry.LastWriteTime = File.GetLastWriteTime(full);
                    using (Stream src = new FileStream(full, FileMode.Open, FileAccess.Read, FileShareMode))
                    using (Stream dst = entry.Open())
                    {
                        src.CopyTo(dst);
                    }
                }
            }
        }

        /// <summary>
        /// True for an update package: a zip holding UpdateInstaller.exe at its top.
        /// </summary>
        public bool IsAutoUpdatable(string zipFile)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                return zip.Entries.Any(e => String.Compare(e.FullName, "UpdateInstaller.exe", true) == 0);
            }
        }

        /// <summary>
        /// Unpacks the zip into a new temporary folder and returns that folder.
        /// </summary>
        public string UnzipFile(string zipFile)
        {
            return UnzipFile(zipFile, Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(zipFile) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss")));
        }

        /// <summary>
        /// Unpacks the zip into targetDir, replacing files there; returns targetDir.
        /// </summary>
        public string UnzipFile(string zipFile, string targetDir)
        {
            string root = Path.GetFullPath(targetDir);
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string path = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
            return root;
        }

        /// <summary>
        /// The distinct top-level folders of the zip's entries.
        /// </summary>
        public List<string> GetZipRootDirs(string zipFile)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                return zip.Entries.Select(e => e.FullName.Replace('\\', '/'))
                    .Where(n => n.IndexOf('/') > 0)
                    .Select(n => n.Substring(0, n.IndexOf('/')))
                    .Distinct().ToList();
            }
        }
    }

    /// <summary>
    /// Zips a configuration folder.
    /// </summary>
    public static class ZipConfigStore
    {
        /// <summary>
        /// Writes all files under configDir (those the filter accepts, all when it is null) into zipFile,
        /// with paths relative to configDir; the zip itself is left out when it lies in configDir.
        /// </summary>
        public static void Build(string configDir, string zipFile, Func<string, bool> filter)
        {
            string zip = Path.GetFullPath(zipFile);
            string[] files = Directory.GetFiles(configDir, "*", SearchOption.AllDirectories)
                .Where(f => Path.GetFullPath(f) != zip && (filter == null || filter(f))).ToArray();
            new ZipUtils().ProcessFiles(files, zip, configDir);
        }
    }
}
