using System.Diagnostics;

namespace Belveza.Net
{
    /// <summary>
    /// A process that carries an object of the caller's (e.g. its log writer)
    /// </summary>
    public class TaggedProcess : Process
    {
        public object Tag { get; set; }
    }
}
