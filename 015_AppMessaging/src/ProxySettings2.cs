namespace App.Messaging
{
	/// <summary>
	/// The firewall a connection goes through (tunnel, SOCKS, or a proxy with NTLM, Negotiate or
	/// Digest): type, host, port and credentials, and the state of the firewall connection.
	/// </summary>
	internal sealed class ProxySettings2 : CloneableBase
	{
		private bool autoDetect;
		private int firewallType;
		private string host = "";
		private int port;
		private string user = "";
		private string password = "";
		private string authorization = "";
		private string userAgent = "";
		private string connectTarget = "";
		private bool connected;
		private bool enabled = true;

		public bool GetAutoDetect()
		{
			return autoDetect;
		}

		public void SetAutoDetect(bool value)
		{
			autoDetect = value;
		}

		public int GetFirewallType()
		{
			return firewallType;
		}

		public void SetFirewallType(int value)
		{
			firewallType = value;
		}

		public string GetHost()
		{
			return host;
		}

		public void SetHost(string value)
		{
			host = StringUtil2.NullToEmpty(value);
		}

		public int GetPort()
		{
			return port;
		}

		public void SetPort(int value)
		{
			port = value;
		}

		public string GetUser()
		{
			return user;
		}

		/// <summary>
		/// The user and the password make the Basic authorization; setting either rebuilds it.
		/// </summary>
		public void SetUser(string value)
		{
			user = StringUtil2.NullToEmpty(value);
			UpdateAuthorization();
		}

		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string value)
		{
			password = StringUtil2.NullToEmpty(value);
			UpdateAuthorization();
		}

		/// <summary>The encoded "user:password", without the scheme name.</summary>
		public string GetAuthorization()
		{
			return authorization;
		}

		public void SetAuthorization(string value)
		{
			authorization = StringUtil2.NullToEmpty(value);
		}

		public string GetUserAgent()
		{
			return userAgent;
		}

		public void SetUserAgent(string value)
		{
			userAgent = StringUtil2.NullToEmpty(value);
		}

		/// <summary>The request URI a Digest proxy authenticates the CONNECT for.</summary>
		public string GetConnectTarget()
		{
			return connectTarget;
		}

		public void SetConnectTarget(string value)
		{
			connectTarget = StringUtil2.NullToEmpty(value);
		}

		public bool IsConnected()
		{
			return connected;
		}

		public void SetConnected(bool value)
		{
			connected = value;
		}

		/// <summary>False while the proxy exceptions list bypasses the firewall for the current host.</summary>
		public bool IsEnabled()
		{
			return enabled;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		private void UpdateAuthorization()
		{
			authorization = user.Length == 0 ? "" : StringUtil2.Encode(1, user + ":" + password);
		}
	}
}
