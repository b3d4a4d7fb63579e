/*
 * Defines JSON-serializable containers for remote function calls and a client that sends them over
 * HTTP. Each exchange carries input values, output values, result tables as a DataSet and named
 * exceptions, and a stack maps function names to exchanges. ExecuteFunction wraps one call's
 * string parameters into a single-entry stack and hands it to ExecuteStack, which builds the URL,
 * posts the stack as JSON with basic authentication and parses the reply back into a stack. The
 * only state that changes between calls is the last URL used.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;

namespace Belveza.Middleware.SAP
{
    #region Data Structures
    public class SapCommandExchange
    {
        public Hashtable Input { get; set; } = new Hashtable();
        public Hashtable Output { get; set; } = new Hashtable();
        public DataSet Tables { get; set; } = new DataSet();
        public SapExceptionDictionary Exceptions { get; set; } = new SapExceptionDictionary();
        public static SapCommandExchange FromJson(string json) => JsonConvert.DeserializeObject<SapCommandExchange>(json);
        public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }
    /// <summary>
    /// Keys are function names, so one stack can hold each function at most once.
    /// </summary>
    public class SapCommandStack : Dictionary<string, SapCommandExchange>
    {
        public static SapCommandStack FromJson(string json) => JsonConvert.DeserializeObject<SapCommandStack>(json);
        public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }
    public class SapException
    {
        public string Message { get; set; }
    }
    public class SapExceptionDictionary : Dictionary<string, SapException>
    {
    }
    #endregion Data Structures
    #region idx Connector
    ///
    /// Simple client class to communicate with HTTP SAP Connector
    ///
    public class SapIdxConnectorClient : IDisposable
    {
        private string m_url;
        private string m_userName;
        private string m_password;
        private string m_lastUrl;

        public SapIdxConnectorClient(string url, string userName, string password)
        {
            m_url = url;
            m_userName = userName;
            m_password = password;
        }

        /// <summary>
        /// Holds no resources; each ExecuteStack call creates and disposes its own WebClient.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Assigned before the upload, so it still shows the attempted URL if the request throws.
        /// </summary>
        public string LastUrl
        {
            get => m_lastUrl;
        }

        public SapCommandStack ExecuteFunction(string functionName, Dictionary<string, string> parameters, string repository = null)
        {
            var stack = new SapCommandStack();
            var input = new Hashtable();
            // A null parameters dictionary throws here, before any request is sent.
            foreach (var kv in parameters)
            {
                input.Add(kv.Key, kv.Value);
            }
            stack.Add(functionName, new SapCommandExchange() { Input = input });
            return ExecuteStack(stack, repository);
        }

        public SapCommandStack ExecuteStack(SapCommandStack stack, string repository = null)
        {
            using (var client = new WebClient())
            {
                string url = m_url;
                // A URL already containing "/idx/" is used unchanged; otherwise "/idx/call" is
                // appended, adding the slash only when the base lacks one, and a non-empty
                // repository is then appended as the sap_index query value.
                if (!url.Contains("/idx/"))
                {
                    if (!url.EndsWith("/")) url += "/";
                    url += "idx/call";
                }
                if (!String.IsNullOrEmpty(repository))
                {
                    url += "?sap_index=" + repository;
                }
                m_lastUrl = url;
                // User name and password are joined with a colon and Base64-encoded as UTF-8.
                var Credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", m_userName, m_password)));
                var jsonData = stack.ToJson();
                client.Headers.Clear();
                client.Headers.Add(HttpRequestHeader.Authorization, Credentials);
                // UploadString without a method argument sends a POST and returns the response
                // body as a string.
                var response = client.UploadString(url, jsonData);
                var respData = SapCommandStack.FromJson(response);
                // Deserialization yields null for a body such as "null", so the raw response and
                // URL are put in the message.
                if (respData == null) throw new Exception($"Invalid response from SAP idx connector: {response} (URL:={url})");
                return respData;
            }
        }
    }
    #endregion idx Connector
}
