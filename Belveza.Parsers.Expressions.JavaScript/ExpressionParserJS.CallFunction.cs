using System;

namespace Belveza.Parsers.Expressions.JavaScript
{
    public partial class ExpressionParserJS
    {
        /// <summary>
        /// Calls a global function of the script engine. The engine takes only its own types, so
        /// dates go in as Date objects and other numbers as double; its dates, texts and undefined
        /// come back as DateTime, string and null.
        /// </summary>
        object CallFunction(string functionName, object[] parameters)
        {
            for (int i = 0; i < parameters.Length; ++i)
            {
                TypeCode type = Convert.GetTypeCode(parameters[i]);
                if (type == TypeCode.DateTime) parameters[i] = m_scriptEngine.Date.Construct(new DateTimeOffset((DateTime)parameters[i]).ToUnixTimeMilliseconds());
                else if (type >= TypeCode.SByte && type <= TypeCode.Decimal) parameters[i] = Convert.ToDouble(parameters[i]);
            }
            object result = m_scriptEngine.CallGlobalFunction(functionName, parameters);
            if (result is Jurassic.Library.DateInstance date) return date.Value.ToLocalTime();
            if (result is Jurassic.ConcatenatedString) return result.ToString();
            return result is Jurassic.Undefined ? null : result;
        }
    }
}
