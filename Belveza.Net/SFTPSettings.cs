namespace Belveza.Net
{
    /// <summary>
    /// Connection settings of the SFTP clients
    /// </summary>
    public class SFTPSettings
    {
        /// <summary>
        /// Server URL, e.g. sftp://host:2222/ (port 22 when it has none)
        /// </summary>
        public string ServerURL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Private key file; used instead of the password when set
        /// </summary>
        public string PrivateKeyFile { get; set; }
        /// <summary>
        /// Private key file content; used instead of PrivateKeyFile when set
        /// </summary>
        public byte[] PrivateKeyFileBytes { get; set; }
        public string PrivateKeyPassphrase { get; set; }
        /// <summary>
        /// Remote directory the uploads go to
        /// </summary>
        public string RemoteDir { get; set; }
    }
}
