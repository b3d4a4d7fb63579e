using System;
using System.Collections.Generic;

namespace Belveza.Parsers.Expressions
{
    /// <summary>
    /// A function the parser knows, with its parameter names and types.
    /// </summary>
    public class ExpressionFunction
    {
        public string FunctionName { get; set; }

        /// <summary>
        /// The name of the class that evaluates the function.
        /// </summary>
        public string Origin { get; set; }

        public string FunctionGroup { get; set; }

        public Dictionary<string, Type> Parameters { get; } = new Dictionary<string, Type>();
    }

    /// <summary>
    /// A function call as written in an expression.
    /// </summary>
    public class ExpressionFunctionElement
    {
        public string FunctionName { get; set; }
    }
}
