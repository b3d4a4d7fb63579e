using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Reflection;

namespace Belveza.Parsers.Expressions.JavaScript
{
    public partial class ExpressionParserJS : ExpressionParser
    {
        public ExpressionParserJS() : this(true)
        {
        }

        Jurassic.ScriptEngine m_scriptEngine = null;

        public ExpressionParserJS(bool addInternalLibraries) : base()
        {
            m_scriptEngine = new Jurassic.ScriptEngine();

            // Strict mode is off so library and user scripts written in sloppy JavaScript still
            // run.
            m_scriptEngine.ForceStrictMode = false;
            if (addInternalLibraries) AddInternalLibraries();

        }

        /// <summary>
        /// Add the libraries that comes with the parser
        /// </summary>
        public void AddInternalLibraries()
        {
            string path = this.GetType().Namespace;
            // The resource name is built from this class's namespace, so renaming the namespace
            // without moving the embedded script breaks loading.
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(path + ".Scripts.CoreLibrary.js"), Encoding.UTF8))
            {
                string code = reader.ReadToEnd();
                this.AddJavaScriptCode(code);
            }
        }


        /// <summary>
        /// Adds a JavaScript code which proved user functions
        /// </summary>
        /// <param name="scriptCode"></param>
        public void AddJavaScriptCode(string scriptCode)
        {
            // The code is executed before its functions are registered, so a script that throws
            // leaves nothing added to the function collection.
            m_scriptEngine.Execute(scriptCode);

            collectJavaScriptFunctions(scriptCode);
        }



        /// <summary>
        /// Collects and add the JavaScript functions (if there are any)
        /// to the function collection
        /// </summary>
        /// <param name="scriptCode"></param>
        void collectJavaScriptFunctions(string scriptCode)
        {
            // Captures a named function and its parameter names; a declaration with default values
            // is registered with the names up to the first one that has a default value.
            Regex regEx = new Regex(@"function\s+(\w+)\(\s*(\w+(?:\s*,\s*\w+)*)?[^)]*\)");
            foreach (Match match in regEx.Matches(scriptCode))
            {
                string functionName = match.Groups[1].Value;
                string paramString = match.Groups[2].Value;

                //Skip single letter functions
                if (functionName.Length == 1) continue;

                ExpressionFunction function = new ExpressionFunction();
                function.FunctionName = functionName;
                function.Origin = this.GetType().Name;
                function.FunctionGroup = "JavaScript";
                Type paramType = typeof(string);

                //Collect the parameters name and try to gess the type from the prefix
                if (!string.IsNullOrEmpty(paramString))
                {
                    // split the parameters name
                    string[] parameters = paramString.Split(',');
                    for (int parameterIndex = 0; parameterIndex < parameters.Length; ++parameterIndex)
                    {
                        // Reset for each parameter, so a prefix match on one parameter never
                        // carries over to the next; anything without a known prefix stays a
                        // string.
                        paramType = typeof(string);
                        string parameter = parameters[parameterIndex].Trim();

                        // Try to retreive the parameter type from the prefix
                        if (parameter.StartsWith("obj")) paramType = typeof(object);
                        else if (parameter.StartsWith("dat")) paramType = typeof(DateTime);
                        else if (parameter.StartsWith("bool")) paramType = typeof(bool);

                        function.Parameters.Add(parameter, paramType);
                    }
                }
                //Add the function to the collection
                m_functions.Add(function);
            }
        }



        protected override bool VirtualEvalFunc(ExpressionFunctionElement functionElement, ExpressionDictionary dic, System.Collections.ArrayList parameters, ref object result)
        {

            bool foundFunction = false;

            // First search the client code functions (this)
            foreach (ExpressionFunction function in m_functions)
            {
                // Only functions whose Origin is this class's name are routed to the script
                // engine; any other entry in m_functions falls through to the base evaluation.
                if (
                    !String.IsNullOrEmpty(function.Origin)
                    && function.Origin.Equals(this.GetType().Name)
                    && string.Compare(function.FunctionName, functionElement.FunctionName, true) == 0)
                {
                    // Calls by the registered name, not the name as written in the expression, so
                    // a case-insensitive match still reaches the script engine with the exact
                    // casing it was declared with.
                    result = CallFunction(function.FunctionName, parameters.ToArray());
                    foundFunction = true;
                    break;
                }
            }

            // If not found try the base
            if (!foundFunction) return base.VirtualEvalFunc(functionElement, dic, parameters, ref result);
            return foundFunction;
        }


        public void EvalTest ()
        {
            string currentDate = DateTime.Now.ToString("yyyy");
            object trimmed = CallFunction("Trim", new object[] { " XYZ  "});
            object joined = m_scriptEngine.Evaluate("Join(array('1','2','3'), ' --- ')");
        }
    }
}
