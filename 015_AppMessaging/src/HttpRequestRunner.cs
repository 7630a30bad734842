using System;
using System.IO;
using System.Text;

namespace App.Messaging {
	internal partial class HttpRequestRunner {
		#region Constructors

		/// <summary>
		/// Passes the config's GetVerifyCertificates value as the pooled flag, so that setting
		/// decides whether AcquireConnection demands a pool key.
		/// </summary>
		public HttpRequestRunner(HttpRequestConfig config) : this(config, config.GetVerifyCertificates()) { }

		/// <summary>
		/// The event sink is created first because InitValues attaches it to every connection this
		/// runner acquires. The request id is taken once here and tags every log line of this
		/// runner's requests.
		/// </summary>
		public HttpRequestRunner(HttpRequestConfig config, bool pooled) {
			eventSink = new ConnectionEventSink(this);

			this.config = config;
			this.pooled = pooled;
			requestId = NextRequestId();
		}

		#endregion

		#region Members

		/// <summary>
		/// Process-wide counter behind NextRequestId; it is only read and changed under
		/// requestCounterLock.
		/// </summary>
		private static int requestCounter = 0;
		private static object requestCounterLock = new object();
		/// <summary>
		/// Shared by every runner: the number of NextData hops RunTestCase makes in the replay file
		/// before reading a record. It goes up by one per chained record and falls back to 0 when
		/// the file changes, a record has no NextData link, or replay fails.
		/// </summary>
		private static int nextDataCount = 0;
		/// <summary>
		/// Last replay file path seen by SetCommonProperties; a different path resets nextDataCount
		/// so that replay restarts at the file's first record.
		/// </summary>
		private static string lastTestPath = "";
		private static byte[] redactedNotice = null;

		private const int RetryableErrorCode = 163;

		/// <summary>
		/// The pooled connection and the HTTP object attached to it are both non-null only between
		/// InitValues and ReleaseConnection. EnsureConnection takes a null http to mean that setup
		/// must run again.
		/// </summary>
		private PooledConnection3 connection;
		private HttpConnection http;
		private ConnectionEventSink eventSink;
		private IHttpEventSink listener;
		private string requestBody;
		private byte[] requestBodyBytes;
		private bool redactRequest;
		private string boundary;
		private byte[] boundaryBytes;
		/// <summary>
		/// Nullable so that EnsureConnection can tell a flag absent from the config apart from
		/// false; HandleData and WriteValidationRecord treat only true as hiding.
		/// </summary>
		private bool? hideRequest;
		private bool? hideResponse;
		private string requestId;
		private string connectionId;
		/// <summary>
		/// Created only when verbosity is 3 or more, and used by HandleData and
		/// HandleRequestComplete under the same verbosity condition with a log file set.
		/// </summary>
		private LogBuffer requestLog;
		private LogBuffer responseLog;
		private bool pooled;
		private HttpRequestConfig config;
		private int statusCode;
		private byte[] receivedContent;
		private string errorText;
		private ErrorResponseParser errorParser;
		private bool parseErrors;
		/// <summary>
		/// Error that SendRequest throws once the send returns. It is set from a configured retry
		/// status code, from the error parser's status error on 400 or more, or from a parsed error
		/// body.
		/// </summary>
		private ValidationException pendingError;
		/// <summary>
		/// Set when HandleRequestStarted sees the request side begin. The failure path in
		/// SendRequest logs the request line itself only while this is still false, so the line is
		/// not logged twice.
		/// </summary>
		private bool requestLogged;
		/// <summary>
		/// Cleared at the start of each call and set after an AdapterException, so that
		/// ReleaseConnection drops the connection instead of returning it to the pool.
		/// </summary>
		private bool invalidateConnection;

		private string charset = "utf-8";
		private byte[] fileParts = new byte[0];
		private PropertyMap formFields = new PropertyMap();
		private string statusText = "";
		private string httpVersion = "1.1";
		private PropertyMap cookies = new PropertyMap();
		private PropertyMap responseHeaders = new PropertyMap();
		private string responseMimeType = "";
		private string responseCharset = "";

		#endregion

		#region Methods

		/// <summary>
		/// Interrupts the transfer in progress; between requests http is null and the call does
		/// nothing.
		/// </summary>
		public void Abort() {
			if (http != null) {
				http.Interrupt();
			}
		}

		/// <summary>
		/// Each verb passes its lower-case name to DoRequest; SendRequest matches it
		/// case-insensitively to choose how the body is built and which send call is used.
		/// </summary>
		public void Get() {
			DoRequest("get");
		}

		public void Post() {
			DoRequest("post");
		}

		public void Put() {
			DoRequest("put");
		}

		public void Patch() {
			DoRequest("patch");
		}

		public void Delete() {
			DoRequest("delete");
		}

		public void Head() {
			DoRequest("head");
		}

		/// <summary>
		/// Sends a multipart POST made of the form fields plus any file parts added by AddFile or
		/// AppendFilePart.
		/// </summary>
		public void Upload() {
			DoRequest("upload");
		}

		/// <summary>
		/// A method name other than the built-in ones gets no method or body set in SendRequest and
		/// is dispatched through the Post call.
		/// </summary>
		public void Execute(string method) {
			DoRequest(method);
		}

		/// <summary>
		/// Reads the whole file into memory and adds it as a multipart file part. Any failure while
		/// opening, reading or appending surfaces as the same generic message, and an error on
		/// close is ignored.
		/// </summary>
		public void AddFile(string paramName, string filePath) {
			FileContentStream stream = null;

			try {
				stream = new FileContentStream(filePath);
				byte[] buffer = StringUtil.ReadAll((ByteStream2)stream);

				AppendFilePart(paramName, filePath, buffer);
			} catch (Exception) {
				throw new WrappedException2("Unable to open the file.");
			} finally {
				try {
					if (stream != null)
						stream.Close();
				} catch (Exception) {
				}
			}
		}

		/// <summary>
		/// Appends one part to fileParts: CRLF, the Content-Disposition and Content-Type headers, a
		/// blank line, the raw bytes, CRLF, then "--" plus the boundary. For parameter "doc", file
		/// "a.txt" and boundary B the part reads CRLF Content-Disposition: form-data; name="doc";
		/// filename="a.txt" CRLF Content-Type: application/octet-stream CRLF CRLF bytes CRLF --B.
		/// BuildUploadBody later puts the opening delimiter in front and "--" after the last one.
		/// </summary>
		public void AppendFilePart(string paramName, string fileName, byte[] buffer) {
			string paramName2 = paramName;
			string temp = "Content-Disposition: form-data; name=\"" + paramName2 + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n";

			int prevSize = fileParts.Length;

			// The boundary is created on first use and then kept for the runner's life, so every
			// part and the Content-Type header share it.
			if (StringUtil.IsNullOrEmpty(boundary)) {
				CreateBoundary();
			}

			// The header text is encoded with the current charset, while the file bytes are copied
			// unchanged.
			byte[] temp1 = StringUtil.GetBytes(temp, charset);

			// Each step grows the array by exactly the bytes it is about to add; Resize keeps the
			// old contents at the front, so the new bytes land at prevSize.
			fileParts = Resize(fileParts, fileParts.Length + temp1.Length + 2);
			fileParts[prevSize] = 13; // '\r'
			fileParts[prevSize + 1] = 10; // '\n'

			CopyInto(temp1, fileParts, prevSize + 2);

			byte[] temp2 = buffer;
			prevSize = fileParts.Length;
			fileParts = Resize(fileParts, fileParts.Length + temp2.Length);
			CopyInto(temp2, fileParts, prevSize);

			prevSize = fileParts.Length;

			fileParts = Resize(fileParts, fileParts.Length + boundaryBytes.Length + 2);
			fileParts[prevSize] = 13; // '\r'
			fileParts[prevSize + 1] = 10; // '\n'
			CopyInto(boundaryBytes, fileParts, prevSize + 2);
		}

		/// <summary>
		/// Strings and byte arrays share one map; a key set again replaces its earlier value.
		/// UrlEncode and BuildMultipartFields send byte values base64-encoded.
		/// </summary>
		public void SetFormField(string key, string value) {
			formFields.Put(key, value);
		}

		public void SetFormFile(string key, byte[] buf) {
			formFields.Put(key, buf);
		}

		/// <summary>
		/// Sends a configuration command to a freshly set up connection and returns its result. The
		/// URL and content type are applied first, and the connection is released afterwards even
		/// when the command throws.
		/// </summary>
		public string ExecuteCommand(string command) {
			string result = null;

			try {
				invalidateConnection = false;
				EnsureConnection();

				http.SetUrl(config.GetUrl());
				http.SetContentType(config.GetContentType());

				result = http.Config(command);
			} finally {
				listener = null;
				ReleaseConnection();
			}

			return result;
		}

		/// <summary>
		/// Nulling http before ReleaseConnection still hands the connection back, and it forces the
		/// next request to run InitValues again.
		/// </summary>
		public void Reset() {
			listener = null;
			http = null;
			ReleaseConnection();
		}

		public PropertyMap GetCookies() {
			return cookies;
		}

		/// <summary>
		/// Keys are lower-case header names filled in by the event sink; a repeated header is held
		/// as one comma-joined value.
		/// </summary>
		public PropertyMap GetResponseHeaders() {
			return responseHeaders;
		}

		public string GetResponseMimeType() {
			return responseMimeType;
		}

		public string GetResponseCharset() {
			return responseCharset;
		}

		/// <summary>
		/// Returns null when no content-type header arrived or when its stored value is not a
		/// string.
		/// </summary>
		public string GetContentTypeHeader() {
			object val = responseHeaders.Get("content-type");

			if (val is string) {
				return (string)val;
			}

			return null;
		}

		/// <summary>
		/// Rebuilds the line from values the event sink stored: version "1.1", code 404 and text
		/// "Not Found" give "HTTP/1.1 404 Not Found". Before any response the defaults give
		/// "HTTP/1.1 0 ".
		/// </summary>
		public string GetStatusLine() {
			int intStatusCode = 999;
			StringBuilder val = new StringBuilder();

			val.Append("HTTP/");
			val.Append(httpVersion);
			val.Append(" ");
			intStatusCode = statusCode;
			val.Append(intStatusCode);
			val.Append(" ");
			val.Append(statusText);

			return val.ToString();
		}

		public int GetStatusCode() {
			return statusCode;
		}

		/// <summary>
		/// With no explicit body, the form fields stand in as key=value pairs joined by "&amp;",
		/// for example a=1&amp;b=2. Otherwise the stored body is returned as it is.
		/// </summary>
		public string GetRequestBody() {
			if (requestBody == null || requestBody.Equals("")) {
				if (formFields.Size() > 0) {
					return UrlEncode(formFields);
				}
			}

			return requestBody;
		}

		public void SetRequestBody(string requestBody) {
			this.requestBody = requestBody;

			if (!StringUtil.IsNullOrEmpty(requestBody) && requestBody.StartsWith("file://")) {
				FileContentStream fileStream = null;
				try {
					fileStream = new FileContentStream(StringHelper.Substring(requestBody, "file://".Length));
					SetBodyBytes(StringUtil.ReadAll(fileStream));
				} catch (Exception e) {
					throw new WrappedException2(e);
				} finally {
					this.requestBody = "";
					try {
						if (fileStream != null)
							fileStream.Close();
					} catch (Exception) {
					}
				}
			}
		}

		/// <summary>
		/// Bytes set here take precedence over the string body, both when sending and during replay
		/// validation.
		/// </summary>
		public void SetBodyBytes(byte[] requestBody) {
			requestBodyBytes = requestBody;
		}

		/// <summary>
		/// The listener receives every event-sink callback. It is cleared after each request, so it
		/// must be set again before the next one.
		/// </summary>
		public void SetEventListener(IHttpEventSink listener) {
			this.listener = listener;
		}

		public bool IsPooled() {
			return pooled;
		}

		/// <summary>
		/// Makes the next replay start from the first record of the test file.
		/// </summary>
		public static void ResetNextDataCount() {
			nextDataCount = 0;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Maps the auth scheme name, compared without regard to case, to the numeric value the
		/// HTTP object takes: basic 0, digest 1, none 3, ntlm 4, negotiate 5. An unknown or empty
		/// name leaves the scheme unchanged. Kerberos settings go through Config with their values
		/// in quotes, and the user and password are set only when non-empty.
		/// </summary>
		private void SetAuthProperties(HttpRequestConfig Values) {
			if (!StringUtil.IsNullOrEmpty(Values.GetAuthScheme())) {
				if (StringUtil.EqualsIgnoreCase(Values.GetAuthScheme(), "basic")) {
					http.SetAuthScheme(0);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetAuthScheme(), "digest")) {
					http.SetAuthScheme(1);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetAuthScheme(), "none")) {
					http.SetAuthScheme(3);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetAuthScheme(), "ntlm")) {
					http.SetAuthScheme(4);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetAuthScheme(), "negotiate")) {
					http.SetAuthScheme(5);

					// The KDC is applied only for negotiate, whereas the SPN, token and keytab
					// below are applied whatever the scheme.
					if (!StringUtil.IsNullOrEmpty(Values.GetKerberosKdc())) {
						http.Config("KerberosKDC=" + Values.GetKerberosKdc());
					}
				}
			}

			if (!StringUtil.IsNullOrEmpty(Values.GetKerberosSpn())) {
				http.Config("KerberosSPN=\"" + Values.GetKerberosSpn() + "\"");
			}

			if (!StringUtil.IsNullOrEmpty(Values.GetKerberosToken())) {
				http.Config("KerberosToken=\"" + Values.GetKerberosToken() + "\"");
			}

			if (!StringUtil.IsNullOrEmpty(Values.GetKerberosKeytabFile())) {
				http.Config("KerberosKeytabFile=\"" + Values.GetKerberosKeytabFile() + "\"");
			}

			if (!StringUtil.IsNullOrEmpty(Values.GetUserName())) {
				http.SetUser(Values.GetUserName());
			}

			if (!StringUtil.IsNullOrEmpty(Values.GetPassword())) {
				http.SetPassword(Values.GetPassword());
			}
		}

		/// <summary>
		/// Hidden header names are recorded for MaskText at any verbosity; everything else here
		/// runs only when verbosity is 0 or more.
		/// </summary>
		private void SetLoggingProperties(HttpRequestConfig Values) {
			hiddenHeaderNames = Values.GetHiddenHeaderNames();

			if (Values.GetVerbosity() > -1) {
				connectionId = Values.GetConnectionId();

				// Verbosity is translated by ToLogLevel, so a verbosity of 3 becomes LogLevel=2.
				http.Config("LogLevel=" + ToLogLevel(Values.GetVerbosity()));

				if (redactedNotice == null) {
					redactedNotice = StringUtil.GetUtf8Bytes("Request may contain sensitive data and has been redacted.");
				}

				hideRequest = Values.GetHidingRequest();
				hideResponse = Values.GetHidingResponse();

				if (Values.GetVerbosity() >= 3) {
					requestLog = new LogBuffer();
					responseLog = new LogBuffer();
					// A gzip, compress or deflate encoding in the config or the Content-encoding
					// header makes the request buffer log as hex. The response buffer keeps its
					// default mode and is logged as Latin-1 text.
					requestLog.encodingMode = IsCompressed(Values.GetContentEncoding()) || IsCompressed(Values.GetHeader("Content-encoding")) ? "BinaryHex" : null;

					StringBuilder val = new StringBuilder();

					// The prefixes are built once per setup. With connection id "c1" and request
					// id 7 the request prefix is "[Connection: c1]", a tab and "[Request: 7] ";
					// without a connection id it is just "[Request: 7] ".
					if (!StringUtil.IsNullOrEmpty(connectionId)) {
						val.Append("[Connection: ").Append(connectionId).Append("]\t");
					}

					string val2 = val.ToString();
					StringBuilder val3 = new StringBuilder();

					val3.Append(val2).Append("[Request: ").Append(requestId).Append("] ");

					requestLog.prefixBytes = StringUtil.GetUtf8Bytes(val3.ToString());

					StringBuilder val4 = new StringBuilder();

					val4.Append(val2).Append("[Response: ").Append(requestId).Append("] ");
					responseLog.prefixBytes = StringUtil.GetUtf8Bytes(val4.ToString());
				}
			}
		}

		/// <summary>
		/// Each extra line is passed to Config in list order.
		/// </summary>
		private void SetOtherOptions(HttpRequestConfig Values) {
			if (Values.GetExtraLines() != null) {
				foreach (string option in Values.GetExtraLines()) {
					http.Config(option);
				}
			}

			// Only an exact, case-sensitive "UsePlatformHTTPClient=true" entry also turns
			// keep-alive on, after all the extra lines have been applied.
			if (Values.GetExtraLines() != null && Values.GetExtraLines().Contains("UsePlatformHTTPClient=true")) {
				http.Config("KeepAlive=True");
			}
		}

		/// <summary>
		/// A connection whose call raised an AdapterException is invalidated, and any other is
		/// returned for reuse. Both fields are cleared so that the next request goes through
		/// EnsureConnection and InitValues.
		/// </summary>
		private void ReleaseConnection() {
			if (connection != null) {
				ConnectionPoolManager manager = ConnectionPoolManager.GetInstance();

				if (invalidateConnection) {
					manager.Invalidate(connection);
				} else {
					manager.ReturnConnection(connection);
				}

				http = null;
				connection = null;
			}
		}

		/// <summary>
		/// Proxy settings are applied only when a proxy server is given and proxy auto-detection is
		/// not "true" in any case; an empty auto value counts as false.
		/// </summary>
		private void SetProxyProperties(HttpRequestConfig Values) {
			string tempString = Values.GetProxyAuto();

			if (StringUtil.IsNullOrEmpty(tempString)) {
				tempString = "false";
			} else {
				tempString = tempString.ToLower();
			}

			if (!StringUtil.IsNullOrEmpty(Values.GetProxyServer()) && !tempString.Equals("true")) {
				http.SetProxy(Values.GetProxyServer(), Values.GetProxyPort());

				// Proxy auth names map like the server auth names, with "proprietary" as 2; an
				// unknown name leaves the scheme unchanged.
				if (!StringUtil.IsNullOrEmpty(Values.GetProxyAuthScheme())) {
					if (StringUtil.EqualsIgnoreCase(Values.GetProxyAuthScheme(), "basic")) {
						http.SetProxyAuthScheme(0);
					} else if (StringUtil.EqualsIgnoreCase(Values.GetProxyAuthScheme(), "digest")) {
						http.SetProxyAuthScheme(1);
					} else if (StringUtil.EqualsIgnoreCase(Values.GetProxyAuthScheme(), "proprietary")) {
						http.SetProxyAuthScheme(2);
					} else if (StringUtil.EqualsIgnoreCase(Values.GetProxyAuthScheme(), "none")) {
						http.SetProxyAuthScheme(3);
					} else if (StringUtil.EqualsIgnoreCase(Values.GetProxyAuthScheme(), "ntlm")) {
						http.SetProxyAuthScheme(4);
					} else if (StringUtil.EqualsIgnoreCase(Values.GetProxyAuthScheme(), "negotiate")) {
						http.SetProxyAuthScheme(5);
					}
				}

				if (!StringUtil.IsNullOrEmpty(Values.GetProxyUser())) {
					http.SetProxyUser(Values.GetProxyUser());
				}

				if (!StringUtil.IsNullOrEmpty(Values.GetProxyPassword())) {
					http.SetProxyPassword(Values.GetProxyPassword());
				}

				if (!StringUtil.IsNullOrEmpty(Values.GetProxyAuthToken())) {
					http.Config("ProxyAuthorization=" + Values.GetProxyAuthToken());
				}

				// An unknown or empty SSL type leaves the proxy SSL setting as it was.
				if (StringUtil.EqualsIgnoreCase(Values.GetProxySslType(), "auto")) {
					http.SetProxySslType(0);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetProxySslType(), "always")) {
					http.SetProxySslType(1);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetProxySslType(), "never")) {
					http.SetProxySslType(2);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetProxySslType(), "tunnel")) {
					http.SetProxySslType(3);
				}

				if (!StringUtil.IsNullOrEmpty(Values.GetProxyExceptions())) {
					http.Config("ProxyExceptionsList=" + Values.GetProxyExceptions());
				}
			}
		}

		/// <summary>
		/// With no firewall server nothing is touched. Otherwise the firewall settings are reset
		/// before the new ones are applied, and the password is set only together with a user.
		/// </summary>
		private void SetFirewallProperties(HttpRequestConfig Values) {
			if (!StringUtil.IsNullOrEmpty(Values.GetFirewallServer())) {
				http.ResetFirewall();
				http.SetFirewallServer(Values.GetFirewallServer());
				http.SetFirewallPort(Values.GetFirewallPort());

				if (!StringUtil.IsNullOrEmpty(Values.GetFirewallUser())) {
					http.SetFirewallUser(Values.GetFirewallUser());
					http.SetFirewallPassword(Values.GetFirewallPassword());
				}

				if (StringUtil.EqualsIgnoreCase(Values.GetFirewallType(), "none")) {
					http.SetFirewallType(0);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetFirewallType(), "tunnel")) {
					http.SetFirewallType(1);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetFirewallType(), "socks4")) {
					http.SetFirewallType(2);
				} else if (StringUtil.EqualsIgnoreCase(Values.GetFirewallType(), "socks5")) {
					http.SetFirewallType(3);
				}
			}
		}

		/// <summary>
		/// Switching to a different replay file resets the shared record counter, while the same
		/// file keeps stepping through its records.
		/// </summary>
		private void SetCommonProperties(HttpRequestConfig Values) {
			if (!StringUtil.IsNullOrEmpty(Values.GetPostData())) {
				if (!Values.GetPostData().Equals(lastTestPath)) {
					ResetNextDataCount();
				}

				lastTestPath = Values.GetPostData();
			}

			// The charset is always overwritten here, even with an empty value.
			charset = Values.GetCharset();
		}

		/// <summary>
		/// A client certificate is set only when a store is named; the password defaults to empty
		/// and the subject to "*". A store type that parses to -1 stops setup with an error, which
		/// InitValues rewraps.
		/// </summary>
		private void SetClientCertProperties(HttpRequestConfig Values) {
			if (Values.GetLocalHost() != null) {
				http.SetLocalHost(Values.GetLocalHost());
			}

			if (!StringUtil.IsNullOrEmpty(Values.GetSslClientCert())) {
				int intCertType = StringUtil.ParseCertStoreType(Values.GetSslClientCertType());
				string certStoreName = Values.GetSslClientCert();
				string certStorePassword = StringUtil.IsNullOrEmpty(Values.GetSslClientCertPassword()) ? "" : Values.GetSslClientCertPassword();
				string certSubject = StringUtil.IsNullOrEmpty(Values.GetSslClientCertSubject()) ? "*" : Values.GetSslClientCertSubject();

				if (intCertType == -1) {
					throw new WrappedException2("The SSLClientCertType value '" + Values.GetSslClientCertType() + "' is invalid.");
				}

				http.SetClientCertificate(intCertType, certStoreName, certStorePassword, certSubject);
			}

			// Controls whether HandleData masks the logged request body through MaskText.
			redactRequest = Values.GetEncodeSensitivePostData();
		}

		/// <summary>
		/// The pool signature combines the URL, the pool key, the certificate store and the
		/// subject, so requests that differ in any of these do not share a connection. A pooled
		/// runner with no pool key fails before anything is acquired.
		/// </summary>
		private PooledConnection3 AcquireConnection(HttpRequestConfig Values) {
			string poolKey = Values.GetConnectionPoolKey();
			string certStoreName = Values.GetSslClientCert();
			string certSubject = Values.GetSslClientCertSubject();
			string signature = ConnectionPoolManager.BuildPoolKey(Values.GetUrl(), poolKey, certStoreName, certSubject);

			if (pooled && StringUtil.IsNullOrEmpty(poolKey)) {
				throw new MirorelException("500", "Unable to retrieve a connection from the pool. The connection pool key is not set.");
			}

			return ConnectionPoolManager.GetInstance().Acquire(signature, pooled);
		}

		/// <summary>
		/// Baseline settings applied on every setup, before the config-specific ones. The 60-second
		/// timeout is overridden right after in InitValues, and follow-redirects is set again for
		/// each request in SendRequest. When the config has no user agent, a built-in one is sent.
		/// </summary>
		private void SetHTTPProperties(HttpRequestConfig Values) {
			http.SetTransferLimit(0L);
			http.Config("SynchronizeEvents=false");
			http.Config("InBufferSize=" + Values.GetResponseBufferSize());
			http.Config("SSLIncludeCertChain=True");
			http.Config("SeparateHTTPErrors=True");

			if (StringUtil.IsNullOrEmpty(Values.GetUserAgent()))
				http.Config("UserAgent=EvdeFen Data Provider Engine - www.provider.example - Accepts: gzip");
			else
				http.Config("UserAgent=" + Values.GetUserAgent());

			http.Config("HTTPVersion=1.1");
			http.SetAllowCompression(true);
			http.SetFollowRedirects(1);
			http.SetTimeout(60);
			http.Config("AllowNTLMFallback=True");
		}

		/// <summary>
		/// Order matters: the connection must be acquired and the sink attached before any setter
		/// runs, and the config timeout comes after SetHTTPProperties so that it wins over the
		/// default of 60. Proxy, firewall and extra options are applied only to a connection that
		/// is not already alive, so a reused live connection keeps the values it had. Any failure
		/// is rethrown as a WrappedException2 that carries just the message.
		/// </summary>
		private void InitValues(HttpRequestConfig Values) {
			try {
				connection = AcquireConnection(Values);
				http = connection.AttachRequest(eventSink);

				SetHTTPProperties(Values);
				SetClientCertProperties(Values);
				SetAuthProperties(Values);
				SetLoggingProperties(Values);
				SetCommonProperties(Values);

				http.SetTimeout(Values.GetTimeout());

				if (!connection.IsAlive()) {
					SetProxyProperties(Values);
					SetFirewallProperties(Values);
					SetOtherOptions(Values);
				}
			} catch (Exception e) {
				throw new WrappedException2(StringUtil.GetExceptionMessage(e));
			}
		}

		/// <summary>
		/// Runs setup only when no HTTP object is attached. The config charset and hiding flags are
		/// read before InitValues and applied after it, so a configured hiding flag takes effect
		/// even when verbosity is below 0 and SetLoggingProperties skipped it.
		/// </summary>
		private void EnsureConnection() {
			if (http == null) {
				string configCharset = config.GetCharset();
				bool? hideRequestValue = config.GetHidingRequest();
				bool? hideResponseValue = config.GetHidingResponse();

				InitValues(config);

				if (!StringUtil.IsNullOrEmpty(configCharset)) {
					charset = configCharset;
				}

				if (hideRequestValue.HasValue) {
					hideRequest = hideRequestValue.Value;
				}

				if (hideResponseValue.HasValue) {
					hideResponse = hideResponseValue.Value;
				}
			}
		}

		/// <summary>
		/// Times the whole send, replay included, and logs the elapsed milliseconds at level 2 when
		/// a log file is set; if the send throws, nothing is logged. Either way, the listener is
		/// cleared and the connection released.
		/// </summary>
		private void DoRequest(string method) {
			try {
				long lngRequestStart = Clock.CurrentTimeMillis();

				invalidateConnection = false;

				SendRequest(method);

				long lngRequestEnd = Clock.CurrentTimeMillis();

				if (!StringUtil.IsNullOrEmpty(config.GetLogFile())) {
					if (!StringUtil.IsNullOrEmpty(connectionId)) {
						Logger.Get(config.GetLogFile()).LogFormat(2, "[Connection: {0}]\t[Response: {1}] Request completed in {2} ms.", new string[] { connectionId, requestId, "" + (lngRequestEnd - lngRequestStart) });
					} else {
						Logger.Get(config.GetLogFile()).LogFormat(2, "[Response: {0}] Request completed in {1} ms.", new string[] { requestId, "" + (lngRequestEnd - lngRequestStart) });
					}
				}
			} finally {
				listener = null;
				ReleaseConnection();
			}
		}

		/// <summary>
		/// A non-empty post-data path in the config selects replay: the connection is set up, but
		/// no request goes out and the recorded record decides the status, headers and body.
		/// Otherwise the request is built and sent.
		/// </summary>
		private void SendRequest(string method) {
			if (!StringUtil.IsNullOrEmpty(config.GetPostData())) {
				string testPath = config.GetPostData();
				InitValues(config);
				requestLogged = false;
				RunTestCase(method, testPath);

				// Errors gathered by the handlers during replay are raised here, and the pending
				// error is thrown ahead of any parsed error text.
				if (pendingError != null) {
					throw pendingError;
				}

				if (!StringUtil.IsNullOrEmpty(errorText)) {
					ThrowRequestError(new MirorelException("CoreException", errorText));
				}
			} else {
				// New maps for each request, so headers and cookies from an earlier response on
				// this runner do not carry over.
				cookies = new PropertyMap();
				responseHeaders = new PropertyMap();
				requestLogged = false;

				EnsureConnection();

				// Host and scheme come from the parsed URL and are set before the URL itself; a
				// URL the Uri constructor rejects throws here, before anything is sent.
				SetHostFromUrl(config.GetUrl());
				http.SetUrl(config.GetUrl());
				http.SetHttpVersion(config.GetHttpVersion());
				http.SetTransferLimit(config.GetBufferLimit());

				if (!StringUtil.IsNullOrEmpty(config.GetIfModifiedSince())) {
					http.SetIfModifiedSince(config.GetIfModifiedSince());
				}
				if (config.GetRequestBody() != null) {
					http.SetUploadStream((Stream)config.GetRequestBody());
				}

				// The per-request follow-redirects setting replaces the default from
				// SetHTTPProperties, and OnRedirect checks the resulting value.
				if (config.GetFollowRedirects()) {
					http.SetFollowRedirects(1);
				} else {
					http.SetFollowRedirects(0);
				}

				if (!StringUtil.IsNullOrEmpty(config.GetAuthentication())) {
					http.SetAuthorization(config.GetAuthentication());
				}

				if (!StringUtil.IsNullOrEmpty(config.GetReferer())) {
					http.SetReferer(config.GetReferer());
				}

				// The config's GetMethod value is what goes into the Accept header.
				if (!StringUtil.IsNullOrEmpty(config.GetMethod())) {
					http.SetAccept(config.GetMethod());
				}

				if (!StringUtil.IsNullOrEmpty(config.GetContentType())) {
					http.SetContentType(config.GetContentType());
				}

				// Every configured cookie is copied by name onto the request.
				if (config.GetCookies() != null) {
					IReadable keys = config.GetCookies().GetKeys();
					while (keys.HasValue()) {
						string key = (string)keys.GetValueObject();
						http.SetCookie(key, config.GetCookies().Get(key));
					}
				}

				// Header lines end in CRLF, and the last two characters are cut so the header
				// block has no trailing line break. With no headers, an empty string is set
				// explicitly.
				if (config.GetHeaders() != null && config.GetHeaders().Size() > 0) {
					string headers = BuildHeaderLines();
					http.SetOtherHeaders(StringHelper.Substring(headers, 0, headers.Length - 2));
				} else {
					http.SetOtherHeaders("");
				}

				byte[] body = requestBodyBytes;
				if (body == null) {
					body = StringUtil.GetBytes(requestBody, charset);
				}

				// PATCH, PUT and DELETE send the body as given, with the method name upper-cased.
				if (StringUtil.EqualsIgnoreCase(method, "patch") || StringUtil.EqualsIgnoreCase(method, "put") || StringUtil.EqualsIgnoreCase(method, "delete")) {
					http.SetMethod(method.ToUpper());
					http.SetPostData(body);
				} else if (StringUtil.EqualsIgnoreCase(method, "get")) {
					// For GET a configured local file is passed along, and any body is still
					// attached.
					if (!StringUtil.IsNullOrEmpty(config.GetLocalFile())) {
						http.SetLocalFile(config.GetLocalFile());
					}

					http.SetMethod("GET");
					http.SetPostData(body);
				} else if (StringHelper.EqualsIgnoreCase(method, "post")) {
					// Content encoding defaults to "URL". With "querystring" the form fields are
					// appended to the URL and the call becomes a GET, so a URL ending in /items
					// with fields a=1 and b=2 becomes /items?a=1&b=2. Otherwise an empty body is
					// replaced by the form fields, in multipart or url-encoded form depending on
					// the encoding.
					string encodedType = StringUtil.DefaultIfEmpty(config.GetContentEncoding(), "URL");

					if (StringHelper.EqualsIgnoreCase(encodedType, "querystring")) {
						http.SetUrl(config.GetUrl() + "?" + UrlEncode(formFields));
						http.SetMethod("GET");
					} else {
						if (body == null || body.Length == 0) {
							body = BuildPostBody(encodedType);
						}

						http.SetMethod("POST");
						http.SetPostData(body);
					}
				} else if (StringHelper.EqualsIgnoreCase(method, "upload")) {
					// Upload always builds the multipart body and discards any explicit body.
					body = BuildUploadBody();
					http.SetMethod("POST");
					http.SetPostData(body);
				}

				// GET, HEAD and PUT have their own calls; POST, PATCH, DELETE, upload and any
				// other name go through Post, with the method set above.
				try {
					if (StringHelper.EqualsIgnoreCase(method, "get")) {
						http.Get(http.GetUrl());
					} else if (StringHelper.EqualsIgnoreCase(method, "head")) {
						http.Head(http.GetUrl());
					} else if (StringHelper.EqualsIgnoreCase(method, "put")) {
						http.Put(http.GetUrl());
					} else {
						http.Post(http.GetUrl());
					}
				} catch (Exception j) {
					// An AdapterException marks the connection for invalidation, so
					// ReleaseConnection drops it from the pool instead of reusing it.
					if (j is AdapterException) {
						invalidateConnection = true;
					}

					// Logs the failed request line, with sensitive values masked, only if
					// HandleRequestStarted never logged it.
					if (!requestLogged && !StringUtil.IsNullOrEmpty(config.GetLogFile())) {
						string loggingRequestText = MaskRequestText(http.GetUrl());

						if (!StringUtil.IsNullOrEmpty(connectionId)) {
							Logger.Get(config.GetLogFile()).LogFormat(2, "[Connection: {0}]\t[Request: {1}] {2} {3}. Error: {4}", new string[] { connectionId, requestId, http.GetMethod().ToUpper(), loggingRequestText, StringUtil.GetExceptionMessage(j) });
						} else {
							Logger.Get(config.GetLogFile()).LogFormat(2, "[Request: {0}] {1} {2}. Error: {3}", new string[] { requestId, http.GetMethod().ToUpper(), loggingRequestText, StringUtil.GetExceptionMessage(j) });
						}
					}

					if (listener != null) {
						listener.OnRequestComplete(1);
					}

					// Runs completion handling so that logs are flushed and any parsed error text
					// is captured before the code decides what to throw.
					HandleRequestComplete(1);

					if (pendingError != null) {
						throw pendingError;
					}

					// ThrowRequestError always throws. When it stores error text, the finally
					// block below sees that text and throws a MirorelException, which replaces the
					// exception in flight.
					ThrowRequestError(j);
				} finally {
					// This also runs after a successful send, so error text that
					// HandleRequestComplete captured from an error body turns the call into a
					// failure.
					if (!StringUtil.IsNullOrEmpty(errorText)) {
						throw new MirorelException("CoreException", errorText);
					}
				}
			}
		}

		private void SetHostFromUrl(string url) {
			Uri uri = new Uri(url);

			http.SetUrlServer(uri.Host);
			http.SetUrlScheme(uri.Scheme);
		}

		private string MaskRequestText(string requestString) {
			return MaskText(requestString, false);
		}

		/// <summary>
		/// Masks the values of the configured hidden header names in the text, using the content
		/// type of the current request; getUnencoded is passed through to
		/// StringUtil.MaskSensitiveValues.
		/// </summary>
		private string MaskText(string requestString, bool getUnencoded) {
			ItemList<string> hiddenNames = new ItemList<string>();

			hiddenNames.AddAll(hiddenHeaderNames);

			return StringUtil.MaskSensitiveValues(hiddenNames, requestString, http.GetContentType(), getUnencoded);
		}

		/// <summary>
		/// The boundary embeds the current tick count. boundaryBytes holds "--" plus the boundary,
		/// encoded with the charset in force when it is created.
		/// </summary>
		private void CreateBoundary() {
			boundary = "####MelmeTro.IHttpService." + Convert.ToString(DateTime.Now.Ticks) + ".MelmeTro.IHttpService####";
			boundaryBytes = StringUtil.GetBytes("--" + boundary, charset);
		}

		/// <summary>
		/// Reads the replay file, finds the record for this call, checks the request against it,
		/// then plays the record's status, headers and body through the handlers a live response
		/// uses. A record is a line of "|"-separated directives followed by the sections those
		/// directives point to by 1-based line ranges.
		/// </summary>
		private void RunTestCase(string method, string testPath) {
			string testCaseResult = StringUtil.ReadFile(testPath, "utf-8");
			string testNL = "\r\n";

			// A text file keeps CRLF if it appears anywhere, otherwise falls back to LF; a file
			// with no line break at all leaves the separator empty, so no directives are read.
			// Byte-mode files always split on CRLF.
			if (!config.GetPostDataIsBytes() && testCaseResult.IndexOf("\r\n") <= -1) {
				if (testCaseResult.IndexOf("\n") > -1) {
					testNL = "\n";
				} else {
					testNL = "";
				}
			}

			string validateRequest = "xml";
			int headersStart = -1;
			int headersEnd = -1;
			int requestStart = -1;
			int requestEnd = -1;
			int responseHeadersStart = -1;
			int responseHeadersEnd = -1;
			int responseStart = -1;
			int responseEnd = -1;
			string testStatusCode = "";
			string validateURL = "";
			string validateHTTPMethod = "";
			bool caseSensitive = true;
			bool ignoreOrder = false;
			bool encodeRequest = false;
			bool encodeResponse = false;

			string[] lines = StringUtil.Split(testCaseResult, false, testNL, false);

			try {
				if (testNL.Length > 0) {
					int i = 0;
					int j = 0;

					string[] lineValues = null;

					while (true) {
						if (i >= lines.Length) {
							throw new WrappedException2("The working line: " + i + " is greater than file lines.");
						}

						lineValues = StringUtil.Split(lines[i], "|");

						for (int k = 0; k < lineValues.Length; k++) {
							// "%7C" in a directive stands for a literal "|", which
							// WriteValidationRecord escapes this way in ValidateURL.
							lineValues[k] = StringUtil.Replace(lineValues[k], "%7C", "|");
						}

						// Stops at the record to use: when no hops are wanted, when enough have
						// been made, or when the current line has no NextData to follow.
						if (nextDataCount <= 0 || j == nextDataCount || !lines[i].ToLower().Contains("nextdata=")) {
							break;
						}

						foreach (string lineValue in lineValues) {
							if (lineValue.Trim().ToLower().StartsWith("nextdata=")) {
								i = StringUtil.ParseInt(StringHelper.Substring(lineValue.Trim(), 9)) - 1;
								j++;
								break;
							}
						}
					}

					// The counter advances only when the chosen record links on to another one;
					// otherwise it returns to 0, so the next call starts over at the first record.
					if (j == nextDataCount && lines[i].ToLower().Contains("nextdata=")) {
						nextDataCount++;
					} else {
						ResetNextDataCount();
					}

					// Directive names are matched without regard to case after trimming. Range
					// directives take "start,end" as 1-based inclusive line numbers and stay at -1
					// when the value has no comma after its first character. Unknown directives
					// are ignored.
					for (int m = 0; m < lineValues.Length; m++) {
						lineValues[m] = lineValues[m].Trim();

						if (lineValues[m].ToLower().StartsWith("requestheaders=")) {
							lineValues[m] = lineValues[m].Substring(15);

							if (lineValues[m].IndexOf(",") > 0 && lineValues[m].IndexOf(",") < lineValues[m].Length) {
								headersStart = StringUtil.ParseInt(lineValues[m].Substring(0, lineValues[m].IndexOf(",")));
								headersEnd = StringUtil.ParseInt(lineValues[m].Substring(lineValues[m].IndexOf(",") + 1));
							}
						} else if (lineValues[m].ToLower().StartsWith("requestlines=")) {
							lineValues[m] = lineValues[m].Substring(13);

							if (lineValues[m].IndexOf(",") > 0 && lineValues[m].IndexOf(",") < lineValues[m].Length) {
								requestStart = StringUtil.ParseInt(lineValues[m].Substring(0, lineValues[m].IndexOf(",")));
								requestEnd = StringUtil.ParseInt(lineValues[m].Substring(lineValues[m].IndexOf(",") + 1));
							}
						} else if (lineValues[m].ToLower().StartsWith("responselines=")) {
							lineValues[m] = lineValues[m].Substring(14);

							if (lineValues[m].IndexOf(",") > 0 && lineValues[m].IndexOf(",") < lineValues[m].Length) {
								responseStart = StringUtil.ParseInt(lineValues[m].Substring(0, lineValues[m].IndexOf(",")));
								responseEnd = StringUtil.ParseInt(lineValues[m].Substring(lineValues[m].IndexOf(",") + 1));
							}
						} else if (lineValues[m].ToLower().StartsWith("responseheaders=")) {
							lineValues[m] = lineValues[m].Substring(16);

							if (lineValues[m].IndexOf(",") > 0 && lineValues[m].IndexOf(",") < lineValues[m].Length) {
								responseHeadersStart = StringUtil.ParseInt(lineValues[m].Substring(0, lineValues[m].IndexOf(",")));
								responseHeadersEnd = StringUtil.ParseInt(lineValues[m].Substring(lineValues[m].IndexOf(",") + 1));
							}
						} else if (lineValues[m].ToLower().StartsWith("validaterequest=")) {
							validateRequest = lineValues[m].Substring(16);
						} else if (lineValues[m].ToLower().Equals("caseinsensitive")) {
							caseSensitive = false;
						} else if (lineValues[m].ToLower().Equals("ignoreorder")) {
							ignoreOrder = true;
						} else if (lineValues[m].ToLower().Equals("encoderequest")) {
							encodeRequest = true;
						} else if (lineValues[m].ToLower().Equals("encoderesponse")) {
							encodeResponse = true;
						} else if (lineValues[m].ToLower().StartsWith("statuscode=")) {
							testStatusCode = lineValues[m].Substring(11);
						} else if (lineValues[m].ToLower().StartsWith("validateurl=")) {
							validateURL = lineValues[m].Substring(12);
						} else if (lineValues[m].ToLower().StartsWith("validatehttpmethod=")) {
							validateHTTPMethod = lineValues[m].Substring(19);
						}
					}
				}

				StringBuilder sbRequest = new StringBuilder();
				StringBuilder sbResponse = new StringBuilder();
				bool doValidateRequest = false;

				// The URL check compares the part before "?" after URL-decoding both sides, then
				// compares the query pairs. The counts must match, and each decoded expected pair
				// must appear among the submitted ones in any order, so an expected ?b=2&a=1
				// accepts a submitted ?a=1&b=2.
				if (!StringUtil.IsNullOrEmpty(validateURL)) {
					ItemList2<string> submittedPairs = new ItemList2<string>();
					ItemList2<string> expectedPairs = new ItemList2<string>();
					string url = validateURL;
					string messageURL = config.GetUrl();

					if (validateURL.IndexOf('?') > 0 && validateURL.Length > validateURL.IndexOf('?')) {
						expectedPairs = StringUtil.ToItemList2(StringUtil.Split(StringHelper.Substring(validateURL, validateURL.IndexOf('?') + 1), "&"));

						for (int l = 0; l < expectedPairs.Size(); l++) {
							if (!StringUtil.IsNullOrEmpty(expectedPairs.Get(l))) {
								expectedPairs.Set(StringUtil.UrlDecode((string)expectedPairs[l]), l);
							} else {
								expectedPairs.RemoveAt(l);
							}
						}

						url = StringHelper.Substring(validateURL, 0, validateURL.IndexOf('?'));
					}
					if (messageURL.IndexOf('?') > 0 && messageURL.Length > messageURL.IndexOf('?')) {
						submittedPairs = StringUtil.ToItemList2(StringUtil.Split(StringHelper.Substring(messageURL, messageURL.IndexOf('?') + 1), "&"));

						for (int l = 0; l < submittedPairs.Size(); l++) {
							if (!StringUtil.IsNullOrEmpty(submittedPairs.Get(l))) {
								submittedPairs.Set(StringUtil.UrlDecode((string)submittedPairs[l]), l);
							} else {
								submittedPairs.RemoveAt(l);
							}
						}

						messageURL = StringHelper.Substring(messageURL, 0, messageURL.IndexOf('?'));
					}

					if (!StringUtil.UrlDecode(messageURL).Equals(StringUtil.UrlDecode(url))) {
						throw new WrappedException2("The submitted url does not match the expected url.\r\nSubmitted " + config.GetUrl() + ".\r\nExpected " + validateURL + ".\r\nLines: " + requestStart + "-" + responseStart);
					}

					if (submittedPairs.Size() != expectedPairs.Size()) {
						throw new WrappedException2("The number of submitted parameters does not match the expected parameters.\r\nSubmitted " + config.GetUrl() + ".\r\nExpected " + validateURL + ".\r\nLines: " + requestStart + "-" + responseStart);
					}

					StringBuilder sbMessageURL = new StringBuilder();
					for (int n = 0; n < expectedPairs.Size(); n++) {
						if (!submittedPairs.Contains(expectedPairs.Get(n))) {
							sbMessageURL.Append((sbMessageURL.Length > 0 ? "&" : "") + expectedPairs.Get(n));
						}
					}

					if (sbMessageURL.Length > 0) {
						throw new WrappedException2("The submitted parameters do not match the expected parameters.\r\nMissing parameters include " + sbMessageURL.ToString() + ".\r\nLines: " + requestStart + "-" + responseStart);
					}
				}

				// The expected method is compared, without regard to case, with the verb this
				// runner was called with.
				if (!StringUtil.IsNullOrEmpty(validateHTTPMethod) && !StringHelper.EqualsIgnoreCase(validateHTTPMethod, method)) {
					throw new WrappedException2("The submitted method does not match the expected method. Submitted " + method + ". Expected " + validateHTTPMethod + ".\r\nLines: " + requestStart + "-" + responseStart);
				}

				// Only headers that are both listed in the record and sent by the config are
				// compared, so an expected header the config did not send is not reported. The
				// expected value is trimmed; the sent value is compared as it is.
				if (headersStart > -1 || headersEnd > -1) {
					if (headersEnd > headersEnd - 1 && headersEnd - 1 > -1 && headersEnd <= lines.Length) {
						KeyValueMap<string, string> sentHeaders = new KeyValueMap<string, string>();
						IReadable keys = config.GetHeaders().GetKeys();
						while (keys.HasValue()) {
							string sDataLocation = (string)keys.GetValueObject();
							sentHeaders.Put(sDataLocation, (string)config.GetHeaders().Get(sDataLocation));
						}

						for (int num = headersStart - 1; num < headersEnd; num++) {
							string headerLine = lines[num];
							string headerLineKey = StringHelper.Substring(headerLine, 0, headerLine.IndexOf(":"));
							string headerLineValue = StringHelper.Substring(headerLine, headerLine.IndexOf(":") + 1).Trim();

							if (sentHeaders.ContainsKey(headerLineKey) && !sentHeaders.Get(headerLineKey).Equals(headerLineValue)) {
								throw new WrappedException2("The request header (" + headerLineKey + ") value does not match: \r\nExpected: " + headerLineValue + "\r\nActual: " + sentHeaders.Get(headerLineKey));
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the RequestHeaders are set properly.");
					}
				}

				if (requestEnd > -1 || requestStart > -1) {
					doValidateRequest = true;
					if (requestEnd > requestStart - 1 && requestStart - 1 > -1 && requestEnd <= lines.Length) {
						for (int num1 = requestStart - 1; num1 < requestEnd; num1++) {
							sbRequest.Append(lines[num1]);
							if (!config.GetPostDataIsBytes()) {
								sbRequest.Append("\r\n");
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the RequestLines are set properly.");
					}
				}

				// Recorded response headers have the form "Name: value". Set-Cookie lines are also
				// recorded as cookies, split at the first "=" into name and value. Every header is
				// handed to the HTTP object under a lower-cased name, and a malformed line stops
				// replay with a generic message.
				if (responseHeadersEnd > -1 || responseHeadersStart > -1) {
					if (responseHeadersEnd > responseHeadersStart - 1 && responseHeadersStart - 1 > -1 && responseHeadersEnd <= lines.Length) {
						for (int num2 = responseHeadersStart - 1; num2 < responseHeadersEnd; num2++) {
							string line = lines[num2];
							try {
								string key = StringHelper.Substring(line, 0, line.IndexOf(": "));
								string value = StringHelper.Substring(line, line.IndexOf(": ") + 2);

								if (StringUtil.EqualsIgnoreCase(key, "Set-Cookie")) {
									int equals = value.IndexOf("=");
									string cookieName = StringHelper.Substring(value, 0, equals);

									AddCookie(cookieName, StringHelper.Substring(value, equals + 1), null, null, null, false);
								}

								http.AddReceivedHeader(key.ToLower(), value);
							} catch (Exception) {
								throw new WrappedException2("There is a problem with the test. Please make sure the ResponseHeaders are specified properly.");
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the ResponseHeaders are set properly.");
					}
				}

				// Setting the status and running HandleRequestStarted before the body is fed in
				// matters. That call applies the retry codes and, for a status of 400 or more,
				// creates the error parser that HandleData then feeds with the body.
				if (!StringUtil.IsNullOrEmpty(testStatusCode)) {
					statusCode = StringUtil.ParseInt(testStatusCode, 200);

					HandleRequestStarted(1);
				}

				if (responseEnd > -1 || responseStart > -1) {
					if (responseEnd > responseStart - 1 && responseStart - 1 > -1 && responseEnd <= lines.Length) {
						for (int num3 = responseStart - 1; num3 < responseEnd; num3++) {
							sbResponse.Append(lines[num3]);

							if (!config.GetPostDataIsBytes()) {
								sbResponse.Append("\r\n");
							}
						}
					} else {
						throw new WrappedException2("There is a problem with the test. Please make sure the ResponseLines are set properly.");
					}
				}

				string requestString = sbRequest.ToString();

				// Request validation requires a body; when there is no string body, the bytes are
				// turned into one.
				if (doValidateRequest) {
					if (StringUtil.IsNullOrEmpty(requestBody) && requestBodyBytes == null) {
						throw new WrappedException2("Component failed to submit postdata when postdata was expected.");
					}

					if (StringUtil.IsNullOrEmpty(requestBody) && requestBodyBytes != null) {
						requestBody = StringUtil.GetString(requestBodyBytes);
					}

					// URL mode trims and URL-decodes both sides and then compares them as text.
					if (validateRequest.ToLower().Equals("url")) {
						requestString = StringUtil.UrlDecode(requestString.Trim());
						requestBody = StringUtil.UrlDecode(requestBody.Trim());
						validateRequest = "text";
					}

					// XML mode parses both documents and compares them from their first element
					// down through CompareXml, adding the record's line numbers to any mismatch
					// message.
					if (validateRequest.ToLower().Equals("xml")) {
						XmlNavigator2 systemData = new XmlNavigator2();
						XmlNavigator2 testData = new XmlNavigator2();

						systemData.SetConfig("ResolveXPathOnSet=false");
						testData.SetConfig("ResolveXPathOnSet=false");

						systemData.Parse(requestBody);
						testData.Parse(requestString);

						systemData.MoveTo("/[1]");
						testData.MoveTo("/[1]");

						try {
							CompareXml(systemData, testData, caseSensitive, ignoreOrder);
						} catch (MirorelException compareError) {
							throw new MirorelException("", compareError.GetMessage() + " Lines: " + requestStart + "-" + responseStart + ".");
						}
					} else if (validateRequest.ToLower().Equals("text")) {
						// With EncodeRequest the body bytes are compared in base64, or the
						// trimmed, URL-decoded string body is used when there are no bytes.
						// Otherwise the bytes decoded with the charset are used, falling back to
						// the trimmed string body when that gives nothing. Case sensitivity
						// follows the CaseInsensitive directive.
						string messageBody = null;

						if (encodeRequest) {
							if (requestBodyBytes != null) {
								messageBody = StringUtil.ToBase64(requestBodyBytes);
							} else {
								messageBody = StringUtil.UrlDecode(requestBody.Trim());
							}
						} else {
							messageBody = StringUtil.GetString(requestBodyBytes, charset);

							if (StringUtil.IsNullOrEmpty(messageBody)) {
								messageBody = requestBody.Trim();
							}
						}

						string requestStringTrimmed = requestString;

						if (!config.GetPostDataIsBytes()) {
							requestStringTrimmed = requestStringTrimmed.Trim();
						}

						if (!(caseSensitive && requestStringTrimmed.Equals(messageBody)
							|| !caseSensitive && StringUtil.EqualsIgnoreCase(requestStringTrimmed, messageBody))) {
							throw new WrappedException2("The submitted request text does not match the expected request text.\r\nSubmitted: " + messageBody + ".\r\nExpected: " + requestString.Trim());
						}
					} else {
						// Any other ValidateRequest value fails the replay.
						throw new WrappedException2("Unable to validate a request of type " + validateRequest + ". Only XML, JSON, NDJSON, URL and TEXT are currently supported.");
					}
				}

				// The recorded body is base64-decoded when EncodeResponse is set; otherwise it is
				// taken as UTF-8 text.
				string responseString = sbResponse.ToString();

				byte[] buffer;
				if (encodeResponse) {
					buffer = StringUtil.FromBase64(responseString);
				} else {
					buffer = StringUtil.GetUtf8Bytes(responseString);
				}

				int intPosition = 0;

				// Feeds the body in chunks of at most 1024 bytes: a 2500-byte body goes out as
				// 1024, 1024 and 452 bytes. An empty body sends no chunk at all.
				for (int responseBytePtr = 0; responseBytePtr < buffer.Length; ) {
					intPosition = responseBytePtr;

					responseBytePtr += responseBytePtr + 1024 < buffer.Length ? 1024 : buffer.Length - responseBytePtr;

					byte[] readToEnd = new byte[responseBytePtr - intPosition];

					for (int k5 = 0; k5 < readToEnd.Length; k5++) {
						readToEnd[k5] = buffer[intPosition + k5];
					}

					HandleData(1, readToEnd);

					if (listener != null) {
						// The listener receives each chunk's size and a fixed percent value of 10.
						listener.OnDataReceived(1, (long)(responseBytePtr - intPosition), 10, readToEnd);
					}
				}

				// Completion runs after the last chunk, so the error parser has seen the whole
				// body before its text is read.
				HandleRequestComplete(1);

				if (listener != null) {
					listener.OnRequestComplete(1);
				}
			} catch (ValidationException e) {
				throw e;
			} catch (Exception e) {
				ResetNextDataCount();

				throw new MirorelException("Validate HTTP Request", e.Message);
			}
		}

		/// <summary>
		/// Compares the current elements of the two navigators: names and prefixes (case per
		/// caseSensitive), then child and attribute counts, then each attribute by position (names
		/// and prefixes per caseSensitive, values exactly), then the text, where an expected "*"
		/// accepts any value. It then recurses into each child by position and moves both
		/// navigators back afterwards, so the caller's position is unchanged.
		/// </summary>
		private void CompareXml(XmlNavigator2 systemData, XmlNavigator2 testData, bool caseSensitive, bool ignoreOrder) {
			if (!caseSensitive && !testData.GetNodeName().ToLower().Equals(systemData.GetNodeName().ToLower())
				|| caseSensitive && !testData.GetNodeName().Equals(systemData.GetNodeName())) {
				throw new WrappedException2("Element names do not match. Expected " + testData.GetNodeName() + " but found " + systemData.GetNodeName());
			}

			if (!caseSensitive && !testData.GetPrefix().ToLower().Equals(systemData.GetPrefix().ToLower())
				|| caseSensitive && !testData.GetPrefix().Equals(systemData.GetPrefix())) {
				throw new WrappedException2("Prefixes do not match. For element " + testData.GetNodeName() + " expected prefix " + testData.GetPrefix() + " but found " + systemData.GetPrefix());
			}

			if (testData.GetChildCount() != systemData.GetChildCount()) {
				throw new WrappedException2("Children count does not match for element " + testData.GetNodeName() + ".");
			}

			if (testData.GetAttributeCount() != systemData.GetAttributeCount()) {
				throw new WrappedException2("Attribute count does not match for element " + testData.GetNodeName() + ".");
			}

			for (int q = 0; q < testData.GetAttributeCount(); q++) {
				if (caseSensitive && !testData.GetAttributeLocalName(q).Equals(systemData.GetAttributeLocalName(q))
					|| !caseSensitive && !testData.GetAttributeLocalName(q).ToLower().Equals(systemData.GetAttributeLocalName(q).ToLower())) {
					throw new WrappedException2("Attributes do not match for element " + testData.GetNodeName() + ". Expected attribute named " + testData.GetAttributeLocalName(q) + " but instead found " + systemData.GetAttributeLocalName(q) + ".");
				}

				if (caseSensitive && !testData.GetAttributePrefix(q).Equals(systemData.GetAttributePrefix(q))
					|| !caseSensitive && !testData.GetAttributePrefix(q).ToLower().Equals(systemData.GetAttributePrefix(q).ToLower())) {
					throw new WrappedException2("Attribute prefixes do not match for element " + testData.GetNodeName() + " attribute " + testData.GetAttributeLocalName(q) + ". Expected prefix " + testData.GetAttributePrefix(q) + " but instead found " + systemData.GetAttributePrefix(q) + ".");
				}

				if (!testData.GetAttributeValue(q).Equals(systemData.GetAttributeValue(q))) {
					throw new WrappedException2("Attribute values do not match for element " + testData.GetNodeName() + " attribute " + testData.GetAttributeLocalName(q) + ". Expected value " + testData.GetAttributeValue(q) + " but instead found " + systemData.GetAttributeValue(q) + ".");
				}
			}

			if (!testData.GetText().Equals("*") && !testData.GetText().Equals(systemData.GetText())) {
				throw new WrappedException2("Element values do not match. Expected element " + testData.GetNodeName() + " to have value " + testData.GetText() + ", but instead found " + systemData.GetText() + ".");
			}

			for (int r = 0; r < testData.GetChildCount(); r++) {
				string strTestOriginal = testData.GetXPath();
				string strSystemOriginal = systemData.GetXPath();
				testData.MoveTo(strTestOriginal + "/[" + (r + 1) + "]");
				// The child count is read while still on the parent, because the sibling search
				// below needs it after the move down.
				int intSystemCount = systemData.GetChildCount();
				systemData.MoveTo(strSystemOriginal + "/[" + (r + 1) + "]");

				// With ignoreOrder, a child whose name differs (ignoring case) is swapped for the
				// first submitted sibling of that name, so several same-named siblings are always
				// matched against the first of them. Without ignoreOrder, children must appear in
				// the same order.
				if (ignoreOrder && !StringUtil.EqualsIgnoreCase(systemData.GetNodeName(), testData.GetNodeName())) {
					bool found = false;
					for (int s = 0; s < intSystemCount; s++) {
						systemData.MoveTo(strSystemOriginal + "/[" + (s + 1) + "]");

						if (StringUtil.EqualsIgnoreCase(systemData.GetNodeName(), testData.GetNodeName())) {
							found = true;
							break;
						}
					}

					if (!found) {
						throw new WrappedException2("Element name not found in submitted xml. Expected " + testData.GetNodeName() + " but could not find it.");
					}
				}

				CompareXml(systemData, testData, caseSensitive, ignoreOrder);
				testData.MoveTo(strTestOriginal);
				systemData.MoveTo(strSystemOriginal);
			}
		}

		/// <summary>
		/// Each field becomes CRLF, its Content-Disposition header, a base64 transfer-encoding
		/// header for byte values, a blank line, the value, CRLF and the delimiter. With boundary B
		/// and field a="x" that gives CRLF Content-Disposition: form-data; name="a" CRLF CRLF x
		/// CRLF --B.
		/// </summary>
		private string BuildMultipartFields(PropertyMap values) {
			StringBuilder sb = new StringBuilder();

			IReadable keys = values.GetKeys();
			while (keys.HasValue()) {
				string sDataLocation = (string)keys.GetValueObject();
				object objValue = values.Get(sDataLocation);

				string temp1 = "Content-Disposition: form-data; name=\"" + sDataLocation + "\"\r\n" + (objValue is byte[] ? "Content-Transfer-Encoding: base64\r\n" : "") + "\r\n";

				if (StringUtil.IsNullOrEmpty(boundary)) {
					CreateBoundary();
				}

				sb.Append("\r\n");
				sb.Append(temp1);
				sb.Append(objValue is byte[] ? StringUtil.ToBase64((byte[])objValue) : (string)objValue);
				sb.Append("\r\n");
				// The delimiter bytes are decoded back with the charset so they can join the text
				// built here.
				sb.Append(StringUtil.GetString(boundaryBytes, charset));
			}

			return sb.ToString();
		}

		/// <summary>
		/// A multipart body starts with the delimiter, then the fields, then "--" to close it, and
		/// it sets the multipart Content-Type with the boundary. Otherwise the fields are
		/// url-encoded, and the form Content-Type is set only when no content type is set yet.
		/// </summary>
		private byte[] BuildPostBody(string encodedType) {
			byte[] val = null;

			if (StringUtil.EqualsIgnoreCase(encodedType, "multipartformdata")) {
				// in multipart form data, the properties are not encoded.
				if (StringUtil.IsNullOrEmpty(boundary)) {
					CreateBoundary();
				}
				val = new byte[0];
				int prevSize = boundaryBytes.Length;
				val = Resize(val, prevSize);
				CopyInto(boundaryBytes, val, 0);
				if (formFields != null && formFields.Size() > 0) {
					// add other parameters.
					byte[] temp = StringUtil.GetBytes(BuildMultipartFields(formFields), charset);
					prevSize = val.Length;
					val = Resize(val, val.Length + temp.Length);
					CopyInto(temp, val, prevSize);
				}

				prevSize = val.Length;
				val = Resize(val, prevSize + 2);
				// Two hyphen bytes after the last delimiter turn it into the closing delimiter.
				CopyInto(new byte[] { 45, 45 }, val, prevSize);
				http.SetContentType("multipart/form-data; boundary=\"" + boundary + "\"");
			} else {
				// in x-www-form-urlencoded, the properties ARE encoded.
				val = StringUtil.GetBytes(UrlEncode(formFields), charset);
				if (StringUtil.IsNullOrEmpty(http.GetContentType()))
					http.SetContentType("application/x-www-form-urlencoded");
			}

			return val;
		}

		/// <summary>
		/// Same layout as the multipart post body, with the file parts from AppendFilePart placed
		/// after the fields and before the closing "--"; the Content-Type is always overwritten.
		/// With no fields and no files the body is just the delimiter followed by "--".
		/// </summary>
		private byte[] BuildUploadBody() {
			if (StringUtil.IsNullOrEmpty(boundary)) {
				CreateBoundary();
			}
			http.SetContentType("multipart/form-data; boundary=\"" + boundary + "\"");
			byte[] val = new byte[0];
			int prevSize = boundaryBytes.Length;
			val = Resize(val, prevSize);
			CopyInto(boundaryBytes, val, 0);
			if (formFields != null && formFields.Size() > 0) {
				// add other parameters.
				byte[] temp = StringUtil.GetBytes(BuildMultipartFields(formFields), charset);
				prevSize = val.Length;
				val = Resize(val, val.Length + temp.Length);
				CopyInto(temp, val, prevSize);
			}

			if (fileParts != null && fileParts.Length != 0) {
				prevSize = val.Length;
				val = Resize(val, val.Length + fileParts.Length);
				CopyInto(fileParts, val, prevSize);
			}

			prevSize = val.Length;
			val = Resize(val, prevSize + 2);
			CopyInto(new byte[] { 45, 45 }, val, prevSize);
			return val;
		}

		/// <summary>
		/// Each header becomes "name: value" plus CRLF, and an empty value is written as two double
		/// quotes.
		/// </summary>
		private string BuildHeaderLines() {
			StringBuilder sb = new StringBuilder();

			IReadable keys = config.GetHeaders().GetKeys();
			while (keys.HasValue()) {
				string sDataLocation = (string)keys.GetValueObject();
				string headerValue = (string)config.GetHeaders().Get(sDataLocation);

				sb.Append(sDataLocation);
				sb.Append(": ");

				if (StringUtil.IsNullOrEmpty(headerValue)) {
					sb.Append("\"\"");
				} else {
					sb.Append(headerValue);
				}

				sb.Append("\r\n");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Buffers log bytes and flushes when a message no longer fits. With an 8192-byte buffer
		/// holding 8000 bytes, a 300-byte message flushes the 8000 and starts a fresh buffer at
		/// position 300. A message of 8192 bytes or more is written out directly, without the
		/// prefix, after any pending data has been flushed.
		/// </summary>
		private void AppendLog(LogBuffer tempBuffer, byte[] newMessagePart) {
			int intMessageSize = newMessagePart.Length;

			if (tempBuffer.dataBuffer.Length - tempBuffer.writePosition < intMessageSize) {
				if (tempBuffer.writePosition > 0) {
					tempBuffer.Flush(config.GetVerbosity(), config.GetLogFile());
				}

				tempBuffer.writePosition = 0;
				tempBuffer.dataBuffer = new byte[tempBuffer.dataBuffer.Length];

				if (intMessageSize < tempBuffer.dataBuffer.Length) {
					Array.Copy(newMessagePart, 0, tempBuffer.dataBuffer, 0, intMessageSize);
					tempBuffer.writePosition += intMessageSize;
				} else {
					tempBuffer.FlushBytes(config.GetVerbosity(), config.GetLogFile(), newMessagePart);
				}
			} else {
				Array.Copy(newMessagePart, 0, tempBuffer.dataBuffer, tempBuffer.writePosition, intMessageSize);
				tempBuffer.writePosition += intMessageSize;
			}
		}

		/// <summary>
		/// Direction 0 is the outgoing request and 1 the incoming response. For a response it
		/// records the sent and received headers and the sent body for the validation capture, logs
		/// the headers at verbosity 3 or more, and checks the status. For a request it logs the
		/// request line and marks it as logged.
		/// </summary>
		private void HandleRequestStarted(int direction) {
			if (config.GetExpectedValidation() != null && direction == 1) {
				string sentHeaders = http.Config("SentHeaders");
				string receivedHeaders = http.GetReceivedHeaders();
				// Headers arrive with CRLF and are converted to the capture's line ending, so that
				// the line counts in WriteValidationRecord match the file.
				if (!config.GetExpectedValidation().LineEnding.Equals("\r\n")) {
					sentHeaders = StringUtil.Replace(sentHeaders, "\r\n", config.GetExpectedValidation().LineEnding);
					receivedHeaders = StringUtil.Replace(receivedHeaders, "\r\n", config.GetExpectedValidation().LineEnding);
				}

				config.GetExpectedValidation().RequestHeaders = sentHeaders.Trim();
				config.GetExpectedValidation().ResponseHeaders = receivedHeaders.Trim();

				try {
					if (config.GetExpectedValidation().EncodeRequest) {
						// Encoded capture stores the sent body as base64-style text via ToBase64;
						// otherwise it is decoded with the request charset. Failures leave the
						// body unset.
						config.GetExpectedValidation().RequestBody = StringUtil.ToBase64(http.GetPostData());
					} else {
						config.GetExpectedValidation().RequestBody = StringUtil.GetString(http.GetPostData(), charset);
					}
				} catch (MirorelException) {
				}
			}

			if (!StringUtil.IsNullOrEmpty(config.GetLogFile())) {
				if (direction == 0) {
					string loggingRequestText = MaskRequestText(http.GetUrl());

					if (!StringUtil.IsNullOrEmpty(connectionId)) {
						Logger.Get(config.GetLogFile()).LogFormat(2, "[Connection: {0}]\t[Request: {1}] {2} {3}", new string[] { connectionId, requestId, http.GetMethod().ToUpper(), loggingRequestText });
					} else {
						Logger.Get(config.GetLogFile()).LogFormat(2, "[Request: {0}] {1} {2}", new string[] { requestId, http.GetMethod().ToUpper(), loggingRequestText });
					}
				}

				if (config.GetVerbosity() >= 3) {
					StringBuilder sbDebug = new StringBuilder();

					if (direction == 0) {
						if (!StringUtil.IsNullOrEmpty(connectionId)) {
							sbDebug.Append("[Connection: ").Append(connectionId).Append("]\t");
						}

						sbDebug.Append("[Request: ").Append(requestId).Append("]\r\n[HTTP Headers]\r\n");
						sbDebug.Append("HTTP Auth Scheme: ").Append(http.GetAuthScheme());
						sbDebug.Append("\r\nUser: ").Append(http.GetUser());
						// The password is logged as one asterisk per character.
						sbDebug.Append("\r\nPassword: ").Append(StringUtil.RegexReplace(http.GetPassword(), ".", "*")).Append("\r\n");

						// Adds an explanation when NTLM is used with no user and no password, and
						// another when the server then answered 401.
						if (http.GetAuthScheme() == 4 && StringUtil.IsNullOrEmpty(http.GetUser()) && StringUtil.IsNullOrEmpty(http.GetPassword())) {
							sbDebug.Append("NTLM: User and password were not specified, using credentials from the credential cache.\r\n");

							if (statusCode == 401) {
								sbDebug.Append("NTLM: The server requested authentication but credentials were not specified and none were found in credential cache.\r\n");
							}
						}

						if (http.GetAuthScheme() == 5) {
							sbDebug.Append("\r\nKerberos: ").Append(http.Config("KerberosLog")).Append("\r\n");
						}

						sbDebug.Append(MaskRequestText(StringUtil.TrimEnd(http.Config("SentHeaders"))));
						sbDebug.Append("\r\n");

						Logger.Get(config.GetLogFile()).Log(config.GetVerbosity(), sbDebug.ToString());
					} else {
						if (!StringUtil.IsNullOrEmpty(connectionId)) {
							sbDebug.Append("[Connection: ").Append(connectionId).Append("]\t");
						}

						sbDebug.Append("[Response: ").Append(requestId).Append("]\r\n[HTTP Headers]\r\n");
						sbDebug.Append(http.GetStatusLine()).Append("\r\n").Append(http.GetReceivedHeaders());

						Logger.Get(config.GetLogFile()).Log(config.GetVerbosity(), sbDebug.ToString());
					}
				}
			}

			if (direction == 1) {
				// A status listed in the retry codes becomes a pending ValidationException that
				// carries the status text.
				if (config.GetRetryStatusCodes() != null && config.GetRetryStatusCodes().Length != 0) {
					for (int k4 = 0; k4 < config.GetRetryStatusCodes().Length; k4++) {
						if (statusCode == config.GetRetryStatusCodes()[k4]) {
							pendingError = new ValidationException("" + statusCode, statusText);
						}
					}
				}

				// For a status of 400 or more, an error parser is set up from the configured error
				// encoding, or otherwise from the response content-type header. A retry-code error
				// found above takes precedence over the parser's status error. If setup throws a
				// MirorelException, it is logged into the response buffer at verbosity 3 or more
				// and the request goes on.
				if (statusCode >= 400) {
					try {
						string errorSource = null;

						if (!StringUtil.IsNullOrEmpty(config.GetErrorMessageEncoding())) {
							errorSource = config.GetErrorMessageEncoding();
						} else {
							errorSource = GetContentTypeHeader();
						}
						errorParser = new ErrorResponseParser(errorSource, config);
						parseErrors = true;

						if (pendingError == null) {
							pendingError = errorParser.GetStatusError(statusCode);
						}
					} catch (MirorelException e) {
						if (!StringUtil.IsNullOrEmpty(config.GetLogFile()) && config.GetVerbosity() >= 3) {
							AppendLog(responseLog, BuildExceptionLog(e));
						}
					}
				}
			} else if (direction == 0) {
				requestLogged = true;
			}
		}

		/// <summary>
		/// For the response it writes the validation record, flushes the buffered body log and logs
		/// the status line with the byte count; for the request it flushes the request log. Parsed
		/// error text is copied into errorText, which SendRequest turns into a thrown error.
		/// </summary>
		private void HandleRequestComplete(int direction) {
			if (config.GetExpectedValidation() != null && direction == 1) {
				WriteValidationRecord();
			}

			if (!StringUtil.IsNullOrEmpty(config.GetLogFile())) {
				if (direction == 0) {
					if (config.GetVerbosity() >= 3 && requestLog.writePosition > 0) {
						requestLog.Flush(config.GetVerbosity(), config.GetLogFile());
					}
				} else if (direction == 1) {
					if (config.GetVerbosity() >= 3 && responseLog.writePosition > 0) {
						responseLog.Flush(config.GetVerbosity(), config.GetLogFile());
					}

					if (!StringUtil.IsNullOrEmpty(connectionId)) {
						Logger.Get(config.GetLogFile()).LogFormat(2, "[Connection: {0}]\t[Response: {1}] {2}, {3} Bytes Transferred", new string[] { connectionId, requestId, http.GetStatusLine(), http.Config("BytesTransferred") });
					} else {
						Logger.Get(config.GetLogFile()).LogFormat(2, "[Response: {0}] {1}, {2} Bytes Transferred", new string[] { requestId, http.GetStatusLine(), http.Config("BytesTransferred") });
					}
				}
			}

			if (parseErrors) {
				errorText = errorParser.GetErrorText();
			}
		}

		/// <summary>
		/// Empty chunks are ignored. A response chunk is added to the validation capture, logged
		/// unless hidden, and passed to the error parser until that yields an error. A request
		/// chunk is logged unless hidden, and masked first when redaction is on.
		/// </summary>
		private void HandleData(int direction, byte[] message) {
			if (message.Length == 0) {
				return;
			}

			if (config.GetExpectedValidation() != null && direction == 1 && direction == 1) {
				try {
					config.GetExpectedValidation().ResponseBody.Append(message);
				} catch (MirorelException) {
				}
			}

			if (!StringUtil.IsNullOrEmpty(config.GetLogFile()) && config.GetVerbosity() >= 3) {
				if (direction == 0) {
					if (hideRequest != true) {
						if (redactRequest) {
							// Masking works on the text decoded from the chunk and asks for
							// unencoded values; if the masked text cannot be encoded, an exception
							// line is logged in its place.
							string maskedText = MaskText(StringUtil.GetString(message), true);
							try {
								AppendLog(requestLog, StringUtil.GetUtf8Bytes(maskedText));
							} catch (MirorelException e) {
								AppendLog(requestLog, BuildExceptionLog(e));
							}
						} else {
							AppendLog(requestLog, message);
						}
					}
				} else if (direction == 1) {
					if (hideResponse != true) {
						AppendLog(responseLog, message);
					}
				}
			}

			// Once an error has been parsed from one chunk, later chunks are no longer examined.
			if (direction == 1 && parseErrors && pendingError == null) {
				pendingError = errorParser.ParseResponse(message);
			}
		}

		/// <summary>
		/// Redirects are logged at verbosity 2 or more, always in the form that includes a
		/// connection id.
		/// </summary>
		private void AddRedirectionLog(string newLocation, bool[] bDisableFollow) {
			if (!StringUtil.IsNullOrEmpty(config.GetLogFile()) && config.GetVerbosity() >= 2)
				Logger.Get(config.GetLogFile()).LogFormat(2, "[Connection: {0}]\t[Request: {1}] Redirecting to {2}", new string[] { connectionId, requestId, newLocation });
		}

		/// <summary>
		/// Appends one record to the capture file in the format RunTestCase reads: a header line of
		/// "|"-separated directives ending in NextData, then the sections it points to, each
		/// followed by a blank line. Line numbers count from NextDataLine: each section adds 2 and
		/// then spans its own line count. From NextDataLine 10, four header lines give
		/// RequestHeaders=12,15, a three-line body gives RequestLines=17,19, and NextData becomes
		/// 22.
		/// </summary>
		private void WriteValidationRecord() {
			StringBuilder sbHeader = new StringBuilder();
			int intCurrentLine = config.GetExpectedValidation().NextDataLine;
			int intCurrentLine2 = intCurrentLine;
			StringBuilder sbStore = new StringBuilder();

			if (config.GetExpectedValidation().ValidateHttpMethod) {
				sbHeader.Append("ValidateHTTPMethod=").Append(http.GetMethod().ToUpper());
			}

			int intCount = 0;
			if (config.GetExpectedValidation().RequestHeadersCheck) {
				if (hideRequest != true) {
					// 2 extra lines for \r\n added to delimit the sections.
					intCurrentLine += 2;

					intCount = StringUtil.Split(config.GetExpectedValidation().RequestHeaders, config.GetExpectedValidation().LineEnding).Length;

					if (sbHeader.Length > 0) {
						sbHeader.Append(" | ");
					}

					intCurrentLine2 = intCurrentLine + intCount - 1;

					sbHeader.Append("RequestHeaders=").Append(intCurrentLine).Append(",").Append(intCurrentLine2);

					intCurrentLine = intCurrentLine2;

					sbStore.Append(config.GetExpectedValidation().RequestHeaders).Append(config.GetExpectedValidation().LineEnding);

					AppendLineBreak(sbStore);
				}
			}

			bool requestLinesWritten = false;
			if (config.GetExpectedValidation().RequestLinesCheck && !StringUtil.IsNullOrEmpty(config.GetExpectedValidation().RequestBody)) {
				if (hideRequest != true) {
					// 2 extra lines for \r\n added to delimit the sections.
					intCurrentLine += 2;

					intCount = StringUtil.Split(config.GetExpectedValidation().RequestBody, config.GetExpectedValidation().LineEnding).Length;

					if (sbHeader.Length > 0) {
						sbHeader.Append(" | ");
					}

					intCurrentLine2 = intCurrentLine + intCount - 1;

					sbHeader.Append("RequestLines=").Append(intCurrentLine).Append(",").Append(intCurrentLine2);

					intCurrentLine = intCurrentLine2;

					string strValidateRequest = "TEXT";
					string strSource = config.GetExpectedValidation().RequestBody.Trim();

					// The validation mode is guessed from the body's first character: "<" gives
					// XML, "{" or "[" gives JSON, and anything else gives TEXT.
					if (strSource.StartsWith("<")) {
						strValidateRequest = "XML";
					} else if (strSource.StartsWith("{") || strSource.StartsWith("[")) {
						strValidateRequest = "JSON";
					}
					sbHeader.Append(" | ").Append("ValidateRequest=").Append(strValidateRequest);

					if (config.GetExpectedValidation().EncodeRequest) {
						if (sbHeader.Length > 0) {
							sbHeader.Append(" | ");
						}
						sbHeader.Append("EncodeRequest");
					}

					sbStore.Append(strSource.Trim()).Append(config.GetExpectedValidation().LineEnding);

					AppendLineBreak(sbStore);
					requestLinesWritten = true;
				}
			}

			// A record without request lines still carries RequestLines=-1,-1, which RunTestCase
			// reads as having no request section.
			if (!requestLinesWritten) {
				if (sbHeader.Length > 1) {
					sbHeader.Append(" | ");
				}

				sbHeader.Append("RequestLines=-1,-1");
			}

			if (config.GetExpectedValidation().StatusCodeCheck) {
				// The status code is the second space-separated field of the status line, for
				// example 200 from "HTTP/1.1 200 OK".
				string[] tempArgs = StringUtil.SplitNonEmpty(http.GetStatusLine(), true, " ");
				if (tempArgs.Length >= 2) {
					if (sbHeader.Length > 0) {
						sbHeader.Append(" | ");
					}
					sbHeader.Append("StatusCode=").Append(tempArgs[1]);
				}
			}

			if (config.GetExpectedValidation().ResponseHeadersCheck) {
				if (hideResponse != true) {
					// 2 extra lines for \r\n added to delimit the sections.
					intCurrentLine += 2;

					intCount = StringUtil.Split(config.GetExpectedValidation().ResponseHeaders, config.GetExpectedValidation().LineEnding).Length;

					if (sbHeader.Length > 0) {
						sbHeader.Append(" | ");
					}

					intCurrentLine2 = intCurrentLine + intCount - 1;

					sbHeader.Append("ResponseHeaders=").Append(intCurrentLine).Append(",").Append(intCurrentLine2);

					intCurrentLine = intCurrentLine2;

					sbStore.Append(config.GetExpectedValidation().ResponseHeaders).Append(config.GetExpectedValidation().LineEnding);

					AppendLineBreak(sbStore);
				}
			}

			if (config.GetExpectedValidation().ResponseLinesCheck) {
				if (hideResponse != true) {
					string strResponseBody = "";
					if (config.GetExpectedValidation().EncodeResponse) {
						try {
							strResponseBody = StringUtil.ToBase64(config.GetExpectedValidation().ResponseBody.ToArray());
						} catch (MirorelException) {
						}
					} else {
						strResponseBody = StringUtil.GetString(config.GetExpectedValidation().ResponseBody.ToArray());
					}

					// An empty body writes ResponseLines=-1,-1 and no section. Otherwise line
					// endings are normalized to CRLF before the lines are counted.
					if (!strResponseBody.Trim().Equals("")) {
						// 2 extra lines for \r\n added to delimit the sections.
						intCurrentLine += 2;

						strResponseBody = StringUtil.Replace(strResponseBody, "\r\n", "\n");

						strResponseBody = StringUtil.Replace(strResponseBody, "\n", "\r\n");

						intCount = StringUtil.Split(strResponseBody, config.GetExpectedValidation().LineEnding).Length;

						if (sbHeader.Length > 0) {
							sbHeader.Append(" | ");
						}

						intCurrentLine2 = intCurrentLine + intCount - 1;

						sbHeader.Append("ResponseLines=").Append(intCurrentLine).Append(",").Append(intCurrentLine2);

						sbStore.Append(strResponseBody.Trim()).Append(config.GetExpectedValidation().LineEnding);

						AppendLineBreak(sbStore);
					} else {
						if (sbHeader.Length > 0) {
							sbHeader.Append(" | ");
						}

						sbHeader.Append("ResponseLines=-1,-1");
					}
				}
			}

			if (config.GetExpectedValidation().IgnoreOrder) {
				if (sbHeader.Length > 0) {
					sbHeader.Append(" | ");
				}

				sbHeader.Append("IgnoreOrder");
			}

			if (config.GetExpectedValidation().CaseInsensitive) {
				if (sbHeader.Length > 0) {
					sbHeader.Append(" | ");
				}

				sbHeader.Append("CaseInsensitive");
			}

			if (config.GetExpectedValidation().ValidateUrl) {
				if (sbHeader.Length > 0) {
					sbHeader.Append(" | ");
				}

				// A "|" in the URL is written as %7C so that it does not split the directive line.
				sbHeader.Append("ValidateURL=").Append(StringUtil.Replace(http.GetUrl(), "|", "%7C"));
			}

			if (sbHeader.Length > 0) {
				sbHeader.Append(" | ");
			}

			// The next record's position is three past the end of the last section; with no
			// sections it is NextDataLine plus 3.
			sbHeader.Append("NextData=").Append(intCurrentLine2 + 3);
			sbHeader.Append(config.GetExpectedValidation().LineEnding);

			// The header line and the sections are appended in two writes. NextDataLine advances
			// only when both succeed, and a MirorelException is swallowed.
			try {
				StringUtil.WriteToFile(sbHeader.ToString(), config.GetExpectedValidation().ExpectedSource, true);
				StringUtil.WriteToFile(sbStore.ToString(), config.GetExpectedValidation().ExpectedSource, true);

				config.GetExpectedValidation().NextDataLine = intCurrentLine2 + 3;
			} catch (MirorelException) { }
		}

		private void AppendLineBreak(StringBuilder buf) {
			buf.Append(config.GetExpectedValidation().LineEnding);
		}

		/// <summary>
		/// Builds an "Exception:" log line tagged with the request id and, when known, the
		/// connection id; it returns an empty array if encoding fails.
		/// </summary>
		private byte[] BuildExceptionLog(MirorelException e) {
			string b;

			if (!StringUtil.IsNullOrEmpty(connectionId)) {
				b = StringUtil.Format("[Connection: {0}] [Request: {1}] Exception: {2}", new string[] { connectionId, requestId, StringUtil.GetExceptionMessage(e) });
			} else {
				b = StringUtil.Format("[Request: {0}] Exception: {1}", new string[] { requestId, StringUtil.GetExceptionMessage(e) });
			}

			byte[] bytes = new byte[0];

			try {
				bytes = StringUtil.GetUtf8Bytes(b);
			} catch (MirorelException) {
			}

			return bytes;
		}

		/// <summary>
		/// Picks the message (the parsed error text when there is any, otherwise the exception's
		/// message) and always throws. With RetryOnCommonError, known connection-loss messages,
		/// status 504 and a fixed set of adapter error codes become a ValidationException, the same
		/// type used for configured retry status codes. A configured platform error string found
		/// anywhere in the message has the same result. Anything else is stored in errorText and
		/// thrown as a WrappedException2.
		/// </summary>
		private void ThrowRequestError(Exception e) {
			string message = null;

			if (errorParser != null) {
				message = errorParser.GetErrorText();
			}

			if (StringUtil.IsNullOrEmpty(message)) {
				message = StringUtil.GetExceptionMessage(e);
			}

			if (config.GetRetryOnCommonError()) {
				if (message.Equals("Action impossible while not connected.")) {
					throw new ValidationException("" + statusCode, !StringUtil.IsNullOrEmpty(message) ? message : statusText);
				}

				if (message.StartsWith("Connection failed: A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond")) {
					throw new ValidationException("" + statusCode, !StringUtil.IsNullOrEmpty(message) ? message : statusText);
				}

				if (message.StartsWith("Connection failed: An existing connection was forcibly closed") || message.StartsWith("Connection failed: Connection reset by peer")) {
					throw new ValidationException("" + statusCode, !StringUtil.IsNullOrEmpty(message) ? message : statusText);
				}

				if (message.StartsWith("Connection Closed")) {
					throw new ValidationException("" + statusCode, !StringUtil.IsNullOrEmpty(message) ? message : statusText);
				}

				if (statusCode == 504) {
					throw new ValidationException("" + statusCode, !StringUtil.IsNullOrEmpty(message) ? message : statusText);
				}

				if (e != null && e is AdapterException) {
					AdapterException adapterError = (AdapterException)e;

					if (adapterError.ErrorCode == 276
					|| adapterError.ErrorCode == RetryableErrorCode || adapterError.ErrorCode == 10035 || adapterError.ErrorCode == 10052 ||
					adapterError.ErrorCode == 10054 || adapterError.ErrorCode == 10060 || adapterError.ErrorCode == 32000) {
						string msg = message;

						if (StringUtil.IsNullOrEmpty(msg))
							msg = statusText;

						if (StringUtil.IsNullOrEmpty(msg))
							msg = StringUtil.GetExceptionMessage(e);

						throw new ValidationException("" + statusCode, msg);
					}
				}
			}

			foreach (string err in config.GetPlatformErrors()) {
				if (message.Contains(err)) {
					throw new ValidationException("" + statusCode, message);
				}
			}

			errorText = message;

			throw new WrappedException2(!StringUtil.IsNullOrEmpty(errorText) ? errorText : message);
		}

		/// <summary>
		/// Builds the cookie string from the value followed by "; expires=", "; domain=", "; path="
		/// and "; secure" for those present. A second cookie with the same name turns the entry
		/// into a list holding both strings, and later ones are added to that list.
		/// </summary>
		private void AddCookie(string key, string value, string expires, string domain, string path, bool secure) {
			string temp = value;

			if (!StringUtil.IsNullOrEmpty(expires)) {
				temp = temp + "; expires=" + expires;
			}

			if (!StringUtil.IsNullOrEmpty(domain)) {
				temp = temp + "; domain=" + domain;
			}

			if (!StringUtil.IsNullOrEmpty(path)) {
				temp = temp + "; path=" + path;
			}

			if (secure) {
				temp = temp + "; secure";
			}

			if (cookies.ContainsKey(key)) {
				if (cookies.Get(key) is ObjectList3) {
					((ObjectList3)cookies.Get(key)).Add(temp);
				} else {
					ObjectList3 temp2 = new ObjectList3();
					temp2.Add((string)cookies.Get(key));
					temp2.Add(temp);

					cookies.Remove(key);
					cookies.Put(key, temp2);
				}
			} else {
				cookies.Put(key, temp);
			}
		}

		/// <summary>
		/// Keys are joined without encoding; string values are URL-encoded and byte values
		/// base64-encoded, and pairs are separated by "&amp;".
		/// </summary>
		private static string UrlEncode(PropertyMap data) {
			StringBuilder sb = new StringBuilder();

			IReadable keys = data.GetKeys();
			while (keys.HasValue()) {
				string key = (string)keys.GetValueObject();
				object value = data.Get(key);

				if (sb.Length > 0) {
					sb.Append("&");
				}

				sb.Append(key);
				sb.Append("=");

				try {
					// byte[] values are encoded with ToBase64 and strings with UrlEncode. An encoding failure
					// leaves "key=" with an empty value.
					sb.Append(value is byte[] ? StringUtil.ToBase64((byte[])value) : StringUtil.UrlEncode((string)value));
				} catch (WrappedException2) { }
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns a new array of newSize bytes holding the first min(old, new) bytes of the
		/// original, with any remaining bytes zero.
		/// </summary>
		private static byte[] Resize(byte[] origBytes, int newSize) {
			byte[] newBytes = new byte[newSize];

			for (int i = newSize < origBytes.Length ? newSize : origBytes.Length, j = 0; j < i; j++) {
				newBytes[j] = origBytes[j];
			}

			return newBytes;
		}

		/// <summary>
		/// Copies as much of the source as fits between offset and the end of the target; bytes
		/// beyond that are dropped rather than causing a failure.
		/// </summary>
		private static void CopyInto(byte[] origBytes, byte[] newBytes, int offset) {
			int extra = newBytes.Length - offset;

			extra = extra < origBytes.Length ? extra : origBytes.Length;

			for (int iter = 0; iter < extra; iter++) {
				newBytes[offset + iter] = origBytes[iter];
			}
		}

		/// <summary>
		/// Maps verbosity to the HTTP object's log level: 1 or less to 0, 2 to 1, 3 to 2, and 4 or
		/// more to 3.
		/// </summary>
		private static int ToLogLevel(int value) {
			if (value <= 1) {
				return 0;
			} else if (value == 2) {
				return 1;
			} else if (value == 3) {
				return 2;
			} else {
				return 3;
			}
		}

		/// <summary>
		/// Maps an auth log level to a logger level one higher: 0 or less to 1, 1 to 2, 2 to 3, and
		/// 3 or more to 4.
		/// </summary>
		private static int ToLoggerLevel(int value) {
			if (value <= 0) {
				return 1;
			} else if (value == 1) {
				return 2;
			} else if (value == 2) {
				return 3;
			} else {
				return 4;
			}
		}

		/// <summary>
		/// Hands out ids under a lock. The counter wraps after 32767: the call that returns "32767"
		/// leaves 1 as the next value, so "0" is handed out only once per process.
		/// </summary>
		private static string NextRequestId() {
			lock (requestCounterLock) {
				int result = requestCounter;

				if (requestCounter >= 32767) {
					requestCounter = 0;
				}

				requestCounter++;

				return "" + result;
			}
		}

		/// <summary>
		/// True for gzip, compress or deflate in any letter case.
		/// </summary>
		private static bool IsCompressed(string s) {
			if (StringUtil.EqualsIgnoreCase(s, "gzip")
				|| StringUtil.EqualsIgnoreCase(s, "compress")
				|| StringUtil.EqualsIgnoreCase(s, "deflate")) {
				return true;
			}

			return false;
		}

		#endregion

		#region Nested Classes

		/// <summary>
		/// Receives the HTTP object's callbacks on behalf of its owning runner. Each callback first
		/// forwards to the owner's listener when one is set, then updates the owner's state or
		/// hands over to its handlers.
		/// </summary>
		internal sealed class ConnectionEventSink : IHttpEventSink {
			private HttpRequestRunner owner;

			public ConnectionEventSink(HttpRequestRunner owner) {
				this.owner = owner;
			}

			public void OnStatusReceived(int code, string text) {
				if (this.owner.listener != null) {
					this.owner.listener.OnStatusReceived(code, text);
				}

				this.owner.statusCode = code;
				this.owner.statusText = text;
			}

			public void OnConnectionLog(string host, int level, string text) {
				if (this.owner.listener != null) {
					this.owner.listener.OnConnectionLog(host, level, text);
				}
			}

			public void OnSending(int code, string text) {
				if (this.owner.listener != null) {
					this.owner.listener.OnSending(code, text);
				}
			}

			/// <summary>
			/// Unless StringUtil.KeepErrorStatus returns true, an error status overwrites the
			/// stored code and text.
			/// </summary>
			public void OnErrorStatus(int code, string text) {
				if (this.owner.listener != null) {
					this.owner.listener.OnErrorStatus(code, text);
				}
				if (!StringUtil.KeepErrorStatus()) {
					this.owner.statusCode = code;
					this.owner.statusText = text;
				}
			}

			public void OnHeaderReceived(string key, string value) {
				if (this.owner.listener != null) {
					this.owner.listener.OnHeaderReceived(key, value);
				}

				// Set-Cookie headers are left out here because cookies arrive through OnCookieSet.
				// Names are stored in lower case and a repeated header is joined with commas, so
				// Vary: A followed by Vary: B gives "A,B".
				if (!StringUtil.EqualsIgnoreCase(key, "Set-Cookie")) {
					if (this.owner.responseHeaders.ContainsKey(key.ToLower())) {
						value = this.owner.responseHeaders.Get(key.ToLower()) + "," + value;
					}
					this.owner.responseHeaders.Put(key.ToLower(), value);
				}
			}

			public void OnRedirect(string location, bool[] cancel) {
				if (this.owner.listener != null) {
					this.owner.listener.OnRedirect(location, cancel);
				}

				// When the HTTP object follows redirects, cancel[0] is set and the headers and
				// cookies gathered so far are cleared, so the collections hold only what arrives
				// after the redirect.
				if (this.owner.http.GetFollowRedirects() == 1) {
					cancel[0] = true;
					this.owner.responseHeaders.Clear();
					this.owner.cookies.Clear();
				}

				this.owner.AddRedirectionLog(location, cancel);
			}

			public void OnCookieSet(string name, string value, string expires, string domain, string path, bool secure) {
				if (this.owner.listener != null) {
					this.owner.listener.OnCookieSet(name, value, expires, domain, path, secure);
				}

				this.owner.AddCookie(name, value, expires, domain, path, secure);
			}

			public void OnResponseStatus(string version, int code, string text) {
				if (this.owner.listener != null) {
					this.owner.listener.OnResponseStatus(version, code, text);
				}

				this.owner.httpVersion = version;
				this.owner.statusCode = code;
				this.owner.statusText = text;
			}

			public void OnRequestStarted(int direction) {
				if (this.owner.listener != null) {
					this.owner.listener.OnRequestStarted(direction);
				}

				this.owner.HandleRequestStarted(direction);
			}

			public void OnRequestComplete(int direction) {
				if (this.owner.listener != null) {
					this.owner.listener.OnRequestComplete(direction);
				}

				this.owner.HandleRequestComplete(direction);
			}

			public void OnDataReceived(int direction, long size, int percent, byte[] message) {
				if (this.owner.listener != null) {
					this.owner.listener.OnDataReceived(direction, size, percent, message);
				}

				this.owner.HandleData(direction, message);
			}

			public void OnMessage(string text) {
				if (this.owner.listener != null) {
					this.owner.listener.OnMessage(text);
				}
			}

			/// <summary>
			/// The certificate check result replaces cancel[0], and if the check throws, cancel
			/// keeps its value. The listener sees the updated flag; after that, the content, MIME
			/// type and charset are stored for the owner's getters.
			/// </summary>
			public void OnContentReceived(byte[] content, string charset, string mimeType, string name, bool[] cancel) {
				try {
					cancel[0] = ResultBase.CheckCertificate(this.owner.config.GetSslCert(), this.owner.config.GetLogFile(), content, cancel[0]);
				} catch (Exception) {
				}

				if (this.owner.listener != null) {
					this.owner.listener.OnContentReceived(content, charset, mimeType, name, cancel);
				}

				this.owner.receivedContent = content;
				this.owner.responseMimeType = mimeType;
				this.owner.responseCharset = charset;
			}

			/// <summary>
			/// Only Kerberos auth messages are logged, at a level mapped by ToLoggerLevel.
			/// </summary>
			public void OnAuthLog(int level, string logText, string msgType) {
				if (!StringUtil.IsNullOrEmpty(this.owner.config.GetLogFile())
					&& msgType != null
					&& StringHelper.EqualsIgnoreCase(msgType, "Kerberos")) {
					if (!StringUtil.IsNullOrEmpty(this.owner.connectionId)) {
						Logger.Get(this.owner.config.GetLogFile()).LogFormat(ToLoggerLevel(level), "[Connection: {0}]\t{1}", new string[] { this.owner.connectionId, logText });
					} else {
						Logger.Get(this.owner.config.GetLogFile()).Log(ToLoggerLevel(level), logText);
					}
				}
			}
		}

		/// <summary>
		/// Fixed 8192-byte staging buffer for one direction's log; writePosition marks the end of
		/// unflushed data and prefixBytes tags each flush.
		/// </summary>
		internal sealed class LogBuffer {
			public int writePosition;
			public byte[] prefixBytes;
			public byte[] dataBuffer = new byte[8192];
			public string encodingMode = "";

			/// <summary>
			/// Writes the prefix plus the buffered bytes, as hex in BinaryHex mode and otherwise as
			/// Latin-1 text, where each byte maps to one character. It does not reset
			/// writePosition; AppendLog does that when it starts a new buffer.
			/// </summary>
			public void Flush(int level, string logFile) {
				StringBuilder sbuffer = new StringBuilder();
				sbuffer.Append(StringUtil.GetString(prefixBytes));

				if (StringUtil.EqualsIgnoreCase(encodingMode, "BinaryHex")) {
					sbuffer.Append(ToHex(dataBuffer, writePosition));
				} else {
					sbuffer.Append(StringUtil.GetLatin1String(dataBuffer, 0, writePosition));
				}

				Logger.Get(logFile).Log(level, sbuffer.ToString());
			}

			/// <summary>
			/// Writes a message that is too large for the buffer straight to the log, in the same
			/// encoding mode but without the prefix.
			/// </summary>
			public void FlushBytes(int level, string logFile, byte[] buf) {
				StringBuilder sbuffer = new StringBuilder();

				if (StringUtil.EqualsIgnoreCase(encodingMode, "BinaryHex")) {
					sbuffer.Append(ToHex(buf, buf.Length));
				} else {
					sbuffer.Append(StringUtil.GetLatin1String(buf, 0, buf.Length));
				}

				Logger.Get(logFile).Log(level, sbuffer.ToString());
			}

			/// <summary>
			/// Produces a leading CRLF, then two upper-case hex digits and a space for each byte,
			/// 16 bytes per line, so the bytes 0x0A and 0xFF give "0A FF ".
			/// </summary>
			private string ToHex(byte[] buf, int size) {
				StringBuilder hex = new StringBuilder("\r\n");
				int i = 0;
				int wrapCount = 0;

				for (; i < size; i++) {
					if (wrapCount >= 16) {
						hex.Append("\r\n");
						wrapCount = 0;
					}
					hex.Append(buf[i].ToString("X02")).Append(" ");
					wrapCount++;
				}

				return hex.ToString();
			}
		}

		#endregion
	}
}
