/*
 * Holds the settings for one HTTP request and runs it through an abstract Execute that subclasses
 * implement. ApplySettings copies named values from a RequestContext3 into fields, checking the
 * URL prefix, header pairing, the HTTP version and the required ports as it goes. Each verb helper
 * sets HttpMethod, runs Execute and returns ReadResponse, and the Url variants first replace the
 * target URL. The remaining methods are plain accessors that let callers change any setting
 * between runs.
 */
using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Fields with initializers hold the defaults used when the context gives no value;
	/// ApplySettings replaces them only for keys that are present.
	/// </summary>
	internal abstract class HttpRequestBase : HttpBase
	{
		protected internal RequestContext3 Settings;

		protected internal string Url;

		protected internal string[] HeaderNames;

		protected internal string[] HeaderValues;

		protected internal string[] InternalConfig;

		protected internal string UserName;

		protected internal string Password;

		protected internal string ProxyServer;

		protected internal string ProxyUser;

		protected internal string ProxyPassword;

		protected internal string ProxyDomain;

		protected internal string ProxyAuthToken;

		protected internal string FirewallServer;

		protected internal string FirewallUser;

		protected internal string FirewallPassword;

		protected internal string FirewallType;

		protected internal string ContentType;

		protected internal string PostData;

		protected internal string IfModifiedSince;

		protected internal string HttpMethod;

		protected internal string AuxiliaryText;

		protected internal byte[] ResponseBytes;

		protected internal string ResponseText;

		protected internal byte[] ResponseData;

		protected internal string RecordToFile;

		protected internal string Referer;

		protected internal string Authentication;

		protected internal IHttpEventSink Callback;

		protected internal string LogFile;

		protected internal string ConnectionId;

		protected internal string CustomTag;

		protected internal bool UseManagedSecurityApi;

		protected internal abstract void Execute();

		public abstract void SetContent(string url, string requestdata);

		public abstract string ReadText();

		public abstract string ReadStatusText();

		public abstract int GetStatusCode();

		public abstract string ReadBodyString();

		public abstract string ReadResponse();

		public abstract byte[] ReadResponseBytes();

		public abstract Stream ReadResponseStream();

		protected internal PropertyMap Headers = new PropertyMap();

		protected internal string Payload = "";

		protected internal string KerberosSpn = "";

		protected internal string KerberosRealm = "";

		protected internal string KerberosKdc = "";

		protected internal string ProxyAutoDetect = "false";

		protected internal int ProxyPort = -1;

		protected internal string ProxySslType = "auto";

		protected internal int FirewallPort = -1;

		protected internal PropertyMap Cookies = new PropertyMap();

		/// <summary>
		/// Default timeout used unless the context gives a non-empty "timeout" value.
		/// </summary>
		protected internal int Timeout = 60;

		protected internal bool FollowRedirects = true;

		protected internal PropertyMap Attachments = new PropertyMap();

		protected internal PropertyMap Parameters = new PropertyMap();

		protected internal byte[] RequestBytes = new byte[0];

		protected internal byte[] ExtraBytes = new byte[0];

		protected internal PropertyMap FormFields = new PropertyMap();

		protected internal string HttpVersion = "1.1";

		protected internal string EncType = "URL";

		protected internal bool KeepAlive = true;

		protected internal string Charset = "utf-8";

		protected internal string SubmitLabel = "";

		protected internal string ClientId = "";

		protected internal int LogVerbosity = 1;

		public HttpRequestBase()
		{
		}

		public HttpRequestBase(RequestContext3 command)
		{
			this.Settings = command;
			ApplySettings(command);
		}

		/// <summary>
		/// The url argument replaces the one read from the context after ApplySettings has checked
		/// that one. The replacement is not checked against the http/https prefix.
		/// </summary>
		public HttpRequestBase(string url, RequestContext3 c)
		{
			this.Settings = c;
			ApplySettings(c);
			this.Url = url;
		}

		/// <summary>
		/// Joins pairs as key=value with "&amp;" between them. Values are URL-encoded and keys are
		/// left as they are. An empty map gives an empty string.
		/// </summary>
		protected internal string BuildQueryString(PropertyMap data)
		{
			TextBuilder buf = new TextBuilder();
			var keys = data.GetKeys();
			while (keys.HasValue())
			{
				var key = (string)(keys.GetValueObject());
				if (buf.Length > 0)
				{
					buf.Append("&");
				}

				buf.Append(key);
				buf.Append("=");
				buf.Append(StringUtil.UrlEncode((string)data.Get(key)));
			}

			return buf.ToString();
		}

		/// <summary>
		/// Reads every option from the context in a fixed order. The URL check comes first, so a
		/// bad scheme throws before any other field is touched. The prefix test ignores case, and a
		/// null URL passes.
		/// </summary>
		protected internal void ApplySettings(RequestContext3 c)
		{
			this.Settings = c;
			this.Url = c.GetValue("url");
			if (Url != null && !Url.ToLower().StartsWith("http://") && !Url.ToLower().StartsWith("https://"))
			{
				throw LocalizedMessages.CreateError("HttpException", "The url must begin with http:// or https://", Array.Empty<object>());
			}

			this.UserName = c.GetValue("user");
			this.Password = c.GetValue("password");
			this.Payload = c.GetValue(iPr.uM);
			this.KerberosSpn = c.GetValue("kerberosspn");
			this.KerberosRealm = c.GetValue("kerberosrealm");
			this.KerberosKdc = c.GetValue("kerberoskdc");
			// Context names starting with "cookie:" become cookies; Substring(7) removes that
			// seven-character prefix, so "cookie:session" is stored as "session".
			var cookiesList = Settings.GetInputItem().GetNamesWithPrefix("cookie:*");
			if (cookiesList != null)
			{
				for (int i = 0; i < cookiesList.Length; i++)
				{
					string theCookie = cookiesList[i];
					Cookies.Put(StringHelper.Substring(theCookie, 7), this.Settings.GetValue(theCookie));
				}
			}

			if (c.GetValueCount("internalconfig") > 0)
			{
				var internalConfigCount = c.GetInputItem().GetCount("internalconfig");
				this.InternalConfig = new string[internalConfigCount];
				for (int i = 0; i < internalConfigCount; i++)
				{
					InternalConfig[i] = c.GetValueAt("internalconfig", i);
				}
			}

			this.RecordToFile = c.GetValue("recordtofile");
			// Header names and values are paired by position, so their counts must match. Two
			// names with one value throws before any header is stored.
			if (c.GetValueCount("header:name") > 0)
			{
				var nameCount = c.GetInputItem().GetCount("header:name");
				var valueCount = c.GetValueCount("header:value");
				if (nameCount != valueCount)
				{
					throw new WrappedException2("Mismatch between header:name and header:value parameters");
				}

				this.HeaderNames = new string[nameCount];
				this.HeaderValues = new string[valueCount];
				for (int i = 0; i < nameCount; i++)
				{
					var curName = c.GetValueAt("header:name", i);
					var curValue = c.GetValueAt("header:value", i);
					HeaderNames[i] = curName;
					HeaderValues[i] = curValue;
					Headers.Put(curName, curValue);
				}
			}

			// A non-empty "timeout" must parse as an integer; otherwise the default stays.
			if (!StringUtil.IsNullOrEmpty(c.GetValue("timeout")))
			{
				Timeout = StringUtil.GetRequiredInt(c, "timeout", "http");
			}

			this.ProxyServer = c.GetValue("proxy_server");
			// Auto-detect is stored in lowercase, with "false" when empty, so the "true" test
			// below is exact.
			this.ProxyAutoDetect = c.GetValue("proxy_auto");
			if (StringUtil.IsNullOrEmpty(this.ProxyAutoDetect))
			{
				this.ProxyAutoDetect = "false";
			}
			else
			{
				this.ProxyAutoDetect = this.ProxyAutoDetect.ToLower();
			}

			// Manual proxy details are read only when a proxy server is given and auto-detect is
			// off, and then "proxy_port" is required.
			if (!StringUtil.IsNullOrEmpty(ProxyServer) && !this.ProxyAutoDetect.Equals("true"))
			{
				this.ProxyPort = StringUtil.GetRequiredInt(c, "proxy_port", "http");
				this.ProxyUser = c.GetValue("proxy_user");
				this.ProxyPassword = c.GetValue("proxy_password");
				this.ProxyAuthToken = c.GetValue("proxy_authtoken");
				this.ProxyDomain = c.GetValue(iPr.yM);
				var type = c.GetValue("proxy_ssltype");
				if (type != null)
				{
					this.ProxySslType = type;
				}
			}

			var firewallServer = c.GetValue("firewall_server");
			this.SetFirewallServer(firewallServer);
			// The firewall server is always stored, even when empty, but the port, user, password
			// and type are read only when it is non-empty.
			if (!StringUtil.IsNullOrEmpty(firewallServer))
			{
				this.SetFirewallPort(StringUtil.GetRequiredInt(c, "firewall_port", "http"));
				var userName = c.GetValue("firewall_user");
				SetFirewallUser(userName);
				var password = c.GetValue("firewall_password");
				this.SetFirewallPassword(password);
				var type = c.GetValue("firewall_type");
				SetFirewallType(type);
			}

			this.HttpMethod = c.GetValue("method");
			// A missing value keeps redirects on; any other value is parsed as a boolean.
			if (StringUtil.IsNullOrEmpty(c.GetValue("followredirects")))
			{
				this.FollowRedirects = true;
			}
			else
			{
				FollowRedirects = ValueConverter3.ParseBool(c.GetValue("followredirects"));
			}

			this.IfModifiedSince = c.GetValue("ifmodifiedsince");
			this.ContentType = c.GetValue("contenttype");
			// SetData ignores an empty "data" value, so post data already set is kept.
			this.SetData(c.GetValue("data"));
			SetHttpVersion(c.GetValue(""));
			this.EncType = c.GetValue("enctype");
			if (StringUtil.IsNullOrEmpty(EncType))
			{
				EncType = "URL";
			}

			var referer = c.GetValue("referer");
			if (!StringUtil.IsNullOrEmpty(referer))
			{
				this.Referer = referer;
			}

			var charset = c.GetValue("charset");
			if (!StringUtil.IsNullOrEmpty(charset))
			{
				this.Charset = charset;
			}

			// The log file, level and connection id are read only when a verbosity is given; a
			// level that does not parse becomes 1.
			if (!StringUtil.IsNullOrEmpty(c.GetValue("verbosity")))
			{
				this.LogFile = c.GetValue("logfile");
				this.LogVerbosity = StringUtil.ParseInt(c.GetValue("verbosity"), 1);
				this.ConnectionId = c.GetValue("connectionid");
			}

			this.UseManagedSecurityApi = StringUtil.ParseBool(c.GetValue("UseManagedSecurityAPI"), false);
		}

		public void SetKeepAlive(bool keepalive)
		{
			this.KeepAlive = keepalive;
		}

		public void SetRecordToFile(string recordFile)
		{
			RecordToFile = recordFile;
		}

		public void SetLogFile(string logfile)
		{
			this.LogFile = logfile;
		}

		public void SetVerbosity(int level)
		{
			LogVerbosity = level;
		}

		public void AddFormField(string name, string value)
		{
			FormFields.Put(name, value);
		}

		public void SetCallback(IHttpEventSink port)
		{
			Callback = port;
		}

		public void AddHeader(string name, string value)
		{
			Headers.Put(name, value);
		}

		/// <summary>
		/// Each verb helper sets the lowercase method name before Execute, so the subclass sees the
		/// method it should send.
		/// </summary>
		public string Get()
		{
			HttpMethod = "get";
			Execute();
			return ReadResponse();
		}

		/// <summary>
		/// Replaces Url without the http/https check that ApplySettings applies.
		/// </summary>
		public string GetUrl(string url)
		{
			this.Url = url;
			this.HttpMethod = "get";
			Execute();
			return ReadResponse();
		}

		public string Post()
		{
			HttpMethod = "post";
			Execute();
			return ReadResponse();
		}

		public string PostUrl(string url)
		{
			this.Url = url;
			HttpMethod = "post";
			Execute();
			return ReadResponse();
		}

		public string Put()
		{
			HttpMethod = "put";
			Execute();
			return ReadResponse();
		}

		public string PutUrl(string url)
		{
			this.Url = url;
			HttpMethod = "put";
			Execute();
			return ReadResponse();
		}

		public string Patch()
		{
			HttpMethod = "patch";
			Execute();
			return ReadResponse();
		}

		public string PatchUrl(string url)
		{
			this.Url = url;
			this.HttpMethod = "patch";
			Execute();
			return ReadResponse();
		}

		public string Delete()
		{
			HttpMethod = "delete";
			Execute();
			return ReadResponse();
		}

		public string DeleteUrl(string url)
		{
			this.Url = url;
			HttpMethod = "delete";
			Execute();
			return ReadResponse();
		}

		public string Head()
		{
			HttpMethod = "head";
			Execute();
			return ReadResponse();
		}

		public string HeadUrl(string url)
		{
			this.Url = url;
			HttpMethod = "head";
			Execute();
			return ReadResponse();
		}

		public string Upload()
		{
			HttpMethod = "upload";
			Execute();
			return ReadResponse();
		}

		/// <summary>
		/// Runs with whatever HttpMethod is already set, for example the "method" value read from
		/// the context.
		/// </summary>
		public string Send()
		{
			Execute();
			return ReadResponse();
		}

		public string UploadUrl(string url)
		{
			this.Url = url;
			HttpMethod = "upload";
			Execute();
			return ReadResponse();
		}

		/// <summary>
		/// Clears only headers, cookies, post data and form fields. URL, credentials, proxy,
		/// firewall, attachments and parameters stay for the next request.
		/// </summary>
		public void Reset()
		{
			Headers = new PropertyMap();
			HeaderNames = null;
			HeaderValues = null;
			Cookies = new PropertyMap();
			PostData = null;
			FormFields = new PropertyMap();
		}

		public PropertyMap GetAttachments()
		{
			return Attachments;
		}

		public void SetAttachments(PropertyMap ent)
		{
			this.Attachments = ent;
		}

		public void SetParameters(PropertyMap cks)
		{
			Parameters = cks;
		}

		public PropertyMap GetParameters()
		{
			return Parameters;
		}

		public string GetSubmitLabel()
		{
			return SubmitLabel;
		}

		public void SetSubmitLabel(string label)
		{
			this.SubmitLabel = label;
		}

		public string GetClientId()
		{
			return ClientId;
		}

		public void SetClientId(string id)
		{
			ClientId = id;
		}

		public string GetHttpVersion()
		{
			return HttpVersion;
		}

		/// <summary>
		/// Null gives "1.1", and "1" or "1.0" give "1.0". Any other text throws and leaves the old
		/// value in place.
		/// </summary>
		public void SetHttpVersion(string ver)
		{
			if (ver == null)
			{
				HttpVersion = "1.1";
			}
			else if (ver.Equals("1.0") || ver.Equals("1"))
			{
				HttpVersion = "1.0";
			}
			else if (ver.Equals("1.1"))
			{
				HttpVersion = "1.1";
			}
			else
			{
				throw new WrappedException2("Unknown HTTP Protocol version: " + ver);
			}
		}

		public string GetRequestUrl()
		{
			return Url;
		}

		public void SetRequestUrl(string url)
		{
			this.Url = url;
		}

		public void SetHeaders(PropertyMap hdrs)
		{
			this.Headers = hdrs;
		}

		public PropertyMap GetHeaders()
		{
			return Headers;
		}

		public string GetUserName()
		{
			return UserName;
		}

		public void SetUserName(string user)
		{
			this.UserName = user;
		}

		public string GetPassword()
		{
			return Password;
		}

		public void SetPassword(string pwd)
		{
			this.Password = pwd;
		}

		public string GetPayload()
		{
			return Payload;
		}

		public void SetPayload(string t)
		{
			Payload = t;
		}

		public string GetKerberosSpn()
		{
			return KerberosSpn;
		}

		public void SetKerberosSpn(string s)
		{
			this.KerberosSpn = s;
		}

		public string GetProxyServer()
		{
			return ProxyServer;
		}

		public void SetProxyServer(string proxy)
		{
			this.ProxyServer = proxy;
		}

		public string GetProxyAutoDetect()
		{
			return ProxyAutoDetect;
		}

		public void SetProxyAutoDetect(string s)
		{
			ProxyAutoDetect = s;
		}

		public void SetProxyPort(int port)
		{
			this.ProxyPort = port;
		}

		public int GetProxyPort()
		{
			return ProxyPort;
		}

		public void SetProxyUser(string proxyUser)
		{
			this.ProxyUser = proxyUser;
		}

		public string GetProxyUser()
		{
			return ProxyUser;
		}

		public void SetProxyPassword(string proxyPwd)
		{
			this.ProxyPassword = proxyPwd;
		}

		public string GetProxyPassword()
		{
			return ProxyPassword;
		}

		public void SetProxyDomain(string proxyDomain)
		{
			this.ProxyDomain = proxyDomain;
		}

		public string GetProxyDomain()
		{
			return ProxyDomain;
		}

		public void SetProxyAuthToken(string proxyAuthToken)
		{
			this.ProxyAuthToken = proxyAuthToken;
		}

		public string GetProxyAuthToken()
		{
			return ProxyAuthToken;
		}

		public void SetProxySslType(string type)
		{
			ProxySslType = type;
		}

		public string GetProxySslType()
		{
			return ProxySslType;
		}

		public void SetFirewallServer(string server)
		{
			FirewallServer = server;
		}

		public string GetFirewallServer()
		{
			return FirewallServer;
		}

		public void SetFirewallPort(int port)
		{
			FirewallPort = port;
		}

		public int GetFirewallPort()
		{
			return FirewallPort;
		}

		public void SetFirewallUser(string user)
		{
			FirewallUser = user;
		}

		public string GetFirewallUser()
		{
			return FirewallUser;
		}

		public void SetFirewallPassword(string pwd)
		{
			FirewallPassword = pwd;
		}

		public string GetFirewallPassword()
		{
			return FirewallPassword;
		}

		public string GetFirewallType()
		{
			return FirewallType;
		}

		public void SetFirewallType(string type)
		{
			FirewallType = type;
		}

		public string GetAuthentication()
		{
			return Authentication;
		}

		public void SetAuthentication(string authentication)
		{
			this.Authentication = authentication;
		}

		public PropertyMap GetCookies()
		{
			return Cookies;
		}

		public void SetCookies(PropertyMap query)
		{
			Cookies = query;
		}

		public void AddCookie(string name, string value)
		{
			Cookies.Put(name, value);
		}

		public int GetTimeout()
		{
			return Timeout;
		}

		public void SetTimeout(int timeout)
		{
			this.Timeout = timeout;
		}

		public string GetContentType()
		{
			return ContentType;
		}

		public void SetContentType(string contentType)
		{
			this.ContentType = contentType;
		}

		public string GetPostData()
		{
			return PostData;
		}

		public void SetPostData(string data)
		{
			this.SetData(data);
		}

		/// <summary>
		/// When no post data is set, non-empty form fields are encoded as a query string and used
		/// as the body. Otherwise PostData is returned as is, which may be null.
		/// </summary>
		public string GetRequestBody()
		{
			if (PostData == null || PostData.Equals(""))
			{
				if (FormFields.Size() > 0)
				{
					return BuildQueryString(this.FormFields);
				}
			}

			return PostData;
		}

		public void SetData(string data)
		{
			if (!StringUtil.IsNullOrEmpty(data))
			{
				if (data.StartsWith("file://", StringComparison.Ordinal))
				{
					PostData = StringUtil.ReadFile(StringHelper.Substring(data, "file://".Length));
				}
				else
				{
					PostData = data;
				}
			}
		}

		public void SetIfModifiedSince(string data)
		{
			this.IfModifiedSince = data;
		}

		public string GetIfModifiedSince()
		{
			return IfModifiedSince;
		}

		public bool GetFollowRedirects()
		{
			return FollowRedirects;
		}

		public void SetFollowRedirects(bool follow)
		{
			this.FollowRedirects = follow;
		}

		public string GetReferer()
		{
			return Referer;
		}

		public void SetReferer(string r)
		{
			this.Referer = r;
		}

		public string GetCharset()
		{
			return Charset;
		}

		public void SetCharset(string c)
		{
			this.Charset = c;
		}

		public void SetCustomTag(string distFile)
		{
			this.CustomTag = distFile;
		}
	}
}
