// Stand-in for System.DirectoryServices.AccountManagement.UserPrincipal (Active Directory users): its
// directory holds the logged-on user, whose mail address is the user name at the DNS domain (USERDNSDOMAIN).
using System;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal
    {
        public static UserPrincipal Current
        {
            get { return new UserPrincipal(); }
        }

        /// <summary>
        /// "user@domain" in lower case, or null when the machine is in no domain.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                string domain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
                return string.IsNullOrEmpty(domain) ? null : (Environment.UserName + "@" + domain).ToLowerInvariant();
            }
        }
    }
}
