/*
 * Sends HTTP requests through an HttpConnection configured from a DataRow2 settings row. It can
 * reuse a keep-alive connection from a static cache keyed by connection id and iterator key.
 * Callers set the URL, body, form fields, headers and cookies, then call a verb method; every verb
 * method funnels into Execute. Execute copies that state onto the connection, sends, keeps the raw
 * response bytes and turns failures into exceptions through ThrowError. The nested
 * ConnectionEventForwarder receives connection events and writes status, cookies and certificate
 * data back into the requester's fields, which the getters read, decoding text and headers lazily.
 * When a test file is configured, Execute replays a recorded exchange and checks the outgoing
 * request against it; WriteTestFile appends such records from live traffic.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace App.Messaging {
	internal partial class HttpRequester {
		/// <summary>
		/// Numeric auth-scheme codes; ApplyAuthentication and ApplyProxy pass these same numbers as
		/// literals to SetAuthScheme and SetProxyAuthScheme.
		/// </summary>
		private const int AuthSchemeBasic = 0;
		private const int AuthSchemeDigest = 1;
		private const int AuthSchemeNegotiate = 5;
		private const int AuthSchemeNone = 3;
		private const int AuthSchemeNtlm = 4;
		private const int AuthSchemeProprietary = 2;
		/// <summary>
		/// Proxy SSL codes matching the literals ApplyProxy passes to SetProxySslType; its tunnel
		/// case uses 3.
		/// </summary>
		private const int ProxySslAlways = 1;
		private const int ProxySslAuto = 0;
		private const int ProxySslNever = 2;
		private const string DefaultUserAgent = "Sample Data Provider Engine - www.dataprovider.example - Accepts: gzip";
		/// <summary>
		/// Number of NextData jumps ReplayTestFile follows before reading a record. It is shared by
		/// all instances, so successive requests walk through successive records of the same test
		/// file.
		/// </summary>
		private static int nextDataCounter = 0;
		/// <summary>
		/// Test file seen by the last configuration; configuring a different file makes
		/// ApplySslAndTestSettings restart the record counter at zero.
		/// </summary>
		private static string lastTestFile = "";
		private HttpConnection connection;
		/// <summary>
		/// Installed as the event sink on whichever connection this instance uses.
		/// </summary>
		private HttpRequester.ConnectionEventForwarder eventForwarder;
		/// <summary>
		/// Optional caller sink; most forwarded events reach it before the requester updates its
		/// own state.
		/// </summary>
		private IHttpEventSink listener;
		/// <summary>
		/// Key of this requester's entry in connectionCache, in the form id:iterator; null when the
		/// connection is private to this instance.
		/// </summary>
		private string cacheKey;
		private HttpRequester.CachedConnection cachedConnection;
		private string url = null;
		private string postData = null;
		/// <summary>
		/// Raw body; when set, Execute sends it instead of encoding postData.
		/// </summary>
		private byte[] postDataBytes = null;
		private string responseText = null;
		private byte[] responseBytes = null;
		private bool encodeLog = false;
		private string textEncoding = "utf-8";
		/// <summary>
		/// Multipart boundary, created lazily by CreateBoundary; boundaryBytes holds "--" plus this
		/// text, encoded with textEncoding at creation time.
		/// </summary>
		private string boundary = null;
		/// <summary>
		/// Body layout for post: querystring, multipartformdata, or anything else for a URL-encoded
		/// or raw body.
		/// </summary>
		private string postMode = "URL";
		/// <summary>
		/// Accumulated upload parts appended by AddFilePart, each ending in CRLF plus
		/// boundaryBytes.
		/// </summary>
		private byte[] fileParts = new byte[0];
		private byte[] boundaryBytes;
		private byte[] extraBytes = new byte[0];
		private string logFile = null;
		private bool hideRequestFromLog = false;
		private bool hideResponseFromLog = false;
		private string connectionId = null;
		/// <summary>
		/// When non-empty, Execute replays this recorded file instead of sending a request.
		/// </summary>
		private string testFile = null;
		/// <summary>
		/// File that WriteTestFile appends a record to after each Execute; generateTestFileParams
		/// holds its comma-separated option list.
		/// </summary>
		private string generateTestFile = null;
		private string generateTestFileParams = null;
		private string sslServerCert = null;
		private string bodyOverride = null;
		private string userAgent = "";
		private string httpVersion = null;
		private string contentEncoding = null;
		private string acceptHeader = null;
		private string contentType = null;
		private PropertyMap headers = new PropertyMap();
		private PropertyMap formFields = new PropertyMap();
		private string referer = "";
		private int logVerbosity = 1;
		/// <summary>
		/// True only while this instance uses a connection from connectionCache; Reset disposes the
		/// connection only when it is false.
		/// </summary>
		private bool connected = false;
		private bool disconnectOnError = false;
		/// <summary>
		/// -1 leaves the connection's redirect setting alone; SetFollowRedirects stores 1 or 0,
		/// which Execute then applies on every send.
		/// </summary>
		private int followRedirects = -1;
		private System.IO.Stream requestStream = null;
		private KeyValueMap<string, string> cookies = new KeyValueMap<string, string>();
		/// <summary>
		/// Settings kept only when a cached connection is reused, so ResetIfUrlChanged can fully
		/// reconfigure it for a new host; null otherwise.
		/// </summary>
		private DataRow2 config = null;
		private string statusText = "";
		private string responseHttpVersion = "1.1";
		/// <summary>
		/// Set by the event forwarder and by ReplayTestFile; ThrowError classifies errors by it.
		/// </summary>
		private int statusCode = 0;
		private PropertyMap responseCookies = new PropertyMap();
		/// <summary>
		/// Lower-cased header names mapped to values. ParseResponseHeaders fills the map on demand,
		/// and each Execute replaces it with an empty one.
		/// </summary>
		private PropertyMap responseHeaders = new PropertyMap();
		private byte[] serverCertificate = null;
		private string responseContentType = "";
		private ItemList2<string> errorMessagePaths = null;
		private ItemList2<string> errorCodePaths = null;
		private ItemList2<ValidationException> retryRules = null;
		private string responseFileName = "";
		private string errorMessageEncoding = null;
		/// <summary>
		/// When false, ThrowError skips the status-code and connection-failure checks and raises a
		/// WrappedException2 unless an error pattern matches.
		/// </summary>
		private bool throwOnError = true;
		private string[] errorPatterns = new string[0];
		/// <summary>
		/// Status codes that ThrowError raises as a ValidationException, parsed from the
		/// retrystatuscodes setting.
		/// </summary>
		private int[] retryStatusCodes = new int[0];
		/// <summary>
		/// Pushed to the connection before every send; ApplyDefaults sets the connection's own
		/// limit to 0.
		/// </summary>
		private long transferLimit = 0;
		/// <summary>
		/// Byte-data test files skip line-ending detection, and their recorded blocks are joined
		/// without CRLF.
		/// </summary>
		private bool testFileIsByteData = false;
		/// <summary>
		/// Null settings give an uncached connection on which Configure never runs, so not even
		/// ApplyDefaults is applied.
		/// </summary>
		public HttpRequester() : this((DataRow2)null)
		{
		}
		/// <summary>
		/// GetConnectionId returns null unless a flag in the settings is true, and a null id keeps
		/// the connection uncached.
		/// </summary>
		public HttpRequester(DataRow2 settings) : this(settings, GetConnectionId(settings))
		{
		}
		/// <summary>
		/// Takes the iterator key from iterator@key, so separate iterations with the same id get
		/// separate cached connections.
		/// </summary>
		public HttpRequester(DataRow2 settings, string connectionKey) : this(settings, connectionKey, settings != null ? settings.GetValue("iterator@key") : null)
		{
		}
		/// <summary>
		/// Builds the cache key, then creates a private connection, reuses a live cached one, or
		/// creates and caches a new one. Example: id conn1 and iterator 7 give conn1:7; with no
		/// iterator the key is conn1: with a trailing colon, the form RemoveCachedConnections
		/// matches by prefix.
		/// </summary>
		public HttpRequester(DataRow2 settings, string connectionKey, string iteratorKey)
		{
			// A null id from the chained constructors is resolved again here; an empty one means
			// no caching.
			if (connectionKey == null) {
				connectionKey = GetConnectionId(settings);
			}
			// The forwarder must exist before any connection is created, because every connection
			// below receives it as its event sink.
			this.eventForwarder = new HttpRequester.ConnectionEventForwarder(this);
			string key = null;
			if (!StringUtil.IsNullOrEmpty(connectionKey)) {
				if (iteratorKey != null) {
					key = StringUtil.Format("{0}:{1}", new string[] {
						connectionKey,
						iteratorKey
					});
				} else {
					key = StringUtil.Format("{0}:", new string[] {
						connectionKey
					});
				}
			}
			// No key: a private, fully configured connection, and config stays null so
			// ResetIfUrlChanged never acts.
			if (StringUtil.IsNullOrEmpty(key)) {
				this.connected = false;
				this.cacheKey = null;
				this.connection = new HttpConnection((IHttpEventSink)this.eventForwarder);
				if (settings != null) {
					this.Configure(settings);
				}
				this.config = null;
				return;
			}
			this.connected = true;
			this.cacheKey = key;
			// The lock covers lookup, reuse and insertion, so two requesters with the same key
			// cannot each create and cache a connection.
			lock (HttpRequester.connectionCache) {
				if (HttpRequester.connectionCache.ContainsKey(key)) {
					this.cachedConnection = HttpRequester.connectionCache.Get(key);
					// A cached connection that has dropped is not reused; this instance falls back
					// to a private connection and leaves connected false, so Reset will dispose
					// it.
					if (!this.cachedConnection.connection.IsConnected()) {
						this.connected = false;
						this.cachedConnection = null;
						this.cacheKey = null;
						this.connection = new HttpConnection((IHttpEventSink)this.eventForwarder);
						if (settings != null) {
							this.Configure(settings);
						}
						this.config = null;
						return;
					}
					// Refreshes the idle timer so RemoveCachedConnections does not treat the entry
					// as expired.
					this.cachedConnection.Touch();
					this.connection = this.cachedConnection.connection;
					// Events now reach this requester; the previous user's forwarder stops
					// receiving them.
					this.connection.SetEventSink((IHttpEventSink)this.eventForwarder);
					if (settings != null) {
						// Only request-level settings are reapplied. Proxy, firewall, auth,
						// cookies and timeout stay as configured when the connection was first
						// cached.
						this.Reconfigure(settings);
					}
					// connected is still true here, so the settings are kept for
					// ResetIfUrlChanged.
					if (this.IsConnected()) {
						this.config = settings;
						return;
					}
				} else {
					this.connection = new HttpConnection((IHttpEventSink)this.eventForwarder);
					// KeepAlive is enabled on every connection created for the cache, before any
					// settings are applied.
					this.connection.Config("KeepAlive=True");
					this.cachedConnection = new HttpRequester.CachedConnection(this.connection);
					if (settings != null) {
						this.Configure(settings);
					}
					HttpRequester.connectionCache.Put(key, this.cachedConnection);
					// config stays null for the instance that created the entry; only later
					// reusers keep it.
					this.config = null;
				}
			}
		}
		/// <summary>
		/// Interrupts the connection, which under a cache key may be shared with other requesters.
		/// </summary>
		public void Disconnect()
		{
			this.connection.Interrupt();
		}
		public string GetContentType()
		{
			return this.contentType;
		}
		/// <summary>
		/// Each verb method runs Execute with that verb and returns the decoded body. The Url
		/// variants first replace the stored URL, which later calls keep using.
		/// </summary>
		public string Get()
		{
			this.Execute("get");
			return this.GetResponseText();
		}
		public string GetUrl(string requestUrl)
		{
			this.url = requestUrl;
			this.Execute("get");
			return this.GetResponseText();
		}
		public string Post()
		{
			this.Execute("post");
			return this.GetResponseText();
		}
		public string PostUrl(string requestUrl)
		{
			this.url = requestUrl;
			this.Execute("post");
			return this.GetResponseText();
		}
		public string Put()
		{
			this.Execute("put");
			return this.GetResponseText();
		}
		public string PutUrl(string requestUrl)
		{
			this.url = requestUrl;
			this.Execute("put");
			return this.GetResponseText();
		}
		public string Patch()
		{
			this.Execute("patch");
			return this.GetResponseText();
		}
		public string PatchUrl(string requestUrl)
		{
			this.url = requestUrl;
			this.Execute("patch");
			return this.GetResponseText();
		}
		public string Delete()
		{
			this.Execute("delete");
			return this.GetResponseText();
		}
		public string DeleteUrl(string requestUrl)
		{
			this.url = requestUrl;
			this.Execute("delete");
			return this.GetResponseText();
		}
		public string Head()
		{
			this.Execute("head");
			return this.GetResponseText();
		}
		public string HeadUrl(string requestUrl)
		{
			this.url = requestUrl;
			this.Execute("head");
			return this.GetResponseText();
		}
		public string Upload()
		{
			this.Execute("upload");
			return this.GetResponseText();
		}
		/// <summary>
		/// The method string goes straight to Execute; an unrecognised verb gets no SetMethod call
		/// and is sent through Post.
		/// </summary>
		public string SendRequest(string method)
		{
			this.Execute(method);
			return this.GetResponseText();
		}
		public string UploadUrl(string requestUrl)
		{
			this.url = requestUrl;
			this.Execute("upload");
			return this.GetResponseText();
		}
		/// <summary>
		/// Reads the whole file into memory and adds it as a file part. Any failure, including one
		/// from AddFilePart, surfaces as the same "Unable to open the file." error, and close
		/// errors are ignored.
		/// </summary>
		public void UploadFile(string name, string fileName)
		{
			FileContentStream stream = null;
			try {
				stream = new FileContentStream(fileName);
				byte[] data = StringUtil.ReadAll(stream);
				this.AddFilePart(name, fileName, data);
				return;
			} catch (System.Exception) {
				throw new WrappedException2("Unable to open the file.");
			} finally {
				try {
					if (stream != null) {
						stream.Close();
					}
				} catch (System.Exception) {
				}
			}
		}
		/// <summary>
		/// Appends one multipart part to fileParts: CRLF, the Content-Disposition and octet-stream
		/// headers, the raw data, then CRLF and the boundary line. Example: a 10-byte file with a
		/// 90-byte header grows fileParts by 2 + 90, then 10, then 2 + the boundary length.
		/// Execute's upload branch places these after the leading boundary and form fields.
		/// </summary>
		public void AddFilePart(string name, string fileName, byte[] data)
		{
			string fieldName = name;
			string partHeader = "Content-Disposition: form-data; name=\"" + fieldName + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n";
			int offset = this.fileParts.Length;
			// The boundary is created before the first part, so boundaryBytes is non-null for the
			// trailing delimiter.
			if (StringUtil.IsNullOrEmpty(this.boundary)) {
				this.CreateBoundary();
			}
			byte[] headerBytes = StringUtil.GetBytes(partHeader, this.textEncoding);
			// Resize returns a new array, so fileParts is reassigned after each growth; offset
			// records where the new bytes start.
			this.fileParts = this.Resize(this.fileParts, this.fileParts.Length + headerBytes.Length + 2);
			// 13 and 10 are CR and LF, separating the previous boundary line from this part's
			// headers.
			this.fileParts[offset] = 13;
			this.fileParts[offset + 1] = 10;
			this.CopyInto(headerBytes, this.fileParts, offset + 2);
			byte[] content = data;
			offset = this.fileParts.Length;
			this.fileParts = this.Resize(this.fileParts, this.fileParts.Length + content.Length);
			this.CopyInto(content, this.fileParts, offset);
			offset = this.fileParts.Length;
			this.fileParts = this.Resize(this.fileParts, this.fileParts.Length + this.boundaryBytes.Length + 2);
			this.fileParts[offset] = 13;
			this.fileParts[offset + 1] = 10;
			this.CopyInto(this.boundaryBytes, this.fileParts, offset + 2);
		}
		/// <summary>
		/// Form fields feed the query string, the URL-encoded body or the multipart fields,
		/// depending on postMode and the verb.
		/// </summary>
		public void AddQueryField(string name, string value)
		{
			this.formFields.Put(name, value);
		}
		/// <summary>
		/// Byte values are base64-encoded when BuildQueryString or BuildMultipartFields serialises
		/// the fields.
		/// </summary>
		public void AddQueryBytes(string name, byte[] value)
		{
			this.formFields.Put(name, value);
		}
		public void AddPostField(string name, string value)
		{
			this.headers.Put(name, value);
		}
		public void AddCookie(string name, string value)
		{
			this.cookies.Put(name, value);
		}
		/// <summary>
		/// Also calls ResetHeaders on the connection, as Execute does before it sets cookies.
		/// </summary>
		public void ClearCookies()
		{
			this.cookies.Clear();
			this.connection.ResetHeaders();
		}
		public int GetCookieCount()
		{
			return this.cookies.GetCount();
		}
		/// <summary>
		/// For the two SpnegoSecurityData queries, the current URL and content type are pushed to
		/// the connection before the option is read. Config is used throughout this file both to
		/// read an option by name and to set one with name=value.
		/// </summary>
		public string GetOption(string option)
		{
			if (StringUtil.EqualsIgnoreCase(option, "SpnegoSecurityData")) {
				this.connection.SetUrl(this.url);
				this.connection.SetContentType(this.contentType);
			} else {
				if (StringUtil.EqualsIgnoreCase(option, "SpnegoSecurityData=Kerberos")) {
					this.connection.SetUrl(this.url);
					this.connection.SetContentType(this.contentType);
				}
			}
			return this.connection.Config(option);
		}
		/// <summary>
		/// Clears cached response data and detaches this requester. A private connection is
		/// disposed and set to null, so this instance cannot send again. A cached one stays alive
		/// for reuse but loses its event sink and its transferred data.
		/// </summary>
		public void Reset()
		{
			this.responseText = null;
			this.responseBytes = null;
			if (!this.IsConnected()) {
				this.DetachFromCache();
				this.DisposeConnection();
			}
			this.listener = null;
			if (this.connection != null) {
				this.connection.SetEventSink(((IHttpEventSink)null));
				this.connection.Config("ResetTransferredData");
			}
		}
		private void DisposeConnection()
		{
			this.connection.Dispose();
			this.connection = null;
		}
		/// <summary>
		/// Decodes responseBytes once and caches the text; Execute clears responseText before each
		/// send. The charset comes from the response Content-Type: text/html; charset=ISO-8859-1
		/// gives ISO-8859-1. A missing charset, or one that fails to decode, falls back to
		/// textEncoding.
		/// </summary>
		public string GetResponseText()
		{
			if (this.responseText == null && this.responseBytes != null) {
				string charset = HttpRequester.GetCharsetFromContentType(this.GetResponseCharset());
				if (!StringUtil.IsNullOrEmpty(charset)) {
					try {
						this.responseText = StringUtil.GetString(this.responseBytes, charset);
						return this.responseText;
					} catch (System.Exception) {
						this.responseText = StringUtil.GetString(this.responseBytes, this.textEncoding);
						return this.responseText;
					}
				}
				this.responseText = StringUtil.GetString(this.responseBytes, this.textEncoding);
			}
			return this.responseText;
		}
		public byte[] GetResponseBytes()
		{
			return this.responseBytes;
		}
		public PropertyMap GetResponseCookies()
		{
			return this.responseCookies;
		}
		/// <summary>
		/// Parses on demand; after a successful Execute the map is already filled.
		/// </summary>
		public PropertyMap GetResponseHeaders()
		{
			this.ParseResponseHeaders();
			return this.responseHeaders;
		}
		public string GetResponseContentType()
		{
			return this.responseContentType;
		}
		public string GetResponseFileName()
		{
			return this.responseFileName;
		}
		/// <summary>
		/// Rebuilds the status line from the values the event forwarder last stored, e.g. HTTP/1.1
		/// 404 Not Found. Before any response it reads HTTP/1.1 0 followed by a space.
		/// </summary>
		public string GetStatusLine()
		{
			int code = 999;
			TextBuilder builder = new TextBuilder();
			_ = builder.Append("HTTP/").Append(this.responseHttpVersion).Append(" ");
			_ = builder.Append(code = this.statusCode).Append(" ").Append(this.statusText);
			return builder.ToString();
		}
		/// <summary>
		/// Returns the whole content-type header value, not only its charset;
		/// GetCharsetFromContentType extracts the parameter. Null when the header is missing.
		/// </summary>
		public string GetResponseCharset()
		{
			this.ParseResponseHeaders();
			object value = this.responseHeaders.Get("content-type");
			if (value is string) {
				return (string)value;
			}
			return null;
		}
		public string GetStatusLineRaw()
		{
			int code = 999;
			TextBuilder builder = new TextBuilder();
			_ = builder.Append("HTTP/").Append(this.responseHttpVersion).Append(" ");
			_ = builder.Append(code = this.statusCode).Append(" ").Append(this.statusText);
			return builder.ToString();
		}
		public int GetStatusCode()
		{
			return this.statusCode;
		}
		public bool IsAuthenticated()
		{
			return this.connection.GetFollowRedirects() == 1;
		}
		public PropertyMap GetPostFormFields()
		{
			return this.headers;
		}
		public string GetRequestUrl()
		{
			return this.url;
		}
		/// <summary>
		/// With no body text, reports the form fields as the query string a URL-encoded post would
		/// send. Any non-empty postData is returned instead, and postDataBytes is not considered.
		/// </summary>
		public string GetPostDataText()
		{
			if (this.postData == null || this.postData.Equals("")) {
				if (this.formFields.Size() > 0) {
					return HttpRequester.BuildQueryString(this.formFields);
				}
			}
			return this.postData;
		}
		/// <summary>
		/// Any MirorelException from the config read is reported as keep-alive off.
		/// </summary>
		public bool IsKeepAlive()
		{
			bool result;
			try {
				result = StringUtil.ParseBool(this.connection.Config("KeepAlive"), false);
			} catch (MirorelException) {
				result = false;
			}
			return result;
		}
		public string GetReferer()
		{
			return this.referer;
		}
		/// <summary>
		/// Opening the file is the only step that can fail here. The stream stays open and becomes
		/// the connection's upload stream on the next Execute.
		/// </summary>
		public void SetRequestFile(string path)
		{
			try {
				this.SetRequestStream((System.IO.Stream)(new FileContentStream(path)));
			} catch (System.Exception) {
				throw new WrappedException2("Unable to open the file.");
			}
		}
		/// <summary>
		/// A null stream is ignored, so this method cannot clear an earlier stream.
		/// </summary>
		public void SetRequestStream(System.IO.Stream stream)
		{
			if (stream != null) {
				this.requestStream = stream;
			}
		}
		public void SetTransferLimitLong(long limit)
		{
			this.transferLimit = limit;
		}
		public void SetTextEncoding(string encoding)
		{
			this.textEncoding = encoding;
		}
		public void SetRequestUrl(string requestUrl)
		{
			this.url = requestUrl;
		}
		public void SetPostDataFromFile(string data)
		{
			this.postData = data;
			if (!StringUtil.IsNullOrEmpty(data) && data.StartsWith("file://")) {
				FileContentStream stream = null;
				try {
					stream = new FileContentStream(StringHelper.Substring(data, "file://".Length));
					this.SetPostDataBytes(StringUtil.ReadAll(stream));
					return;
				} catch (System.Exception ex) {
					throw new WrappedException2(ex);
				} finally {
					this.postData = "";
					try {
						if (stream != null) {
							stream.Close();
						}
					} catch (System.Exception) {
					}
				}
			}
		}
		public void SetPostDataBytes(byte[] data)
		{
			this.postDataBytes = data;
		}
		public void SetFollowRedirects(bool follow)
		{
			if (follow) {
				this.followRedirects = 1;
				return;
			}
			this.followRedirects = 0;
		}
		public void SetListener(IHttpEventSink sink)
		{
			this.listener = sink;
		}
		public void SetUserAgent(string agent)
		{
			if (!StringUtil.IsNullOrEmpty(agent)) {
				this.userAgent = agent;
				return;
			}
			this.userAgent = "";
		}
		/// <summary>
		/// Normalises the accepted spellings: null and 1.1 give 1.1, 1 and 1.0 give 1.0, and 2.0
		/// stays. Anything else throws before the stored version changes.
		/// </summary>
		public void SetHttpVersion(string version)
		{
			string resolved = "1.1";
			if (version == null) {
				resolved = "1.1";
			} else {
				if (version.Equals("1.0") || version.Equals("1")) {
					resolved = "1.0";
				} else {
					if (version.Equals("1.1")) {
						resolved = "1.1";
					} else {
						if (version.Equals("2.0")) {
							resolved = "2.0";
						} else {
							throw new WrappedException2("Unknown HTTP Protocol version: " + version);
						}
					}
				}
			}
			this.httpVersion = resolved;
		}
		public void SetContentEncoding(string encoding)
		{
			this.contentEncoding = encoding;
		}
		/// <summary>
		/// Applies at once to the connection, which under a cache key is shared with other
		/// requesters.
		/// </summary>
		public void SetKeepAlive(bool keepAlive)
		{
			if (keepAlive) {
				this.connection.Config("KeepAlive=true");
				return;
			}
			this.connection.Config("KeepAlive=false");
		}
		public void SetReferer(string value)
		{
			this.referer = value;
		}
		/// <summary>
		/// Null or empty restores the default URL mode; Execute compares modes case-insensitively.
		/// </summary>
		public void SetPostMode(string mode)
		{
			this.postMode = mode;
			if (StringUtil.IsNullOrEmpty(this.postMode)) {
				this.postMode = "URL";
			}
		}
		public void SetBodyOverride(string value)
		{
			this.bodyOverride = value;
		}
		public void SetAcceptHeader(string value)
		{
			this.acceptHeader = value;
		}
		public void SetContentType(string value)
		{
			this.contentType = value;
		}
		/// <summary>
		/// Same field as SetTransferLimitLong; Execute pushes the limit to the connection on each
		/// send.
		/// </summary>
		public void SetTransferLimit(int limit)
		{
			this.transferLimit = (long)limit;
		}
		public void SetLogVerbosity(int verbosity)
		{
			this.logVerbosity = verbosity;
		}
		public void SetDisconnectOnError(bool value)
		{
			this.disconnectOnError = value;
		}
		public void SetHideRequestFromLog(bool value)
		{
			this.hideRequestFromLog = value;
		}
		public void SetHideResponseFromLog(bool value)
		{
			this.hideResponseFromLog = value;
		}
		public bool IsConnected()
		{
			return this.connected;
		}
		public void SetThrowOnError(bool value)
		{
			this.throwOnError = value;
		}
		/// <summary>
		/// ThrowError raises a ValidationException when the error message contains any of these
		/// substrings, even with throwOnError off.
		/// </summary>
		public void SetErrorPatterns(string[] patterns)
		{
			this.errorPatterns = patterns;
		}
		/// <summary>
		/// Reapplies only the error-handling settings; null settings are ignored.
		/// </summary>
		public void ApplyConfig(DataRow2 settings)
		{
			this.ApplyErrorHandling(settings);
		}
		public bool IsEncodeLogEnabled()
		{
			return this.encodeLog;
		}
		public void SetEncodeLog(bool value)
		{
			this.encodeLog = value;
		}
		/// <summary>
		/// Scans the ;-separated parameters for the first one that starts with charset and splits
		/// on = into exactly two pieces. Example: application/json; charset = utf-8 yields utf-8,
		/// while charset=a=b splits into three and is skipped. Returns an empty string when nothing
		/// matches.
		/// </summary>
		public static string GetCharsetFromContentType(string contentTypeValue)
		{
			string charset = "";
			if (contentTypeValue != null && contentTypeValue != "") {
				string[] array = StringHelper.Split(contentTypeValue, ";");
				for (int i = 0; i < array.Length; i++) {
					string part = array[i];
					string trimmed = part.Trim();
					if (trimmed.ToLower().StartsWith("charset")) {
						string[] pair = StringHelper.Split(trimmed, "=");
						if (pair.Length == 2) {
							charset = pair[1].Trim();
							break;
						}
					}
				}
			}
			return charset;
		}
		/// <summary>
		/// Collects keys under the lock, then disposes them outside it through
		/// RemoveCachedConnection. A key matches when it starts with prefix plus a colon: prefix
		/// conn1 removes conn1:7 and conn1: but not conn10:7. Expired entries of any prefix are
		/// removed in the same pass.
		/// </summary>
		public static void RemoveCachedConnections(string prefix)
		{
			ItemList2<string> keys = new ItemList2<string>();
			lock (HttpRequester.connectionCache) {
				IReadable iterator = HttpRequester.connectionCache.GetKeys();
				string keyPrefix = prefix + ":";
				while (iterator.HasValue()) {
					string key = (string)iterator.GetValueObject();
					HttpRequester.CachedConnection entry = HttpRequester.connectionCache.Get(key);
					if (key.StartsWith(keyPrefix) || entry.IsExpired()) {
						keys.Add(key);
					}
				}
			}
			foreach (object current in keys) {
				HttpRequester.RemoveCachedConnection((string)current);
			}
		}
		/// <summary>
		/// Removes only the exact keys prefix:suffix that exist; suffixes not in the cache are
		/// skipped.
		/// </summary>
		public static void RemoveCachedConnectionsForKeys(string prefix, System.Collections.Generic.IList<string> suffixes)
		{
			ItemList2<string> keys = new ItemList2<string>();
			lock (HttpRequester.connectionCache) {
				for (int i = 0; i < suffixes.Count; i++) {
					string key = prefix + ":" + suffixes[i];
					if (HttpRequester.connectionCache.ContainsKey(key)) {
						keys.Add(key);
					}
				}
			}
			foreach (object current in keys) {
				HttpRequester.RemoveCachedConnection((string)current);
			}
		}
		public static void ResetNextDataCounter()
		{
			HttpRequester.nextDataCounter = 0;
		}
		/// <summary>
		/// Returns the connectionid setting only when the boolean flag read first parses as true.
		/// Otherwise it returns null, which makes the constructor use a private connection.
		/// </summary>
		protected internal static string GetConnectionId(DataRow2 settings)
		{
			string result = null;
			if (settings != null && StringUtil.ParseBool(settings.GetValue(""), false)) {
				result = settings.GetValue("connectionid");
			}
			return result;
		}
		private void ReadUrl(DataRow2 settings)
		{
			this.url = settings.GetValue("url");
			if (this.url != null) {
				if (!this.url.ToLower().StartsWith("http://")) {
					if (!this.url.ToLower().StartsWith("https://")) {
						throw LocalizedMessages.CreateError("HttpException", "The url must begin with http:// or https://", new object[0]);
					}
				}
			}
		}
		/// <summary>
		/// Maps the scheme name case-insensitively to basic 0, digest 1, none 3, ntlm 4 and
		/// negotiate 5; an unrecognised name leaves the scheme unchanged. The KDC is set only for
		/// negotiate. SPN, token and keytab are set whenever present, wrapped in double quotes.
		/// </summary>
		private void ApplyAuthentication(DataRow2 settings)
		{
			string user = settings.GetValue("user");
			string password = settings.GetValue("password");
			string authScheme = settings.GetValue("");
			string kerberosSpn = settings.GetValue("kerberosspn");
			settings.GetValue("kerberosrealm");
			string kerberosKdc = settings.GetValue("kerberoskdc");
			string kerberosToken = settings.GetValue("kerberostoken");
			string keytabFile = settings.GetValue("kerberosKeytabFile");
			if (!StringUtil.IsNullOrEmpty(authScheme)) {
				if (StringHelper.EqualsIgnoreCase(authScheme, "basic")) {
					this.connection.SetAuthScheme(0);
				} else {
					if (StringHelper.EqualsIgnoreCase(authScheme, "digest")) {
						this.connection.SetAuthScheme(1);
					} else {
						if (StringHelper.EqualsIgnoreCase(authScheme, "none")) {
							this.connection.SetAuthScheme(3);
						} else {
							if (StringHelper.EqualsIgnoreCase(authScheme, "ntlm")) {
								this.connection.SetAuthScheme(4);
							} else {
								if (StringHelper.EqualsIgnoreCase(authScheme, "negotiate")) {
									this.connection.SetAuthScheme(5);
									if (!StringUtil.IsNullOrEmpty(kerberosKdc)) {
										this.connection.Config("KerberosKDC=" + kerberosKdc);
									}
								}
							}
						}
					}
				}
			}
			if (!StringUtil.IsNullOrEmpty(kerberosSpn)) {
				this.connection.Config("KerberosSPN=\"" + kerberosSpn + "\"");
			}
			if (!StringUtil.IsNullOrEmpty(kerberosToken)) {
				this.connection.Config("KerberosToken=\"" + kerberosToken + "\"");
			}
			if (!StringUtil.IsNullOrEmpty(keytabFile)) {
				this.connection.Config("KerberosKeytabFile=\"" + keytabFile + "\"");
			}
			// An empty user or password is not sent, so values from an earlier configuration of
			// the same connection remain.
			if (!StringUtil.IsNullOrEmpty(user)) {
				this.connection.SetUser(user);
			}
			if (!StringUtil.IsNullOrEmpty(password)) {
				this.connection.SetPassword(password);
			}
		}
		/// <summary>
		/// Everything here depends on verbosity being set; without it, logFile keeps its value, and
		/// Execute logs nothing while logFile is empty. Verbosity maps through ToLogLevel: 1 gives
		/// connection level 0, and 4 or more gives 3. A level the connection rejects is ignored.
		/// </summary>
		private void ApplyLogging(DataRow2 settings)
		{
			if (!StringUtil.IsNullOrEmpty(settings.GetValue("verbosity"))) {
				this.logFile = settings.GetValue("logfile");
				this.logVerbosity = StringUtil.ParseInt(settings.GetValue("verbosity"), 1);
				this.hideRequestFromLog = StringUtil.ParseBool(settings.GetValue("hiderequestfromlogfile"), false);
				this.hideResponseFromLog = StringUtil.ParseBool(settings.GetValue("hideresponsefromlogfile"), false);
				this.connectionId = settings.GetValue("connectionid");
				try {
					this.connection.Config("LogLevel=" + HttpRequester.ToLogLevel(this.logVerbosity));
				} catch (System.Exception) {
				}
				string sensitiveParams = settings.GetValue("sensitiveurlparams");
				string authScheme = settings.GetValue("");
				// The comma list of sensitive names replaces any earlier list; Authorization is
				// added when the scheme setting read here is basic.
				if (!StringUtil.IsNullOrEmpty(sensitiveParams)) {
					this.sensitiveParamNames = new ItemList<string>();
					this.sensitiveParamNames.AddAll(StringUtil.SplitCommaList(sensitiveParams, true));
					if (authScheme != null) {
						if (StringHelper.EqualsIgnoreCase(authScheme, "basic")) {
							this.sensitiveParamNames.Add("Authorization");
						}
					}
				}
			}
		}
		/// <summary>
		/// Each internalconfig entry is a raw name=value string passed to Config in order, so a
		/// later entry for the same option is applied last. UseInternalSecurityAPI wins over
		/// UseManagedSecurityAPI when both are true.
		/// </summary>
		private void ApplyInternalSettings(DataRow2 settings)
		{
			if (settings.GetCount("internalconfig") > 0) {
				int count = settings.GetCount("internalconfig");
				for (int i = 0; i < count; i++) {
					this.connection.Config(settings.GetValueAt("internalconfig", i));
				}
			}
			string recordFile = settings.GetValue("recordtofile");
			if (!StringUtil.IsNullOrEmpty(recordFile)) {
				this.connection.Config("RecordToFile=\"" + recordFile + "\"");
			}
			if (StringUtil.ParseBool(settings.GetValue("UseInternalSecurityAPI"), false)) {
				this.connection.Config("UseInternalSecurityAPI=true");
			} else {
				if (StringUtil.ParseBool(settings.GetValue("UseManagedSecurityAPI"), false)) {
					this.connection.Config("UseManagedSecurityAPI=true");
				}
			}
			// The platform client path also forces keep-alive.
			if (StringUtil.ParseBool(settings.GetValue("UsePlatformHTTP"), false)) {
				this.connection.Config("UsePlatformHTTPClient=true");
				this.connection.Config("KeepAlive=True");
			}
			if (!StringUtil.IsNullOrEmpty(settings.GetValue("SSLEnabledProtocols"))) {
				this.connection.Config("SSLEnabledProtocols=" + settings.GetValue("SSLEnabledProtocols"));
			}
			if (StringUtil.ParseBool(settings.GetValue("PreAuthenticate"), false)) {
				this.connection.Config("PreAuthenticate=true");
			}
			// Any non-empty value is parsed with true as the fallback, so an unparsable value
			// sends True.
			if (!StringUtil.IsNullOrEmpty(settings.GetValue("PostDataAfterNegotiate"))) {
				this.connection.Config("PostDataAfterNegotiate=" + StringUtil.ParseBool(settings.GetValue("PostDataAfterNegotiate"), true).ToString());
			}
		}
		/// <summary>
		/// Each list is rebuilt only when its setting is present, so a Reconfigure without them
		/// keeps the previous lists. Example: retrystatuscodes "429, 503" gives [429, 503].
		/// </summary>
		private void ApplyErrorHandling(DataRow2 settings)
		{
			if (settings != null) {
				if (!StringUtil.IsNullOrEmpty(settings.GetValue("retrystatuscodes"))) {
					string[] codes = StringUtil.SplitCommaList(settings.GetValue("retrystatuscodes"), true);
					this.retryStatusCodes = new int[codes.Length];
					for (int i = 0; i < codes.Length; i++) {
						this.retryStatusCodes[i] = StringUtil.ParseInt(codes[i]);
					}
				}
				if (settings.GetCount("errormessagepath") > 0) {
					this.errorMessagePaths = new ItemList2<string>();
					for (int i = 0; i < settings.GetCount("errormessagepath"); i++) {
						this.errorMessagePaths.Add(settings.GetValueAt("errormessagepath", i));
					}
				}
				if (settings.GetCount("errorcodepath") > 0) {
					this.errorCodePaths = new ItemList2<string>();
					for (int i = 0; i < settings.GetCount("errorcodepath"); i++) {
						this.errorCodePaths.Add(settings.GetValueAt("errorcodepath", i));
					}
				}
				// Retry rules need matching, non-zero counts of paths and values. Each rule stores
				// the path with SetValue and the value with SetSubject. When given at that index,
				// max retries go in with SetCode and the wait time with SetIndex; unparsable
				// entries give -1. One match mode, EQUALS unless retrymatch is CONTAINS, applies
				// to every rule.
				if (settings.GetCount("errorretrypath") > 0 && settings.GetCount("errorretryvalue") > 0 && settings.GetCount("errorretrypath") == settings.GetCount("errorretryvalue")) {
					string match = "EQUALS";
					if (!StringUtil.IsNullOrEmpty(settings.GetValue("retrymatch"))) {
						if (StringUtil.EqualsIgnoreCase(settings.GetValue("retrymatch"), "CONTAINS")) {
							match = "CONTAINS";
						}
					}
					this.retryRules = new ItemList2<ValidationException>();
					for (int i = 0; i < settings.GetCount("errorretrypath"); i++) {
						ValidationException rule = new ValidationException("");
						rule.SetValue(settings.GetValueAt("errorretrypath", i));
						rule.SetSubject(settings.GetValueAt("errorretryvalue", i));
						if (settings.GetCount("errormaxreqretries") > i) {
							rule.SetCode(StringUtil.ParseInt(settings.GetValueAt("errormaxreqretries", i), -1));
						}
						if (settings.GetCount("errorretrywaittime") > i) {
							rule.SetIndex(StringUtil.ParseInt(settings.GetValueAt("errorretrywaittime", i), -1));
						}
						rule.SetOperator(match);
						this.retryRules.Add(rule);
					}
				}
				if (!StringUtil.IsNullOrEmpty(settings.GetValue("errormessageencoding"))) {
					this.errorMessageEncoding = settings.GetValue("errormessageencoding");
				}
			}
		}
		/// <summary>
		/// Names and values pair by index; unequal counts throw before any header is added.
		/// </summary>
		private void ApplyHeaders(DataRow2 settings)
		{
			if (settings.GetCount("header:name") > 0) {
				int nameCount = settings.GetCount("header:name");
				int valueCount = settings.GetCount("header:value");
				if (nameCount != valueCount) {
					throw new WrappedException2("Mismatch between header:name and header:value parameters");
				}
				for (int i = 0; i < nameCount; i++) {
					string name = settings.GetValueAt("header:name", i);
					string value = settings.GetValueAt("header:value", i);
					this.headers.Put(name, value);
				}
			}
		}
		/// <summary>
		/// The proxy is configured only when proxy_server is set and proxy_auto is not true in any
		/// letter case; otherwise nothing on the connection changes. An unparsable port gives 0,
		/// and the SSL type defaults to auto.
		/// </summary>
		private void ApplyProxy(DataRow2 settings)
		{
			string server = null;
			string auto = "false";
			int port = -1;
			string user = null;
			string password = null;
			string authScheme = null;
			string authToken = null;
			string sslType = "auto";
			string exceptions = null;
			server = settings.GetValue("proxy_server");
			auto = settings.GetValue("proxy_auto");
			if (StringUtil.IsNullOrEmpty(auto)) {
				auto = "false";
			} else {
				auto = auto.ToLower();
			}
			if (!StringUtil.IsNullOrEmpty(server) && !auto.Equals("true")) {
				port = StringUtil.ParseInt(settings.GetValue("proxy_port"), 0);
				user = settings.GetValue("proxy_user");
				password = settings.GetValue("proxy_password");
				authToken = settings.GetValue("proxy_authtoken");
				authScheme = settings.GetValue("");
				exceptions = settings.GetValue("proxy_exceptions");
				string configuredSslType = settings.GetValue("proxy_ssltype");
				if (configuredSslType != null) {
					sslType = configuredSslType;
				}
			}
			if (!StringUtil.IsNullOrEmpty(server) && !auto.Equals("true")) {
				this.connection.SetProxy(server, port);
				// Scheme codes: basic 0, digest 1, proprietary 2, none 3, ntlm 4, negotiate 5;
				// unknown names leave the setting unchanged.
				if (!StringUtil.IsNullOrEmpty(authScheme)) {
					if (StringHelper.EqualsIgnoreCase(authScheme, "basic")) {
						this.connection.SetProxyAuthScheme(0);
					} else {
						if (StringHelper.EqualsIgnoreCase(authScheme, "digest")) {
							this.connection.SetProxyAuthScheme(1);
						} else {
							if (StringHelper.EqualsIgnoreCase(authScheme, "proprietary")) {
								this.connection.SetProxyAuthScheme(2);
							} else {
								if (StringHelper.EqualsIgnoreCase(authScheme, "none")) {
									this.connection.SetProxyAuthScheme(3);
								} else {
									if (StringHelper.EqualsIgnoreCase(authScheme, "ntlm")) {
										this.connection.SetProxyAuthScheme(4);
									} else {
										if (StringHelper.EqualsIgnoreCase(authScheme, "negotiate")) {
											this.connection.SetProxyAuthScheme(5);
										}
									}
								}
							}
						}
					}
				}
				if (!StringUtil.IsNullOrEmpty(user)) {
					this.connection.SetProxyUser(user);
				}
				if (!StringUtil.IsNullOrEmpty(password)) {
					this.connection.SetProxyPassword(password);
				}
				if (!StringUtil.IsNullOrEmpty(authToken)) {
					this.connection.Config("ProxyAuthorization=" + authToken);
				}
				// auto 0, always 1, never 2, tunnel 3; any other value keeps the connection's
				// current type.
				if (StringHelper.EqualsIgnoreCase(sslType, "auto")) {
					this.connection.SetProxySslType(0);
				} else {
					if (StringHelper.EqualsIgnoreCase(sslType, "always")) {
						this.connection.SetProxySslType(1);
					} else {
						if (StringHelper.EqualsIgnoreCase(sslType, "never")) {
							this.connection.SetProxySslType(2);
						} else {
							if (StringHelper.EqualsIgnoreCase(sslType, "tunnel")) {
								this.connection.SetProxySslType(3);
							}
						}
					}
				}
				if (!StringUtil.IsNullOrEmpty(exceptions)) {
					this.connection.Config("ProxyExceptionsList=" + exceptions);
				}
			}
		}
		/// <summary>
		/// Acts only when firewall_server is set: it clears earlier firewall state, then sets
		/// server and port, with 0 for an unparsable port. The password is applied only together
		/// with a non-empty user. Types none, tunnel, socks4 and socks5 map to 0 through 3; an
		/// empty or unknown type sets no type after the reset.
		/// </summary>
		private void ApplyFirewall(DataRow2 settings)
		{
			string server = settings.GetValue("firewall_server");
			if (!StringUtil.IsNullOrEmpty(server)) {
				int port = StringUtil.ParseInt(settings.GetValue("firewall_port"), 0);
				string user = settings.GetValue("firewall_user");
				string password = settings.GetValue("firewall_password");
				string type = StringUtil.DefaultIfEmpty(settings.GetValue("firewall_type"), "");
				this.connection.ResetFirewall();
				this.connection.SetFirewallServer(server);
				this.connection.SetFirewallPort(port);
				if (!StringUtil.IsNullOrEmpty(user)) {
					this.connection.SetFirewallUser(user);
					this.connection.SetFirewallPassword(password);
				}
				if (StringHelper.EqualsIgnoreCase(type, "none")) {
					this.connection.SetFirewallType(0);
					return;
				}
				if (StringHelper.EqualsIgnoreCase(type, "tunnel")) {
					this.connection.SetFirewallType(1);
					return;
				}
				if (StringHelper.EqualsIgnoreCase(type, "socks4")) {
					this.connection.SetFirewallType(2);
					return;
				}
				if (StringHelper.EqualsIgnoreCase(type, "socks5")) {
					this.connection.SetFirewallType(3);
				}
			}
		}
		private void ApplySslAndTestSettings(DataRow2 settings)
		{
			string charset = settings.GetValue("charset");
			if (!StringUtil.IsNullOrEmpty(charset)) {
				this.textEncoding = charset;
			}
			// Guarantees a non-null list, because RedactSensitive copies it on every masked log
			// write, even when ApplyLogging never created one.
			if (this.sensitiveParamNames == null) {
				this.sensitiveParamNames = new ItemList<string>();
			}
			this.testFile = settings.GetValue("");
			// Switching to a different test file restarts replay at its first record; configuring
			// the same file again keeps the position.
			if (!StringUtil.IsNullOrEmpty(this.testFile)) {
				if (!this.testFile.Equals(HttpRequester.lastTestFile)) {
					HttpRequester.ResetNextDataCounter();
				}
				HttpRequester.lastTestFile = this.testFile;
			}
			this.testFileIsByteData = StringUtil.ParseBool(settings.GetValue("__httpTestFileIsByteData"), this.testFileIsByteData);
			this.generateTestFile = settings.GetValue("");
			this.generateTestFileParams = settings.GetValue("");
			this.sslServerCert = settings.GetValue("sslcert");
			if (!StringUtil.IsNullOrEmpty(settings.GetValue("localhost"))) {
				this.connection.SetLocalHost(settings.GetValue("localhost"));
			}
			// Client certificates need a parsable store type, and -1 from ParseCertStoreType
			// throws. The password defaults to empty and the subject to *.
			if (!StringUtil.IsNullOrEmpty(settings.GetValue("SSLClientCert"))) {
				int certType = StringUtil.ParseCertStoreType(settings.GetValue("SSLClientCertType"));
				string cert = settings.GetValue("SSLClientCert");
				string certPassword = StringUtil.IsNullOrEmpty(settings.GetValue("SSLClientCertPassword")) ? "" : settings.GetValue("SSLClientCertPassword");
				string certSubject = StringUtil.IsNullOrEmpty(settings.GetValue("SSLClientCertSubject")) ? "*" : settings.GetValue("SSLClientCertSubject");
				if (certType == -1) {
					throw new WrappedException2("The SSLClientCertType value '" + settings.GetValue("SSLClientCertType") + "' is invalid.");
				}
				this.connection.SetClientCertificate(certType, cert, certPassword, certSubject);
			}
		}
		/// <summary>
		/// Baseline options applied before the setting-specific ones in Configure. Later steps
		/// override them: the 60-second timeout here is replaced by the timeout setting.
		/// </summary>
		private void ApplyDefaults(DataRow2 settings)
		{
			this.connection.SetTransferLimit(0L);
			this.connection.Config("SynchronizeEvents=false");
			this.connection.Config("OutBufferSize=0x10100");
			this.connection.Config("InBufferSize=0x10100");
			this.connection.Config("SSLIncludeCertChain=True");
			// An empty useragent setting falls back to the built-in agent string.
			if (StringUtil.IsNullOrEmpty(settings.GetValue("useragent"))) {
				this.connection.Config("UserAgent=" + DefaultUserAgent);
			} else {
				this.connection.Config("UserAgent=" + settings.GetValue("useragent"));
			}
			this.connection.Config("HTTPVersion=1.1");
			this.connection.SetAllowCompression(true);
			this.connection.SetFollowRedirects(1);
			this.connection.SetTimeout(60);
			this.connection.Config("AllowNTLMFallback=True");
		}
		/// <summary>
		/// Full configuration for a new or reset connection. Defaults are applied before the
		/// specific settings that override them. Cookies pair by index, up to the longer of the
		/// cookiename and cookievalue lists.
		/// </summary>
		private void Configure(DataRow2 settings)
		{
			this.ApplyLogging(settings);
			this.ApplyDefaults(settings);
			this.ReadUrl(settings);
			this.ApplyAuthentication(settings);
			int count = settings.GetCount("cookiename");
			count = ((count >= settings.GetCount("cookievalue")) ? count : settings.GetCount("cookievalue"));
			for (int i = 0; i < count; i++) {
				this.cookies.Put(settings.GetValueAt("cookiename", i), settings.GetValueAt("cookievalue", i));
			}
			this.ApplyHeaders(settings);
			// Overrides the 60-second default from ApplyDefaults; an unparsable timeout gives 60.
			this.connection.SetTimeout(StringUtil.ParseInt(settings.GetValue("timeout"), 60));
			this.ApplyProxy(settings);
			this.ApplyFirewall(settings);
			this.ApplyInternalSettings(settings);
			this.ApplyErrorHandling(settings);
			this.ApplySslAndTestSettings(settings);
		}
		/// <summary>
		/// Used when a cached connection is reused. It refreshes only URL, headers, logging, error
		/// handling and test settings. Proxy, firewall, auth, cookies, timeout and defaults keep
		/// the connection's first configuration.
		/// </summary>
		private void Reconfigure(DataRow2 settings)
		{
			this.ApplyLogging(settings);
			this.ReadUrl(settings);
			this.ApplyHeaders(settings);
			this.ApplyErrorHandling(settings);
			this.ApplySslAndTestSettings(settings);
		}
		/// <summary>
		/// Resets the connection itself, which under a cache key affects every requester sharing
		/// it.
		/// </summary>
		public void ClearSession()
		{
			this.connection.Reset();
		}
		/// <summary>
		/// Acts only for an instance that reused a cached connection (config set), and only when
		/// both the new URL and the connection's last URL are absolute. If their hosts differ,
		/// ignoring case, the connection is dropped, cleared and reconfigured from the saved
		/// settings. If a host cannot be parsed, the full URLs are compared instead.
		/// </summary>
		private void ResetIfUrlChanged()
		{
			if (this.connected) {
				if (this.config != null) {
					if (!StringUtil.IsNullOrEmpty(this.url)) {
						if (!StringUtil.IsNullOrEmpty(this.connection.GetUrl())) {
							if (!this.connection.GetUrl().StartsWith("/")) {
								bool sameHost = true;
								try {
									sameHost = StringUtil.EqualsIgnoreCase(StringUtil.GetHost(this.url), StringUtil.GetHost(this.connection.GetUrl()));
								} catch (System.Exception) {
									sameHost = this.url.Equals(this.connection.GetUrl());
								}
								if (!sameHost) {
									// Configure overwrites these fields from the saved settings
									// through ReadUrl, ApplyLogging and the charset setting, so
									// this request's values are saved and restored around it.
									string savedUrl = this.url;
									string savedEncoding = this.textEncoding;
									bool savedHideRequest = this.hideRequestFromLog;
									bool savedHideResponse = this.hideResponseFromLog;
									this.connection.SetConnected(false);
									this.connection.Reset();
									this.connection.ResetReply();
									this.connection.ResetHeaders();
									this.connection.Config("KeepAlive=True");
									this.Configure(this.config);
									this.url = savedUrl;
									// An empty saved encoding is not restored, leaving whatever
									// Configure set.
									if (!StringUtil.IsNullOrEmpty(savedEncoding)) {
										this.textEncoding = savedEncoding;
									}
									this.hideRequestFromLog = savedHideRequest;
									this.hideResponseFromLog = savedHideResponse;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Sends one request: it replays the test file if one is set, otherwise prepares the
		/// connection under a lock on it, dispatches, and stores the raw response. On failure
		/// ThrowError turns the error into an exception. The finally block logs and records the
		/// test exchange whether or not the send failed.
		/// </summary>
		private void Execute(string method)
		{
			if (!StringUtil.IsNullOrEmpty(this.testFile)) {
				this.ReplayTestFile(method);
				return;
			}
			// Locking the connection serialises requesters sharing one cached connection, since
			// all request state is set on that shared object.
			lock (this.connection) {
				// Fresh response maps per request; ParseResponseHeaders fills the header map only
				// while it is empty.
				this.responseText = null;
				this.responseCookies = new PropertyMap();
				this.responseHeaders = new PropertyMap();
				// Must run before SetUrl, because it compares the new URL with the URL the
				// connection last used.
				this.ResetIfUrlChanged();
				this.connection.SetUrl(this.url);
				if (!StringUtil.IsNullOrEmpty(this.bodyOverride)) {
					this.connection.SetIfModifiedSince(this.bodyOverride);
				}
				if (this.requestStream != null) {
					this.connection.SetUploadStream(this.requestStream);
				}
				// -1 leaves the configured redirect behaviour alone.
				if (this.followRedirects != -1) {
					this.connection.SetFollowRedirects(this.followRedirects);
				}
				if (!StringUtil.IsNullOrEmpty(this.userAgent)) {
					this.connection.SetAuthorization(this.userAgent);
				}
				if (!StringUtil.IsNullOrEmpty(this.httpVersion)) {
					this.connection.SetHttpVersion(this.httpVersion);
				}
				if (!StringUtil.IsNullOrEmpty(this.contentEncoding)) {
					this.connection.SetReferer(this.contentEncoding);
				}
				if (!StringUtil.IsNullOrEmpty(this.acceptHeader)) {
					this.connection.SetAccept(this.acceptHeader);
				}
				if (!StringUtil.IsNullOrEmpty(this.contentType)) {
					this.connection.SetContentType(this.contentType);
				}
				IReadable cookieNames = this.cookies.GetKeys();
				// ResetHeaders is called only when there are cookies to set on the connection
				// below.
				if (this.cookies.GetCount() > 0) {
					this.connection.ResetHeaders();
				}
				while (cookieNames.HasValue()) {
					string cookieName = (string)cookieNames.GetValueObject();
					this.connection.SetCookie(cookieName, this.cookies.Get(cookieName));
				}
				// In querystring mode a post becomes a GET with the form fields appended after a
				// question mark; the rest of Execute then takes the get path.
				if (StringHelper.EqualsIgnoreCase(method, "post")) {
					string mode = this.postMode;
					if (!StringUtil.IsNullOrEmpty(mode)) {
						if (StringHelper.EqualsIgnoreCase(mode, "querystring")) {
							method = "get";
							this.connection.SetUrl(this.url + "?" + HttpRequester.BuildQueryString(this.formFields));
						}
					}
				}
				// Custom headers are joined as Name: value lines separated by CRLF, with the last
				// CRLF cut off. Example: A=1 and an empty B give "A: 1", CRLF, then "B: " followed
				// by two double quotes, because empty values are written as a quoted empty string.
				if (this.headers != null && this.headers.Size() > 0) {
					TextBuilder headerText = new TextBuilder();
					IReadable headerNames = this.headers.GetKeys();
					while (headerNames.HasValue()) {
						string headerName = (string)headerNames.GetValueObject();
						string headerValue = (string)this.headers.Get(headerName);
						_ = headerText.Append(headerName).Append(": ");
						_ = StringUtil.IsNullOrEmpty(headerValue) ? headerText.Append("\"\"") : headerText.Append(headerValue);
						_ = headerText.Append("\r\n");
					}
					this.connection.SetOtherHeaders(headerText.ToString().Substring(0, headerText.Length - 2));
				} else {
					this.connection.SetOtherHeaders("");
				}
				// postDataBytes wins over postData; the text is encoded with textEncoding.
				byte[] body = this.postDataBytes;
				if (body == null) {
					body = StringUtil.GetBytes(this.postData, this.textEncoding);
				}
				if (StringHelper.EqualsIgnoreCase(method, "patch")) {
					this.connection.SetMethod("PATCH");
					this.connection.SetPostData(body);
				} else {
					if (StringHelper.EqualsIgnoreCase(method, "put")) {
						this.connection.SetMethod("PUT");
						this.connection.SetPostData(body);
					} else {
						if (StringHelper.EqualsIgnoreCase(method, "post")) {
							string mode = this.postMode;
							if (StringHelper.EqualsIgnoreCase(mode, "querystring")) {
								this.connection.SetUrl(this.url + "?" + HttpRequester.BuildQueryString(this.formFields));
								this.connection.SetMethod("GET");
							} else {
								// Multipart layout: the leading boundary line, then each form
								// field as CRLF, part headers, value, CRLF and boundary. Two
								// dashes (byte 45 is '-') close the final boundary.
								if (StringHelper.EqualsIgnoreCase(mode, "multipartformdata")) {
									if (StringUtil.IsNullOrEmpty(this.boundary)) {
										this.CreateBoundary();
									}
									this.connection.SetMethod("POST");
									this.connection.SetContentType("multipart/form-data; boundary=\"" + this.boundary + "\"");
									// The raw body computed above is discarded; a multipart post
									// sends only the form fields.
									body = new byte[0];
									int offset = this.boundaryBytes.Length;
									body = this.Resize(body, offset);
									this.CopyInto(this.boundaryBytes, body, 0);
									if (this.formFields != null && this.formFields.Size() > 0) {
										byte[] fieldBytes = StringUtil.GetBytes(this.BuildMultipartFields(this.formFields), this.textEncoding);
										offset = body.Length;
										body = this.Resize(body, body.Length + fieldBytes.Length);
										this.CopyInto(fieldBytes, body, offset);
									}
									offset = body.Length;
									body = this.Resize(body, offset + 2);
									this.CopyInto(new byte[] {
										45,
										45
									}, body, offset);
									this.connection.SetPostData(body);
								} else {
									this.connection.SetMethod("POST");
									// With no explicit body, the form fields become a URL-encoded
									// body. The content type defaults to
									// application/x-www-form-urlencoded only when none was set.
									if (body == null || body.Length == 0) {
										body = StringUtil.GetBytes(HttpRequester.BuildQueryString(this.formFields), this.textEncoding);
									}
									if (StringUtil.IsNullOrEmpty(this.connection.GetContentType())) {
										this.connection.SetContentType("application/x-www-form-urlencoded");
									}
									this.connection.SetPostData(body);
								}
							}
						} else {
							if (StringHelper.EqualsIgnoreCase(method, "get")) {
								this.connection.SetLocalFile(this.referer);
								this.connection.SetMethod("GET");
								this.connection.SetPostData(body);
							} else {
								if (StringHelper.EqualsIgnoreCase(method, "delete")) {
									this.connection.SetMethod("DELETE");
									this.connection.SetPostData(body);
								} else {
									// Upload builds the same multipart layout as a multipart post,
									// with the accumulated fileParts inserted between the fields
									// and the closing dashes.
									if (StringHelper.EqualsIgnoreCase(method, "upload")) {
										if (StringUtil.IsNullOrEmpty(this.boundary)) {
											this.CreateBoundary();
										}
										this.connection.SetMethod("POST");
										this.connection.SetContentType("multipart/form-data; boundary=\"" + this.boundary + "\"");
										byte[] parts = new byte[0];
										int offset = this.boundaryBytes.Length;
										parts = this.Resize(parts, offset);
										this.CopyInto(this.boundaryBytes, parts, 0);
										if (this.formFields != null && this.formFields.Size() > 0) {
											byte[] fieldBytes = StringUtil.GetBytes(this.BuildMultipartFields(this.formFields), this.textEncoding);
											offset = parts.Length;
											parts = this.Resize(parts, parts.Length + fieldBytes.Length);
											this.CopyInto(fieldBytes, parts, offset);
										}
										if (this.fileParts != null && this.fileParts.Length != 0) {
											offset = parts.Length;
											parts = this.Resize(parts, parts.Length + this.fileParts.Length);
											this.CopyInto(this.fileParts, parts, offset);
										}
										offset = parts.Length;
										parts = this.Resize(parts, offset + 2);
										this.CopyInto(new byte[] {
											45,
											45
										}, parts, offset);
										this.connection.SetPostData(parts);
									}
								}
							}
						}
					}
				}
				// loggedUrl starts as the URL actually sent, including any query string added
				// above; it is redacted before logging.
				bool failed = false;
				string loggedUrl = this.connection.GetUrl();
				try {
					// Applied on every send, so a limit changed between calls takes effect.
					this.connection.SetTransferLimit(this.transferLimit);
					if (!StringUtil.IsNullOrEmpty(this.logFile)) {
						loggedUrl = this.connection.GetUrl();
						loggedUrl = this.Redact(loggedUrl);
						if (!StringUtil.IsNullOrEmpty(this.connectionId)) {
							Logger.Get(this.logFile).LogFormat(2, "[Connection: {0}]\t[Request] {1} {2}", new string[] {
								this.connectionId,
								method.ToUpper(),
								loggedUrl
							});
						} else {
							Logger.Get(this.logFile).LogFormat(2, "[Request] {0} {1}", new string[] {
								method.ToUpper(),
								loggedUrl
							});
						}
					}
					// get, head and put have dedicated calls. Every other verb, including post,
					// patch, delete and upload, calls Post, so the verb chosen by SetMethod above
					// is the only difference here.
					if (StringHelper.EqualsIgnoreCase(method, "get")) {
						this.connection.Get(this.connection.GetUrl());
					} else {
						if (StringHelper.EqualsIgnoreCase(method, "head")) {
							this.connection.Head(this.connection.GetUrl());
						} else {
							if (StringHelper.EqualsIgnoreCase(method, "put")) {
								this.connection.Put(this.connection.GetUrl());
							} else {
								this.connection.Post(this.connection.GetUrl());
							}
						}
					}
					// responseText stays null, so GetResponseText later decodes these bytes with
					// the response charset.
					this.responseBytes = this.connection.GetTransferredData();
					this.ParseResponseHeaders();
				} catch (System.Exception ex) {
					string message = StringUtil.GetExceptionMessage(ex);
					failed = true;
					this.ThrowError(message, true, ex);
				} finally {
					if (!StringUtil.IsNullOrEmpty(this.logFile)) {
						if (!StringUtil.IsNullOrEmpty(this.connectionId)) {
							Logger.Get(this.logFile).LogFormat(2, "[Connection: {0}]\t[Response] {1}, {2} Bytes Transferred", new string[] {
								this.connectionId,
								this.connection.GetStatusLine(),
								this.connection.Config("BytesTransferred")
							});
						} else {
							Logger.Get(this.logFile).LogFormat(2, "[Response] {0}, {1} Bytes Transferred", new string[] {
								this.connection.GetStatusLine(),
								this.connection.Config("BytesTransferred")
							});
						}
						// At verbosity 3 or more the full request and response are logged. Each
						// password character is replaced by *, headers and bodies pass through
						// Redact, and hideRequestFromLog or hideResponseFromLog suppress the
						// matching body.
						if (this.logVerbosity >= 3) {
							TextBuilder log = new TextBuilder();
							if (!StringUtil.IsNullOrEmpty(this.connectionId)) {
								_ = log.Append("[Connection: ").Append(this.connectionId).Append("]\t");
							}
							_ = log.Append("[Request]\r\n[HTTP Headers]\r\n");
							_ = log.Append("HTTP Auth Scheme: ").Append(this.connection.GetAuthScheme());
							_ = log.Append("\r\nUser: ").Append(this.connection.GetUser());
							_ = log.Append("\r\nPassword: ").Append(StringUtil.RegexReplace(this.connection.GetPassword(), ".", "*")).Append("\r\n");
							// Scheme 4 is ntlm and 5 is negotiate, as mapped in
							// ApplyAuthentication.
							if (this.connection.GetAuthScheme() == 4 && StringUtil.IsNullOrEmpty(this.connection.GetUser())) {
								if (StringUtil.IsNullOrEmpty(this.connection.GetPassword())) {
									_ = log.Append("NTLM: User and password were not specified, using credentials from the credential cache.\r\n");
									if (this.statusCode == 401) {
										_ = log.Append("NTLM: The server requested authentication but credentials were not specified and none were found in credential cache.\r\n");
									}
								}
							}
							if (this.connection.GetAuthScheme() == 5) {
								_ = log.Append("\r\nKerberos: ").Append(this.connection.Config("KerberosLog")).Append("\r\n");
							}
							_ = log.Append(this.Redact(this.connection.Config("SentHeaders")));
							byte[] data = this.connection.GetPostData();
							if (data != null) {
								if (this.hideRequestFromLog) {
									_ = log.Append("Request may contain sensitive data and has been redacted.");
								} else {
									// With encodeLog the request body is masked with the encode
									// flag set; otherwise it is logged as-is.
									_ = log.Append(this.encodeLog ? this.RedactSensitive(StringUtil.GetString(data), true) : StringUtil.GetString(data));
								}
							}
							_ = log.Append("\r\n");
							Logger.Get(this.logFile).Log(3, log.ToString());
							log.Length = 0;
							if (!StringUtil.IsNullOrEmpty(this.connectionId)) {
								log.Append("[Connection: " + this.connectionId + "]\t");
							}
							_ = log.Append("[Response]\r\n[HTTP Headers]\r\n").Append(this.connection.GetStatusLine()).Append("\r\n").Append(this.connection.GetReceivedHeaders());
							if (!this.hideResponseFromLog) {
								data = this.connection.GetTransferredData();
								if (data != null) {
									_ = log.Append(this.Redact(StringUtil.GetString(data)));
								}
							}
							Logger.Get(this.logFile).Log(3, log.ToString());
						}
					}
					// Recording runs after logging, for failed requests as well.
					if (!StringUtil.IsNullOrEmpty(this.generateTestFile)) {
						this.WriteTestFile(this.connection, method);
					}
					// On failure, the connection's reply state is reset only when
					// disconnectOnError is set.
					if (failed) {
						if (this.disconnectOnError) {
							this.connection.ResetReply();
						}
					}
				}
			}
		}
		/// <summary>
		/// Always throws. It first extracts a detail message from the response body using the
		/// configured error paths; status 0 is passed to the extractor as 500. With throwOnError, a
		/// ValidationException carrying the status code as text is raised for statuses 429, 502,
		/// 503, 504 and 524, for the listed connection-failure messages, for the listed
		/// AdapterException codes and for any configured retry status. Each uses a default message
		/// when no detail was found. Error patterns are checked regardless of throwOnError, and
		/// anything else becomes a WrappedException2.
		/// </summary>
		private void ThrowError(string message, bool readBody, System.Exception error)
		{
			// readBody is false when replaying, where responseText already holds the recorded
			// body.
			if (readBody) {
				this.responseText = StringUtil.GetString(this.connection.GetTransferredData(), this.textEncoding);
			}
			// A configured errormessageencoding takes precedence over the response content type
			// when decoding the detail.
			string detail = DocumentNavigator.ExtractDescription(this.responseText, !StringUtil.IsNullOrEmpty(this.errorMessageEncoding) ? this.errorMessageEncoding : this.GetResponseCharset(), (this.statusCode > 0) ? (this.statusCode + "") : "500", "", this.errorMessagePaths, this.errorCodePaths, this.retryRules);
			if (this.throwOnError) {
				if (this.statusCode == 429) {
					throw new ValidationException("429", (!StringUtil.IsNullOrEmpty(detail)) ? detail : message);
				}
				if (this.statusCode == 502) {
					throw new ValidationException("502", (!StringUtil.IsNullOrEmpty(detail)) ? detail : "Bad Gateway");
				}
				if (this.statusCode == 503) {
					throw new ValidationException("503", (!StringUtil.IsNullOrEmpty(detail)) ? detail : "Service Unavailable");
				}
				if (this.statusCode == 504) {
					throw new ValidationException("504", (!StringUtil.IsNullOrEmpty(detail)) ? detail : "Gateway Timeout");
				}
				if (this.statusCode == 524) {
					throw new ValidationException("524", (!StringUtil.IsNullOrEmpty(detail)) ? detail : "A Timeout Occurred");
				}
				if (message.Equals("Action impossible while not connected.") && this.statusText.Equals("Could not establish connection.") && this.statusCode == 32000) {
					throw new ValidationException((this.statusCode + ""), (!StringUtil.IsNullOrEmpty(detail)) ? detail : this.statusText);
				}
				if (message.StartsWith("Connection failed: A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond")) {
					throw new ValidationException((this.statusCode + ""), (!StringUtil.IsNullOrEmpty(detail)) ? detail : this.statusText);
				}
				if (message.StartsWith("Connection failed: An existing connection was forcibly closed") || message.StartsWith("Connection failed: Connection reset by peer")) {
					throw new ValidationException((this.statusCode + ""), (!StringUtil.IsNullOrEmpty(detail)) ? detail : this.statusText);
				}
				if (message.StartsWith("Connection Closed:")) {
					throw new ValidationException((this.statusCode + ""), (!StringUtil.IsNullOrEmpty(detail)) ? detail : this.statusText);
				}
				if (error != null && error is AdapterException) {
					AdapterException adapterError = (AdapterException)error;
					if (adapterError.ErrorCode == 10035 || adapterError.ErrorCode == 10052 || adapterError.ErrorCode == 10054 || adapterError.ErrorCode == 10060 || adapterError.ErrorCode == 32000) {
						// Falls back from the extracted detail to the status text, then to the
						// exception's own message.
						string text = detail;
						if (StringUtil.IsNullOrEmpty(text)) {
							text = this.statusText;
						}
						if (StringUtil.IsNullOrEmpty(text)) {
							text = StringUtil.GetExceptionMessage(error);
						}
						throw new ValidationException((this.statusCode + ""), text);
					}
				}
				// Example: with retry codes [429, 500], a 429 has already been raised above, while
				// a 500 is raised here as a ValidationException with code 500.
				int[] codes = this.retryStatusCodes;
				for (int i = 0; i < codes.Length; i++) {
					int code = codes[i];
					if (code == this.statusCode) {
						throw new ValidationException((this.statusCode + ""), (!StringUtil.IsNullOrEmpty(detail)) ? detail : this.statusText);
					}
				}
			}
			string[] patterns = this.errorPatterns;
			for (int j = 0; j < patterns.Length; j++) {
				string pattern = patterns[j];
				if (message.Contains(pattern)) {
					throw new ValidationException((this.statusCode + ""), (!StringUtil.IsNullOrEmpty(detail)) ? detail : message);
				}
			}
			throw new WrappedException2((!StringUtil.IsNullOrEmpty(detail)) ? detail : message);
		}
		/// <summary>
		/// Parses the raw received headers only while the map is empty, so a reparse happens only
		/// after Execute installs a fresh map. Lines without ": ", such as the status line, are
		/// skipped. Names are lower-cased and repeated headers joined with commas: Vary: A and
		/// Vary: B give vary=A,B. Set-Cookie lines are left out; OnCookieSet collects cookies
		/// separately.
		/// </summary>
		private void ParseResponseHeaders()
		{
			if (this.responseHeaders.Size() == 0) {
				if (!StringUtil.IsNullOrEmpty(this.connection.GetReceivedHeaders())) {
					string[] lines = StringUtil.Split(this.connection.GetReceivedHeaders(), "\r\n");
					for (int i = 0; i < lines.Length; i++) {
						string line = lines[i];
						string name = line;
						if (name.IndexOf(": ") > -1) {
							string value = StringHelper.Substring(name, name.IndexOf(": ") + 2);
							name = StringHelper.Substring(name, 0, name.IndexOf(": "));
							if (!StringHelper.EqualsIgnoreCase(name, "Set-Cookie")) {
								if (this.responseHeaders.ContainsKey(name.ToLower())) {
									value = this.responseHeaders.Get(name.ToLower()) + "," + value;
								}
								this.responseHeaders.Put(name.ToLower(), value);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Masks configured sensitive values without the encode flag; used for URLs, sent headers
		/// and response bodies in logs.
		/// </summary>
		private string Redact(string text)
		{
			return this.RedactSensitive(text, false);
		}
		/// <summary>
		/// Passes a copy of the sensitive-name list, together with the connection's content type,
		/// to MaskSensitiveValues.
		/// </summary>
		private string RedactSensitive(string text, bool encode)
		{
			ItemList<string> sensitive = new ItemList<string>();
			sensitive.AddAll(this.sensitiveParamNames);
			return StringUtil.MaskSensitiveValues(sensitive, text, this.connection.GetContentType(), encode);
		}
		/// <summary>
		/// Builds a boundary from fixed text around the current tick count. Its "--"-prefixed form
		/// is stored as bytes in textEncoding and is not re-encoded if the encoding later changes.
		/// </summary>
		private void CreateBoundary()
		{
			this.boundary = "####MelmeTro.IHttpService." + System.Convert.ToString(System.DateTime.Now.Ticks) + ".MelmeTro.IHttpService####";
			this.boundaryBytes = StringUtil.GetBytes("--" + this.boundary, this.textEncoding);
		}
		/// <summary>
		/// Appends a record for this exchange to generateTestFile. A record is a settings line of
		/// pipe-separated options followed by blank-line-separated blocks whose 1-based line ranges
		/// that line names. Records are chained by NextData=line on each settings line. The method
		/// copies the existing file, adds NextData to the last record, builds the new settings line
		/// and blocks while tracking line numbers, then rewrites the file.
		/// </summary>
		private void WriteTestFile(HttpConnection http, string method)
		{
			string existing = "";
			bool fileExists = new CommandDetector(this.generateTestFile).Exists();
			if (fileExists) {
				existing = StringUtil.ReadFile(this.generateTestFile, "utf-8");
			}
			string newline = "\r\n";
			// The line ending is taken from the existing file. An existing file with no line break
			// at all is left untouched, and nothing is recorded.
			if (existing.IndexOf("\r\n") <= -1) {
				if (existing.IndexOf("\n") > -1) {
					newline = "\n";
				} else {
					if (fileExists) {
						return;
					}
				}
			}
			// Walks the existing chain: nextDataLine starts at the first settings line and follows
			// each NextData value. The settings line without NextData still equals lineNumber and
			// receives a NextData pointing at the new record.
			int lineNumber = 1;
			int nextDataLine = 1;
			string[] lines = new string[0];
			if (fileExists) {
				lines = StringUtil.Split(existing, newline);
			}
			TextBuilder output = new TextBuilder();
			string[] array = lines;
			for (int i = 0; i < array.Length; i++) {
				string line = array[i];
				if (lineNumber == nextDataLine) {
					string[] parts = StringUtil.Split(line, "|");
					for (int j = 0; j < parts.Length; j++) {
						string part = parts[j];
						if (part.ToLower().StartsWith("nextdata=")) {
							nextDataLine = StringUtil.ParseInt(StringHelper.Substring(part, 9));
						}
					}
				}
				if (lineNumber == nextDataLine) {
					_ = output.Append(line).Append(" | NextData=").Append(lines.Length + 3).Append(newline);
				} else {
					_ = output.Append(line).Append(newline);
				}
				lineNumber++;
			}
			bool includeStatusCode = false;
			bool includeResponseHeaders = false;
			bool includeResponseLines = false;
			bool includeRequestHeaders = false;
			bool includeRequestLines = false;
			bool validateUrl = false;
			bool validateMethod = false;
			bool caseInsensitive = false;
			bool ignoreOrder = false;
			bool encodeRequest = false;
			bool encodeResponse = false;
			string[] options = new string[0];
			if (!StringUtil.IsNullOrEmpty(this.generateTestFileParams)) {
				options = StringUtil.Split(this.generateTestFileParams.ToLower(), ",");
			}
			// Without parameters only request and response bodies are recorded; an unknown
			// non-empty option name throws.
			if (options.Length == 0) {
				includeRequestLines = true;
				includeResponseLines = true;
			}
			string[] array3 = options;
			for (int k = 0; k < array3.Length; k++) {
				string option = array3[k];
				if (option.Equals("statuscode")) {
					includeStatusCode = true;
				} else {
					if (option.Equals("responseheaders")) {
						includeResponseHeaders = true;
					} else {
						if (option.Equals("responselines")) {
							includeResponseLines = true;
						} else {
							if (option.Equals("requestheaders")) {
								includeRequestHeaders = true;
							} else {
								if (option.Equals("requestlines")) {
									includeRequestLines = true;
								} else {
									if (option.Equals("validateurl")) {
										validateUrl = true;
									} else {
										if (option.Equals("validatehttpmethod")) {
											validateMethod = true;
										} else {
											if (option.Equals("ignoreorder")) {
												ignoreOrder = true;
											} else {
												if (option.Equals("caseinsensitive")) {
													caseInsensitive = true;
												} else {
													if (option.Equals("encoderequest")) {
														encodeRequest = true;
													} else {
														if (option.Equals("encoderesponse")) {
															encodeResponse = true;
														} else {
															if (!StringUtil.IsNullOrEmpty(option)) {
																throw new WrappedException2("Unknown GenerateHTTPTestFileParam: " + option);
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			TextBuilder settingsLine = new TextBuilder();
			TextBuilder content = new TextBuilder();
			if (fileExists) {
				lineNumber += 2;
			}
			if (validateMethod) {
				if (settingsLine.Length > 0) {
					_ = settingsLine.Append(" | ");
				}
				_ = settingsLine.Append("ValidateHTTPMethod=").Append(method.ToUpper());
			}
			if (includeRequestHeaders) {
				if (!this.hideRequestFromLog) {
					TextBuilder requestHeaders = new TextBuilder();
					if (!StringUtil.IsNullOrEmpty(http.GetAccept())) {
						_ = requestHeaders.Append("Accept: ").Append(http.GetAccept()).Append(newline);
					}
					if (!StringUtil.IsNullOrEmpty(http.GetContentType())) {
						_ = requestHeaders.Append("Content-Type: ").Append(http.GetContentType()).Append(newline);
					}
					if (!StringUtil.IsNullOrEmpty(http.GetOtherHeaders())) {
						_ = requestHeaders.Append(http.GetOtherHeaders());
					}
					// Each block is written after two line breaks, so it starts two lines after
					// the previous content. Its range runs from that line to that line plus its
					// line count minus one. Example: in a new file a two-line request body gives
					// RequestLines=3,4.
					if (requestHeaders.Length > 0) {
						lineNumber += 2;
						if (settingsLine.Length > 0) {
							_ = settingsLine.Append(" | ");
						}
						int headerLines = StringUtil.Split(requestHeaders.ToString().Trim(), false, newline, false).Length - 1;
						_ = settingsLine.Append("RequestHeaders=").Append(lineNumber).Append(",").Append(lineNumber + headerLines);
						_ = content.Append(newline + newline).Append(requestHeaders.ToString().Trim());
						lineNumber += headerLines;
					}
				}
			}
			if (includeRequestLines) {
				string requestText = null;
				// With encoderequest, binary bodies are stored as base64 and text bodies
				// URL-decoded.
				if (encodeRequest) {
					if (this.postDataBytes != null) {
						requestText = StringUtil.ToBase64(this.postDataBytes);
					} else {
						requestText = StringUtil.UrlDecode(this.postData);
					}
				} else {
					requestText = StringUtil.GetString(this.postDataBytes, this.textEncoding);
					if (StringUtil.IsNullOrEmpty(requestText)) {
						requestText = this.postData;
					}
				}
				if (StringUtil.DefaultIfEmpty(requestText, "").Trim().Length > 0 && !this.hideRequestFromLog) {
					lineNumber += 2;
					if (settingsLine.Length > 0) {
						_ = settingsLine.Append(" | ");
					}
					int requestLineCount = StringUtil.Split(StringUtil.DefaultIfEmpty(requestText, ""), false, newline, false).Length - 1;
					_ = settingsLine.Append("RequestLines=").Append(lineNumber).Append(",").Append(lineNumber + requestLineCount);
					_ = content.Append(newline + newline).Append(StringUtil.DefaultIfEmpty(requestText, ""));
					lineNumber += requestLineCount;
					// The request type is guessed from the first character: < gives XML, { or [
					// gives JSON, anything else TEXT; ReplayTestFile validates by this type.
					string requestType = "TEXT";
					if (StringUtil.DefaultIfEmpty(requestText, "").Trim().StartsWith("<")) {
						requestType = "XML";
					} else {
						if (StringUtil.DefaultIfEmpty(requestText, "").Trim().StartsWith("{") || StringUtil.DefaultIfEmpty(requestText, "").Trim().StartsWith("[")) {
							requestType = "JSON";
						}
					}
					if (settingsLine.Length > 0) {
						_ = settingsLine.Append(" | ");
					}
					_ = settingsLine.Append("ValidateRequest=").Append(requestType);
					if (encodeRequest) {
						_ = settingsLine.Append(" | ");
						_ = settingsLine.Append("EncodeRequest");
					}
				} else {
					if (settingsLine.Length > 0) {
						_ = settingsLine.Append(" | ");
					}
					// An empty or hidden request body is recorded as RequestLines=-1,-1.
					_ = settingsLine.Append("RequestLines=-1,-1");
				}
			}
			if (includeStatusCode) {
				// The code is the second space-separated token of the status line, e.g. 200 from
				// HTTP/1.1 200 OK.
				string[] statusParts = StringUtil.SplitNonEmpty(http.GetStatusLine(), true, " ");
				if (statusParts.Length >= 2) {
					if (settingsLine.Length > 0) {
						_ = settingsLine.Append(" | ");
					}
					_ = settingsLine.Append("StatusCode=").Append(statusParts[1]);
				}
			}
			if (includeResponseHeaders) {
				if (!this.hideResponseFromLog) {
					lineNumber += 2;
					if (settingsLine.Length > 0) {
						_ = settingsLine.Append(" | ");
					}
					string headerText = http.GetReceivedHeaders().Trim();
					int headerLineCount = StringUtil.Split(headerText, newline).Length - 1;
					_ = settingsLine.Append("ResponseHeaders=").Append(lineNumber).Append(",").Append(lineNumber + headerLineCount);
					_ = content.Append(newline + newline).Append(headerText);
					lineNumber += headerLineCount;
				}
			}
			if (includeResponseLines) {
				if (!this.hideResponseFromLog) {
					lineNumber += 2;
					if (settingsLine.Length > 0) {
						_ = settingsLine.Append(" | ");
					}
					string responseBody = "";
					if (encodeResponse) {
						responseBody = StringUtil.ToBase64(http.GetTransferredData());
					} else {
						responseBody = StringUtil.GetString(http.GetTransferredData());
					}
					// Normalises line endings to CRLF. Converting CRLF to LF first keeps existing
					// pairs from turning into CR CR LF.
					responseBody = StringUtil.Replace(responseBody, "\r\n", "\n");
					responseBody = StringUtil.Replace(responseBody, "\n", "\r\n");
					int responseLineCount = StringUtil.Split(responseBody, newline).Length - 1;
					_ = settingsLine.Append("ResponseLines=").Append(lineNumber).Append(",").Append(lineNumber + responseLineCount);
					if (encodeResponse) {
						_ = settingsLine.Append(" | ");
						_ = settingsLine.Append("EncodeResponse");
					}
					_ = content.Append(newline + newline).Append(responseBody);
					lineNumber += responseLineCount;
				}
			}
			if (ignoreOrder) {
				if (settingsLine.Length > 0) {
					_ = settingsLine.Append(" | ");
				}
				_ = settingsLine.Append("IgnoreOrder");
			}
			if (caseInsensitive) {
				if (settingsLine.Length > 0) {
					_ = settingsLine.Append(" | ");
				}
				_ = settingsLine.Append("CaseInsensitive");
			}
			if (validateUrl) {
				if (settingsLine.Length > 0) {
					_ = settingsLine.Append(" | ");
				}
				// Pipes inside the URL are escaped as %7C because | separates settings;
				// ReplayTestFile turns them back.
				_ = settingsLine.Append("ValidateURL=").Append(StringUtil.Replace(http.GetUrl(), "|", "%7C"));
			}
			if (fileExists) {
				_ = output.Append(newline + newline);
			}
			_ = output.Append(settingsLine.ToString()).Append(content.ToString());
			// The file is rewritten whole from the copy built above.
			StringUtil.DeleteFile(this.generateTestFile);
			StringUtil.WriteToFile(output.ToString(), this.generateTestFile);
		}
		/// <summary>
		/// Serves a request from a recorded test file instead of the network. It picks the record
		/// by following NextData jumps nextDataCounter times and parses that record's settings
		/// line. It validates the submitted URL, method, headers and body, loads the recorded
		/// response, simulates listener events, and applies a non-2xx recorded status through
		/// ThrowError. Any failure other than a ValidationException resets the record counter and
		/// surfaces as a MirorelException.
		/// </summary>
		private void ReplayTestFile(string method)
		{
			string text = StringUtil.ReadFile(this.testFile, "utf-8");
			string newline = "\r\n";
			// For byte-data files the separator stays CRLF without inspecting the text. Otherwise
			// an LF-only file uses LF, and a file without line breaks gets an empty separator,
			// which skips settings parsing.
			if (!this.testFileIsByteData) {
				if (text.IndexOf("\r\n") <= -1) {
					if (text.IndexOf("\n") > -1) {
						newline = "\n";
					} else {
						newline = "";
					}
				}
			}
			bool byteData = this.testFileIsByteData;
			string requestType = "xml";
			int requestHeadersStart = -1;
			int requestHeadersEnd = -1;
			int responseHeadersStart = -1;
			int responseHeadersEnd = -1;
			int requestLinesStart = -1;
			int requestLinesEnd = -1;
			int responseLinesStart = -1;
			int responseLinesEnd = -1;
			string expectedStatus = "";
			string expectedUrl = "";
			string expectedMethod = "";
			bool caseSensitive = true;
			bool ignoreOrder = false;
			bool encodeRequest = false;
			bool encodeResponse = false;
			string[] lines = StringUtil.Split(text, false, newline, false);
			try {
				if (newline.Length > 0) {
					int lineIndex = 0;
					int jumps = 0;
					string[] parts = null;
					while (true) {
						if (lineIndex >= lines.Length) {
							throw new WrappedException2("The working line: " + lineIndex + " is greater than file lines.");
						}
						parts = StringUtil.Split(lines[lineIndex], "|");
						for (int p = 0; p < parts.Length; p++) {
							parts[p] = StringUtil.Replace(parts[p], "%7C", "|");
						}
						if (HttpRequester.nextDataCounter <= 0 || jumps == HttpRequester.nextDataCounter || !lines[lineIndex].ToLower().Contains("nextdata=")) {
							break;
						}
						foreach (string part in parts) {
							if (part.Trim().ToLower().StartsWith("nextdata=")) {
								lineIndex = StringUtil.ParseInt(StringHelper.Substring(part.Trim(), 9)) - 1;
								jumps++;
								break;
							}
						}
					}
					// Advances the counter when the chosen record links onward, otherwise resets
					// it to 0, so repeated calls cycle through the records and then restart at the
					// first.
					if (jumps == HttpRequester.nextDataCounter && lines[lineIndex].ToLower().Contains("nextdata=")) {
						HttpRequester.nextDataCounter++;
					} else {
						HttpRequester.ResetNextDataCounter();
					}
					// Range options are 1-based inclusive start,end line numbers; a range with no
					// comma after its first character is ignored and stays -1.
					for (int n = 0; n < parts.Length; n++) {
						parts[n] = parts[n].Trim();
						if (parts[n].ToLower().StartsWith("requestheaders=")) {
							parts[n] = parts[n].Substring(15);
							if (parts[n].IndexOf(",") > 0 && parts[n].IndexOf(",") < parts[n].Length) {
								requestHeadersStart = StringUtil.ParseInt(parts[n].Substring(0, parts[n].IndexOf(",")));
								requestHeadersEnd = StringUtil.ParseInt(parts[n].Substring(parts[n].IndexOf(",") + 1));
							}
						} else {
							if (parts[n].ToLower().StartsWith("requestlines=")) {
								parts[n] = parts[n].Substring(13);
								if (parts[n].IndexOf(",") > 0 && parts[n].IndexOf(",") < parts[n].Length) {
									requestLinesStart = StringUtil.ParseInt(parts[n].Substring(0, parts[n].IndexOf(",")));
									requestLinesEnd = StringUtil.ParseInt(parts[n].Substring(parts[n].IndexOf(",") + 1));
								}
							} else {
								if (parts[n].ToLower().StartsWith("responselines=")) {
									parts[n] = parts[n].Substring(14);
									if (parts[n].IndexOf(",") > 0 && parts[n].IndexOf(",") < parts[n].Length) {
										responseLinesStart = StringUtil.ParseInt(parts[n].Substring(0, parts[n].IndexOf(",")));
										responseLinesEnd = StringUtil.ParseInt(parts[n].Substring(parts[n].IndexOf(",") + 1));
									}
								} else {
									if (parts[n].ToLower().StartsWith("responseheaders=")) {
										parts[n] = parts[n].Substring(16);
										if (parts[n].IndexOf(",") > 0 && parts[n].IndexOf(",") < parts[n].Length) {
											responseHeadersStart = StringUtil.ParseInt(parts[n].Substring(0, parts[n].IndexOf(",")));
											responseHeadersEnd = StringUtil.ParseInt(parts[n].Substring(parts[n].IndexOf(",") + 1));
										}
									} else {
										if (parts[n].ToLower().StartsWith("validaterequest=")) {
											requestType = parts[n].Substring(16);
										} else {
											if (parts[n].ToLower().Equals("caseinsensitive")) {
												caseSensitive = false;
											} else {
												if (parts[n].ToLower().Equals("ignoreorder")) {
													ignoreOrder = true;
												} else {
													if (parts[n].ToLower().Equals("encoderequest")) {
														encodeRequest = true;
													} else {
														if (parts[n].ToLower().Equals("encoderesponse")) {
															encodeResponse = true;
														} else {
															if (parts[n].ToLower().StartsWith("statuscode=")) {
																expectedStatus = parts[n].Substring(11);
															} else {
																if (parts[n].ToLower().StartsWith("validateurl=")) {
																	expectedUrl = parts[n].Substring(12);
																} else {
																	if (parts[n].ToLower().StartsWith("validatehttpmethod=")) {
																		expectedMethod = parts[n].Substring(19);
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				TextBuilder expectedRequest = new TextBuilder();
				TextBuilder responseContent = new TextBuilder();
				bool hasRequestLines = false;
				// URL check: the parts before ? must match after URL-decoding. The decoded
				// parameter lists must then have equal size, and every expected parameter must be
				// present in any order; expected ?a=1&b=2 accepts submitted ?b=2&a=1.
				if (!StringUtil.IsNullOrEmpty(expectedUrl)) {
					ItemList2<string> submittedParams = new ItemList2<string>();
					ItemList2<string> expectedParams = new ItemList2<string>();
					string expectedBase = expectedUrl;
					string submittedBase = this.url;
					if (expectedUrl.IndexOf('?') > 0 && expectedUrl.Length > expectedUrl.IndexOf('?')) {
						expectedParams = StringUtil.ToItemList2(StringUtil.Split(StringHelper.Substring(expectedUrl, expectedUrl.IndexOf('?') + 1), "&"));
						for (int i = 0; i < expectedParams.Size(); i++) {
							if (!StringUtil.IsNullOrEmpty(expectedParams.Get(i))) {
								expectedParams.Set(StringUtil.UrlDecode((string)expectedParams[i]), i);
							} else {
								expectedParams.RemoveAt(i);
							}
						}
						expectedBase = StringHelper.Substring(expectedUrl, 0, expectedUrl.IndexOf('?'));
					}
					if (this.url.IndexOf('?') > 0 && this.url.Length > this.url.IndexOf('?')) {
						submittedParams = StringUtil.ToItemList2(StringUtil.Split(StringHelper.Substring(this.url, this.url.IndexOf('?') + 1), "&"));
						for (int i = 0; i < submittedParams.Size(); i++) {
							if (!StringUtil.IsNullOrEmpty(submittedParams.Get(i))) {
								submittedParams.Set(StringUtil.UrlDecode((string)submittedParams[i]), i);
							} else {
								submittedParams.RemoveAt(i);
							}
						}
						submittedBase = StringHelper.Substring(this.url, 0, this.url.IndexOf('?'));
					}
					if (!StringUtil.UrlDecode(submittedBase).Equals(StringUtil.UrlDecode(expectedBase))) {
						throw new WrappedException2(string.Concat(new object[] {
							"The submitted url does not match the expected url.\r\nSubmitted ",
							this.url,
							".\r\nExpected ",
							expectedUrl,
							".\r\nResponse Lines: [",
							responseLinesStart,
							", ",
							responseLinesEnd,
							"]"
						}));
					}
					if (submittedParams.Size() != expectedParams.Size()) {
						throw new WrappedException2("The number of submitted parameters does not match the expected parameters.\r\nSubmitted " + this.url + ".\r\nExpected " + expectedUrl);
					}
					TextBuilder missing = new TextBuilder();
					for (int i = 0; i < expectedParams.Size(); i++) {
						if (!submittedParams.Contains(expectedParams.Get(i))) {
							_ = missing.Append(((missing.Length > 0) ? "&" : "") + expectedParams.Get(i));
						}
					}
					if (missing.Length > 0) {
						throw new WrappedException2("The submitted parameters do not match the expected parameters.\r\nMissing parameters include " + missing.ToString() + ".");
					}
				}
				if (!StringUtil.IsNullOrEmpty(expectedMethod)) {
					if (!StringHelper.EqualsIgnoreCase(expectedMethod, method)) {
						throw new WrappedException2("The submitted method does not match the expected method. Submitted " + method + ". Expected " + expectedMethod + ".");
					}
				}
				// Checks Accept, Content-Type and the custom header map; each recorded Name: value
				// line must name a present header with an exactly equal value.
				if (requestHeadersEnd > -1 || requestHeadersStart > -1) {
					if (requestHeadersEnd > requestHeadersEnd - 1 && requestHeadersEnd - 1 > -1 && requestHeadersEnd <= lines.Length) {
						KeyValueMap<string, string> actualHeaders = new KeyValueMap<string, string>();
						if (!StringUtil.IsNullOrEmpty(this.acceptHeader)) {
							actualHeaders.Put("Accept", this.acceptHeader);
						}
						if (!StringUtil.IsNullOrEmpty(this.contentType)) {
							actualHeaders.Put("Content-Type", this.contentType);
						}
						IReadable headerNames = this.headers.GetKeys();
						while (headerNames.HasValue()) {
							string headerName = (string)headerNames.GetValueObject();
							actualHeaders.Put(headerName, (string)this.headers.Get(headerName));
						}
						// Each recorded line is split at its first colon, and the value is trimmed
						// before comparing.
						for (int i = requestHeadersStart - 1; i < requestHeadersEnd; i++) {
							string line = lines[i];
							string name = StringHelper.Substring(line, 0, line.IndexOf(":"));
							string expectedValue = StringHelper.Substring(line, line.IndexOf(":") + 1).Trim();
							if (actualHeaders.ContainsKey(name)) {
								if (!actualHeaders.Get(name).Equals(expectedValue)) {
									throw new WrappedException2("The request header (" + name + ") value does not match: \r\nExpected: " + expectedValue + "\r\nActual: " + actualHeaders.Get(name));
								}
							} else {
								throw new WrappedException2("The request header was not found in the request: " + name);
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the RequestHeaders are set properly.");
					}
				}
				// Each recorded request line is joined with CRLF unless the file holds byte data.
				// Example: RequestLines=3,4 reads lines[2] and lines[3].
				if (requestLinesEnd > -1 || requestLinesStart > -1) {
					hasRequestLines = true;
					if (requestLinesEnd > requestLinesStart - 1 && requestLinesStart - 1 > -1 && requestLinesEnd <= lines.Length) {
						for (int i = requestLinesStart - 1; i < requestLinesEnd; i++) {
							_ = expectedRequest.Append(lines[i]);
							if (!byteData) {
								_ = expectedRequest.Append("\r\n");
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the RequestLines are set properly.");
					}
				}
				// Recorded response headers are lower-cased and go into both responseHeaders and
				// the connection's received headers; a line without ": " fails the test.
				if (responseHeadersEnd > -1 || responseHeadersStart > -1) {
					if (responseHeadersEnd > responseHeadersStart - 1 && responseHeadersStart - 1 > -1 && responseHeadersEnd <= lines.Length) {
						for (int i = responseHeadersStart - 1; i < responseHeadersEnd; i++) {
							string line = lines[i];
							try {
								string name = StringHelper.Substring(line, 0, line.IndexOf(": "));
								string value = StringHelper.Substring(line, line.IndexOf(": ") + 2);
								this.responseHeaders.Put(name.ToLower(), value);
								this.connection.AddReceivedHeader(name.ToLower(), value);
							} catch (System.Exception) {
								throw new WrappedException2("There is a problem with the test. Please make sure the ResponseHeaders are specified properly.");
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the ResponseHeaders are set properly.");
					}
				}
				if (responseLinesEnd > -1 || responseLinesStart > -1) {
					if (responseLinesEnd > responseLinesStart - 1 && responseLinesStart - 1 > -1 && responseLinesEnd <= lines.Length) {
						for (int i = responseLinesStart - 1; i < responseLinesEnd; i++) {
							_ = responseContent.Append(lines[i]);
							if (!byteData) {
								_ = responseContent.Append("\r\n");
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the ResponseLines are set properly.");
					}
				}
				string expected = expectedRequest.ToString();
				// A request-lines block means the caller must have supplied a body, and a byte
				// body is decoded to text for comparison. url compares URL-decoded text, xml
				// compares parsed trees with CompareXml, text compares trimmed strings, and any
				// other type fails. Without ValidateRequest the type is xml.
				if (hasRequestLines) {
					if (StringUtil.IsNullOrEmpty(this.postData) && this.postDataBytes == null) {
						throw new WrappedException2("Component failed to submit postdata when postdata was expected.");
					}
					if (StringUtil.IsNullOrEmpty(this.postData) && this.postDataBytes != null) {
						this.postData = StringUtil.GetString(this.postDataBytes);
					}
					if (requestType.ToLower().Equals("url")) {
						expected = StringUtil.UrlDecode(expected.Trim());
						this.postData = StringUtil.UrlDecode(this.postData.Trim());
						requestType = "text";
					}
					if (requestType.ToLower().Equals("xml")) {
						XmlNavigator2 submittedXml = new XmlNavigator2();
						XmlNavigator2 expectedXml = new XmlNavigator2();
						submittedXml.SetConfig("ResolveXPathOnSet=false");
						expectedXml.SetConfig("ResolveXPathOnSet=false");
						submittedXml.Parse(this.postData);
						expectedXml.Parse(expected);
						submittedXml.MoveTo("/[1]");
						expectedXml.MoveTo("/[1]");
						this.CompareXml(submittedXml, expectedXml, caseSensitive, ignoreOrder);
					} else {
						if (requestType.ToLower().Equals("text")) {
							string submitted = null;
							if (encodeRequest) {
								if (this.postDataBytes != null) {
									submitted = StringUtil.ToBase64(this.postDataBytes);
								} else {
									submitted = StringUtil.UrlDecode(this.postData.Trim());
								}
							} else {
								submitted = StringUtil.GetString(this.postDataBytes, this.textEncoding);
								if (StringUtil.IsNullOrEmpty(submitted)) {
									submitted = this.postData.Trim();
								}
							}
							string compared = expected;
							// Byte-data expectations are compared untrimmed.
							if (!byteData) {
								compared = compared.Trim();
							}
							if (!compared.Equals(submitted)) {
								throw new WrappedException2("The submitted request text does not match the expected request text.\r\nSubmitted: " + submitted + ".\r\nExpected: " + expected.Trim());
							}
						} else {
							throw new WrappedException2("Unable to validate a request of type " + requestType + ". Only XML, JSON, NDJSON, URL and TEXT are currently supported.");
						}
					}
				}
				this.responseText = responseContent.ToString();
				// With EncodeResponse the recorded text is base64 and is decoded to raw bytes;
				// otherwise the text is encoded as UTF-8.
				if (encodeResponse) {
					this.responseBytes = StringUtil.FromBase64(this.responseText);
				} else {
					this.responseBytes = StringUtil.GetUtf8Bytes(this.responseText);
				}
				// The listener gets the sequence a live request produces: an optional status, the
				// body in chunks of at most 1024 bytes, then completion. Example: 2500 bytes
				// arrive as 1024, 1024 and 452.
				if (this.listener != null) {
					if (!StringUtil.IsNullOrEmpty(expectedStatus)) {
						this.listener.OnResponseStatus(this.responseHttpVersion, StringUtil.ParseInt(expectedStatus, 200), "");
					}
					int start = 0;
					int end = 0;
					while (end < this.responseBytes.Length) {
						start = end;
						end += ((end + 1024 < this.responseBytes.Length) ? 1024 : (this.responseBytes.Length - end));
						byte[] chunk = new byte[end - start];
						for (int i = 0; i < chunk.Length; i++) {
							chunk[i] = this.responseBytes[start + i];
						}
						this.listener.OnDataReceived(1, (long)(end - start), 10, chunk);
					}
					this.listener.OnRequestComplete(1);
				}
				// A recorded status is applied, and one not starting with 2 goes through
				// ThrowError without reading a connection body, so the recorded response text
				// feeds the error detail.
				if (!StringUtil.IsNullOrEmpty(expectedStatus)) {
					this.statusCode = StringUtil.ParseInt(expectedStatus, 200);
					if (!expectedStatus.StartsWith("2")) {
						string message = "HTTP protocol error: " + expectedStatus;
						this.ThrowError(message, false, null);
					}
				}
			} catch (ValidationException validationError) {
				throw validationError;
			} catch (System.Exception ex) {
				HttpRequester.ResetNextDataCounter();
				throw new MirorelException("Validate HTTP Request", ex.Message);
			}
		}
		/// <summary>
		/// Recursively compares the nodes both navigators point at. Names and prefixes follow the
		/// case flag, and child and attribute counts must be equal. Attributes are compared by
		/// position, with values always case-sensitive, and an expected text of * matches any text.
		/// For each child both navigators move to the same position; with ignoreOrder, a name
		/// mismatch moves the submitted side to its first child of the expected name, ignoring
		/// case. Positions are restored after each child.
		/// </summary>
		private void CompareXml(XmlNavigator2 submitted, XmlNavigator2 expected, bool caseSensitive, bool ignoreOrder)
		{
			if (!caseSensitive && !expected.GetNodeName().ToLower().Equals(submitted.GetNodeName().ToLower()) || (caseSensitive && !expected.GetNodeName().Equals(submitted.GetNodeName()))) {
				throw new WrappedException2("Element names do not match. Expected " + expected.GetNodeName() + " but found " + submitted.GetNodeName());
			}
			if (!caseSensitive && !expected.GetPrefix().ToLower().Equals(submitted.GetPrefix().ToLower()) || (caseSensitive && !expected.GetPrefix().Equals(submitted.GetPrefix()))) {
				throw new WrappedException2("Prefixes do not match. For element " + expected.GetNodeName() + " expected prefix " + expected.GetPrefix() + " but found " + submitted.GetPrefix());
			}
			if (expected.GetChildCount() != submitted.GetChildCount()) {
				throw new WrappedException2("Children count does not match for element " + expected.GetNodeName() + ".");
			}
			if (expected.GetAttributeCount() != submitted.GetAttributeCount()) {
				throw new WrappedException2("Attribute count does not match for element " + expected.GetNodeName() + ".");
			}
			for (int i = 0; i < expected.GetAttributeCount(); i++) {
				if (!caseSensitive && !expected.GetAttributeLocalName(i).ToLower().Equals(submitted.GetAttributeLocalName(i).ToLower()) || (caseSensitive && !expected.GetAttributeLocalName(i).Equals(submitted.GetAttributeLocalName(i)))) {
					throw new WrappedException2("Attributes do not match for element " + expected.GetNodeName() + ". Expected attribute named " + expected.GetAttributeLocalName(i) + " but instead found " + submitted.GetAttributeLocalName(i) + ".");
				}
				if (!caseSensitive && !expected.GetAttributePrefix(i).ToLower().Equals(submitted.GetAttributePrefix(i).ToLower()) || (caseSensitive && !expected.GetAttributePrefix(i).Equals(submitted.GetAttributePrefix(i)))) {
					throw new WrappedException2("Attribute prefixes do not match for element " + expected.GetNodeName() + " attribute " + expected.GetAttributeLocalName(i) + ". Expected prefix " + expected.GetAttributePrefix(i) + " but instead found " + submitted.GetAttributePrefix(i) + ".");
				}
				if (!expected.GetAttributeValue(i).Equals(submitted.GetAttributeValue(i))) {
					throw new WrappedException2("Attribute values do not match for element " + expected.GetNodeName() + " attribute " + expected.GetAttributeLocalName(i) + ". Expected value " + expected.GetAttributeValue(i) + " but instead found " + submitted.GetAttributeValue(i) + ".");
				}
			}
			if (!expected.GetText().Equals("*") && !expected.GetText().Equals(submitted.GetText())) {
				throw new WrappedException2("Element values do not match. Expected element " + expected.GetNodeName() + " to have value " + expected.GetText() + ", but instead found " + submitted.GetText() + ".");
			}
			for (int i = 0; i < expected.GetChildCount(); i++) {
				string expectedPath = expected.GetXPath();
				string submittedPath = submitted.GetXPath();
				expected.MoveTo(expectedPath + "/[" + (i + 1) + "]");
				// The submitted child count is read before moving into the child, for the
				// ignoreOrder search below.
				int childCount = submitted.GetChildCount();
				submitted.MoveTo(submittedPath + "/[" + (i + 1) + "]");
				if (ignoreOrder && !StringUtil.EqualsIgnoreCase(submitted.GetNodeName(), expected.GetNodeName())) {
					bool found = false;
					for (int j = 0; j < childCount; j++) {
						submitted.MoveTo(submittedPath + "/[" + (j + 1) + "]");
						if (StringUtil.EqualsIgnoreCase(submitted.GetNodeName(), expected.GetNodeName())) {
							found = true;
							break;
						}
					}
					if (!found) {
						throw new WrappedException2("Element name not found in submitted xml. Expected " + expected.GetNodeName() + " but could not find it.");
					}
				}
				this.CompareXml(submitted, expected, caseSensitive, ignoreOrder);
				expected.MoveTo(expectedPath);
				submitted.MoveTo(submittedPath);
			}
		}
		/// <summary>
		/// Produces the text of all form fields. Each field is CRLF, a Content-Disposition header
		/// (plus a base64 transfer-encoding header for byte values), a blank line, the value, CRLF
		/// and the boundary line. Callers place the result right after the leading boundary.
		/// </summary>
		private string BuildMultipartFields(PropertyMap fields)
		{
			TextBuilder builder = new TextBuilder();
			IReadable names = fields.GetKeys();
			while (names.HasValue()) {
				string name = (string)names.GetValueObject();
				object value = fields.Get(name);
				string partHeader = "Content-Disposition: form-data; name=\"" + name + "\"\r\n" + ((value is byte[]) ? "Content-Transfer-Encoding: base64\r\n" : "") + "\r\n";
				// Creates the boundary on the first field if needed, so boundaryBytes exists when
				// it is appended below.
				if (StringUtil.IsNullOrEmpty(this.boundary)) {
					this.CreateBoundary();
				}
				_ = builder.Append("\r\n");
				_ = builder.Append(partHeader);
				_ = builder.Append((value is byte[]) ? StringUtil.ToBase64((byte[])value) : ((string)value));
				_ = builder.Append("\r\n");
				_ = builder.Append(StringUtil.GetString(this.boundaryBytes, this.textEncoding));
			}
			return builder.ToString();
		}
		/// <summary>
		/// Removes the entry under the lock, then marks its connection disconnected and disposes it
		/// outside the lock, ignoring any exception. A null or unknown key does nothing, and
		/// requesters already holding that connection keep their reference.
		/// </summary>
		public static void RemoveCachedConnection(string key)
		{
			if (key != null) {
				if (HttpRequester.connectionCache.ContainsKey(key)) {
					HttpRequester.CachedConnection entry = null;
					lock (HttpRequester.connectionCache) {
						entry = HttpRequester.connectionCache.Get(key);
						HttpRequester.connectionCache.RemoveKey(key);
					}
					if (entry != null) {
						if (entry.connection != null) {
							try {
								entry.connection.SetConnected(false);
								entry.connection.Dispose();
								entry.connection = null;
							} catch (System.Exception) {
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Clears only this instance's link to the cache; the cache entry and its connection are
		/// left as they are.
		/// </summary>
		private void DetachFromCache()
		{
			this.cacheKey = null;
			this.connected = false;
			this.cachedConnection = null;
		}
		/// <summary>
		/// Joins fields as name=value with &amp;, URL-encoding string values and base64-encoding
		/// byte values; names are written unencoded. If encoding throws WrappedException2, the
		/// field is written as name= with no value.
		/// </summary>
		private static string BuildQueryString(PropertyMap fields)
		{
			TextBuilder builder = new TextBuilder();
			IReadable names = fields.GetKeys();
			while (names.HasValue()) {
				string name = (string)names.GetValueObject();
				object value = fields.Get(name);
				if (builder.Length > 0) {
					_ = builder.Append("&");
				}
				_ = builder.Append(name);
				_ = builder.Append("=");
				try {
					_ = builder.Append((value is byte[]) ? StringUtil.ToBase64((byte[])value) : StringUtil.UrlEncode((string)value));
				} catch (WrappedException2) {
				}
			}
			return builder.ToString();
		}
		/// <summary>
		/// Returns a new array of the requested length with the leading bytes copied; growing pads
		/// with zeros and shrinking truncates. Example: resizing 3 bytes to 5 gives those 3 plus
		/// two zero bytes.
		/// </summary>
		private byte[] Resize(byte[] source, int length)
		{
			byte[] array = new byte[length];
			int count = (length < source.Length) ? length : source.Length;
			for (int i = 0; i < count; i++) {
				array[i] = source[i];
			}
			return array;
		}
		/// <summary>
		/// Copies as many bytes as fit after offset and drops the rest; callers resize first so
		/// everything fits.
		/// </summary>
		private void CopyInto(byte[] source, byte[] target, int offset)
		{
			int count = target.Length - offset;
			count = ((count < source.Length) ? count : source.Length);
			for (int i = 0; i < count; i++) {
				target[offset + i] = source[i];
			}
		}
		/// <summary>
		/// Maps verbosity to the connection log level: 1 or less gives 0, 2 gives 1, 3 gives 2, 4
		/// and above 3.
		/// </summary>
		private static int ToLogLevel(int verbosity)
		{
			int result;
			if (verbosity <= 1) {
				result = 0;
			} else {
				if (verbosity == 2) {
					result = 1;
				} else {
					if (verbosity == 3) {
						result = 2;
					} else {
						result = 3;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Maps an auth-log level to logger verbosity: 0 or less gives 1, 1 gives 2, 2 gives 3,
		/// anything higher 4.
		/// </summary>
		private static int ToLoggerLevel(int level)
		{
			int result;
			if (level <= 0) {
				result = 1;
			} else {
				if (level == 1) {
					result = 2;
				} else {
					if (level == 2) {
						result = 3;
					} else {
						result = 4;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Process-wide cache of reusable connections keyed id:iterator, guarded by locking the map
		/// itself.
		/// </summary>
		private static KeyValueMap<string, HttpRequester.CachedConnection> connectionCache = new KeyValueMap<string, HttpRequester.CachedConnection>();
		/// <summary>
		/// Event sink installed on every connection a requester uses. Each callback forwards to the
		/// optional listener, then records status, cookies or certificate data on the owner.
		/// </summary>
		internal sealed class ConnectionEventForwarder : IHttpEventSink {
			private HttpRequester owner;
			public ConnectionEventForwarder(HttpRequester requester)
			{
				this.owner = requester;
			}
			/// <summary>
			/// The code and text stored here feed GetStatusLine and ThrowError.
			/// </summary>
			public void OnStatusReceived(int code, string text)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnStatusReceived(code, text);
				}
				this.owner.statusCode = code;
				this.owner.statusText = text;
				this.AfterEvent();
			}
			public void OnConnectionLog(string text, int code, string detail)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnConnectionLog(text, code, detail);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// A requester without a cached connection clears its cache fields when sending starts.
			/// </summary>
			public void OnSending(int code, string text)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnSending(code, text);
				}
				if (!this.owner.IsConnected()) {
					this.owner.DetachFromCache();
				}
			}
			public void OnRequestComplete(int direction)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnRequestComplete(direction);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// The error status overwrites the owner's status unless KeepErrorStatus returns true.
			/// </summary>
			public void OnErrorStatus(int code, string description)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnErrorStatus(code, description);
				}
				if (!StringUtil.KeepErrorStatus()) {
					this.owner.statusCode = code;
					this.owner.statusText = description;
				}
				this.AfterEvent();
			}
			public void OnHeaderReceived(string field, string value)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnHeaderReceived(field, value);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// When the owner's IsAuthenticated check passes, the redirect is accepted, and the
			/// headers and cookies gathered so far are dropped, so only the final response's values
			/// remain.
			/// </summary>
			public void OnRedirect(string location, bool[] accept)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnRedirect(location, accept);
				}
				if (this.owner.IsAuthenticated()) {
					accept[0] = true;
					this.owner.responseHeaders.Clear();
					this.owner.responseCookies.Clear();
				}
				this.AfterEvent();
			}
			/// <summary>
			/// Builds one string per cookie, e.g. abc; path=/; secure, stored under the cookie
			/// name. A second cookie with the same name turns the entry into an ObjectList3 holding
			/// both strings in arrival order.
			/// </summary>
			public void OnCookieSet(string name, string value, string expires, string domain, string path, bool secure)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnCookieSet(name, value, expires, domain, path, secure);
				}
				string cookie = value;
				if (!StringUtil.IsNullOrEmpty(expires)) {
					cookie = cookie + "; expires=" + expires;
				}
				if (!StringUtil.IsNullOrEmpty(domain)) {
					cookie = cookie + "; domain=" + domain;
				}
				if (!StringUtil.IsNullOrEmpty(path)) {
					cookie = cookie + "; path=" + path;
				}
				if (secure) {
					cookie += "; secure";
				}
				if (this.owner.responseCookies.ContainsKey(name)) {
					if (this.owner.responseCookies.Get(name) is ObjectList3) {
						((ObjectList3)this.owner.responseCookies.Get(name)).Add(cookie);
					} else {
						ObjectList3 values = new ObjectList3();
						values.Add((string)this.owner.responseCookies.Get(name));
						values.Add(cookie);
						this.owner.responseCookies.Remove(name);
						this.owner.responseCookies.Put(name, values);
					}
				} else {
					this.owner.responseCookies.Put(name, cookie);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// The version, code and text become the fields GetStatusLine reads.
			/// </summary>
			public void OnResponseStatus(string version, int code, string description)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnResponseStatus(version, code, description);
				}
				this.owner.responseHttpVersion = version;
				this.owner.statusCode = code;
				this.owner.statusText = description;
				this.AfterEvent();
			}
			public void OnRequestStarted(int direction)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnRequestStarted(direction);
				}
				this.AfterEvent();
			}
			public void OnDataReceived(int direction, long length, int percent, byte[] data)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnDataReceived(direction, length, percent, data);
				}
				this.AfterEvent();
			}
			public void OnMessage(string message)
			{
				if (this.owner.listener != null) {
					this.owner.listener.OnMessage(message);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// The certificate check runs first, and its result seeds accept[0]; if it throws,
			/// accept keeps its incoming value. The listener is called afterwards and can still
			/// change the decision.
			/// </summary>
			public void OnContentReceived(byte[] certificate, string subject, string issuer, string status, bool[] accept)
			{
				try {
					accept[0] = ResultBase.CheckCertificate(this.owner.sslServerCert, this.owner.logFile, certificate, accept[0]);
				} catch (System.Exception) {
				}
				if (this.owner.listener != null) {
					this.owner.listener.OnContentReceived(certificate, subject, issuer, status, accept);
				}
				this.owner.serverCertificate = certificate;
				this.owner.responseContentType = issuer;
				this.owner.responseFileName = subject;
				this.AfterEvent();
			}
			private void AfterEvent()
			{
			}
			/// <summary>
			/// Writes only Kerberos-type auth messages, and only when a log file is configured, at
			/// the level mapped by ToLoggerLevel.
			/// </summary>
			public void OnAuthLog(int level, string message, string logType)
			{
				if (!StringUtil.IsNullOrEmpty(this.owner.logFile)) {
					if (logType != null) {
						if (StringHelper.EqualsIgnoreCase(logType, "Kerberos")) {
							if (!StringUtil.IsNullOrEmpty(this.owner.connectionId)) {
								Logger.Get(this.owner.logFile).LogFormat(HttpRequester.ToLoggerLevel(level), "[Connection: {0}]\t{1}", new string[] {
									this.owner.connectionId,
									message
								});
							} else {
								Logger.Get(this.owner.logFile).Log(HttpRequester.ToLoggerLevel(level), message);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Cache entry wrapping a shared connection with an idle timer. The timer is refreshed on
		/// creation and whenever a requester reuses the entry.
		/// </summary>
		internal sealed class CachedConnection {
			private System.DateTime lastUsed;
			private long expiryMinutes = 20L;
			public HttpConnection connection;
			public CachedConnection(HttpConnection http)
			{
				this.connection = http;
				this.Touch();
			}
			/// <summary>
			/// Expired after more than 20 minutes without a Touch, e.g. 21 minutes after the last
			/// reuse; RemoveCachedConnections purges such entries.
			/// </summary>
			public bool IsExpired()
			{
				return (System.DateTime.Now - this.lastUsed).TotalMinutes > (double)this.expiryMinutes;
			}
			public void Touch()
			{
				this.lastUsed = System.DateTime.Now;
			}
		}
	}
}
