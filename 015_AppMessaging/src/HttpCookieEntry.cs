using System;

namespace App.Messaging
{
	/// <summary>
	/// A cookie the HTTP client keeps: the name and value it sends back, and the attributes of the
	/// Set-Cookie header it came from. User-defined cookies were set by the caller rather than
	/// received. Two entries are the same cookie when name, domain and path match.
	/// </summary>
	internal sealed class HttpCookieEntry
	{
		private string name;
		private string value;
		private string expires;
		private string domain;
		private string path;
		private bool secure;
		private bool userDefined;

		public HttpCookieEntry() : this("", "", "", "", "", false, true)
		{
		}

		public HttpCookieEntry(string name, string value, string expires, string domain, string path, bool secure, bool userDefined)
		{
			this.name = name;
			this.value = value;
			this.expires = expires;
			this.domain = domain;
			this.path = path;
			this.secure = secure;
			this.userDefined = userDefined;
		}

		/// <summary>
		/// Reads a Set-Cookie value ("name=value; Expires=…; Domain=…; Path=…; Secure"); null when
		/// it has no name.
		/// </summary>
		public static HttpCookieEntry Parse(string header)
		{
			string[] parts = header.Split(';');
			int equals = parts[0].IndexOf('=');
			if (equals <= 0)
			{
				return null;
			}
			HttpCookieEntry cookie = new HttpCookieEntry(parts[0].Substring(0, equals).Trim(), parts[0].Substring(equals + 1).Trim(), "", "", "", false, false);
			for (int i = 1; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				int at = part.IndexOf('=');
				string key = (at < 0 ? part : part.Substring(0, at)).Trim().ToLower();
				string text = at < 0 ? "" : part.Substring(at + 1).Trim();
				if (key == "expires")
				{
					cookie.expires = text;
				}
				else if (key == "domain")
				{
					cookie.domain = text;
				}
				else if (key == "path")
				{
					cookie.path = text;
				}
				else if (key == "secure")
				{
					cookie.secure = true;
				}
			}
			return cookie;
		}

		public string GetName()
		{
			return name;
		}

		public string GetValue()
		{
			return value;
		}

		public string GetExpires()
		{
			return expires;
		}

		public string GetDomain()
		{
			return domain;
		}

		public string GetPath()
		{
			return path;
		}

		public bool IsSecure()
		{
			return secure;
		}

		public bool IsUserDefined()
		{
			return userDefined;
		}

		public override bool Equals(object other)
		{
			HttpCookieEntry cookie = other as HttpCookieEntry;
			return cookie != null && string.Equals(name, cookie.name) && string.Equals(domain ?? "", cookie.domain ?? "", StringComparison.OrdinalIgnoreCase) && string.Equals(path ?? "", cookie.path ?? "");
		}

		public override int GetHashCode()
		{
			return (name ?? "").GetHashCode();
		}

		/// <summary>
		/// The form sent in a Cookie header: name=value.
		/// </summary>
		public override string ToString()
		{
			return name + "=" + value;
		}
	}
}
