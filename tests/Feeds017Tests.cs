using System;
using App.Messaging;
using EvdeFen.Sql;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 017's script formatters brought into the build.
	/// </summary>
	public class Feeds017Tests
	{
		[Fact]
		public void FormatterLoadedByItsNameChoosesTheTrueOrFalseValue()
		{
			// Loaded by its name as a script's formatter is: MelmeTro.Formatters.startswith is
			// registered to 015's StartsWithEvaluator, which 017's startswith also calls.
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			ElementFormatterBase formatter = call.GetContext().GetFormatter("startswith");
			Assert.Equal("yes", formatter.GetValue(new[] { "invoice-17" }, new[] { "invoice", "yes", "no" }));
			Assert.Equal("no", formatter.GetValue(new[] { "order-17" }, new[] { "invoice", "yes", "no" }));
			Assert.Equal("true", formatter.GetValue(new[] { "invoice-17" }, new[] { "inv" }));
			// No prefix, or a missing value, is refused.
			Assert.ThrowsAny<Exception>(() => formatter.GetValue(new[] { "invoice-17" }, new string[0]));
			Assert.ThrowsAny<Exception>(() => formatter.GetValue(new string[0], new[] { "inv" }));
		}

		[Fact]
		public void TheScriptEngineFindsAFormatterOfTheScriptApiByItsName()
		{
			// 015's engine looks a name it does not know up under MelmeTro.Formatters.; sha2hash is
			// only there, a MIRORELFormatter.
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			ElementFormatterBase formatter = call.GetContext().GetFormatter("sha2hash");
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", formatter.GetValue(new[] { "abc" }, new[] { "256", "false" }));
			Assert.ThrowsAny<Exception>(() => call.GetContext().GetFormatter("nosuchformatter"));
		}

		[Fact]
		public void TheScriptEngineFindsAFileOperationByItsCallName()
		{
			// A script calls fileMove: 015's engine turns the name into FileOps.Move and finds it
			// under MelmeTro., 017's MIRORELOperation.
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			Assert.Equal(new MelmeTro.FileOps.Move().Info(), call.GetContext().GetOperation("fileMove").GetDescription());
			Assert.ThrowsAny<Exception>(() => call.GetContext().GetOperation("fileNoSuchOperation"));
		}

		[Fact]
		public void TheFileServiceAScriptOperationAsksForMovesALocalFile()
		{
			// 017's file operations (fileCopy, fileMove) take their file service from the call by the
			// name "file"; a local path goes to the session's own file service.
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			MelmeTro.MIRORELFileService files = (MelmeTro.MIRORELFileService)((MelmeTro.MIRORELContext)call).GetService("file");
			string source = System.IO.Path.GetTempFileName();
			string folder = source + ".dir";
			System.IO.Directory.CreateDirectory(folder);
			try
			{
				files.Move(source, System.IO.Path.Combine(folder, "moved"));
				Assert.False(System.IO.File.Exists(source));
				Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "moved")));
			}
			finally
			{
				System.IO.Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void TheFileServiceAScriptOperationAsksForWritesAnHttpFile()
		{
			// An http address goes to 017's HTTP file service: what is written reaches the server
			// as the body of one POST when the stream is closed.
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string url = "http://127.0.0.1:" + port + "/upload/";
			System.Net.HttpListener server = new System.Net.HttpListener();
			server.Prefixes.Add(url);
			server.Start();
			try
			{
				string method = null;
				string body = null;
				System.Threading.Thread answer = new System.Threading.Thread(() =>
				{
					System.Net.HttpListenerContext context = server.GetContext();
					method = context.Request.HttpMethod;
					body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
					context.Response.Close();
				});
				answer.IsBackground = true;
				answer.Start();
				PooledConnection connection = new PooledConnection(null);
				CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
				MelmeTro.MIRORELFileService files = (MelmeTro.MIRORELFileService)((MelmeTro.MIRORELContext)call).GetService("file");
				using (System.IO.Stream stream = files.OpenWrite(url + "file.txt", "", false))
				{
					byte[] data = System.Text.Encoding.ASCII.GetBytes("hello");
					stream.Write(data, 0, data.Length);
				}
				Assert.True(answer.Join(10000));
				Assert.Equal("POST", method);
				Assert.Equal("hello", body);
			}
			finally
			{
				server.Close();
			}
		}
	}
}
