using System;
using System.IO;
using System.IO.Compression;
using System.Management.Automation;
using System.Net;

namespace BrisaZa
{
    /// <summary>
    /// Creates a new service instance for an existing version
    /// </summary>
    [Cmdlet(VerbsCommon.New, "DDIServiceInstance")]
    public class NewDDIServiceInstanceCmd : DDIPSCmdlet
    {
        /// <summary>
        /// Name to give to the instance
        /// </summary>
        [Parameter(Mandatory = true)]
        public String InstanceName { get; set; }

        /// <summary>
        /// Url to a package redistributable, or path to a local package
        /// </summary>
        [Parameter(Mandatory = true)]
        public String PackageUrl { get;  set; }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            String packageFile = null;
            
            
            // Only http and https URLs are downloaded; other values are treated as local paths.
            if (PackageUrl.StartsWith("http://") || PackageUrl.StartsWith("https://"))
            {
                packageFile = Path.GetTempFileName();

                using (WebClient client = new WebClient())
                { 
                    client.DownloadFile(PackageUrl, packageFile);
                }
                    
            }
            else
                packageFile = PackageUrl;
            
            // This uses HomeDir directly rather than GetServerConfig, so it is not resolved from
            // the environment variable here.
            String destDir = Path.Combine(this.HomeDir, "instances", InstanceName);

            if (!Directory.Exists(destDir))
            {
                ZipFile.ExtractToDirectory(packageFile, destDir);

                // "bin" and "lib" stay with the version and are not copied into the instance.
                String[] exceptions = new String[] { "bin", "lib" };

                foreach (var ex in exceptions)
                {
                    String exDir = Path.Combine(destDir, ex);

                    if (Directory.Exists(exDir))
                        Directory.Delete(exDir, true);
                }
            }
        }
    }
}
