/*
 * Tests of the expression parser variant that calls script functions. A default-constructed parser
 * already has the core library. Functions added as script source become callable by name from
 * expressions. Arguments and results cross between .NET values and script values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belveza.Parsers.Expressions;
using Belveza.Parsers.Expressions.JavaScript;
using Xunit;

namespace Expressions.Tests
{
    public class ExpressionParserJSTests
    {
        /// <summary>
        /// Subclassed only to reach the protected function list, so a test can inspect how a script
        /// function was registered.
        /// </summary>
        private class Parser : ExpressionParserJS
        {
            public Parser() : base(false) { }

            public List<ExpressionFunction> Functions => m_functions;
        }

        [Fact]
        public void NewParserLoadsTheCoreLibrary()
        {
            var parser = new ExpressionParserJS();

            Assert.Equal("1 --- 2 --- 3", parser.Eval("Join(array('1','2','3'), ' --- ')", new ExpressionDictionary()));
            Assert.Equal("XYZ", parser.Eval("trim(' XYZ  ')", new ExpressionDictionary()));
        }

        [Fact]
        public void AddedJavaScriptFunctionIsCalledFromAnExpression()
        {
            var parser = new ExpressionParserJS();
            parser.AddJavaScriptCode("function AddDays(datStart, days) { var d = new Date(datStart.getTime()); d.setDate(d.getDate() + days); return d; }");
            // Adding three days to a late-evening time near the end of a month must land in the
            // next month with the time of day unchanged, so the script's Date arithmetic is
            // carried back into a DateTime.
            var values = new ExpressionDictionary { ["{Doc.Date}"] = new DateTime(2024, 3, 30, 23, 30, 0) };

            Assert.Equal(new DateTime(2024, 4, 2, 23, 30, 0), parser.Eval("AddDays({Doc.Date}, 3)", values));
        }

        [Fact]
        public void FunctionWithDefaultValueIsRegisteredWithTheNamesBeforeIt()
        {
            var parser = new Parser();
            parser.AddJavaScriptCode("function Greet(name, greeting = 'Hello', mark = '!') { return greeting + ' ' + name + mark; }");

            ExpressionFunction greet = parser.Functions.Single(f => f.FunctionName == "Greet");
            // Only the first two parameter names are registered and "mark" is not, yet a call with
            // one argument still gets the script's defaults for greeting and mark.
            Assert.Equal(new[] { "name", "greeting" }, greet.Parameters.Keys);
            Assert.Equal("Hello Anna!", parser.Eval("Greet('Anna')", new ExpressionDictionary()));
        }

        [Fact]
        public void ValuesAreConvertedToAndFromScriptTypes()
        {
            var parser = new ExpressionParserJS();
            parser.AddJavaScriptCode("function Inc(x) { return x + 1; }\nfunction Label(x) { return 'No. ' + x; }\nfunction Nothing(x) { }");
            var values = new ExpressionDictionary { ["{Doc.Amount}"] = 1.5m };

            // The decimal 1.5 arrives as a script number and 1.5 + 1 comes back as the double 2.5.
            // A function without a return yields null, and an unknown function name throws a key
            // lookup error.
            Assert.Equal(2.5, parser.Eval("Inc({Doc.Amount})", values));
            Assert.Equal("No. 7", parser.Eval("Label(7)", values));
            Assert.Null(parser.Eval("Nothing(1)", values));
            Assert.Throws<KeyNotFoundException>(() => parser.Eval("Missing(1)", values));
        }
    }
}
