/*
 * Maps file operations (open, move, delete, create directory, file name and modification time)
 * onto HTTP requests against a storage server addressed by URL. Each operation first turns its
 * path into an HttpPath: the scheme is remapped, then the server name, the path and the query
 * values, including a required token, are pulled out. A single-use HttpRequestHandler is then
 * built for that path; it sets the request method, adds a timestamp header, signs the request with
 * an HMAC of the token when one is present, and sends it. Writes go through HttpFileStream, whose
 * upload only completes and reports errors when the stream is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using MelmeTro;

namespace DataAccess
{
	internal sealed class HttpFileService : MIRORELFileService
	{
		/// <summary>
		/// Returns a download stream when the mode holds 'r' and an upload stream otherwise. With
		/// 'f' in the mode, the parent directory is created first, on a cloned path trimmed to its
		/// parent. That step must come before any request is sent, because the response or upload
		/// targets the full path.
		/// </summary>
		public Stream Open(string path, string mode, bool flag)
		{
			ValidateMode(mode);
			HttpPath target = ParsePath(path);
			if (mode.IndexOf('f') >= 0)
			{
				EnsureDirectory(target.Clone());
			}
			if (mode.IndexOf('r') >= 0)
			{
				HttpRequestHandler handler = new HttpRequestHandler(target);
				return handler.GetResponseStream();
			}
			return new HttpFileStream(target);
		}

		public Stream OpenWrite(string path, string mode, bool flag)
		{
			// Appends an extra suffix to the caller's mode before delegating to Open, so the
			// result is whatever Open chooses for the combined mode.
			return Open(path, string.Concat(mode, ReturnValueCommand.DecodeTableEntry(1079453602, 21, 4, 11L)), flag);
		}

		/// <summary>
		/// Copies the source to the destination through a 4096-byte buffer, then deletes the
		/// source; the upload completes when the output stream is disposed.
		/// </summary>
		public void Move(string source, string destination)
		{
			HttpPath sourcePath = ParsePath(source);
			HttpPath destinationPath = ParsePath(destination);
			HttpRequestHandler handler = new HttpRequestHandler(sourcePath);
			using (Stream input = handler.GetResponseStream())
			{
				using (Stream output = new HttpFileStream(destinationPath))
				{
					byte[] buffer = new byte[4096];
					int count;
					while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, count);
					}
				}
			}
			// Runs only after both using blocks have closed, so the destination's response has
			// been received, since HttpFileStream.Dispose fetches it. If reading, writing or that
			// response throws, this line is never reached and the source stays in place.
			Delete(source);
		}

		public void Delete(string path)
		{
			HttpPath target = ParsePath(path);
			HttpRequestHandler handler = new HttpRequestHandler(target);
			// The handler sends the request with the method that SetRequestHeader assigns and
			// closes the response, so nothing is returned to the caller.
			handler.SetRequestHeader();
		}

		public void CreateDir(string path)
		{
			HttpPath target = ParsePath(path);
			HttpRequestHandler handler = new HttpRequestHandler(target);
			// Sends a zero-length request carrying an extra header; a server error reply surfaces
			// as a MIRORELException from GetResponseFromServer.
			handler.ExecuteMkCol();
		}

		public string GetFileName(string path)
		{
			Uri uri = new Uri(path);
			return Path.GetFileName(uri.AbsolutePath);
		}

		public long GetLastModified(string path)
		{
			HttpPath target = ParsePath(path);
			HttpRequestHandler handler = new HttpRequestHandler(target);
			// The using block closes the response, so only the header value is kept once the
			// method returns.
			using (HttpWebResponse response = handler.GetResponse())
			{
				DateTime modified = response.LastModified;
				modified = modified.ToLocalTime();
				return TimeConversions.ToUnixMilliseconds(modified.Ticks);
			}
		}

		/// <summary>
		/// Swallows every exception, so an existing directory or a refused request never stops
		/// Open. A real failure shows up later, when the upload itself is sent.
		/// </summary>
		private void EnsureDirectory(HttpPath path)
		{
			try
			{
				HttpRequestHandler handler = new HttpRequestHandler(path);
				handler.ExecuteMkCol();
			}
			catch (Exception)
			{
			}
		}

		private HttpPath ParsePath(string path)
		{
			// UriBuilder assumes http when the string has no scheme. Two custom schemes are
			// rewritten to http and https, and any other scheme is left as given.
			UriBuilder builder = new UriBuilder(path);
			if (builder.Scheme.Equals(MelmeTro.Formatters.toitalic.DecodeString(991531090, '³', 7)))
			{
				builder.Scheme = Uri.UriSchemeHttp;
			}
			else if (builder.Scheme.Equals(ResponseParser.DecodeStringAlternate(7, 333533300, '\u000B')))
			{
				builder.Scheme = Uri.UriSchemeHttps;
			}
			return new HttpPath(builder.ToString());
		}

		/// <summary>
		/// Rejects a mode that holds both 'r' and 'w', and any mode containing '+'. A stream from
		/// this service is therefore either a download or an upload, never both.
		/// </summary>
		private void ValidateMode(string mode)
		{
			if (mode.IndexOf('r') >= 0 && mode.IndexOf('w') >= 0)
			{
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(5, 333545763, 'E'), ResponseParser.DecodeStringFromTable(7, 851920521, 'e'));
			}
			if (mode.IndexOf('+') >= 0)
			{
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(0, 333545766, '\0'), MelmeTro.Formatters.toitalic.DecodeString(991517464, '3', 6));
			}
		}

		static HttpFileService()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class HttpPath
		{
			/// <summary>
			/// Fields: host is the URL's host; server is the name taken from the host or the first
			/// path segment; token is the required query value. The entry's HostName holds the
			/// path, its Port holds the port, its Password holds the content type and its UserName
			/// feeds BuildQuery.
			/// </summary>
			private string host;
			private string server;
			private string token;
			private ConnectionFlags.ConnectionEntry entry;

			public HttpPath(string url)
			{
				// HostName starts from a default here and is overwritten by SetPath. Order
				// matters: SetPath reads host, so host must be assigned first.
				entry = new ConnectionFlags.ConnectionEntry();
				entry.HostName = ResponseParser.DecodeStringAlternate(6, 333513044, 'É');
				Uri uri = new Uri(url);
				host = uri.Host;
				entry.Port = uri.Port;
				SetPath(uri.AbsolutePath);
				ParseQuery(uri);
			}

			public HttpPath()
			{
				entry = new ConnectionFlags.ConnectionEntry();
				entry.HostName = ResponseParser.DecodeStringAlternate(3, 333513041, '\u008A');
			}

			public string GetServer()
			{
				return server;
			}

			public string GetToken()
			{
				return token;
			}

			public string GetUrl()
			{
				return entry.HostName;
			}

			public string GetAgd()
			{
				return entry.UserName;
			}

			public string GetDisplayName()
			{
				return entry.Password;
			}

			public string BuildQuery()
			{
				// With no user name the query is a fixed default; otherwise it is a fixed prefix
				// followed by the user name. The same text ends both the request URI and the
				// signed resource string.
				if (string.IsNullOrEmpty(entry.UserName))
				{
					return ResponseParser.DecodeStringAlternate(0, 333513042, '\u0018');
				}
				return string.Concat(ReturnValueCommand.DecodeTableEntry(1079415262, 0, 4, 8L), this.GetAgd());
			}

			public HttpPath Clone()
			{
				// Only server, port, token, host and the trimmed path are carried over; Password
				// and UserName start fresh. The path is cut at its last '/', so "/c/d/f.txt"
				// becomes "/c/d". A path with no '/' or only a leading one, such as "/f.txt", gets
				// the default instead.
				HttpPath copy = new HttpPath();
				copy.server = server;
				copy.entry.Port = entry.Port;
				copy.token = token;
				copy.host = host;
				int index = entry.HostName.LastIndexOf('/');
				if (index <= 0)
				{
					copy.entry.HostName = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0090');
				}
				else
				{
					copy.entry.HostName = entry.HostName.Substring(0, index);
				}
				return copy;
			}

			public Uri BuildUri()
			{
				// The path and query come from the entry, so the URI always reflects the entry's
				// current HostName, including a trimmed one from Clone.
				UriBuilder builder = new UriBuilder();
				builder.Host = host;
				builder.Port = entry.Port;
				builder.Path = entry.HostName;
				builder.Query = this.BuildQuery();
				return builder.Uri;
			}

			/// <summary>
			/// The server name comes from the host when ParseHost succeeds. Otherwise it is the
			/// first path segment, after dropping a leading prefix; a path with no further slash is
			/// the server name itself.
			/// </summary>
			private void SetPath(string value)
			{
				// When ParseHost succeeds it has already set server and the path is stored as-is.
				// Otherwise, for example, "/acct/dir/f" loses one leading character to become
				// "acct/dir/f", and server becomes "acct". An empty path, or one whose remaining
				// text starts with '/', leaves server null.
				entry.IsSecure = this.ParseHost();
				entry.HostName = value;
				if (entry.IsSecure)
				{
					return;
				}
				if (value.StartsWith(ResponseParser.DecodeStringAlternate(4, 333515556, 'ª')))
				{
					value = value.Substring(1);
				}
				int index = value.IndexOf('/');
				if (index > 0)
				{
					server = value.Substring(0, index);
				}
				else if (index < 0 && value.Length > 0)
				{
					server = value;
				}
			}

			private bool ParseHost()
			{
				// The host must end with a fixed suffix, compared case-insensitively. With that
				// suffix removed, the label before the first '.' becomes the server name. A
				// remainder with no '.', or one starting with '.', is rejected and returns false.
				if (!host.EndsWith(ReturnValueCommand.DecodeTableEntry(1079415233, 0, 2, 0L), StringComparison.CurrentCultureIgnoreCase))
				{
					return false;
				}
				string name = host.Substring(0, host.Length - ReturnValueCommand.DecodeTableEntry(1079415232, 26, 3, 9L).Length);
				int index = name.IndexOf('.');
				if (index <= 0)
				{
					return false;
				}
				server = name.Substring(0, index);
				return true;
			}

			private void ParseQuery(Uri uri)
			{
				// The query is split on '&'. One named value becomes the content type and another
				// becomes the token; if a name repeats, the last match wins.
				App.Messaging.ObjectList3 pairs = App.Messaging.NameValuePair.ParseAll(uri.Query, '&');
				foreach (App.Messaging.NameValuePair pair in pairs)
				{
					if (pair.MatchesName(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteRowUpdatingEventHandler), 7, 1094128025)))
					{
						entry.Password = pair.GetValue();
					}
					else if (pair.MatchesName(ReturnValueCommand.DecodeTableEntry(1079415282, 25, 5, 8L)))
					{
						token = pair.GetValue();
					}
				}
				// A missing or empty token fails here, so every HttpPath built from a URL carries
				// a token, and SignRequest therefore always signs such requests.
				if (string.IsNullOrEmpty(token))
				{
					throw new MIRORELException(ResponseParser.DecodeStringAlternate(6, 333545760, 'ì'), ResponseParser.DecodeStringFromTable(0, 851925695, '\''));
				}
				// Restores '+' characters in case the query decoding turned them into spaces.
				// ComputeSignature later decodes the token as Base64, which uses '+'.
				token = token.Replace(' ', '+');
			}

			static HttpPath()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}

		private sealed class HttpRequestHandler
		{
			private HttpPath path;
			/// <summary>
			/// Holds one request and its response. A HttpWebRequest can be sent only once, so each
			/// handler serves a single operation.
			/// </summary>
			private AssemblyHolder.WebExchange exchange = new AssemblyHolder.WebExchange();

			public HttpRequestHandler(HttpPath path)
			{
				this.path = path;
				CreateRequest();
			}

			private void CreateRequest()
			{
				exchange.Request = (HttpWebRequest)WebRequest.Create(path.BuildUri());
				// The timeout is in milliseconds, so the limit is 500 seconds.
				exchange.Request.Timeout = 500000;
			}

			public Stream GetResponseStream()
			{
				exchange.Request.Method = ReturnValueCommand.DecodeTableEntry(1079453743, 24, 6, 0L);
				GetResponseFromServer();
				return exchange.Response.GetResponseStream();
			}

			public Stream GetWriteStream()
			{
				exchange.Request.Method = ReturnValueCommand.DecodeTableEntry(1079453384, 1, 7, 6L);
				// The content type comes from the query value stored in the entry's Password, and
				// is set before the request stream is opened.
				if (!string.IsNullOrEmpty(path.GetDisplayName()))
				{
					exchange.Request.ContentType = path.GetDisplayName();
				}
				return exchange.Request.GetRequestStream();
			}

			public HttpWebResponse GetResponse()
			{
				exchange.Request.Method = ResponseParser.DecodeStringAlternate(2, 333545935, 'Æ');
				GetResponseFromServer();
				return exchange.Response;
			}

			public void SetRequestHeader()
			{
				exchange.Request.Method = ResponseParser.DecodeStringFromTable(2, 851953395, 'ù');
				GetResponseFromServer();
				exchange.Response.Close();
			}

			public void ExecuteMkCol()
			{
				exchange.Request.Method = ReturnValueCommand.DecodeTableEntry(1079453389, 9, 2, 8L);
				exchange.Request.Headers.Add(DaemonDataSourceFactory.ResolveName('Õ', 5, 1485171032, typeof(MelmeTro.core.ConnPropCollection)), ReturnValueCommand.DecodeTableEntry(1079452926, 10, 7, 14L));
				exchange.Request.ContentLength = 0L;
				GetResponseFromServer();
				exchange.Response.Close();
			}

			public void GetResponseFromServer()
			{
				WebHeaderCollection headers = exchange.Request.Headers;
				string name = TDS.Core.TDS_Token.DecodeCachedString(typeof(IDsaCipher), 8, 1094128279);
				DateTime now = DateTime.UtcNow;
				// The timestamp is added just before signing, so it falls inside the signed text
				// whenever its header name has the canonical-header prefix.
				headers.Add(name, now.ToString(MelmeTro.core.ConnectionOption.DecodeString(4, 1116022040, 2)));
				SignRequest();
				try
				{
					exchange.Response = (HttpWebResponse)exchange.Request.GetResponse();
				}
				catch (WebException ex)
				{
					if (ex.Response == null)
					{
						throw;
					}
					// A service error reply is read and rethrown as an MIRORELException carrying its
					// code and message. A failure with no reply at all, such as a timeout or DNS
					// error, is rethrown unchanged.
					throw CreateError(ex.Response);
				}
			}

			private void SignRequest()
			{
				// With no token the request goes out unsigned. The string to sign is built from
				// the method, a blank line, the content type, another blank line, the canonical
				// headers and the canonical resource.
				if (string.IsNullOrEmpty(path.GetToken()))
				{
					return;
				}
				StringBuilder builder = new StringBuilder();
				builder.Append(exchange.Request.Method).Append('\n').Append('\n').Append(exchange.Request.ContentType).Append('\n').Append('\n').Append(GetCanonicalHeaders()).Append(GetCanonicalResource());
				exchange.Request.Headers[StringResolver.DecodeString(0L, null, 994164179, 0)] = string.Concat(ResponseParser.DecodeStringAlternate(7, 333545976, 'Ó'), path.GetServer(), ResponseParser.DecodeStringFromTable(8, 851956702, 'w'), ComputeSignature(builder.ToString()));
			}

			private string GetCanonicalHeaders()
			{
				// Selects only headers whose names start with a fixed prefix and sorts them with
				// the default string comparer. Each becomes a line of lowercase name, ':' and the
				// trimmed value after three substitutions. For example, headers "B: v" and "A: w"
				// give "a:w\nb:v\n".
				List<string> names = new List<string>();
				foreach (string key in exchange.Request.Headers.Keys)
				{
					if (key.StartsWith(StringResolver.DecodeString(5L, null, 994139885, 3)))
					{
						names.Add(key);
					}
				}
				names.Sort();
				StringBuilder builder = new StringBuilder();
				for (int i = 0; i < names.Count; i++)
				{
					string value = exchange.Request.Headers[names[i]];
					builder.Append(names[i].ToLowerInvariant()).Append(':');
					value = value.Trim(new char[0]);
					value = value.Replace(DaemonDataSourceFactory.ResolveName('ñ', 4, 1485138186, typeof(KeyTable)), ReturnValueCommand.DecodeTableEntry(1079453767, 5, 0, 0L));
					value = value.Replace(ReturnValueCommand.DecodeTableEntry(1079443486, 11, 5, 5L), ReturnValueCommand.DecodeTableEntry(1079453764, 20, 3, 1L));
					value = value.Replace(DaemonDataSourceFactory.ResolveName('!', 3, 1485138571, typeof(CompactEncryptor)), ReturnValueCommand.DecodeTableEntry(1079453760, 22, 7, 2L));
					builder.Append(value).Append('\n');
				}
				return builder.ToString();
			}

			private string GetCanonicalResource()
			{
				// Built as a fixed prefix plus the server name, then '/' only when the path lacks
				// its own leading prefix, then the path, then the query text from BuildQuery.
				string resource = string.Concat(ResponseParser.DecodeStringAlternate(2, 333515554, '\u008C'), path.GetServer());
				string url = path.GetUrl();
				if (!string.IsNullOrEmpty(url))
				{
					if (!url.StartsWith(ResponseParser.DecodeStringAlternate(7, 333515559, '\u0085')))
					{
						resource = resource + '/';
					}
					resource = resource + url;
				}
				return resource + path.BuildQuery();
			}

			private string ComputeSignature(string text)
			{
				// The token is Base64-decoded into the HMAC key, so a token that is not valid
				// Base64 throws FormatException here. The result is the Base64 form of the 32-byte
				// HMAC-SHA256 over the UTF-8 text, which is 44 characters.
				byte[] key = Convert.FromBase64String(path.GetToken());
				string signature;
				using (HMACSHA256 hmac = new HMACSHA256(key))
				{
					byte[] data = Encoding.UTF8.GetBytes(text);
					signature = Convert.ToBase64String(hmac.ComputeHash(data));
				}
				return signature;
			}

			private Exception CreateError(WebResponse response)
			{
				string code = null;
				string message = null;
				using (Stream stream = response.GetResponseStream())
				{
					using (XmlTextReader reader = new XmlTextReader(stream))
					{
						// DTDs are ignored and no resolver is set, so parsing the reply never
						// fetches external content.
						reader.DtdProcessing = DtdProcessing.Ignore;
						reader.XmlResolver = null;
						while (reader.Read())
						{
							if (reader.NodeType != XmlNodeType.Element)
							{
								continue;
							}
							string name = reader.LocalName;
							// When an element matches either code name, its text becomes the code.
							// The reader then moves, if needed, to a named sibling whose text
							// becomes the message. If no element matches, both values stay null in
							// the formatted message.
							if (name.Equals(DaemonDataSourceFactory.ResolveName('Á', 4, 1485127308, typeof(Community.CsharpSqlite.Sqlite3.dxalarmCallback))) || name.Equals(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock20), 4, 1094128354)))
							{
								code = reader.ReadElementContentAsString();
								if (reader.NodeType != XmlNodeType.Element)
								{
									reader.ReadToNextSibling(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'A', 278972384));
								}
								message = reader.ReadElementContentAsString();
							}
						}
					}
				}
				return new MIRORELException(StringResolver.DecodeString(5L, null, 994139875, 5), string.Format(nsoftware.IPWorks.ECertMgr.DecodeString(14, 2, 675227187), code, message));
			}

			static HttpRequestHandler()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}

		internal sealed class HttpFileStream : Stream
		{
			private HttpRequestHandler handler;
			private Stream inner;

			public HttpFileStream(HttpPath path)
			{
				// The handler and request stream are created at construction, so the content type
				// and method are fixed before any byte is written.
				handler = new HttpRequestHandler(path);
				inner = handler.GetWriteStream();
			}

			protected override void Dispose(bool disposing)
			{
				// Closing the request body and then fetching the response is what completes the
				// upload and raises any server error. Setting inner to null makes a second Dispose
				// call do nothing.
				if (disposing && inner != null)
				{
					inner.Close();
					handler.GetResponseFromServer();
					inner = null;
				}
			}

			public override int EndRead(IAsyncResult asyncResult)
			{
				return base.EndRead(asyncResult);
			}

			public override void EndWrite(IAsyncResult asyncResult)
			{
				base.EndWrite(asyncResult);
			}

			public override void Flush()
			{
				inner.Flush();
			}

			/// <summary>
			/// Every member passes straight through to the request stream, so the stream's
			/// capabilities are whatever that stream reports.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				return inner.Read(buffer, offset, count);
			}

			public override int ReadByte()
			{
				return inner.ReadByte();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				return inner.Seek(offset, origin);
			}

			public override void SetLength(long value)
			{
				inner.SetLength(value);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				inner.Write(buffer, offset, count);
			}

			public override void WriteByte(byte value)
			{
				inner.WriteByte(value);
			}

			public override bool CanRead
			{
				get { return inner.CanRead; }
			}

			public override bool CanSeek
			{
				get { return inner.CanSeek; }
			}

			public override bool CanWrite
			{
				get { return inner.CanWrite; }
			}

			public override long Length
			{
				get { return inner.Length; }
			}

			public override long Position
			{
				get { return inner.Position; }
				set { inner.Position = value; }
			}

			static HttpFileStream()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
