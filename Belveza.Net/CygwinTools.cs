/*
 * Rewrites Windows drive paths into Cygwin form while IsCygwinEnvironment is true, which the
 * static constructor sets; any other string is returned unchanged.
 */
using System;

namespace Belveza.Net
{
    public static class CygwinTools
    {
        static CygwinTools()
        {
            IsCygwinEnvironment = true;
        }
        public static bool IsCygwinEnvironment
        {
            get;
            set;
        }

        public static string CygwinEncodeDir(string dir)
        {
            if (IsCygwinEnvironment)
            {
                // Only a string whose second character is a colon is converted, so "c:\data\in"
                // becomes "/cygdrive/C/data/in".
                if (dir.Length >= 2 && dir.Substring(1,1) == ":")
                {
                    dir = "/cygdrive/" + dir.Substring(0, 1).ToUpper() + dir.Substring(2).Replace("\\", "/");
                }
            }
            return dir;
        }
    }
}
