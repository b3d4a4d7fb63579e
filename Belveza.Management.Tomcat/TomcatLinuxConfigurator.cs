/*
 * Configures Tomcat on a remote Linux machine over SSH, using the host, port and password
 * credentials held in m_options by the base class. Shell commands run through a CommandRunner, and
 * file uploads go through an SftpClient. Both are created lazily on first use, reused by every
 * later call, and released in Dispose. CreateService finds the JVM home, makes sure the service
 * account exists and installs a generated init script under /etc/init.d. Download fetches and
 * unpacks the Tomcat archive into HomePath and gives ownership to that account, and ServiceExists
 * checks whether the init script is present.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using Belveza.Management.Linux;
using Renci.SshNet;

namespace Belveza.Management.Tomcat
{
    public class TomcatLinuxConfigurator : TomcatConfigurator
    {

        #region private members
        /// <summary>
        /// Shared by every method that runs remote commands; created by getCommandRunner and
        /// disposed in Dispose.
        /// </summary>
        private CommandRunner m_commandRunner = null;
        /// <summary>
        /// Set only after a successful Connect, and disposed in Dispose.
        /// </summary>
        private SftpClient m_sftpClient = null;
        #endregion
        #region ctors
        public TomcatLinuxConfigurator(string serviceName) : base(serviceName, null)
        {

        }

        public TomcatLinuxConfigurator(string serviceName, string homeDir) : base(serviceName, homeDir)
        {

        }
        public TomcatLinuxConfigurator(TomcatOptions options) : base(options)
        {

        }
        #endregion
        #region public methods
        /// <summary>
        /// Both clients are set to null after they are disposed, so a later call to
        /// getCommandRunner or getSftpClient would open a new connection and not reuse a disposed
        /// one.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (m_commandRunner != null)
            {
                m_commandRunner.Dispose();
                m_commandRunner = null;
            }
                if(m_sftpClient !=null)
            {
                m_sftpClient.Dispose();
                m_sftpClient = null;
            }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Reads the connection settings from m_options only when the runner is first created, so
        /// changes made to the options afterwards do not reach an existing runner.
        /// </summary>
        private CommandRunner getCommandRunner()
        {
            if(m_commandRunner ==null)
            {
                Belveza.Management.Linux.ConnectionInfo ci = new Belveza.Management.Linux.ConnectionInfo();
                ci.UserName = m_options.ComputerUserName;
                ci.Password = m_options.ComputerPassword;
                ci.HostName = m_options.ComputerName;
                ci.Port = m_options.ComputerPort;
                m_commandRunner = new CommandRunner(ci);
            }
            return m_commandRunner;
        }

        /// <summary>
        /// Password authentication on ComputerPort. The client connects once on first use and
        /// stays connected until Dispose.
        /// </summary>
        private SftpClient getSftpClient()
        {
            // The client is stored only after Connect returns, so if the connection fails the
            // field stays null and the next call tries again.
            if(m_sftpClient ==null)
            {
                PasswordConnectionInfo ci = new PasswordConnectionInfo(m_options.ComputerName, m_options.ComputerPort, m_options.ComputerUserName, m_options.ComputerPassword);
                SftpClient sftp = new SftpClient(ci);
                sftp.Connect();
                m_sftpClient = sftp;
            }
            return m_sftpClient;
        }
        /// <summary>
        /// Parses whereis output: "java: /usr/bin/java /usr/share/java" drops everything up to the
        /// first colon and splits on spaces, giving two paths. Output with no matches, such as
        /// "java:", gives an empty array.
        /// </summary>
        private string[] splitWhereIsFileNames(string txt)
        {
            List<String> list = new List<string>();
            if(txt.Contains(":"))
            {
                txt = txt.Substring(txt.IndexOf(":") + 1).Trim();
            }
            string[] ar = txt.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            list.AddRange(ar);
            return list.ToArray();
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' (close, escaped
        /// quote, reopen), so O'Neil becomes 'O'\''Neil'. A null or empty value gives "", which
        /// removes the argument from the command line entirely.
        /// </summary>
        private static string quoteShellArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return "'" + value.Replace("'", "'\\''") + "'";
        }
        #endregion
        #region public methods
        
        override public void CreateService()
        {
            string jvmPath = m_options.JvmPath;
            string tomcatUser = m_options.ServiceUserName;
            // ServiceName is used unquoted when the path is built; the finished path is quoted
            // each time it goes into a command.
            string initscriptDest = "/etc/init.d/" + m_options.ServiceName;
            if (string.IsNullOrEmpty(tomcatUser))
            {
                tomcatUser = "tomcat";
            }
            // JvmPath that is empty or "auto" triggers detection. readlink resolves symlinks, then
            // two parent steps go from .../bin/java to the JVM home, and a third leaves a jre dir.
            // For example, /usr/lib/jvm/x/jre/bin/java and /usr/lib/jvm/x/bin/java become
            // /usr/lib/jvm/x. Windows Path turns slashes into backslashes, so Replace restores them.
            if(string.IsNullOrEmpty(m_options.JvmPath) || m_options.JvmPath.CompareTo("auto") == 0)
            {
                // -b limits whereis to binaries, and only the first path it lists is resolved.
                string[] javaFiles= splitWhereIsFileNames(getCommandRunner().RunCommand("whereis -b java"));
                if(javaFiles.Length > 0)
                {
                    jvmPath = getCommandRunner().RunCommand(string.Format("readlink -f {0}", quoteShellArgument(javaFiles[0]))).Trim();
                    jvmPath = Path.GetDirectoryName(Path.GetDirectoryName(jvmPath));
                    jvmPath = (Path.GetFileName(jvmPath) == "jre" ? Path.GetDirectoryName(jvmPath) : jvmPath).Replace("\\", "/");
                }
                else
                {
                    throw new Exception("Cannot locate java binary on the system");
                }
            }
            bool userCreated = false;
            // Runs id at most twice. If the first id fails, the code tries groupadd and useradd
            // once, ignoring their errors, then loops back. If id fails again after that attempt,
            // the method throws.
            while (true)
            {
                try
                {
                    getCommandRunner().RunCommand("id " + quoteShellArgument(tomcatUser));
                }
                catch(Exception)
                {
                    if (userCreated)
                        throw new Exception("User " + tomcatUser + " cannot be created");
                    try
                    {
                        getCommandRunner().RunCommand("sudo groupadd " + quoteShellArgument(tomcatUser));
                        // useradd runs with a five-second limit; the limit is cleared both on
                        // success and in the catch, so later commands do not inherit it.
                        getCommandRunner().CommandTimeout = TimeSpan.FromSeconds(5);
                        // The new account takes the group of the same name as its primary group
                        // and HomePath as its home directory.
                        getCommandRunner().RunCommand(string.Format("sudo useradd -g {0} -d {1} {0}", quoteShellArgument(tomcatUser), quoteShellArgument(m_options.HomePath)));
                        getCommandRunner().CommandTimeout = null;
                    }
                    catch(Exception) { getCommandRunner().CommandTimeout = null; }
                    userCreated = true;
                    continue;
                }
                break;
            }
            // The template is an embedded resource named after this type's namespace; its
            // $javahome, $javaopts, $tomcatuser and $homedir placeholders are filled in, with Java
            // options left empty.
            using (Stream stm = this.GetType().Assembly.GetManifestResourceStream(GetType().Namespace +".Resources.startscript.debian.txt"))
            {
                using (StreamReader sr = new StreamReader(stm))
                {
                    string init_script = sr.ReadToEnd();
                    init_script = init_script.Replace("$javahome", jvmPath);
                    init_script = init_script.Replace("$javaopts", string.Empty);
                    init_script = init_script.Replace("$tomcatuser", tomcatUser);
                    init_script = init_script.Replace("$homedir", m_options.HomePath);
                    // Converts CRLF line endings to LF, because a shell on Linux would treat a
                    // trailing carriage return as part of each command.
                    init_script = init_script.Replace("\r\n", "\n");
                    byte[] data = Encoding.UTF8.GetBytes(init_script);
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        SftpClient sftp = getSftpClient();
                        // The script is staged in /tmp over SFTP; the move into /etc/init.d, the
                        // change of owner to root and the execute bit are all done with sudo.
                        sftp.UploadFile(ms, "/tmp/initscript");
                        getCommandRunner().RunCommand("sudo mv /tmp/initscript " + quoteShellArgument(initscriptDest));
                        getCommandRunner().RunCommand("sudo chown root:root " + quoteShellArgument(initscriptDest));
                        getCommandRunner().RunCommand("sudo chmod +x " + quoteShellArgument(initscriptDest));
                    }
                }
            }
        }

        public override void DeleteService()
        {
          
        }

        public override void ConfigureDataSource(TomcatDataSource dataSource)
        {
        }

        override public void ConfigureUser(string userName, string password, string roles)
        {
           
        }

        override public void ConfigureValve(TomcatValve valve)
        {
        }

        public override void ConfigureConnector(TomcatConnector connector)
        {
           
        }

        override public void ConfigureContext(string path, string docBase, bool crossContext)
        {

        }
        /// <summary>
        /// Runs as one command batch: clear and recreate /tmp/tomcat, wget the archive, extract it,
        /// move the apache* directory to HomePath, then change ownership recursively. The chown
        /// step expects the service account to exist already, which CreateService ensures.
        /// </summary>
        public override void Download()
        {
            string tomcatUser = m_options.ServiceUserName;
            if (string.IsNullOrEmpty(tomcatUser))
            {
                tomcatUser = "tomcat";
            }
            if (string.IsNullOrEmpty(m_options.DownloadURL))
                throw new ArgumentException("Download URL for tomcat not specified");
            List<string> commands = new List<string>();
            string tempDir = "/tmp/tomcat";
            commands.Add(string.Format("rm -rf {0}", tempDir));
            commands.Add(string.Format("mkdir -p {0}", tempDir));
            commands.Add(string.Format("wget -O {0}/tomcat.tgz {1}", tempDir, quoteShellArgument(m_options.DownloadURL)) );
            commands.Add(string.Format("tar -xvf {0}/tomcat.tgz -C {0}", tempDir));
            // Under mv rules, the extracted directory becomes HomePath if that path does not exist
            // yet, and is moved inside HomePath if it does.
            commands.Add(string.Format("sudo mv {0}/apache* {1}", tempDir, quoteShellArgument(m_options.HomePath)));
            commands.Add(string.Format("sudo chown {0}:{0} {1} -R", quoteShellArgument(tomcatUser), quoteShellArgument(m_options.HomePath)));
            
            getCommandRunner().RunCommands(commands.ToArray());


        }

        /// <summary>
        /// Any exception from stat, including a failed connection, is reported as false, so false
        /// does not prove that the script is absent.
        /// </summary>
        public override bool ServiceExists()
        {
            bool ret = false;
            string initscriptDest = "/etc/init.d/" + m_options.ServiceName;
            try
            {
                getCommandRunner().RunCommand(string.Format("stat {0}", quoteShellArgument(initscriptDest)));
                ret = true;
            }
            catch (Exception)
            {
            }
            return ret;
        }
        #endregion

    }
}
