using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The product and vendor names shown by the program. Other brandings can be listed in the
    /// config folder's branding.xml (&lt;Brandings&gt;&lt;Branding Name=".." ProductName=".." VendorName=".."
    /// VendorURL=".." VendorLogo="logo.png"/&gt;&lt;/Brandings&gt;); DesiredBrandingName picks one by name.
    /// </summary>
    public class Branding
    {
        [XmlAttribute]
        public string Name { get; set; } = "Default";

        [XmlAttribute]
        public string ProductName { get; set; } = "FTP4ELO";

        [XmlAttribute]
        public string VendorName { get; set; } = "Belveza";

        [XmlAttribute]
        public string VendorURL { get; set; } = "https://www.belveza.example/";

        /// <summary>
        /// Image file of the vendor's logo, relative to the config folder.
        /// </summary>
        [XmlAttribute]
        public string VendorLogo { get; set; }

        public static string DesiredBrandingName { get; set; }

        /// <summary>
        /// The branding named DesiredBrandingName in branding.xml, else the default one.
        /// </summary>
        public static Branding GetBranding()
        {
            string file = Path.Combine(Ftp4EloGlobals.ConfigPath, "branding.xml");
            if (!String.IsNullOrEmpty(DesiredBrandingName) && File.Exists(file))
            {
                using (Stream s = File.OpenRead(file))
                {
                    foreach (Branding b in (Branding[])new XmlSerializer(typeof(Branding[]), new XmlRootAttribute("Brandings")).Deserialize(s))
                    {
                        if (String.Compare(b.Name, DesiredBrandingName, true) == 0)
                            return b;
                    }
                }
            }
            return new Branding();
        }

        /// <summary>
        /// The vendor's logo, or null when the branding has none.
        /// </summary>
        public Bitmap GetVendorLogo()
        {
            string file = String.IsNullOrEmpty(VendorLogo) ? null : Path.Combine(Ftp4EloGlobals.ConfigPath, VendorLogo);
            return file != null && File.Exists(file) ? new Bitmap(file) : null;
        }
    }
}
