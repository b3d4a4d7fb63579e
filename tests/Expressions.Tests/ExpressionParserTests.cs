/*
 * Tests of the base expression evaluator against a shared set of values. Placeholders in braces
 * are looked up in the dictionary, conditions combine with and/or, comparisons depend on the
 * operand types, and malformed text or unknown names throw.
 */
using System;
using System.Collections.Generic;
using Belveza.Parsers.Expressions;
using Xunit;

namespace Expressions.Tests
{
    public class ExpressionParserTests
    {
        /// <summary>
        /// Shared read-only by every test. Amount is stored as a string, which lets the cases below
        /// show string and numeric comparison of the same text.
        /// </summary>
        private static readonly ExpressionDictionary s_values = new ExpressionDictionary
        {
            ["{Doc.Type}"] = "Invoice",
            ["{Doc.Amount}"] = "150.5",
            ["{Doc.Date}"] = new DateTime(2024, 3, 1),
            ["{Doc.Empty}"] = null,
        };

        private static object Eval(string expression) => new ExpressionParser().Eval(expression, s_values);

        [Fact]
        public void EvalReadsValuesAndEvaluatesACondition()
        {
            Assert.Equal(true, Eval("{Doc.Type} = \"Invoice\" and {Doc.Amount} > 100"));
            Assert.Equal("Invoice 2024", Eval("{Doc.Type} + ' ' + 2024"));
        }

        /// <summary>
        /// The string value 150.5 compared with the number 20 is compared as a number and is false.
        /// Two string literals compare as text, where '1' sorts before '2', so '150.5' &lt; '20' is
        /// true. A null value equals the empty string.
        /// </summary>
        [Theory]
        [InlineData("'a' = 'b' or 'c' = 'c' and 1 < 2", true)]
        [InlineData("('a' = 'b' or TRUE) and false", false)]
        [InlineData("{Doc.Amount} < 20", false)]
        [InlineData("'150.5' < '20'", true)]
        [InlineData("{Doc.Date} >= '2024-03-01' and {Doc.Date} < '2024-03-02'", true)]
        [InlineData("{Doc.Empty} == ''", true)]
        [InlineData("1 + 2 <= 3 and 3 != 4 and 3 <> 4 and 'b' > 'a'", true)]
        public void ConditionsFollowPrecedenceAndCompareByType(string expression, bool expected)
        {
            Assert.Equal(expected, Eval(expression));
        }

        [Fact]
        public void PlusAddsNumbersAndJoinsEverythingElse()
        {
            // Two numbers add to the double 3.5, but as soon as one side is a string the operands
            // are joined as text, giving "12".
            Assert.Equal(3.5, Eval("1 + 2.5"));
            Assert.Equal("12", Eval("'1' + 2"));
        }

        /// <summary>
        /// An unquoted word like Invoice is neither a placeholder nor a literal, and "and" needs
        /// boolean operands, so both are format errors rather than key lookups.
        /// </summary>
        [Theory]
        [InlineData("{Doc.Missing} = 1", typeof(KeyNotFoundException))]
        [InlineData("Nope(1)", typeof(KeyNotFoundException))]
        [InlineData("1 +", typeof(FormatException))]
        [InlineData("(1 = 1", typeof(FormatException))]
        [InlineData("1 2", typeof(FormatException))]
        [InlineData("1 # 2", typeof(FormatException))]
        [InlineData("Invoice", typeof(FormatException))]
        [InlineData("'x' and true", typeof(FormatException))]
        public void FaultyExpressionsThrow(string expression, Type exception)
        {
            Assert.Throws(exception, () => Eval(expression));
        }
    }
}
