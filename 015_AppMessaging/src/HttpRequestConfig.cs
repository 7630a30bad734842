/*
 * Builds an HTTP request configuration from a DataRow2 of named settings, then serves it through
 * plain getters and setters. The constructor first fills in defaults. Load then reads these groups
 * in order: the URL, headers and cookies, request and TLS settings, authentication, logging,
 * options and error handling, proxy, firewall, and raw extra configuration lines. The defaults
 * matter because several readers pass the current field as the parse fallback, and some readers
 * depend on earlier ones, as logging does on the auth scheme. Any failure while loading reaches
 * the caller as a WrappedException2 that carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Messaging
{
	internal partial class HttpRequestConfig {
		/// <summary>
		/// Configuration lines collected by ReadInternalConfig, both those copied from the row and
		/// generated ones such as PreAuthenticate=true; SetExtraLines swaps in a different list
		/// rather than appending to this one.
		/// </summary>
		private IList<string> extraLines;

		/// <summary>
		/// Request body stream; it stays null unless SetBodyStream or SetAttachFile supplies one.
		/// </summary>
		private ByteStream2 requestBody;

		private PropertyMap headers;

		private KeyValueMap<string, string> cookies;

		private string method;

		private string authentication;

		private string authScheme;

		private string charset;

		private string contentEncoding;

		private string connectionPoolKey;

		private string connectionId;

		private string contentType;

		private string httpVersion;

		private string ifModifiedSince;

		private string kerberosSpn;

		private string kerberosRealm;

		private string kerberosKdc;

		private string kerberosToken;

		private string kerberosKeytabFile;

		private string localHost;

		private string localFile;

		private string password;

		private string referer;

		private string sslCert;

		private string sslClientCert;

		private string sslClientCertPassword;

		private string sslClientCertSubject;

		private string sslClientCertType;

		private string url;

		private string userName;

		private string userAgent;

		private bool followRedirects;

		private bool verifyCertificates;

		private int timeout;

		private int bufferLimit;

		private int responseBufferSize;

		private bool encodeSensitivePostData;

		private bool hidingRequest;

		private bool hidingResponse;

		private string logFile;

		private int verbosity;

		private string postData;

		private bool postDataIsBytes;

		/// <summary>
		/// Stays null unless ReadOptions finds a validation source, so callers of
		/// GetExpectedValidation must handle null.
		/// </summary>
		private ValidationOptions expectedValidation;

		private string errorMessageEncoding;

		private ItemList2<string> errorCodePaths;

		private ItemList2<string> errorMessagePaths;

		/// <summary>
		/// One rule per errorretrypath entry, built by ReadErrorHandling.
		/// </summary>
		private ItemList2<ValidationException> errorRetryRules;

		/// <summary>
		/// Starts as an empty array, not null, and stays that way unless platformerrors is given or
		/// SetPlatformErrors replaces it.
		/// </summary>
		private string[] platformErrors;

		private bool retryOnCommonError;

		/// <summary>
		/// Empty array by default; ReadErrorHandling replaces it only when retrystatuscodes is
		/// given.
		/// </summary>
		private int[] retryStatusCodes;

		private string proxyServer;

		private string proxyAuto;

		/// <summary>
		/// Holds -1 only until ReadProxy runs, which replaces it with the parsed proxy_port or 0.
		/// </summary>
		private int proxyPort;

		private string proxyUser;

		private string proxyPassword;

		private string proxyAuthScheme;

		private string proxyAuthToken;

		private string proxySslType;

		private string proxyExceptions;

		private string firewallPassword;

		private int firewallPort;

		private string firewallServer;

		private string firewallType;

		private string firewallUser;

		/// <summary>
		/// Defaults are set before Load because several readers pass the current field as their
		/// parse fallback, for example followRedirects, responseBufferSize and bufferLimit. Readers
		/// that assign unconditionally, such as ReadProxy, overwrite them.
		/// </summary>
		public HttpRequestConfig(DataRow2 row)
		{
			this.extraLines = new ItemList<string>();
			this.sensitiveParamNames = new ItemList<string>();
			this.headers = new PropertyMap();
			this.cookies = new KeyValueMap<string, string>();
			this.charset = "utf-8";
			this.contentType = "application/x-www-form-urlencoded";
			this.followRedirects = true;
			this.verifyCertificates = true;
			this.timeout = 60;
			this.bufferLimit = 102400;
			this.responseBufferSize = 262144;
			this.verbosity = -1;
			this.errorCodePaths = new ItemList2<string>();
			this.errorMessagePaths = new ItemList2<string>();
			this.errorRetryRules = new ItemList2<ValidationException>();
			this.platformErrors = new string[0];
			this.retryOnCommonError = true;
			this.retryStatusCodes = new int[0];
			this.proxyAuto = "false";
			this.proxyPort = -1;
			this.proxySslType = "auto";
			this.Load(row);
		}

		/// <summary>
		/// Reads every setting group in a fixed order; ReadAuthentication must stay before
		/// ReadLogging, which checks the auth scheme set there. Any exception, including a bad URL
		/// or an unknown HTTP version, is rethrown as WrappedException2 with only its message, so
		/// the original exception type does not reach the caller.
		/// </summary>
		private void Load(DataRow2 row)
		{
			try
			{
				this.verifyCertificates = StringUtil.ParseBool(row.GetValue(""), true);
				string text = this.ReadUrl(row);
				// ReadUrl returns null when the row has no url, and in that case the url field is
				// left unset.
				if (text != null && text.Length > 0)
				{
					this.SetUrl(text);
				}
				this.connectionPoolKey = row.GetValue("connectionpoolkey");
				this.SetUserAgent(row.GetValue("useragent"));
				this.ReadHeaders(row);
				this.ReadRequestSettings(row);
				this.ReadAuthentication(row);
				this.ReadLogging(row);
				this.ReadOptions(row);
				// A missing or unparsable timeout keeps the constructor's 60, passed as the
				// fallback.
				this.SetTimeout(StringUtil.ParseInt(row.GetValue("timeout"), this.timeout));
				this.ReadProxy(row);
				this.ReadFirewall(row);
				this.ReadInternalConfig(row);
			}
			catch (Exception ex)
			{
				throw new WrappedException2(StringUtil.GetExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Headers are paired by index up to the shorter list, so 3 header:name and 2 header:value
		/// entries give 2 headers and the third name is dropped. Cookies instead loop to the longer
		/// of the two counts, so an unpaired name or value is still passed to AddCookie with
		/// whatever GetValueAt returns for the missing side.
		/// </summary>
		private void ReadHeaders(DataRow2 row)
		{
			if (row.GetCount("header:name") > 0)
			{
				int nameCount = row.GetCount("header:name");
				int valueCount = row.GetCount("header:value");
				int count = ((nameCount >= valueCount) ? valueCount : nameCount);
				for (int i = 0; i < count; i++)
				{
					this.AddHeader(row.GetValueAt("header:name", i), row.GetValueAt("header:value", i));
				}
			}
			int cookieCount = row.GetCount("cookiename");
			if (cookieCount < row.GetCount("cookievalue"))
			{
				cookieCount = row.GetCount("cookievalue");
			}
			for (int j = 0; j < cookieCount; j++)
			{
				this.AddCookie(row.GetValueAt("cookiename", j), row.GetValueAt("cookievalue", j));
			}
		}

		/// <summary>
		/// Copies request and TLS settings from the row. SetHttpVersion can throw for an
		/// unrecognized version, and Load wraps that exception.
		/// </summary>
		private void ReadRequestSettings(DataRow2 row)
		{
			this.SetSslCert(row.GetValue("sslcert"));
			this.SetLocalHost(row.GetValue("localhost"));
			this.SetSslClientCert(row.GetValue("SSLClientCert"));
			this.SetSslClientCertPassword(row.GetValue("SSLClientCertPassword"));
			// With no subject given, the client certificate subject becomes "*".
			this.SetSslClientCertSubject((!StringUtil.IsNullOrEmpty(row.GetValue("SSLClientCertSubject"))) ? row.GetValue("SSLClientCertSubject") : "*");
			this.SetSslClientCertType(row.GetValue("SSLClientCertType"));
			// The content type is replaced only when the row gives one, so the form-urlencoded
			// default survives otherwise.
			if (!StringUtil.IsNullOrEmpty(row.GetValue("contenttype")))
			{
				this.SetContentType(row.GetValue("contenttype"));
			}
			this.SetHttpVersion(row.GetValue(""));
			this.SetTransferDataLimit(row.GetValue("TransferDataLimit"));
			this.SetIfModifiedSince(row.GetValue("ifmodifiedsince"));
			// Redirect following and the response buffer size keep their current values when the
			// row's value does not parse.
			this.SetFollowRedirects(StringUtil.ParseBool(row.GetValue("followredirects"), this.followRedirects));
			this.SetMethod(row.GetValue("accept"));
			this.SetReferer(row.GetValue("referer"));
			this.SetLocalFile(row.GetValue("localfile"));
			this.SetContentEncoding(row.GetValue("contentencoding"));
			this.SetResponseBufferSize(StringUtil.ParseInt(row.GetValue("HttpInBufferSize"), this.responseBufferSize));
		}

		private void ReadAuthentication(DataRow2 row)
		{
			this.SetUserName(row.GetValue("user"));
			this.SetPassword(row.GetValue("password"));
			this.SetAuthScheme(row.GetValue(""));
			this.SetAuthentication(row.GetValue("authentication"));
			this.SetKerberosSpn(row.GetValue("kerberosspn"));
			this.SetKerberosRealm(row.GetValue("kerberosrealm"));
			this.SetKerberosKdc(row.GetValue("kerberoskdc"));
			this.SetKerberosToken(row.GetValue("kerberostoken"));
			this.SetKerberosKeytabFile(row.GetValue("kerberosKeytabFile"));
		}

		/// <summary>
		/// Reads log file, verbosity, the request and response hiding flags, the connection id and
		/// the sensitive parameter names.
		/// </summary>
		private void ReadLogging(DataRow2 row)
		{
			if (!StringUtil.IsNullOrEmpty("verbosity"))
			{
				this.SetLogFile(row.GetValue("logfile"));
				this.SetVerbosity(row.GetValue("verbosity"));
				this.SetHidingRequest(StringUtil.ParseBool(row.GetValue("hidingrequest"), false));
				this.SetHidingResponse(StringUtil.ParseBool(row.GetValue("hidingreponse"), false));
				this.SetConnectionId(row.GetValue("connectionid"));
				string text = row.GetValue("sensitiveurlparams");
				if (!StringUtil.IsNullOrEmpty(text))
				{
					this.SetSensitiveParams(text);
					// This must follow SetSensitiveParams, which replaces the whole list. For
					// example, sensitiveurlparams "token,key" with auth scheme "Basic" (any case)
					// ends with token, key and Authorization.
					if (this.authScheme != null && StringUtil.EqualsIgnoreCase(this.authScheme, "basic"))
					{
						this.sensitiveParamNames.Add("Authorization");
					}
				}
			}
		}

		/// <summary>
		/// Most options are applied only when the row has a non-empty value, so defaults such as
		/// the utf-8 charset and retryOnCommonError true survive otherwise. An attachfile that
		/// cannot be opened makes SetAttachFile throw, which fails the whole load.
		/// </summary>
		private void ReadOptions(DataRow2 row)
		{
			if (!StringUtil.IsNullOrEmpty(row.GetValue("attachfile")))
			{
				this.SetAttachFile(row.GetValue("attachfile"));
			}
			if (!StringUtil.IsNullOrEmpty(row.GetValue("charset")))
			{
				this.SetCharset(row.GetValue("charset"));
			}
			if (!StringUtil.IsNullOrEmpty(row.GetValue("retryoncommonerror")))
			{
				this.SetRetryOnCommonError(StringUtil.ParseBool(row.GetValue("retryoncommonerror"), true));
			}
			string source;
			string checks;
			if (!StringUtil.IsNullOrEmpty(row.GetValue("platformerrors")))
			{
				// The comma list is copied into a fresh array of the same length, replacing the
				// empty default.
				string[] array = StringUtil.SplitCommaList(row.GetValue("platformerrors"), true);
				this.platformErrors = new string[array.Length];
				for (int i = 0; i < this.platformErrors.Length; i++)
				{
					this.platformErrors[i] = array[i];
				}
			}
			this.ReadErrorHandling(row);
			if (!StringUtil.IsNullOrEmpty(row.GetValue("encodingsensitivepostdata")))
			{
				this.SetEncodeSensitivePostData(StringUtil.ParseBool(row.GetValue("encodingsensitivepostdata"), false));
			}
			this.postData = row.GetValue("");
			// When the flag does not parse, it keeps the current postDataIsBytes, which is false
			// unless set earlier.
			this.postDataIsBytes = StringUtil.ParseBool(row.GetValue("__httpTestFileIsByteData"), this.postDataIsBytes);
			source = row.GetValue("");
			checks = row.GetValue("");
			// Validation options are built only when a source is given; otherwise
			// expectedValidation stays null.
			if (!StringUtil.IsNullOrEmpty(source))
			{
				this.expectedValidation = HttpRequestConfig.ParseValidation(source, checks);
			}
		}

		/// <summary>
		/// Builds validation options from a source and a comma list of check names. The source text
		/// is read as UTF-8 only when new CommandDetector(source).Exists() is true; otherwise text
		/// stays null, which gives NextDataLine 1.
		/// </summary>
		private static ValidationOptions ParseValidation(string source, string checks)
		{
			string text = null;
			ValidationOptions options = new ValidationOptions();
			bool flag = new CommandDetector(source).Exists();
			if (flag)
			{
				text = StringUtil.ReadFile(source, "utf-8");
			}
			// CRLF is the default. LF is chosen only when the text has no CRLF but has at least
			// one LF, so a file that mixes both keeps CRLF.
			options.LineEnding = "\r\n";
			if (flag && text.IndexOf("\r\n") <= -1 && text.IndexOf("\n") > -1)
			{
				options.LineEnding = "\n";
			}
			if (!StringUtil.IsNullOrEmpty(text))
			{
				// NextDataLine is the number of parts after splitting on the chosen ending, plus
				// 3; for example, text "a\nb\nc" gives 3 parts and NextDataLine 6.
				int lineCount = StringUtil.Split(text, options.LineEnding).Length;
				options.NextDataLine = lineCount + 3;
			}
			else
			{
				options.NextDataLine = 1;
			}
			options.ExpectedSource = source;
			// With no check list, only the request-lines and response-lines checks are turned on.
			if (StringUtil.IsNullOrEmpty(checks))
			{
				options.RequestLinesCheck = true;
				options.ResponseLinesCheck = true;
				return options;
			}
			// Each comma-separated name turns on one flag and is compared ignoring case; unknown
			// names are skipped, and a repeated name only sets the same flag again.
			string[] array = StringUtil.Split(checks, ",");
			for (int i = 0; i < array.Length; i++)
			{
				if (StringUtil.EqualsIgnoreCase(array[i], "statuscode"))
				{
					options.StatusCodeCheck = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "requestheaders"))
				{
					options.RequestHeadersCheck = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "responseheaders"))
				{
					options.ResponseHeadersCheck = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "requestlines"))
				{
					options.RequestLinesCheck = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "responselines"))
				{
					options.ResponseLinesCheck = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "validateurl"))
				{
					options.ValidateUrl = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "validatehttpmethod"))
				{
					options.ValidateHttpMethod = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "ignoreorder"))
				{
					options.IgnoreOrder = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "caseinsensitive"))
				{
					options.CaseInsensitive = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "encoderequest"))
				{
					options.EncodeRequest = true;
				}
				else if (StringUtil.EqualsIgnoreCase(array[i], "encoderesponse"))
				{
					options.EncodeResponse = true;
				}
			}
			return options;
		}

		/// <summary>
		/// Most proxy fields are assigned unconditionally here, replacing constructor defaults.
		/// proxyAuto takes whatever the row returns for proxy_auto, and the port falls back to 0
		/// rather than -1. proxySslType keeps its "auto" default only when proxy_ssltype is null.
		/// </summary>
		private void ReadProxy(DataRow2 row)
		{
			this.proxyServer = row.GetValue("proxy_server");
			this.proxyAuto = row.GetValue("proxy_auto");
			this.proxyPort = StringUtil.ParseInt(row.GetValue("proxy_port"), 0);
			this.proxyUser = row.GetValue("proxy_user");
			this.proxyPassword = row.GetValue("proxy_password");
			if (row.GetValue("proxy_ssltype") != null)
			{
				this.proxySslType = row.GetValue("proxy_ssltype");
			}
			this.proxyAuthToken = row.GetValue("proxy_authtoken");
			this.proxyAuthScheme = row.GetValue("");
			this.proxyExceptions = row.GetValue("proxy_exceptions");
		}

		/// <summary>
		/// Firewall fields are assigned unconditionally; the port falls back to 0 when
		/// firewall_port does not parse.
		/// </summary>
		private void ReadFirewall(DataRow2 row)
		{
			this.firewallServer = row.GetValue("firewall_server");
			this.firewallPort = StringUtil.ParseInt(row.GetValue("firewall_port"), 0);
			this.firewallUser = row.GetValue("firewall_user");
			this.firewallPassword = row.GetValue("firewall_password");
			this.firewallType = StringUtil.DefaultIfEmpty(row.GetValue("firewall_type"), "");
		}

		/// <summary>
		/// Turns row settings into extra configuration lines in a fixed order: every internalconfig
		/// entry verbatim, then RecordToFile with its value in double quotes, then the flag lines.
		/// At most one of the two security API lines is added, and UseInternalSecurityAPI wins when
		/// both are true.
		/// </summary>
		private void ReadInternalConfig(DataRow2 row)
		{
			if (row.GetCount("internalconfig") > 0)
			{
				for (int count = row.GetCount("internalconfig"), i = 0; i < count; i++)
				{
					this.AddExtraLine(row.GetValueAt("internalconfig", i));
				}
			}
			string text = row.GetValue("recordtofile");
			if (!StringUtil.IsNullOrEmpty(text))
			{
				this.AddExtraLine("RecordToFile=\"" + text + "\"");
			}
			if (StringUtil.ParseBool(row.GetValue("UseInternalSecurityAPI"), false))
			{
				this.AddExtraLine("UseInternalSecurityAPI=true");
			}
			else if (StringUtil.ParseBool(row.GetValue("UseManagedSecurityAPI"), false))
			{
				this.AddExtraLine("UseManagedSecurityAPI=true");
			}
			if (StringUtil.ParseBool(row.GetValue("UsePlatformHTTP"), false))
			{
				this.AddExtraLine("UsePlatformHTTPClient=true");
			}
			if (!StringUtil.IsNullOrEmpty(row.GetValue("SSLEnabledProtocols")))
			{
				this.AddExtraLine("SSLEnabledProtocols=" + row.GetValue("SSLEnabledProtocols"));
			}
			if (StringUtil.ParseBool(row.GetValue("PreAuthenticate"), false))
			{
				this.AddExtraLine("PreAuthenticate=true");
			}
			if (!StringUtil.IsNullOrEmpty(row.GetValue("PostDataAfterNegotiate")))
			{
				// bool.ToString gives "True" or "False", so the line reads, for example,
				// PostDataAfterNegotiate=False; a value that does not parse falls back to True.
				this.AddExtraLine("PostDataAfterNegotiate=" + StringUtil.ParseBool(row.GetValue("PostDataAfterNegotiate"), true).ToString());
			}
			// This line is always added, unlike the lines above it; with no
			// AlwaysFireStartTransfer in the row it becomes AlwaysFireStartTransfer=True.
			this.AddExtraLine("AlwaysFireStartTransfer=" + StringUtil.ParseBool(row.GetValue("AlwaysFireStartTransfer"), true).ToString());
		}

		public string GetMethod()
		{
			return this.method;
		}

		public void SetMethod(string value)
		{
			this.method = value;
		}

		public ByteStream2 GetRequestBody()
		{
			return this.requestBody;
		}

		/// <summary>
		/// Any failure opening the file or storing it, including a failed cast in SetBodyStream, is
		/// replaced by WrappedException2 with a fixed message, so neither the path nor the cause is
		/// reported.
		/// </summary>
		public void SetAttachFile(string path)
		{
			try
			{
				this.SetBodyStream(new FileContentStream(path));
			}
			catch (Exception)
			{
				throw new WrappedException2("Unable to open the file.");
			}
		}

		/// <summary>
		/// A null stream is ignored and keeps any earlier body; a stream that is not a ByteStream2
		/// makes the cast throw InvalidCastException.
		/// </summary>
		public void SetBodyStream(Stream stream)
		{
			if (stream != null)
			{
				this.requestBody = (ByteStream2)stream;
			}
		}

		public string GetAuthScheme()
		{
			return this.authScheme;
		}

		public void SetAuthScheme(string value)
		{
			this.authScheme = value;
		}

		public string GetAuthentication()
		{
			return this.authentication;
		}

		public void SetAuthentication(string value)
		{
			this.authentication = value;
		}

		public string GetCharset()
		{
			return this.charset;
		}

		public void SetCharset(string value)
		{
			this.charset = value;
		}

		public KeyValueMap<string, string> GetCookies()
		{
			return this.cookies;
		}

		public void AddCookie(string name, string value)
		{
			this.cookies.Put(name, value);
		}

		public IList<string> GetExtraLines()
		{
			return this.extraLines;
		}

		public void AddExtraLine(string line)
		{
			this.extraLines.Add(line);
		}

		/// <summary>
		/// Stores the caller's list reference itself, so later AddExtraLine calls add to that same
		/// list.
		/// </summary>
		public void SetExtraLines(IList<string> lines)
		{
			this.extraLines = lines;
		}

		public string GetConnectionId()
		{
			return this.connectionId;
		}

		public void SetConnectionId(string value)
		{
			this.connectionId = value;
		}

		public string GetConnectionPoolKey()
		{
			return this.connectionPoolKey;
		}

		public string GetContentEncoding()
		{
			return this.contentEncoding;
		}

		public void SetContentEncoding(string value)
		{
			this.contentEncoding = value;
		}

		public string GetContentType()
		{
			return this.contentType;
		}

		public void SetContentType(string value)
		{
			this.contentType = value;
		}

		public bool GetEncodeSensitivePostData()
		{
			return this.encodeSensitivePostData;
		}

		public void SetEncodeSensitivePostData(bool value)
		{
			this.encodeSensitivePostData = value;
		}

		/// <summary>
		/// Reads retry and error-path settings and is called from ReadOptions. retrystatuscodes
		/// replaces the empty default with one parsed int per comma-separated entry, and error code
		/// and message paths are appended in row order.
		/// </summary>
		public void ReadErrorHandling(DataRow2 row)
		{
			if (!StringUtil.IsNullOrEmpty(row.GetValue("retrystatuscodes")))
			{
				string[] array = StringUtil.SplitCommaList(row.GetValue("retrystatuscodes"), true);
				this.retryStatusCodes = new int[array.Length];
				for (int i = 0; i < array.Length; i++)
				{
					this.retryStatusCodes[i] = StringUtil.ParseInt(array[i]);
				}
			}
			if (!StringUtil.IsNullOrEmpty(row.GetValue("errormessageencoding")))
			{
				this.SetErrorMessageEncoding(row.GetValue("errormessageencoding"));
			}
			int count = row.GetCount("errorcodepath");
			if (count > 0)
			{
				for (int j = 0; j < count; j++)
				{
					this.errorCodePaths.Add(row.GetValueAt("errorcodepath", j));
				}
			}
			count = row.GetCount("errormessagepath");
			if (count > 0)
			{
				for (int k = 0; k < count; k++)
				{
					this.errorMessagePaths.Add(row.GetValueAt("errormessagepath", k));
				}
			}
			// Retry rules are built only when errorretrypath has entries; returning here also
			// skips reading retrymatch.
			count = row.GetCount("errorretrypath");
			if (count <= 0)
			{
				return;
			}
			// One match operator applies to every rule: CONTAINS when retrymatch equals it
			// ignoring case, and EQUALS otherwise.
			string match = "EQUALS";
			if (!StringUtil.IsNullOrEmpty(row.GetValue("retrymatch")) && StringUtil.EqualsIgnoreCase(row.GetValue("retrymatch"), "CONTAINS"))
			{
				match = "CONTAINS";
			}
			for (int i = 0; i < count; i++)
			{
				// Each rule stores errorretrypath[i] as its value and errorretryvalue[i] as its
				// subject. The max-retry and wait-time lists are optional per index, so with 3
				// paths and 1 errormaxreqretries entry only the first rule gets a code; an entry
				// that does not parse gives -1.
				ValidationException rule = new ValidationException("");
				rule.SetValue(row.GetValueAt("errorretrypath", i));
				rule.SetSubject(row.GetValueAt("errorretryvalue", i));
				if (row.GetCount("errormaxreqretries") > i)
				{
					rule.SetCode(StringUtil.ParseInt(row.GetValueAt("errormaxreqretries", i), -1));
				}
				if (row.GetCount("errorretrywaittime") > i)
				{
					rule.SetIndex(StringUtil.ParseInt(row.GetValueAt("errorretrywaittime", i), -1));
				}
				rule.SetOperator(match);
				this.errorRetryRules.Add(rule);
			}
		}

		public void AddErrorCodePath(string path)
		{
			this.errorCodePaths.Add(path);
		}

		public void AddErrorMessagePath(string path)
		{
			this.errorMessagePaths.Add(path);
		}

		public ItemList2<string> GetErrorCodePaths()
		{
			return this.errorCodePaths;
		}

		public string GetErrorMessageEncoding()
		{
			return this.errorMessageEncoding;
		}

		public void SetErrorMessageEncoding(string value)
		{
			this.errorMessageEncoding = value;
		}

		public ItemList2<string> GetErrorMessagePaths()
		{
			return this.errorMessagePaths;
		}

		public string GetFirewallPassword()
		{
			return this.firewallPassword;
		}

		public void SetFirewallPassword(string value)
		{
			this.firewallPassword = value;
		}

		public int GetFirewallPort()
		{
			return this.firewallPort;
		}

		public void SetFirewallPort(int value)
		{
			this.firewallPort = value;
		}

		public string GetFirewallServer()
		{
			return this.firewallServer;
		}

		public void SetFirewallServer(string value)
		{
			this.firewallServer = value;
		}

		public string GetFirewallType()
		{
			return this.firewallType;
		}

		public void SetFirewallType(string value)
		{
			this.firewallType = value;
		}

		public string GetFirewallUser()
		{
			return this.firewallUser;
		}

		public void SetFirewallUser(string value)
		{
			this.firewallUser = value;
		}

		public PropertyMap GetHeaders()
		{
			return this.headers;
		}

		/// <summary>
		/// Returns null for a name that is not in the map, without calling Get.
		/// </summary>
		public string GetHeader(string name)
		{
			if (this.headers.ContainsKey(name))
			{
				return (string)this.headers.Get(name);
			}
			return null;
		}

		public void AddHeader(string name, string value)
		{
			this.headers.Put(name, value);
		}

		public bool GetFollowRedirects()
		{
			return this.followRedirects;
		}

		public void SetFollowRedirects(bool value)
		{
			this.followRedirects = value;
		}

		public bool GetHidingRequest()
		{
			return this.hidingRequest;
		}

		public void SetHidingRequest(bool value)
		{
			this.hidingRequest = value;
		}

		public bool GetHidingResponse()
		{
			return this.hidingResponse;
		}

		public void SetHidingResponse(bool value)
		{
			this.hidingResponse = value;
		}

		/// <summary>
		/// The post data; the request runners read it as the recorded-reply (test) file the request is
		/// answered from instead of the network.
		/// </summary>
		public string GetPostData()
		{
			return this.postData;
		}

		public bool GetPostDataIsBytes()
		{
			return this.postDataIsBytes;
		}

		public string GetHttpVersion()
		{
			return this.httpVersion;
		}

		/// <summary>
		/// Normalizes the version: "1" and "1.0" become 1.0, "1.1" and "2.0" are kept, and null or
		/// empty gives 1.1. Anything else, such as "2" or "1.1 ", throws WrappedException2.
		/// </summary>
		public void SetHttpVersion(string value)
		{
			if (!StringUtil.IsNullOrEmpty(value))
			{
				string version = value;
				if (version.Equals("1.0") || version.Equals("1"))
				{
					this.httpVersion = "1.0";
				}
				else if (version.Equals("1.1"))
				{
					this.httpVersion = "1.1";
				}
				else
				{
					if (!version.Equals("2.0"))
					{
						throw new WrappedException2("Unknown HTTP Protocol version: " + value);
					}
					this.httpVersion = "2.0";
				}
			}
			else
			{
				this.httpVersion = "1.1";
			}
		}

		public string GetIfModifiedSince()
		{
			return this.ifModifiedSince;
		}

		public void SetIfModifiedSince(string value)
		{
			this.ifModifiedSince = value;
		}

		public string GetKerberosSpn()
		{
			return this.kerberosSpn;
		}

		public void SetKerberosSpn(string value)
		{
			this.kerberosSpn = value;
		}

		public string GetKerberosRealm()
		{
			return this.kerberosRealm;
		}

		public void SetKerberosRealm(string value)
		{
			this.kerberosRealm = value;
		}

		public string GetKerberosKdc()
		{
			return this.kerberosKdc;
		}

		public void SetKerberosKdc(string value)
		{
			this.kerberosKdc = value;
		}

		public string GetKerberosToken()
		{
			return this.kerberosToken;
		}

		public void SetKerberosToken(string value)
		{
			this.kerberosToken = value;
		}

		public string GetKerberosKeytabFile()
		{
			return this.kerberosKeytabFile;
		}

		public void SetKerberosKeytabFile(string value)
		{
			this.kerberosKeytabFile = value;
		}

		public string GetLocalFile()
		{
			return this.localFile;
		}

		public void SetLocalFile(string value)
		{
			this.localFile = value;
		}

		public string GetLocalHost()
		{
			return this.localHost;
		}

		public void SetLocalHost(string value)
		{
			this.localHost = value;
		}

		public string GetLogFile()
		{
			return this.logFile;
		}

		public void SetLogFile(string value)
		{
			this.logFile = value;
		}

		public ValidationOptions GetExpectedValidation()
		{
			return this.expectedValidation;
		}

		public string GetPassword()
		{
			return this.password;
		}

		public void SetPassword(string value)
		{
			this.password = value;
		}

		public string GetProxyAuto()
		{
			return this.proxyAuto;
		}

		public void SetProxyAuto(string value)
		{
			this.proxyAuto = value;
		}

		public string GetProxyAuthScheme()
		{
			return this.proxyAuthScheme;
		}

		public void SetProxyAuthScheme(string value)
		{
			this.proxyAuthScheme = value;
		}

		public string GetProxyAuthToken()
		{
			return this.proxyAuthToken;
		}

		public void SetProxyAuthToken(string value)
		{
			this.proxyAuthToken = value;
		}

		public string GetProxyExceptions()
		{
			return this.proxyExceptions;
		}

		public void SetProxyExceptions(string value)
		{
			this.proxyExceptions = value;
		}

		public string GetProxyPassword()
		{
			return this.proxyPassword;
		}

		public void SetProxyPassword(string value)
		{
			this.proxyPassword = value;
		}

		public int GetProxyPort()
		{
			return this.proxyPort;
		}

		public void SetProxyPort(int value)
		{
			this.proxyPort = value;
		}

		public string GetProxyServer()
		{
			return this.proxyServer;
		}

		public void SetProxyServer(string value)
		{
			this.proxyServer = value;
		}

		public string GetProxySslType()
		{
			return this.proxySslType;
		}

		public void SetProxySslType(string value)
		{
			this.proxySslType = value;
		}

		public string GetProxyUser()
		{
			return this.proxyUser;
		}

		public void SetProxyUser(string value)
		{
			this.proxyUser = value;
		}

		public string GetReferer()
		{
			return this.referer;
		}

		public void SetReferer(string value)
		{
			this.referer = value;
		}

		public bool GetRetryOnCommonError()
		{
			return this.retryOnCommonError;
		}

		public void SetRetryOnCommonError(bool value)
		{
			this.retryOnCommonError = value;
		}

		public ItemList2<ValidationException> GetErrorRetryRules()
		{
			return this.errorRetryRules;
		}

		public string[] GetPlatformErrors()
		{
			return this.platformErrors;
		}

		public void SetPlatformErrors(string[] value)
		{
			this.platformErrors = value;
		}

		public int[] GetRetryStatusCodes()
		{
			return this.retryStatusCodes;
		}

		public void SetRetryStatusCodes(int[] value)
		{
			this.retryStatusCodes = value;
		}

		/// <summary>
		/// Replaces the whole list rather than adding to it; GetHiddenHeaderNames returns this same
		/// list.
		/// </summary>
		public void SetSensitiveParams(string value)
		{
			this.sensitiveParamNames = StringUtil.ToItemList(StringUtil.SplitCommaList(value, true));
		}

		public ItemList<string> GetHiddenHeaderNames()
		{
			return this.sensitiveParamNames;
		}

		public string GetSslCert()
		{
			return this.sslCert;
		}

		public void SetSslCert(string value)
		{
			this.sslCert = value;
		}

		public string GetSslClientCert()
		{
			return this.sslClientCert;
		}

		public void SetSslClientCert(string value)
		{
			this.sslClientCert = value;
		}

		public string GetSslClientCertPassword()
		{
			return this.sslClientCertPassword;
		}

		public void SetSslClientCertPassword(string value)
		{
			this.sslClientCertPassword = value;
		}

		public string GetSslClientCertSubject()
		{
			return this.sslClientCertSubject;
		}

		public void SetSslClientCertSubject(string value)
		{
			this.sslClientCertSubject = value;
		}

		public string GetSslClientCertType()
		{
			return this.sslClientCertType;
		}

		public void SetSslClientCertType(string value)
		{
			this.sslClientCertType = value;
		}

		public int GetBufferLimit()
		{
			return this.bufferLimit;
		}

		/// <summary>
		/// A value that does not parse keeps the current limit, which is passed as the fallback.
		/// </summary>
		public void SetTransferDataLimit(string value)
		{
			this.SetBufferLimit(StringUtil.ParseInt(value, this.bufferLimit));
		}

		public void SetBufferLimit(int value)
		{
			this.bufferLimit = value;
		}

		public int GetResponseBufferSize()
		{
			return this.responseBufferSize;
		}

		public void SetResponseBufferSize(int value)
		{
			this.responseBufferSize = value;
		}

		public int GetTimeout()
		{
			return this.timeout;
		}

		public void SetTimeout(int value)
		{
			this.timeout = value;
		}

		public string GetUrl()
		{
			return this.url;
		}

		public void SetUrl(string value)
		{
			this.url = value;
		}

		public string GetUserName()
		{
			return this.userName;
		}

		public void SetUserName(string value)
		{
			this.userName = value;
		}

		public string GetUserAgent()
		{
			return this.userAgent;
		}

		public void SetUserAgent(string value)
		{
			this.userAgent = value;
		}

		public bool GetVerifyCertificates()
		{
			return this.verifyCertificates;
		}

		public void SetVerifyCertificates(bool value)
		{
			this.verifyCertificates = value;
		}

		public int GetVerbosity()
		{
			return this.verbosity;
		}

		/// <summary>
		/// A missing or unparsable value gives 1, not the constructor's -1.
		/// </summary>
		public void SetVerbosity(string value)
		{
			this.verbosity = StringUtil.ParseInt(value, 1);
		}

		private string ReadUrl(DataRow2 row)
		{
			string text = row.GetValue("url");
			if (text != null && !text.ToLower().StartsWith("http://") && !text.ToLower().StartsWith("https://"))
			{
				throw LocalizedMessages.CreateError("HttpException", "The url must begin with http:// or https://");
			}
			return text;
		}
	}
}
