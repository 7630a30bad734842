using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// The names the request runners and executors read the settings by.
	/// </summary>
	internal partial class HttpRequestConfig
	{
		/// <summary>
		/// Names whose values are masked in logged requests (see SetSensitiveParams).
		/// </summary>
		private ItemList<string> sensitiveParamNames;

		private bool streaming;

		public void SetStreaming(bool value)
		{
			this.streaming = value;
		}

		public bool GetStreaming()
		{
			return this.streaming;
		}

		/// <summary>
		/// The Accept header; it is kept in the "method" setting, which the "accept" input fills.
		/// </summary>
		public void SetAccept(string value)
		{
			this.SetMethod(value);
		}

		public void SetAcceptType(string value)
		{
			this.SetMethod(value);
		}

		public void SetAuthorizationHeader(string value)
		{
			this.SetAuthentication(value);
		}

		public void Q(string value)
		{
			this.SetAuthentication(value);
		}

		public void EM(string value)
		{
			this.SetContentType(value);
		}

		public string A()
		{
			return this.GetConnectionPoolKey();
		}

		public string EK(string name)
		{
			return this.GetHeader(name);
		}

		public string c()
		{
			return this.GetConnectionId();
		}

		public string r()
		{
			return this.GetAuthentication();
		}

		public string t()
		{
			return this.GetAuthScheme();
		}

		public IList<string> u()
		{
			return this.GetExtraLines();
		}

		public string v()
		{
			return this.GetContentEncoding();
		}

		public KeyValueMap<string, string> x()
		{
			return this.GetCookies();
		}

		public string y()
		{
			return this.GetCharset();
		}

		public string gA()
		{
			return this.GetKerberosKeytabFile();
		}

		public int gD()
		{
			return this.GetFirewallPort();
		}

		public string gI()
		{
			return this.GetFirewallUser();
		}

		public string gP()
		{
			return this.GetHttpVersion();
		}

		public string gS()
		{
			return this.GetFirewallServer();
		}

		/// <summary>
		/// The recorded-reply (test) file the request is answered from instead of the network.
		/// </summary>
		public string gW()
		{
			return this.GetPostData();
		}

		public string gb()
		{
			return this.GetErrorMessageEncoding();
		}

		public string gc()
		{
			return this.GetKerberosToken();
		}

		public string ge()
		{
			return this.GetContentType();
		}

		public string gf()
		{
			return this.GetLocalFile();
		}

		public bool gg()
		{
			return this.GetEncodeSensitivePostData();
		}

		public string gj()
		{
			return this.GetFirewallPassword();
		}

		public PropertyMap go()
		{
			return this.GetHeaders();
		}

		public string gq()
		{
			return this.GetIfModifiedSince();
		}

		public string gt()
		{
			return this.GetFirewallType();
		}

		public string gu()
		{
			return this.GetKerberosKdc();
		}

		public string gv()
		{
			return this.GetLocalHost();
		}

		public string gx()
		{
			return this.GetKerberosSpn();
		}

		public string gz()
		{
			return this.GetLogFile();
		}

		public string hD()
		{
			return this.GetProxyPassword();
		}

		public string hI()
		{
			return this.GetProxySslType();
		}

		public int hS()
		{
			return this.GetProxyPort();
		}

		public string hb()
		{
			return this.GetProxyAuthScheme();
		}

		public string hc()
		{
			return this.GetSslClientCertType();
		}

		public string hg()
		{
			return this.GetPassword();
		}

		public string hh()
		{
			return this.GetProxyAuto();
		}

		public string hj()
		{
			return this.GetProxyExceptions();
		}

		public string hl()
		{
			return this.GetSslClientCertPassword();
		}

		public bool hm()
		{
			return this.GetRetryOnCommonError();
		}

		public string hn()
		{
			return this.GetProxyAuthToken();
		}

		public string ho()
		{
			return this.GetProxyUser();
		}

		public string hq()
		{
			return this.GetSslCert();
		}

		public string hr()
		{
			return this.GetReferer();
		}

		public string ht()
		{
			return this.GetProxyServer();
		}

		public string hu()
		{
			return this.GetSslClientCertSubject();
		}

		public string hx()
		{
			return this.GetSslClientCert();
		}
	}
}
