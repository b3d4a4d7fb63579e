using System;
using System.IO;
using Belveza.Management.Tomcat;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The server as a Windows service: named by --service (default the product name), running
    /// home\bin\NAME.exe (Windows only: the service control manager).
    /// </summary>
    public class ServiceInstance
    {
        public string ServiceName { get; set; }

        /// <summary>
        /// The instance the program's arguments name.
        /// </summary>
        public static ServiceInstance FromArgs(string[] args)
        {
            int i = Array.IndexOf(args, "--service");
            return new ServiceInstance { ServiceName = i >= 0 && i + 1 < args.Length ? args[i + 1] : Branding.GetBranding().ProductName };
        }

        /// <summary>
        /// Registers the service (automatic start); false, with the reason on the error output, when that fails.
        /// </summary>
        public bool Install()
        {
            ServiceInstaller installer = new ServiceInstaller(ServiceName, Path.Combine(Ftp4EloGlobals.BinPath, ServiceName + ".exe")) { DisplayName = ServiceName };
            bool installed = installer.Install();
            if (!installed)
                Console.Error.WriteLine("Service {0} was not installed (error {1}).", ServiceName, installer.LastErrorCode);
            return installed;
        }
    }
}
