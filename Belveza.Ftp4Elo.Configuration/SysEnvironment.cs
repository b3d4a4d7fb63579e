/*
 * Builds the named parameters that expressions read, from one lazily created instance: GetInstance
 * hands out that instance, and each CompileParameters call builds a new dictionary. It puts in the
 * process's environment variables first, then the machine, user and installation values, under
 * keys in the braced form that ExpressionParser looks up.
 */
using System.Collections;
using System;
using Belveza.Parsers.Expressions;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The parameters expressions can use about the machine and the installation.
    /// </summary>
    public class SysEnvironment
    {
        private static SysEnvironment m_instance;

        public static SysEnvironment GetInstance()
        {
            // The instance is created on the first call and reused afterwards; it holds no fields,
            // so every value below is read again at each CompileParameters call.
            return m_instance ?? (m_instance = new SysEnvironment());
        }

        /// <summary>
        /// The process's environment variables as {Env.NAME} and the installation's folders and settings as {Sys.NAME}.
        /// </summary>
        public ExpressionDictionary CompileParameters()
        {
            ExpressionDictionary result = new ExpressionDictionary();
            // A key keeps the variable name's case as the process reports it, and the dictionary
            // compares keys by exact case, so an expression must spell {Env.TEMP} exactly as the
            // variable is named.
            foreach (DictionaryEntry e in Environment.GetEnvironmentVariables())
                result["{Env." + e.Key + "}"] = e.Value;
            result["{Sys.MachineName}"] = Environment.MachineName;
            result["{Sys.UserName}"] = Environment.UserName;
            result["{Sys.HomePath}"] = Ftp4EloGlobals.HomePath;
            result["{Sys.ConfigPath}"] = Ftp4EloGlobals.ConfigPath;
            result["{Sys.LibPath}"] = Ftp4EloGlobals.LibPath;
            result["{Sys.BinPath}"] = Ftp4EloGlobals.BinPath;
            result["{Sys.ExportPath}"] = Ftp4EloGlobals.ExportPath;
            result["{Sys.PropertyBagsPath}"] = Ftp4EloGlobals.PropertyBagsPath;
            result["{Sys.RepositoryPath}"] = Ftp4EloGlobals.RepositoryPath;
            result["{Sys.JavaPath}"] = Ftp4EloGlobals.JavaPath;
            result["{Sys.LoggerConfigFile}"] = Ftp4EloGlobals.LoggerConfigFile;
            result["{Sys.StageName}"] = Ftp4EloGlobals.StageName;
            result["{Sys.SourcePath}"] = Ftp4EloGlobals.SourcePath;
            result["{Sys.IXPluginsPath}"] = Ftp4EloGlobals.IXPluginsPath;
            result["{Sys.SideBarPath}"] = Ftp4EloGlobals.SideBarPath;
            return result;
        }
    }
}
