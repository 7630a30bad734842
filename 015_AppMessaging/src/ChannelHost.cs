/*
 * Drives one TCP client channel from disconnected through connecting and connected to
 * disconnecting, optionally via an HTTP CONNECT, digest, NTLM/Negotiate, SOCKS4, SOCKS4A or SOCKS5
 * proxy and a TLS handshake. SetConnected calls ChangeConnection, which points the IConnection at
 * the proxy or target and, when blocking, pumps events until OnConnectComplete changes
 * connectionState. The connection calls back into OnSocketConnected, OnDataArrived and
 * OnSocketClosed. Before connection, bytes feed the proxy handshake; afterwards they go to a
 * waiting ReadResponse, the output stream, fixed-length dispatch and ProcessBytes. Callbacks
 * raised off the master thread are queued on pending while the caller waits, and shared state
 * changes under syncRoot.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace App.Messaging
{
	internal class ChannelHost : BaseCodec, IChannelEvents, IClientEvents
	{
		public const int ErrorRemotePort = 100;
		public const int ErrorRemoteHost = 101;
		public const int ErrorCode102 = 102;
		public const int ErrorAlreadyConnected = 104;
		public const int ErrorLocalPort = 106;
		public const int ErrorLocalHost = 107;
		public const int ErrorCode109 = 109;
		public const int ErrorCode112 = 112;
		public const int ErrorCode113 = 113;
		public const int ErrorCode116 = 116;
		public const int ErrorCode117 = 117;
		public const int ErrorCode135 = 135;
		public const int ErrorCode143 = 143;
		public const int ErrorInvalidState = 211;
		public const int ErrorConnectedState = 212;
		public const int ErrorCertificateNoPrivateKey = 223;
		public const int ErrorCode276 = 276;
		public const int ErrorCertificateNoX509 = 281;
		public const int ErrorCode282 = 282;
		public const int ErrorCode1000 = 1000;
		public const int ErrorAlreadyConnecting = 1105;
		public const int ErrorNotConnected = 1117;
		public const int ErrorCode1118 = 1118;
		public const int ErrorCode1120 = 1120;
		public const int ErrorCode13001 = 13001;
		public const int ErrorCode13003 = 13003;
		public const int ErrorGeneral = 32000;
		public const int ErrorFirewall = 118;
		public const int FirewallNone = 0;
		public const int FirewallTunnel = 1;
		public const int FirewallSocks4 = 2;
		public const int FirewallSocks5 = 3;
		public const int FirewallNtlm = 4;
		public const int FirewallNegotiate = 5;
		public const int FirewallDigest = 8;
		public const int FirewallSocks4A = 6;
		public const int FirewallType7 = 7;
		public const int StateDisconnected = 0;
		public const int StateConnecting = 1;
		public const int StateConnected = 2;
		public const int StateDisconnecting = 3;
		public const int ProtocolCode42 = 42;
		private const byte AddressTypeIPv4 = 1;
		private const byte AddressTypeDomain = 3;
		private const int SslStateNone = 0;
		private const int SslStateStarting = 1;
		private const int SslStateNegotiating = 2;
		private const int SslStateDone = 3;
		private const int Socks5Idle = 0;
		private const int Socks5Method = 1;
		private const int Socks5Auth = 2;
		private const int Socks5Request = 3;
		private const int Socks5Address = 4;
		private const int NtlmIdle = 0;
		private const int NtlmStatus = 1;
		private const int NtlmHeaders = 2;
		private const int NtlmBody = 3;
		private const int NtlmAuthStatus = 4;
		private const int NtlmDone = 5;
		private const int NtlmChunkLength = 6;
		private const int DigestIdle = 0;
		private const int DigestStatus = 1;
		private const int DigestHeaders = 2;
		private const int DigestBody = 3;
		private const int DigestSendAuth = 4;
		private const int DigestAuthStatus = 5;
		private const int DigestDone = 6;
		private const int DigestChunkLength = 7;
		private const int ModeBlocking = 1;
		private const int ModeAsync = 2;
		private const string HttpVersion10 = "HTTP/1.0";
		private const int Socks4Granted = 90;

		/// <summary>
		/// Holds one of StateDisconnected, StateConnecting, StateConnected or StateDisconnecting.
		/// Most endpoint and proxy setters accept changes only at 0 or 3. OnConnectComplete sets 2
		/// or 0, and ChangeConnection's blocking loop waits for the value to move away from the one
		/// it started with.
		/// </summary>
		private int connectionState;
		/// <summary>
		/// Step of the current proxy handshake, reset to 0 by ChangeConnection on each connect. Its
		/// meaning depends on the proxy type: SOCKS5 walks 1 to 4, the NTLM handler 1 to 6 and the
		/// digest handler 1 to 7, matching the private Socks5, Ntlm and Digest constants.
		/// </summary>
		private int firewallState;
		/// <summary>
		/// Set to ModeBlocking (1) or ModeAsync (2) by ChangeConnection. When a handshake fails in
		/// blocking mode, OnSocketConnected and OnDataArrived force connectionState to 0 so the
		/// waiting loop in ChangeConnection stops.
		/// </summary>
		private int connectMode;
		private bool singleLineMode;
		private int remotePort;
		protected internal int localPort;
		protected internal bool readyToSend;
		protected IConnection connection;
		private NtlmAuthenticator ntlmAuth;
		protected internal bool useSystemSspi;
		protected internal bool extendedProtection;
		protected internal int defaultSslStartMode;
		/// <summary>
		/// Read framing the connection had before a proxy handshake. OnSocketConnected saves it
		/// together with savedTerminator, and the digest and NTLM handlers put both back once the
		/// proxy accepts the tunnel.
		/// </summary>
		private bool savedAppendMode;
		/// <summary>
		/// contentLength, bytesReceived and chunked track the body of a 401 or 407 proxy reply,
		/// which is read to its end before the authenticated CONNECT is sent on the same
		/// connection.
		/// </summary>
		private int contentLength;
		private int bytesReceived;
		private bool chunked;
		private bool firewallListener;
		/// <summary>
		/// Queue of callbacks raised on a worker thread for delivery on masterThread.
		/// UpdateConnections, WaitForTransferDelay and FinishTimeout run it, and
		/// IsFriendlyGuidEnabled blocks the raising thread until it drains.
		/// </summary>
		private PendingOperation pending;
		private bool fireStatusFromMainThread;
		/// <summary>
		/// Receives connected data only while no ReadResponse is waiting, that is while response is
		/// not null.
		/// </summary>
		private ByteStream outputStream;
		/// <summary>
		/// While true, GetPort2 reports bytesSent, the file bytes passed to the connection so far.
		/// SetHttpVersion sets it; SendStream(stream) and SendBytes clear it.
		/// </summary>
		private bool sendingFile;
		private bool optionFlag;
		private int bytesSent;
		private int connectionTimeout;
		internal int sslSecurityFlags;
		internal int certChainFlags;
		/// <summary>
		/// True only inside NegotiateSsl, so a blocking ChangeConnection keeps pumping events until
		/// the handshake setup returns, even after connectionState has changed.
		/// </summary>
		private bool negotiatingSsl;
		/// <summary>
		/// Last resumable TLS session object kept by OnSslHandshakeComplete. It is disposed when a
		/// different session replaces it and in Dispose.
		/// </summary>
		private object sessionObject;
		private CertificateHolder serverCertificate;
		private ISessionStore sessionStore;
		/// <summary>
		/// Session handed to the next TlsConnection for resumption and updated after each
		/// successful handshake; NegotiateSsl drops it when it is not a TlsSession.
		/// </summary>
		private object resumableSession;
		private bool allowWeakDhKeys;
		private bool logSslPackets;
		/// <summary>
		/// Certificate the server must present. OnCertificateReceived accepts an exact byte match
		/// or, when its data equals TlsConstants.WildcardBytes, any certificate;
		/// acceptedCertificate is checked the same way afterwards.
		/// </summary>
		private CertificateHolder expectedServerCertificate;
		protected internal CertificateHolder acceptedCertificate;
		protected internal CertificateHolder clientCertificate;
		/// <summary>
		/// Handshake progress in terms of the SslState constants. CompleteConnection's deferred
		/// mode tests 1 and 2, while OnReadyToSend and NegotiateSsl's wait loop test for 3, the
		/// finished handshake.
		/// </summary>
		protected internal int sslState;
		private bool useDefaultCredentials;
		private bool reuseSslSession;
		/// <summary>
		/// There are two include-chain flags. IsOaepEnabled picks includeChainInternal or
		/// includeChainExternal in the getter, the setter and NegotiateSsl alike.
		/// </summary>
		private bool includeChainExternal;
		private bool acceptAnyServerCert;
		private IClientEvents clientEvents;
		/// <summary>
		/// Encoding for the string ReadResponse returns; null yields buffer.ToRawString instead of
		/// a decoded string.
		/// </summary>
		private string responseEncoding;
		private IConnectionOptions options;
		private bool useNtlmV2;
		private bool maskSensitive;
		public bool ReduceMemoryAllocation;
		public int TimeoutValue;
		/// <summary>Connection flags; HttpRequester2 sets 4 while it connects for HTTP/2.</summary>
		protected internal int connectionFlags;
		/// <summary>
		/// When above 0, a waiting ReadResponse completes as soon as the buffer holds that many
		/// bytes, even without a complete line.
		/// </summary>
		private int responseLength;
		/// <summary>
		/// Frame size for DispatchFixedLength: when above 0, connected data reaches ProcessBytes in
		/// pieces of exactly this many bytes. inFixedDispatch stops RemoveCookie from re-entering
		/// the dispatch loop.
		/// </summary>
		private int fixedReadLength;
		private bool inFixedDispatch;
		private bool parseFlags;

		/// <summary>
		/// Requested read state. It is pushed to the connection only while connected, and
		/// CompleteConnection applies it after the handshake because reading is switched off during
		/// TLS setup.
		/// </summary>
		private bool readEnabled = true;
		/// <summary>
		/// Terminator bytes and maximum line length for connected reads. The proxy handshakes
		/// override them on the connection, and RestoreReadSettings puts them back before
		/// OnConnectComplete.
		/// </summary>
		private byte[] lineTerminator = AuthenticatorSettings.EmptyBytes;
		private int maxLineLength = 2048;
		private string remoteHost = "";
		protected internal string localHost = "";
		/// <summary>
		/// Address text collected from a SOCKS5 reply. Null means the reply address is ignored. As
		/// ParseSocks5Address reads it, an ending dot marks IPv4, an empty string a domain name and
		/// a trailing colon the 16-byte form.
		/// </summary>
		private string socksAddress = "";
		protected internal string domain = "";
		private bool noLmResponse = true;
		private string kerberosSpn = "";
		protected internal ProxySettings2 firewall = new ProxySettings2();
		/// <summary>
		/// Extra bytes written after the CONNECT request headers: before the closing blank line for
		/// the tunnel, after the complete first request for NTLM and digest.
		/// </summary>
		private byte[] firewallData = AuthenticatorSettings.EmptyBytes;
		private byte[] savedTerminator = AuthenticatorSettings.EmptyBytes;
		private DigestAuthenticator digestAuth = new DigestAuthenticator();
		private string proxyExceptions = "";
		private ByteBuffer4 buffer = new ByteBuffer4();
		/// <summary>
		/// Holds the partial tunnel status line until it is complete and, in the NTLM exchange, the
		/// challenge token taken from Proxy-Authenticate.
		/// </summary>
		private ByteBuffer4 firewallResponse = new ByteBuffer4();
		/// <summary>
		/// Null until the tunnel status line has been read in full; HandleTunnelResponse uses that
		/// to tell the status line from header lines.
		/// </summary>
		private byte[] firewallStatusLine = AuthenticatorSettings.EmptyBytes;
		protected internal bool closeStreamAfterTransfer = true;
		private bool autoPause = true;
		internal int cipherStrength = 40;
		public string EnabledCipherSuites = "*";
		public int EnabledProtocols = 4032;
		public int DhKeySize = 1024;
		private string tls12SignatureAlgorithms = "sha1-rsa,sha1-dsa,sha1-ecdsa,sha224-rsa,sha224-dsa,sha224-ecdsa,sha256-rsa,sha256-dsa,sha256-ecdsa,sha384-rsa,sha384-dsa,sha384-ecdsa,sha512-rsa,sha512-dsa,sha512-ecdsa";
		private string tls12SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
		private string alpnProtocols = "";
		private string selectedAlpn = "";
		private string caCerts = "";
		private string tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512";
		private string tls13SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
		private string tls13KeyShareGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
		public string SslProvider = "*";
		/// <summary>
		/// Requested TLS start mode; 3 means no TLS, as GetUseSsl reads it. ComputeMode copies it
		/// to effectiveSslMode on each connect, turning 0 into 1.
		/// </summary>
		private int sslStartMode = 3;
		protected internal int effectiveSslMode = 3;
		private bool sslClientMode = true;
		private bool includeChainInternal = true;
		private bool enableRenegotiation = true;
		private bool allowPlatformAes = true;
		/// <summary>
		/// Null while ReadResponse waits; OnDataArrived fills it once a line or responseLength
		/// bytes have arrived.
		/// </summary>
		protected internal string response = "";
		protected internal bool raiseProxyReadErrors = true;
		protected internal string kerberosKdc = "";
		private ByteBuffer4 fixedReadBuffer = new ByteBuffer4();
		private string errorEncoding = "UTF-8";
		/// <summary>
		/// Semicolon-separated trust store files passed to TlsConnection.SetTrustStorePath during
		/// negotiation.
		/// </summary>
		private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";

		public ChannelHost(object owner, object blocker) : this(owner, null, blocker)
		{
		}

		/// <summary>
		/// A non-null socket is an already open connection: it is handed to TcpSocketConnection,
		/// and its remote address and port become remoteHost and remotePort.
		/// </summary>
		public ChannelHost(object owner, Socket socket, object blocker) : base(blocker)
		{
			AttachListener(owner);
			sslStartMode = 3;
			pending = new PendingOperation(this);
			connection = new TcpSocketConnection(this, socket, blocker);
			if (socket != null)
			{
				remoteHost = Platform.GetRemoteAddress(socket);
				remotePort = Platform.GetRemotePort(socket);
			}
		}

		/// <summary>
		/// Puts configuration and session state back to the field initializer values. It does not
		/// close the connection and keeps connection, pending, the attached listeners,
		/// maskSensitive, ReduceMemoryAllocation, TimeoutValue and connectionFlags. Dropping
		/// ntlmAuth makes the next NTLM exchange build a fresh authenticator from the current
		/// settings. defaultSslStartMode goes to 0, so a later SetUseSsl(true) selects start mode
		/// 0, which ComputeMode turns into 1.
		/// </summary>
		public virtual void Reinitialize()
		{
			connectionState = 0;
			firewallState = 0;
			connectMode = 0;
			readEnabled = true;
			lineTerminator = AuthenticatorSettings.EmptyBytes;
			maxLineLength = 2048;
			singleLineMode = false;
			remotePort = 0;
			remoteHost = "";
			localPort = 0;
			localHost = "";
			readyToSend = false;
			socksAddress = "";
			domain = "";
			ntlmAuth = null;
			noLmResponse = true;
			useSystemSspi = false;
			extendedProtection = false;
			defaultSslStartMode = 0;
			kerberosSpn = "";
			firewall = new ProxySettings2();
			firewallData = AuthenticatorSettings.EmptyBytes;
			savedAppendMode = false;
			savedTerminator = AuthenticatorSettings.EmptyBytes;
			digestAuth = new DigestAuthenticator();
			proxyExceptions = "";
			buffer = new ByteBuffer4();
			firewallResponse = new ByteBuffer4();
			contentLength = 0;
			bytesReceived = 0;
			chunked = false;
			firewallStatusLine = AuthenticatorSettings.EmptyBytes;
			firewallListener = false;
			fireStatusFromMainThread = false;
			outputStream = null;
			closeStreamAfterTransfer = true;
			autoPause = true;
			sendingFile = false;
			optionFlag = false;
			bytesSent = 0;
			connectionTimeout = 0;
			idleTimeout = 0;
			idleStart = 0L;
			cipherStrength = 40;
			sslSecurityFlags = 0;
			certChainFlags = 0;
			negotiatingSsl = false;
			sessionObject = null;
			EnabledCipherSuites = "*";
			EnabledProtocols = 4032;
			DhKeySize = 1024;
			serverCertificate = null;
			sessionStore = null;
			resumableSession = null;
			tls12SignatureAlgorithms = "sha1-rsa,sha1-dsa,sha1-ecdsa,sha224-rsa,sha224-dsa,sha224-ecdsa,sha256-rsa,sha256-dsa,sha256-ecdsa,sha384-rsa,sha384-dsa,sha384-ecdsa,sha512-rsa,sha512-dsa,sha512-ecdsa";
			tls12SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
			alpnProtocols = "";
			selectedAlpn = "";
			caCerts = "";
			allowWeakDhKeys = false;
			logSslPackets = false;
			tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512";
			tls13SupportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
			tls13KeyShareGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
			SslProvider = "*";
			expectedServerCertificate = null;
			acceptedCertificate = null;
			clientCertificate = null;
			sslState = 0;
			sslStartMode = 3;
			effectiveSslMode = 3;
			sslClientMode = true;
			useDefaultCredentials = false;
			reuseSslSession = false;
			includeChainExternal = false;
			includeChainInternal = true;
			acceptAnyServerCert = false;
			enableRenegotiation = true;
			allowPlatformAes = true;
			response = "";
			responseEncoding = null;
			raiseProxyReadErrors = true;
			useNtlmV2 = false;
			kerberosKdc = "";
			responseLength = 0;
			fixedReadLength = 0;
			fixedReadBuffer = new ByteBuffer4();
			errorEncoding = "UTF-8";
			caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
			parseFlags = false;
		}

		/// <summary>
		/// Gives the context to this object and, when the connection also derives from
		/// AuthenticatorSettings, to the connection as well.
		/// </summary>
		public void SetContextAll(object context)
		{
			SetContext(context);
			if (connection != null && connection is AuthenticatorSettings)
			{
				((AuthenticatorSettings)connection).SetContext(context);
			}
		}

		/// <summary>
		/// A listener may implement either interface or both; an interface it does not implement
		/// leaves the earlier reference in place.
		/// </summary>
		public virtual void AttachListener(object listener)
		{
			if (listener is IConnectionOptions)
			{
				options = (IConnectionOptions)listener;
			}
			if (listener is IClientEvents)
			{
				clientEvents = (IClientEvents)listener;
			}
		}

		/// <summary>
		/// Clears both listener references, after which the forwarding hooks at the end of the
		/// class raise nothing.
		/// </summary>
		public virtual void GetPort()
		{
			options = null;
			clientEvents = null;
		}

		/// <summary>
		/// Only a first Dispose(true) disconnects. Any error there is swallowed so that the
		/// connection and the kept TLS session object are still disposed.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				try
				{
					ChangeConnection(false, false);
				}
				catch (Exception)
				{
				}
			}
			if (connection != null && connection is IDisposable)
			{
				((IDisposable)connection).Dispose();
			}
			if (sessionObject is IDisposable)
			{
				((IDisposable)sessionObject).Dispose();
			}
			base.Dispose(disposing);
		}

		public void SetParseFlags(bool value)
		{
			parseFlags = value;
		}

		public bool GetParseFlags()
		{
			return parseFlags;
		}

		public void SetLevel(bool value)
		{
			autoPause = value;
		}

		public bool GetLevel()
		{
			return autoPause;
		}

		public void ExtractHeader(string value)
		{
			selectedAlpn = value;
		}

		/// <summary>
		/// Protocol chosen by ALPN. NegotiateSsl stores it when it waits for the handshake, and
		/// ChangeConnection clears it on each connect.
		/// </summary>
		public string GetState()
		{
			return selectedAlpn;
		}

		public bool ResetState()
		{
			return logSslPackets;
		}

		public void SetConnectionFlags(int flags)
		{
			connectionFlags = flags;
		}

		/// <summary>
		/// Sets logSslPackets, the same flag as the LogSSLPackets setting and ResetState;
		/// NegotiateSsl passes it to TlsConnection.SetRecordTracing.
		/// </summary>
		public void SetPostDataAfterNegotiate(bool value)
		{
			logSslPackets = value;
		}

		/// <summary>
		/// Expects ntlmAuth to exist; SendNtlmRequest calls this right after NotifyGroupEntry has
		/// created it. The KerberosLog query handles the null case itself.
		/// </summary>
		public string GetText()
		{
			return ntlmAuth.GetLog();
		}

		public int GetTimeout2()
		{
			return TimeoutValue;
		}

		/// <summary>
		/// Handles one named configuration request: a query returns the current value as text, and
		/// an assignment stores it and returns "". Names not matched here go to the base class.
		/// SSLAlgorithmList and SSLEnabledCipherSuites share EnabledCipherSuites, and the TLS list
		/// settings are validated by TlsConnection before they are stored.
		/// </summary>
		protected internal override string GetContentText(ConfigRequest request)
		{
			if (request.IsNamed("Domain"))
			{
				if (request.IsQuery())
					return domain;
				domain = request.GetRawValue();
			}
			else if (request.IsNamed("ShareLocalPort"))
			{
				if (request.IsQuery())
					return connection.GetAutoReconnect().ToString();
				connection.SetAutoReconnect(request.GetBoolValue());
			}
			else if (request.IsNamed("LocalHost"))
			{
				if (request.IsQuery())
					return GetLocalHost();
				SetLocalHost(request.GetValue());
			}
			else if (request.IsNamed("LocalPort"))
			{
				if (request.IsQuery())
					return GetLocalPort().ToString();
				SetLocalPort(request.GetIntValue());
			}
			else if (request.IsNamed("FirewallData"))
			{
				if (request.IsQuery())
					return StringUtil2.ToLatin1String(GetMessageMode());
				SetFirewallData(StringUtil2.GetLatin1Bytes(request.GetRawValue()));
			}
			else if (request.IsNamed("FirewallListener"))
			{
				if (request.IsQuery())
					return GetFirewallListener().ToString();
				SetFirewallListener(request.GetBoolValue());
			}
			else if (request.IsNamed("SingleLineMode"))
			{
				if (request.IsQuery())
					return GetSingleLineMode().ToString();
				SetSingleLineMode(request.GetBoolValue());
			}
			else if (request.IsNamed("TcpNoDelay"))
			{
				if (request.IsQuery())
					return GetTcpNoDelay().ToString();
				SetTcpNoDelay(request.GetBoolValue());
			}
			else if (request.IsNamed("InBufferSize"))
			{
				if (request.IsQuery())
					return GetInBufferSize().ToString();
				OnLockWrite(request.GetIntValue());
			}
			else if (request.IsNamed("OutBufferSize"))
			{
				if (request.IsQuery())
					return CloseStreams().ToString();
				OnLockRead(request.GetIntValue());
			}
			else if (request.IsNamed("MaxLineLength"))
			{
				if (request.IsQuery())
					return GetProtocolId().ToString();
				SetMaxLineLength(request.GetIntValue());
			}
			else if (request.IsNamed("UseHTTPPolicyFileMethod"))
			{
				if (request.IsQuery())
					return GetUseHttpPolicyFileMethod().ToString();
				SetUseHttpPolicyFileMethod(request.GetBoolValue());
			}
			else if (request.IsNamed("hf13FireConnectionStatusFromMainThread"))
			{
				if (request.IsQuery())
					return fireStatusFromMainThread.ToString();
				fireStatusFromMainThread = request.GetBoolValue();
			}
			else if (request.IsNamed("HF12FireFromMasterThread"))
			{
				if (request.IsQuery())
					return base.GetEncryptionAlgorithmName().ToString();
				SetPendingComma(request.GetBoolValue());
			}
			else if (request.IsNamed("UseIPv6"))
			{
				if (request.IsQuery())
					return GetUseIPv6().ToString();
				// The value "2" is passed as a number to SetIPVersion; any other value is read as
				// a boolean for SetUseIPv6.
				if (request.GetValue().Trim().Equals("2"))
					SetIPVersion(request.GetIntValue());
				else
					SetUseIPv6(request.GetBoolValue());
			}
			else if (request.IsNamed("MaxTransferRate"))
			{
				if (request.IsQuery())
					return GetMaxTransferRate().ToString();
				SetMaxTransferRate(request.GetLongValue());
			}
			else if (request.IsNamed("RaiseProxyReadErrors"))
			{
				if (request.IsQuery())
					return raiseProxyReadErrors.ToString();
				raiseProxyReadErrors = request.GetBoolValue();
			}
			else if (request.IsNamed("RecvBufferSize"))
			{
				// This setting relies on the connection being the TcpSocketConnection made in the
				// constructor; the cast throws for any other IConnection.
				TcpSocketConnection socketConnection = (TcpSocketConnection)connection;
				if (request.IsQuery())
					return socketConnection.GetFreeSpace().ToString();
				socketConnection.SetReceiveBufferSize(request.GetIntValue());
			}
			else if (request.IsNamed("IgnoreResetErrors"))
			{
				if (request.IsQuery())
					return connection.GetIsCopying().ToString();
				connection.SetIsCopying(request.GetBoolValue());
			}
			else if (request.IsNamed("MustUseThreadPool"))
			{
				if (request.IsQuery())
					return connection.GetIsRecording().ToString();
				connection.SetIsRecording(request.GetBoolValue());
			}
			else if (request.IsNamed("Blocking"))
			{
				if (request.IsQuery())
					return connection.GetBlocking().ToString();
				connection.SetBlocking(request.GetBoolValue());
			}
			else if (request.IsNamed("ForceDisconnectOnSSLExpiredContext"))
			{
				if (request.IsQuery())
					return GetPagerId().ToString();
				SetKeepOpen(request.GetBoolValue());
			}
			else if (request.IsNamed("CertChainFlags"))
			{
				if (request.IsQuery())
					return certChainFlags.ToString();
				certChainFlags = request.GetIntValue();
			}
			else if (request.IsNamed("GracefullyShutDownSSL"))
			{
				if (request.IsQuery())
					return connection.GetSuppressEvents().ToString();
				connection.SetSuppressEvents(request.GetBoolValue());
			}
			else if (request.IsNamed("SSLAlgorithmList"))
			{
				if (request.IsQuery())
					return GetMessageInSourceNpi();
				SetCipherSuites(request.GetRawValue());
			}
			else if (request.IsNamed("SSLSecurityFlags"))
			{
				if (request.IsQuery())
					return GetSslSecurityFlags().ToString();
				SetSslSecurityFlags(request.GetIntValue());
			}
			else if (request.IsNamed("TLS12SignatureAlgorithms"))
			{
				if (request.IsQuery())
					return tls12SignatureAlgorithms;
				tls12SignatureAlgorithms = TlsConnection.ValidateTls12SignatureAlgorithms(request.GetValue());
			}
			else if (request.IsNamed("ALPNExtension"))
			{
				if (request.IsQuery())
					return alpnProtocols;
				alpnProtocols = request.GetValue();
			}
			else if (request.IsNamed("AllowWeakDHKeys"))
			{
				if (request.IsQuery())
					return allowWeakDhKeys.ToString();
				allowWeakDhKeys = request.GetBoolValue();
			}
			else if (request.IsNamed("SSLIncludeCertChain"))
			{
				if (request.IsQuery())
					return GetIncludeCertChain().ToString();
				SetIncludeCertChain(request.GetBoolValue());
			}
			else if (request.IsNamed("SSLEnabledCipherSuites"))
			{
				if (request.IsQuery())
					return GetMessageInSourceNpi();
				SetCipherSuites(request.GetRawValue());
			}
			else if (request.IsNamed("ReuseSSLSession"))
			{
				if (request.IsQuery())
					return GetReuseSslSession().ToString();
				SetReuseSslSession(request.GetBoolValue());
			}
			else if (request.IsNamed("SSLProvider"))
			{
				if (request.IsQuery())
					return GetSslProvider() ?? "";
				SetSslProvider(request.GetValue());
			}
			else if (request.IsNamed("SSLCipherStrength"))
			{
				if (request.IsQuery())
					return GetCipherStrength().ToString();
				SetCipherStrength(request.GetIntValue());
			}
			else if (request.IsNamed("SSLEnabledProtocols"))
			{
				if (request.IsQuery())
					return GetEnabledProtocols().ToString();
				SetEnabledProtocols(request.GetIntValue());
			}
			else if (request.IsNamed("SSLClientMode"))
			{
				if (request.IsQuery())
					return GetSslClientMode().ToString();
				SetSslClientMode(request.GetBoolValue());
			}
			else if (request.IsNamed("UseDefaultCredentials"))
			{
				if (request.IsQuery())
					return GetUseDefaultCredentials().ToString();
				EnableTransferLog(request.GetBoolValue());
			}
			else if (request.IsNamed("AcceptAnyServerCert"))
			{
				if (request.IsQuery())
					return GetFirstRecipientAddress().ToString();
				SetAcceptAnyServerCert(request.GetBoolValue());
			}
			else if (request.IsNamed("SSLEnableRenegotiation"))
			{
				if (request.IsQuery())
					return GetEnableRenegotiation().ToString();
				SetEnableRenegotiation(request.GetBoolValue());
			}
			else if (request.IsNamed("ExtendedProtection"))
			{
				if (request.IsQuery())
					return extendedProtection.ToString();
				extendedProtection = request.GetBoolValue();
			}
			else if (request.IsNamed("FirewallAutoDetect"))
			{
				// SetFirewall(null) can leave firewall null, so each Firewall setting recreates
				// default proxy settings before reading or writing them.
				if (firewall == null)
					firewall = new ProxySettings2();
				if (request.IsQuery())
					return firewall.GetAutoDetect().ToString();
				firewall.SetAutoDetect(request.GetBoolValue());
			}
			else if (request.IsNamed("FirewallType"))
			{
				if (firewall == null)
					firewall = new ProxySettings2();
				if (request.IsQuery())
					return firewall.GetFirewallType().ToString();
				firewall.SetFirewallType(request.GetIntValue());
			}
			else if (request.IsNamed("FirewallHost"))
			{
				if (firewall == null)
					firewall = new ProxySettings2();
				if (request.IsQuery())
					return firewall.GetHost();
				firewall.SetHost(request.GetValue());
			}
			else if (request.IsNamed("FirewallPort"))
			{
				if (firewall == null)
					firewall = new ProxySettings2();
				if (request.IsQuery())
					return firewall.GetPort().ToString();
				firewall.SetPort(request.GetIntValue());
			}
			else if (request.IsNamed("FirewallUser"))
			{
				if (firewall == null)
					firewall = new ProxySettings2();
				if (request.IsQuery())
					return firewall.GetUser();
				firewall.SetUser(request.GetValue());
			}
			else if (request.IsNamed("FirewallPassword"))
			{
				if (firewall == null)
					firewall = new ProxySettings2();
				if (request.IsQuery())
					return firewall.GetPassword();
				firewall.SetPassword(request.GetValue());
			}
			else if (request.IsNamed("FirewallAuthorization"))
			{
				if (firewall == null)
					firewall = new ProxySettings2();
				if (request.IsQuery())
					return firewall.GetAuthorization();
				firewall.SetAuthorization(request.GetValue());
			}
			else if (request.IsNamed("CloseStreamAfterTransfer"))
			{
				if (request.IsQuery())
					return closeStreamAfterTransfer.ToString();
				closeStreamAfterTransfer = request.GetBoolValue();
			}
			else if (request.IsNamed("UseSystemSSPI"))
			{
				if (request.IsQuery())
					return useSystemSspi.ToString();
				useSystemSspi = request.GetBoolValue();
			}
			else if (request.IsNamed("KerberosSPN"))
			{
				if (request.IsQuery())
					return kerberosSpn;
				kerberosSpn = request.GetValue();
			}
			else if (request.IsNamed("TCPKeepAlive"))
			{
				if (request.IsQuery())
					return GetTcpKeepAlive().ToString();
				SetTcpKeepAlive(request.GetBoolValue());
			}
			else if (request.IsNamed("KeepAliveTime"))
			{
				if (request.IsQuery())
					return GetKeepAliveTime().ToString();
				SetKeepAliveTime(request.GetIntValue());
			}
			else if (request.IsNamed("KeepAliveInterval"))
			{
				if (request.IsQuery())
					return GetKeepAliveInterval().ToString();
				SetKeepAliveInterval(request.GetIntValue());
			}
			else if (request.IsNamed("LingerTime"))
			{
				if (request.IsQuery())
					return GetLingerTime().ToString();
				SetLogLevel(request.GetIntValue());
			}
			else if (request.IsNamed("Linger"))
			{
				if (request.IsQuery())
					return GetLinger().ToString();
				SetLinger(request.GetBoolValue());
			}
			else if (request.IsNamed("NoLMResponseNTLMv1"))
			{
				if (request.IsQuery())
					return noLmResponse.ToString();
				noLmResponse = request.GetBoolValue();
			}
			else if (request.IsNamed("UseNTLMV2"))
			{
				if (request.IsQuery())
					return GetUseNtlmV2().ToString();
				SetUseNtlmV2(request.GetBoolValue());
			}
			else if (request.IsNamed("KerberosKDC"))
			{
				if (request.IsQuery())
					return kerberosKdc;
				kerberosKdc = request.GetValue();
			}
			else if ((request.IsNamed("KerberosLog") || request.IsNamed("NegotiateLog")) && request.IsQuery())
			{
				// Only queries reach this branch; an assignment to KerberosLog or NegotiateLog
				// goes on to the base class. Before any NTLM or Negotiate exchange no
				// authenticator exists, and the log is empty.
				if (ntlmAuth == null)
					return "";
				return ntlmAuth.GetLog();
			}
			else if (request.IsNamed("HTTPErrorEncoding"))
			{
				if (request.IsQuery())
					return errorEncoding;
				errorEncoding = request.GetValue();
			}
			else if (request.IsNamed("ConnectionTimeout"))
			{
				if (request.IsQuery())
					return connectionTimeout.ToString();
				connectionTimeout = request.GetIntValue();
			}
			else if (request.IsNamed("CACertFilePaths"))
			{
				if (request.IsQuery())
					return caCertFilePaths ?? "";
				caCertFilePaths = request.GetRawValue();
			}
			else if (request.IsNamed("TLS13SignatureAlgorithms"))
			{
				if (request.IsQuery())
					return tls13SignatureAlgorithms;
				tls13SignatureAlgorithms = TlsConnection.ValidateTls13SignatureAlgorithms(request.GetValue());
			}
			else if (request.IsNamed("TLS13KeyShareGroups"))
			{
				if (request.IsQuery())
					return tls13KeyShareGroups;
				tls13KeyShareGroups = TlsConnection.ValidateNamedGroups(request.GetValue(), true);
			}
			else if (request.IsNamed("TLS13SupportedGroups"))
			{
				if (request.IsQuery())
					return tls13SupportedGroups;
				tls13SupportedGroups = TlsConnection.ValidateNamedGroups(request.GetValue(), true);
			}
			else if (request.IsNamed("TLS12SupportedGroups"))
			{
				if (request.IsQuery())
					return tls12SupportedGroups;
				tls12SupportedGroups = TlsConnection.ValidateNamedGroups(request.GetValue(), false);
			}
			else if (request.IsNamed("LogSSLPackets"))
			{
				if (request.IsQuery())
					return logSslPackets.ToString();
				logSslPackets = request.GetBoolValue();
			}
			else if (request.IsNamed("ProxyExceptionsList"))
			{
				if (request.IsQuery())
					return GetProxyExceptionsList();
				SetProxyExceptionsList(request.GetRawValue());
			}
			else if (request.IsNamed("MaskSensitive"))
			{
				if (request.IsQuery())
					return GetMaskSensitive().ToString();
				SetMaskSensitive(request.GetBoolValue());
			}
			else if (request.IsNamed("AllowPlatformAES"))
			{
				if (request.IsQuery())
					return allowPlatformAes.ToString();
				allowPlatformAes = request.GetBoolValue();
			}
			else if (request.IsNamed("ReduceMemoryAllocation"))
			{
				if (request.IsQuery())
					return ReduceMemoryAllocation.ToString();
				ReduceMemoryAllocation = request.GetBoolValue();
			}
			else if (request.IsNamed("CACerts") || request.IsNamed("SSLCACerts"))
			{
				if (request.IsQuery())
					return caCerts;
				caCerts = request.GetRawValue();
			}
			else
			{
				// Unmatched names return whatever the base class answers, for queries and
				// assignments alike.
				return base.GetContentText(request);
			}
			return "";
		}

		internal void SetBindAsTransmitter(bool value)
		{
			connection.SetBlocking(value);
		}

		internal bool GetResponse()
		{
			return connection.GetBlocking();
		}

		internal bool GetPagerId()
		{
			return connection.GetKeepOpen();
		}

		internal void SetKeepOpen(bool value)
		{
			connection.SetKeepOpen(value);
		}

		public void EncodeGsm7Char(int value)
		{
			connectionTimeout = value;
		}

		/// <summary>
		/// connectionTimeout is in the same units as timeout. ChangeConnection uses it in place of
		/// timeout for a blocking connect, and CompleteConnection uses it as the TLS wait when it
		/// is above 0.
		/// </summary>
		public int IsFinished()
		{
			return connectionTimeout;
		}

		public object GetTargetFilePath()
		{
			return resumableSession;
		}

		public void SetResumableSession(object value)
		{
			resumableSession = value;
		}

		public string GetDestinationStream()
		{
			return tls12SignatureAlgorithms;
		}

		public void SendCommand(string value)
		{
			tls12SignatureAlgorithms = value;
		}

		public string GetEncryptionAlgorithmName()
		{
			return tls12SupportedGroups;
		}

		public void SetRecipientCertPath(string value)
		{
			tls12SupportedGroups = value;
		}

		public string IsIntermediateNotification()
		{
			return tls13SignatureAlgorithms;
		}

		public void SetTargetFile(string value)
		{
			tls13SignatureAlgorithms = value;
		}

		public string GetTls13KeyShareGroups()
		{
			return tls13KeyShareGroups;
		}

		public void UseProxyScheme(string value)
		{
			tls13KeyShareGroups = value;
		}

		public string GetTls13SupportedGroups()
		{
			return tls13SupportedGroups;
		}

		public void SetCallName(string value)
		{
			tls13SupportedGroups = value;
		}

		public string GetAlpnProtocols()
		{
			return alpnProtocols;
		}

		public void GetRequestText(string value)
		{
			alpnProtocols = value;
		}

		public bool GetAllowWeakDhKeys()
		{
			return allowWeakDhKeys;
		}

		public void SetAllowWeakDhKeys(bool value)
		{
			allowWeakDhKeys = value;
		}

		public int GetDhKeySize()
		{
			return DhKeySize;
		}

		public void SetDhKeySize(int value)
		{
			DhKeySize = value;
		}

		public void SetUseNtlmV2(bool value)
		{
			useNtlmV2 = value;
		}

		public bool GetUseNtlmV2()
		{
			return useNtlmV2;
		}

		public void SetUseIPv6(bool value)
		{
			connection.SetUseIPv6(value);
		}

		public bool GetUseIPv6()
		{
			return connection.GetUseIPv6();
		}

		public int GetIPVersion()
		{
			return connection.GetIPVersion();
		}

		public void SetIPVersion(int value)
		{
			connection.SetIPVersion(value);
		}

		public void SetErrorEncoding(string value)
		{
			errorEncoding = value;
		}

		public string GetErrorEncoding()
		{
			return errorEncoding;
		}

		public void SetMaskSensitive(bool value)
		{
			maskSensitive = value;
		}

		public virtual bool GetMaskSensitive()
		{
			return maskSensitive;
		}

		/// <summary>
		/// UpdateConnections drains pending only on masterThread, so without a master thread the
		/// queue is run here directly.
		/// </summary>
		internal void FinishTimeout()
		{
			base.GetParseFlags();
			if (masterThread == null)
			{
				pending.Execute();
			}
		}

		/// <summary>
		/// Pumps the base connection loop and then drops the connection once the idle time has run
		/// out. The finally block runs even when that throws: on the master thread it pushes
		/// waiting reads under the lock and then runs queued callbacks, so events raised by worker
		/// threads are delivered from here.
		/// </summary>
		internal override void UpdateConnections(int waitTime)
		{
			try
			{
				base.UpdateConnections(waitTime);
				// Idle disconnect: this fires when the last activity plus idleTimeout (scaled by
				// timeoutUnit) is now or in the past. For example, with activity at 10000 ms, an idle
				// timeout of 5 and a timeoutUnit of 1000, it fires at or after 15000 ms.
				if (idleTimeout > 0 && idleStart > 0L && GetSourceAddress() && idleStart + idleTimeout * timeoutUnit - ArrayUtil.CurrentTimeMillis() <= 0L)
					ChangeConnection(false, false);
			}
			finally
			{
				if (Platform.CurrentThread() == masterThread)
				{
					lock (syncRoot)
					{
						connection.PumpReadsNow();
					}
					pending.Execute();
					((AuthenticatorSettings)this).GetLevel();
				}
			}
		}

		protected internal void WaitForTransferDelay()
		{
			// Waits in 20 ms steps while the connection, or the proxy connection, is still open.
			// For example, a delay value of 1 with a timeoutUnit of 1000 allows up to 50 waits.
			int remaining = base.IsFinished() * timeoutUnit;
			while (remaining > 0 && (GetSourceAddress() || firewall != null && firewall.IsConnected()))
			{
				lock (syncRoot)
					Platform.WaitFor(syncRoot, 20);
				remaining -= 20;
				// On the master thread each step also pushes reads and runs queued callbacks, as
				// UpdateConnections does.
				if (Platform.CurrentThread() == masterThread)
				{
					lock (syncRoot)
						connection.PumpReadsNow();
					pending.Execute();
				}
			}
		}

		public bool GetCloseStreamAfterTransfer()
		{
			return closeStreamAfterTransfer;
		}

		public void SetCloseStreamAfterTransfer(bool value)
		{
			closeStreamAfterTransfer = value;
		}

		public bool GetSingleLineMode()
		{
			return singleLineMode;
		}

		/// <summary>
		/// Turning single-line mode on while autoPause is set also pauses reading. The connection
		/// sees the mode at once only while connected; otherwise RestoreReadSettings applies it at
		/// connect.
		/// </summary>
		public void SetSingleLineMode(bool value)
		{
			lock (syncRoot)
			{
				singleLineMode = value;
				if (value && autoPause)
					SetUsePlatformClient(false);
				if (connectionState == 2)
					connection.SetAppendMode(value);
			}
		}

		/// <summary>
		/// Listener mode switches the SOCKS5 handshake from a CONNECT to a BIND request; it can
		/// change only while disconnected or disconnecting.
		/// </summary>
		public void SetFirewallListener(bool value)
		{
			lock (syncRoot)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					firewallListener = value;
					return;
				}
				throw new CodedException(211, "Action impossible in control's present state.");
			}
		}

		public bool GetFirewallListener()
		{
			return firewallListener;
		}

		public void SetProxyExceptionsList(string value)
		{
			proxyExceptions = value;
		}

		public string GetProxyExceptionsList()
		{
			return proxyExceptions;
		}

		public string GetKerberosSpn()
		{
			return kerberosSpn;
		}

		/// <summary>
		/// IsOaepEnabled chooses which of the two stored flags is read. The setter and NegotiateSsl
		/// make the same choice, so a value set under one setting is not seen under the other.
		/// </summary>
		public bool GetIncludeCertChain()
		{
			if (!((AuthenticatorSettings)this).IsOaepEnabled())
				return includeChainExternal;
			return includeChainInternal;
		}

		public void SetIncludeCertChain(bool value)
		{
			if (((AuthenticatorSettings)this).IsOaepEnabled())
			{
				includeChainInternal = value;
				return;
			}
			includeChainExternal = value;
		}

		/// <summary>
		/// Copies both flags so the copy matches whichever one is active later.
		/// </summary>
		public void CopyIncludeCertChain(ChannelHost other)
		{
			includeChainExternal = other.includeChainExternal;
			includeChainInternal = other.includeChainInternal;
		}

		public bool GetReuseSslSession()
		{
			return reuseSslSession;
		}

		public void SetReuseSslSession(bool value)
		{
			reuseSslSession = value;
		}

		/// <summary>
		/// Stores the TLS start mode and refuses while connecting or connected;
		/// OnSslStartModeChanged runs only when the value actually changes.
		/// </summary>
		public void SetPort(int value)
		{
			lock (syncRoot)
			{
				if (connectionState == 1 || connectionState == 2)
					throw new CodedException(212, "Action impossible while connected.");
				if (value != sslStartMode)
				{
					sslStartMode = value;
					OnSslStartModeChanged();
				}
			}
		}

		public int GetSslStartMode()
		{
			return sslStartMode;
		}

		public bool GetUseSsl()
		{
			return sslStartMode != 3;
		}

		/// <summary>
		/// true selects defaultSslStartMode, and false selects 3. After Reinitialize
		/// defaultSslStartMode is 0, so SetUseSsl(true) stores 0 and ComputeMode later turns it
		/// into 1. No change is made when the current state already matches.
		/// </summary>
		public void SetUseSsl(bool value)
		{
			if (GetUseSsl() != value)
			{
				SetPort(value ? defaultSslStartMode : 3);
			}
		}

		/// <summary>
		/// 0 becomes 1 and every other mode is copied, so start mode 2 stays 2 and 3 stays 3;
		/// CompleteConnection switches on the result.
		/// </summary>
		internal virtual void ComputeMode()
		{
			effectiveSslMode = sslStartMode == 0 ? 1 : sslStartMode;
		}

		public bool GetSslClientMode()
		{
			return sslClientMode;
		}

		public void SetSslClientMode(bool value)
		{
			sslClientMode = value;
		}

		public bool GetEnableRenegotiation()
		{
			return enableRenegotiation;
		}

		public void SetEnableRenegotiation(bool value)
		{
			enableRenegotiation = value;
		}

		public void SetAllowPlatformAes(bool value)
		{
			allowPlatformAes = value;
		}

		public bool GetAllowPlatformAes()
		{
			return allowPlatformAes;
		}

		public bool GetUseDefaultCredentials()
		{
			return useDefaultCredentials;
		}

		public void EnableTransferLog(bool value)
		{
			useDefaultCredentials = value;
		}

		public void StartSsl()
		{
			StartSslDefault();
		}

		/// <summary>
		/// Detaches the TLS reader from the connection and marks that no handshake is in progress.
		/// </summary>
		internal void UnbindSsl()
		{
			connection.UnbindReader();
			sslState = 0;
		}

		/// <summary>
		/// Uses timeout when an operation timer is already running, and 20 seconds otherwise.
		/// </summary>
		internal void StartSslDefault()
		{
			StartSsl(timeoutStart != 0L ? timeout : 20);
		}

		/// <summary>
		/// Requires a connected channel. When negotiation throws a CodedException, the channel is
		/// disconnected and the original exception is rethrown; an error from that disconnect is
		/// dropped so it cannot hide the first one.
		/// </summary>
		internal void StartSsl(int timeoutSeconds)
		{
			lock (syncRoot)
			{
				if (!GetSourceAddress())
					throw new CodedException(211, "StartSSL can only be invoked while the control is connected.");
				try
				{
					NegotiateSsl(timeoutSeconds);
					return;
				}
				catch (CodedException)
				{
					try
					{
						ChangeConnection(false, false);
					}
					catch (CodedException)
					{
					}
					throw;
				}
			}
		}

		public void SetExpectedServerCertificate(CertificateHolder certificate)
		{
			expectedServerCertificate = certificate;
		}

		public CertificateHolder GetSystemType()
		{
			return expectedServerCertificate;
		}

		public CertificateHolder GetClientCertificate()
		{
			return clientCertificate;
		}

		/// <summary>
		/// A null certificate clears the setting. Otherwise the certificate needs a private key
		/// and, when the platform provider is in use, a store handle; both are checked before
		/// anything is stored.
		/// </summary>
		public void SetClientCertificate(CertificateHolder certificate)
		{
			if (certificate != null)
			{
				if (!certificate.HasPrivateKey())
					throw new CodedException(223, "SSLCert must have a private key.");
				if (AuthenticatorSettings.UsePlatformProvider && certificate.GetStoreHandle() == IntPtr.Zero)
					throw new CodedException(281, "SSLCert must have an X509 certificate.");
			}
			clientCertificate = certificate;
		}

		/// <summary>
		/// "Internal", in any case, turns the platform provider off and leaves SslProvider as it
		/// was. Any other value turns it on and records the name, storing null as "".
		/// UsePlatformProvider is static on AuthenticatorSettings, so the switch is shared by every
		/// instance.
		/// </summary>
		public void SetSslProvider(string value)
		{
			lock (syncRoot)
			{
				if (StringUtil2.EqualsIgnoreCase(value, "Internal"))
				{
					AuthenticatorSettings.UsePlatformProvider = false;
					return;
				}
				AuthenticatorSettings.UsePlatformProvider = true;
				SslProvider = StringUtil2.NullToEmpty(value);
			}
		}

		/// <summary>
		/// Reports "Internal" whenever IsOaepEnabled holds, whatever name is stored.
		/// </summary>
		public string GetSslProvider()
		{
			if (((AuthenticatorSettings)this).IsOaepEnabled())
				return "Internal";
			return SslProvider;
		}

		public void SetAcceptAnyServerCert(bool value)
		{
			acceptAnyServerCert = value;
		}

		public bool GetFirstRecipientAddress()
		{
			return acceptAnyServerCert;
		}

		public virtual void SetActive(bool value)
		{
		}

		public virtual bool IsActive()
		{
			return false;
		}

		public CertificateHolder GetDestinationAddress()
		{
			return serverCertificate;
		}

		public void SetCipherStrength(int value)
		{
			cipherStrength = value;
		}

		public int GetCipherStrength()
		{
			return cipherStrength;
		}

		public string GetMessageInSourceNpi()
		{
			return EnabledCipherSuites;
		}

		public void SetCipherSuites(string value)
		{
			EnabledCipherSuites = value;
		}

		public void SetEnabledProtocols(int value)
		{
			// TLS 1.3 (both bits of 12288) turns the internal security API on; one bit alone turns
			// it off.
			SetInternalSecurityApi((value & 12288) == 12288);
			EnabledProtocols = value;
		}

		public int GetEnabledProtocols()
		{
			return EnabledProtocols;
		}

		public void SetSslSecurityFlags(int value)
		{
			sslSecurityFlags = value;
		}

		public int GetSslSecurityFlags()
		{
			return sslSecurityFlags;
		}

		public void SetSessionStore(ISessionStore store)
		{
			sessionStore = store;
		}

		/// <summary>
		/// Swaps in another socket; allowed only when fully disconnected, not while disconnecting.
		/// </summary>
		public virtual void AttachSocket(Socket socket)
		{
			lock (syncRoot)
			{
				if (connectionState != 0)
					throw new CodedException(211, "Action impossible in control's present state.");
				connection.SwapSocket(socket);
			}
		}

		/// <summary>
		/// Both setters throw while connecting or connected, so the endpoint is left untouched if a
		/// connection is already running.
		/// </summary>
		public void Connect(string host, int port)
		{
			SetIfModifiedSince(host);
			SetRemotePort(port);
			SetConnected(true);
		}

		public void GetMessageInServiceType()
		{
			SetConnected(false);
		}

		/// <summary>
		/// Reads one response line from a connected channel. GetDate starts the operation timer
		/// before the read, and with synchronizeEvents the pending callbacks are run afterwards,
		/// even when the read fails.
		/// </summary>
		public string GetSourceTon()
		{
			lock (syncRoot)
			{
				if (connectionState != 2)
					throw new CodedException(1117, "Action impossible while not connected.");
				GetDate();
				try
				{
					return GetMessageInSourceAddress();
				}
				finally
				{
					if (synchronizeEvents)
						FinishTimeout();
				}
			}
		}

		internal string GetMessageInSourceAddress()
		{
			return ReadResponse(0);
		}

		internal string ReadResponse(int length)
		{
			return ReadResponse(length, null);
		}

		/// <summary>
		/// A null response marks the read as waiting, and OnDataArrived fills it. Reading is
		/// switched on and DoEvents is pumped until then. If the channel stops being connected
		/// first, lastError or a general "Connection closed." error is thrown. A length above 0
		/// lets a byte count finish the read; 0 waits for a whole line.
		/// </summary>
		internal string ReadResponse(int length, string encoding)
		{
			if (connectionState != 2)
				throw new CodedException(1117, "Action impossible while not connected.");
			responseLength = length;
			responseEncoding = encoding;
			response = null;
			buffer.Reset();
			buffer.SetEncoding(ArticleFormatter.GetEncodingName());
			SetUsePlatformClient(true);
			while (response == null)
			{
				if (!GetSourceAddress())
					throw lastError == null ? new CodedException(ErrorGeneral, "Connection closed.") : lastError;
				DoEvents();
			}
			responseLength = 0;
			responseEncoding = null;
			return response;
		}

		public void Write(byte[] data)
		{
			SendData(data);
		}

		/// <summary>
		/// Appends CRLF and encodes the line with ArticleFormatter's encoding before sending.
		/// </summary>
		public void SetAccept(string line)
		{
			SendData(ArticleFormatter.GetBytes(line + "\r\n"));
		}

		public virtual ProxySettings2 GetSourceNpi()
		{
			return firewall;
		}

		/// <summary>
		/// Stores a clone, so later changes by the caller do not reach this channel, and falls back
		/// to the instance itself when cloning throws. The copy is marked not connected, and null
		/// removes the proxy. Allowed only while disconnected or disconnecting.
		/// </summary>
		public virtual void SetFirewall(ProxySettings2 settings)
		{
			lock (syncRoot)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					if (settings != null)
					{
						try
						{
							firewall = (ProxySettings2)settings.Clone();
						}
						catch (Exception)
						{
							firewall = settings;
						}
						firewall.SetConnected(false);
						return;
					}
					firewall = null;
					return;
				}
				throw new CodedException(211, "Action impossible in control's present state.");
			}
		}

		public byte[] GetMessageMode()
		{
			return firewallData;
		}

		/// <summary>
		/// Copies count bytes starting at offset; null data clears the extra bytes instead. Like
		/// the other endpoint settings, it is refused while connecting or connected.
		/// </summary>
		public void WriteRange(byte[] data, int offset, int count)
		{
			lock (syncRoot)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					if (data == null)
					{
						firewallData = AuthenticatorSettings.EmptyBytes;
						return;
					}
					firewallData = new byte[count];
					ArrayUtil.Copy(data, offset, firewallData, 0, count);
					return;
				}
				throw new CodedException(211, "Action impossible in control's present state.");
			}
		}

		public void SetFirewallData(byte[] data)
		{
			WriteRange(data, 0, data == null ? 0 : data.Length);
		}

		public virtual void SetLocalHost(string host)
		{
			lock (syncRoot)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					localHost = host;
					connection.SetLocalHost(StringUtil2.NullToEmpty(host));
					return;
				}
				string message = "Cannot change the LocalHost at this time. A connection is in progress.";
				throw new CodedException(ErrorLocalHost, message);
			}
		}

		/// <summary>
		/// While connected, a non-empty localHost wins, which the SOCKS5 bind reply fills;
		/// otherwise the connection's own local address is returned.
		/// </summary>
		public virtual string GetLocalHost()
		{
			lock (syncRoot)
			{
				return connectionState == 2 && localHost.Length > 0 ? localHost : connection.GetLocalHost();
			}
		}

		public virtual void SetLocalPort(int port)
		{
			lock (syncRoot)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					connection.SetLocalPort(port);
					return;
				}
				string message = "Cannot change the LocalPort at this time. A connection is in progress.";
				throw new CodedException(ErrorLocalPort, message);
			}
		}

		public virtual int GetLocalPort()
		{
			lock (syncRoot)
			{
				// Same rule for the port: while connected, a non-zero localPort from a SOCKS5 bind
				// reply wins.
				return connectionState == 2 && localPort != 0 ? localPort : connection.GetLocalPort();
			}
		}

		public void SetIfModifiedSince(string host)
		{
			lock (syncRoot)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					remoteHost = StringUtil2.NullToEmpty(host);
					return;
				}
				string message = "Cannot change the RemoteHost at this time. A connection is in progress.";
				throw new CodedException(101, message);
			}
		}

		/// <summary>
		/// remoteHost is also the CONNECT target for the proxy handshakes. It can be replaced by a
		/// resolved address for SOCKS4 or by the peer reported in a SOCKS5 bind reply.
		/// </summary>
		public string GetRemoteHost()
		{
			return remoteHost;
		}

		/// <summary>
		/// Asks the connection for the address it actually reached, which is the proxy when one is
		/// used; any error yields "".
		/// </summary>
		public string GetActualRemoteHost()
		{
			try
			{
				if (connection != null)
					return connection.GetRemoteHost();
			}
			catch (Exception)
			{
			}
			return "";
		}

		public void SetRemotePort(int port)
		{
			lock (syncRoot)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					remotePort = port;
					return;
				}
				string message = "Cannot change the RemotePort at this time. A connection is in progress.";
				throw new CodedException(100, message);
			}
		}

		public int GetMailboxSize()
		{
			return remotePort;
		}

		/// <summary>
		/// Starts the operation timer and clears the TLS progress before a new operation.
		/// </summary>
		internal void GetDate()
		{
			BeginOperation();
			sslState = 0;
		}

		/// <summary>
		/// A call is blocking when timeout is above 0, or when connecting with connectionTimeout
		/// above 0. The timer is started here only if none is running; it is then cleared in the
		/// finally block, and queued callbacks run when synchronizeEvents is set. Example: timeout
		/// 0 and connectionTimeout 30 give blocking and startTimer true on connect, but blocking
		/// false on disconnect.
		/// </summary>
		public void SetConnected(bool connect)
		{
			lock (syncRoot)
			{
				bool blocking = timeout > 0 || connect && connectionTimeout > 0;
				bool startTimer = blocking && timeoutStart == 0L;
				if (connect)
				{
					if (connectionState == 1)
						throw new CodedException(1105, "Already connecting. If you want to reconnect, close the current connection first.");
					if (connectionState == 2)
						throw new CodedException(104, "Already connected. If you want to reconnect, close the current connection first.");
					if (startTimer)
						GetDate();
					else
						sslState = 0;
				}
				try
				{
					ChangeConnection(connect, blocking);
				}
				finally
				{
					if (startTimer)
					{
						timeoutStart = 0L;
						if (synchronizeEvents)
							FinishTimeout();
					}
				}
			}
		}

		/// <summary>
		/// Performs a connect or disconnect on the connection. For a blocking connect with
		/// connectionTimeout above 0, timeout is swapped for connectionTimeout with a fresh timer
		/// start, and the finally block puts timeout back.
		/// </summary>
		internal void ChangeConnection(bool connect, bool blocking)
		{
			int savedTimeout = timeout;
			long savedStart = timeoutStart;
			bool restore = false;
			if (connect && blocking && connectionTimeout > 0)
			{
				timeout = connectionTimeout;
				restore = true;
				GetDate();
			}
			else if (!connect && blocking && timeout > 0)
			{
				// A blocking disconnect with a timeout restarts the timer for the close.
				ResetTimeout();
			}
			try
			{
				int startState;
				if (connect)
				{
					ComputeMode();
					// Auto-detection runs only for hosts that are not bypassed; a bypassed host
					// forces firewall type 0, no proxy.
					if (!GetSourceAddress() && firewall != null && firewall.GetAutoDetect())
					{
						if (!ProxySettings.IsBypassedForHost(remoteHost, remotePort, null))
							AutoDetectFirewall();
						else
							firewall.SetFirewallType(0);
					}
					// The exceptions list decides whether the proxy is used for this host and
					// port. SetEnabled records that decision, and OnSocketConnected and
					// CompleteFirewallConnection read it back through IsEnabled.
					bool bypassed = ProxySettings.IsBypassedByList(GetProxyExceptionsList(), remoteHost, remotePort, null);
					if (firewall != null)
						firewall.SetEnabled(!bypassed);
					// With an active proxy, the socket goes to the proxy's host and port, and
					// remoteHost and remotePort travel inside the handshake instead.
					if (firewall != null && firewall.GetFirewallType() != 0 && !bypassed)
					{
						connection.SetRemoteHost(firewall.GetHost());
						connection.SetRemotePort(firewall.GetPort());
					}
					else
					{
						connection.SetRemoteHost(remoteHost);
						connection.SetRemotePort(remotePort);
					}
					// Fresh connect state: no ALPN result, handshake step 0, an empty read buffer,
					// no last error, and reading on so that proxy replies arrive.
					selectedAlpn = "";
					connectionState = 1;
					firewallState = 0;
					buffer.Reset();
					SetLastError(null);
					connection.SetReadEnabled(true);
				}
				else
				{
					// Disconnecting an already disconnected channel only tells the connection to
					// close and returns without raising events.
					if (connectionState == 0)
					{
						connection.ApplyConnectionState(false, false);
						return;
					}
					connectionState = 3;
				}
				connectMode = blocking ? 1 : 2;
				// startState is 1 or 3, the state just set. The blocking loop below ends when a
				// callback moves connectionState away from it and no TLS setup is running.
				startState = connectionState;
				try
				{
					connection.ApplyConnectionState(connect, blocking);
				}
				catch (CodedException)
				{
					// If the connection rejects the state change, the channel is marked
					// disconnected before the error goes up.
					connectionState = 0;
					throw;
				}
				if (connectMode == 1)
				{
					while (startState == connectionState || negotiatingSsl)
					{
						try
						{
							DoEvents();
						}
						catch (CodedException)
						{
							// An error while waiting also closes the connection, so the channel
							// does not stay half open.
							connectionState = 0;
							connection.ApplyConnectionState(false, false);
							throw;
						}
					}
				}
			}
			finally
			{
				if (restore)
				{
					timeout = savedTimeout;
					// timeoutStart is restored only when absoluteTimeout is set. Otherwise
					// the outer timer starts again after the connect.
					if (absoluteTimeout)
						timeoutStart = savedStart;
				}
			}
		}

		private void AutoDetectFirewall()
		{
		}

		public bool GetRecipientCount()
		{
			return optionFlag;
		}

		public void SetOptionFlag(bool value)
		{
			optionFlag = value;
		}

		/// <summary>
		/// These four predicates test connectionState against StateDisconnected, StateConnecting,
		/// StateConnected and StateDisconnecting. GetSourceAddress is the connected test used
		/// throughout the class.
		/// </summary>
		public bool GetCurrentMessageIndex()
		{
			return connectionState == 0;
		}

		public bool IsConnecting()
		{
			return connectionState == 1;
		}

		public bool GetSourceAddress()
		{
			return connectionState == 2;
		}

		public bool GetRecipients()
		{
			return connectionState == 3;
		}

		/// <summary>
		/// Records whether reads are wanted and applies that at once only while connected;
		/// otherwise CompleteConnection applies the stored value after connecting.
		/// </summary>
		public void SetUsePlatformClient(bool value)
		{
			lock (syncRoot)
			{
				readEnabled = value;
				if (connectionState == 2)
					connection.SetReadEnabled(value);
			}
		}

		public bool GetLastResponse()
		{
			return readEnabled;
		}

		/// <summary>
		/// Stores a copy, so later changes to the caller's array do not alter the terminator.
		/// </summary>
		public void SetLineTerminator(byte[] terminator)
		{
			lock (syncRoot)
			{
				lineTerminator = StringUtil2.CloneBytes(terminator);
				if (connectionState == 2)
					connection.SetPendingBytes(lineTerminator);
			}
		}

		/// <summary>
		/// Reading is switched off while the terminator, maximum length and single-line mode change
		/// together, then set back to its earlier state, so no read is delivered under a mix of old
		/// and new settings.
		/// </summary>
		public void SetReadOptions(byte[] terminator, int maxLength, bool singleLine)
		{
			lock (syncRoot)
			{
				bool wasEnabled = GetLastResponse();
				SetUsePlatformClient(false);
				SetLineTerminator(terminator);
				SetMaxLineLength(maxLength);
				SetSingleLineMode(singleLine);
				SetUsePlatformClient(wasEnabled);
			}
		}

		public void SetLineTerminator(byte[] terminator, int offset, int count)
		{
			SetLineTerminator(StringUtil2.CopyRange(terminator, offset, count));
		}

		public byte[] GetAddressRange()
		{
			return lineTerminator;
		}

		/// <summary>
		/// Sends the named file's contents. sendingFile makes GetPort2 report the running byte
		/// count, and a failure to open the file becomes error 303. true is passed, so the stream
		/// is closed after the transfer.
		/// </summary>
		public void SetHttpVersion(string fileName)
		{
			try
			{
				sendingFile = true;
				bytesSent = 0;
				SendStream((ByteStream)(Stream)new BufferedInput(new FileInputStream(fileName)), true);
			}
			catch (IOException ex)
			{
				string message = "Could not open file: " + CodedException.GetMessage(ex);
				throw new CodedException(303, message);
			}
		}

		public void SendStream(ByteStream stream)
		{
			sendingFile = false;
			SendStream(stream, closeStreamAfterTransfer);
		}

		/// <summary>
		/// Needs a blocking connection unless base.IsFinished() is non-zero; otherwise error 702 is
		/// thrown. Reads into a buffer the size of the send buffer, or 65536 bytes when that is 0,
		/// and sends each piece through SendInChunks with flags 1. Read IOExceptions become error
		/// 305. The stream is closed at the end when closeStream is set, and close errors are
		/// ignored.
		/// </summary>
		public virtual void SendStream(ByteStream stream, bool closeStream)
		{
			try
			{
				if (!connection.GetBlocking() && base.IsFinished() == 0)
					throw new CodedException(702, "This operation cannot be performed in a non-blocking manner.");
				bool startTimer = timeout > 0 && timeoutStart == 0L;
				if (startTimer)
					GetDate();
				try
				{
					byte[] chunk = new byte[CloseStreams() == 0 ? 65536 : CloseStreams()];
					int read = -1;
					while ((read = stream.ReadBytes(chunk, 0, chunk.Length)) > 0)
					{
						lock (syncRoot)
						{
							SendInChunks(chunk, 0, read, 1);
							if (sendingFile)
								bytesSent += read;
						}
					}
				}
				finally
				{
					if (startTimer)
					{
						timeoutStart = 0L;
						if (synchronizeEvents)
							FinishTimeout();
					}
				}
			}
			catch (IOException ex)
			{
				throw new CodedException(305, "Cannot read from stream: " + CodedException.GetMessage(ex));
			}
			finally
			{
				try
				{
					if (closeStream && stream != null)
						stream.CloseStream();
				}
				catch (IOException)
				{
				}
			}
		}

		public void SetOutputStream(ByteStream stream)
		{
			outputStream = stream;
		}

		protected internal virtual void GetServiceType()
		{
			try
			{
				ChangeConnection(false, false);
			}
			catch (CodedException)
			{
			}
		}

		public void SendOutOfBand(byte[] data)
		{
			if (data != null && data.Length != 0)
				connection.SendOutOfBandData(data);
		}

		/// <summary>
		/// Null or empty data sends nothing and raises no error.
		/// </summary>
		public void SendData(byte[] data)
		{
			if (data == null || data.Length == 0)
				return;
			SendBytes(data, 0, data.Length);
		}

		/// <summary>
		/// Resets sendingFile, so GetPort2 stops reporting file progress. Sending is refused unless
		/// connected. A timer started here is cleared afterwards, with queued callbacks run under
		/// synchronizeEvents.
		/// </summary>
		public virtual void SendBytes(byte[] data, int offset, int count)
		{
			sendingFile = false;
			if (data == null || count == 0)
				return;
			lock (syncRoot)
			{
				if (connectionState == 2)
				{
					bool startTimer = timeout > 0 && timeoutStart == 0L;
					if (startTimer)
						GetDate();
					try
					{
						connection.SendRange(data, offset, count);
						return;
					}
					finally
					{
						if (startTimer)
						{
							timeoutStart = 0L;
							if (synchronizeEvents)
								FinishTimeout();
						}
					}
				}
				throw new CodedException(1117, "Action impossible while not connected.");
			}
		}

		internal void SendInChunks(byte[] data, int flags, int chunkSize)
		{
			SendInChunks(data, 0, data.Length, flags, chunkSize);
		}

		/// <summary>
		/// Splits the range into pieces of at most chunkSize bytes and checks the connection before
		/// each one, so a drop mid-send throws after earlier pieces went out. Example: count 150000
		/// with chunkSize 65536 sends 65536, 65536 and 18928 bytes.
		/// </summary>
		internal void SendInChunks(byte[] data, int offset, int count, int flags, int chunkSize)
		{
			lock (syncRoot)
			{
				while (count > 0)
				{
					if (connectionState != 2)
						throw new CodedException(1117, "Action impossible while not connected.");
					int size = count > chunkSize ? chunkSize : count;
					connection.SendWithFlags(data, offset, size, flags);
					offset += size;
					count -= size;
				}
			}
		}

		internal void SendInChunks(byte[] data, int flags)
		{
			SendInChunks(data, 0, data.Length, flags, 65536);
		}

		internal void SendInChunks(byte[] data, int offset, int count, int flags)
		{
			SendInChunks(data, offset, count, flags, 65536);
		}

		/// <summary>
		/// Returns 0 unless connected. While a file is sent it returns bytesSent; when
		/// base.IsFinished() is non-zero it returns 0; otherwise it returns the connection's
		/// GetSendChannel value.
		/// </summary>
		public int GetPort2()
		{
			lock (syncRoot)
			{
				if (connectionState != 2)
					return 0;
				if (sendingFile)
					return bytesSent;
				if (base.IsFinished() != 0)
					return 0;
				return connection.GetSendChannel();
			}
		}

		public virtual bool GetReadyToSend()
		{
			return readyToSend;
		}

		/// <summary>
		/// Applied to the connection at once, even before connecting. The SOCKS handshakes reuse
		/// that setting for their fixed reply sizes, and RestoreReadSettings puts maxLineLength
		/// back afterwards.
		/// </summary>
		public void SetMaxLineLength(int value)
		{
			lock (syncRoot)
			{
				maxLineLength = value;
				connection.SetMaxChunkSize(value);
			}
		}

		public int GetProtocolId()
		{
			return maxLineLength;
		}

		/// <summary>
		/// Sets the frame size for connected data and flushes buffered bytes through
		/// DispatchFixedLength. Inside a dispatch the flush is skipped, because the running loop
		/// re-reads fixedReadLength on its next pass.
		/// </summary>
		public void RemoveCookie(int length)
		{
			lock (syncRoot)
			{
				fixedReadLength = length;
				if (!inFixedDispatch)
					DispatchFixedLength(AuthenticatorSettings.EmptyBytes, false);
			}
		}

		public int GetMessageInDestinationNpi()
		{
			return fixedReadLength;
		}

		public bool GetUseHttpPolicyFileMethod()
		{
			return connection.GetReconnectEnabled();
		}

		public void SetUseHttpPolicyFileMethod(bool value)
		{
			lock (syncRoot)
			{
				connection.SetReconnectEnabled(value);
			}
		}

		public void SetLinger(bool value)
		{
			lock (syncRoot)
			{
				connection.SetLingerEnabled(value);
			}
		}

		public bool GetLinger()
		{
			return connection.GetLingerEnabled();
		}

		public void SetLogLevel(int value)
		{
			lock (syncRoot)
			{
				connection.SetLingerTime(value);
			}
		}

		public int GetLingerTime()
		{
			return connection.GetLingerTime();
		}

		public void SetOutOfBandInline(bool value)
		{
			lock (syncRoot)
			{
				connection.SetOutOfBandInline(value);
			}
		}

		public bool BeginReceive()
		{
			return connection.GetOutOfBandInline();
		}

		public void SetTcpNoDelay(bool value)
		{
			lock (syncRoot)
			{
				connection.SetDebug(value);
			}
		}

		public bool GetTcpNoDelay()
		{
			return connection.GetDebug();
		}

		public void SetTcpKeepAlive(bool value)
		{
			lock (syncRoot)
			{
				connection.ApplyKeepAlive(value);
			}
		}

		public bool GetTcpKeepAlive()
		{
			return connection.GetKeepAlive2();
		}

		public void SetKeepAliveTime(int value)
		{
			lock (syncRoot)
			{
				connection.SetKeepAliveTime(value);
			}
		}

		public int GetKeepAliveTime()
		{
			return connection.GetKeepAliveTime();
		}

		public void SetKeepAliveInterval(int value)
		{
			lock (syncRoot)
			{
				connection.SetKeepAliveInterval(value);
			}
		}

		public int GetKeepAliveInterval()
		{
			return connection.GetKeepAliveInterval();
		}

		public virtual void OnLockWrite(int size)
		{
			lock (syncRoot)
			{
				connection.ApplyReceiveBufferSize(size);
			}
		}

		public int GetInBufferSize()
		{
			return connection.GetReceiveBufferSize();
		}

		public virtual void OnLockRead(int size)
		{
			lock (syncRoot)
			{
				connection.ApplySendBufferSize(size);
			}
		}

		public int CloseStreams()
		{
			return connection.GetSendBufferSize();
		}

		internal void SetMaxTransferRate(long rate)
		{
			lock (syncRoot)
			{
				connection.SetTimeoutValue(rate);
			}
		}

		internal long GetMaxTransferRate()
		{
			return connection.GetTimeoutValue();
		}

		/// <summary>
		/// A positive value also puts the connection in blocking mode; 0 or less makes it
		/// non-blocking.
		/// </summary>
		public override void OnLock(int value)
		{
			base.OnLock(value);
			connection.SetBlocking(value > 0);
		}

		/// <summary>
		/// Empty when no user agent is configured, so the header is left out; otherwise it is one
		/// header line with its CRLF.
		/// </summary>
		private string BuildUserAgentHeader()
		{
			string userAgent = firewall.GetUserAgent();
			if (!StringUtil2.IsNullOrEmpty(userAgent))
				return "User-Agent: " + userAgent + "\r\n";
			return "";
		}

		/// <summary>
		/// Builds a plain CONNECT for remoteHost:remotePort. The Basic header carries the
		/// authorization string as stored, without encoding it here. firewallData goes after the
		/// headers, and the final CRLF ends the header block.
		/// </summary>
		private void SendTunnelRequest()
		{
			string request = "CONNECT " + remoteHost + ":" + remotePort + " HTTP/1.0\r\n";
			string authorization = firewall.GetAuthorization();
			if (authorization.Length > 0)
				request = request + "Proxy-Authorization: Basic " + authorization + "\r\n";
			request += BuildUserAgentHeader();
			OnFirewallRequest(StringUtil2.GetLatin1Bytes(request));
			if (firewallData.Length != 0)
				OnFirewallRequest(firewallData);
			OnFirewallRequest(AuthenticatorSettings.CrLf);
		}

		/// <summary>
		/// The first complete line is kept as the status line, with a trailing carriage return (13)
		/// cut off. Later lines are skipped until an empty line, or one starting with a carriage
		/// return, ends the headers. Then byte 9 of the status line decides: for "HTTP/1.0 200 OK"
		/// it is '2' (50) and the tunnel completes. Anything else, or a status line shorter than 10
		/// bytes, raises a firewall error quoting the status line.
		/// </summary>
		private void HandleTunnelResponse(byte[] data, bool lineComplete)
		{
			int length = data.Length;
			if (firewallStatusLine == null)
			{
				if (lineComplete)
				{
					firewallResponse.AppendRange(data, 0, data.Length);
					int size = firewallResponse.GetLength();
					if (firewallResponse.ByteAt(size - 1) == 13)
					{
						size--;
						length--;
					}
					firewallStatusLine = firewallResponse.GetRange(0, size);
				}
				else
				{
					firewallResponse.AppendOrAssign(data);
				}
			}
			else if (lineComplete)
			{
				if (data.Length == 0 || data[0] == 13)
				{
					try
					{
						if (firewallStatusLine[9] == 50)
							CompleteFirewallConnection();
						else
							throw new CodedException(ErrorFirewall, "Firewall error. " + StringUtil2.GetString(firewallStatusLine, errorEncoding) + ".");
					}
					catch (Exception)
					{
						throw new CodedException(ErrorFirewall, "Firewall error. " + StringUtil2.GetString(firewallStatusLine, errorEncoding) + ".");
					}
				}
			}
			// Passes the bytes on to OnFirewallResponse, shortened by one when the carriage return
			// was cut from the status line.
			if (length == data.Length)
			{
				OnFirewallResponse(data);
				return;
			}
			OnFirewallResponse(StringUtil2.CopyRange(data, 0, length));
		}

		/// <summary>
		/// FirewallNtlm uses "NTLM"; FirewallNegotiate, the other type handled by the NTLM path,
		/// uses "Negotiate".
		/// </summary>
		private string GetNegotiateScheme()
		{
			if (firewall.GetFirewallType() != 4)
				return "Negotiate";
			return "NTLM";
		}

		/// <summary>
		/// When a TLS reader is active, its value is passed as channel binding data; otherwise none
		/// is passed.
		/// </summary>
		private object GetChannelBinding()
		{
			if (connection.GetActiveReader() != null)
				return connection.GetActiveReader().GetNoSessionObject();
			return null;
		}

		/// <summary>
		/// Creates the authenticator on first use from useSystemSspi, extendedProtection, the
		/// NTLMv2 setting and the server certificate; later changes to those have no effect until
		/// Reinitialize drops it. The challenge is base64-decoded, and it is empty for the first
		/// message. The token is returned base64-encoded with CRLFs removed, or "" when none is
		/// produced. Any failure becomes a CodedException with code 0.
		/// </summary>
		internal string NotifyGroupEntry(string scheme, string user, string password, string host, string challenge)
		{
			if (ntlmAuth == null)
			{
				ntlmAuth = new NtlmAuthenticator(false, useSystemSspi, extendedProtection);
				ntlmAuth.SetNtlm2Session(GetUseNtlmV2());
				ntlmAuth.SetServerCertificate(GetDestinationAddress());
			}
			try
			{
				ntlmAuth.SetUseNtResponse(noLmResponse);
				byte[] challengeBytes = StringUtil2.DecodeBase64(StringUtil2.GetLatin1Bytes(challenge));
				byte[] token = ntlmAuth.GenerateToken(scheme, user, domain, password, host, challengeBytes, GetChannelBinding());
				if (token == null)
					return "";
				return StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(token)).Replace("\r\n", "");
			}
			catch (Exception ex)
			{
				throw new CodedException(0, CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Returns "" before any exchange. Otherwise decodes the base64 token, unseals it from
		/// offset and returns the result base64-encoded; the authenticator writes the verified
		/// flag.
		/// </summary>
		internal string UnsealToken(string token, int offset, bool[] verified)
		{
			if (ntlmAuth == null)
				return "";
			try
			{
				byte[] data = StringUtil2.DecodeBase64(StringUtil2.GetLatin1Bytes(token));
				return StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(ntlmAuth.UnsealMessage(data, offset, verified)));
			}
			catch (Exception ex)
			{
				throw new CodedException(0, CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Returns "" before any exchange. The signature, sealed when seal is true, comes back
		/// base64-encoded without CRLFs.
		/// </summary>
		internal string SignToken(byte[] data, int offset, bool seal)
		{
			if (ntlmAuth == null)
				return "";
			try
			{
				return StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(ntlmAuth.GetMessageSignature(data, offset, seal))).Replace("\r\n", "");
			}
			catch (Exception ex)
			{
				throw new CodedException(0, CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// The token is unsealed first. Then a message of byte 1, three zero bytes and the Latin-1
		/// user name is signed and sealed. Example: user "ab" gives the six bytes 1, 0, 0, 0, 'a',
		/// 'b'.
		/// </summary>
		internal string BuildSignedToken(string token, string user)
		{
			if (ntlmAuth == null)
				return "";
			bool[] verified = new bool[1];
			UnsealToken(token, 0, verified);
			byte[] userBytes = StringUtil2.GetLatin1Bytes(user);
			byte[] message = new byte[4 + userBytes.Length];
			message[0] = 1;
			ArrayUtil.Copy(userBytes, 0, message, 4, userBytes.Length);
			return SignToken(message, 0, true);
		}

		/// <summary>
		/// Proxy handshake bytes go straight to the connection; the method can be overridden.
		/// </summary>
		protected virtual void OnFirewallRequest(byte[] data)
		{
			connection.Send(data);
		}

		/// <summary>
		/// Sends the first NTLM or Negotiate token, built from an empty challenge, with Keep-Alive,
		/// so the challenge and the authenticated request share this connection. firewallState 1
		/// then waits for the status line.
		/// </summary>
		private void SendNtlmRequest()
		{
			string token = NotifyGroupEntry(GetNegotiateScheme(), firewall.GetUser(), firewall.GetPassword(), GetRemoteHost(), "");
			NotifyDebug(2, GetText(), "Info");
			string request = "CONNECT " + remoteHost + ":" + remotePort + " HTTP/1.0\r\nProxy-Authorization: " + GetNegotiateScheme() + " " + token + "\r\nProxy-Connection: Keep-Alive\r\n" + BuildUserAgentHeader() + "\r\n";
			OnFirewallRequest(StringUtil2.GetLatin1Bytes(request));
			if (firewallData.Length != 0)
				OnFirewallRequest(firewallData);
			firewallState = 1;
		}

		/// <summary>
		/// The first digest request carries no credentials; its 401 or 407 reply supplies the
		/// challenge used in state 4.
		/// </summary>
		private void SendDigestRequest()
		{
			string request = "CONNECT " + remoteHost + ":" + remotePort + " HTTP/1.0\r\nHost: " + remoteHost + ":" + remotePort + "\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\n" + BuildUserAgentHeader() + "\r\n";
			OnFirewallRequest(StringUtil2.GetLatin1Bytes(request));
			if (firewallData.Length != 0)
				OnFirewallRequest(firewallData);
			firewallState = 1;
		}

		/// <summary>
		/// Digest proxy state machine, fed one line at a time in line mode: 1 reads the status, 2
		/// the headers, 7 a chunk size, 3 counts body bytes, 4 sends the authorized CONNECT, 5
		/// checks its status, and 6 is done.
		/// </summary>
		private void HandleDigestResponse(byte[] data, bool lineComplete)
		{
			buffer.AppendOrAssign(data);
			// In line mode, a partial line only accumulates in buffer until the line is complete.
			if (!lineComplete && connection.GetAppendMode())
				return;
			string line;
			int first;
			int second;
			string code;
			string reason;
			switch (firewallState)
			{
				case 1:
					line = buffer.GetEncodedString();
					first = line.IndexOf(" ");
					second = line.IndexOf(" ", first + 1);
					code = StringUtil2.Substring(line, first + 1, second);
					reason = StringUtil2.Substring(line, second + 1);
					int status = int.Parse(code.Trim());
					// Only 401, 407 or a 2xx status may follow the first request; anything else
					// disconnects, reports the line and throws.
					if (status != 401 && status != 407 && code[0] != '2')
					{
						ChangeConnection(false, false);
						OnStatus(ErrorFirewall, line);
						string message = "Firewall error while attempting digest authentication. Expected 401 or 407 but got: " + status + " " + reason;
						throw new CodedException(ErrorFirewall, message);
					}
					buffer.Reset();
					// A 2xx reply means the proxy needs no credentials: read settings are restored
					// and the tunnel completes at once.
					if (code[0] == '2')
					{
						firewallState = 6;
						connection.SetAppendMode(savedAppendMode);
						connection.SetPendingBytes(savedTerminator);
						CompleteFirewallConnection();
					}
					else
					{
						firewallState = 2;
					}
					break;
				case 2:
					line = buffer.GetEncodedString();
					// A blank line ends the headers. Without chunking, the body is read raw so
					// that Content-Length bytes can be counted. Unless Content-Length is 0, the
					// blank line still passes through the header parse below.
					if (line.Length == 0)
					{
						if (chunked)
						{
							// For chunked bodies the next line is a hexadecimal chunk size, read
							// in state 7.
							firewallState = 7;
							break;
						}
						firewallState = 3;
						connection.SetAppendMode(false);
						connection.SetPendingBytes(AuthenticatorSettings.EmptyBytes);
						// With Content-Length 0 there is no body to wait for, so the authorized
						// request is sent straight away.
						if (contentLength == 0)
						{
							firewallState = 4;
							goto case 4;
						}
					}
					string name = HeaderParser.ExtractName(line);
					string value = HeaderParser.ExtractValue(line);
					if (StringUtil2.EqualsIgnoreCase(name, "Content-Length"))
					{
						contentLength = int.Parse(value.Trim());
						bytesReceived = 0;
						chunked = false;
					}
					else if (StringUtil2.EqualsIgnoreCase(name, "Proxy-Authenticate"))
					{
						if (value.ToLower().Trim().StartsWith("digest"))
							digestAuth.ParseChallenge(value);
					}
					else if (StringUtil2.EqualsIgnoreCase(name, "Transfer-Encoding") && value.Length > 0 && StringUtil2.EqualsIgnoreCase(value, "Chunked"))
					{
						chunked = true;
					}
					break;
				case 7:
					try
					{
						// The line is a hexadecimal chunk size; for example, "1a" gives 26. Size 0
						// marks the last chunk: it returns to line mode and moves to state 4, so
						// the authorized request goes out on the next line received.
						contentLength = int.Parse(buffer.GetEncodedString().Trim(), NumberStyles.HexNumber);
						bytesReceived = 0;
						if (contentLength == 0)
						{
							connection.SetAppendMode(false);
							connection.SetPendingBytes(AuthenticatorSettings.EmptyBytes);
							firewallState = 4;
						}
						else
						{
							firewallState = 3;
						}
					}
					catch (Exception ex)
					{
						throw new CodedException(ErrorFirewall, "Failed to parse trunked length: " + CodedException.GetMessage(ex));
					}
					break;
				case 3:
				case 4:
					// Without chunking, bytes are counted until Content-Length is reached.
					// Example: Content-Length 120 arriving as pieces of 80 and 40 bytes waits
					// after the first piece and sends the authorized request after the second.
					if (firewallState == 3)
					{
						bytesReceived += data.Length;
						if (!chunked && bytesReceived < contentLength)
							break;
						if (chunked)
						{
							if (bytesReceived < contentLength)
								bytesReceived += 2;
							else
								firewallState = 7;
							break;
						}
					}
					// The credentials and the CONNECT target are combined with the parsed
					// challenge, and the resulting Authorization value goes into a new CONNECT on
					// the same connection.
					digestAuth.SetCredentials(firewall.GetUser(), firewall.GetPassword());
					digestAuth.SetRequest("CONNECT", firewall.GetConnectTarget(), AuthenticatorSettings.EmptyBytes);
					string authorization = digestAuth.BuildAuthorizationHeader();
					string request = "CONNECT " + GetRemoteHost() + ":" + GetMailboxSize() + " HTTP/1.0\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\nProxy-Authorization: " + authorization + "\r\n" + BuildUserAgentHeader() + "\r\n";
					OnFirewallRequest(StringUtil2.GetLatin1Bytes(request));
					firewallState = 5;
					break;
				case 5:
					line = buffer.GetEncodedString();
					first = line.IndexOf(" ");
					second = line.IndexOf(" ", first + 1);
					code = StringUtil2.Substring(line, first + 1, second);
					reason = StringUtil2.Substring(line, second + 1);
					// A status not beginning with '2' disconnects, reports the collected response
					// and throws.
					if (code[0] != '2')
					{
						ChangeConnection(false, false);
						OnStatus(ErrorFirewall, firewallResponse.GetEncodedString());
						string message = "Firewall error after digest authentication. Expected a status code beginning with 2 but got: " + code + " " + reason;
						throw new CodedException(ErrorFirewall, message);
					}
					buffer.Reset();
					firewallState = 6;
					connection.SetAppendMode(savedAppendMode);
					connection.SetPendingBytes(savedTerminator);
					CompleteFirewallConnection();
					break;
			}
			// Every state leaves the buffer empty for the next call.
			buffer.Reset();
		}

		/// <summary>
		/// NTLM/Negotiate proxy state machine: 1 reads the first status, 2 the headers, 3 counts
		/// body bytes, 6 reads a chunk size, 4 checks the status after the authenticated request,
		/// and 5 skips header lines until the blank line, then completes the tunnel.
		/// </summary>
		private void HandleNtlmResponse(byte[] data, bool lineComplete)
		{
			buffer.AppendOrAssign(data);
			if (!lineComplete && connection.GetAppendMode())
				return;
			string line;
			int first;
			int second;
			string code;
			string reason;
			switch (firewallState)
			{
				default:
					return;
				case 1:
					line = buffer.GetEncodedString();
					first = line.IndexOf(" ");
					second = line.IndexOf(" ", first + 1);
					code = StringUtil2.Substring(line, first + 1, second);
					reason = StringUtil2.Substring(line, second + 1);
					int status = int.Parse(code.Trim());
					if (status != 401 && status != 407 && code[0] != '2')
					{
						ChangeConnection(false, false);
						OnStatus(ErrorFirewall, line);
						string message = "Firewall error while attempting NTLM authentication. Expected 401 or 407 but got: " + status + " " + reason;
						throw new CodedException(ErrorFirewall, message);
					}
					buffer.Reset();
					// A 2xx first reply needs no authentication; state 5 only drains its headers
					// before completing.
					firewallState = code[0] == '2' ? 5 : 2;
					return;
				case 2:
				case 3:
					if (firewallState == 2)
					{
						line = buffer.GetEncodedString();
						string name = HeaderParser.ExtractName(line);
						string value = HeaderParser.ExtractValue(line);
						if (StringUtil2.EqualsIgnoreCase(name, "Content-Length"))
						{
							contentLength = int.Parse(value.Trim());
							bytesReceived = 0;
						}
						else if (StringUtil2.EqualsIgnoreCase(name, "Proxy-Authenticate"))
						{
							// The header value starts with the scheme name and a space, which are
							// cut off; for example, "NTLM abc" becomes "abc". The rest is the
							// challenge for the next token.
							string scheme = GetNegotiateScheme();
							if (value.Length > scheme.Length + 1)
								firewallResponse.AssignString(StringUtil2.Substring(value, scheme.Length + 1));
						}
						else if (StringUtil2.EqualsIgnoreCase(name, "Transfer-Encoding") && value.Length > 0 && StringUtil2.EqualsIgnoreCase(value, "Chunked"))
						{
							chunked = true;
						}
						// An empty complete line ends the headers. Without chunking, raw mode
						// counts Content-Length bytes in state 3; with chunking, state 6 reads the
						// size line.
						if (lineComplete && data.Length == 0)
						{
							firewallState = chunked ? 6 : 3;
							if (firewallState == 3)
							{
								connection.SetPendingBytes(AuthenticatorSettings.EmptyBytes);
								connection.SetAppendMode(false);
							}
						}
						buffer.Reset();
						// With Content-Length 0, the code falls through to the counting step below
						// and sends the authenticated request at once.
						if (firewallState != 3 || contentLength != 0)
							return;
					}
					// Body bytes are only counted; the challenge came from the headers.
					bytesReceived += buffer.GetLength();
					buffer.Reset();
					if (bytesReceived < contentLength)
						return;
					// Back to CRLF line mode, for either the next chunk size or the status line of
					// the authenticated reply.
					connection.SetPendingBytes(AuthenticatorSettings.CrLf);
					connection.SetAppendMode(true);
					// A non-empty chunk was consumed, so the next chunk size is read; the token is
					// sent only after a chunk of size 0.
					if (chunked && contentLength > 0)
					{
						firewallState = 6;
						return;
					}
					// The challenge saved from Proxy-Authenticate yields the response token, and
					// body tracking is cleared for the final reply.
					string token = NotifyGroupEntry(GetNegotiateScheme(), firewall.GetUser(), firewall.GetPassword(), GetRemoteHost(), firewallResponse.GetEncodedString());
					string request = "CONNECT " + GetRemoteHost() + ":" + GetMailboxSize() + " HTTP/1.0\r\nProxy-Authorization: " + GetNegotiateScheme() + " " + token + "\r\nProxy-Connection: Keep-Alive\r\n" + BuildUserAgentHeader() + "\r\n";
					OnFirewallRequest(StringUtil2.GetLatin1Bytes(request));
					chunked = false;
					contentLength = 0;
					bytesReceived = 0;
					firewallState = 4;
					return;
				case 6:
					if (buffer.GetLength() > 0)
					{
						// A non-empty line is a hexadecimal chunk size, and raw mode then counts
						// that many bytes in state 3. Empty lines, such as the CRLF after a chunk,
						// are skipped.
						contentLength = int.Parse(buffer.GetEncodedString().Trim(), NumberStyles.HexNumber);
						bytesReceived = 0;
						firewallState = 3;
						connection.SetPendingBytes(AuthenticatorSettings.EmptyBytes);
						connection.SetAppendMode(false);
					}
					buffer.Reset();
					return;
				case 4:
					line = buffer.GetEncodedString();
					first = line.IndexOf(" ");
					second = line.IndexOf(" ", first + 1);
					code = StringUtil2.Substring(line, first + 1, second);
					reason = StringUtil2.Substring(line, second + 1);
					// A status not beginning with '2' after authentication disconnects, reports
					// the contents of firewallResponse and throws.
					if (code[0] != '2')
					{
						ChangeConnection(false, false);
						OnStatus(ErrorFirewall, firewallResponse.GetEncodedString());
						string message = "Firewall error after NTLM authentication. Expected a status code beginning with 2 but got: " + code + " " + reason;
						throw new CodedException(ErrorFirewall, message);
					}
					buffer.Reset();
					firewallState = 5;
					return;
				case 5:
					buffer.Reset();
					// The blank line after the success headers restores the saved read framing and
					// completes the tunnel.
					if (lineComplete && data.Length == 0)
					{
						connection.SetAppendMode(savedAppendMode);
						connection.SetPendingBytes(savedTerminator);
						CompleteFirewallConnection();
					}
					return;
			}
		}

		/// <summary>
		/// The target must be a dotted IPv4 address. A name is replaced in remoteHost by
		/// Platform.PassThroughString's result and encoded again; a failure raises the firewall
		/// error that SendSocks4ARequest catches. The request holds version 4, command 1, the port
		/// high byte first, the four address bytes, the user name and a closing zero. Example: port
		/// 8080 gives bytes 31 and 144, and user "bob" makes a 12-byte request.
		/// </summary>
		private void SendSocks4Request()
		{
			byte[] address = EncodeAddress(remoteHost);
			if (address[0] != 1)
			{
				try
				{
					remoteHost = Platform.PassThroughString(remoteHost, GetUseIPv6());
					address = EncodeAddress(remoteHost);
				}
				catch (Exception)
				{
					throw new CodedException(ErrorFirewall, "Firewall error. Only resolved ip addresses are accepted.");
				}
			}
			byte[] user = StringUtil2.GetLatin1Bytes(firewall.GetUser());
			byte[] request = new byte[user.Length + 9];
			request[0] = 4;
			request[1] = 1;
			request[2] = (byte)(remotePort >> 8);
			request[3] = (byte)(remotePort & 255);
			ArrayUtil.Copy(address, 1, request, 4, 4);
			ArrayUtil.Copy(user, 0, request, 8, user.Length);
			request[request.Length - 1] = 0;
			OnFirewallRequest(request);
		}

		private void HandleSocks4Response(byte[] data, bool lineComplete)
		{
			// Byte 1 of the reply is the status, and Socks4Granted completes the tunnel. Other
			// codes are looked up in socks4Errors at the code minus 90, so 91 gives entry 1; codes
			// outside the table are reported as not known.
			if (data[1] == Socks4Granted)
			{
				CompleteFirewallConnection();
				return;
			}
			string message;
			try
			{
				message = data[1] + ": " + socks4Errors[data[1] - Socks4Granted];
			}
			catch (Exception)
			{
				message = data[1] + ": <not known>";
			}
			throw new CodedException(ErrorFirewall, "Firewall error. " + message + ".");
		}

		private void SendSocks4ARequest()
		{
			try
			{
				SendSocks4Request();
			}
			catch (CodedException ex)
			{
				if (ex.GetCode() == ErrorFirewall)
				{
					byte[] user = StringUtil2.GetLatin1Bytes(firewall.GetUser());
					byte[] host = EncodeAddress(remoteHost);
					int hostLength = host.Length;
					byte[] request = new byte[8 + user.Length + 1 + (hostLength - 2) + 1];
					request[0] = 4;
					request[1] = 1;
					request[2] = (byte)(remotePort >> 8);
					request[3] = (byte)(remotePort & 255);
					request[4] = request[5] = request[6] = 0;
					request[7] = 1;
					ArrayUtil.Copy(user, 0, request, 8, user.Length);
					request[8 + user.Length] = 0;
					ArrayUtil.Copy(host, 2, request, 9 + user.Length, hostLength - 2);
					request[request.Length - 1] = 0;
					OnFirewallRequest(request);
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Version 5 greeting offering two methods: 0, no authentication, and 2, user name and
		/// password.
		/// </summary>
		private void SendSocks5Greeting()
		{
			byte[] request = new byte[4];
			request[0] = 5;
			request[1] = 2;
			request[2] = 0;
			request[3] = 2;
			OnFirewallRequest(request);
		}

		/// <summary>
		/// User name/password sub-negotiation: version 1, then the user name and the password, each
		/// preceded by its length in one byte.
		/// </summary>
		private void SendSocks5Credentials()
		{
			byte[] user = StringUtil2.GetLatin1Bytes(firewall.GetUser());
			byte[] password = StringUtil2.GetLatin1Bytes(firewall.GetPassword());
			byte[] request = new byte[3 + user.Length + password.Length];
			request[0] = 1;
			request[1] = (byte)user.Length;
			ArrayUtil.Copy(user, 0, request, 2, user.Length);
			request[2 + user.Length] = (byte)password.Length;
			ArrayUtil.Copy(password, 0, request, 3 + user.Length, password.Length);
			OnFirewallRequest(request);
		}

		private byte[] EncodeAddress(string host)
		{
			PathSplitter tokens = new PathSplitter(host, ".");
			byte[] address = new byte[5];
			address[0] = 1;
			int index = 1;
			while (tokens.HasMoreTokens())
			{
				try
				{
					if (index > 4)
					{
						index = 6;
						break;
					}
					address[index++] = (byte)int.Parse(tokens.NextToken().Trim());
				}
				catch (FormatException)
				{
					index = 6;
				}
			}
			if (index == 1 || index == 6)
			{
				byte length = (byte)host.Length;
				address = new byte[length + 2];
				address[0] = 3;
				address[1] = length;
				ArrayUtil.Copy(StringUtil2.GetLatin1Bytes(host), 0, address, 2, length);
			}
			return address;
		}

		/// <summary>
		/// A null socksAddress lets a CONNECT reply complete the tunnel without reading its
		/// address. The next read is 5 bytes: version, reply code, reserved byte, address type and
		/// first address byte. Listener mode clears both endpoints so that the two BIND replies can
		/// fill them.
		/// </summary>
		private void SendSocks5Command()
		{
			socksAddress = null;
			connection.SetMaxChunkSize(5);
			if (firewallListener)
			{
				localHost = "";
				localPort = 0;
				remoteHost = "";
				remotePort = 0;
				SendSocks5Bind();
				return;
			}
			SendSocks5Connect();
		}

		/// <summary>
		/// Request layout: 5, command 1, reserved 0, the encoded address, then the port with the
		/// high byte first.
		/// </summary>
		private void SendSocks5Connect()
		{
			byte[] address = EncodeAddress(remoteHost);
			int length = address.Length;
			byte[] request = new byte[length + 5];
			request[0] = 5;
			request[1] = 1;
			request[2] = 0;
			ArrayUtil.Copy(address, 0, request, 3, length);
			request[3 + length] = (byte)(remotePort >> 8);
			request[4 + length] = (byte)(remotePort & 255);
			OnFirewallRequest(request);
		}

		/// <summary>
		/// BIND request with an empty domain address and port 0.
		/// </summary>
		private void SendSocks5Bind()
		{
			byte[] address = EncodeAddress("");
			int length = address.Length;
			byte[] request = new byte[length + 5];
			request[0] = 5;
			request[1] = 2;
			request[2] = 0;
			ArrayUtil.Copy(address, 0, request, 3, length);
			request[3 + length] = 0;
			request[4 + length] = 0;
			OnFirewallRequest(request);
		}

		/// <summary>
		/// Sets how many bytes the next read takes; the first address byte was already read with
		/// the header. IPv4 needs 3 more address bytes plus 2 port bytes (5); a domain needs its
		/// length byte's value plus 2; the 16-byte type 4 form needs 15 plus 2 (17). Example: a
		/// 9-character domain gives 11. The address text is started in socksAddress only in
		/// listener mode.
		/// </summary>
		private void ParseSocks5ReplyHeader(byte addressType, byte firstByte)
		{
			int length;
			string address;
			switch (addressType)
			{
				case 1:
					address = (firstByte & 255) + ".";
					length = 5;
					break;
				case 3:
					address = "";
					length = (byte)(firstByte + 2);
					break;
				case 4:
					address = StringUtil2.ToHex(firstByte) + ":";
					length = 17;
					break;
				default:
					throw new CodedException(ErrorFirewall, "Firewall error. " + StringUtil2.ToLatin1String(firewallStatusLine) + ".");
			}
			if (firewallListener)
				socksAddress = address;
			firewallState = 4;
			connection.SetMaxChunkSize(length);
		}

		/// <summary>
		/// Without socksAddress the tunnel completes at once. Otherwise the address is finished
		/// from the remaining bytes, and the last two are the port, high byte first. The first BIND
		/// reply fills localHost and localPort and waits in state 3 for the second, which fills
		/// remoteHost and remotePort and completes the tunnel.
		/// </summary>
		private void ParseSocks5Address(byte[] data)
		{
			if (socksAddress == null)
			{
				CompleteFirewallConnection();
				return;
			}
			int port;
			try
			{
				int index;
				if (socksAddress.EndsWith("."))
				{
					index = 3;
					socksAddress = socksAddress + (data[0] & 255) + "." + (data[1] & 255) + "." + (data[2] & 255);
				}
				else if (socksAddress.Length == 0)
				{
					index = data.Length - 2;
					socksAddress = StringUtil2.ToLatin1String(data, 0, index);
				}
				else
				{
					for (index = 0; index < 15; index++)
					{
						socksAddress += StringUtil2.ToHex(data[index]);
						if (index < 14)
							socksAddress += ":";
					}
				}
				port = (data[index] & 255) << 8 | data[index + 1] & 255;
			}
			catch (Exception)
			{
				throw new CodedException(ErrorFirewall, "Firewall error. " + StringUtil2.ToLatin1String(firewallStatusLine) + ".");
			}
			if (localHost.Length == 0)
			{
				localHost = socksAddress;
				localPort = port;
				firewallState = 3;
			}
			else
			{
				remoteHost = socksAddress;
				remotePort = port;
				CompleteFirewallConnection();
			}
			socksAddress = null;
		}

		/// <summary>
		/// Dispatches SOCKS5 replies by step: 1 is the method choice, 2 the credential check, 3 the
		/// reply header and 4 the reply address.
		/// </summary>
		private void HandleSocks5Response(byte[] data, bool lineComplete)
		{
			switch (firewallState)
			{
				default:
					return;
				case 1:
					if (data[1] == 2)
					{
						firewallState = 2;
						SendSocks5Credentials();
						return;
					}
					if (data[1] == 0)
					{
						firewallState = 3;
						SendSocks5Command();
						return;
					}
					// 255 means the server accepted none of the offered methods; this case also
					// resets the handshake step before the same error is thrown.
					if (data[1] == 255)
					{
						firewallState = 0;
						throw new CodedException(ErrorFirewall, "Firewall error. Authentication method not accepted by server.");
					}
					throw new CodedException(ErrorFirewall, "Firewall error. Authentication method not accepted by server.");
				case 2:
					if (data[1] == 0)
					{
						firewallState = 3;
						SendSocks5Command();
						return;
					}
					throw new CodedException(ErrorFirewall, "Firewall error. User " + firewall.GetUser() + " not accepted.");
				case 3:
					if (data[1] == 0)
					{
						ParseSocks5ReplyHeader(data[3], data[4]);
						return;
					}
					string message;
					try
					{
						// Reply codes index socks5Errors directly; codes past the end of the table
						// are reported as unassigned.
						message = data[1] + ": " + socks5Errors[data[1]];
					}
					catch (Exception)
					{
						message = data[1] + ": Unassigned";
					}
					throw new CodedException(ErrorFirewall, "Firewall error." + message + ".");
				case 4:
					ParseSocks5Address(data);
					return;
			}
		}

		/// <summary>
		/// Puts the connected-read terminator, maximum length and single-line mode back after a
		/// handshake changed them.
		/// </summary>
		private void RestoreReadSettings()
		{
			connection.SetPendingBytes(lineTerminator);
			connection.SetMaxChunkSize(maxLineLength);
			connection.SetAppendMode(singleLineMode);
		}

		/// <summary>
		/// Called when the socket connect finishes. An error is reported and ends the connect.
		/// Otherwise the idle timer restarts, and either the tunnel completes at once or the saved
		/// read framing is replaced for the proxy type. Tunnel replies are read as LF-terminated
		/// lines, digest and NTLM replies in line mode, SOCKS4 as raw 8-byte replies, and SOCKS5
		/// starting with a raw 2-byte method choice.
		/// </summary>
		internal void OnSocketConnected(CodedException error)
		{
			if (error != null)
			{
				ReportConnectionStatus("Remote host disconnected.", error);
				SetLastError(error);
				OnConnectComplete(error);
				return;
			}
			ResetIdleTimer();
			OpenRecording();
			try
			{
				if (firewall == null || firewall.GetFirewallType() == 0 || !firewall.IsEnabled())
				{
					CompleteFirewallConnection();
				}
				else
				{
					savedAppendMode = connection.GetAppendMode();
					savedTerminator = connection.GetPendingBytes();
					connection.SetAppendMode(false);
					switch (firewall.GetFirewallType())
					{
						case 1:
							connection.SetPendingBytes(AuthenticatorSettings.LineFeed);
							firewallResponse.Reset();
							firewallStatusLine = null;
							SendTunnelRequest();
							break;
						case 8:
							connection.SetAppendMode(true);
							firewallResponse.Reset();
							firewallStatusLine = null;
							digestAuth.Initialize();
							SendDigestRequest();
							break;
						case 4:
						case 5:
							connection.SetAppendMode(true);
							firewallResponse.Reset();
							firewallStatusLine = null;
							SendNtlmRequest();
							break;
						case 2:
							connection.SetPendingBytes(AuthenticatorSettings.EmptyBytes);
							connection.SetMaxChunkSize(8);
							SendSocks4Request();
							break;
						case 6:
							connection.SetPendingBytes(AuthenticatorSettings.EmptyBytes);
							connection.SetMaxChunkSize(8);
							SendSocks4ARequest();
							break;
						case 3:
							firewallState = 1;
							connection.SetPendingBytes(AuthenticatorSettings.EmptyBytes);
							connection.SetMaxChunkSize(2);
							SendSocks5Greeting();
							break;
					}
				}
			}
			catch (CodedException ex)
			{
				SetLastError(ex);
				// In blocking mode, forcing state 0 ends the wait loop in ChangeConnection; the
				// connection is then closed, with close errors ignored.
				if (connectMode == 1)
					connectionState = 0;
				try
				{
					connection.ApplyConnectionState(false, false);
				}
				catch (CodedException)
				{
				}
			}
		}

		/// <summary>
		/// Entry point for every received piece; nothing is processed once lastError is set.
		/// </summary>
		internal void OnDataArrived(byte[] data, bool lineComplete)
		{
			if (lastError != null)
				return;
			// Once connected, a waiting ReadResponse collects the data; with none waiting, the
			// data is written to outputStream. In both cases it is then handed on through
			// fixed-length dispatch or ProcessBytes.
			if (connectionState == 2)
			{
				if (response == null)
				{
					buffer.AppendOrAssign(data);
					// Example: with responseLength 4, the pieces "ab" and "cd" complete the read
					// on the second piece; with responseLength 0 only a complete line does.
					if (lineComplete || responseLength > 0 && buffer.GetLength() >= responseLength)
					{
						if (responseEncoding == null)
							response = buffer.ToRawString();
						else
							response = StringUtil2.GetString(buffer.ToArray(), responseEncoding);
						buffer.Reset();
						// Reading pauses after each response until the next ReadResponse turns it
						// back on.
						SetUsePlatformClient(false);
					}
				}
				else
				{
					try
					{
						if (outputStream != null)
							outputStream.WriteBytes(data);
					}
					catch (Exception ex)
					{
						SetLastError(ex);
					}
				}
				if (fixedReadLength > 0)
				{
					DispatchFixedLength(data, lineComplete);
					return;
				}
				ProcessBytes(data, lineComplete);
				return;
			}
			try
			{
				if (firewall == null || firewall.GetFirewallType() == 0 || !firewall.IsEnabled())
				{
					// Without a proxy, data that arrives before the connected state is held here,
					// checked every 100 ms, and replayed once connected. It is dropped when the
					// socket is replaced or a disconnect starts.
					object socket = connection.GetSocket();
					while (socket == connection.GetSocket() && connectionState != 3)
					{
						Platform.WaitFor(syncRoot, 100);
						if (connectionState == 2)
						{
							OnDataArrived(data, lineComplete);
							break;
						}
					}
				}
				else
				{
					// The tunnel handler calls OnFirewallResponse itself with the carriage return
					// trimmed, so only the other proxy types pass the raw bytes here.
					if (firewall.GetFirewallType() != 1)
						OnFirewallResponse(data);
					switch (firewall.GetFirewallType())
					{
						case 1:
							HandleTunnelResponse(data, lineComplete);
							break;
						case 8:
							HandleDigestResponse(data, lineComplete);
							break;
						case 4:
						case 5:
							HandleNtlmResponse(data, lineComplete);
							break;
						case 2:
						case 6:
							HandleSocks4Response(data, lineComplete);
							break;
						case 3:
							HandleSocks5Response(data, lineComplete);
							break;
					}
				}
			}
			catch (CodedException ex)
			{
				SetLastError(ex);
				if (connectMode == 1)
					connectionState = 0;
				try
				{
					connection.ApplyConnectionState(false, false);
				}
				catch (CodedException)
				{
				}
			}
		}

		protected virtual void OnFirewallResponse(byte[] data)
		{
		}

		/// <summary>
		/// A close while still connecting ends the connect with lastError or a general error. A
		/// close from any other state except disconnected raises the disconnect. The proxy is
		/// marked not connected in both cases.
		/// </summary>
		internal void OnSocketClosed(CodedException error)
		{
			if (error != null)
				SetLastError(error);
			CloseRecording();
			sslState = 0;
			if (connectionState == 1)
				OnConnectComplete(lastError == null ? new CodedException(ErrorGeneral, "Could not establish connection.") : lastError);
			else if (connectionState != 0)
				OnDisconnectComplete(lastError);
			if (firewall != null)
				firewall.SetConnected(false);
		}

		/// <summary>
		/// Socket errors are reported as status only while connected.
		/// </summary>
		internal void OnSocketError(CodedException error)
		{
			if (connectionState == 2)
				OnStatus(error.GetCode(), error.Message);
		}

		/// <summary>
		/// A non-coded exception is wrapped in a CodedException before the base class stores it.
		/// </summary>
		internal void SetLastError(Exception error)
		{
			base.SetLastError(error as CodedException ?? new CodedException(error));
		}

		/// <summary>
		/// In start mode 1 the ready event waits for a finished handshake (sslState 3) rather than
		/// for the connected state.
		/// </summary>
		internal void OnReadyToSend()
		{
			bool ready = connectionState == 2;
			if (sslStartMode == 1)
				ready = sslState == 3;
			if (ready)
				RaiseReadyToSend();
		}

		internal void GetTimeout()
		{
			readyToSend = false;
		}

		/// <summary>
		/// Configures a TlsConnection from the stored TLS settings and binds it as the connection's
		/// reader. With timeoutSeconds above 0, it pumps UpdateConnections until sslState reaches 3
		/// or connectionState changes, then reads the ALPN result. With 0 it returns at once, and
		/// the handshake finishes through the callbacks. The server name is the remote host in
		/// client mode and the local host in server mode.
		/// </summary>
		private bool NegotiateSsl(int timeoutSeconds)
		{
			lock (syncRoot)
			{
				bool internalApi = ((AuthenticatorSettings)this).IsOaepEnabled();
				try
				{
					negotiatingSsl = true;
					TlsConnection tls = new TlsConnection(sslClientMode, GetSslSecurityFlags());
					tls.SetIntegrityChecks(allowPlatformAes);
					tls.SetSignatureAlgorithmsTls12(tls12SignatureAlgorithms);
					tls.SetNamedGroups(tls12SupportedGroups);
					tls.SetSignatureAlgorithmsTls13(tls13SignatureAlgorithms);
					tls.SetSupportedNamedGroups(tls13SupportedGroups);
					tls.SetKeyShareGroups(tls13KeyShareGroups);
					tls.SetApplicationProtocols(alpnProtocols);
					tls.SetWeakKeysAllowed(allowWeakDhKeys);
					tls.SetDhKeySize(DhKeySize);
					tls.SetTrustStorePath(caCertFilePaths);
					tls.SetRecordTracing(logSslPackets);
					// Only a TlsSession can be resumed. Any other saved session object is
					// dropped before the handshake.
					if (resumableSession != null && !(resumableSession is TlsSession))
						resumableSession = null;
					OnDebugMessage("Using internal security API.");
					ValidateCipherSuites(internalApi, EnabledCipherSuites);
					tls.SetEventHandler(this);
					tls.SetLocalCertificate(clientCertificate);
					tls.SetClientAuthRequired(IsActive());
					tls.SetResumableSession(resumableSession);
					tls.SetSessionStore(sessionStore);
					tls.SetProtocolVersionFlags(EnabledProtocols);
					tls.SetServerName(sslClientMode ? GetRemoteHost() : GetLocalHost());
					tls.SetSessionResumptionEnabled(reuseSslSession);
					tls.SetAllowMultipleCertificates(internalApi ? includeChainInternal : includeChainExternal);
					tls.SetCipherSuiteNames(EnabledCipherSuites);
					tls.SetRenegotiationEnabled(enableRenegotiation);
					connection.BindReader(tls);
					if (timeoutSeconds > 0)
					{
						// Example: 20 seconds gives a deadline 20000 ms from now, and each pump
						// gets the time still left as its wait.
						long deadline = ArrayUtil.CurrentTimeMillis() + timeoutSeconds * 1000;
						int startState = connectionState;
						while (sslState != 3 && connectionState == startState)
						{
							UpdateConnections((int)(deadline - ArrayUtil.CurrentTimeMillis()));
						}
						// A disconnect during the handshake throws the TLS layer's own error when
						// it has one.
						if (connectionState == 0)
						{
							if (tls.LastError != null)
								throw tls.LastError;
							throw new CodedException(ErrorGeneral, "Remote host disconnected during SSL negotiation.");
						}
						selectedAlpn = tls.GetSelectedApplicationProtocol();
					}
					return true;
				}
				finally
				{
					negotiatingSsl = false;
				}
			}
		}

		/// <summary>
		/// "*", in any case and with spaces trimmed, allows all suites. Otherwise the
		/// semicolon-separated names are checked only when internalApi is set, and the first name
		/// without a positive suite id throws error 202. For example, "A;B" with B unknown throws
		/// naming B.
		/// </summary>
		public static void ValidateCipherSuites(bool internalApi, string cipherSuites)
		{
			if (StringUtil2.EqualsIgnoreCase(cipherSuites.Trim(), "*"))
				return;
			string[] names = StringUtil2.Split(cipherSuites, ";", true);
			for (int i = 0; i < names.Length; i++)
			{
				bool valid = true;
				if (internalApi)
					valid = CipherStateFactory.GetCipherSuiteId(names[i]) > 0;
				if (!valid)
					throw new CodedException(202, "Invalid SSLEnabledCipherSuites Value: " + names[i] + ".");
			}
		}

		/// <summary>
		/// The proxy step is reported only when a proxy was actually used; the remote connection is
		/// reported in every case, before TLS starts.
		/// </summary>
		private void CompleteFirewallConnection()
		{
			ResetIdleTimer();
			if (firewall != null && firewall.GetFirewallType() != 0 && firewall.IsEnabled())
				ReportConnectionStatus("Firewall connection complete.", null);
			ReportConnectionStatus("Remote host connection complete.", null);
			CompleteConnection();
		}

		/// <summary>
		/// Reading is off while TLS starts. The wait is timeout when a timer is running and 20
		/// otherwise, replaced by connectionTimeout when that is above 0. Mode 1 negotiates now.
		/// Mode 2 takes two calls: with sslState 1 it moves to 2, reads CRLF lines and returns
		/// without completing, and a later call with sslState 2 negotiates. Other modes complete
		/// without TLS. On completion, read settings are restored, OnConnectComplete marks the
		/// channel connected, the requested read state is applied and waiters are woken.
		/// </summary>
		private void CompleteConnection()
		{
			try
			{
				connection.SetReadEnabled(false);
				bool done = true;
				int wait = timeoutStart != 0L ? timeout : 20;
				if (IsFinished() > 0)
					wait = IsFinished();
				switch (effectiveSslMode)
				{
					case 1:
						done = NegotiateSsl(wait);
						break;
					case 2:
						if (sslState == 1)
						{
							sslState = 2;
							connection.SetPendingBytes(AuthenticatorSettings.CrLf);
							connection.SetReadEnabled(true);
							return;
						}
						if (sslState == 2)
							done = NegotiateSsl(wait);
						break;
				}
				if (done)
				{
					RestoreReadSettings();
					OnConnectComplete(null);
					connection.SetReadEnabled(readEnabled);
					Platform.PulseAll(syncRoot);
				}
			}
			catch (Exception ex)
			{
				// Any failure is recorded and ends the connect with an error, and the connection
				// is then closed, ignoring close errors.
				SetLastError(ex);
				OnConnectComplete(((AuthenticatorSettings)this).IsFinished());
				try
				{
					connection.ApplyConnectionState(false, false);
				}
				catch (CodedException)
				{
				}
			}
		}

		/// <summary>
		/// Wakes waiters, then holds the calling thread in 20 ms steps until the pending queue is
		/// idle or an error is recorded, so a callback scheduled for the master thread has run
		/// before the worker goes on.
		/// </summary>
		internal void IsFriendlyGuidEnabled()
		{
			Platform.PulseAll(syncRoot);
			while (lastError == null && !pending.IsIdle())
			{
				Platform.WaitFor(syncRoot, 20);
			}
		}

		/// <summary>
		/// Sends buffered data to ProcessBytes in frames of fixedReadLength and keeps the
		/// remainder. Example: length 4 and 10 buffered bytes give two 4-byte frames and leave 2.
		/// With length 0, the whole buffer goes out once with the caller's lineComplete flag.
		/// </summary>
		private void DispatchFixedLength(byte[] data, bool lineComplete)
		{
			inFixedDispatch = true;
			try
			{
				if (data != null && data.Length != 0)
					fixedReadBuffer.Append(data);
				while (fixedReadBuffer.GetLength() >= fixedReadLength && fixedReadBuffer.GetLength() > 0)
				{
					if (fixedReadLength > 0)
					{
						byte[] chunk = fixedReadBuffer.GetRange(0, fixedReadLength);
						fixedReadBuffer = fixedReadBuffer.RemoveRange(0, fixedReadLength);
						ProcessBytes(chunk, false);
					}
					else
					{
						data = fixedReadBuffer.ToArray();
						fixedReadBuffer.Reset();
						ProcessBytes(data, lineComplete);
					}
				}
			}
			finally
			{
				inFixedDispatch = false;
			}
		}

		/// <summary>
		/// Disconnects without waiting, ignoring errors, then closes the socket through
		/// CloseSocketOverride.
		/// </summary>
		public override void ResetSession()
		{
			lock (syncRoot)
			{
				try
				{
					ChangeConnection(false, false);
				}
				catch (CodedException)
				{
				}
				CloseSocketOverride();
			}
		}

		internal void LogDebug(string message)
		{
			OnDebugMessage(message);
		}

		public virtual void OnSslStartModeChanged()
		{
		}

		/// <summary>
		/// From a worker thread the message is queued for the master thread while the caller waits;
		/// otherwise it goes straight to clientEvents.
		/// </summary>
		public virtual void OnDebugMessage(string message)
		{
			if (masterThread != null && Platform.CurrentThread() != masterThread)
			{
				pending.ScheduleText(message);
				IsFriendlyGuidEnabled();
				return;
			}
			if (clientEvents != null)
				clientEvents.OnDebugMessage(message);
		}

		internal void RaiseCertificateReceived(byte[] certificate, string subject, string issuer, string expiration, bool[] accept)
		{
			OnCertificateReceived(certificate, subject, issuer, expiration, accept);
		}

		/// <summary>
		/// Marshals to the master thread like the other events. Acceptance is checked in order:
		/// acceptAnyServerCert; then, if not yet accepted, the expected certificate; then
		/// acceptedCertificate. For each certificate, wildcard bytes accept anything, other data
		/// must match the received bytes exactly, and empty data is skipped. The received
		/// certificate is kept for GetDestinationAddress. clientEvents gets the accept array last
		/// and can still change it.
		/// </summary>
		public virtual void OnCertificateReceived(byte[] certificate, string subject, string issuer, string expiration, bool[] accept)
		{
			if (masterThread != null && Platform.CurrentThread() != masterThread)
			{
				pending.ScheduleBinary(certificate, subject, issuer, expiration, accept);
				IsFriendlyGuidEnabled();
				return;
			}
			CertificateHolder expected = GetSystemType();
			CertificateHolder received = new CertificateHolder(certificate);
			if (acceptAnyServerCert)
			{
				accept[0] = true;
			}
			else if (expected != null)
			{
				byte[] expectedData = expected.GetCertificateData();
				if (!accept[0] && expectedData.Length != 0)
				{
					if (StringUtil2.BytesEqual(expectedData, TlsConstants.WildcardBytes))
						accept[0] = true;
					else
						accept[0] = StringUtil2.BytesEqual(expectedData, received.GetCertificateData());
				}
			}
			if (!accept[0] && acceptedCertificate != null)
			{
				byte[] acceptedData = acceptedCertificate.GetCertificateData();
				if (acceptedData.Length != 0)
				{
					if (StringUtil2.BytesEqual(acceptedData, TlsConstants.WildcardBytes))
						accept[0] = true;
					else
						accept[0] = StringUtil2.BytesEqual(acceptedData, received.GetCertificateData());
				}
			}
			serverCertificate = received;
			if (clientEvents != null)
				clientEvents.OnCertificateReceived(certificate, subject, issuer, expiration, accept);
		}

		/// <summary>
		/// On success, the resumable session is kept and a different earlier session object is
		/// disposed. On error, the error is stored and reported and the channel disconnected. The
		/// connect completes only if already connected or on error, and sslState 3 then releases
		/// NegotiateSsl's wait and OnReadyToSend.
		/// </summary>
		internal void OnSslHandshakeComplete(CodedException error)
		{
			if (masterThread != null && Platform.CurrentThread() != masterThread)
			{
				pending.ScheduleRemove(error);
				IsFriendlyGuidEnabled();
				return;
			}
			if (error == null)
			{
				ReportConnectionStatus("SSL handshake complete.", lastError);
				if (connection.GetActiveReader() != null)
				{
					object session = connection.GetActiveReader().GetResumableSession();
					if (session != null && !session.Equals(resumableSession))
					{
						if (sessionObject is IDisposable)
							((IDisposable)sessionObject).Dispose();
						sessionObject = session;
					}
					resumableSession = session;
				}
			}
			else
			{
				SetLastError(error);
				ReportConnectionStatus("SSL connection broken.", lastError);
				try
				{
					ChangeConnection(false, false);
				}
				catch (CodedException)
				{
				}
			}
			if (connectionState == 2 || error != null)
				OnConnectComplete(error);
			sslState = 3;
		}

		internal void GetCurrentAction()
		{
			sslState = 0;
		}

		/// <summary>
		/// Marshals to the master thread, reports the handshake result and finishes through
		/// FinishSslNegotiation.
		/// </summary>
		internal void OnSslNegotiated(CodedException error, object state, object context)
		{
			if (masterThread != null && Platform.CurrentThread() != masterThread)
			{
				pending.SchedulePair(error, state, context);
				IsFriendlyGuidEnabled();
				return;
			}
			if (error != null)
			{
				SetLastError(error);
				ReportConnectionStatus("SSL connection broken.", lastError);
			}
			else
			{
				ReportConnectionStatus("SSL handshake complete.", lastError);
			}
			FinishSslNegotiation(error, state, context, false);
		}

		/// <summary>
		/// Does the same as OnSslNegotiated but without marshalling to the master thread.
		/// </summary>
		internal void OnSslNegotiatedAsync(CodedException error, object state, object context)
		{
			if (error != null)
			{
				SetLastError(error);
				ReportConnectionStatus("SSL connection broken.", lastError);
			}
			else
			{
				ReportConnectionStatus("SSL handshake complete.", lastError);
			}
			FinishSslNegotiation(error, state, context, true);
		}

		internal void FinishSslNegotiation(CodedException error, object state, object context, bool async)
		{
			// With no error recorded, the connection is marked as having received data and its
			// readable handling runs; with an error, the channel is disconnected, ignoring errors.
			if (lastError == null)
			{
				connection.SetHasReceived(true);
				connection.OnReadable();
			}
			else
			{
				try
				{
					ChangeConnection(false, false);
				}
				catch (CodedException)
				{
				}
			}
			if (lastError == null)
			{
				connection.SetHasReceived(true);
				connection.OnReadable();
			}
			else
			{
				try
				{
					ChangeConnection(false, false);
				}
				catch (CodedException)
				{
				}
			}
			// The connect completes only when already connected or on error; sslState 3 marks the
			// handshake as done.
			if (connectionState == 2 || error != null)
				OnConnectComplete(error);
			sslState = 3;
		}

		/// <summary>
		/// Marks the channel ready and raises OnIdle to the listener.
		/// </summary>
		private void RaiseReadyToSend()
		{
			readyToSend = true;
			OnIdle();
		}

		/// <summary>
		/// Marshals only when fireStatusFromMainThread is set. A null error is reported as code 0
		/// with "OK".
		/// </summary>
		public void ReportConnectionStatus(string description, CodedException error)
		{
			if (fireStatusFromMainThread && masterThread != null && Platform.CurrentThread() != masterThread)
			{
				pending.ScheduleNamed(description, error);
				IsFriendlyGuidEnabled();
				return;
			}
			if (error == null)
			{
				OnDeliverSm(description, 0, "OK", "");
				return;
			}
			OnDeliverSm(description, error.GetCode(), error.GetText(), "");
		}

		/// <summary>
		/// This is where connectionState becomes 2 or 0, which ends ChangeConnection's blocking
		/// wait, and the proxy's connected flag follows it. When a proxy was used, success also
		/// raises ready-to-send.
		/// </summary>
		public void OnConnectComplete(CodedException error)
		{
			if (masterThread != null && Platform.CurrentThread() != masterThread)
			{
				pending.ScheduleOpenNode(error);
				IsFriendlyGuidEnabled();
				return;
			}
			connectionState = error == null ? 2 : 0;
			if (firewall != null)
				firewall.SetConnected(connectionState == 2);
			if (error != null)
			{
				OnBound(error.GetCode(), error.GetText());
				return;
			}
			OnBound(0, "OK");
			if (firewall != null && firewall.GetFirewallType() != 0 && firewall.IsEnabled())
				RaiseReadyToSend();
		}

		/// <summary>
		/// Resets TLS and connection state, then reports the disconnect, with code 0 and "OK" when
		/// no error is given.
		/// </summary>
		public void OnDisconnectComplete(CodedException error)
		{
			if (masterThread != null && Platform.CurrentThread() != masterThread)
			{
				pending.ScheduleCloseNode(error);
				IsFriendlyGuidEnabled();
				return;
			}
			sslState = 0;
			connectionState = 0;
			if (firewall != null)
				firewall.SetConnected(false);
			ReportConnectionStatus("Remote host disconnected.", error);
			if (error != null)
			{
				OnDisconnected(error.GetCode(), error.GetText());
				return;
			}
			OnDisconnected(0, "OK");
		}

		/// <summary>
		/// These virtual hooks forward to the IConnectionOptions listener when one is attached and
		/// do nothing otherwise: OnBound to OnLogMessage, OnDeliverSm to OnHostKeyCheck,
		/// ProcessBytes to OnDataReceived, OnStatus to OnStatusChanged, OnIdle to OnCompleted and
		/// OnDisconnected to OnCommandFailed.
		/// </summary>
		public virtual void OnBound(int code, string description)
		{
			if (options != null)
				options.OnLogMessage(code, description);
		}

		public virtual void OnDeliverSm(string description, int code, string text, string detail)
		{
			if (options != null)
				options.OnHostKeyCheck(description, code, text);
		}

		public virtual void ProcessBytes(byte[] data, bool lineComplete)
		{
			if (options != null)
				options.OnDataReceived(data, lineComplete);
		}

		public virtual void OnSend(int code, byte[] data)
		{
		}

		public override void OnStatus(int code, string description)
		{
			if (options != null)
				options.OnStatusChanged(code, description);
		}

		public virtual void OnIdle()
		{
			if (options != null)
				options.OnCompleted();
		}

		public virtual void OnDisconnected(int code, string description)
		{
			if (options != null)
				options.OnCommandFailed(code, description);
		}

		public virtual void NotifyDebug(int level, string message, string category)
		{
		}

		/// <summary>
		/// Indexed directly by the SOCKS5 reply code; entry 0 belongs to the success code and is
		/// not used for errors.
		/// </summary>
		private static string[] socks5Errors = new string[] { "", "General SOCKS server failure.", "Connection not allowed by ruleset.", "Network unreachable.", "Host unreachable.", "Connection refused.", "TTL expired.", "Command not supported.", "Address type not supported." };
		/// <summary>
		/// Indexed by the SOCKS4 reply code minus Socks4Granted.
		/// </summary>
		private static string[] socks4Errors = new string[] { "", "Request rejected or failed.", "Request rejected because SOCKS server cannot connect to identd on the client.", "Request rejected because the client program and identd report different user-ids." };
	}
}
