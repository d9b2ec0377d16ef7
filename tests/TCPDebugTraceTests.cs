// Tests of TCPDebugTrace (T1-T4), run as other programs run it: TCPDebugTrace.dll as a child
// process, pointed at a small server on 127.0.0.1, with an application-data folder of its own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CsCodeEncryptor;
using Xunit;

namespace Tests
{
	public class TCPDebugTraceTests
	{
		/// <summary>
		/// Encode passes this key through DecodeKey before encoding, while the server and the
		/// round-trip test hand it to CodeEncryptor unchanged.
		/// </summary>
		const string Key = "ENCODED_KEY_PLACEHOLDER";

		// Records each request as "path|decoded query value|body" and answers Answer.
		sealed class Server : IDisposable
		{
			HttpListener _listener = new HttpListener();
			public readonly List<string> Requests = new List<string>();
			public string Answer = "OK";
			public readonly string Host;

			/// <summary>
			/// Binding a TcpListener to port 0 lets the system pick a free loopback port; it is
			/// read and released so that HttpListener can take the same port as its prefix.
			/// </summary>
			public Server()
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				_listener.Prefixes.Add(Host + "/");
				_listener.Start();
				// Serve is not awaited: it loops on a thread-pool thread for the server's life,
				// and its only exit is the exception that Dispose causes.
				Task.Run(Serve);
			}

			async Task Serve()
			{
				while (true) {
					HttpListenerContext context;
					try {
						// Once Dispose closes the listener, this await throws and the loop
						// returns.
						context = await _listener.GetContextAsync();
					} catch (Exception) {
						return;
					}
					var query = context.Request.QueryString;
					string body = new StreamReader(context.Request.InputStream).ReadToEnd();
					// Requests is filled on the Serve thread while the test thread reads it, so
					// each add is made under a lock.
					lock (Requests) {
						// The value comes from "application", or from "code" when that parameter
						// is absent. A trace of AppOne with "first message" is stored as
						// "/process/trace|AppOne|first message".
						Requests.Add(context.Request.Url.AbsolutePath + "|" + CodeEncryptor.DecodePassword(Key, query["application"] ?? query["code"]) + "|" + body);
					}
					// Answer is read again for every request, so a test can change it between
					// runs, as T1 does with "NG".
					byte[] answer = Encoding.UTF8.GetBytes(Answer);
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				}
			}

			public void Dispose()
			{
				_listener.Close();
			}
		}

		/// <summary>
		/// Each call starts a new child process. The host address and the config folder reach it
		/// only through these environment variables, which keeps one test's install markers out of
		/// another's.
		/// </summary>
		static int Run(string host, string configHome, string argument)
		{
			var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TCPDebugTrace.dll"));
			info.ArgumentList.Add(argument);
			info.Environment["TCPDEBUGTRACE_HOST"] = host;
			info.Environment["XDG_CONFIG_HOME"] = configHome;
			using (var process = Process.Start(info)) {
				process.WaitForExit();
				// On Unix an exit of -1 arrives as 255. The cast to sbyte turns 255 into -1 and
				// 254 into -2, so the asserts can compare signed codes.
				return (sbyte)process.ExitCode;
			}
		}

		static string Encode(string command)
		{
			return CodeEncryptor.EncodePassword(CodeEncryptor.DecodeKey(Key), command);
		}

		[Fact]
		public void T1_Trace_ReachesServer()
		{
			string config = TestUtil.TempDir();
			string host;
			using (var server = new Server()) {
				host = server.Host;
				Assert.Equal(0, Run(server.Host, config, Encode("Trace,AppOne,first message")));
				// Only the first two commas split the command: "Trace,App Two,a, b,c" gives the
				// app "App Two" and the message "a, b,c".
				Assert.Equal(0, Run(server.Host, config, Encode("Trace,App Two,a, b,c")));
				Assert.Equal(new[] { "/process/trace|AppOne|first message", "/process/trace|App Two|a, b,c" }, server.Requests);
				server.Answer = "NG";
				// The server still records the refused request, which is why the count is 3, but
				// any answer other than "OK" gives exit -2.
				Assert.Equal(-2, Run(server.Host, config, Encode("Trace,AppOne,refused")));
				Assert.Equal(3, server.Requests.Count);
			}
			// host was copied before the using block ended; by now nothing listens there, so the
			// connection fails with -2.
			Assert.Equal(-2, Run(host, config, Encode("Trace,AppOne,nobody listens")));
		}

		[Fact]
		public void T2_Install_ReportedOnce()
		{
			string config = TestUtil.TempDir();
			using (var server = new Server()) {
				// A failed report writes no marker, so the next run reports again.
				server.Dispose();
				Assert.Equal(-2, Run(server.Host, config, Encode("Install,Code7")));
			}
			using (var server = new Server()) {
				// The code " Code7 " is trimmed, and the install request carries an empty body.
				Assert.Equal(0, Run(server.Host, config, Encode("Install, Code7 ")));
				Assert.Equal(new[] { "/process/install|Code7|" }, server.Requests);
				// The same code is not sent again once a report has succeeded, but a different
				// code is.
				Assert.Equal(0, Run(server.Host, config, Encode("Install,Code7")));
				Assert.Single(server.Requests);
				Assert.Equal(0, Run(server.Host, config, Encode("Install,Code8")));
				Assert.Equal(2, server.Requests.Count);
			}
		}

		[Fact]
		public void T3_BadInput_ExitsMinusOne()
		{
			string config = TestUtil.TempDir();
			using (var server = new Server()) {
				// Each malformed input ends with -1 before any request is made: undecodable text,
				// a command without fields, an unknown command, and a trace without a message.
				Assert.Equal(-1, Run(server.Host, config, "not-base41!"));
				Assert.Equal(-1, Run(server.Host, config, Encode("Trace")));
				Assert.Equal(-1, Run(server.Host, config, Encode("Send,App,message")));
				Assert.Equal(-1, Run(server.Host, config, Encode("Trace,AppWithoutMessage")));
				Assert.Empty(server.Requests);
			}
		}

		[Fact]
		public async Task T4_CallsOfOtherPrograms()
		{
			var server = new Server();
			// The in-process library reads the host from this process's environment rather than
			// from a child's.
			Environment.SetEnvironmentVariable("TCPDEBUGTRACE_HOST", server.Host);
			var trace = new TCPDebugTrace.TCPDebugTrace();
			var results = new List<string>();
			// On success the callback gets true and an empty or null error, so it records "True:".
			Assert.True(await trace.SendMessageAsync("App", "hello", (ok, error) => results.Add(ok + ":" + error)));
			Exception thrown = null;
			try {
				throw new InvalidOperationException("boom");
			} catch (InvalidOperationException ex) {
				thrown = ex;
			}
			Assert.True(await trace.SendExceptionAsync("App", thrown));
			Assert.Equal("/process/trace|App|hello", server.Requests[0]);
			// An exception is sent as "<<full type name: message>>", a newline, then its stack
			// trace, which is why it is thrown and caught first.
			Assert.Equal("/process/trace|App|<<System.InvalidOperationException: boom>>\n" + thrown.StackTrace, server.Requests[1]);

			server.Dispose();
			// With the listener closed, the send returns false, and the callback receives the same
			// text as ErrorMessage.
			Assert.False(await trace.SendMessageAsync("App", "lost", (ok, error) => results.Add(ok + ":" + error)));
			Assert.False(string.IsNullOrEmpty(trace.ErrorMessage));
			Assert.Equal(new[] { "True:", "False:" + trace.ErrorMessage }, results);
		}

		[Fact]
		public void CodeEncryptor_RoundTripAndUndecodableText()
		{
			string text = "Trace,アプリ,héllo, wörld";
			string encoded = CodeEncryptor.EncodePassword(Key, text);
			// The encoded text is expected to use only letters up to lowercase f plus digits, with
			// an optional trailing g. Two encodings of the same text differ, yet both decode.
			Assert.Matches("^[A-Za-f0-9]+g?$", encoded);
			Assert.NotEqual(encoded, CodeEncryptor.EncodePassword(Key, text));
			Assert.Equal(text, CodeEncryptor.DecodePassword(Key, encoded));
			// A wrong key, a changed first character or a dropped first character each make
			// decoding return null instead of throwing.
			Assert.Null(CodeEncryptor.DecodePassword("another key", encoded));
			Assert.Null(CodeEncryptor.DecodePassword(Key, "+" + encoded.Substring(1)));
			Assert.Null(CodeEncryptor.DecodePassword(Key, encoded.Substring(1)));
			Assert.Null(CodeEncryptor.DecodePassword(Key, ""));
		}
	}
}
