/*
 * Runs rsync once per SyncDir call to copy a local directory to a target, building the command
 * line from the properties at call time. The local source and the key file path go through
 * CygwinTools, but the remote spec does not. With LogFileName set, lines from stdout and stderr
 * are written through one writer held in the process's Tag, and a lock on it makes the two
 * handlers take turns. A failed start or a nonzero exit code throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Belveza.Net
{
    public class RsyncWrapper
    {
        /// <summary>
        /// These defaults give the flag group "-zva" and an exclude of "$RECYCLE.BIN/".
        /// </summary>
        public RsyncWrapper()
        {
            this.Compress = true;
            this.Verbose = true;
            this.Archive = true;
            this.Exclude = "$RECYCLE.BIN/";
            this.StrictHostKeyCheck = true;
        }
        public bool Archive { get; set; }
        /// <summary>
        /// Sets the rsync binary path
        /// </summary>
        public string BinPath { get; set; }
        public bool Compress { get; set; }
        public bool DeleteRemote { get; set; }
        /// <summary>
        /// Sets the --exclude files of rsync
        /// </summary>
        public string Exclude { get; set; }
        // SSH Client
        public string HostName { get; set; }
        public string KeyFileName { get; set; }
        public string LogFileName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Read only when KeyFileName is set, because the StrictHostKeyChecking option is placed
        /// inside the -e ssh command.
        /// </summary>
        public bool StrictHostKeyCheck { get; set; }
        public bool Verbose { get; set; }

        public void SyncDir(string srcDir, string remoteDir)
        {
            if (String.IsNullOrEmpty(srcDir))
                throw new ArgumentException("Source directory is empty");
            if (String.IsNullOrEmpty(remoteDir))
                throw new ArgumentException("Destination directory is empty");
            string opts = String.Empty;
            string sshCmd = String.Empty;
            if (!String.IsNullOrEmpty(HostName))
            {
                // Host and user prefixes give rsync's remote form: HostName "host", UserName
                // "user" and remoteDir "/data" give "user@host:/data".
                remoteDir = HostName + ":" + remoteDir;
            }
            if (!String.IsNullOrEmpty(UserName))
            {
                remoteDir = UserName + "@" + remoteDir;
            }
            // Single-letter flags are collected into one group in the order z, v, a.
            if (Compress)
                opts += "z";
            if (Verbose)
                opts += "v";
            if (Archive)
                opts += "a";
            if (!String.IsNullOrEmpty(KeyFileName))
            {
                // The Cygwin key path is single-quoted inside the double-quoted -e value, so a
                // path with spaces stays one ssh argument.
                sshCmd += " -e \"ssh -i '" + CygwinTools.CygwinEncodeDir(KeyFileName) + "'";
                if (!StrictHostKeyCheck)
                    sshCmd += " -o StrictHostKeyChecking=no";
                sshCmd += "\"";
            }
            if (DeleteRemote)
                sshCmd += " --delete";
            // Double quotes inside the pattern are backslash-escaped so they do not end the quoted
            // argument early.
            if (!String.IsNullOrEmpty(this.Exclude))
                sshCmd += " --exclude=\"" + Exclude.Replace("\"", "\\\"") + "\"";

            if (!String.IsNullOrEmpty(opts))
                opts = "-" + opts;
            // With no flags, opts becomes " " plus the other options and Trim removes the leading
            // space; with the defaults and no key it reads "-zva --exclude=\"$RECYCLE.BIN/\"".
            opts += " " + sshCmd;
            opts = opts.Trim();
            // Source and destination are each quoted, with inner quotes escaped, so paths with
            // spaces stay single arguments.
            opts += " \"" + CygwinTools.CygwinEncodeDir(srcDir).Replace("\"", "\\\"") + "\"";
            opts += " \"" + remoteDir.Replace("\"", "\\\"") + "\"";


            using (TaggedProcess p = new TaggedProcess())
            {
                if (String.IsNullOrEmpty(BinPath))
                    p.StartInfo.FileName = "rsync.exe";
                else
                    p.StartInfo.FileName = BinPath;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.Arguments = opts;

                // Redirection and handlers are set up only when logging; otherwise rsync writes to
                // the inherited console.
                if (!String.IsNullOrEmpty(LogFileName))
                {
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.EnableRaisingEvents = true;
                    // The log is overwritten, not appended to, and written as UTF-8.
                    p.Tag = new StreamWriter(LogFileName, false, Encoding.UTF8);
                    p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
                    p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
                }

                try
                {
                    if (p.Start())
                    {
                        // BeginOutputReadLine and BeginErrorReadLine require redirected streams,
                        // so this check limits them to the log-file case.
                        if (p.StartInfo.RedirectStandardOutput)
                        {
                            p.BeginOutputReadLine();
                            p.BeginErrorReadLine();
                        }
                        p.WaitForExit();
                        if (p.ExitCode != 0)
                        {
                            throw new Exception("Rsync unexpected exit code: " + p.ExitCode);
                        }
                    }
                    else
                    {
                        throw new Exception("Cannot start process");
                    }
                }
                finally
                {
                    // Tag is set only in the logging branch; disposing here closes the log even
                    // when the start fails or the exit code throws.
                    if (p.Tag != null)
                    {
                        ((StreamWriter)p.Tag).Dispose();
                    }
                }

            }
        }

        /// <summary>
        /// Data is null when the stream ends, which writes an empty line.
        /// </summary>
        void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Output and error lines arrive on two threads; they take turns on the writer.
            lock (((TaggedProcess)sender).Tag)
                ((StreamWriter)((TaggedProcess)sender).Tag).WriteLine(e.Data);
        }

        void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (((TaggedProcess)sender).Tag)
                ((StreamWriter)((TaggedProcess)sender).Tag).WriteLine(e.Data);
        }
    }
}
