/*
 * Tests SapIdxConnectorClient against Connector, a fake connector on LoopbackHttpServer that
 * parses the posted JSON command stack and echoes each function back. The echo puts the sorted
 * inputs and the request path into RESULT. Tests can therefore see both what the client sent and
 * which URL it built from its base address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using Belveza.Middleware.SAP;
using Xunit;

namespace SAP.Tests
{
	public class SapIdxConnectorClientTests
	{
		/// <summary>
		/// A connector that checks the Basic credentials and answers each function of the stack with
		/// Output RESULT = its inputs joined, and a table ET_ECHO holding the function name.
		/// </summary>
		private static string Connector(HttpListenerContext context)
		{
			// The password holds ü and €, so it only matches if the client encodes the Basic
			// credentials as UTF-8, the encoding BasicCredentials decodes with.
			if (LoopbackHttpServer.BasicCredentials(context.Request) != "sapüser:Pässwört€")
			{
				context.Response.StatusCode = 401;
				return "";
			}
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			var answer = new SapCommandStack();
			foreach (var kv in SapCommandStack.FromJson(body))
			{
				var result = new SapCommandExchange();
				var values = new List<string>();
				// Sorting the keys makes RESULT independent of dictionary order: inputs B=2 and
				// A=ä give "A=ä;B=2".
				foreach (var key in new SortedSet<string>(kv.Value.Input.Keys.Cast<string>()))
					values.Add(key + "=" + kv.Value.Input[key]);
				result.Output["RESULT"] = string.Join(";", values) + "@" + context.Request.Url.PathAndQuery;
				var table = result.Tables.Tables.Add("ET_ECHO");
				table.Columns.Add("FUNC");
				table.Rows.Add(kv.Key);
				answer.Add(kv.Key, result);
			}
			return answer.ToJson();
		}

		[Fact]
		public void ExecuteFunctionSendsInputWithUtf8CredentialsToRepository()
		{
			using (var server = new LoopbackHttpServer(Connector))
			using (var client = new SapIdxConnectorClient(server.Url.TrimEnd('/'), "sapüser", "Pässwört€"))
			{
				SapCommandStack result = client.ExecuteFunction("Z_READ", new Dictionary<string, string> { ["B"] = "2", ["A"] = "ä" }, "R1");

				// A base URL without a trailing slash gets "/idx/call" appended, with the
				// repository as sap_index.
				Assert.Equal(server.Url + "idx/call?sap_index=R1", client.LastUrl);
				Assert.Equal("A=ä;B=2@/idx/call?sap_index=R1", result["Z_READ"].Output["RESULT"]);
				Assert.Equal("Z_READ", result["Z_READ"].Tables.Tables["ET_ECHO"].Rows[0]["FUNC"]);
			}
		}

		[Fact]
		public void ExecuteStackSendsEveryFunctionToAGivenIdxUrl()
		{
			using (var server = new LoopbackHttpServer(Connector))
			using (var client = new SapIdxConnectorClient(server.Url + "sap/idx/call", "sapüser", "Pässwört€"))
			{
				var stack = new SapCommandStack();
				stack.Add("F1", new SapCommandExchange());
				stack["F1"].Input["X"] = "1";
				stack.Add("F2", new SapCommandExchange());

				SapCommandStack result = client.ExecuteStack(stack);

				Assert.Equal(server.Url + "sap/idx/call", client.LastUrl);
				Assert.Equal("X=1@/sap/idx/call", result["F1"].Output["RESULT"]);
				// F2 had no inputs, so its RESULT holds only "@" and the path.
				Assert.Equal("@/sap/idx/call", result["F2"].Output["RESULT"]);
			}
		}

		[Fact]
		public void WrongCredentialsAndEmptyAnswersFail()
		{
			using (var server = new LoopbackHttpServer(c => c.Request.Url.AbsolutePath.EndsWith("/empty/idx/call") ? "null" : Connector(c)))
			{
				var args = new Dictionary<string, string>();
				// ASCII lookalike credentials draw a 401, which must surface as a WebException
				// carrying the response.
				var denied = Assert.Throws<WebException>(() => new SapIdxConnectorClient(server.Url, "sapuser", "Passwort").ExecuteFunction("F", args));
				Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)denied.Response).StatusCode);

				// The literal JSON "null" answer must raise a plain Exception whose message names
				// the called URL.
				var empty = Assert.Throws<Exception>(() => new SapIdxConnectorClient(server.Url + "empty", "sapüser", "Pässwört€").ExecuteFunction("F", args));
				Assert.Contains("(URL:=" + server.Url + "empty/idx/call)", empty.Message);
			}
		}
	}
}
