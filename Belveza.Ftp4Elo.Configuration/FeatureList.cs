using System;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The features the configuration program offers.
    /// </summary>
    [Flags]
    public enum FeatureList
    {
        Base = 1,
        SupportTool = 2
    }
}
