/*
 * Groups log files whose names differ only by a date stamp under one base name, scans folders for
 * .log files and their rotated copies, and prunes entries that a scan did not find. GetLogFiles
 * and SyncLogFileList share an update cycle id. A caller passes the same Guid to both, so each
 * file found in one pass is stamped with it, and anything still carrying another id is removed.
 * The other helpers read or rewrite a log4j properties file, look up viewers in the Windows
 * registry, and launch a viewer or a tail program on a log.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Belveza.Diagnostics.Loggers.Log4j
{
    public class Log4jUtils
    {
        /// <summary>
        /// Removes the date part from the log file name
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public static string GetNormalizedLogFileName(string fullName)
        {
            string fileName = System.IO.Path.GetFileName(fullName);
            // The pattern matches a yyyy-mm-dd date, optionally followed by a dot and one digit
            // such as 2024-01-15.3, and only the first match in the name is used.
            Regex rx = new Regex(@"\d{4}-\d{2}-\d{2}(\.\d)?", RegexOptions.Compiled);
            Match m = rx.Match(fileName);
            if (m.Success)
            {
                string ext = Path.GetExtension(fileName);

                // When the date is not itself the extension, the extension is cut off first, so
                // app-2024-01-15.log becomes app-2024-01-15, then app- after the replace, then
                // app.
                if (ext != "." + m.Value) fileName = Path.GetFileNameWithoutExtension(fileName);
                fileName = fileName.Replace(m.Value, "");
                // Only one trailing separator of each kind is trimmed, a dot first and then a
                // dash.
                if (fileName.EndsWith(".")) fileName = fileName.Substring(0, fileName.Length - 1);
                if (fileName.EndsWith("-")) fileName = fileName.Substring(0, fileName.Length - 1);

                // The normalized name stays in the original file's directory.
                string ret = System.IO.Path.Combine(Path.GetDirectoryName(fullName), fileName);

                // Restores the extension dropped above, so app-2024-01-15.log becomes app.log; a
                // date that was the extension stays removed, so app.log.2024-01-01 becomes app.log.
                if (!ret.EndsWith(ext) && ext != "." + m.Value) ret += ext;
                return ret;



            }
            else return fullName;
        }

        /// <summary>
        /// Uses a fresh list and a new cycle id, so every entry is new and no SyncLogFileList pass
        /// is needed.
        /// </summary>
        public static Log4jLogFile[] GetLogFiles(string path, bool recursive)
        {
            List<Log4jLogFile> fileList = new List<Log4jLogFile>();
            GetLogFiles(path, recursive, fileList, Guid.NewGuid());
            return fileList.ToArray();
        }

        /// <summary>
        /// Merges into ret, which may already hold entries from an earlier scan; existing entries
        /// are found with IndexOf, so matching depends on how Log4jLogFile compares. A missing
        /// directory leaves ret untouched.
        /// </summary>
        public static void GetLogFiles(string path, bool recursive, IList<Log4jLogFile> ret, Guid updateCycleId)
        {
            string[] allFiles = null;
            if (!Directory.Exists(path)) return;

            // Every file is listed, not only .log ones, because rotated copies such as app.log.1
            // are matched against allFiles further down.
            allFiles = Directory.GetFiles(path, "*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

            // Only names ending in .log become entries; a dated file like app-2024-01-15.log
            // normalizes to app.log and joins that entry.
            foreach (string fileName in allFiles.Where(f => f.EndsWith(".log", StringComparison.CurrentCultureIgnoreCase)))
            {
                string normalizedFileName = Log4jUtils.GetNormalizedLogFileName(fileName);
                Log4jLogFile lf = new Log4jLogFile(normalizedFileName);
                int idx = ret.IndexOf(lf);
                if (idx >= 0)
                {
                    lf = ret[idx];
                }
                else
                {
                    ret.Add(lf);
                }
                // Stamping the entry keeps it alive in the next SyncLogFileList call with this id.
                lf.UpdateCycleId = updateCycleId;
                // A name that changed under normalization is a dated copy, so it is stored as a
                // version of the base entry rather than as its own item; the comparison is
                // case-sensitive.
                if (string.Compare(normalizedFileName, fileName) != 0)
                {
                    Log4jLogFile v = new Log4jLogFile(fileName);
                    idx = lf.Versions.IndexOf(v);
                    if (idx >= 0)
                    {
                        lf.Versions[idx].UpdateCycleId = updateCycleId;
                    }
                    else
                    {
                        v.UpdateCycleId = updateCycleId;
                        lf.Versions.Add(v);
                    }

                }
                else
                {
                    // For an undated file, siblings whose path starts with LogBaseFullName, other
                    // than the file itself, are collected as its versions.
                    if (!string.IsNullOrEmpty(lf.LogBaseFullName))
                    {
                        foreach (string bakFileName in allFiles.Where(f => f.StartsWith(lf.LogBaseFullName, StringComparison.CurrentCultureIgnoreCase) && Path.GetFileName(f) != lf.Name))
                        {
                            Log4jLogFile v = new Log4jLogFile(bakFileName);
                            idx = lf.Versions.IndexOf(v);
                            if (idx >= 0)
                            {
                                lf.Versions[idx].UpdateCycleId = updateCycleId;
                            }
                            else
                            {
                                v.UpdateCycleId = updateCycleId;
                                lf.Versions.Add(v);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Scans every line, trimmed, for a case-insensitive log4j.appender.FI.File= prefix. Later
        /// matches overwrite earlier ones, so the last one wins, and the result is null when none
        /// is found.
        /// </summary>
        public static string GetLogFilePath(string log4jPropsFile)
        {
            string ret = null;
            const string lookFor = "log4j.appender.FI.File=";
            using (StreamReader sr = new StreamReader(log4jPropsFile, Encoding.Default))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith(lookFor, StringComparison.CurrentCultureIgnoreCase))
                    {
                        ret = line.Substring(lookFor.Length);
                    }

                }
            }
            return ret;
        }






        /// <summary>
        /// Looks up two keys in HKEY_CLASSES_ROOT. The extension key's default value names a file
        /// type, and that type's shell\verb\command default value is the command line. The result
        /// is null if either key or value is missing.
        /// </summary>
        public static string GetShellCommand(string ext, string verb)
        {
            string ret = null;
            using (RegistryKey rootKey = Registry.ClassesRoot.OpenSubKey(ext))
            {
                if (rootKey != null)
                {
                    string cmdPath = (string)rootKey.GetValue("");
                    if (!string.IsNullOrEmpty(cmdPath))
                    {
                        using (RegistryKey val = Registry.ClassesRoot.OpenSubKey(cmdPath + "\\shell\\" + verb + "\\command"))
                        {
                            if (val != null) ret = (string)val.GetValue("");
                        }
                    }
                }
            }
            return ret;

        }

        /// <summary>
        /// Checks the 64-bit registry view first and then the 32-bit one, and takes the default
        /// value of Software\Notepad++ as the install folder. When neither view yields a folder,
        /// the result is null or empty.
        /// </summary>
        public static string GetNotepadPlusPlusPath()
        {
            string ret = null;
            foreach (RegistryView view in new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    using (RegistryKey baseKey = hklm.OpenSubKey(@"Software\Notepad++"))
                    {
                        if (baseKey != null)
                        {
                            ret = (string)baseKey.GetValue("");
                            if (!string.IsNullOrEmpty(ret))
                            {
                                ret = System.IO.Path.Combine(ret, "notepad++.exe");
                                break;
                            }
                        }
                    }
                }

            }
            return ret;
        }

        /// <summary>
        /// Builds a command template containing %1, substitutes the file name, and runs it through
        /// the WScript.Shell COM object. When no template is found, it falls back to
        /// Process.Start(fileName), which lets the shell choose the handler.
        /// </summary>
        public static void OpenLogFile(string fileName, LogFileViewer viewer = LogFileViewer.SystemDefault, string addSearchPath = null)
        {
            string ext = ".log";
            string command = null;

            if (viewer == LogFileViewer.NotepadPlusPlus)
            {
                string npp = null;


                if (string.IsNullOrEmpty(npp))
                {
                    // The search order is the entry assembly's folder, then addSearchPath, each
                    // with a notepad++ subfolder. The registry install is tried only when both
                    // fail.
                    List<string> lookInto = new List<string>();
                    lookInto.AddRange(new string[] {
                        Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))
                    });
                    if (!string.IsNullOrEmpty(addSearchPath)) lookInto.Add(addSearchPath);
                    foreach (string look in lookInto)
                    {
                        string candidate = Path.Combine(look, "notepad++", "notepad++.exe");
                        if (File.Exists(candidate))
                        {
                            npp = candidate;
                            break;
                        }
                    }
                }


                if (string.IsNullOrEmpty(npp))
                {
                    npp = GetNotepadPlusPlusPath();
                }

                if (!string.IsNullOrEmpty(npp))
                {
                    // A %1 placeholder lets both viewer paths share the substitution below.
                    command = "\"" + npp + "\" %1";
                }
            }
            else
            {
                command = GetShellCommand(ext, "open");
            }

            if (!string.IsNullOrEmpty(command))
            {
                // A template that already quotes %1 gets the bare name, to avoid doubled quotes.
                // Otherwise the name is wrapped, so notepad.exe %1 with C:\My Logs\a.log becomes
                // notepad.exe "C:\My Logs\a.log".
                if (command.Contains("\"%1\""))
                {
                    command = command.Replace("%1", fileName);
                }
                else
                {
                    command = command.Replace("%1", "\"" + fileName + "\"");
                }

                // The object is late-bound through dynamic. The finally block releases it even if
                // Run throws.
                Type shellObjType = Type.GetTypeFromProgID("WScript.Shell");
                dynamic shellObj = null;
                try
                {
                    shellObj = Activator.CreateInstance(shellObjType);
                    shellObj.Run(command);
                }
                finally
                {
                    if (shellObj != null) Marshal.ReleaseComObject(shellObj);
                }

            }
            else
            {
                Process.Start(fileName);
            }
        }

        /// <summary>
        /// Removes entries and versions whose cycle id differs from the given one, meaning the last
        /// GetLogFiles pass with that id did not see them. Iterating over ToArray copies makes
        /// removal during the loop possible.
        /// </summary>
        public static void SyncLogFileList(IList<Log4jLogFile> fileList, Guid updateCycleId)
        {
            foreach (Log4jLogFile f in fileList.ToArray())
            {
                if (!f.UpdateCycleId.Equals(updateCycleId))
                {
                    fileList.Remove(f);
                }
                else
                {
                    foreach (Log4jLogFile v in f.Versions.ToArray())
                    {
                        if (!v.UpdateCycleId.Equals(updateCycleId))
                        {
                            f.Versions.Remove(v);
                        }

                    }
                    // The change notification is raised only for entries that survive.
                    f.RaisePropsChanged();
                }
            }
        }

        /// <summary>
        /// Loads the properties file, sets the root logger's level when one is given, and points
        /// the file property of the root logger's first appender at logFilePath. If the root logger
        /// lists no appenders, FI is used. It throws if rootLogger or that appender is missing.
        /// </summary>
        public static void SetLogFilePathLevel(string log4jPropsFile, string logFilePath, Log4jLogLevel? level, bool makeBackupFile)
        {
            Log4jSettingsFile stf = Log4jSettingsFile.FromFile(log4jPropsFile);
            Log4jLogger root = stf.Loggers.GetByName("rootLogger");
            bool changed = true;
            if (root != null)
            {
                if (level.HasValue) root.Level = level.Value;

                string appName = "FI";
                if (root.AppenderNames != null && root.AppenderNames.Length > 0) appName = root.AppenderNames[0];
                if (!string.IsNullOrEmpty(logFilePath))
                {
                    // Backslashes are an escape character in Java properties files, so
                    // C:\logs\app.log is written as C:/logs/app.log.
                    logFilePath = logFilePath.Replace("\\", "/");
                    var app = stf.Appenders.GetByName(appName);
                    if (app != null)
                    {
                        // If the appender has no file property, one is added.
                        Log4jAppenderProperty prop = app.Properties.GetByName("file");
                        if (prop != null)
                        {
                            prop.Value = logFilePath;
                        }
                        else
                        {
                            prop = new Log4jAppenderProperty()
                            {
                                Name = "file",
                                Value = logFilePath
                            };
                            app.Properties.Add(prop);
                        }

                    }
                    else
                    {
                        throw new Exception("Cannot find appender " + appName);
                    }

                }
            }
            else
            {
                throw new Exception("Cannot find rootLogger definition");
            }





            // Because changed is never set to false, the file is rewritten whenever no exception
            // occurred.
            if (changed)
            {
                if (makeBackupFile)
                {
                    // Any earlier .bak copy is overwritten.
                    string destFileName = log4jPropsFile + ".bak";
                    File.Copy(log4jPropsFile, destFileName, true);
                }
                stf.SavePropertiesFile(log4jPropsFile);
            }
        }




        /// <summary>
        /// Tries each executable in order and stops at the first one that starts. With a filter of
        /// ERROR, the arguments become -f  -filter "ERROR" "C:\a.log". The tail process is not
        /// waited for: the using block only disposes the Process handle. If no candidate starts, it
        /// throws listing all names.
        /// </summary>
        public static void TailLogFile(string fileName, string filter = null)
        {
            // TailNet.exe beside the program comes first, as Windows looks there before the PATH.
            string[] tryProcessNames = new string[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TailNet.exe"), "TailNet.exe", "tail.exe" };
            bool success = false;
            for (int pc = 0; pc < tryProcessNames.Length; pc++)
            {
                try
                {
                    string cmdLine = "-f ";
                    if (!string.IsNullOrEmpty(filter)) cmdLine += " -filter \"" + filter + "\"";
                    cmdLine += " \"" + fileName + "\"";
                    ProcessStartInfo startInfo = new ProcessStartInfo(tryProcessNames[pc], cmdLine);
                    // Without the shell, a missing executable raises an exception, which the catch
                    // swallows before moving on to the next name.
                    startInfo.UseShellExecute = false;
                    using (Process proc = Process.Start(startInfo))
                    {

                    }
                    // Any exception from Process.Start, not only a missing file, leads to the next
                    // candidate.
                    success = true;
                    break;
                }
                catch (Exception)
                {

                }
            }

            if (!success)
            {
                throw new Exception("Cannot find " + string.Join(", ", tryProcessNames));
            }

        }


    }
}
