/*
 * Reads, writes, exports, removes and launches client profiles stored as Java Preferences registry
 * values. Profile n is the pair namen and archiven, with an optional alternaten, stored in the
 * escaped form that EncodeJavaRegString and DecodeJavaRegString convert. GetProfiles is the reader
 * that GetProfile, ExportProfiles and SetProfile build on, and SetProfile picks its slot from the
 * indices GetProfiles returns. RemoveProfiles renumbers what is left so that this reader, which
 * stops at the first missing index, still sees every profile. StartClient builds a Java command
 * line from registry paths and starts the JVM.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Text.RegularExpressions;

namespace Belveza.Management.ELO
{
    /// <summary>
    /// Represents a profile within javaclient
    /// </summary>
    [Serializable]
    public class JavaClientProfile
    {
        /// <summary>
        /// Registry subkey path
        /// </summary>
        public const string KEY_PATH = @"JavaSoft\Prefs\ELO Digital Office\eloenterprise";

        /// <summary>
        /// encode java registry string
        /// </summary>
        /// <param name="strin"></param>
        /// <returns></returns>
        public static string EncodeJavaRegString(string strin)
        {
            // Null and empty input come back unchanged.
            if (!string.IsNullOrEmpty(strin))
            {
                strin = strin.Replace("http://", @"http:\\");
                strin = strin.Replace("https://", @"https:\\");

                var sb = new StringBuilder();
                for (int i = 0; i < strin.Length; i++)
                {
                    char c = strin[i];
                    // Each uppercase letter gets a leading slash and each slash becomes a
                    // backslash; for example Test/A becomes /Test\/A.
                    if (char.IsUpper(c))
                    {
                        sb.Append(@"/");
                    }

                    if (c == '/')
                    {
                        sb.Append('\\');
                    }
                    else
                    {
                        sb.Append(c);
                    }

                }
                strin = sb.ToString();
            }

            return strin;
        }

        /// <summary>
        /// decode java registry string
        /// </summary>
        /// <param name="strin"></param>
        /// <returns></returns>
        public static string DecodeJavaRegString(string strin)
        {
            // This runs before the slash replacements because every /uXXXX escape starts with a
            // slash that would otherwise be stripped; the decoded characters then pass through
            // those replacements as well.
            var regEx = new Regex("/u[0-9a-fA-F]{4}");
            strin = regEx.Replace(strin, (m) =>
                        {
                            string hexValue = m.Value.Replace("/u", "");
                            int value = int.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);

                            return ((char)value).ToString();
                        });


            // Slashes are removed before backslashes become slashes, which undoes the encoding:
            // /Test\/A becomes Test\A and then Test/A.
            strin = strin.Replace(@"/", "").Replace(@"\", "/");
            return strin;
        }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Archive server url
        /// </summary>
        public string IndexServerURL { get; set; }

        /// <summary>
        /// Index
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        /// is 64 bit  opps
        /// </summary>
        public bool Is64BIT { get; set; }

        /// <summary>
        /// is user profile
        /// </summary>
        public bool IsUserProfile { get; set; }

        /// <summary>
        /// minimum memory in MB
        /// </summary>
        public int MinMemoryInMb { get; set; } = 200;

        /// <summary>
        /// max memory in MB
        /// </summary>
        public int MaxMemoryInMb { get; set; } = 1000;

        /// <summary>
        /// Last comman line used to start    
        /// </summary>
        public string LastCommandLine { get; set; }

        /// <summary>
        /// Full reg path
        /// </summary>
        public string RegPath { get; set; }

        /// <summary>
        /// Replace ix- with web-
        /// </summary>
        /// <returns></returns>
        public string GetWebClientURL()
        {
            var webClientURL = this.IndexServerURL;
            if (!string.IsNullOrEmpty(this.IndexServerURL))
            {
                webClientURL = webClientURL.Replace("ix-", "web-").Replace("/ix", "");
            }
            return webClientURL;
        }

        public override string ToString()
        {
            return this.Name + " (" + this.IndexServerURL + ")";
        }

        /// <summary>
        /// Start client with specific profile
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="useSSO"></param>
        public void StartClient(string userName = null, string password = null, bool useSSO = false)
        {
            startClientInternal(userName, password, useSSO);
        }

        public void StartWebClient(string userName = null, string password = null, bool useSSO = false)
        { 
            var webClientURL = this.GetWebClientURL();
            if (useSSO)
            {
                webClientURL += "/sso.html";
            }

            var progFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var edgePath = Path.Combine(progFilesX86, @"Microsoft\Edge\Application\msedge.exe");

            // Edge is looked for only under the 32-bit Program Files folder; when it is not found
            // there, the method returns without starting anything or reporting it.
            if (File.Exists(edgePath))
            {
                var edgeInfo = new ProcessStartInfo(edgePath);
                edgeInfo.LoadUserProfile = true;
                edgeInfo.UserName = userName;
                edgeInfo.PasswordInClearText = password;
                edgeInfo.Arguments = webClientURL;
                // UseShellExecute must be false for UserName and PasswordInClearText to apply;
                // with a null userName the browser runs as the current user.
                edgeInfo.UseShellExecute = false;
                Process.Start(edgeInfo);
            }
        }

        /// <summary>
        /// Backslash-escapes double quotes so a value stays inside its surrounding quotes: ab"c
        /// becomes ab\"c. A null stays null, and string interpolation turns it into an empty
        /// string.
        /// </summary>
        private static string escapeArgQuotes(string value)
        {
            if (value == null)
                return null;

            return value.Replace("\"", "\\\"");
        }

        private void startClientInternal(string userName = null, string password = null, bool useSSO = false)            
        {
            string execClient = null;
            string serverClientExe = null;
            string jvm = null;
            string dllPath = null;
            ProcessStartInfo javaClientInfo;

            // The location comes from the ServerLocation value under a fixed CLSID and names the
            // jar file. For D:\c\EloClient.jar, the batch file is D:\c\EloClient.bat, the JVM is
            // D:\c\jre\bin\ELOJavaClientW.exe and the library folder is D:\c\bin.
            using (var keyCLSID = Registry.ClassesRoot.OpenSubKey(@"CLSID\{1CC9C4CB-BCF7-422D-AFD5-BF72A7FA5ABE}\ComToJava"))
            {
                if (keyCLSID != null)
                {
                    execClient = Convert.ToString(keyCLSID.GetValue("ServerLocation"));
                    serverClientExe = execClient;
                    //execClient<-EloClient.jar
                    execClient = execClient.Replace(@"EloClient.jar", @"EloClient.bat");
                    //C:\Program Files (x86)\ELO Digital Office\ELOClient\jre\bin\ELOJavaClientW.exe
                    jvm = Path.Combine(Path.GetDirectoryName(serverClientExe), @"jre\bin\ELOJavaClientW.exe");

                    //dllpath        
                    dllPath = Path.Combine(Path.GetDirectoryName(execClient), "bin");
                }
                else
                {
                    throw new Exception("JavaClient is not installed");
                }
            }



            // The batch file's existence is taken as proof that the client is installed; the JVM
            // itself is started directly, and a missing JVM makes Process.Start throw.
            if (!File.Exists(execClient))
                throw new Exception("JavaClient-EXE not found: " + execClient);

          
            javaClientInfo = new ProcessStartInfo(jvm);
            javaClientInfo.UseShellExecute = false;
            // The working directory is the jar's folder, which the relative -jar EloClient.jar
            // argument depends on.
            javaClientInfo.WorkingDirectory = Path.GetDirectoryName(execClient);

            var jArgs = "-Xms200m -Xmx1000m -XX:+ShowCodeDetailsInExceptionMessages -Djava.util.logging.manager=org.apache.logging.log4j.jul.LogManager -Djava.library.path=\"libpath\" --add-opens=java.desktop/java.awt=ALL-UNNAMED --add-opens=java.prefs/java.util.prefs=ALL-UNNAMED --add-opens=java.desktop/java.awt.event=ALL-UNNAMED --add-opens=java.desktop/javax.swing=ALL-UNNAMED --add-opens=java.desktop/javax.swing.event=ALL-UNNAMED --add-opens=java.desktop/javax.swing.table=ALL-UNNAMED --add-opens=java.base/java.net=ALL-UNNAMED --add-opens=java.base/java.lang=ALL-UNNAMED --add-opens=java.desktop/sun.font=ALL-UNNAMED --illegal-access=permit -jar EloClient.jar";
            
            // The literal placeholder libpath sits inside quotes in -Djava.library.path, so the
            // bin folder stays one argument even when it contains spaces.
            jArgs = jArgs.Replace("libpath", dllPath);

            // The profile name is passed with -a and followed by a trailing space, so the SSO
            // switch appended next becomes a separate argument; a profile named Main gives -a
            // "Main" -ssoOFF.
            jArgs += $" -a \"{escapeArgQuotes(this.Name)}\" ";

            // With SSO no user goes on the command line; a given user name instead runs the JVM
            // under that Windows account with the password.
            if (useSSO)
            {
                jArgs += "-ssoON";

                if (!string.IsNullOrEmpty(userName))
                {
                    javaClientInfo.UserName = userName;
                    javaClientInfo.PasswordInClearText = password;
                }
            }
            else
            {
                // Without SSO only the user name is passed, as -u; the password is not used on
                // this path.
                jArgs += "-ssoOFF";

                if (!string.IsNullOrEmpty(userName))
                {
                    jArgs += $" -u \"{escapeArgQuotes(userName)}\"";
                }
            }

            javaClientInfo.Arguments = jArgs;
            javaClientInfo.LoadUserProfile = true;

            // LastCommandLine records the batch file path with the arguments, although the process
            // actually started is the JVM; the password never appears in it.
            this.LastCommandLine = "\"" + execClient + "\" " + jArgs;
            Process.Start(javaClientInfo);

        }

        /// <summary>
        /// Gets a profile by its name - profilename is case insensitive
        /// </summary>
        /// <param name="profileName"></param>
        /// <returns></returns>
        public static JavaClientProfile GetProfile(string profileName)
        {
            // All keys are read afresh on every call, and null is returned when no name matches.
            var currentProfiles = GetProfiles();

            // When several profiles match the name ignoring case, for example the same name in HKCU
            // and HKLM, the first in GetProfiles' order wins: current user, machine, 32-bit machine.
            var profile = currentProfiles.FirstOrDefault(i => string.Compare(i.Name, profileName, true) == 0);

            return profile;
        }

        /// <summary>
        /// Gets all client profiles
        /// </summary>
        /// <returns></returns>
        public static JavaClientProfile[] GetProfiles()
        {
            var profiles = new List<JavaClientProfile>();

            using (var localMachineReg = Registry.LocalMachine)
            {
                using (var currentUserReg = Registry.CurrentUser)
                {
                    // Keys are read in this order: current user, local machine, and, in a 64-bit
                    // process only, the 32-bit registry view of the machine key. A null entry
                    // stands for a missing key and is skipped.
                    var allKeys = new RegistryKey[] {



                        currentUserReg.OpenSubKey(@"SOFTWARE\JavaSoft\Prefs\ELO Digital Office\eloenterprise"),
                     localMachineReg.OpenSubKey(@"SOFTWARE\JavaSoft\Prefs\ELO Digital Office\eloenterprise"),
                    Environment.Is64BitProcess? localMachineReg.OpenSubKey(@"SOFTWARE\Wow6432Node\JavaSoft\Prefs\ELO Digital Office\eloenterprise"):null

                    };

                    for (int keyIndex = 0; keyIndex < allKeys.Length; keyIndex++)

                        {
                            var keyJavaClient = allKeys[keyIndex];
                            if (keyJavaClient == null)
                                continue;

                            // Indices start at 1, and reading stops at the first index that lacks
                            // a name or an archive; with name1, name2 and name4 present, only the
                            // first two are returned.
                            int index = 1;
                            while (true)
                            {
                                var name = (string)keyJavaClient.GetValue("name" + index);
                                var archive = (string)keyJavaClient.GetValue("archive" + index);
                                var alternate = (string)keyJavaClient.GetValue("alternate" + index);

                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(archive))
                                {
                                    // A strictly longer alternate replaces the archive URL; the
                                    // five-character "http:" written by ExportRegFile therefore
                                    // wins only over an archive of at most four characters.
                                    if (!string.IsNullOrEmpty(alternate) && alternate.Length > archive.Length)
                                        archive = alternate;

                                    // IsUserProfile is derived from the key's full name, which
                                    // contains _CURRENT_ only for the HKEY_CURRENT_USER key;
                                    // RegPath keeps that full name, which SetProfile checks for
                                    // Wow6432Node.
                                    var info = new JavaClientProfile
                                    {
                                        Name = JavaClientProfile.DecodeJavaRegString(name),
                                        IndexServerURL = JavaClientProfile.DecodeJavaRegString(archive),
                                        IsUserProfile = keyJavaClient.ToString().Contains("_CURRENT_"),
                                        Index = index, RegPath = keyJavaClient.ToString()
                                            
                                    };


                                    profiles.Add(info);
                                }
                                else
                                {
                                    break;
                                }
                                index++;
                            }

                            if (keyJavaClient != null)
                            {
                                keyJavaClient.Dispose();
                            }
                        }
                }
            }




            var allInfos = profiles.ToArray();

            return allInfos;
        }

        /// <summary>
        /// Exports a profile to a string builder
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="currentUser"></param>
        public void ExportRegFile(StringBuilder sb, bool? currentUser = null)
        {
            // Without an explicit hive, the profile's own IsUserProfile decides it.
            if (!currentUser.HasValue)
                currentUser = this.IsUserProfile;

            // The header and key line are written only into an empty builder, so later calls with
            // the same builder add their values under the first call's key, whatever hive they ask
            // for.
            if (sb.Length == 0)
            {
                sb.AppendLine("Windows Registry Editor Version 5.00");
                sb.AppendLine(string.Empty);
                if (currentUser.Value)
                    sb.Append(@"[HKEY_CURRENT_USER\");
                else
                    sb.Append(@"[HKEY_LOCAL_MACHINE\");

                sb.Append(@"SOFTWARE\");
                sb.Append(KEY_PATH);
                sb.Append("]");
                sb.Append("\r\n");
            }

            // A profile without an Index is written as number 1.
            var profileIndex = 1;
            if (this.Index.HasValue)
                profileIndex = this.Index.Value;

            IDictionary<string, string> data = new Dictionary<string, string>();
            data["name" + profileIndex] = EncodeJavaRegString(this.Name);
            data["archive" + profileIndex] = EncodeJavaRegString(this.IndexServerURL);
            // The alternate is always "http:"; encoding leaves it unchanged, as it has no
            // uppercase letter or slash.
            data["alternate" + profileIndex] = EncodeJavaRegString(@"http:");

            foreach (var kvp in data)
            {
                // Backslashes are doubled for .reg string syntax, so http:\\host is written as
                // http:\\\\host; profile 1 named Test gives "name1"="/Test".
                var line = @"""" + kvp.Key + @"""=""" + kvp.Value.Replace(@"\", @"\\") + @"""";

                sb.AppendLine(line);
            }


        }

        /// <summary>
        /// Exports this profile to a single key reg file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="currentUser"></param>
        public void ExportRegFile(string fileName, bool? currentUser = null)
        {

            // Encoding.Unicode writes UTF-16 with a byte order mark, the encoding that goes with
            // the Version 5.00 header; an existing file is overwritten.
            var enc = Encoding.Unicode;
            var sb = new StringBuilder();

            this.ExportRegFile(sb, currentUser);

            File.WriteAllText(fileName, sb.ToString(), enc);
        }

        /// <summary>
        /// Exports all profiles to a directory
        /// </summary>
        /// <param name="exportDir"></param>
        public static void ExportProfiles(string exportDir, bool? currentUser = null)
        {
            // Profiles from every key GetProfiles reads are exported, and a given currentUser puts
            // every file under that one hive.
            var allProfiles = JavaClientProfile.GetProfiles();

            foreach (var p in allProfiles)
            {
                // The directory is created only inside the loop, so an empty profile list creates
                // nothing.
                if (!Directory.Exists(exportDir))
                {
                    Directory.CreateDirectory(exportDir);
                }

                // Profiles with the same decoded name in different keys map to the same file, so
                // the one read last is what remains.
                var finalFileName = "javaClient_" + p.Name + ".reg";
                var filePath = Path.Combine(exportDir, finalFileName);
                p.ExportRegFile(filePath, currentUser);
            }
        }

        /// <summary>
        /// Removes current profiles, examples "1,2,3" or "Test2,Test3",
        /// try remove only matching (may throw)
        /// </summary>
        public static void RemoveProfiles(string[] idsToRemove = null, bool currentUser = true)
        {

            // Does nothing if the profiles key does not exist in the chosen hive.
            using (var regRoot = currentUser ? Registry.CurrentUser : Registry.LocalMachine)
            using (var clientJavaKey = regRoot.OpenSubKey(@"SOFTWARE\JavaSoft\Prefs\ELO Digital Office\eloenterprise", true))
            {
                if (clientJavaKey == null)
                    return;

                // The value names are read once up front, so deleting values inside the loop does
                // not disturb the iteration.
                var currentKeys = clientJavaKey.GetValueNames();

                var removeKeyName = "name";

                foreach (var ck in currentKeys)
                {
                    // Any value name starting with name is a candidate; a suffix that is not an
                    // integer makes Convert.ToInt32 throw, and the outer catch skips that value.
                    if (ck.StartsWith(removeKeyName))
                    {
                        try
                        {
                            var profileIndex = Convert.ToInt32(ck.Replace(removeKeyName, ""));
                            var profileName = JavaClientProfile.DecodeJavaRegString(Convert.ToString(clientJavaKey.GetValue(ck)));

                            var remove = true;
                            // A null or empty list removes every profile. Otherwise an entry must
                            // equal the index as text or the decoded name, case-sensitively; {"2",
                            // "Test"} removes profile 2 and any profile named Test.
                            if (idsToRemove != null && idsToRemove.Length > 0)
                            {
                                remove = false;
                                var itemInfo = idsToRemove.Where(i => i.Equals(profileIndex.ToString()) || i.Equals(profileName)).FirstOrDefault();
                                if (!string.IsNullOrEmpty(itemInfo))
                                    remove = true;
                            }


                            if (remove)
                            {
                                // Each delete has its own try, so a missing archive or alternate
                                // does not stop the other deletes.
                                try
                                {
                                    clientJavaKey.DeleteValue(ck);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    clientJavaKey.DeleteValue("archive" + profileIndex);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    clientJavaKey.DeleteValue("alternate" + profileIndex);
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                // The remaining profiles move down to close the gaps, as readers stop at the first
                // missing index.
                var remainingIndices = clientJavaKey.GetValueNames().Where(i => i.StartsWith(removeKeyName))
                    .Select(i => { int n; return int.TryParse(i.Substring(removeKeyName.Length), out n) ? n : 0; })
                    .Where(i => i > 0).OrderBy(i => i).ToArray();
                // Indices are visited in ascending order and each moves to the next number, so a
                // move never lands on a profile still waiting to move; 1, 3 and 4 become 1, 2 and
                // 3.
                int nextIndex = 1;
                foreach (var index in remainingIndices)
                {
                    if (index != nextIndex)
                    {
                        foreach (var valueName in new[] { removeKeyName, "archive", "alternate" })
                        {
                            var value = clientJavaKey.GetValue(valueName + index);
                            // Only values that are present are moved, so a profile without an
                            // alternate moves just its name and archive.
                            if (value != null)
                            {
                                clientJavaKey.SetValue(valueName + nextIndex, value);
                                clientJavaKey.DeleteValue(valueName + index);
                            }
                        }
                    }
                    nextIndex++;
                }
            }
        }

        /// <summary>
        /// Sets a profile (updates existing or add new)
        /// </summary>
        /// <param name="profile"></param>
        public static void SetProfile(JavaClientProfile profile, bool ignoreCase = false)
        {

            if (string.IsNullOrEmpty(profile.Name))
                throw new ArgumentException("Empty profile name");

            if (string.IsNullOrEmpty(profile.IndexServerURL))
                throw new ArgumentException("Empty index server url");

            // The profiles are read from the registry on every call, so the indices reflect the
            // current state of each key.
            var existingProfiles = GetProfiles();

            // Matches only within the key written below, so a user profile never overwrites a machine
            // profile with the same name, and 32-bit machine profiles count as another key.
            var exProfile = existingProfiles.Where(i => string.Compare(i.Name, profile.Name, ignoreCase) == 0 &&
                                                        i.IsUserProfile == profile.IsUserProfile && i.RegPath.IndexOf(@"\Wow6432Node\", StringComparison.OrdinalIgnoreCase) < 0).FirstOrDefault();

            int targetIndex = 1;

            // An existing match keeps its slot and has its values overwritten; profile.Index is
            // assigned only for a new profile.
            if (exProfile != null)
            {
                if (exProfile.Index.HasValue)
                    targetIndex = exProfile.Index.Value;
            }
            else
            {
                // A new profile takes the first index not used in its own key; because GetProfiles
                // returns indices without gaps, user profiles 1, 2 and 3 give index 4.
                while (true)
                {
                    exProfile = existingProfiles.Where(i => targetIndex.Equals(i.Index) && i.IsUserProfile == profile.IsUserProfile && i.RegPath.IndexOf(@"\Wow6432Node\", StringComparison.OrdinalIgnoreCase) < 0).FirstOrDefault();
                    if (exProfile == null)
                        break;
                    else
                        targetIndex++;
                }


                profile.Index = targetIndex;
            }

            // The hive follows profile.IsUserProfile, matching the filter used in the lookup
            // above.
            using (var regRoot = profile.IsUserProfile ? Registry.CurrentUser : Registry.LocalMachine)
            {
                // CreateSubKey creates the key when it is missing and opens it for writing.
                using (var clientJavaKey = regRoot.CreateSubKey(@"SOFTWARE\JavaSoft\Prefs\ELO Digital Office\eloenterprise", true))
                {
                    if (clientJavaKey == null)
                        throw new ArgumentNullException(@"Cannot open subkey JavaSoft\Prefs\ELO Digital Office\eloenterprise for writing");

                    // Name and archive are written; an older alternate value is removed, as it would
                    // still override archive when read.
                    clientJavaKey.SetValue("name" + targetIndex, EncodeJavaRegString(profile.Name));
                    clientJavaKey.SetValue("archive" + targetIndex, EncodeJavaRegString(profile.IndexServerURL));
                    // The false argument keeps DeleteValue from throwing when no alternate exists.
                    clientJavaKey.DeleteValue("alternate" + targetIndex, false);


                }

            }
        }
    }
}
