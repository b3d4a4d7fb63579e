/*
 * Lists the password hash kinds, with None as the zero default.
 */
namespace Belveza.Management.Tomcat
{
	public enum PasswordHashType
    {
        None = 0,
        MD5 = 1,
        SHA256 = 2,
    }
}
