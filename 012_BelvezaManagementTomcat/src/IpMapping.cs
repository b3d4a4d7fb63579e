namespace Belveza.Management.Tomcat
{
}
