namespace App.Messaging
{
	using System;

	// HttpProxy encapsulates an http proxy server's network location and access credentials
	// in order to allow an application to open http connections via a proxy server without
	// needing to handle the particulars of proxy authentication.
	internal sealed class CredentialSettings : AuthBase
	{
		// Proxy types.
		public const int KindBasic = 0;
		public const int KindDigest = 1;
		public const int KindProprietary = 2;
		public const int KindNone = 3;
		public const int KindNtlm = 4;
		public const int KindNegotiate = 5;
		public const int KindAutomatic = 6;

		public const string SchemeBasic = "Basic";
		public const string SchemeDigest = "Digest";
		public const string SchemeProprietary = "Proprietary";
		public const string SchemeNone = "None";
		public const string SchemeNtlm = "NTLM";
		public const string SchemeNegotiate = "Negotiate";
		public const string SchemeAutomatic = "Automatic";

		private int impersonationLevel;
		private int scheme;
		private bool autoProxyDetection;
		/// <summary>
		/// Emptied whenever the scheme changes; a Basic value is rebuilt when the user name or
		/// password is set.
		/// </summary>
		public string AuthorizationHeader = "";
		private string password = "";
		private int port = 80;
		private string domain = "";
		private string userName = "";
		private bool preAuthenticate = true;

		public CredentialSettings()
		{
		}

		public CredentialSettings(string serverName, int port) : this(serverName, port, "", "", 0, false)
		{
		}

		public CredentialSettings(string serverName, int port, string username, string password) : this(serverName, port, username, password, 0, false)
		{
		}

		/// <summary>
		/// The server name is stored as the domain.
		/// </summary>
		public CredentialSettings(string serverName, int port, string username, string password, int type, bool autoProxyDetection)
		{
			// Constructs an http proxy description using the proxy server name and
			// port, and the credential for proxy authentication, if any.
			this.SetDomain(serverName);
			this.SetPassword(password);
			this.SetPort(port);
			this.SetImpersonationLevel(type);
			this.SetUserName(username);
			// Throws when asked to turn detection on, so the last three-argument-free constructor
			// only accepts false.
			this.SetAutoProxyDetection(autoProxyDetection);
		}

		public string SchemeName()
		{
			return SchemeName(scheme);
		}

		public int GetScheme()
		{
			return scheme;
		}

		public string GetAuthorizationHeader()
		{
			return AuthorizationHeader;
		}

		public string GetPassword()
		{
			return password;
		}

		public int GetPort()
		{
			return port;
		}

		public string GetDomain()
		{
			return domain;
		}

		public int GetImpersonationLevel()
		{
			return impersonationLevel;
		}

		public int GetImpersonationFor(bool useUserCredForDigest)
		{
			// Level 0 combined with the flag maps to 3; any other level is returned unchanged.
			if (impersonationLevel == 0 && useUserCredForDigest)
			{
				return 3;
			}
			return impersonationLevel;
		}

		public string GetUserName()
		{
			return userName;
		}

		public bool IsAutoProxyDetection()
		{
			return autoProxyDetection;
		}

		public void SetScheme(int proxyType)
		{
			// A real change drops the stored header so a value built for the old scheme is not
			// sent under the new one.
			if (scheme != proxyType)
			{
				AuthorizationHeader = "";
				// Scheme 3 is None, so stored credentials are cleared as well.
				if (proxyType == 3)
				{
					userName = password = "";
				}
			}
			scheme = proxyType;
		}

		public void SetAuthorizationHeader(string authorization)
		{
			AuthorizationHeader = authorization == null ? "" : authorization;
			// Setting a header directly switches to scheme 2, the proprietary kind, whatever the
			// scheme was.
			scheme = 2;
		}

		public void SetPassword(string password)
		{
			this.password = StringUtilities.NullToEmpty(password);
			// Rebuilds the header; since it reads the current scheme, set the scheme before
			// credentials for it to take effect.
			UpdateAuthorizationHeader();
		}

		public void SetPort(int port)
		{
			this.port = port;
		}

		public void SetDomain(string proxyServerName)
		{
			domain = proxyServerName != null ? proxyServerName : "";
		}

		public void SetImpersonationLevel(int type)
		{
			impersonationLevel = type;
		}

		public void SetUserName(string username)
		{
			userName = StringUtilities.NullToEmpty(username);
			UpdateAuthorizationHeader();
		}

		public void SetPreAuthenticate(bool bypassCA)
		{
			preAuthenticate = bypassCA;
		}

		public bool IsPreAuthenticate()
		{
			return preAuthenticate;
		}

		public void SetAutoProxyDetection(bool autoProxyDetection)
		{
			if (autoProxyDetection)
			{
				// Only false is accepted; true always throws error 702.
				throw new MailException(702, "Automatic proxy detection functionality is not available in " + ByteConstants.GetPlatformName() + ".");
			}
			this.autoProxyDetection = autoProxyDetection;
		}

		public static string SchemeName(int type)
		{
			switch (type)
			{
				case 0:
					return SchemeBasic;
				case 1:
					return SchemeDigest;
				case 2:
					return SchemeProprietary;
				case 3:
					return SchemeNone;
				case 4:
					return SchemeNtlm;
				case 5:
					return SchemeNegotiate;
				case 6:
					return SchemeAutomatic;
				default:
					return "";
			}
		}

		/// <summary>
		/// Always returns false whatever the argument.
		/// </summary>
		public static bool IsDelegationAllowed(bool useWebProxy)
		{
			return false;
		}

		public static string GetProxyChallenge(bool useWebProxy)
		{
			return "";
		}

		public static bool IsCredentialCached(string serverName, int port, string username)
		{
			return false;
		}

		/// <summary>
		/// Returns true when the host, port or protocol matches a semicolon-separated entry.
		/// Comparison is case-insensitive, checks run protocol, then port, then name, and any
		/// exception yields false.
		/// </summary>
		public static bool IsProxyBypassed(string bypassList, string localName, int localPort, string protocol)
		{
			try
			{
				// Only performing a very basic pattern matching algorithm here
				// The ProxyBypassList entries are semi-colon separated entries
				// (host names, wild card patterns, ports and protocols).
				if (bypassList == null || bypassList.Trim().Length == 0)
				{
					return false;
				}
				string[] entries = bypassList.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
				// Trim whitespace and convert to lowercase
				for (int i = 0; i < entries.Length; i++)
				{
					entries[i] = entries[i].Trim().ToLower();
				}
				// Return false, to use the proxy server for all addresses
				if (0 == entries.Length)
				{
					return false;
				}
				// Match on Protocol
				if (protocol != null && protocol.Trim().Length > 0)
				{
					protocol = protocol.Trim().ToLower();
					if (!(protocol.EndsWith("://")))
					{
						protocol += "://";
					}
					for (int i = 0; i < entries.Length; i++)
					{
						if (entries[i].Equals(protocol))
						{
							return true;
						}
					}
				}
				// Match on Port
				if (localPort > 0)
				{
					for (int i = 0; i < entries.Length; i++)
					{
						// Port entries must be the bare number, for example "8080".
						if (entries[i].Equals(localPort + ""))
						{
							return true;
						}
					}
				}
				if (localName != null && localName.Trim().Length > 0)
				{
					localName = localName.Trim().ToLower();
					for (int i = 0; i < entries.Length; i++)
					{
						// Not a wild card match
						if (entries[i].ToLower().Equals(localName))
						{
							return true;
						}
						else if (entries[i].Contains("*"))
						{
							bool found = false;
							string testString = localName;
							string matchString = entries[i];
							// Walks the pattern piece by piece: literal text before a star must
							// match at the current position, text after a star is searched for
							// anywhere ahead.
							while (testString.Length > 0 && matchString.Length > 0)
							{
								if (matchString.Equals("*"))
								{
									found = true;
									break;
								}
								if (matchString[0] == '*')
								{
									while (matchString.Length > 0 && matchString[0] == '*')
									{
										matchString = StringHelper.Substring(matchString, 1);
									}
									// A pattern ending in stars matches any remaining text.
									if (matchString.Length == 0)
									{
										found = true;
										break;
									}
									else
									{
										int index = matchString.IndexOf("*");
										string subMatch = (index < 0) ? matchString : StringHelper.Substring(matchString, 0, index);

										// Takes the first occurrence only, so with no backtracking
										// some patterns that could match by a later occurrence
										// report no match.
										int subMatchLocation = testString.IndexOf(subMatch);
										if (subMatchLocation < 0)
										{
											//	Remaining portion of match string cannot be found in
											//	the testString, hence break
											break;
										}
										else
										{
											//	Move test string forward to the match
											//	location
											testString = StringHelper.Substring(testString, subMatchLocation);
										}
									}
								}
								else
								{
									int index = matchString.IndexOf("*");
									if (index < 0)
									{
										//	Exact match required.
										found = matchString.Equals(testString);
										break;
									}
									else
									{
										// Assumes the test string is at least index characters
										// long; a shorter one throws and the catch returns false.
										string testSub = StringHelper.Substring(testString, 0, index);
										string matchSub = StringHelper.Substring(matchString, 0, index);
										if (!testSub.Equals(matchSub))
										{
											//	Test string and match string before the
											//	wild card do not match.
											break;
										}
										else
										{
											testString = StringHelper.Substring(testString, index);
											matchString = StringHelper.Substring(matchString, index);
										}
									}
								}
							}
							if (found)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void UpdateAuthorizationHeader()
		{
			// Returns here, so no header is built from an empty user name or password.
			if (userName.Length == 0 || password.Length == 0)
			{
				AuthorizationHeader = "";
				return;
			}
			switch (scheme)
			{
				case 0:
					AuthorizationHeader = "Basic " + StringUtilities.Encode(1, userName + ":" + password);
					break;
			}
		}

		/// <summary>
		/// A shallow copy; strings are immutable so copies share nothing that can change.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
