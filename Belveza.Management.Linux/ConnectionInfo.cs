namespace Belveza.Management.Linux
{
  /// <summary>
  /// Where and how CommandRunner logs on: a key file (with optional passphrase) or a password.
  /// </summary>
  public class ConnectionInfo
  {
    public string HostName { get; set; }
    public int Port { get; set; } = 22;
    public string UserName { get; set; }
    public string Password { get; set; }
    public string PrivateKeyFile { get; set; }
    public string PrivateKeyPassword { get; set; }
  }
}
