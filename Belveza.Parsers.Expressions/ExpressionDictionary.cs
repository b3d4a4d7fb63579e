using System.Collections.Generic;

namespace Belveza.Parsers.Expressions
{
    /// <summary>
    /// The values an expression reads by name, e.g. "{Object.Property}".
    /// </summary>
    public class ExpressionDictionary : Dictionary<string, object>
    {
    }
}
