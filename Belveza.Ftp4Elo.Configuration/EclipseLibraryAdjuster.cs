using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Belveza.Runtime.InteropServices.Java.Configuration;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// Re-points the jars of an Eclipse workspace into a lib folder: the archives of its user libraries
    /// (org.eclipse.jdt.core.userLibrary.NAME in .metadata/.plugins/org.eclipse.core.runtime/.settings/org.eclipse.jdt.core.prefs)
    /// and the jar entries of its projects' .classpath files whose file the lib folder holds.
    /// </summary>
    public class EclipseLibraryAdjuster
    {
        private const string UserLibraryKey = "org.eclipse.jdt.core.userLibrary.";
        private const string UserLibraryContainer = "org.eclipse.jdt.USER_LIBRARY/";

        /// <summary>
        /// A user library of the workspace and what AdjustLibraries found about it.
        /// </summary>
        public class EclipseLibrary
        {
            public string LibName { get; set; }

            /// <summary>
            /// Some of its jars are not in the lib folder.
            /// </summary>
            public bool HasMissingFiles { get; set; }

            /// <summary>
            /// A project's .classpath uses it.
            /// </summary>
            public bool HasReferences { get; set; }

            /// <summary>
            /// It was deleted from the workspace because no project uses it.
            /// </summary>
            public bool Removed { get; set; }
        }

        /// <summary>
        /// The user libraries by name, filled by AdjustLibraries.
        /// </summary>
        public Dictionary<string, EclipseLibrary> AllLibraries { get; } = new Dictionary<string, EclipseLibrary>();

        public static bool IsEclipseWorkspace(string path)
        {
            return Directory.Exists(Path.Combine(path, ".metadata"));
        }

        /// <summary>
        /// The Eclipse program: eclipse(.exe) in an "eclipse" folder at the top of a drive, in the home folder or in /opt, or on the PATH; null if none.
        /// </summary>
        public static string GetEclipseIDEPath()
        {
            string exe = Environment.OSVersion.Platform == PlatformID.Win32NT ? "eclipse.exe" : "eclipse";
            IEnumerable<string> dirs = DriveInfo.GetDrives().Select(d => Path.Combine(d.Name, "eclipse"))
                .Concat(new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "eclipse"), "/opt/eclipse" })
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));
            return dirs.Select(d => Path.Combine(d, exe)).FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Points each user library's archives and each project's matching jar entries at libDir;
        /// with removeUnused, deletes the user libraries no project uses.
        /// </summary>
        public void AdjustLibraries(string workspace, string libDir, bool removeUnused)
        {
            AllLibraries.Clear();
            string lib = Path.GetFullPath(libDir).Replace('\\', '/');
            List<string> usedLibraries = new List<string>();

            foreach (string classpath in Directory.GetDirectories(workspace).Select(d => Path.Combine(d, ".classpath")).Where(File.Exists))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(classpath);
                bool changed = false;
                foreach (XmlElement entry in doc.SelectNodes("/classpath/classpathentry"))
                {
                    string path = entry.GetAttribute("path");
                    if (entry.GetAttribute("kind") == "con" && path.StartsWith(UserLibraryContainer))
                        usedLibraries.Add(path.Substring(UserLibraryContainer.Length));
                    else if (entry.GetAttribute("kind") == "lib" && path.EndsWith(".jar", StringComparison.OrdinalIgnoreCase))
                    {
                        string target = lib + "/" + fileName(path);
                        if (target != path && File.Exists(target))
                        {
                            entry.SetAttribute("path", target);
                            changed = true;
                        }
                    }
                }
                if (changed)
                    doc.Save(classpath);
            }

            string prefsFile = Path.Combine(workspace, ".metadata", ".plugins", "org.eclipse.core.runtime", ".settings", "org.eclipse.jdt.core.prefs");
            if (!File.Exists(prefsFile))
                return;
            JavaPropertiesFile prefs = JavaPropertiesFile.FromFile(prefsFile);
            foreach (var value in prefs.Entries.OfType<JavaPropertiesFile.JavaPropertyValue>().Where(v => v.Name.StartsWith(UserLibraryKey)).ToList())
            {
                EclipseLibrary library = new EclipseLibrary { LibName = value.Name.Substring(UserLibraryKey.Length) };
                library.HasReferences = usedLibraries.Contains(library.LibName);
                AllLibraries[library.LibName] = library;
                if (removeUnused && !library.HasReferences)
                {
                    prefs.Entries.Remove(value);
                    library.Removed = true;
                    continue;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value.Value);
                foreach (XmlElement archive in doc.SelectNodes("/userlibrary/archive"))
                {
                    string target = lib + "/" + fileName(archive.GetAttribute("path"));
                    archive.SetAttribute("path", target);
                    library.HasMissingFiles |= !File.Exists(target);
                }
                value.Value = doc.OuterXml;
            }
            prefs.Save(prefsFile);
        }

        private static string fileName(string path)
        {
            return path.Substring(path.Replace('\\', '/').LastIndexOf('/') + 1);
        }
    }
}
