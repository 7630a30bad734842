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
		public void TheRichTextEditorShowsItsStartingContentAsText()
		{
			// yuirte's starting content goes inside the page's textarea, so its markup is encoded
			// there and the editor opens with the content as given.
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			string page = call.GetContext().GetFormatter("yuirte").GetValue(new string[0], new[] { "notes", "simple", "<p>Hello</p>" });
			Assert.Contains("&lt;p&gt;Hello&lt;/p&gt;", page);
			Assert.DoesNotContain("<p>Hello</p>", page);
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
		public void AnItemMadeFromItemsHoldsTheirValues()
		{
			// CreateItemFrom gives one item with the values of the items passed; a name in more
			// than one keeps the first item's value.
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			DataRow2 first = call.CreateItem();
			first.SetAttributeValue("name", "alice");
			first.SetAttributeValue("city", "Osaka");
			DataRow2 second = call.CreateItem();
			second.SetAttributeValue("name", "bob");
			second.SetAttributeValue("zip", "530");
			DataRow2 item = call.CreateItemFrom(new[] { first, null, second });
			Assert.Equal("alice", item.GetValue("name"));
			Assert.Equal("Osaka", item.GetValue("city"));
			Assert.Equal("530", item.GetValue("zip"));
		}

		[Fact]
		public void AScriptErrorOfAnElementWithNoParserKeepsItsMessage()
		{
			// An element made with no parser has no file to name: the error still carries its message.
			ElementNode node = new ElementNode(null, "", "mirorel:set", "mirorel", "set", new ObjectList3(), new ObjectList3(), 0, 0, null, 3);
			ScriptException error = new ScriptException("mirorel:set", "The attr parameter is required.", node);
			Assert.Contains("The attr parameter is required.", error.Message);
			Assert.Same(node, error.elementNode);
		}

		[Fact]
		public void AFeedOfAnOperationCalledByUrlRunsWithItsUrlInputsEachTime()
		{
			// The inputs in the call's URL reach the operation on every run, not only the first.
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			FeedTransform feed = new FeedTransform(call.GetContext(), null, typeof(UrlInputOperation).AssemblyQualifiedName + "?name=alice");
			UrlInputOperation.Seen.Clear();
			feed.Execute(call.GetContext());
			feed.Execute(call.GetContext());
			Assert.Equal(new[] { "alice", "alice" }, UrlInputOperation.Seen);
		}

		// Notes the name input of each run (a URL input is kept as name#).
		internal sealed class UrlInputOperation : CachedQuery
		{
			internal static System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();

			public string GetDescription()
			{
				return null;
			}

			public void Execute(RequestContext3 context)
			{
				Seen.Add(context.GetValue("name#"));
			}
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

		// A script's file cache that is still within its duration, or newer than its dependency, is sent
		// and not captured again: its age is the cache file's time, not its size.
		[Fact]
		public void AFreshFileCacheOfAScriptIsNotCapturedAgain()
		{
			PooledConnection connection = new PooledConnection(null);
			CallFacade call = (CallFacade)new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			RequestContext context = call.GetContext();
			OdbcUtilsTests.InTempFolder(folder =>
			{
				string script = System.IO.Path.Combine(folder, "feed.rst");
				string cache = System.IO.Path.Combine(folder, "feed.cache");
				string dependency = System.IO.Path.Combine(folder, "data.xml");
				System.IO.File.WriteAllText(script, "<rsb:script/>");
				System.IO.File.WriteAllText(dependency, "<rows><row>one</row><row>two</row></rows>");
				System.IO.File.WriteAllText(cache, "<rss/>");
				System.IO.File.SetLastWriteTimeUtc(script, DateTime.UtcNow.AddHours(-2));
				System.IO.File.SetLastWriteTimeUtc(dependency, DateTime.UtcNow.AddHours(-1));
				System.IO.MemoryStream written = new System.IO.MemoryStream();
				ByteStream2 output = new ByteStream2(written);

				context.SetOutputStream(output);
				CacheTag tag = new CacheTag(60, cache, null, "default", null, 0, null, null, script);
				tag.Append(context);
				Assert.Same(output, context.GetOutputStream());
				// The fresh cache is sent in place of the script's own output.
				Assert.True(tag.IsCompleted());
				Assert.Equal("<rss/>", System.Text.Encoding.UTF8.GetString(written.ToArray()));
				new CacheTag(-1, cache, null, "default", dependency, 0, null, null, script).Append(context);
				Assert.Same(output, context.GetOutputStream());
				// A dependency changed after the cache was written makes it stale: the output is captured anew.
				System.IO.File.SetLastWriteTimeUtc(dependency, DateTime.UtcNow.AddHours(1));
				tag = new CacheTag(-1, cache, null, "default", dependency, 0, null, null, script);
				tag.Append(context);
				Assert.IsType<CacheTeeStream>(context.GetOutputStream());
				// What the script then writes is sent and becomes the cache file.
				context.GetOutputStream().Write(System.Text.Encoding.UTF8.GetBytes("<rss>two</rss>"), 0, 14);
				tag.Finish(context, null);
				Assert.Equal("<rss>two</rss>", System.IO.File.ReadAllText(cache));
			});
		}

		[Fact]
		public void TheFileServiceAScriptOperationAsksForWritesAnHttpFile()
		{
			// An http address goes to 017's HTTP file service: what is written reaches the server
			// as the body of one POST when the stream is closed.
			string url;
			System.Net.HttpListener server = StartServer("upload", out url);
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

		[Fact]
		public void TheStorageFileServiceMovesAFileByCopyingAndDeletingIt()
		{
			// 017's storage file service (HttpFileService2) reads the source, uploads it to the
			// destination and then deletes the source.
			string url;
			System.Net.HttpListener server = StartServer("bucket", out url);
			try
			{
				System.Collections.Generic.List<string> requests = new System.Collections.Generic.List<string>();
				System.Threading.Thread answer = new System.Threading.Thread(() =>
				{
					while (true)
					{
						System.Net.HttpListenerContext context = server.GetContext();
						string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
						lock (requests)
						{
							requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
						}
						if (context.Request.HttpMethod == "GET")
						{
							byte[] data = System.Text.Encoding.ASCII.GetBytes("hello");
							context.Response.OutputStream.Write(data, 0, data.Length);
						}
						context.Response.Close();
					}
				});
				answer.IsBackground = true;
				answer.Start();
				// The query's first name keeps its '?', so the keys come after another pair.
				string keys = "?Region=1&SecretKey=secret&AccessKey=access";
				new DataAccess.HttpFileService2().Move(url + "a.txt" + keys, url + "b.txt" + keys);
				lock (requests)
				{
					Assert.Equal(new[] { "GET /bucket/a.txt ", "POST /bucket/b.txt hello", "DELETE /bucket/a.txt " }, requests.ToArray());
				}
			}
			finally
			{
				server.Close();
			}
		}

		[Fact]
		public void TheAtomWriterWritesAnRssItemAsAWellFormedEntry()
		{
			// An RSS item written as Atom: the feed binds the dc prefix, the enclosure becomes a link
			// of its own carrying the enclosure's length, and a short plain name is kept as x:name.
			MemoryStreamBuffer output = new MemoryStreamBuffer();
			AtomFeedWriter writer = new AtomFeedWriter();
			writer.Output = output;
			DataRecord item = new DataRecord();
			item.Set("rss:title", "Episode 1");
			item.Set("rss:link", "http://example.org/1");
			item.Set("rss:enclosure@url", "http://example.org/1.mp3");
			item.Set("rss:enclosure@length", "1234");
			item.Set("name", "Ann");
			writer.Handle(null, item);
			writer.Begin(null);
			System.Xml.XmlDocument feed = new System.Xml.XmlDocument();
			feed.LoadXml(System.Text.Encoding.UTF8.GetString(output.GetBytes()));
			Assert.Equal("http://purl.org/dc/elements/1.1/", feed.DocumentElement.GetNamespaceOfPrefix("dc"));
			System.Xml.XmlNamespaceManager names = new System.Xml.XmlNamespaceManager(feed.NameTable);
			names.AddNamespace("a", "http://www.w3.org/2005/Atom");
			System.Xml.XmlElement enclosure = (System.Xml.XmlElement)feed.SelectSingleNode("//a:entry/a:link[@rel='enclosure']", names);
			Assert.NotNull(enclosure);
			Assert.Equal("http://example.org/1.mp3", enclosure.GetAttribute("href"));
			Assert.Equal("1234", enclosure.GetAttribute("length"));
			Assert.Equal("", ((System.Xml.XmlElement)feed.SelectSingleNode("//a:entry/a:link[@rel='alternate']", names)).GetAttribute("length"));
			Assert.Equal("Ann", feed.SelectSingleNode("//a:entry/*[local-name()='name']", names).InnerText);
		}

		[Fact]
		public void TheConsoleTableShowsARowWhoseNamesAreNoColumnNames()
		{
			// In the table layout, a row whose names none parse as a column name still shows its
			// values, under the names as given.
			MemoryStreamBuffer output = new MemoryStreamBuffer();
			RequestContext context = new RequestContext(new ServiceHost(null, "test"), null, output, null);
			context.responseState.TableLayout = true;
			ConsoleWriter writer = new ConsoleWriter();
			writer.End(context);
			DataRecord item = new DataRecord();
			item.Set("#", "17");
			writer.Handle(context, item);
			string[] lines = System.Text.Encoding.UTF8.GetString(output.GetBytes()).Split('\n');
			Assert.Equal("#", lines[0].Trim());
			Assert.Equal("17", lines[1].Trim());
		}

		[Fact]
		public void AnAtomEntryDeclaresItsNamespaces()
		{
			// The feed's namespaces, the default one as parsed (no prefix) and a prefixed one, are
			// written on the entry as xmlns and xmlns:dc attributes.
			FeedEntry entry = new FeedEntry("First");
			ObjectList namespaces = new ObjectList();
			namespaces.Add(new XmlAttribute("http://www.w3.org/2005/Atom", ""));
			namespaces.Add(new XmlAttribute("http://purl.org/dc/elements/1.1/", "dc"));
			entry.SetNamespaces(namespaces);
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			document.LoadXml(entry.GetXml());
			Assert.Equal("http://www.w3.org/2005/Atom", document.DocumentElement.NamespaceURI);
			Assert.Equal("http://purl.org/dc/elements/1.1/", document.DocumentElement.GetNamespaceOfPrefix("dc"));
		}

		[Fact]
		public void AnAtomLinkAddressIsWrittenEscaped()
		{
			// A link address with '&' and a title with a quote are written as attribute values that
			// read back as given, on the feed and on an entry.
			string href = "http://example.org/list?a=1&b=2";
			FeedMetadata feed = new FeedMetadata();
			feed.SetLinkHref(href);
			feed.SetLinkTitle("The \"best\" <list>");
			ByteBuffer4 buffer = new ByteBuffer4();
			feed.WriteTo(buffer);
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			document.LoadXml("<feed>" + buffer.GetEncodedString() + "</feed>");
			Assert.Equal(href, ((System.Xml.XmlElement)document.SelectSingleNode("/feed/link")).GetAttribute("href"));
			Assert.Equal("The \"best\" <list>", ((System.Xml.XmlElement)document.SelectSingleNode("/feed/link")).GetAttribute("title"));
			FeedEntry entry = new FeedEntry("First", "", href);
			document.LoadXml(entry.GetXml());
			Assert.Equal(href, ((System.Xml.XmlElement)document.SelectSingleNode("/entry/link")).GetAttribute("href"));
		}

		[Fact]
		public void AnIncludeResolvedLocallyIsParsedWithTheScript()
		{
			// resolvelocal loads the included script while the including one is parsed, before any
			// request exists; running the script then runs the included one.
			OdbcUtilsTests.InTempFolder(folder =>
			{
				System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "part.rsb"), "<mirorel:set attr=\"a\" value=\"1\"/>");
				ScriptCompiler compiler = new ScriptCompiler((string)null);
				compiler.ParseScript(folder, "main.rsb", "<mirorel:include file=\"part.rsb\" resolvelocal=\"true\"/>", null, null);
				RequestContext context = new RequestContext(new ServiceHost(null, "test"), null, new MemoryStreamBuffer(), null);
				compiler.Filter(context);
				Assert.Equal("1", context.PeekOutput().Get("a"));
			});
		}

		/// <summary>A listener on a free loopback port for the addresses below the folder.</summary>
		private static System.Net.HttpListener StartServer(string folder, out string url)
		{
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port + "/" + folder + "/";
			System.Net.HttpListener server = new System.Net.HttpListener();
			server.Prefixes.Add(url);
			server.Start();
			return server;
		}

		[Fact]
		public void AClonedChannelKeepsItsTitleDescriptionAndDocs()
		{
			// The copy starts without the defaults of a new channel, so the copied values are found.
			RssChannel channel = new RssChannel("News", "Daily news");
			channel.SetDocs("http://example.com/docs");
			RssChannel copy = (RssChannel)channel.Clone();
			Assert.Equal("News", copy.GetTitle());
			Assert.Equal("Daily news", copy.GetChildValue("description"));
			Assert.Equal("http://example.com/docs", copy.GetChildValue("docs"));
		}

		[Fact]
		public void AnAssociationEndStripsOnlyItsNamespaceAndTheDot()
		{
			// "Shop.Order" loses "Shop."; "ShopOrder" and a name under an empty namespace stay whole.
			XmlMarkupParser parser = new XmlMarkupParser(null, new object());
			parser.SetResolveXPathOnSet(false);
			parser.SetBuildDom(true);
			parser.WriteText("<Ends><End Role=\"A\" Type=\"Shop.Order\"/><End Role=\"B\" Type=\"ShopOrder\"/></Ends>");
			parser.ValidateXPath("/Ends/End[1]");
			Assert.Equal("Order", new AssociationEnd("Shop", parser).GetTypeName());
			parser.ValidateXPath("/Ends/End[2]");
			Assert.Equal("ShopOrder", new AssociationEnd("Shop", parser).GetTypeName());
			Assert.Equal("ShopOrder", new AssociationEnd("", parser).GetTypeName());
		}

		[Fact]
		public void ASetcTagWritesTheSetcKeyword()
		{
			// Through the script builder interface a setc tag writes MIRORELSetcKeyWord, not the set one.
			IScriptBuilder setc = new SetcElement("setc", "item", "attr", "content", null, null);
			CodeBuilder builder = new DefaultCodeBuilder();
			setc.AppendClause(builder);
			Assert.StartsWith("MIRORELSetcKeyWord.Exec(new MIRORELSetcKeyWord(", builder.ToString());
		}
	}
}
