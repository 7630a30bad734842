/*
 * Runs one HTTP request and keeps its response for the reader methods, or replays a canned
 * exchange from a test file when the __httptestfile setting is present. Execute configures an
 * HttpConnection from the inherited request properties, builds the body for the chosen method,
 * sends it, then stores the raw bytes, lower-cased response headers and decoded text. While the
 * request runs, the connection calls the IHttpEventSink methods here: each forwards to an optional
 * outer sink, then records status, cookies, messages or the server certificate. The multipart
 * boundary lives in ResponseText and ResponseData and is created lazily by whichever builder needs
 * it first.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace App.Messaging
	{
	internal class HttpRequestHandler : HttpRequestBase, IHttpEventSink
		{
		/// <summary>
		/// Auth values match the numbers Execute passes to SetAuthScheme for each Payload name.
		/// </summary>
		public const int AuthBasic = 0;
		public const int AuthDigest = 1;
		public const int AuthNegotiate = 5;
		public const int AuthNone = 3;
		public const int AuthNtlm = 4;
		public const int AuthProprietary = 2;
		/// <summary>
		/// Proxy values match the numbers Execute passes to SetProxyAuthScheme.
		/// </summary>
		public const int ProxyDigest = 1;
		public const int ProxyBasic = 0;
		public const int ProxyProprietary = 2;
		/// <summary>
		/// Server certificate bytes captured by OnContentReceived and returned by GetBody.
		/// </summary>
		private byte[] body;
		/// <summary>
		/// Last status code reported by OnStatusReceived, OnResponseStatus or OnErrorStatus;
		/// ReadText and GetStatusCode read it.
		/// </summary>
		private int statusCode;
		private IHttpEventSink eventSink;
		/// <summary>
		/// Static, so shared by all instances: the number of test-file runs already replayed,
		/// letting successive requests walk through successive runs until ResetTestRuns rewinds it.
		/// </summary>
		private static int testRunIndex;
		/// <summary>
		/// Sent as the UserAgent connection setting in Execute; SetUserAgent replaces it.
		/// </summary>
		protected internal string UserAgentText = "EvdeFen Data Provider Engine - www.evdefen.example - Accepts: gzip";
		/// <summary>
		/// Messages gathered by OnMessage and returned by GetCookies2.
		/// </summary>
		private ObjectList3 messages = new ObjectList3();
		private string statusText = "";
		/// <summary>
		/// Defaults to 1.1 so ReadText gives a complete status line before any response arrives.
		/// </summary>
		private string responseHttpVersion = "1.1";

		public HttpRequestHandler()
			{
			}

		public HttpRequestHandler(RequestContext3 context) : base(context)
			{
			}

		public HttpRequestHandler(string url, RequestContext3 context) : base(url, context)
			{
			}

		/// <summary>
		/// Boundary text goes in ResponseText and its dash-prefixed bytes in ResponseData; the tick
		/// count changes the text from one call to the next.
		/// </summary>
		private void CreateBoundary()
			{
			ResponseText = "####MelmeTro.IHttpService." + Convert.ToString(DateTime.Now.Ticks) + ".MelmeTro.IHttpService####";
			ResponseData = StringUtil.GetBytes("--" + ResponseText, Charset);
			}

		/// <summary>
		/// Rewinds the shared run counter so the next test-file request replays the first run
		/// again.
		/// </summary>
		public static void ResetTestRuns()
			{
			testRunIndex = 0;
			}

		/// <summary>
		/// Replays a test exchange instead of using the network. Directive lines hold |-separated
		/// entries: RequestLines, ResponseLines and ResponseHeaders take 1-based inclusive
		/// "start,end" ranges; ValidateRequest selects xml or text; CaseInsensitive relaxes XML
		/// name checks; ValidateUrl and ValidateHttpMethod check the request at once; NextData
		/// names the line where the next run's directives start.
		/// </summary>
		public void GetProxyAutoDetect()
			{
			string testFile = StringUtil.ReadFile(this.Settings.GetValue("__httptestfile"));
			string lineBreak = "\r\n";
			// The file's line break is detected as CRLF, then LF. With neither, no directives are
			// read and every range stays unset.
			if (testFile.IndexOf("\r\n") <= -1)
				{
				if (testFile.IndexOf("\n") > -1)
					{
					lineBreak = "\n";
					}
				else
					{
					lineBreak = "";
					}
				}
			string validationType = "xml";
			int headerStart = -1;
			int headerEnd = -1;
			int requestStart = -1;
			int requestEnd = -1;
			int responseStart = -1;
			int responseEnd = -1;
			bool caseSensitive = true;
			string[] lines = StringUtil.Split(testFile, lineBreak);
			string expectedRequest;
			string responseText;
			bool validateRequest;
			if (lineBreak.Length > 0)
				{
				int lineIndex = 0;
				int runIndex = 0;
				while (true)
					{
					if (lineIndex >= lines.Length)
						{
						throw new WrappedException2("The working line: " + lineIndex + " is greater than file lines.");
						}
					int nextLine = -1;
					string[] parts = StringUtil.Split(lines[lineIndex], '|');
					for (int i = 0; i < parts.Length; i++)
						{
						parts[i] = parts[i].Trim();
						if (parts[i].ToLower().StartsWith("requestlines="))
							{
							parts[i] = parts[i].Substring(13);
							// A comma in the first position or no comma leaves the range unset.
							if (parts[i].IndexOf(",") > 0 && parts[i].IndexOf(",") < parts[i].Length)
								{
								requestStart = StringUtil.ParseInt(parts[i].Substring(0, parts[i].IndexOf(",")));
								requestEnd = StringUtil.ParseInt(parts[i].Substring(parts[i].IndexOf(",") + 1));
								}
							}
						else if (parts[i].ToLower().StartsWith("responselines="))
							{
							parts[i] = parts[i].Substring(14);
							if (parts[i].IndexOf(",") > 0 && parts[i].IndexOf(",") < parts[i].Length)
								{
								responseStart = StringUtil.ParseInt(parts[i].Substring(0, parts[i].IndexOf(",")));
								responseEnd = StringUtil.ParseInt(parts[i].Substring(parts[i].IndexOf(",") + 1));
								}
							}
						else if (parts[i].ToLower().StartsWith("responseheaders="))
							{
							parts[i] = parts[i].Substring(16);
							if (parts[i].IndexOf(",") > 0 && parts[i].IndexOf(",") < parts[i].Length)
								{
								headerStart = StringUtil.ParseInt(parts[i].Substring(0, parts[i].IndexOf(",")));
								headerEnd = StringUtil.ParseInt(parts[i].Substring(parts[i].IndexOf(",") + 1));
								}
							}
						else if (parts[i].ToLower().StartsWith("validaterequest="))
							{
							validationType = parts[i].Substring(16);
							}
						else if (parts[i].ToLower().Equals("caseinsensitive"))
							{
							caseSensitive = false;
							}
						else if (parts[i].ToLower().StartsWith("nextdata="))
							{
							nextLine = StringUtil.ParseInt(parts[i].Substring(9));
							}
						else if (parts[i].ToLower().StartsWith("validateurl="))
							{
							string expectedUrl = parts[i].Substring(12);
							if (!expectedUrl.Equals(Url))
								{
								throw new WrappedException2("The submitted url does not match the expected url.\r\nSubmitted " + Url + ".\r\nExpected " + expectedUrl);
								}
							}
						else if (parts[i].ToLower().StartsWith("validatehttpmethod="))
							{
							string expectedMethod = parts[i].Substring(19);
							if (!StringHelper.EqualsIgnoreCase(expectedMethod, base.HttpMethod))
								{
								throw new WrappedException2("The submitted method does not match the expected method. Submitted " + base.HttpMethod + ". Expected " + expectedMethod + ".");
								}
							}
						}
					// Without NextData this line is the final run, whatever the counter says.
					if (nextLine == -1)
						{
						break;
						}
					if (runIndex == testRunIndex)
						{
						testRunIndex++;
						break;
						}
					runIndex++;
					// NextData is 1-based, while lineIndex is 0-based.
					lineIndex = nextLine - 1;
					}
				}
			expectedRequest = "";
			responseText = "";
			validateRequest = false;
			if (requestEnd > -1 || requestStart > -1)
				{
				validateRequest = true;
				// Requires start ≥ 1, end ≥ start and end within the file. Example:
				// RequestLines=3,5 joins lines[2] to lines[4], each ending in CRLF.
				if (requestEnd > requestStart - 1 && requestStart - 1 > -1 && requestEnd <= lines.Length)
					{
					for (int i = requestStart - 1; i < requestEnd; i++)
						{
						expectedRequest = expectedRequest + lines[i] + "\r\n";
						}
					}
				else
					{
					throw new WrappedException2("There is a problem with the test. Please make sure the RequestLines are set properly.");
					}
				}
			if (headerEnd > -1 || headerStart > -1)
				{
				if (headerEnd > headerStart - 1 && headerStart - 1 > -1 && headerEnd <= lines.Length)
					{
					for (int i = headerStart - 1; i < headerEnd; i++)
						{
						string line = lines[i];
						try
							{
							// Each header line splits at the first ": " into a lower-cased name
							// and a value, like the headers Execute stores from a real response.
							// Any exception while splitting is reported as a ResponseHeaders
							// problem.
							string name = StringHelper.Substring(line, 0, line.IndexOf(": "));
							string value = StringHelper.Substring(line, line.IndexOf(": ") + 2);
							base.Parameters.Put(name.ToLower(), value);
							}
						catch (Exception)
							{
							throw new WrappedException2("There is a problem with the test. Please make sure the ResponseHeaders are specified properly.");
							}
						}
					}
				else
					{
					throw new WrappedException2("There is a problem with the test. Please make sure the ResponseHeaders are set properly.");
					}
				}
			if (responseEnd > -1 || responseStart > -1)
				{
				if (responseEnd > responseStart - 1 && responseStart - 1 > -1 && responseEnd <= lines.Length)
					{
					for (int i = responseStart - 1; i < responseEnd; i++)
						{
						responseText = responseText + lines[i] + "\r\n";
						}
					}
				else
					{
					throw new WrappedException2("There is a problem with the test. Please make sure the ResponseLines are set properly.");
					}
				}
			if (validateRequest)
				{
				// Validation needs submitted post data; an empty body fails before any comparison.
				if (StringUtil.IsNullOrEmpty(base.PostData))
					{
					throw new WrappedException2("Component failed to submit postdata when postdata was expected.");
					}
				if (validationType.ToLower().Equals("xml"))
					{
					XmlNavigator2 actual = new XmlNavigator2();
					XmlNavigator2 expected = new XmlNavigator2();
					actual.SetConfig("ResolveXPathOnSet=false");
					expected.SetConfig("ResolveXPathOnSet=false");
					actual.Parse(base.PostData);
					expected.Parse(expectedRequest);
					// Both documents are moved to their root element so CompareNodes starts at
					// matching positions.
					actual.MoveTo("/[1]");
					expected.MoveTo("/[1]");
					CompareNodes(actual, expected, caseSensitive);
					}
				else if (validationType.ToLower().Equals("text"))
					{
					// Text validation ignores only leading and trailing whitespace.
					if (!expectedRequest.Trim().Equals(base.PostData.Trim()))
						{
						throw new WrappedException2("The submitted request text does not match the expected request text.");
						}
					}
				else
					{
					throw new WrappedException2("Unable to validate a request of type " + validationType + ". Only XML, JSON, and TEXT are currently supported.");
					}
				}
			// The canned response fills the same fields a real request would: the text for
			// ReadResponse and its UTF-8 bytes for ReadResponseBytes.
			AuxiliaryText = responseText;
			base.ResponseBytes = StringUtil.GetUtf8Bytes(responseText);
			if (eventSink != null)
				{
				int start = 0;
				int end = 0;
				// Feeds the sink 1024-byte chunks. Example: 2500 bytes gives chunks of 1024, 1024
				// and 452, each passed with its own length.
				while (end < base.ResponseBytes.Length)
					{
					start = end;
					end += end + 1024 < base.ResponseBytes.Length ? 1024 : base.ResponseBytes.Length - end;
					byte[] chunk = new byte[end - start];
					for (int j = 0; j < chunk.Length; j++)
						{
						chunk[j] = base.ResponseBytes[start + j];
						}
					eventSink.OnDataReceived(1, end - start, 10, chunk);
					}
				}
			}

		/// <summary>
		/// Recursively compares the element at both navigators' current positions and throws on the
		/// first difference. The caseSensitive flag affects only element and attribute names and
		/// prefixes; attribute values and text always compare exactly.
		/// </summary>
		private void CompareNodes(XmlNavigator2 actual, XmlNavigator2 expected, bool caseSensitive)
			{
			if (!caseSensitive && !expected.GetNodeName().ToLower().Equals(actual.GetNodeName().ToLower()) || caseSensitive && !expected.GetNodeName().Equals(actual.GetNodeName()))
				{
				throw new WrappedException2("Element names do not match. Expected " + expected.GetNodeName() + " but found " + actual.GetNodeName());
				}
			if (!caseSensitive && !expected.GetPrefix().ToLower().Equals(actual.GetPrefix().ToLower()) || caseSensitive && !expected.GetPrefix().Equals(actual.GetPrefix()))
				{
				throw new WrappedException2("Prefixes do not match. For element " + expected.GetNodeName() + " expected prefix " + expected.GetPrefix() + " but found " + actual.GetPrefix());
				}
			if (expected.GetChildCount() != actual.GetChildCount())
				{
				throw new WrappedException2("Children count does not match for element " + expected.GetNodeName() + ".");
				}
			if (expected.GetAttributeCount() != actual.GetAttributeCount())
				{
				throw new WrappedException2("Attribute count does not match for element " + expected.GetNodeName() + ".");
				}
			// Attributes are paired by index, so the expected document must list them in the same
			// order as the submitted one.
			for (int i = 0; i < expected.GetAttributeCount(); i++)
				{
				if (caseSensitive && !expected.GetAttributeLocalName(i).Equals(actual.GetAttributeLocalName(i)) || !caseSensitive && !expected.GetAttributeLocalName(i).ToLower().Equals(actual.GetAttributeLocalName(i).ToLower()))
					{
					throw new WrappedException2("Attributes do not match for element " + expected.GetNodeName() + ". Expected attribute named " + expected.GetAttributeLocalName(i) + " but instead found " + actual.GetAttributeLocalName(i) + ".");
					}
				if (caseSensitive && !expected.GetAttributePrefix(i).Equals(actual.GetAttributePrefix(i)) || !caseSensitive && !expected.GetAttributePrefix(i).ToLower().Equals(actual.GetAttributePrefix(i).ToLower()))
					{
					throw new WrappedException2("Attribute prefixes do not match for element " + expected.GetNodeName() + " attribute " + expected.GetAttributeLocalName(i) + ". Expected prefix " + expected.GetAttributePrefix(i) + " but instead found " + actual.GetAttributePrefix(i) + ".");
					}
				if (!expected.GetAttributeValue(i).Equals(actual.GetAttributeValue(i)))
					{
					throw new WrappedException2("Attribute values do not match for element " + expected.GetNodeName() + " attribute " + expected.GetAttributeLocalName(i) + ". Expected value " + expected.GetAttributeValue(i) + " but instead found " + actual.GetAttributeValue(i) + ".");
					}
				}
			// An expected text of "*" is a wildcard that accepts any element value; the children
			// are still compared.
			if (expected.GetText() != "*" && !expected.GetText().Equals(actual.GetText()))
				{
				throw new WrappedException2("Element values do not match. Expected element " + expected.GetNodeName() + " to have value " + expected.GetText() + ", but instead found " + actual.GetText() + ".");
				}
			// Each child is reached by appending a 1-based index to the parent's XPath. Both
			// navigators are moved back to the parent afterwards so the next index resolves from
			// the same place.
			for (int i = 0; i < expected.GetChildCount(); i++)
				{
				string path = expected.GetXPath();
				expected.MoveTo(path + "/[" + (i + 1) + "]");
				actual.MoveTo(path + "/[" + (i + 1) + "]");
				CompareNodes(actual, expected, caseSensitive);
				expected.MoveTo(path);
				actual.MoveTo(path);
				}
			}

		/// <summary>
		/// A non-empty test-file setting bypasses the network entirely. Otherwise the connection is
		/// configured, the body built, the request sent and the response stored, and the connection
		/// is disposed in every case.
		/// </summary>
		protected internal override void Execute()
			{
			if (!StringUtil.IsNullOrEmpty(this.Settings.GetValue("__httptestfile")))
				{
				GetProxyAutoDetect();
				return;
				}
			HttpConnection connection = new HttpConnection(this);
			connection.Config("OutBufferSize=0x10100");
			connection.Config("InBufferSize=0x10100");
			connection.Config("SynchronizeEvents=false");
			connection.Config("SSLIncludeCertChain=True");
			if (StringUtil.ParseBool(this.Settings.GetValue("UsePlatformHTTP"), false))
				{
				connection.Config("UsePlatformHTTPClient=true");
				}
			if (UseManagedSecurityApi)
				{
				connection.Config("UseManagedSecurityAPI=true");
				}
			connection.SetAllowCompression(true);
			connection.Config("UserAgent=" + GetUserAgent());
			if (!StringUtil.IsNullOrEmpty(RecordToFile))
				{
				connection.Config("RecordToFile=\"" + RecordToFile + "\"");
				}

			if (!StringUtil.IsNullOrEmpty(CustomTag))
				{
				connection.Config("Authorization=\"" + CustomTag + "\"");
				}
			byte[] payload;
			// InternalConfig entries are applied after the fixed settings above, so they can
			// override them.
			if (InternalConfig != null && InternalConfig.Length != 0)
				{
				for (int i = 0; i < InternalConfig.Length; i++)
					{
					connection.Config(InternalConfig[i]);
					}
				}
			// Results from a previous call are cleared first. Attachments collects cookies from
			// OnCookieSet and Parameters collects response headers.
			AuxiliaryText = null;
			this.Attachments = new PropertyMap();
			base.Parameters = new PropertyMap();
			connection.SetUrl(Url);
			if (!StringUtil.IsNullOrEmpty(base.Payload))
				{
				// An unrecognised Payload name leaves the connection's default auth scheme
				// unchanged.
				if (StringHelper.EqualsIgnoreCase(base.Payload, "basic"))
					{
					connection.SetAuthScheme(0);
					}
				else if (StringHelper.EqualsIgnoreCase(base.Payload, "digest"))
					{
					connection.SetAuthScheme(1);
					}
				else if (StringHelper.EqualsIgnoreCase(base.Payload, "none"))
					{
					connection.SetAuthScheme(3);
					}
				else if (StringHelper.EqualsIgnoreCase(base.Payload, "ntlm"))
					{
					connection.SetAuthScheme(4);
					}
				else if (StringHelper.EqualsIgnoreCase(base.Payload, "negotiate"))
					{
					connection.SetAuthScheme(5);
					}
				}
			if (!StringUtil.IsNullOrEmpty(base.KerberosSpn))
				{
				connection.Config("KerberosSPN=\"" + base.KerberosSpn + "\"");
				}
			// A POST with EncType querystring becomes a GET with the form fields in the URL.
			// Because HttpMethod is rewritten here, the method switches below take their get
			// branches.
			if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "post") && !StringUtil.IsNullOrEmpty(EncType) && StringHelper.EqualsIgnoreCase(EncType, "querystring"))
				{
				base.HttpMethod = "get";
				connection.SetUrl(Url + "?" + BuildQueryString(base.FormFields));
				}
			connection.Config("HTTPVersion=" + base.HttpVersion);
			// Authentication is treated as a file path whose stream becomes the upload stream. An
			// open failure is rethrown carrying only its message.
			if (Authentication != null)
				{
				System.IO.Stream stream = null;
				try
					{
					stream = StringUtil.OpenFile(this.Settings, Authentication);
					}
				catch (Exception ex)
					{
					throw new WrappedException2(ex.Message);
					}
				connection.SetUploadStream(stream);
				}
			if (FollowRedirects)
				{
				connection.SetFollowRedirects(1);
				}
			else
				{
				connection.SetFollowRedirects(0);
				}
			if (Cookies != null && Cookies.Size() > 0)
				{
				IReadable cookieIterator = Cookies.GetKeys();
				while (cookieIterator.HasValue())
					{
					string cookieName = (string)cookieIterator.GetValueObject();
					connection.SetCookie(cookieName, (string)Cookies.Get(cookieName));
					}
				}
			if (Headers != null && Headers.Size() > 0)
				{
				TextBuilder headerBuilder = new TextBuilder();
				IReadable headerIterator = Headers.GetKeys();
				while (headerIterator.HasValue())
					{
					string headerName = (string)headerIterator.GetValueObject();
					string headerValue = (string)Headers.Get(headerName);
					headerBuilder.Append(headerName);
					headerBuilder.Append(": ");
					if (StringUtil.IsNullOrEmpty(headerValue))
						{
						headerBuilder.Append("\"\"");
						}
					else
						{
						headerBuilder.Append(headerValue);
						}
					headerBuilder.Append("\r\n");
					}
				// Drops the final CRLF. The Size check above keeps the builder non-empty, so the
				// length never goes negative.
				connection.SetOtherHeaders(headerBuilder.ToString().Substring(0, headerBuilder.Length - 2));
				}
			if (!StringUtil.IsNullOrEmpty(base.IfModifiedSince))
				{
				connection.SetIfModifiedSince(base.IfModifiedSince);
				}
			connection.SetTimeout(Timeout);
			if (!StringUtil.IsNullOrEmpty(Referer))
				{
				connection.SetReferer(Referer);
				}

			if (!StringUtil.IsNullOrEmpty(UserName))
				{
				connection.SetUser(UserName);
				}
			if (!StringUtil.IsNullOrEmpty(Password))
				{
				connection.SetPassword(Password);
				}
			// The comparison is case-sensitive, so only the exact text "true" enables
			// auto-detection. It also blocks the explicit proxy settings below.
			if (base.ProxyAutoDetect.Equals("true"))
				{
				connection.Config("RaiseProxyReadErrors=false");
				connection.SetProxyAutoDetect(true);
				}
			if (!StringUtil.IsNullOrEmpty(ProxyServer) && !base.ProxyAutoDetect.Equals("true"))
				{
				connection.SetProxy(ProxyServer, ProxyPort);
				string proxyAuthScheme = GetProxyDomain();
				if (!StringUtil.IsNullOrEmpty(proxyAuthScheme))
					{
					if (StringHelper.EqualsIgnoreCase(proxyAuthScheme, "basic"))
						{
						connection.SetProxyAuthScheme(0);
						}
					else if (StringHelper.EqualsIgnoreCase(proxyAuthScheme, "digest"))
						{
						connection.SetProxyAuthScheme(1);
						}
					else if (StringHelper.EqualsIgnoreCase(proxyAuthScheme, "proprietary"))
						{
						connection.SetProxyAuthScheme(2);
						}
					else if (StringHelper.EqualsIgnoreCase(proxyAuthScheme, "none"))
						{
						connection.SetProxyAuthScheme(3);
						}
					else if (StringHelper.EqualsIgnoreCase(proxyAuthScheme, "ntlm"))
						{
						connection.SetProxyAuthScheme(4);
						}
					else if (StringHelper.EqualsIgnoreCase(proxyAuthScheme, "negotiate"))
						{
						connection.SetProxyAuthScheme(5);
						}
					}
				if (!StringUtil.IsNullOrEmpty(ProxyUser))
					{
					connection.SetProxyUser(ProxyUser);
					}

				if (!StringUtil.IsNullOrEmpty(ProxyPassword))
					{
					connection.SetProxyPassword(ProxyPassword);
					}

				string proxyAuthToken = GetProxyAuthToken();
				if (!StringUtil.IsNullOrEmpty(proxyAuthToken))
					{
					connection.Config("ProxyAuthorization=" + proxyAuthToken);
					}

				string proxySslType = GetProxySslType();
				if (StringHelper.EqualsIgnoreCase(proxySslType, "auto"))
					{
					connection.SetProxySslType(0);
					}
				else if (StringHelper.EqualsIgnoreCase(proxySslType, "always"))
					{
					connection.SetProxySslType(1);
					}
				else if (StringHelper.EqualsIgnoreCase(proxySslType, "never"))
					{
					connection.SetProxySslType(2);
					}
				else if (StringHelper.EqualsIgnoreCase(proxySslType, "tunnel"))
					{
					connection.SetProxySslType(3);
					}
				}
			if (!StringUtil.IsNullOrEmpty(GetFirewallServer()))
				{
				connection.ResetFirewall();
				connection.SetFirewallServer(GetFirewallServer());
				connection.SetFirewallPort(GetFirewallPort());

				string firewallUser = GetFirewallUser();
				if (!StringUtil.IsNullOrEmpty(firewallUser))
					{
					connection.SetFirewallUser(firewallUser);
					connection.SetFirewallPassword(GetFirewallPassword());
					}
				string firewallType = GetFirewallType();
				if (StringHelper.EqualsIgnoreCase(firewallType, "none"))
					{
					connection.SetFirewallType(0);
					}
				else if (StringHelper.EqualsIgnoreCase(firewallType, "tunnel"))
					{
					connection.SetFirewallType(1);
					}
				else if (StringHelper.EqualsIgnoreCase(firewallType, "socks4"))
					{
					connection.SetFirewallType(2);
					}
				else if (StringHelper.EqualsIgnoreCase(firewallType, "socks5"))
					{
					connection.SetFirewallType(3);
					}
				}

			// The default body is PostData encoded in Charset. Branches that need a different body
			// replace it.
			payload = StringUtil.GetBytes(base.PostData, Charset);
			if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "patch"))
				{
				connection.SetMethod("PATCH");
				connection.SetContentType(ContentType);
				connection.SetPostData(payload);
				}
			else if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "put"))
				{
				connection.SetMethod("PUT");
				connection.SetContentType(ContentType);
				connection.SetPostData(payload);
				}
			else if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "post"))
				{
				connection.SetContentType(ContentType);
				if (StringHelper.EqualsIgnoreCase(EncType, "querystring"))
					{
					connection.SetUrl(Url + "?" + BuildQueryString(base.FormFields));
					connection.SetMethod("GET");
					}
				else if (StringHelper.EqualsIgnoreCase(EncType, "multipartformdata"))
					{
					if (StringUtil.IsNullOrEmpty(ResponseText))
						{
						CreateBoundary();
						}
					connection.SetMethod("POST");
					connection.SetContentType("multipart/form-data; boundary=\"" + ResponseText + "\"");
					// Multipart body layout: LF, then the dash-prefixed boundary, then LF, then
					// the fields. Each field ends with its own boundary line from
					// BuildMultipartFields.
					payload = new byte[1];
					payload[0] = 10;
					int offset = payload.Length;
					payload = CopyResized(payload, payload.Length + ResponseData.Length + 1);
					this.CopyInto(ResponseData, payload, offset);
					payload[payload.Length - 1] = 10;
					byte[] fields = StringUtil.GetBytes(this.BuildMultipartFields(base.FormFields), Charset);
					offset = payload.Length;
					payload = CopyResized(payload, payload.Length + fields.Length);
					this.CopyInto(fields, payload, offset);
					connection.SetPostData(payload);
					}
				else
					{
					connection.SetMethod("POST");
					// An empty PostData falls back to the form fields as a query string. The
					// urlencoded content type is applied only when ContentType left it empty.
					if (payload == null || payload.Length == 0)
						{
						payload = StringUtil.GetBytes(BuildQueryString(base.FormFields), Charset);
						}
					if (StringUtil.IsNullOrEmpty(connection.GetContentType()))
						{
						connection.SetContentType("application/x-www-form-urlencoded");
						}
					connection.SetPostData(payload);
					}
				}
			else if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "get"))
				{
				connection.SetMethod("GET");
				}
			else if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "delete"))
				{
				connection.SetMethod("DELETE");
				}
			else if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "upload"))
				{
				if (StringUtil.IsNullOrEmpty(ResponseText))
					{
					CreateBoundary();
					}
				connection.SetMethod("POST");
				connection.SetContentType("multipart/form-data; boundary=\"" + ResponseText + "\"");
				// Upload body: the opening boundary line, then the form fields when ExtraBytes is
				// non-empty, then the file parts that SetContent appended to RequestBytes.
				byte[] upload = new byte[0];
				upload = CopyResized(upload, ResponseData.Length + 1);
				this.CopyInto(ResponseData, upload, 0);
				upload[ResponseData.Length] = 10;
				if (ExtraBytes != null && ExtraBytes.Length != 0)
					{
					int offset = upload.Length;
					byte[] fields = StringUtil.GetBytes(this.BuildMultipartFields(base.FormFields), Charset);
					upload = CopyResized(upload, upload.Length + fields.Length);
					this.CopyInto(fields, upload, offset);
					}
				if (RequestBytes != null && RequestBytes.Length != 0)
					{
					int offset = upload.Length;
					upload = CopyResized(upload, upload.Length + RequestBytes.Length);
					this.CopyInto(RequestBytes, upload, offset);
					}
				connection.SetPostData(upload);
				}

			try
				{
				// A transfer limit of 0 is set before sending.
				connection.SetTransferLimit(0L);
				if (!StringUtil.IsNullOrEmpty(LogFile))
					{
					Logger.Get(LogFile).LogFormat(2, "[Request] {0} {1}", new string[]{base.HttpMethod.ToUpper(), connection.GetUrl()});
					}
				if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "get"))
					{
					connection.Get(connection.GetUrl());
					}
				else if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "head"))
					{
					connection.Head(connection.GetUrl());
					}
				else if (StringHelper.EqualsIgnoreCase(base.HttpMethod, "put"))
					{
					connection.Put(connection.GetUrl());
					}
				else
					{
					connection.Post(connection.GetUrl());
					}
				base.ResponseBytes = connection.GetTransferredData();
				// Headers are stored lower-cased by name. Set-Cookie lines are skipped because
				// OnCookieSet already collects cookies into Attachments.
				string[] lines = StringUtil.Split(connection.GetReceivedHeaders(), "\r\n");
				for (int i = 0; i < lines.Length; i++)
					{
					string line = lines[i];
					if (line.IndexOf(": ") > -1)
						{
						string value = StringHelper.Substring(line, line.IndexOf(": ") + 2);
						line = StringHelper.Substring(line, 0, line.IndexOf(": "));
						if (!StringHelper.EqualsIgnoreCase(line, "Set-Cookie"))
							{
							base.Parameters.Put(line.ToLower(), value);
							}
						}
					}
				// The response charset comes from the content-type header. If it is missing or
				// cannot be used for decoding, the configured Charset is used instead.
				string charset = SetAuthentication(ReadBodyString());
				if (!StringUtil.IsNullOrEmpty(charset))
					{
					try
						{
						AuxiliaryText = StringUtil.GetString(base.ResponseBytes, charset);
						}
					catch (Exception)
						{
						AuxiliaryText = StringUtil.GetString(base.ResponseBytes, Charset);
						}
					}
				else
					{
					AuxiliaryText = StringUtil.GetString(base.ResponseBytes, Charset);
					}
				}
			catch (Exception ex)
				{
				// Whatever data arrived before the failure is still decoded, so ReadResponse can
				// show it.
				AuxiliaryText = StringUtil.GetString(connection.GetTransferredData(), Charset);
				throw new WrappedException2(ex);
				}
			finally
				{
				if (!StringUtil.IsNullOrEmpty(LogFile))
					{
					Logger.Get(LogFile).LogFormat(2, "[Response] {0}", new string[]{connection.GetStatusLine()});
					TextBuilder log = new TextBuilder();
					if (!StringUtil.IsNullOrEmpty(ConnectionId))
						{
						log.Append("\t[Connection: ").Append(ConnectionId).Append("]\t");
						}
					log.Append("[Request]\r\n[HTTP Headers]\r\n");
					log.Append("HTTP Auth Scheme: ").Append(connection.GetAuthScheme());
					log.Append("\r\nUser: ").Append(connection.GetUser());
					// Every password character is replaced with an asterisk before logging.
					log.Append("\r\nPassword: ").Append(StringUtil.RegexReplace(connection.GetPassword(), ".", "*")).Append("\r\n");
					// Scheme 4 is NTLM. With no user or password set, the log notes that cached
					// credentials are used, and a 401 adds that none were found.
					if (connection.GetAuthScheme() == 4 && StringUtil.IsNullOrEmpty(connection.GetUser()) && StringUtil.IsNullOrEmpty(connection.GetPassword()))
						{
						log.Append("NTLM: User and password were not specified, using credentials from the credential cache.\r\n");
						if (statusCode == 401)
							{
							log.Append("NTLM: The server requested authentication but credentials were not specified and none were found in credential cache.\r\n");
							}
						}
					log.Append(connection.Config("SentHeaders"));
					// Request and response bodies are logged only when KeepAlive is set or
					// LogVerbosity is at least 4.
					if (this.KeepAlive || LogVerbosity >= 4)
						{
						byte[] sent = connection.GetPostData();
						if (sent != null)
							{
							log.Append(StringUtil.GetString(sent));
							}
						}
					log.Append("\r\n");
					Logger.Get(LogFile).Log(3, log.ToString());
					log.Length = 0;
					if (!StringUtil.IsNullOrEmpty(ConnectionId))
						{
						log.Append("\t[Connection: " + ConnectionId + "]\t");
						}
					log.Append("[Response]\r\n[HTTP Headers]\r\n").Append(connection.GetStatusLine()).Append("\r\n").Append(connection.GetReceivedHeaders());
					if (KeepAlive || LogVerbosity >= 4)
						{
						byte[] received = connection.GetTransferredData();
						if (received != null)
							{
							log.Append(StringUtil.GetString(received));
							}
						}

					Logger.Get(LogFile).Log(3, log.ToString());
					}
				connection.Dispose();
				}
			}

		/// <summary>
		/// Extracts the charset parameter from a content-type value. Example: "text/html;
		/// charset=UTF-8" yields "UTF-8". A null or empty input, a missing charset, or a part
		/// without exactly one "=" yields an empty string.
		/// </summary>
		public string SetAuthentication(string contentType)
			{
			string charset = "";
			if (contentType != null && contentType != "")
				{
				string[] parts = StringHelper.Split(contentType, ";");
				for (int i = 0; i < parts.Length; i++)
					{
					string part = parts[i];
					string trimmed = part.Trim();
					if (trimmed.ToLower().StartsWith("charset"))
						{
						string[] pair = StringHelper.Split(trimmed, "=");
						if (pair.Length == 2)
							{
							charset = pair[1].Trim();
							break;
							}
						}
					}
				}
			return charset;
			}

		/// <summary>
		/// Builds the status line from the last reported version, code and text, for example
		/// "HTTP/1.1 200 OK".
		/// </summary>
		public override string ReadText()
			{
			int code = 999;
			TextBuilder builder = new TextBuilder();
			builder.Append("HTTP/");
			builder.Append(responseHttpVersion);
			builder.Append(" ");
			code = statusCode;
			builder.Append(code);
			builder.Append(" ");
			builder.Append(statusText);
			return builder.ToString();
			}

		public override string ReadStatusText()
			{
			int code = 999;
			TextBuilder builder = new TextBuilder();
			builder.Append("HTTP/");
			builder.Append(responseHttpVersion);
			builder.Append(" ");
			code = statusCode;
			builder.Append(code);
			builder.Append(" ");
			builder.Append(statusText);
			return builder.ToString();
			}

		public override int GetStatusCode()
			{
			return statusCode;
			}

		/// <summary>
		/// Returns the stored content-type response header, or null when there is none.
		/// </summary>
		public override string ReadBodyString()
			{
			object contentType = base.Parameters.Get("content-type");
			if (contentType is string)
				{
				return (string)contentType;
				}
			return null;
			}

		public override string ReadResponse()
			{
			return AuxiliaryText;
			}

		public override byte[] ReadResponseBytes()
			{
			return base.ResponseBytes;
			}

		/// <summary>
		/// The stream holds the decoded text re-encoded in Charset, not the raw response bytes; it
		/// is null when no text was stored.
		/// </summary>
		public override System.IO.Stream ReadResponseStream()
			{
			if (AuxiliaryText != null)
				{
				return new MemoryStream(StringUtil.GetBytes(AuxiliaryText, Charset));
				}

			return null;
			}

		public ObjectList3 GetCookies2()
			{
			return messages;
			}

		public byte[] GetBody()
			{
			return this.body;
			}

		/// <summary>
		/// Each field becomes a form-data header, a blank line, the URL-encoded value, LF, the
		/// boundary line and LF. No fields gives an empty string.
		/// </summary>
		private string BuildMultipartFields(PropertyMap fields)
			{
			TextBuilder builder = new TextBuilder();
			IReadable iterator = fields.GetKeys();
			while (iterator.HasValue())
				{
				string name = (string)iterator.GetValueObject();
				string header = "Content-Disposition: form-data; name=\"" + name + "\"\n\n";
				if (StringUtil.IsNullOrEmpty(ResponseText))
					{
					CreateBoundary();
					}
				builder.Append(header);
				builder.Append(StringUtil.UrlEncode((string)fields.Get(name)));
				builder.Append('\n');
				builder.Append(StringUtil.GetString(ResponseData, Charset));
				builder.Append('\n');
				}
			return builder.ToString();
			}

		/// <summary>
		/// Appends one file part to RequestBytes: the part header, the file bytes and then LF,
		/// boundary, LF. RequestBytes must be non-null. A file that cannot be read contributes no
		/// bytes and raises no error.
		/// </summary>
		public override void SetContent(string name, string fileName)
			{
			string file = fileName;
			string fieldName = name;
			string header = "Content-Disposition: form-data; name=\"" + fieldName + "\"; filename=\"" + file + "\"\nContent-Type: application/octet-stream\n\n";
			int offset = RequestBytes.Length;
			if (StringUtil.IsNullOrEmpty(ResponseText))
				{
				CreateBoundary();
				}
			byte[] headerBytes = StringUtil.GetBytes(header, Charset);
			RequestBytes = CopyResized(RequestBytes, RequestBytes.Length + headerBytes.Length);
			this.CopyInto(headerBytes, RequestBytes, offset);
			byte[] content = new byte[0];
			try
				{
				content = StringUtil.ReadFileBytes(this.Settings, file);
				}
			catch (Exception)
				{
				}
			offset = RequestBytes.Length;
			RequestBytes = CopyResized(RequestBytes, RequestBytes.Length + content.Length);
			this.CopyInto(content, RequestBytes, offset);
			offset = RequestBytes.Length;
			// Example: with 100 bytes already present and a 40-byte boundary, the array grows to
			// 142, LF goes at 100, the boundary at 101 to 140 and LF at 141.
			RequestBytes = CopyResized(RequestBytes, RequestBytes.Length + ResponseData.Length + 2);
			RequestBytes[offset] = 10;
			this.CopyInto(ResponseData, RequestBytes, offset + 1);
			RequestBytes[ResponseData.Length + offset + 1] = 10;
			}

		public void OnStatusReceived(int code, string description)
			{
			if (eventSink != null)
				{
				eventSink.OnStatusReceived(code, description);
				}
			statusCode = code;
			statusText = description;
			}

		public void OnConnectionLog(string source, int code, string description)
			{
			if (eventSink != null)
				{
				eventSink.OnConnectionLog(source, code, description);
				}
			}

		public void OnSending(int code, string description)
			{
			if (eventSink != null)
				{
				eventSink.OnSending(code, description);
				}
			}

		public void OnRequestComplete(int code)
			{
			if (eventSink != null)
				{
				eventSink.OnRequestComplete(code);
				}
			}

		/// <summary>
		/// The sink is always notified. The stored status is overwritten only when
		/// StringUtil.KeepErrorStatus returns false.
		/// </summary>
		public void OnErrorStatus(int code, string description)
			{
			if (eventSink != null)
				{
				eventSink.OnErrorStatus(code, description);
				}
			if (!StringUtil.KeepErrorStatus())
				{
				statusCode = code;
				statusText = description;
				}
			}

		public void OnHeaderReceived(string field, string value)
			{
			if (eventSink != null)
				{
				eventSink.OnHeaderReceived(field, value);
				}
			}

		/// <summary>
		/// With FollowRedirects set, the redirect is accepted whatever the sink decided. Headers
		/// and cookies gathered so far are cleared, so only the final response's remain.
		/// </summary>
		public void OnRedirect(string location, bool[] accept)
			{
			if (eventSink != null)
				{
				eventSink.OnRedirect(location, accept);
				}
			if (FollowRedirects)
				{
				accept[0] = true;
				base.Parameters.Clear();
				this.Attachments.Clear();
				}
			}

		/// <summary>
		/// Cookie attributes are appended to the value in Set-Cookie form. A repeated name turns
		/// the stored string into a list of both values, and later repeats are added to that list.
		/// </summary>
		public void OnCookieSet(string name, string value, string expires, string domain, string path, bool secure)
			{
			if (eventSink != null)
				{
				eventSink.OnCookieSet(name, value, expires, domain, path, secure);
				}
			string cookie = value;
			if (!StringUtil.IsNullOrEmpty(expires))
				{
				cookie = cookie + "; expires=" + expires;
				}
			if (!StringUtil.IsNullOrEmpty(domain))
				{
				cookie = cookie + "; domain=" + domain;
				}
			if (!StringUtil.IsNullOrEmpty(path))
				{
				cookie = cookie + "; path=" + path;
				}
			if (secure)
				{
				cookie += "; secure";
				}
			if (this.Attachments.ContainsKey(name))
				{
				if (this.Attachments.Get(name) is ObjectList3)
					{
					((ObjectList3)this.Attachments.Get(name)).Add(cookie);
					}
				else
					{
					ObjectList3 values = new ObjectList3();
					values.Add((string)this.Attachments.Get(name));
					values.Add(cookie);
					this.Attachments.Remove(name);
					this.Attachments.Put(name, values);
					}
				}
			else
				{
				this.Attachments.Put(name, cookie);
				}
			}

		public void OnResponseStatus(string version, int code, string description)
			{
			if (eventSink != null)
				{
				eventSink.OnResponseStatus(version, code, description);
				}
			responseHttpVersion = version;
			statusCode = code;
			statusText = description;
			}

		public void OnRequestStarted(int direction)
			{
			if (eventSink != null)
				{
				eventSink.OnRequestStarted(direction);
				}
			}

		public void OnDataReceived(int direction, long bytesTransferred, int percentDone, byte[] data)
			{
			if (eventSink != null)
				{
				eventSink.OnDataReceived(direction, bytesTransferred, percentDone, data);
				}
			}

		public void OnMessage(string message)
			{
			if (eventSink != null)
				{
				eventSink.OnMessage(message);
				}
			messages.Add(message);
			}

		/// <summary>
		/// accept[0] is passed through ResultBase.j with the settings and certificate; an exception
		/// leaves it unchanged. The sink then sees the result and may change it. The certificate,
		/// issuer and subject are kept afterwards.
		/// </summary>
		public void OnContentReceived(byte[] certificate, string subject, string issuer, string status, bool[] accept)
			{
			try
				{
				accept[0] = ResultBase.j(this.Settings, certificate, accept[0]);
				}
			catch (Exception)
				{
				}
			if (eventSink != null)
				{
				eventSink.OnContentReceived(certificate, subject, issuer, status, accept);
				}
			this.body = certificate;
			SubmitLabel = issuer;
			ClientId = subject;
			}

		/// <summary>
		/// Returns a new array of the given length holding the leading bytes of source. It
		/// truncates when shorter and zero-pads when longer, for example 3 bytes resized to 5 ends
		/// in two zeros.
		/// </summary>
		public byte[] CopyResized(byte[] source, int length)
			{
			byte[] result = new byte[length];
			int count = length < source.Length ? length : source.Length;
			for (int i = 0; i < count; i++)
				{
				result[i] = source[i];
				}
			return result;
			}

		/// <summary>
		/// Copies only as many bytes as fit after offset; any excess bytes from source are dropped
		/// without error.
		/// </summary>
		public void CopyInto(byte[] source, byte[] target, int offset)
			{
			int count = target.Length - offset;
			count = count < source.Length ? count : source.Length;
			for (int i = 0; i < count; i++)
				{
				target[offset + i] = source[i];
				}
			}

		public string GetUserAgent()
			{
			return UserAgentText;
			}

		public void SetUserAgent(string userAgent)
			{
			UserAgentText = userAgent;
			}

		public void SetEventSink(IHttpEventSink sink)
			{
			eventSink = sink;
			}

		public void OnAuthLog(int code, string scheme, string details)
			{
			}
		}
	}
