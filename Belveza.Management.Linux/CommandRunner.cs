/*
 * Runs shell commands on a remote host over SSH through one client that is created and connected
 * on first use and then reused. A private key file is used when one is set, otherwise a password.
 * RunCommands executes commands in order and returns their outputs, and RunCommand wraps it for
 * one command. Dispose closes the cached client so that a later run reconnects.
 */
using System;
using System.Collections.Generic;

namespace Belveza.Management.Linux
{
  public class CommandRunner : IDisposable
  {
    /// <summary>
    /// Null leaves each command at the SSH library's default timeout.
    /// </summary>
    private TimeSpan? m_commandTimeout = null;
    private ConnectionInfo m_connectionInfo = null;
    private Renci.SshNet.SshClient m_sshClient = null;

    public CommandRunner(ConnectionInfo cinfo)
    {
      m_connectionInfo = cinfo;
    }

    public TimeSpan? CommandTimeout
    {
      get { return m_commandTimeout; }
      set { m_commandTimeout = value; }
    }

    private Renci.SshNet.SshClient getSSHClient()
    {
      // A cached client is returned without checking that it is still connected.
      var result = m_sshClient;
      if (result != null)
        return result;

      try
      {
        if (string.IsNullOrEmpty(m_connectionInfo.PrivateKeyFile) == false)
        {
          Renci.SshNet.PrivateKeyFile pkeyFile = null;
          // A key password is passed only when non-empty; otherwise the key file is loaded without
          // one.
          if (string.IsNullOrEmpty(m_connectionInfo.PrivateKeyPassword) == false)
            pkeyFile = new Renci.SshNet.PrivateKeyFile(m_connectionInfo.PrivateKeyFile, m_connectionInfo.PrivateKeyPassword);
          else
            pkeyFile = new Renci.SshNet.PrivateKeyFile(m_connectionInfo.PrivateKeyFile);
          result = new Renci.SshNet.SshClient(m_connectionInfo.HostName, m_connectionInfo.Port, m_connectionInfo.UserName, pkeyFile);
        }
        else
        {
          var cinfo = new Renci.SshNet.PasswordConnectionInfo(m_connectionInfo.HostName, m_connectionInfo.Port, m_connectionInfo.UserName, m_connectionInfo.Password);
          result = new Renci.SshNet.SshClient(cinfo);
        }

        result.Connect();
        // Caching only after Connect succeeds means a failed attempt stores nothing, so the next
        // call tries again.
        m_sshClient = result;
      }
      catch(Exception ex)
      {
        if (result != null)
        {
          // This client was never cached, so it is disposed here before the error is rethrown.
          result.Dispose();
        }
        throw ex;
      }
      return result;
    }

    /// <summary>
    /// Run a shell command
    /// </summary>
    public string RunCommand(string cmd)
    {
      var results = RunCommands(cmd);
      if (results.Count > 0)
      {
        // The single command's output; a non-zero exit status throws in RunCommands rather than
        // returning.
        return results[0];
      }
      return null;
    }

    /// <summary>
    /// Run one or more shell commands
    /// </summary>
    public List<string> RunCommands(params string[] cmdList)
    {
      var result = new List<string>();
      var client = getSSHClient();
      for (var i = 0; i < cmdList.Length; i++)
      {
        var cmd = client.CreateCommand(cmdList[i]);
        if (m_commandTimeout.HasValue)
        { 
          cmd.CommandTimeout = m_commandTimeout.Value;
        }
        var s = cmd.Execute();
        // The first non-zero exit status throws, discarding earlier outputs and skipping later
        // commands.
        if (cmd.ExitStatus != 0)
        {
          throw new Exception("Unexpected result code " + cmd.ExitStatus.ToString());
        }
        result.Add(s);
      }
      return result;
    }

    public void Dispose()
    {
      if (m_sshClient != null)
      {
        m_sshClient.Dispose();
        // Clearing the field makes the next run build a new client.
        m_sshClient = null;
      }
    }
  }
}
