/*
 * Declares an empty abstract base class with a protected constructor and no state.
 */
using System.Xml.Serialization;

namespace Belveza.Management.Tomcat
{
    public abstract class WebAppContainer
    {
        protected WebAppContainer()
        {
            
        }
    }
}
