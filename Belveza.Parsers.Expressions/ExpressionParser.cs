/*
 * Evaluates an expression in two steps: one regex splits it into tokens, then a recursive-descent
 * pass evaluates while it parses. Or calls And, And calls Comparison, Comparison calls Sum, and
 * Sum calls Operand, so "or" binds loosest and "+" tightest. Operand calls back into Or for
 * parentheses and function parameters. The token list, the position and the values are instance
 * fields that Eval sets, so an instance evaluates one expression at a time. Function calls go to
 * VirtualEvalFunc, which subclasses override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Belveza.Parsers.Expressions
{
    /// <summary>
    /// Evaluates expressions such as <c>{Doc.Type} = "Invoice" and Trim({Doc.Name}) != ""</c>:
    /// string ("..." or '...'), number and true/false literals, values by their dictionary key
    /// ({Object.Property}), function calls, + (adds numbers, otherwise joins text), comparisons
    /// (= == != &lt;&gt; &lt; &lt;= &gt; &gt;=), and, or and parentheses.
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// \G anchors each match at the end of the previous one, so an unmatched character stops
        /// tokenising instead of being skipped. The two-character operators come before the
        /// single-character class, so "&lt;=" is one token and not "&lt;" followed by "=".
        /// </summary>
        static readonly Regex s_token = new Regex(@"\G\s*(""[^""]*""|'[^']*'|\d+(\.\d+)?|\{[^}]*\}|\w+|<=|>=|<>|!=|==|[+=<>(),])");
        /// <summary>
        /// Both "=" and "==" mean equality; they reach the default case in Comparison.
        /// </summary>
        static readonly string[] s_comparisons = { "=", "==", "!=", "<>", "<", "<=", ">", ">=" };
        static readonly CultureInfo s_culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// The functions known to the parser; subclasses add theirs.
        /// </summary>
        protected List<ExpressionFunction> m_functions = new List<ExpressionFunction>();

        List<string> m_tokens;
        int m_pos;
        ExpressionDictionary m_values;

        /// <summary>
        /// Evaluates the expression with the given values.
        /// </summary>
        /// <exception cref="FormatException">The expression is not well formed.</exception>
        /// <exception cref="KeyNotFoundException">A value or function name is unknown.</exception>
        public object Eval(string expression, ExpressionDictionary values)
        {
            m_tokens = new List<string>();
            int end = 0;
            for (Match match = s_token.Match(expression); match.Success; match = match.NextMatch())
            {
                m_tokens.Add(match.Groups[1].Value);
                end = match.Index + match.Length;
            }
            // For "1 # 2" the tokens are just "1" and end is 1, so the text left over, "# 2",
            // throws "Unexpected character at 1".
            if (expression.Substring(end).Trim().Length > 0) throw new FormatException("Unexpected character at " + end + " in " + expression);

            m_pos = 0;
            m_values = values;
            object result = Or();
            // For "1 2", Or consumes "1" and "2" is left over, so this throws.
            if (m_pos < m_tokens.Count) throw new FormatException("Unexpected " + m_tokens[m_pos] + " in " + expression);
            return result;
        }

        /// <summary>
        /// Evaluates a function call of an expression; returns false if the function is unknown.
        /// Subclasses override it to add functions.
        /// </summary>
        protected virtual bool VirtualEvalFunc(ExpressionFunctionElement functionElement, ExpressionDictionary dic, ArrayList parameters, ref object result)
        {
            return false;
        }

        bool Take(string token)
        {
            // The match ignores case, so "AND" and "Or" work as operators too.
            if (m_pos >= m_tokens.Count || string.Compare(m_tokens[m_pos], token, true) != 0) return false;
            m_pos++;
            return true;
        }

        object Or()
        {
            object left = And();
            while (Take("or"))
            {
                // The right side is always evaluated, even when the left is already true, so a
                // function call on the right still runs.
                bool right = Convert.ToBoolean(And());
                left = Convert.ToBoolean(left) || right;
            }
            return left;
        }

        object And()
        {
            object left = Comparison();
            while (Take("and"))
            {
                bool right = Convert.ToBoolean(Comparison());
                left = Convert.ToBoolean(left) && right;
            }
            return left;
        }

        object Comparison()
        {
            object left = Sum();
            // Only one comparison is taken: for "1 < 2 < 3", the second "<" is left over, and Eval
            // throws on it.
            string op = m_pos < m_tokens.Count ? m_tokens[m_pos] : null;
            if (Array.IndexOf(s_comparisons, op) < 0) return left;
            m_pos++;
            int compared = Compare(left, Sum());
            switch (op)
            {
                case "<": return compared < 0;
                case "<=": return compared <= 0;
                case ">": return compared > 0;
                case ">=": return compared >= 0;
                case "!=":
                case "<>": return compared != 0;
                default: return compared == 0;
            }
        }

        object Sum()
        {
            object left = Operand();
            while (Take("+"))
            {
                object right = Operand();
                // Literals in quotes are text, so "1" + 2 gives "12", while a dictionary value of
                // 2 plus 3 gives the double 5.
                if (IsNumber(left) && IsNumber(right)) left = Convert.ToDouble(left) + Convert.ToDouble(right);
                else left = Convert.ToString(left, s_culture) + Convert.ToString(right, s_culture);
            }
            return left;
        }

        object Operand()
        {
            if (m_pos >= m_tokens.Count) throw new FormatException("Unexpected end of expression");
            string token = m_tokens[m_pos++];
            object value;
            if (token == "(")
            {
                value = Or();
                if (!Take(")")) throw new FormatException("Missing )");
                return value;
            }
            if (token[0] == '"' || token[0] == '\'') return token.Substring(1, token.Length - 2);
            // Number literals are always parsed as double with the invariant culture, e.g. 1.5.
            if (char.IsDigit(token[0])) return double.Parse(token, s_culture);
            if (token[0] == '{')
            {
                if (!m_values.TryGetValue(token, out value)) throw new KeyNotFoundException("Unknown value " + token);
                return value;
            }
            if (!char.IsLetter(token[0]) && token[0] != '_') throw new FormatException("Unexpected " + token);
            if (Take("("))
            {
                ArrayList parameters = new ArrayList();
                if (!Take(")"))
                {
                    // Each parameter is a full Or expression, so a comparison such as {a} > 1 can
                    // be passed.
                    do parameters.Add(Or()); while (Take(","));
                    if (!Take(")")) throw new FormatException("Missing ) after the parameters of " + token);
                }
                value = null;
                if (!VirtualEvalFunc(new ExpressionFunctionElement { FunctionName = token }, m_values, parameters, ref value)) throw new KeyNotFoundException("Unknown function " + token);
                return value;
            }
            bool flag;
            // A bare word not followed by "(" must be true or false, in any case; any other word
            // throws.
            if (bool.TryParse(token, out flag)) return flag;
            throw new FormatException("Unexpected " + token);
        }

        /// <summary>
        /// Numbers compare as numbers (the other side converted), dates as dates, anything else as text.
        /// </summary>
        static int Compare(object left, object right)
        {
            // Text meets a number as a number: "10" > 9 holds. Text that is not a number throws
            // here. Two texts compare ordinally, so "10" < "9".
            if (IsNumber(left) || IsNumber(right)) return Convert.ToDouble(left, s_culture).CompareTo(Convert.ToDouble(right, s_culture));
            if (left is DateTime || right is DateTime) return Convert.ToDateTime(left, s_culture).CompareTo(Convert.ToDateTime(right, s_culture));
            return string.CompareOrdinal(Convert.ToString(left, s_culture), Convert.ToString(right, s_culture));
        }

        static bool IsNumber(object value)
        {
            TypeCode type = Convert.GetTypeCode(value);
            // The TypeCode range SByte through Decimal covers every integral and floating type;
            // null yields Empty and is not a number.
            return type >= TypeCode.SByte && type <= TypeCode.Decimal;
        }
    }
}
