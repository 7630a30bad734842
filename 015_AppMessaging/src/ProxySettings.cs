using System;

namespace App.Messaging {
	/*<summary>Specifies the proxy parameters (used for all protocols).</summary>*/
	sealed class ProxySettings:CloneableBase {
		public const int AuthTypeBasic=0;
		public const int AuthTypeDigest=1;
		public const int AuthTypeProprietary=2;
		public const int AuthTypeNone=3;
		public const int AuthTypeNtlm=4;
		public const int AuthTypeNegotiate=5;
		public const int AuthTypeAutomatic=6;
		public const string SchemeBasic="Basic";
		public const string SchemeDigest="Digest";
		public const string SchemeProprietary="Proprietary";
		public const string SchemeNone="None";
		public const string SchemeNtlm="NTLM";
		public const string SchemeNegotiate="Negotiate";
		public const string SchemeAutomatic="Automatic";

		int proxyType;
		int authScheme;
		bool autoDetect;
		public string authorizationHeader="";
		string password="";
		int port=80;
		string host="";
		string userName="";
		string proxyServerUri="";
		bool useDefaultCredentials=true;

		/*<summary>Constructs a new ProxySettings object.</summary>*/
		public ProxySettings() { }

		/*<summary>Constructs a new ProxySettings object.</summary>
		<param name="host">Sets Host property.</param>
		<param name="port">Sets Port property.</param>*/
		public ProxySettings(string host,int port):this(host,port,"","",0,false) { }

		/*<summary>Constructs a new ProxySettings object.</summary>
		<param name="host">Sets Host property.</param>
		<param name="port">Sets Port property.</param>
		<param name="user">Sets User property.</param>
		<param name="password">Sets Password property.</param>*/
		public ProxySettings(string host,int port,string user,string password):this(host,port,user,password,0,false) { }

		/*<summary>Constructs a new ProxySettings object.</summary>
		<param name="host">Sets Host property.</param>
		<param name="port">Sets Port property.</param>
		<param name="user">Sets User property.</param>
		<param name="password">Sets Password property.</param>
		<param name="proxyType">Sets ProxyType property.</param>
		<param name="autoDetect">Sets the automatic detection property.</param>*/
		public ProxySettings(string host,int port,string user,string password,int proxyType,bool autoDetect) {
			SetHost(host);
			SetPasswordValue(password);
			SetPort(port);
			SetProxyType(proxyType);
			SetUserName(user);
			SetPreAuthenticate(autoDetect);
		}

		/*<summary>Returns the name of the current authentication scheme.</summary>*/
		public string GetAuthSchemeName() {
			return SchemeFromAuthType(authScheme);
		}

		/*<summary>Returns the current authentication scheme.</summary>*/
		public int GetAuthScheme() {
			return authScheme;
		}

		/*<summary>Returns the authorization header to use for this proxy.</summary>*/
		public string GetAuthorizationHeader() {
			return authorizationHeader;
		}

		/*<summary>Returns the value of the password property.</summary>*/
		public string GetPassword() {
			return password;
		}

		/*<summary>Returns the current port of the proxy.</summary>*/
		public int GetPort() {
			return port;
		}

		/*<summary>Returns the current host of the proxy.</summary>*/
		public string GetHost() {
			return host;
		}

		/*<summary>Returns the proxy type.</summary>*/
		public int GetProxyType() {
			return proxyType;
		}

		/*<summary>Returns the proxy type, or 3 when the type is 0 and the default is requested.</summary>*/
		public int GetProxyTypeOrDefault(bool useDefault) {
			// When asked for the default, a type of 0 is reported as 3.
			if(proxyType==0 && useDefault) {
				return 3;
			}
			return proxyType;
		}

		/*<summary>Returns the value of the user property.</summary>*/
		public string GetUserName() {
			return userName;
		}

		/*<summary>Returns the value of the automatic detection property.</summary>*/
		public bool IsPreAuthenticate() {
			return autoDetect;
		}

		/*<summary>Sets the authentication scheme.</summary>*/
		public void SetAuthScheme(int value) {
			// Changing the scheme drops the cached header; switching to None also clears the
			// credentials.
			if(authScheme != value) {
				authorizationHeader="";
				if(value==AuthTypeNone) {
					userName=password="";
				}
			}

			authScheme=value;
		}

		/*<summary>Sets the authorization header and switches to the proprietary scheme.</summary>*/
		public void SetAuthorizationHeader(string value) {
			// A header set directly switches the scheme to Proprietary so later credential changes
			// do not rebuild it.
			authorizationHeader=(value==null) ? "" : value;
			authScheme=AuthTypeProprietary;
		}

		/*<summary>Sets the value of the password property.</summary>*/
		public void SetPasswordValue(string value) {
			password=StringUtil2.Normalize(value);
			updateAuthorization();
		}

		/*<summary>Sets the current port of the proxy.</summary>*/
		public void SetPort(int value) {
			port=value;
		}

		/*<summary>Sets the current host of the proxy.</summary>*/
		public void SetHost(string value) {
			host=(value!=null) ? value : "";
		}

		/*<summary>Sets the proxy type.</summary>*/
		public void SetProxyType(int value) {
			proxyType=value;
		}

		/*<summary>Sets the value of the user property.</summary>*/
		public void SetUserName(string value) {
			userName=StringUtil2.Normalize(value);
			updateAuthorization();
		}

		/*<summary>Sets whether the default credentials are used.</summary>*/
		public void SetUseDefaultCredentials(bool value) {
			useDefaultCredentials=value;
		}

		/*<summary>Returns whether the default credentials are used.</summary>*/
		public bool GetUseDefaultCredentials() {
			return useDefaultCredentials;
		}

		/*<summary>Sets the proxy server URI.</summary>*/
		public void SetProxyServerUri(string value) {
			proxyServerUri=value;
		}

		/*<summary>Returns the proxy server URI.</summary>*/
		public string GetProxyServerUri() {
			return proxyServerUri;
		}

		/*<summary>Sets the automatic detection property; automatic detection is not available.</summary>*/
		public void SetPreAuthenticate(bool value) {
			// Only false is accepted; true always throws error 702.
			if(value) {
				throw new CodedException(702,"Automatic proxy detection functionality is not available in "+EmptyArrays.GetPlatformName()+".");
			}
			autoDetect=value;
		}

		public static string SchemeFromAuthType(int authType) {
			switch(authType) {
				case AuthTypeBasic:
					return ProxySettings.SchemeBasic;
				case AuthTypeDigest:
					return SchemeDigest;
				case AuthTypeProprietary:
					return SchemeProprietary;
				case AuthTypeNone:
					return ProxySettings.SchemeNone;
				case AuthTypeNtlm:
					return SchemeNtlm;
				case AuthTypeNegotiate:
					return SchemeNegotiate;
				case AuthTypeAutomatic:
					return SchemeAutomatic;
				default:
					return "";
			}
		}

		public static bool IsAutoDetectAvailable(bool state) {
			return false;
		}

		public static string GetAutoConfigUrl(bool state) {
			return "";
		}

		public static bool IsBypassedForHost(string host,int port,string url) {
			return false;
		}

		public static bool IsBypassedByList(string hostList,string host,int port,string url) {
			try {
				if(hostList == null || hostList.Trim().Length==0) {
					return false;
				}

				//Parse out all of the semicolon-separated list of hosts.
				string[] hosts=hostList.Split(new char[] {';'},StringSplitOptions.RemoveEmptyEntries);
				for(int i=0;i<hosts.Length;i++) {
					hosts[i]=hosts[i].Trim().ToLower();
				}

				if(hosts.Length==0) {
					return false;
				}

				//Match URL.

				if(url != null && url.Trim().Length>0) {
					//String match:
					url=url.Trim().ToLower();
					if(!url.EndsWith("://")) {
						url+="://";
					}
					for(int i=0;i<hosts.Length;i++) {
						if(hosts[i].Equals(url)) {
							return true;
						}
					}
				}

				//Match port.

				if(port>0) {
					//String match:
					for(int i=0;i<hosts.Length;i++) {
						// An entry that is only the port number, such as "8080", bypasses that
						// port.
						if(hosts[i].Equals(port+"")) {
							return true;
						}
					}
				}

				//Match host.

				if(host != null && host.Trim().Length>0) {
					//String match:
					host=host.Trim().ToLower();
					for(int i=0;i<hosts.Length;i++) {
						if(hosts[i].ToLower().Equals(host)) {
							return true;
						}

						// Wildcard match: each '*' matches any run of characters, for example
						// "*.example.org" matches "mail.example.org". Literal parts are matched
						// left to right at their first occurrence.
						if(hosts[i].Contains("*")) {
							//Tokenize.
							bool ret=false;
							string tmp1=host;
							string tmp2=hosts[i];
							while(tmp1.Length>0 && tmp2.Length>0) {
								if(tmp2=="*") {
									ret=true;
									break;
								}

								if(tmp2[0]=='*') {
									while(tmp2.Length>0 && tmp2[0]=='*') {
										tmp2=StringUtil2.Substring(tmp2,1);
									}
									if(tmp2.Length==0) {
										ret=true;
										break;
									}
									else {
										int j=tmp2.IndexOf("*");
										string tmp=(j<0) ? tmp2 : StringUtil2.Substring(tmp2,0,j);
										int index=tmp1.IndexOf(tmp);
										if(index<0) {
											break;
										}
										else {
											tmp1=StringUtil2.Substring(tmp1,index);
										}
									}
								}
								else {
									int ind=tmp2.IndexOf("*");
									if(ind<0) {
										ret=tmp2.Equals(tmp1);
										break;
									}
									else {
										if(!StringUtil2.Substring(tmp1,0,ind).Equals(StringUtil2.Substring(tmp2,0,ind))) {
											break;
										}
										tmp1=StringUtil2.Substring(tmp1,ind);
										tmp2=StringUtil2.Substring(tmp2,ind);
									}
								}
							}

							if(ret) {
								return true;
							}
						}
					}
				}

				return false;
			}
			catch(Exception) {
				return false;
			}
		}

		void updateAuthorization() {
			// Without both a user name and a password no header is built; only the Basic scheme
			// builds one here, and other schemes leave the current value.
			if(userName.Length==0 || password.Length==0) {
				authorizationHeader="";
				return;
			}

			switch(authScheme) {
				case AuthTypeBasic:
					// For example user "u" and password "p" give "Basic " followed by the encoded
					// form of "u:p".
					authorizationHeader="Basic "+StringUtil2.Encode(1,userName+":"+password);
					break;
			}
		}

		/// <summary>
		/// A shallow copy is enough because all fields are value types or strings.
		/// </summary>
		public override object Clone() {
			return MemberwiseClone();
		}
	}
}
