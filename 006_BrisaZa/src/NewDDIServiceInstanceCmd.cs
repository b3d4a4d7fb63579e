using System;
using System.IO;
using System.Management.Automation;
using System.Net;

namespace BrisaZa
{
    /// <summary>
    /// Creates a new service instance for an existing version
    /// </summary>
    public class NewDDIServiceInstanceCmd : DDIPSCmdlet
    {
        /// <summary>
        /// Name to give to the instance
        /// </summary>
        public String InstanceName { get; set; }

        /// <summary>
        /// Url to a package redistributable, or path to a local package
        /// </summary>
        public String PackageUrl { get;  set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            String packageFile = null;
            
            
            // Only http and https URLs are downloaded; other values are treated as local paths.
            if (PackageUrl.StartsWith("http://") || PackageUrl.StartsWith("https://"))
            {
                using (WebClient client = new WebClient())
                { 
                    client.DownloadFile(PackageUrl, packageFile);
                }
                    
            }
            
            // This uses HomeDir directly rather than GetServerConfig, so it is not resolved from
            // the environment variable here.
            String destDir = Path.Combine(this.HomeDir, "instances", InstanceName);

            if (!Directory.Exists(destDir))
            {
                // Both "bin" and "lib" are listed for special handling.
                String[] exceptions = new String[] { "bin", "lib" };

                foreach (var ex in exceptions)
                {
                }
            }
        }
    }
}
