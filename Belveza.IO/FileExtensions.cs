using System;
using System.IO;
using System.Linq;

namespace Belveza.IO
{
    /// <summary>
    /// Collects File and Directory Extensions
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// Gets the latest LastWriteTime of the files within a DirectoryInfo object
        /// </summary>
        /// <param name="di">DirectoryInfo object</param>
        /// <param name="filter">e.g. *.txt</param>
        /// <param name="so">SearchOption</param>
        /// <returns>last write time (local time), or null if no file matches</returns>
        public static Nullable<DateTime> GetLastFileWriteTime(this DirectoryInfo di, string filter = "*.*", SearchOption so = SearchOption.AllDirectories)
        {
            Nullable<DateTime> lft = null;
            foreach(var fi in di.EnumerateFiles(filter, so))
            {
                // The first file seeds the value, later files replace it only when strictly newer,
                // so ties keep the earlier one.
                if (!lft.HasValue || fi.LastWriteTime > lft.Value)
                {
                    lft = fi.LastWriteTime;
                }
            }
            // Stays null when nothing matches the filter.
            return lft;
        }

        /// <summary>
        /// Escapes a file name
        /// </summary>
        /// <param name="fi">FileInfo object</param>
        /// <returns>escaped valid (but long) file name</returns>
        public static string EscapeFileName(this FileInfo fi) => EscapeFileName(fi.FullName);

        /// <summary>
        /// Escapes a file name
        /// </summary>
        /// <param name="fileName">complete file name</param>
        /// <returns>escaped valid (but long) file name</returns>
        public static string EscapeFileName(this string fileName)
        {
            string path = null;
            string evalFile = null;
            if (fileName.Contains("\\") || fileName.Contains("/"))
            {
                // Splitting keeps the folder part apart so only the last segment is escaped;
                // either separator triggers the split.
                path = Path.GetDirectoryName(fileName);
                evalFile = Path.GetFileName(fileName);
            } else
            {
                evalFile = fileName;
            }

            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var c in invalidChars)
            {
                if (evalFile.Contains(c.ToString()))
                {
                    // Only the name part is scanned, so the directory separators, which are
                    // themselves invalid file name characters, survive in the kept folder part.
                    // Example: "C:\\logs\\a:b?.txt" gives "C:\\logs\\a_b_.txt".
                    evalFile = evalFile.Replace(c, '_');
                }
            }

            // A name with a separator but no folder part, e.g. "\\a.txt" with a null directory,
            // returns just the escaped name.
            if (!String.IsNullOrEmpty(path))
                evalFile = Path.Combine(path, evalFile);
            return evalFile;
        }
    }
}
