/*
 * Wraps a socket connection, held in connectionImpl, in a state machine that opens it, can tunnel
 * through an HTTP CONNECT, digest, NTLM/Negotiate or SOCKS proxy, can negotiate TLS, and then
 * delivers received data as events. Open and Connect drive Process, which points connectionImpl at
 * the target or proxy address and, in blocking mode, pumps base.NN() until connectionState moves;
 * connectionImpl then calls back into OnProxyConnected, OnDataReceived, OnConnectFailed and the
 * SSL callbacks. During a proxy handshake OnDataReceived routes each reply to a per-protocol
 * handler that advances proxyState and ends in OnTunnelEstablished, which runs the TLS step chosen
 * by sslMode and reports the connection. Callbacks that arrive on a thread other than iep are
 * queued in pendingEvents, and the caller waits for the queue to drain. Settings live either in
 * fields here or in connectionImpl flags, and GetSetOption exposes them by name.
 */
namespace App.Messaging
{
	using System;
	using System.Diagnostics;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;

	internal class ProxySocketClient : ArchiveEntryBase, qOX, ChallengeBase
	{
		/// <summary>
		/// Error codes carried by MailException; the state checks below throw several of them
		/// directly, among them 100, 101, 104, 106, 107, 118, 211, 212, 223, 281, 1105, 1117 and
		/// 32000.
		/// </summary>
		public const int ErrorRemotePortChange = 100;
		public const int ErrorRemoteHostChange = 101;
		public const int ErrorRemotePortStatus = 102;
		public const int ErrorAlreadyConnected = 104;
		public const int ErrorLocalPortChange = 106;
		public const int ErrorLocalHostChange = 107;
		public const int ErrorActionNotAllowed = 109;
		public const int ErrorInvalidSetting = 112;
		public const int ErrorNotConnected = 113;
		public const int ErrorFirewallFailure = 116;
		public const int ErrorTimeout = 117;
		public const int ErrorCertificateInvalid = 135;
		public const int ErrorSslFailure = 143;
		public const int ErrorInvalidState = 211;
		public const int ErrorConnectedAction = 212;
		public const int ErrorCertificateKey = 223;
		public const int ErrorSslCertificate = 276;
		public const int ErrorSslCertInfo = 281;
		public const int ErrorX509Certificate = 282;
		public const int ErrorCode1000 = 1000;
		public const int ErrorAlreadyConnecting = 1105;
		public const int ErrorNotConnectedAction = 1117;
		public const int ErrorCode1118 = 1118;
		public const int ErrorIOFailure = 1120;
		public const int ErrorCode13001 = 13001;
		public const int ErrorCloseFailure = 13003;
		public const int ErrorGeneral = 32000;
		public const int ErrorFirewall = 118;

		/// <summary>
		/// Numeric mode constants for callers; the proxy switch statements in OnProxyConnected and
		/// OnDataReceived compare against literal numbers, so changing a value here does not change
		/// which handler runs.
		/// </summary>
		public const int FirewallNone = 0;
		public const int FirewallSocks4 = 1;
		public const int FirewallSocks4a = 2;
		public const int FirewallSocks5 = 3;
		public const int FirewallHttpConnect = 4;
		public const int FirewallUserDefined = 5;
		public const int FirewallTunnel = 8;
		public const int FirewallProxy = 6;
		public const int FirewallSocksAuto = 7;
		public const int FirewallAll = 12;
		/// <summary>
		/// Protocol bit masks combined with OR in sslEnabledProtocols; the default 4032 equals 192
		/// + 768 + 3072, the ProtocolTls1, ProtocolTls11 and ProtocolTls12 bits, without the
		/// ProtocolTls13 bits.
		/// </summary>
		public const int ProtocolSsl3 = 48;
		public const int ProtocolTls1 = 192;
		public const int ProtocolTls11 = 768;
		public const int ProtocolTls12 = 3072;
		public const int ProtocolTls13 = 12288;
		/// <summary>
		/// Values of the SslStart family; sslStartMode starts at 3, and UpdateSslMode turns 0 into
		/// 1 when it derives sslMode.
		/// </summary>
		public const int SslStartAutomatic = 0;
		public const int SslStartImplicit = 1;
		public const int SslStartExplicit = 2;
		public const int SslStartNone = 3;

		/// <summary>
		/// SOCKS5 address-type bytes: EncodeAddress writes one of these as the first byte, and
		/// BeginSocks5Address reads the same values from a SOCKS5 reply.
		/// </summary>
		private const byte AddressTypeIPv4 = 1;
		private const byte AddressTypeDomain = 3;
		/// <summary>
		/// Second byte of a SOCKS4 reply that means the request was granted; HandleSocks4Response
		/// also subtracts it to index Socks4Errors, so reply 91 maps to entry 1.
		/// </summary>
		private const int Socks4Granted = 90;
		/// <summary>
		/// Indexed directly by the SOCKS5 reply code in HandleSocks5Response; entry 0 is empty
		/// because code 0 is handled as success before the lookup.
		/// </summary>
		private static string[] Socks5Errors = new string[] {"", "General SOCKS server failure.", "Connection not allowed by ruleset.", "Network unreachable.", "Host unreachable.", "Connection refused.", "TTL expired.", "Command not supported.", "Address type not supported."};
		/// <summary>
		/// Indexed by reply code minus Socks4Granted; codes below 91 or above 93 fall into the
		/// catch that reports them as not known.
		/// </summary>
		private static string[] Socks4Errors = new string[] {"", "Request rejected or failed.", "Request rejected because SOCKS server cannot connect to identd on the client.", "Request rejected because the client program and identd report different user-ids."};
		/// <summary>
		/// Certificate name bytes for the single character *, which ValidateCertificate treats as
		/// matching any received certificate.
		/// </summary>
		private static byte[] wildcardBytes = StringUtilities.ToBytes("*");
		/// <summary>
		/// Mirrors connectionImpl flag eighteen, which SetSendEnabled updates only while connected;
		/// CompleteConnect applies this stored value at the end of a connect.
		/// </summary>
		private bool sendEnabled = true;
		private byte[] sendBuffer = PlatformInfo.EmptyBytes;
		private int maxLineLength = 2048;
		/// <summary>
		/// 0 closed, 1 connecting, 2 connected, 3 disconnecting, as read by IsClosed, IsConnecting,
		/// IsConnected and IsDisconnecting; most setters accept changes only in state 0 or 3.
		/// </summary>
		private int connectionState;
		/// <summary>
		/// Step within the current proxy handshake; its meaning depends on the handler (digest,
		/// NTLM or SOCKS5), and Process sets it back to 0 before each connect.
		/// </summary>
		private int proxyState;
		/// <summary>
		/// 1 when Process waits for the state change itself, 2 when it returns at once; the
		/// handshake failure paths reset connectionState to 0 only in mode 1.
		/// </summary>
		private int connectMode;
		private string remoteHost = "";
		protected internal string localHostName = "";
		protected internal int localPortNumber;
		protected internal bool sslAuthenticated;
		/// <summary>
		/// Holds the address text of a SOCKS5 reply while its remaining bytes arrive; null means
		/// the reply is not being recorded and ReadSocks5Address only opens the tunnel.
		/// </summary>
		private string socksBoundAddress = "";
		protected internal string domainName = "";
		protected IValueAccessor connectionImpl;
		private qfs negotiateAuth;
		private bool noLmResponse = true;
		private bool singleLineMode;
		private string kerberosSpn = "";
		/// <summary>
		/// Proxy settings; SetFirewallSettings(null) can set this to null, so the connect path
		/// checks for null and the firewall options in GetSetOption recreate it.
		/// </summary>
		protected internal qiP firewallSettings = new qiP();
		private int remotePort;
		private byte[] firewallData = PlatformInfo.EmptyBytes;
		/// <summary>
		/// Single-line mode and send payload as they were before a proxy handshake changed them;
		/// the digest handler puts these back when its tunnel opens.
		/// </summary>
		private bool savedSingleLineMode;
		private byte[] savedSendBuffer = PlatformInfo.EmptyBytes;
		private DigestAuthenticator2 digestAuth = new DigestAuthenticator2();
		protected internal bool useSystemSspi;
		protected internal bool extendedProtection;
		private string proxyExceptions = "";
		/// <summary>
		/// Accumulates partial input: the reply for ReceiveResponse and each line of the digest and
		/// NTLM handshakes.
		/// </summary>
		private ByteBuffer5 lineBuffer = new ByteBuffer5();
		/// <summary>
		/// Shared by several handlers: the HTTP CONNECT status line while it builds up, the NTLM
		/// challenge taken from Proxy-Authenticate, and the text raised with some firewall errors.
		/// </summary>
		private ByteBuffer5 headerBuffer = new ByteBuffer5();
		/// <summary>
		/// First line of an HTTP CONNECT reply; null means it is still being read, which
		/// OnProxyConnected sets before sending the request.
		/// </summary>
		private byte[] statusLine = PlatformInfo.EmptyBytes;
		protected internal bool closeStreamAfterTransfer = true;
		private bool autoSend = true;
		protected internal int firewallPortValue;
		internal int sslCipherStrength = 40;
		public string SslCipherList = "*";
		public int sslEnabledProtocols = 4032;
		public int maxTransferRate = 1024;
		private Certificate2 peerCertificate;
		private ISessionStore sessionStore;
		private string tls12SignatureAlgorithms = "sha1-rsa,sha1-dsa,sha224-rsa,sha224-dsa,sha256-rsa,sha256-dsa,sha384-rsa,sha384-dsa,sha512-rsa,sha512-dsa";
		private string alpnExtension = "";
		private string negotiatedProtocol = "";
		private bool allowWeakDhKeys;
		private string tls13SignatureAlgorithms = "rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512";
		private string tls13DheGroups = "ffdhe_2048,ffdhe_3072";
		public string SslProviderName = "*";
		private Certificate2 sslCertificate;
		protected internal Certificate2 sslServerCertificate;
		protected internal Certificate2 sslClientCertificate;
		protected internal int sslState;
		/// <summary>
		/// Body tracking for the digest and NTLM proxy replies: contentLength comes from
		/// Content-Length or a hex chunk size, and bytesReceived counts what has arrived against
		/// it.
		/// </summary>
		private int contentLength;
		private int bytesReceived;
		private bool chunked;
		private bool firewallListener;
		/// <summary>
		/// Queue of events that must be raised on the thread held in iep; filled when a callback
		/// arrives on another thread and drained by FireEvents or ProcessTimeout.
		/// </summary>
		private PendingOperation2 pendingEvents;
		private bool fireFromMainThread;
		/// <summary>
		/// Also read and written by GetFirewallType and SetFirewallType; UpdateSslMode derives
		/// sslMode from it, CheckSslAutoStart tests it for 1, and IsFirewallEnabled is false only
		/// at 3.
		/// </summary>
		private int sslStartMode = 3;
		/// <summary>
		/// Chooses the TLS step in CompleteConnect: 1 negotiates at once, 2 depends on sslState, 3
		/// skips TLS.
		/// </summary>
		protected internal int sslMode = 3;
		private bool sslClientMode = true;

		private ByteStream2 outputStream;
		private bool useDefaultCredentials;
		private bool reuseSslSession;
		private bool includeCertChainPlatform;
		private bool includeCertChainInternal = true;
		private bool acceptAnyServerCert;
		private bool sendingFile;
		private bool closedFlag;
		private int fileBytesSent;
		private int connectionTimeout;
		private bool sslRenegotiation = true;
		/// <summary>
		/// Result slot for ReceiveResponse: null means a reply is awaited, so OnDataReceived
		/// collects bytes into it instead of writing them to outputStream.
		/// </summary>
		protected internal string responseText = "";
		private ChallengeBase statusSink;
		private string responseEncoding;
		protected internal bool raiseProxyReadErrors = true;
		private qON eventSink;
		internal int sslSecurityFlags;
		internal int certChainFlags;
		/// <summary>
		/// True while NegotiateSsl runs, which keeps the blocking loop in Process pumping even
		/// after connectionState has changed.
		/// </summary>
		private bool negotiatingSsl;
		/// <summary>
		/// The TLS session object this instance disposes; a handshake that yields a different
		/// session disposes this one and takes its place.
		/// </summary>
		private object disposableSession;
		private bool useNtlmV2;
		private ByteBuffer5 pendingData = new ByteBuffer5();
		private object sslSession;
		/// <summary>
		/// Byte count at which ReceiveResponse accepts a reply without a line end; 0 waits for a
		/// complete line.
		/// </summary>
		private int responseLength;
		/// <summary>
		/// When positive, received data is regrouped by DeliverPendingData into events of exactly
		/// this many bytes.
		/// </summary>
		private int pendingRecvSize;
		/// <summary>
		/// Guards DeliverPendingData against being re-entered from SetPendingRecvSize while an
		/// event it raised is still running.
		/// </summary>
		private bool flushingPending;
		private bool dataFlag;
		private string httpErrorEncoding = "UTF-8";
		/// <summary>
		/// Semicolon-separated list of CA bundle paths handed to the TLS connection; settable
		/// through the CACertFilePaths option.
		/// </summary>
		private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";

		/// <summary>
		/// Passes a null socket to the main constructor.
		/// </summary>
		public ProxySocketClient(object sink, object owner) : this(sink, (System.Net.Sockets.Socket) null, owner)
		{
		}

		/// <summary>
		/// Wires up the sinks and the pending-event queue, wraps the given socket in a
		/// SocketEventForwarder and, when a socket is supplied, copies its peer address and port
		/// into remoteHost and remotePort; connectionState stays 0 either way.
		/// </summary>
		public ProxySocketClient(object sink, System.Net.Sockets.Socket socket, object owner) : base(owner)
		{
			SetSinkReferences(sink);
			sslStartMode = 3;
			pendingEvents = new PendingOperation2(this);
			connectionImpl = new SocketEventForwarder(this, socket, owner);
			if (socket != null)
			{
				this.remoteHost = PlatformUtils.GetRemoteAddress(socket);
				this.remotePort = PlatformUtils.GetRemotePort(socket);
			}
		}

		/// <summary>
		/// Restores each field set here to its initial value, including the proxy and TLS settings
		/// and base.Y and base.a, but leaves connectionImpl, the sinks and pendingEvents in place,
		/// and does not close an open connection first.
		/// </summary>
		public virtual void Reset()
		{
			this.connectionState = 0;
			this.proxyState = 0;
			connectMode = 0;
			sendEnabled = true;
			sendBuffer = PlatformInfo.EmptyBytes;
			this.maxLineLength = 2048;
			singleLineMode = false;
			this.remotePort = 0;
			this.remoteHost = "";
			this.localPortNumber = 0;
			localHostName = "";
			sslAuthenticated = false;
			socksBoundAddress = "";
			domainName = "";
			negotiateAuth = null;
			noLmResponse = true;
			useSystemSspi = false;
			extendedProtection = false;
			this.firewallPortValue = 0;
			kerberosSpn = "";
			firewallSettings = new qiP();
			firewallData = PlatformInfo.EmptyBytes;
			savedSingleLineMode = false;
			savedSendBuffer = PlatformInfo.EmptyBytes;
			digestAuth = new DigestAuthenticator2();
			proxyExceptions = "";
			lineBuffer = new ByteBuffer5();
			headerBuffer = new ByteBuffer5();
			this.contentLength = 0;
			bytesReceived = 0;
			chunked = false;
			statusLine = PlatformInfo.EmptyBytes;
			firewallListener = false;
			fireFromMainThread = false;
			outputStream = null;
			closeStreamAfterTransfer = true;
			autoSend = true;
			sendingFile = false;
			closedFlag = false;
			this.fileBytesSent = 0;
			connectionTimeout = 0;
			base.Y = 0;
			base.a = 0L;
			this.sslCipherStrength = 40;
			sslSecurityFlags = 0;
			this.certChainFlags = 0;
			negotiatingSsl = false;
			disposableSession = null;
			this.SslCipherList = "*";
			this.sslEnabledProtocols = 4032;
			this.maxTransferRate = 1024;
			this.peerCertificate = null;
			sessionStore = null;
			sslSession = null;
			tls12SignatureAlgorithms = "sha1-rsa,sha1-dsa,sha224-rsa,sha224-dsa,sha256-rsa,sha256-dsa,sha384-rsa,sha384-dsa,sha512-rsa,sha512-dsa";
			alpnExtension = "";
			negotiatedProtocol = "";
			allowWeakDhKeys = false;
			tls13SignatureAlgorithms = "rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512";
			tls13DheGroups = "ffdhe_2048,ffdhe_3072";
			SslProviderName = "*";
			sslCertificate = null;
			sslServerCertificate = null;
			sslClientCertificate = null;
			this.sslState = 0;
			sslStartMode = 3;
			this.sslMode = 3;
			sslClientMode = true;
			useDefaultCredentials = false;
			reuseSslSession = false;
			includeCertChainPlatform = false;
			includeCertChainInternal = true;
			acceptAnyServerCert = false;
			this.sslRenegotiation = true;
			responseText = "";
			responseEncoding = null;
			raiseProxyReadErrors = true;
			useNtlmV2 = false;
			responseLength = 0;
			pendingRecvSize = 0;
			pendingData = new ByteBuffer5();
			httpErrorEncoding = "UTF-8";
			caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
			dataFlag = false;
		}

		/// <summary>
		/// Sets the sink on the base class and also on connectionImpl when that object is a
		/// PlatformInfo, so both raise to the same target.
		/// </summary>
		public void SetEventSink(object sink)
		{
			base.SetEventSink(sink);
			if (connectionImpl != null && (connectionImpl is PlatformInfo))
			{
				((PlatformInfo) connectionImpl).SetEventSink(sink);
			}
		}

		/// <summary>
		/// eventSink becomes the target of RaiseConnected, RaiseDataReceived and the other Raise
		/// methods, statusSink of RaiseStatus and ValidateCertificate; a sink that is neither type
		/// leaves both references unchanged.
		/// </summary>
		public virtual void SetSinkReferences(object sink)
		{
			if (sink is qON)
			{
				eventSink = (qON) sink;
			}
			if (sink is ChallengeBase)
			{
				statusSink = (ChallengeBase) sink;
			}
		}

		/// <summary>
		/// Drops both sinks; the Raise methods then do nothing because each checks for null.
		/// </summary>
		public virtual void ClearSinkReferences()
		{
			eventSink = null;
			statusSink = null;
		}

		/// <summary>
		/// On explicit disposal, unless ijj is set, closes the connection through Process and
		/// ignores any error so disposal continues; then disposes connectionImpl and the retained
		/// TLS session before the base class cleans up.
		/// </summary>
		public override void DisposeResources(bool disposing)
		{
			if (disposing && !ijj)
			{
				try
				{
					Process(false, false);
				}
				catch (System.Exception )
				{
				}
			}
			if (connectionImpl != null && (connectionImpl is System.IDisposable))
			{
				((System.IDisposable) connectionImpl).Dispose();
			}
			if (disposableSession is System.IDisposable)
			{
				((System.IDisposable) disposableSession).Dispose();
			}
			base.DisposeResources(disposing);
		}

		public void SetDataFlag(bool value)
		{
			dataFlag = value;
		}

		public bool GetDataFlag()
		{
			return dataFlag;
		}

		public void SetAutoSend(bool value)
		{
			autoSend = value;
		}

		public bool GetAutoSend()
		{
			return autoSend;
		}

		/// <summary>
		/// Stores into negotiatedProtocol, the same field NegotiateSsl overwrites with what the TLS
		/// connection reports and Process clears on each connect.
		/// </summary>
		public void SetNtlmSpn(string value)
		{
			negotiatedProtocol = value;
		}

		public string GetNtlmSpn()
		{
			return negotiatedProtocol;
		}

		/// <summary>
		/// Returns the log text of the negotiate authenticator, or empty text before
		/// CreateNtlmResponse has created one.
		/// </summary>
		public string GetKerberosLog()
		{
			if (negotiateAuth == null)
			{
				return "";
			}
			return negotiateAuth.O();
		}

		/// <summary>
		/// Reads or writes one named setting: a read returns the value as text, a write stores it
		/// and returns empty text. Where a value lives in connectionImpl it is read back from there
		/// rather than from a field, and names not matched here go to the base class.
		/// </summary>
		protected internal override string GetSetOption(ConfigParser setting)
		{
			if (setting.IsNamed("Domain"))
			{
				if (setting.IsRead())
				{
					return domainName;
				}
				domainName = setting.GetRawValue();
			}
			else if (setting.IsNamed("ShareLocalPort"))
			{
				if (setting.IsRead())
				{
					return connectionImpl.GetFlagFourteen().ToString();
				}
				connectionImpl.SetFlagFourteen(setting.GetBool());
			}
			else if (setting.IsNamed("LocalHost"))
			{
				if (setting.IsRead())
				{
					return this.GetLocalHost();
				}
				SetLocalHost(setting.GetRawValue());
			}
			else if (setting.IsNamed("LocalPort"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetLocalPort();
				}
				SetLocalPort(setting.M());
			}
			else if (setting.IsNamed("FirewallData"))
			{
				if (setting.IsRead())
				{
					return StringUtilities.ToText(this.GetFirewallData());
				}
				SetFirewallDataBytes(StringUtilities.ToBytes(setting.GetRawValue()));
			}
			else if (setting.IsNamed("FirewallListener"))
			{
				if (setting.IsRead())
				{
					return GetFirewallListener().ToString();
				}
				this.SetFirewallListener(setting.GetBool());
			}
			else if (setting.IsNamed("SingleLineMode"))
			{
				if (setting.IsRead())
				{
					return GetSingleLineMode().ToString();
				}
				SetSingleLineMode(setting.GetBool());
			}
			else if (setting.IsNamed("TcpNoDelay"))
			{
				if (setting.IsRead())
				{
					return GetTcpNoDelay().ToString();
				}
				this.SetTcpNoDelay(setting.GetBool());
			}
			else if (setting.IsNamed("InBufferSize"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetInBufferSize();
				}
				this.SetInBufferSize(setting.M());
			}
			else if (setting.IsNamed("OutBufferSize"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetOutBufferSize();
				}
				SetOutBufferSize(setting.M());
			}
			else if (setting.IsNamed("MaxLineLength"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetMaxLineLength();
				}
				SetMaxLineLength(setting.M());
			}
			else if (setting.IsNamed("UseHTTPPolicyFileMethod"))
			{
				if (setting.IsRead())
				{
					return this.GetUseHttpPolicyFileMethod().ToString();
				}
				SetUseHttpPolicyFileMethod(setting.GetBool());
			}
			else if (setting.IsNamed("hf13FireConnectionStatusFromMainThread"))
			{
				if (setting.IsRead())
				{
					return fireFromMainThread.ToString();
				}
				fireFromMainThread = setting.GetBool();
			}
			else if (setting.IsNamed("HF12FireFromMasterThread"))
			{
				if (setting.IsRead())
				{
					return base.v().ToString();
				}
				H(setting.GetBool());
			}
			else if (setting.IsNamed("UseIPv6"))
			{
				if (setting.IsRead())
				{
					return this.GetUseIPv6().ToString();
				}
				// A UseIPv6 value of exactly 2 after trimming is stored as a version number
				// through SetIPv6Version; any other value is read as a boolean flag.
				if (setting.GetRawValue().Trim().Equals("" + 2))
				{
					this.SetIPv6Version(setting.M());
				}
				else
				{
					SetUseIPv6Flag(setting.GetBool());
				}
			}
			else if (setting.IsNamed("MaxTransferRate"))
			{
				if (setting.IsRead())
				{
					return "" + GetMaxTransferRateLong();
				}
				this.SetMaxTransferRateLong(setting.B());
			}
			else if (setting.IsNamed("RaiseProxyReadErrors"))
			{
				if (setting.IsRead())
				{
					return raiseProxyReadErrors.ToString();
				}
				raiseProxyReadErrors = setting.GetBool();
			}
			else if (setting.IsNamed("RecvBufferSize"))
			{
				// RecvBufferSize is handled only when connectionImpl is a SocketEventForwarder;
				// with any other implementation a read or write does nothing and returns empty
				// text.
				if (connectionImpl is SocketEventForwarder)
				{
					SocketEventForwarder forwarder = (SocketEventForwarder) connectionImpl;
					if (setting.IsRead())
					{
						return "" + forwarder.p();
					}
					forwarder.p(setting.M());
				}
			}
			else if (setting.IsNamed("IgnoreResetErrors"))
			{
				if (setting.IsRead())
				{
					return connectionImpl.GetFlagFour().ToString();
				}
				connectionImpl.SetFlagFour(setting.GetBool());
			}
			else if (setting.IsNamed("MustUseThreadPool"))
			{
				if (setting.IsRead())
				{
					return connectionImpl.GetFlagFive().ToString();
				}
				connectionImpl.SetFlagFive(setting.GetBool());
			}
			else if (setting.IsNamed("Blocking"))
			{
				if (setting.IsRead())
				{
					return connectionImpl.GetFlagThree().ToString();
				}
				connectionImpl.SetFlagThree(setting.GetBool());
			}
			else if (setting.IsNamed("ForceDisconnectOnSSLExpiredContext"))
			{
				// This name reads IsThreadPoolMode and writes SetIgnoreResetErrors; both of those
				// use connection flag sixteen, so a write is seen by the next read.
				if (setting.IsRead())
				{
					return IsThreadPoolMode().ToString();
				}
				SetIgnoreResetErrors(setting.GetBool());
			}
			else if (setting.IsNamed("CertChainFlags"))
			{
				if (setting.IsRead())
				{
					return "" + this.certChainFlags;
				}
				this.certChainFlags = setting.M();
			}
			else if (setting.IsNamed("GracefullyShutDownSSL"))
			{
				if (setting.IsRead())
				{
					return connectionImpl.GetFlagFifteen().ToString();
				}
				connectionImpl.SetFlagFifteen(setting.GetBool());
			}
			else if (setting.IsNamed("SSLAlgorithmList"))
			{
				if (setting.IsRead())
				{
					return this.GetSslEnabledCipherSuites();
				}
				this.SetSslEnabledCipherSuites(setting.GetRawValue());
			}
			else if (setting.IsNamed("SSLSecurityFlags"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetSslSecurityFlags();
				}
				SetSslSecurityFlags(setting.M());
			}
			else if (setting.IsNamed("TLS12SignatureAlgorithms"))
			{
				if (setting.IsRead())
				{
					return tls12SignatureAlgorithms;
				}
				// Writes to the three TLS algorithm lists pass through validation, which throws
				// code 202 for an unknown entry before the field is assigned, leaving the stored
				// value unchanged.
				tls12SignatureAlgorithms = ValidateTls12SignatureAlgorithms(setting.GetRawValue());
			}
			else if (setting.IsNamed("ALPNExtension"))
			{
				if (setting.IsRead())
				{
					return alpnExtension;
				}
				alpnExtension = setting.GetRawValue();
			}
			else if (setting.IsNamed("AllowWeakDHKeys"))
			{
				if (setting.IsRead())
				{
					return allowWeakDhKeys.ToString();
				}
				allowWeakDhKeys = setting.GetBool();
			}
			else if (setting.IsNamed("SSLIncludeCertChain"))
			{
				if (setting.IsRead())
				{
					return this.GetSslIncludeCertChain().ToString();
				}
				this.SetSslIncludeCertChain(setting.GetBool());
			}
			else if (setting.IsNamed("SSLEnabledCipherSuites"))
			{
				if (setting.IsRead())
				{
					return this.GetSslEnabledCipherSuites();
				}
				this.SetSslEnabledCipherSuites(setting.GetRawValue());
			}
			else if (setting.IsNamed("ReuseSSLSession"))
			{
				if (setting.IsRead())
				{
					return GetReuseSslSession().ToString();
				}
				this.SetReuseSslSession(setting.GetBool());
			}
			else if (setting.IsNamed("SSLProvider"))
			{
				if (setting.IsRead())
				{
					return this.GetSslProvider() ?? "";
				}
				SetSslProvider(setting.GetRawValue());
			}
			else if (setting.IsNamed("SSLCipherStrength"))
			{
				if (setting.IsRead())
				{
					return "" + GetSslCipherStrength();
				}
				SetSslCipherStrength(setting.M());
			}
			else if (setting.IsNamed("SSLEnabledProtocols"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetSslEnabledProtocols();
				}
				SetSslEnabledProtocols(setting.M());
			}
			else if (setting.IsNamed("SSLClientMode"))
			{
				if (setting.IsRead())
				{
					return this.GetSslClientMode().ToString();
				}
				this.SetSslClientMode(setting.GetBool());
			}
			else if (setting.IsNamed("UseDefaultCredentials"))
			{
				if (setting.IsRead())
				{
					return this.GetUseDefaultCredentials().ToString();
				}
				this.SetUseDefaultCredentials(setting.GetBool());
			}
			else if (setting.IsNamed("AcceptAnyServerCert"))
			{
				if (setting.IsRead())
				{
					return GetAcceptAnyServerCert().ToString();
				}
				SetAcceptAnyServerCert(setting.GetBool());
			}
			else if (setting.IsNamed("SSLEnableRenegotiation"))
			{
				if (setting.IsRead())
				{
					return GetSslRenegotiation().ToString();
				}
				this.SetSslRenegotiation(setting.GetBool());
			}
			else if (setting.IsNamed("ExtendedProtection"))
			{
				if (setting.IsRead())
				{
					return extendedProtection.ToString();
				}
				extendedProtection = setting.GetBool();
			}
			else if (setting.IsNamed("FirewallAutoDetect"))
			{
				// The firewall options recreate firewallSettings when it has been set to null, so
				// they work even after SetFirewallSettings(null).
				if (firewallSettings == null)
				{
					firewallSettings = new qiP();
				}
				if (setting.IsRead())
				{
					return firewallSettings.y().ToString();
				}
				firewallSettings.j(setting.GetBool());
			}
			else if (setting.IsNamed("FirewallType"))
			{
				if (firewallSettings == null)
				{
					firewallSettings = new qiP();
				}
				if (setting.IsRead())
				{
					return "" + firewallSettings.k();
				}
				firewallSettings.c(setting.M());
			}
			else if (setting.IsNamed("FirewallHost"))
			{
				if (firewallSettings == null)
				{
					firewallSettings = new qiP();
				}
				if (setting.IsRead())
				{
					return firewallSettings.F();
				}
				firewallSettings.u(setting.GetRawValue());
			}
			else if (setting.IsNamed("FirewallPort"))
			{
				if (firewallSettings == null)
				{
					firewallSettings = new qiP();
				}
				if (setting.IsRead())
				{
					return "" + firewallSettings.w();
				}
				firewallSettings.i(setting.M());
			}
			else if (setting.IsNamed("FirewallUser"))
			{
				if (firewallSettings == null)
				{
					firewallSettings = new qiP();
				}
				if (setting.IsRead())
				{
					return firewallSettings.O();
				}
				firewallSettings.x(setting.GetRawValue());
			}
			else if (setting.IsNamed("FirewallPassword"))
			{
				if (firewallSettings == null)
				{
					firewallSettings = new qiP();
				}
				if (setting.IsRead())
				{
					return firewallSettings.u();
				}
				firewallSettings.N(setting.GetRawValue());
			}
			else if (setting.IsNamed("FirewallAuthorization"))
			{
				if (firewallSettings == null)
				{
					firewallSettings = new qiP();
				}
				if (setting.IsRead())
				{
					return firewallSettings.B();
				}
				firewallSettings.t(setting.GetRawValue());
			}
			else if (setting.IsNamed("CloseStreamAfterTransfer"))
			{
				if (setting.IsRead())
				{
					return closeStreamAfterTransfer.ToString();
				}
				closeStreamAfterTransfer = setting.GetBool();
			}
			else if (setting.IsNamed("UseSystemSSPI"))
			{
				if (setting.IsRead())
				{
					return useSystemSspi.ToString();
				}
				useSystemSspi = setting.GetBool();
			}
			else if (setting.IsNamed("KerberosSPN"))
			{
				if (setting.IsRead())
				{
					return kerberosSpn;
				}
				kerberosSpn = setting.GetRawValue();
			}
			else if (setting.IsNamed("TCPKeepAlive"))
			{
				if (setting.IsRead())
				{
					return GetTcpKeepAlive().ToString();
				}
				this.SetTcpKeepAlive(setting.GetBool());
			}
			else if (setting.IsNamed("KeepAliveTime"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetKeepAliveTime();
				}
				this.SetKeepAliveTime(setting.M());
			}
			else if (setting.IsNamed("KeepAliveInterval"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetKeepAliveInterval();
				}
				this.SetKeepAliveInterval(setting.M());
			}
			else if (setting.IsNamed("LingerTime"))
			{
				if (setting.IsRead())
				{
					return "" + this.GetLingerTime();
				}
				this.SetLingerTime(setting.M());
			}
			else if (setting.IsNamed("Linger"))
			{
				if (setting.IsRead())
				{
					return this.GetLinger().ToString();
				}
				this.SetLinger(setting.GetBool());
			}
			else if (setting.IsNamed("NoLMResponseNTLMv1"))
			{
				if (setting.IsRead())
				{
					return noLmResponse.ToString();
				}
				noLmResponse = setting.GetBool();
			}
			else if (setting.IsNamed("UseNTLMV2"))
			{
				if (setting.IsRead())
				{
					return this.GetUseNtlmV2().ToString();
				}
				this.SetUseNtlmV2(setting.GetBool());
			}
			else
			{
				// KerberosLog and NegotiateLog are read-only here; a write falls through the
				// following checks, matches none of them and is passed to the base class.
				if (setting.IsNamed("KerberosLog") || setting.IsNamed("NegotiateLog"))
				{
					if (setting.IsRead())
					{
						if (negotiateAuth == null)
						{
							return "";
						}
						return negotiateAuth.O();
					}
				}
				if (setting.IsNamed("HTTPErrorEncoding"))
				{
					if (setting.IsRead())
					{
						return httpErrorEncoding;
					}
					httpErrorEncoding = setting.GetRawValue();
				}
				else if (setting.IsNamed("ConnectionTimeout"))
				{
					if (setting.IsRead())
					{
						return "" + connectionTimeout;
					}
					connectionTimeout = setting.M();
				}
				else if (setting.IsNamed("CACertFilePaths"))
				{
					if (setting.IsRead())
					{
						return caCertFilePaths ?? "";
					}
					caCertFilePaths = setting.GetRawValue();
				}
				else if (setting.IsNamed("TLS13SignatureAlgorithms"))
				{
					if (setting.IsRead())
					{
						return tls13SignatureAlgorithms;
					}
					tls13SignatureAlgorithms = ValidateTls13SignatureAlgorithms(setting.GetRawValue());
				}
				else if (setting.IsNamed("TLS13DHEGroups"))
				{
					if (setting.IsRead())
					{
						return tls13DheGroups;
					}
					tls13DheGroups = ValidateTls13DheGroups(setting.GetRawValue());
				}
				else if (setting.IsNamed("ProxyExceptionsList"))
				{
					if (setting.IsRead())
					{
						return GetProxyExceptions();
					}
					SetProxyExceptions(setting.GetRawValue());
				}
				else
				{
					return base.GetSetOption(setting);
				}
			}
			// Every write handled in this method ends here with empty text.
			return "";
		}

		internal void SetBlocking(bool value)
		{
			connectionImpl.SetFlagThree(value);
		}

		internal bool IsBlocking()
		{
			return connectionImpl.GetFlagThree();
		}

		/// <summary>
		/// IsThreadPoolMode and SetIgnoreResetErrors both use connection flag sixteen, while
		/// GetIgnoreResetErrors and SetIgnoreResetErrorsFlag further below use flag ten.
		/// </summary>
		internal bool IsThreadPoolMode()
		{
			return connectionImpl.GetFlagSixteen();
		}

		internal void SetIgnoreResetErrors(bool value)
		{
			connectionImpl.SetFlagSixteen(value);
		}

		public void SetConnectionTimeout(int value)
		{
			connectionTimeout = value;
		}

		public int GetConnectionTimeout()
		{
			return connectionTimeout;
		}

		public object GetSslSessionObject()
		{
			return sslSession;
		}

		public void SetSslSessionObject(object value)
		{
			sslSession = value;
		}

		public string GetTls12SignatureAlgorithms()
		{
			return tls12SignatureAlgorithms;
		}

		public void SetTls12SignatureAlgorithms(string value)
		{
			tls12SignatureAlgorithms = value;
		}

		public string GetTls13SignatureAlgorithms()
		{
			return tls13SignatureAlgorithms;
		}

		public void SetTls13SignatureAlgorithms(string value)
		{
			tls13SignatureAlgorithms = value;
		}

		public string GetTls13DheGroups()
		{
			return tls13DheGroups;
		}

		public void SetTls13DheGroups(string value)
		{
			tls13DheGroups = value;
		}

		public string GetAlpnExtension()
		{
			return alpnExtension;
		}

		public void SetAlpnExtension(string value)
		{
			alpnExtension = value;
		}

		public bool GetAllowWeakDhKeys()
		{
			return allowWeakDhKeys;
		}

		public void SetAllowWeakDhKeys(bool value)
		{
			allowWeakDhKeys = value;
		}

		public int GetMaxTransferRate()
		{
			return this.maxTransferRate;
		}

		public void SetMaxTransferRate(int value)
		{
			this.maxTransferRate = value;
		}

		public void SetUseNtlmV2(bool value)
		{
			useNtlmV2 = value;
		}

		public bool GetUseNtlmV2()
		{
			return useNtlmV2;
		}

		public void SetUseIPv6Flag(bool value)
		{
			connectionImpl.SetFlagSix(value);
		}

		public bool GetUseIPv6()
		{
			return connectionImpl.GetFlagSix();
		}

		public int GetIPv6Version()
		{
			return connectionImpl.GetOrdinal();
		}

		public void SetIPv6Version(int value)
		{
			connectionImpl.SetOrdinal(value);
		}

		public void SetHttpErrorEncoding(string value)
		{
			httpErrorEncoding = value;
		}

		public string GetHttpErrorEncoding()
		{
			return httpErrorEncoding;
		}

		/// <summary>
		/// Calls g() and, when no iep thread is set, drains the pending-event queue on the current
		/// thread.
		/// </summary>
		internal void FireEvents()
		{
			g();
			if (iep == null)
			{
				pendingEvents.Flush();
			}
		}

		/// <summary>
		/// After the base timeout step, closes the connection when base.Y and base.a are both
		/// positive, the connection is up and a + Y * ieo is at or before the current clock time.
		/// The finally block acts only on the iep thread: it resets connectionImpl under the lock,
		/// raises queued events and clears the stored error.
		/// </summary>
		internal override void ProcessTimeout(int timeout)
		{
			try
			{
				base.ProcessTimeout(timeout);
				if (base.Y > 0 && base.a > 0 && IsConnected() && base.a + base.Y * ieo - Clock.CurrentTimeMillis() <= 0)
				{
					Process(false, false);
				}
			}
			finally
			{
				if (PlatformUtils.GetCurrentThread() == iep)
				{
					lock (SyncRoot)
					{
						connectionImpl.Reset();
					}
					pendingEvents.Flush();
					((PlatformInfo) this).ClearError();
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
		/// Enabling single-line mode also pauses sending when autoSend is on. The flag reaches
		/// connectionImpl (flag seven) at once only while connected; otherwise RestoreLineSettings
		/// pushes it when a connection completes.
		/// </summary>
		public void SetSingleLineMode(bool value)
		{
			lock (SyncRoot)
			{
				singleLineMode = value;
				if (value && autoSend)
				{
					this.SetSendEnabled(false);
				}
				if (this.connectionState == 2)
				{
					connectionImpl.SetFlagSeven(value);
				}
			}
		}

		/// <summary>
		/// Allowed only while closed or disconnecting, otherwise throws 211; when true, the SOCKS5
		/// handshake sends a bind request instead of a connect request.
		/// </summary>
		public void SetFirewallListener(bool value)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 0 || this.connectionState == 3)
				{
					firewallListener = value;
					return;
				}
				throw new MailException(ErrorInvalidState, "Action impossible in control's present state.");
			}
		}

		public bool GetFirewallListener()
		{
			return firewallListener;
		}

		public void SetProxyExceptions(string value)
		{
			proxyExceptions = value;
		}

		public string GetProxyExceptions()
		{
			return proxyExceptions;
		}

		public string GetKerberosSpn()
		{
			return kerberosSpn;
		}

		/// <summary>
		/// Two separate flags are kept, one used when B() is true and one when it is false;
		/// NegotiateSsl picks the matching one, so the value that applies follows B() at
		/// negotiation time.
		/// </summary>
		public bool GetSslIncludeCertChain()
		{
			if (!B())
			{
				return includeCertChainPlatform;
			}
			return includeCertChainInternal;
		}

		public void SetSslIncludeCertChain(bool value)
		{
			if (B())
			{
				includeCertChainInternal = value;
			}
			else
			{
				includeCertChainPlatform = value;
			}
		}

		/// <summary>
		/// Copies both flags, so the copy behaves the same whichever way B() answers.
		/// </summary>
		public void CopySslIncludeCertChain(ProxySocketClient other)
		{
			includeCertChainPlatform = other.includeCertChainPlatform;
			includeCertChainInternal = other.includeCertChainInternal;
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
		/// Rejected with 212 while connecting or connected; the value goes into sslStartMode, and
		/// OnSslModeChanged runs only when the value actually differs.
		/// </summary>
		public void SetFirewallType(int value)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 1 || this.connectionState == 2)
				{
					throw new MailException(212, "Action impossible while connected.");
				}
				if (value != sslStartMode)
				{
					sslStartMode = value;
					OnSslModeChanged();
				}
			}
		}

		public int GetFirewallType()
		{
			return sslStartMode;
		}

		public bool IsFirewallEnabled()
		{
			return !(sslStartMode == 3);
		}

		/// <summary>
		/// Turning the setting on uses firewallPortValue as the new mode and turning it off uses 3;
		/// nothing happens when the state already matches.
		/// </summary>
		public void SetFirewallEnabled(bool value)
		{
			if (this.IsFirewallEnabled() != value)
			{
				this.SetFirewallType(value ? this.firewallPortValue : 3);
			}
		}

		/// <summary>
		/// Copies sslStartMode into sslMode with 0 treated as 1, so a start mode of 0 makes
		/// CompleteConnect negotiate TLS at once, like mode 1.
		/// </summary>
		internal virtual void UpdateSslMode()
		{
			this.sslMode = sslStartMode == 0 ? 1 : sslStartMode;
		}

		public bool GetSslClientMode()
		{
			return sslClientMode;
		}

		public void SetSslClientMode(bool value)
		{
			sslClientMode = value;
		}

		public bool GetSslRenegotiation()
		{
			return this.sslRenegotiation;
		}

		public void SetSslRenegotiation(bool value)
		{
			this.sslRenegotiation = value;
		}

		public bool GetUseDefaultCredentials()
		{
			return useDefaultCredentials;
		}

		public void SetUseDefaultCredentials(bool value)
		{
			useDefaultCredentials = value;
		}


		public void StartSsl()
		{
			StartSslDefault();
		}

		/// <summary>
		/// Flushes connectionImpl and marks no TLS progress.
		/// </summary>
		internal void ResetSslState()
		{
			connectionImpl.Flush();
			this.sslState = 0;
		}

		/// <summary>
		/// Uses iel as the timeout when iem is nonzero, otherwise 20; NegotiateSsl multiplies it by
		/// 1000 to get a millisecond deadline.
		/// </summary>
		internal void StartSslDefault()
		{
			StartSslWithTimeout(iem != 0 ? iel : 20);
		}

		/// <summary>
		/// Valid only while connected, otherwise 211. If negotiation throws, the connection is
		/// closed and the original exception rethrown; a failure during that close is ignored so it
		/// cannot replace the first error.
		/// </summary>
		internal void StartSslWithTimeout(int timeout)
		{
			lock (SyncRoot)
			{
				if (!IsConnected())
				{
					throw new MailException(ErrorInvalidState, "StartSSL can only be invoked while the control is connected.");
				}
				try
				{
					NegotiateSsl(timeout);
				}
				catch (MailException error)
				{
					try
					{
						Process(false, false);
					}
					catch (MailException )
					{
					}
					throw error;
				}
			}
		}

		public void SetSslCertificate(Certificate2 certificate)
		{
			sslCertificate = certificate;
		}

		public Certificate2 GetSslCertificate()
		{
			return sslCertificate;
		}

		/// <summary>
		/// Returns sslClientCertificate, the local certificate NegotiateSsl hands to the TLS
		/// connection and that SetSslServerCertificate stores into.
		/// </summary>
		public Certificate2 GetSslServerCertificate()
		{
			return sslClientCertificate;
		}

		/// <summary>
		/// A non-null certificate must pass HasStoredEntry (223 otherwise) and, with the platform
		/// provider, must have a native handle (281 otherwise); null is accepted and clears the
		/// local certificate.
		/// </summary>
		public void SetSslServerCertificate(Certificate2 certificate)
		{
			if (certificate != null)
			{
				if (!certificate.HasStoredEntry())
				{
					throw new MailException(223, "SSLCert must have a private key.");
				}
				if (PlatformInfo.UsePlatformProvider && certificate.GetNativeHandle() == System.IntPtr.Zero)
				{
					throw new MailException(281, "SSLCert must have an X509 certificate.");
				}
			}
			sslClientCertificate = certificate;
		}

		/// <summary>
		/// Writes the static PlatformInfo.UsePlatformProvider, so the choice affects every
		/// instance. Internal, in any case, turns the platform provider off and leaves
		/// SslProviderName unchanged; any other name turns it on and is stored, with null stored as
		/// empty text.
		/// </summary>
		public void SetSslProvider(string provider)
		{
			lock (SyncRoot)
			{
				if (StringHelper.EqualsIgnoreCase(provider, "Internal"))
				{
					PlatformInfo.UsePlatformProvider = false;
					return;
				}
				PlatformInfo.UsePlatformProvider = true;
				SslProviderName = StringUtilities.NullToEmpty(provider);
			}
		}

		/// <summary>
		/// Reports Internal whenever B() is true, regardless of SslProviderName.
		/// </summary>
		public string GetSslProvider()
		{
			if (B())
			{
				return "Internal";
			}
			return SslProviderName;
		}

		public void SetAcceptAnyServerCert(bool value)
		{
			acceptAnyServerCert = value;
		}

		public bool GetAcceptAnyServerCert()
		{
			return acceptAnyServerCert;
		}

		public virtual void SetRequireClientCert(bool value)
		{
		}

		public virtual bool GetRequireClientCert()
		{
			return false;
		}

		/// <summary>
		/// Returns the certificate most recently received in ValidateCertificate.
		/// </summary>
		public Certificate2 GetSslClientCertificate()
		{
			return this.peerCertificate;
		}

		public void SetSslCipherStrength(int value)
		{
			this.sslCipherStrength = value;
		}

		public int GetSslCipherStrength()
		{
			return this.sslCipherStrength;
		}

		public string GetSslEnabledCipherSuites()
		{
			return this.SslCipherList;
		}

		public void SetSslEnabledCipherSuites(string value)
		{
			this.SslCipherList = value;
		}

		/// <summary>
		/// Only a mask containing both ProtocolTls13 bits calls c(true); the mask itself is stored
		/// as given. For example 12288 | 3072 calls c(true), while 4096 alone does not, since 4096
		/// &amp; 12288 is 4096.
		/// </summary>
		public void SetSslEnabledProtocols(int protocols)
		{
			if ((protocols & ProtocolTls13) == ProtocolTls13)
			{
				this.c(true);
			}
			this.sslEnabledProtocols = protocols;
		}

		public int GetSslEnabledProtocols()
		{
			return this.sslEnabledProtocols;
		}

		public void SetSslSecurityFlags(int value)
		{
			sslSecurityFlags = value;
		}

		public int GetSslSecurityFlags()
		{
			return sslSecurityFlags;
		}

		public void SetSslCallback(ISessionStore store)
		{
			sessionStore = store;
		}

		/// <summary>
		/// Replaces the socket inside connectionImpl; allowed only while fully closed (state 0),
		/// not while disconnecting.
		/// </summary>
		public virtual void SetSocket(System.Net.Sockets.Socket socket)
		{
			lock (SyncRoot)
			{
				if (this.connectionState != 0)
				{
					throw new MailException(ErrorInvalidState, "Action impossible in control's present state.");
				}
				connectionImpl.SetObjectValue(socket);
			}
		}

		/// <summary>
		/// Sets the target and then opens; the host and port setters throw if a connection is
		/// already in progress.
		/// </summary>
		public void Connect(string host, int port)
		{
			SetRemoteHost(host);
			SetRemotePort(port);
			Open(true);
		}

		/// <summary>
		/// Calls Open(false), which takes the close path of Process.
		/// </summary>
		public void StartSslConnect()
		{
			Open(false);
		}

		/// <summary>
		/// Locked public form of ReceiveLine: requires a connection, starts timing with
		/// BeginOperation and raises queued events afterwards when ier is set.
		/// </summary>
		public string SendAndReceiveLine()
		{
			lock (SyncRoot)
			{
				if (this.connectionState != 2)
				{
					throw new MailException(ErrorNotConnectedAction, "Action impossible while not connected.");
				}
				BeginOperation();
				try
				{
					return ReceiveLine();
				}
				finally
				{
					if (ier)
					{
						FireEvents();
					}
				}
			}
		}

		internal string ReceiveLine()
		{
			return ReceiveLineWithTimeout(0);
		}

		internal string ReceiveLineWithTimeout(int length)
		{
			return ReceiveResponse(length, (string) null);
		}

		/// <summary>
		/// Blocks until OnDataReceived fills responseText. Setting responseText to null signals
		/// that a reply is wanted and SetSendEnabled(true) lets data flow; OnDataReceived pauses
		/// sending again once the reply is complete. With length 0 a full line is needed; with
		/// length 5 everything buffered is returned as soon as at least 5 bytes are there. If the
		/// connection drops first, the stored error or a 32000 error is thrown.
		/// </summary>
		internal string ReceiveResponse(int length, string encoding)
		{
			if (this.connectionState != 2)
			{
				throw new MailException(ErrorNotConnectedAction, "Action impossible while not connected.");
			}
			responseLength = length;
			responseEncoding = encoding;
			responseText = null;
			lineBuffer.Reset();
			lineBuffer.AppendBytes(ijh.i());
			this.SetSendEnabled(true);
			while (responseText == null)
			{
				if (!IsConnected())
				{
					throw ((PlatformInfo) this).pendingMailError == null ? new MailException(ErrorGeneral, "Connection closed.") : ((PlatformInfo) this).pendingMailError;
				}
				base.NN();
			}
			responseLength = 0;
			responseEncoding = null;
			return responseText;
		}

		public void SendBytes(byte[] data)
		{
			SendData(data);
		}

		/// <summary>
		/// Appends CRLF and converts the text with ijh.PL before sending.
		/// </summary>
		public void SendLine(string line)
		{
			SendData(ijh.PL(line + "\r\n"));
		}

		public virtual qiP GetFirewallSettings()
		{
			return firewallSettings;
		}

		/// <summary>
		/// Allowed only while closed or disconnecting. Stores a clone so later changes by the
		/// caller do not reach this connection, falling back to the same instance if cloning
		/// throws, and calls Rt(false) on what was stored; null removes the settings.
		/// </summary>
		public virtual void SetFirewallSettings(qiP settings)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 0 || this.connectionState == 3)
				{
					if (settings != null)
					{
						try
						{
							firewallSettings = (qiP) settings.Clone();
						}
						catch (System.Exception )
						{
							firewallSettings = settings;
						}
						firewallSettings.Rt(false);
						return;
					}
					firewallSettings = null;
					return;
				}
				throw new MailException(ErrorInvalidState, "Action impossible in control's present state.");
			}
		}

		public byte[] GetFirewallData()
		{
			return firewallData;
		}

		/// <summary>
		/// Copies count bytes from offset into a new array, so the caller may reuse its buffer;
		/// null clears the data. These bytes are sent after the request headers of the HTTP
		/// CONNECT, digest and NTLM requests.
		/// </summary>
		public void SetFirewallData(byte[] data, int offset, int count)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 0 || this.connectionState == 3)
				{
					if (data == null)
					{
						firewallData = PlatformInfo.EmptyBytes;
						return;
					}
					firewallData = new byte[count];
					ArrayUtil.Copy(data, offset, firewallData, 0, count);
					return;
				}
				throw new MailException(ErrorInvalidState, "Action impossible in control's present state.");
			}
		}

		public void SetFirewallDataBytes(byte[] data)
		{
			// A null array becomes a zero-length copy request, which SetFirewallData turns into
			// empty data.
			SetFirewallData(data, 0, data == null ? 0 : data.Length);
		}

		public virtual void SetLocalHost(string host)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 0 || this.connectionState == 3)
				{
					localHostName = host;
					connectionImpl.SetTextValue(StringUtilities.NullToEmpty(host));
					return;
				}
				string message = "Cannot change the LocalHost at this time. A connection is in progress.";
				throw new MailException(107, message);
			}
		}

		/// <summary>
		/// While connected, a non-empty localHostName, set for example from a SOCKS5 bind reply,
		/// takes precedence over the value stored in connectionImpl.
		/// </summary>
		public virtual string GetLocalHost()
		{
			lock (SyncRoot)
			{
				return this.connectionState == 2 && localHostName.Length > 0 ? localHostName : connectionImpl.GetTextValue();
			}
		}

		/// <summary>
		/// The port goes only into connectionImpl; localPortNumber is filled from a SOCKS5 bind
		/// reply, and GetLocalPort prefers it while connected.
		/// </summary>
		public virtual void SetLocalPort(int port)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 0 || this.connectionState == 3)
				{
					connectionImpl.SetIntValue(port);
					return;
				}
				string message = "Cannot change the LocalPort at this time. A connection is in progress.";
				throw new MailException(106, message);
			}
		}

		public virtual int GetLocalPort()
		{
			lock (SyncRoot)
			{
				return this.connectionState == 2 && this.localPortNumber != 0 ? this.localPortNumber : connectionImpl.GetIntValue();
			}
		}

		public void SetRemoteHost(string host)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 0 || this.connectionState == 3)
				{
					this.remoteHost = StringUtilities.NullToEmpty(host);
					return;
				}
				string message = "Cannot change the RemoteHost at this time. A connection is in progress.";
				throw new MailException(ErrorRemoteHostChange, message);
			}
		}

		public string GetRemoteHost()
		{
			return this.remoteHost;
		}

		/// <summary>
		/// Returns what connectionImpl.GetLabel gives, or empty text when there is no connection
		/// object or the call throws.
		/// </summary>
		public string GetRemoteAddress()
		{
			try
			{
				if (connectionImpl != null)
				{
					return connectionImpl.GetLabel();
				}
			}
			catch (System.Exception )
			{
			}
			return "";
		}

		public void SetRemotePort(int port)
		{
			lock (SyncRoot)
			{
				if (this.connectionState == 0 || this.connectionState == 3)
				{
					this.remotePort = port;
					return;
				}
				string message = "Cannot change the RemotePort at this time. A connection is in progress.";
				throw new MailException(ErrorRemotePortChange, message);
			}
		}

		public int GetRemotePort()
		{
			return this.remotePort;
		}

		/// <summary>
		/// Calls base.M() and resets sslState to 0; timed public operations start with it.
		/// </summary>
		internal void BeginOperation()
		{
			base.M();
			this.sslState = 0;
		}

		/// <summary>
		/// Public entry for opening (connect true) or closing (false). wait is true when a timeout
		/// is configured, and timed further requires iem to be zero, so only the outermost timed
		/// call starts and ends timing; afterwards iem is cleared and queued events are raised when
		/// ier is set. Opening while connecting throws 1105 and while connected throws 104.
		/// </summary>
		public void Open(bool connect)
		{
			lock (SyncRoot)
			{
				bool wait = iel > 0 || connect && connectionTimeout > 0;
				bool timed = wait && iem == 0;
				if (connect)
				{
					if (this.connectionState == 1)
					{
						throw new MailException(1105, "Already connecting. If you want to reconnect, close the current connection first.");
					}
					if (this.connectionState == 2)
					{
						throw new MailException(ErrorAlreadyConnected, "Already connected. If you want to reconnect, close the current connection first.");
					}
					if (timed)
					{
						BeginOperation();
					}
					else
					{
						this.sslState = 0;
					}
				}
				try
				{
					Process(connect, wait);
				}
				finally
				{
					if (timed)
					{
						iem = 0;
						if (ier)
						{
							FireEvents();
						}
					}
				}
			}
		}

		/// <summary>
		/// Performs the open or close. When connecting with wait and a ConnectionTimeout, iel is
		/// replaced by that timeout and restored in finally, with iem restored only when ien is
		/// set. A connect decides whether to use the proxy, points connectionImpl at the proxy or
		/// target and enters state 1; closing an already closed connection only tells
		/// connectionImpl to stop. In blocking mode it then pumps base.NN() until the state changes
		/// and no TLS negotiation runs.
		/// </summary>
		internal void Process(bool connect, bool wait)
		{
			int savedTimeout = iel;
			long savedStart = iem;
			bool restoreTimeout = false;
			if (connect & (wait && connectionTimeout > 0))
			{
				iel = connectionTimeout;
				restoreTimeout = true;
				BeginOperation();
			}
			try
			{
				int previousState;
				if (connect)
				{
					UpdateSslMode();
					// Auto-detection runs only when not connected and the FirewallAutoDetect value
					// is on; if CredentialSettings already has a cached entry for this host and
					// port, the FirewallType value is set to 0 instead.
					if (!IsConnected() && firewallSettings != null && firewallSettings.y())
					{
						if (!CredentialSettings.IsCredentialCached(this.remoteHost, this.remotePort, (string) null))
						{
							DetectFirewall();
						}
						else
						{
							firewallSettings.c(0);
						}
					}
					// A target listed in the proxy exceptions bypasses the proxy: Q receives false
					// and connectionImpl is pointed straight at remoteHost and remotePort.
					// Otherwise, with a nonzero FirewallType value, the FirewallHost and
					// FirewallPort values are used.
					bool bypassed = CredentialSettings.IsProxyBypassed(GetProxyExceptions(), this.remoteHost, this.remotePort, null);
					if (firewallSettings != null)
					{
						firewallSettings.Q(!bypassed);
					}
					if (firewallSettings != null && firewallSettings.k() != 0 && !bypassed)
					{
						connectionImpl.SetLabel(firewallSettings.F());
						connectionImpl.SetSizeValue(firewallSettings.w());
					}
					else
					{
						connectionImpl.SetLabel(this.remoteHost);
						connectionImpl.SetSizeValue(this.remotePort);
					}
					// Fresh state for the new attempt: no negotiated protocol, state 1, handshake
					// step 0, an empty line buffer and sending turned on through flag eighteen.
					negotiatedProtocol = "";
					this.connectionState = 1;
					this.proxyState = 0;
					lineBuffer.Reset();
					this.t(null);
					connectionImpl.SetFlagEighteen(true);
				}
				else
				{
					if (this.connectionState == 0)
					{
						connectionImpl.SetFlagPair(false, false);
						return;
					}
					this.connectionState = 3;
				}
				// previousState is what the blocking loop compares against; any callback that
				// moves connectionState away from it ends the wait.
				connectMode = wait ? 1 : 2;
				previousState = this.connectionState;
				try
				{
					// If connectionImpl refuses the request, the state falls back to 0 before the
					// exception propagates.
					connectionImpl.SetFlagPair(connect, wait);
				}
				catch (MailException error)
				{
					this.connectionState = 0;
					throw error;
				}
				if (connectMode == 1)
				{
					// negotiatingSsl keeps the loop running through a TLS handshake even though
					// connectionState has already reached 2. An error while pumping forces state 0
					// and stops connectionImpl before rethrowing.
					while (previousState == this.connectionState || negotiatingSsl)
					{
						try
						{
							base.NN();
						}
						catch (MailException error)
						{
							this.connectionState = 0;
							connectionImpl.SetFlagPair(false, false);
							throw error;
						}
					}
				}
			}
			finally
			{
				if (restoreTimeout)
				{
					iel = savedTimeout;
					if (ien)
					{
						iem = savedStart;
					}
				}
			}
		}

		/// <summary>
		/// Accepts a comma list of hash-signature pairs such as sha256-rsa, sha384-ecdsa or
		/// all-all; an entry without exactly two hyphen-separated parts, or with an unknown part,
		/// throws 202. Null or blank input becomes empty text; otherwise the trimmed input is
		/// returned unchanged.
		/// </summary>
		private string ValidateTls12SignatureAlgorithms(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = StringUtilities.Split(value, ",", true, false);
			for (int index = 0; index < entries.Length; index++)
			{
				string[] parts = StringUtilities.Split(entries[index], "-", true, false);
				if (parts.Length == 2)
				{
					string hash = parts[0].Trim().ToLower();
					string signature = parts[1].Trim().ToLower();
					if (!hash.Equals("none") && !hash.Equals("md5") && !hash.Equals("sha1") && !hash.Equals("sha224") && !hash.Equals("sha256") && !hash.Equals("sha384") && !hash.Equals("sha512") && !hash.Equals("all") || !signature.Equals("anonymous") && !signature.Equals("rsa") && !signature.Equals("dsa") && !signature.Equals("ecdsa") && !signature.Equals("all"))
					{
						throw new MailException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[index] + "'.");
					}
				}
				else
				{
					throw new MailException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[index] + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// Each comma-separated entry must occur within the fixed string of supported names,
		/// otherwise 202 is thrown; the trimmed input is returned as given.
		/// </summary>
		private string ValidateTls13SignatureAlgorithms(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = StringUtilities.Split(value, ",", true, false);
			for (int index = 0; index < entries.Length; index++)
			{
				if (!"rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512".Contains(entries[index]))
				{
					throw new MailException(202, "Invalid TLS13SignatureAlgorithms value '" + entries[index] + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// Same check as the TLS 1.3 signature list, against the group names ffdhe_2048 through
		/// ffdhe_8192.
		/// </summary>
		private string ValidateTls13DheGroups(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = StringUtilities.Split(value, ",", true, false);
			for (int index = 0; index < entries.Length; index++)
			{
				if (!"ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192".Contains(entries[index]))
				{
					throw new MailException(202, "Invalid TLS13DHEGroups value '" + entries[index] + "'.");
				}
			}
			return value;
		}

		private void DetectFirewall()
		{
		}

		public bool GetClosedFlag()
		{
			return closedFlag;
		}

		public void SetClosedFlag(bool value)
		{
			closedFlag = value;
		}

		public bool IsClosed()
		{
			return this.connectionState == 0;
		}

		public bool IsConnecting()
		{
			return this.connectionState == 1;
		}

		public bool IsConnected()
		{
			return this.connectionState == 2;
		}

		public bool IsDisconnecting()
		{
			return this.connectionState == 3;
		}

		/// <summary>
		/// sendEnabled is always stored; flag eighteen in connectionImpl is updated only while
		/// connected, and CompleteConnect applies the stored value at the end of a connect.
		/// </summary>
		public void SetSendEnabled(bool value)
		{
			lock (SyncRoot)
			{
				sendEnabled = value;
				if (this.connectionState == 2)
				{
					connectionImpl.SetFlagEighteen(value);
				}
			}
		}

		public bool GetSendEnabled()
		{
			return sendEnabled;
		}

		/// <summary>
		/// Stores a copy of the bytes and hands it to connectionImpl as payload while connected;
		/// RestoreLineSettings applies it on a later connect.
		/// </summary>
		public void SetSendBuffer(byte[] data)
		{
			lock (SyncRoot)
			{
				sendBuffer = StringUtilities.CloneBytes(data);
				if (this.connectionState == 2)
				{
					connectionImpl.SetPayload(sendBuffer);
				}
			}
		}

		/// <summary>
		/// Applies buffer, line length and single-line mode while sending is off, then restores the
		/// earlier send state, even if SetSingleLineMode had turned it off.
		/// </summary>
		public void ConfigureLineMode(byte[] data, int lineLength, bool singleLine)
		{
			lock (SyncRoot)
			{
				bool wasEnabled = this.GetSendEnabled();
				this.SetSendEnabled(false);
				SetSendBuffer(data);
				SetMaxLineLength(lineLength);
				SetSingleLineMode(singleLine);
				this.SetSendEnabled(wasEnabled);
			}
		}

		public void SetSendBufferRange(byte[] data, int offset, int count)
		{
			SetSendBuffer(StringUtilities.CopyRange(data, offset, count));
		}

		public byte[] GetSendBuffer()
		{
			return sendBuffer;
		}

		/// <summary>
		/// Marks the transfer as a file so GetBytesTransferred reports fileBytesSent. ReadStream
		/// already turns read errors into code 305, so this catch handles errors from opening the
		/// file.
		/// </summary>
		public void SendFile(string fileName)
		{
			try
			{
				sendingFile = true;
				this.fileBytesSent = 0;
				ReadStream((ByteStream2) new FileContentStream(fileName), true);
			}
			catch (System.IO.IOException error)
			{
				string message = "Could not open file: " + MailException.GetMessage(error);
				throw new MailException(PlatformInfo.FileOpenError, message);
			}
		}

		public void SendStream(ByteStream2 stream)
		{
			sendingFile = false;
			ReadStream(stream, closeStreamAfterTransfer);
		}

		/// <summary>
		/// Needs blocking mode (flag three) or a nonzero j(), otherwise throws 702. Reads buffers
		/// of OutBufferSize bytes, or the platform default when that is 0, and sends each under the
		/// lock with flags 1. The stream is closed in finally when closeAfter is set, and a close
		/// error is ignored.
		/// </summary>
		public virtual void ReadStream(ByteStream2 stream, bool closeAfter)
		{
			try
			{
				if (!connectionImpl.GetFlagThree() && this.j() == 0)
				{
					throw new MailException(702, "This operation cannot be performed in a non-blocking manner.");
				}
				bool timed = iel > 0 && iem == 0;
				if (timed)
				{
					BeginOperation();
				}
				try
				{
					byte[] buffer = new byte[this.GetOutBufferSize() == 0 ? PlatformInfo.DefaultBufferSize : this.GetOutBufferSize()];
					int read = - 1;
					while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						lock (SyncRoot)
						{
							SendRangeWithFlags(buffer, 0, read, 1);
							if (sendingFile)
							{
								this.fileBytesSent += read;
							}
						}
					}
				}
				finally
				{
					if (timed)
					{
						iem = 0;
						if (ier)
						{
							FireEvents();
						}
					}
				}
			}
			catch (System.IO.IOException error)
			{
				throw new MailException(305, "Cannot read from stream: " + MailException.GetMessage(error));
			}
			finally
			{
				try
				{
					if(closeAfter && (stream != null)) stream.Close();
				}
				catch (System.IO.IOException) {
				}
			}
		}

		public void SetFileOutputStream(ByteStream2 stream)
		{
			outputStream = stream;
		}

		/// <summary>
		/// Closes the connection and ignores a MailException from doing so.
		/// </summary>
		protected internal virtual void AbortConnection()
		{
			try
			{
				Process(false, false);
			}
			catch (MailException )
			{
			}
		}

		/// <summary>
		/// Hands non-empty data straight to connectionImpl.SetBuffer, without the state check or
		/// timing of SendBytesRange.
		/// </summary>
		public void SendRawBytes(byte[] data)
		{
			if (data != null && data.Length != 0)
			{
				connectionImpl.SetBuffer(data);
			}
		}

		public void SendData(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return;
			}
			SendBytesRange(data, 0, data.Length);
		}

		/// <summary>
		/// Clears sendingFile so GetBytesTransferred reports connectionImpl's cursor. Null data or
		/// a zero count is ignored even when not connected; any other call needs state 2 or throws
		/// 1117.
		/// </summary>
		public virtual void SendBytesRange(byte[] data, int offset, int count)
		{
			sendingFile = false;
			if (data == null || count == 0)
			{
				return;
			}
			lock (SyncRoot)
			{
				if (this.connectionState == 2)
				{
					bool timed = iel > 0 && iem == 0;
					if (timed)
					{
						BeginOperation();
					}
					try
					{
						connectionImpl.WriteBuffer(data, offset, count);
						return;
					}
					finally
					{
						if (timed)
						{
							iem = 0;
							if (ier)
							{
								FireEvents();
							}
						}
					}
				}
				throw new MailException(ErrorNotConnectedAction, "Action impossible while not connected.");
			}
		}

		internal void SendChunked(byte[] data, int flags, int chunkSize)
		{
			SendChunkedRange(data, 0, data.Length, flags, chunkSize);
		}

		/// <summary>
		/// Writes data in pieces of at most chunkSize bytes and checks before each piece that the
		/// connection is still up; 10000 bytes with chunkSize 4096 go out as 4096, 4096 and 1808.
		/// </summary>
		internal void SendChunkedRange(byte[] data, int offset, int count, int flags, int chunkSize)
		{
			lock (SyncRoot)
			{
				while (count > 0)
				{
					if (this.connectionState != 2)
					{
						throw new MailException(ErrorNotConnectedAction, "Action impossible while not connected.");
					}
					int length = count > chunkSize ? chunkSize : count;
					connectionImpl.WriteBufferAt(data, offset, length, flags);
					offset += length;
					count -= length;
				}
			}
		}

		internal void SendWithFlags(byte[] data, int flags)
		{
			SendChunkedRange(data, 0, data.Length, flags, PlatformInfo.DefaultBufferSize);
		}

		internal void SendRangeWithFlags(byte[] data, int offset, int count, int flags)
		{
			SendChunkedRange(data, offset, count, flags, PlatformInfo.DefaultBufferSize);
		}

		/// <summary>
		/// 0 unless connected; during SendFile it is the file byte count, otherwise
		/// connectionImpl's cursor.
		/// </summary>
		public int GetBytesTransferred()
		{
			lock (SyncRoot)
			{
				if (this.connectionState != 2)
				{
					return 0;
				}
				if (sendingFile)
				{
					return this.fileBytesSent;
				}
				return connectionImpl.GetCursor();
			}
		}

		public bool IsSslAuthenticated()
		{
			return sslAuthenticated;
		}

		/// <summary>
		/// Stored here and pushed into connectionImpl as its rank; proxy handshakes overwrite that
		/// rank for their fixed-size replies, and RestoreLineSettings puts this value back.
		/// </summary>
		public void SetMaxLineLength(int length)
		{
			lock (SyncRoot)
			{
				this.maxLineLength = length;
				connectionImpl.SetRank(length);
			}
		}

		public int GetMaxLineLength()
		{
			return this.maxLineLength;
		}

		/// <summary>
		/// Changing the size immediately re-delivers buffered data under the new size, unless this
		/// call comes from an event raised by DeliverPendingData itself.
		/// </summary>
		public void SetPendingRecvSize(int size)
		{
			lock (SyncRoot)
			{
				pendingRecvSize = size;
				if (!flushingPending)
				{
					DeliverPendingData(PlatformInfo.EmptyBytes, false);
				}
			}
		}

		public int GetPendingRecvSize()
		{
			return pendingRecvSize;
		}


		public bool GetUseHttpPolicyFileMethod()
		{
			return connectionImpl.GetFlagEight();
		}

		public void SetUseHttpPolicyFileMethod(bool value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetFlagEight(value);
			}
		}

		public void SetLinger(bool value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetFlagNine(value);
			}
		}

		public bool GetLinger()
		{
			return connectionImpl.GetFlagNine();
		}

		public void SetLingerTime(int value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetDepthValue(value);
			}
		}

		public int GetLingerTime()
		{
			return connectionImpl.GetDepthValue();
		}

		public void SetIgnoreResetErrorsFlag(bool value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetFlagTen(value);
			}
		}

		public bool GetIgnoreResetErrors()
		{
			return connectionImpl.GetFlagTen();
		}

		public void SetTcpNoDelay(bool value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetFlagEleven(value);
			}
		}

		public bool GetTcpNoDelay()
		{
			return connectionImpl.GetFlagEleven();
		}

		public void SetTcpKeepAlive(bool value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetFlagTwelve(value);
			}
		}

		public bool GetTcpKeepAlive()
		{
			return connectionImpl.GetFlagTwelve();
		}

		public void SetKeepAliveTime(int value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetWidth(value);
			}
		}

		public int GetKeepAliveTime()
		{
			return connectionImpl.GetWidth();
		}

		public void SetKeepAliveInterval(int value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetHeight(value);
			}
		}

		public int GetKeepAliveInterval()
		{
			return connectionImpl.GetHeight();
		}

		public virtual void SetInBufferSize(int value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetOffset(value);
			}
		}

		public int GetInBufferSize()
		{
			return connectionImpl.GetOffset();
		}

		public virtual void SetOutBufferSize(int value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetLimit(value);
			}
		}

		public int GetOutBufferSize()
		{
			return connectionImpl.GetLimit();
		}

		internal void SetMaxTransferRateLong(long value)
		{
			lock (SyncRoot)
			{
				connectionImpl.SetLongValue(value);
			}
		}

		internal long GetMaxTransferRateLong()
		{
			return connectionImpl.GetLongValue();
		}

		/// <summary>
		/// A positive period turns on connection flag three, the same flag the Blocking option
		/// sets; 0 or less turns it off.
		/// </summary>
		public override void ProcessPeriod(int period)
		{
			base.ProcessPeriod(period);
			connectionImpl.SetFlagThree(period > 0);
		}

		/// <summary>
		/// Returns a User-Agent header line ending in CRLF when firewallSettings.j() gives
		/// non-empty text, otherwise empty text; it is added before the final CRLF of each CONNECT
		/// request.
		/// </summary>
		private string GetUserAgentHeader()
		{
			string userAgent = firewallSettings.j();
			if (!StringUtilities.IsNullOrEmpty(userAgent))
			{
				return "User-Agent: " + userAgent + "\r\n";
			}
			return "";
		}

		/// <summary>
		/// Builds an HTTP/1.0 CONNECT for remoteHost:remotePort with a Basic Proxy-Authorization
		/// header when the FirewallAuthorization value is non-empty. firewallData follows as extra
		/// header bytes and the final CRLF ends the header block, so for a well-formed request
		/// firewallData needs to end each of its lines with CRLF.
		/// </summary>
		private void SendHttpConnect()
		{
			string request = "CONNECT " + this.remoteHost + ":" + this.remotePort + " HTTP/1.0\r\n";
			string authorization = firewallSettings.B();
			if (authorization.Length > 0)
			{
				request = request + "Proxy-Authorization: Basic " + authorization + "\r\n";
			}
			request = request + GetUserAgentHeader();
			SendFirewallBytes(StringUtilities.ToBytes(request.ToString()));
			if (firewallData.Length != 0)
			{
				SendFirewallBytes(firewallData);
			}
			SendFirewallBytes(PlatformInfo.CrLf);
		}

		/// <summary>
		/// Reads the HTTP CONNECT reply. While statusLine is null, bytes collect in headerBuffer
		/// until a line completes, and that line without its trailing carriage return becomes
		/// statusLine. Later, an empty line or one starting with a carriage return ends the
		/// headers; in a status line such as HTTP/1.0 200 OK, index 9 holds the first status digit,
		/// and 2 opens the tunnel.
		/// </summary>
		private void HandleHttpConnectResponse(byte[] data, bool lineComplete)
		{
			int length = data.Length;
			if (statusLine == null)
			{
				if (lineComplete)
				{
					headerBuffer.Append(data, 0, data.Length);
					int end = headerBuffer.CountBytes();
					if (headerBuffer.GetByte(end - 1) == '\r')
					{
						end--;
						length--;
					}
					statusLine = headerBuffer.GetRange(0, end);
				}
				else
				{
					headerBuffer.AppendBytes(data);
				}
			}
			else if (lineComplete)
			{
				if (data.Length == 0 || data[0] == '\r')
				{
					// Any other digit, a status line too short to have index 9, or any other
					// exception raised here is reported as error 118 with the status line decoded
					// using httpErrorEncoding.
					try
					{
						if (statusLine[9] == '2')
						{
							this.OnTunnelEstablished();
						}
						else
						{
							throw new MailException(ErrorFirewall, "Firewall error. " + StringUtilities.GetString(statusLine, httpErrorEncoding) + ".");
						}
					}
					catch (System.Exception )
					{
						throw new MailException(ErrorFirewall, "Firewall error. " + StringUtilities.GetString(statusLine, httpErrorEncoding) + ".");
					}
				}
			}
			// Each chunk is also passed to OnFirewallData, shortened by the carriage return
			// removed from the status line.
			if (length == data.Length)
			{
				OnFirewallData(data);
			}
			else
			{
				OnFirewallData(StringUtilities.CopyRange(data, 0, length));
			}
		}

		/// <summary>
		/// A FirewallType value of 4 uses the NTLM scheme name and any other value uses Negotiate;
		/// OnDataReceived sends types 4 and 5 to the NTLM handler.
		/// </summary>
		private string GetNegotiateScheme()
		{
			if (firewallSettings.k() != 4)
			{
				return "Negotiate";
			}
			return "NTLM";
		}

		private object GetTlsLocalCertificate()
		{
			if (connectionImpl.GetSink() != null)
			{
				return connectionImpl.GetSink().GetLocalCertificate();
			}
			return null;
		}

		/// <summary>
		/// Creates the negotiate authenticator on first use from the current SSPI,
		/// extended-protection and NTLMv2 settings, so later changes to them do not reach an
		/// existing authenticator. The base64 challenge is decoded (SendNtlmConnect passes empty
		/// text for the opening request), the token is built with domainName and the TLS local
		/// certificate, and the result is base64-encoded with line breaks removed so it fits in one
		/// header. Any failure becomes a MailException with code 0.
		/// </summary>
		internal string CreateNtlmResponse(string scheme, string user, string password, string host, string challenge)
		{
			if (negotiateAuth == null)
			{
				negotiateAuth = new qfs(false, useSystemSspi, extendedProtection);
				negotiateAuth.Q(this.GetUseNtlmV2());
				negotiateAuth.E(this.GetSslClientCertificate());
			}
			try
			{
				negotiateAuth.y(noLmResponse);
				byte[] challengeBytes = StringUtilities.DecodeBase64(StringUtilities.ToBytes(challenge));
				byte[] response = negotiateAuth.C(scheme, user, domainName, password, host, challengeBytes, GetTlsLocalCertificate());
				if (response == null)
				{
					return "";
				}
				return StringUtilities.ToText(StringUtilities.EncodeBase64Lines(response)).Replace("\r\n", "");
			}
			catch (System.Exception error)
			{
				throw new MailException(0, MailException.GetMessage(error));
			}
		}

		/// <summary>
		/// Decodes the base64 message, passes it to fm with offset and the result array, and
		/// returns the output re-encoded as base64; returns empty text when no authenticator exists
		/// yet.
		/// </summary>
		internal string UnwrapNtlmMessage(string message, int offset, bool[] result)
		{
			if (negotiateAuth == null)
			{
				return "";
			}
			try
			{
				byte[] messageBytes = StringUtilities.DecodeBase64(StringUtilities.ToBytes(message));
				return StringUtilities.ToText(StringUtilities.EncodeBase64Lines(negotiateAuth.fm(messageBytes, offset, result)));
			}
			catch (System.Exception error)
			{
				throw new MailException(0, MailException.GetMessage(error));
			}
		}

		internal string WrapNtlmMessage(byte[] data, int offset, bool encrypt)
		{
			if (negotiateAuth == null)
			{
				return "";
			}
			try
			{
				return StringUtilities.ToText(StringUtilities.EncodeBase64Lines(negotiateAuth.fI(data, offset, encrypt))).Replace("\r\n", "");
			}
			catch (System.Exception error)
			{
				throw new MailException(0, MailException.GetMessage(error));
			}
		}

		/// <summary>
		/// Unwraps the challenge first, then wraps a message whose first byte is 1, whose bytes 1
		/// to 3 are zero and whose user name starts at byte 4, with encrypt set.
		/// </summary>
		internal string BuildNtlmAuthHeader(string challenge, string user)
		{
			if (negotiateAuth == null)
			{
				return "";
			}
			bool[] result = new bool[1];
			UnwrapNtlmMessage(challenge, 0, result);
			byte[] userBytes = StringUtilities.ToBytes(user);
			byte[] message = new byte[4 + userBytes.Length];
			message[0] = 1;
			ArrayUtil.Copy(userBytes, 0, message, 4, userBytes.Length);
			return this.WrapNtlmMessage(message, 0, true);
		}

		/// <summary>
		/// Handshake bytes go through connectionImpl.SetChecksum because SendBytesRange would
		/// reject them while connectionState is still 1; subclasses can override this path.
		/// </summary>
		protected virtual void SendFirewallBytes(byte[] data)
		{
			connectionImpl.SetChecksum(data);
		}

		/// <summary>
		/// Sends the opening CONNECT with a first Negotiate or NTLM token built from the
		/// FirewallUser and FirewallPassword values, asks the proxy to keep the connection open for
		/// the follow-up request, and sets proxyState 1 to await the challenge.
		/// </summary>
		private void SendNtlmConnect()
		{
			string token = CreateNtlmResponse(GetNegotiateScheme(), firewallSettings.O(), firewallSettings.u(), GetRemoteHost(), "");
			string request = "CONNECT " + this.remoteHost + ":" + this.remotePort + " HTTP/1.0\r\nProxy-Authorization: " + GetNegotiateScheme() + " " + token + "\r\nProxy-Connection: Keep-Alive\r\n" + GetUserAgentHeader() + "\r\n";
			SendFirewallBytes(StringUtilities.ToBytes(request.ToString()));
			if (firewallData.Length != 0)
			{
				SendFirewallBytes(firewallData);
			}
			this.proxyState = 1;
		}

		/// <summary>
		/// Sends an unauthenticated CONNECT so the proxy answers with a challenge; proxyState 1
		/// then waits for the status line.
		/// </summary>
		private void SendDigestConnect()
		{
			string request = "CONNECT " + this.remoteHost + ":" + this.remotePort + " HTTP/1.0\r\nHost: " + this.remoteHost + ":" + this.remotePort + "\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\n" + GetUserAgentHeader() + "\r\n";
			SendFirewallBytes(StringUtilities.ToBytes(request.ToString()));
			if (firewallData.Length != 0)
			{
				SendFirewallBytes(firewallData);
			}
			this.proxyState = 1;
		}

		/// <summary>
		/// Digest proxy handshake by proxyState: 1 reads the status line, 2 reads headers, 7 reads
		/// a chunk size, 3 counts body bytes, 4 sends the authorized CONNECT, 5 reads its status
		/// line, and 6 means the tunnel is open. Input is appended to lineBuffer and, while
		/// connection flag seven is on, handled only once a line is complete; lineBuffer is cleared
		/// after each step.
		/// </summary>
		private void HandleDigestResponse(byte[] data, bool lineComplete)
		{
			lineBuffer.AppendBytes(data);
			if (!lineComplete && connectionImpl.GetFlagSeven())
			{
				return;
			}
			string line = "";
			int firstSpace = 0;
			int secondSpace = 0;
			string statusCode = "";
			string statusText = "";
			string headerName;
			string headerValue;
			switch (this.proxyState)
			{
			case 1:
				line = lineBuffer.GetText();
				firstSpace = line.IndexOf(" ");
				secondSpace = line.IndexOf(" ", firstSpace + 1);
				statusCode = StringHelper.Substring(line, firstSpace + 1, secondSpace);
				statusText = StringHelper.Substring(line, secondSpace + 1);
				{
					int code = System.Int32.Parse(statusCode.Trim());
					switch (code)
					{
					case 401:
						break;
					case 407:
						break;
					default:
						// Besides 401 and 407, a 2xx reply is accepted and opens the tunnel
						// without authentication; anything else closes the connection, raises
						// error 118 and throws it.
						if (statusCode[0] != '2')
						{
							Process(false, false);
							RaiseError(ErrorFirewall, line);
							string message = "Firewall error while attempting digest authentication. Expected 401 or 407 but got: " + code + " " + statusText;
							throw new MailException(ErrorFirewall, message);
						}
						break;
					}
				}
				lineBuffer.Reset();
				// statusCode[0] is the first digit, so 200 restores the saved line settings and
				// opens the tunnel, while 407 goes on to read headers.
				if (statusCode[0] == '2')
				{
					this.proxyState = 6;
					connectionImpl.SetFlagSeven(savedSingleLineMode);
					connectionImpl.SetPayload(savedSendBuffer);
					this.OnTunnelEstablished();
				}
				else
				{
					this.proxyState = 2;
				}
				break;
			case 2:
				line = lineBuffer.GetText();
				// The blank line ends the headers. For a chunked body the next line is a chunk
				// size; otherwise line mode is switched off so the body arrives as raw bytes, and
				// with no body the authorized request is sent at once.
				if (line.Length == 0)
				{
					if (chunked)
					{
						this.proxyState = 7;
						break;
					}
					this.proxyState = 3;
					connectionImpl.SetFlagSeven(false);
					connectionImpl.SetPayload(PlatformInfo.EmptyBytes);
					if (this.contentLength == 0)
					{
						this.proxyState = 4;
						goto case 4;
					}
				}
				headerName = HeaderParser2.ParseName(line);
				headerValue = HeaderParser2.ParseValue(line);
				if (StringHelper.EqualsIgnoreCase(headerName, "Content-Length"))
				{
					this.contentLength = System.Int32.Parse(headerValue.Trim());
					bytesReceived = 0;
					chunked = false;
				}
				else if (StringHelper.EqualsIgnoreCase(headerName, "Proxy-Authenticate"))
				{
					// Only a Digest challenge is parsed; a header with another scheme is skipped.
					if (!headerValue.ToLower().Trim().StartsWith("digest"))
					{
						break;
					}
					digestAuth.ParseChallenge(headerValue);
				}
				else if (StringHelper.EqualsIgnoreCase(headerName, "Transfer-Encoding") && headerValue.Length > 0 && StringHelper.EqualsIgnoreCase(headerValue, "Chunked"))
				{
					chunked = true;
				}
				break;
			case 7:
				try
				{
					this.contentLength = System.Int32.Parse(lineBuffer.GetText().Trim(), System.Globalization.NumberStyles.HexNumber);
					bytesReceived = 0;
					if (this.contentLength == 0)
					{
						connectionImpl.SetFlagSeven(false);
						connectionImpl.SetPayload(PlatformInfo.EmptyBytes);
						this.proxyState = 4;
					}
					else
					{
						this.proxyState = 3;
					}
				}
				catch (System.Exception error)
				{
					throw new MailException(ErrorFirewall, "Failed to parse trunked length: " + MailException.GetMessage(error));
				}
				break;
			case 3:
				{
					// Counts body bytes. Without chunking the step ends once Content-Length bytes
					// have arrived, so with 120 needed and 80 received it keeps waiting. With
					// chunking, 2 more are added while the count is below the chunk size, and once
					// it reaches the size step 7 reads the next chunk size.
					bytesReceived += data.Length;
					if (!chunked && bytesReceived < this.contentLength)
					{
						break;
					}
					if (chunked)
					{
						if (bytesReceived < this.contentLength)
						{
							bytesReceived += 2;
							break;
						}
						this.proxyState = 7;
						break;
					}
					this.proxyState = 4;
				}
				goto case 4;
			case 4:
				// Builds the digest Authorization value from the FirewallUser and FirewallPassword
				// values and the parsed challenge, then sends the second CONNECT; step 5 waits for
				// its status.
				digestAuth.SetCredentials(firewallSettings.O(), firewallSettings.u());
				digestAuth.SetRequest("CONNECT", firewallSettings.g(), PlatformInfo.EmptyBytes);
				string authorization = digestAuth.BuildAuthorizationHeader();
				string request = "CONNECT " + GetRemoteHost() + ":" + GetRemotePort() + " HTTP/1.0\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\nProxy-Authorization: " + authorization + "\r\n" + GetUserAgentHeader() + "\r\n";
				SendFirewallBytes(StringUtilities.ToBytes(request));
				this.proxyState = 5;
				break;
			case 5:
				line = lineBuffer.GetText();
				firstSpace = line.IndexOf(" ");
				secondSpace = line.IndexOf(" ", firstSpace + 1);
				statusCode = StringHelper.Substring(line, firstSpace + 1, secondSpace);
				statusText = StringHelper.Substring(line, secondSpace + 1);
				// A non-2xx answer to the authorized request closes the connection and throws 118;
				// a 2xx answer restores the saved single-line mode and payload and opens the
				// tunnel.
				if (statusCode[0] != '2')
				{
					Process(false, false);
					RaiseError(ErrorFirewall, headerBuffer.GetText());
					string errorMessage = "Firewall error after digest authentication. Expected a status code beginning with 2 but got: " + statusCode + " " + statusText;
					throw new MailException(ErrorFirewall, errorMessage);
				}
				lineBuffer.Reset();
				this.proxyState = 6;
				connectionImpl.SetFlagSeven(savedSingleLineMode);
				connectionImpl.SetPayload(savedSendBuffer);
				this.OnTunnelEstablished();
				break;
			}
			lineBuffer.Reset();
		}

		/// <summary>
		/// NTLM or Negotiate proxy handshake that acts only on complete lines: proxyState 1 reads
		/// the first status, 2 reads headers, 6 reads a chunk size, 3 consumes the body and then
		/// sends the second CONNECT with the response token, 4 reads the final status, and 5 waits
		/// for the blank line ending the final headers before opening the tunnel.
		/// </summary>
		private void HandleNtlmResponse(byte[] data, bool lineComplete)
		{
			lineBuffer.AppendBytes(data);
			if (!lineComplete)
			{
				return;
			}
			string line = "";
			int firstSpace = 0;
			int secondSpace = 0;
			string statusCode = "";
			string statusText = "";
			string headerName;
			string headerValue;
			switch (this.proxyState)
			{
			default:
				return;
			case 1:
				line = lineBuffer.GetText();
				firstSpace = line.IndexOf(" ");
				secondSpace = line.IndexOf(" ", firstSpace + 1);
				statusCode = StringHelper.Substring(line, firstSpace + 1, secondSpace);
				statusText = StringHelper.Substring(line, secondSpace + 1);
				{
					int code = System.Int32.Parse(statusCode.Trim());
					switch (code)
					{
					case 401:
						break;
					case 407:
						break;
					default:
						if (statusCode[0] != '2')
						{
							Process(false, false);
							RaiseError(ErrorFirewall, line);
							string message = "Firewall error while attempting NTLM authentication. Expected 401 or 407 but got: " + code + " " + statusText;
							throw new MailException(ErrorFirewall, message);
						}
						break;
					}
				}
				lineBuffer.Reset();
				// A 2xx first reply skips authentication and goes straight to waiting for the end
				// of the headers.
				this.proxyState = statusCode[0] == '2' ? 5 : 2;
				return;
			case 2:
				line = lineBuffer.GetText();
				headerName = HeaderParser2.ParseName(line);
				headerValue = HeaderParser2.ParseValue(line);
				if (StringHelper.EqualsIgnoreCase(headerName, "Content-Length"))
				{
					this.contentLength = System.Int32.Parse(headerValue.Trim());
					bytesReceived = 0;
				}
				else if (StringHelper.EqualsIgnoreCase(headerName, "Proxy-Authenticate"))
				{
					// Removes the scheme name and the space after it, so with the NTLM scheme a
					// header value NTLM abc123 stores abc123 as the challenge.
					string scheme = GetNegotiateScheme();
					if (headerValue.Length > scheme.Length + 1)
					{
						headerBuffer.SetString(StringHelper.Substring(headerValue, scheme.Length + 1));
					}
				}
				else if (StringHelper.EqualsIgnoreCase(headerName, "Transfer-Encoding") && headerValue.Length > 0 && StringHelper.EqualsIgnoreCase(headerValue, "Chunked"))
				{
					chunked = true;
				}
				// An empty complete line ends the headers; with no body (Content-Length 0 and no
				// chunking) the body step runs at once.
				if (lineComplete && data.Length == 0)
				{
					this.proxyState = chunked ? 6 : 3;
				}
				lineBuffer.Reset();
				if (this.proxyState != 3 || this.contentLength != 0)
				{
					return;
				}
				goto case 3;
			case 3:
				// Each body line counts its bytes plus 2; once contentLength is reached, the
				// challenge in headerBuffer is answered. For a chunked body a positive chunk
				// length returns to reading the next size, and a zero length goes on to send the
				// answer.
				bytesReceived += lineBuffer.CountBytes() + 2;
				lineBuffer.Reset();
				if (bytesReceived < this.contentLength)
				{
					return;
				}
				if (chunked && this.contentLength > 0)
				{
					this.proxyState = 6;
					return;
				}
				string token = CreateNtlmResponse(GetNegotiateScheme(), firewallSettings.O(), firewallSettings.u(), GetRemoteHost(), headerBuffer.GetText());
				string request = "CONNECT " + GetRemoteHost() + ":" + GetRemotePort() + " HTTP/1.0\r\nProxy-Authorization: " + GetNegotiateScheme() + " " + token + "\r\nProxy-Connection: Keep-Alive\r\n" + GetUserAgentHeader() + "\r\n";
				SendFirewallBytes(StringUtilities.ToBytes(request));
				// Body tracking is cleared so the reply to the second request starts from zero.
				chunked = false;
				this.bytesReceived = this.contentLength = 0;
				this.proxyState = 4;
				return;
			case 6:
				if (lineBuffer.CountBytes() > 0)
				{
					this.contentLength = System.Int32.Parse(lineBuffer.GetText().Trim(), System.Globalization.NumberStyles.HexNumber);
					bytesReceived = 0;
					this.proxyState = 3;
				}
				lineBuffer.Reset();
				return;
			case 4:
				line = lineBuffer.GetText();
				firstSpace = line.IndexOf(" ");
				secondSpace = line.IndexOf(" ", firstSpace + 1);
				statusCode = StringHelper.Substring(line, firstSpace + 1, secondSpace);
				statusText = StringHelper.Substring(line, secondSpace + 1);
				if (statusCode[0] != '2')
				{
					Process(false, false);
					RaiseError(ErrorFirewall, headerBuffer.GetText());
					string errorMessage = "Firewall error after NTLM authentication. Expected a status code beginning with 2 but got: " + statusCode + " " + statusText;
					throw new MailException(ErrorFirewall, errorMessage);
				}
				lineBuffer.Reset();
				this.proxyState = 5;
				return;
			case 5:
				lineBuffer.Reset();
				if (lineComplete && data.Length == 0)
				{
					this.OnTunnelEstablished();
				}
				return;
			}
		}

		/// <summary>
		/// Builds a SOCKS4 request: version 4, command 1, the port high byte first, four address
		/// bytes, the FirewallUser name and a terminating zero; for port 8080 bytes 2 and 3 are
		/// 0x1F and 0x90. A target that EncodeAddress does not give as IPv4 is first passed through
		/// PlatformUtils.ReturnAsIs and re-encoded, and if that throws, error 118 is raised.
		/// </summary>
		private void SendSocks4Request()
		{
			byte[] address = EncodeAddress(this.remoteHost);
			if (address[0] != AddressTypeIPv4)
			{
				try
				{
					this.remoteHost = PlatformUtils.ReturnAsIs(this.remoteHost, this.GetUseIPv6());
					address = EncodeAddress(this.remoteHost);
				}
				catch (System.Exception )
				{
					throw new MailException(ErrorFirewall, "Firewall error. Only resolved ip addresses are accepted.");
				}
			}
			byte[] user = StringUtilities.ToBytes(firewallSettings.O());
			byte[] request = new byte[user.Length + 9];
			request[0] = 4;
			request[1] = 1;
			request[2] = (byte) (this.remotePort >> 8);
			request[3] = (byte) (this.remotePort & 0xFF);
			ArrayUtil.Copy(address, 1, request, 4, 4);
			ArrayUtil.Copy(user, 0, request, 8, user.Length);
			request[request.Length - 1] = 0;
			SendFirewallBytes(request);
		}

		/// <summary>
		/// Byte 1 of the reply is the status: 90 opens the tunnel, and other codes throw 118 with
		/// text from Socks4Errors when one exists.
		/// </summary>
		private void HandleSocks4Response(byte[] data, bool lineComplete)
		{
			if (data[1] == Socks4Granted)
			{
				this.OnTunnelEstablished();
			}
			else
			{
				string reason;
				try
				{
					reason = "" + data[1] + ": " + Socks4Errors[data[1] - Socks4Granted];
				}
				catch (System.Exception )
				{
					reason = "" + data[1] + ": <not known>";
				}
				throw new MailException(ErrorFirewall, "Firewall error. " + reason + ".");
			}
		}

		private void SendSocks4aRequest()
		{
			try
			{
				SendSocks4Request();
			}
			catch (MailException error)
			{
				if (error.ErrorCodeValue() == ErrorFirewall)
				{
					byte[] user = StringUtilities.ToBytes(firewallSettings.O());
					byte[] address = EncodeAddress(this.remoteHost);
					int addressLength = address.Length;
					byte[] request = new byte[8 + user.Length + 1 + (addressLength - 2) + 1];
					request[0] = 4;
					request[1] = 1;
					request[2] = (byte) (this.remotePort >> 8);
					request[3] = (byte) (this.remotePort & 0xFF);
					request[4] = request[5] = request[6] = 0;
					request[7] = 1;
					ArrayUtil.Copy(user, 0, request, 8, user.Length);
					request[8 + user.Length] = 0;
					ArrayUtil.Copy(address, 2, request, 9 + user.Length, addressLength - 2);
					request[request.Length - 1] = 0;
					SendFirewallBytes(request);
				}
				else
				{
					throw error;
				}
			}
		}

		/// <summary>
		/// SOCKS5 greeting offering two methods: 0, no authentication, and 2, user name and
		/// password.
		/// </summary>
		private void SendSocks5Greeting()
		{
			byte[] greeting = new byte[4];
			greeting[0] = 5;
			greeting[1] = 2;
			greeting[2] = 0;
			greeting[3] = 2;
			SendFirewallBytes(greeting);
		}

		/// <summary>
		/// User name and password subnegotiation: version 1, then each value preceded by its
		/// one-byte length.
		/// </summary>
		private void SendSocks5Credentials()
		{
			byte[] user = StringUtilities.ToBytes(firewallSettings.O());
			byte[] password = StringUtilities.ToBytes(firewallSettings.u());
			byte[] request = new byte[3 + user.Length + password.Length];
			request[0] = 1;
			request[1] = (byte) user.Length;
			ArrayUtil.Copy(user, 0, request, 2, user.Length);
			request[2 + user.Length] = (byte) password.Length;
			ArrayUtil.Copy(password, 0, request, 3 + user.Length, password.Length);
			SendFirewallBytes(request);
		}

		private byte[] EncodeAddress(string host)
		{
			PathTokenizer tokens = new PathTokenizer(host, ".");
			byte[] address = new byte[5];
			address[0] = AddressTypeIPv4;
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
					address[index++] = (byte) System.Int32.Parse(tokens.NextToken().Trim());
				}
				catch (System.FormatException )
				{
					index = 6;
				}
			}
			if (index == 1 || index == 6)
			{
				byte length = (byte) host.Length;
				address = new byte[length + 2];
				address[0] = AddressTypeDomain;
				address[1] = length;
				ArrayUtil.Copy(StringUtilities.ToBytes(host), 0, address, 2, length);
			}
			return address;
		}

		/// <summary>
		/// Clears socksBoundAddress and sets the rank to 5, the bytes of a SOCKS5 reply up to its
		/// first address byte. In listener mode the local and remote addresses are cleared and a
		/// bind request is sent; otherwise a connect request.
		/// </summary>
		private void SendSocks5Command()
		{
			socksBoundAddress = null;
			connectionImpl.SetRank(5);
			if (firewallListener)
			{
				localHostName = "";
				this.localPortNumber = 0;
				this.remoteHost = "";
				this.remotePort = 0;
				SendSocks5Bind();
			}
			else
			{
				this.SendSocks5Connect();
			}
		}

		/// <summary>
		/// SOCKS5 connect: version 5, command 1, reserved 0, the encoded address and then the port,
		/// high byte first.
		/// </summary>
		private void SendSocks5Connect()
		{
			byte[] address = EncodeAddress(this.remoteHost);
			int length = address.Length;
			byte[] request = new byte[length + 5];
			request[0] = 5;
			request[1] = 1;
			request[2] = 0;
			ArrayUtil.Copy(address, 0, request, 3, length);
			request[3 + length] = (byte) (this.remotePort >> 8);
			request[4 + length] = (byte) (this.remotePort & 0xFF);
			SendFirewallBytes(request);
		}

		/// <summary>
		/// SOCKS5 bind with an empty domain address and port 0.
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
			SendFirewallBytes(request);
		}

		/// <summary>
		/// Receives the address type and the first address byte of a SOCKS5 reply and sets how many
		/// more bytes to read: IPv4 needs 3 address bytes plus 2 port bytes (5), a domain its
		/// length plus 2, and type 4 needs 15 plus 2 (17). In listener mode the text so far is kept
		/// in socksBoundAddress; step 4 reads the rest.
		/// </summary>
		private void BeginSocks5Address(byte addressType, byte firstByte)
		{
			int readSize;
			string prefix;
			switch (addressType)
			{
			case AddressTypeIPv4:
				prefix = "" + (firstByte & 0xFF) + ".";
				readSize = 5;
				break;
			case AddressTypeDomain:
				prefix = "";
				readSize = (byte) (firstByte + 2);
				break;
			case 4:
				prefix = StringUtilities.ByteToHex(firstByte) + ":";
				readSize = 17;
				break;
			default:
				throw new MailException(ErrorFirewall, "Firewall error. " + StringUtilities.ToText(statusLine) + ".");
			}
			if (firewallListener)
			{
				socksBoundAddress = prefix;
			}
			this.proxyState = 4;
			connectionImpl.SetRank(readSize);
		}

		private void ReadSocks5Address(byte[] data)
		{
			if (socksBoundAddress == null)
			{
				this.OnTunnelEstablished();
				return;
			}
			int port;
			try
			{
				int offset;
				if (socksBoundAddress.EndsWith("."))
				{
					offset = 3;
					socksBoundAddress = socksBoundAddress + (data[0] & 0xFF) + "." + (data[1] & 0xFF) + "." + (data[2] & 0xFF);
				}
				else if (socksBoundAddress.Length == 0)
				{
					offset = data.Length - 2;
					socksBoundAddress = StringUtilities.GetString(data, 0, offset);
				}
				else
				{
					offset = 0;
					for (; offset < 15; offset++)
					{
						socksBoundAddress = socksBoundAddress + StringUtilities.ByteToHex(data[offset]);
						if (offset < 14)
						{
							socksBoundAddress = socksBoundAddress + ":";
						}
					}
				}
				port = (data[offset] & 0xFF) << 8 | (data[offset + 1] & 0xFF);
			}
			catch (System.Exception )
			{
				throw new MailException(ErrorFirewall, "Firewall error. " + StringUtilities.ToText(statusLine) + ".");
			}
			if (localHostName.Length == 0)
			{
				localHostName = socksBoundAddress;
				this.localPortNumber = port;
				this.proxyState = 3;
			}
			else
			{
				this.remoteHost = socksBoundAddress;
				this.remotePort = port;
				this.OnTunnelEstablished();
			}
			socksBoundAddress = null;
		}

		/// <summary>
		/// SOCKS5 reply handling by proxyState: 1 reads the chosen method (2 sends credentials, 0
		/// goes on, anything else fails), 2 reads the credential result, 3 reads the command reply
		/// header, and 4 reads the address that follows.
		/// </summary>
		private void HandleSocks5Response(byte[] data, bool lineComplete)
		{
			switch (this.proxyState)
			{
			default:
				return;
			case 1:
				if (data[1] == 2)
				{
					this.proxyState = 2;
					SendSocks5Credentials();
				}
				else if (data[1] == 0)
				{
					this.proxyState = 3;
					SendSocks5Command();
				}
				else if (data[1] == 255)
				{
					this.proxyState = 0;
					throw new MailException(ErrorFirewall, "Firewall error. Authentication method not accepted by server.");
				}
				else
				{
					throw new MailException(ErrorFirewall, "Firewall error. Authentication method not accepted by server.");
				}
				return;
			case 2:
				if (data[1] == 0)
				{
					this.proxyState = 3;
					SendSocks5Command();
				}
				else
				{
					throw new MailException(ErrorFirewall, "Firewall error. User " + firewallSettings.O() + " not accepted.");
				}
				return;
			case 3:
                if (data[1] == 0)
                {
                    BeginSocks5Address(data[3], data[4]);
                }
                else
                {
                    string reason;
                    try
                    {
                        reason = "" + data[1] + ": " + Socks5Errors[(int)data[1]];
                    }
                    catch (System.Exception)
                    {
                        reason = "" + data[1] + ": Unassigned";
                    }
                    throw new MailException(ErrorFirewall, "Firewall error." + reason + ".");
                }
                return;
            case 4:
				this.ReadSocks5Address(data);
				return;
			}
		}

		/// <summary>
		/// Puts back the send payload, line length and single-line mode from the fields, undoing
		/// what a proxy handshake changed in connectionImpl.
		/// </summary>
		private void RestoreLineSettings()
		{
			connectionImpl.SetPayload(sendBuffer);
			connectionImpl.SetRank(this.maxLineLength);
			connectionImpl.SetFlagSeven(singleLineMode);
		}

		/// <summary>
		/// Called once the socket to the proxy or target is open, or with the error if that failed.
		/// Without a proxy handshake the tunnel counts as open at once. Otherwise single-line mode
		/// and payload are saved, line mode is turned off and the request for the FirewallType
		/// value is sent: a line-feed payload for type 1, single-line mode for 8, 4 and 5, and
		/// fixed reads of 8 or 2 bytes for the SOCKS types. A failure records the error, drops to
		/// state 0 in blocking mode and stops the connection.
		/// </summary>
		internal void OnProxyConnected(MailException error)
		{
			if (error != null)
			{
				RaiseLogMessage("Remote host disconnected.", error);
				this.t(error);
				OnConnected(error);
			}
			else
			{
				Q();
				No();
				try
				{
					if (firewallSettings == null || firewallSettings.k() == 0 || !firewallSettings.s())
					{
						this.OnTunnelEstablished();
					}
					else
					{
						savedSingleLineMode = connectionImpl.GetFlagSeven();
						savedSendBuffer = connectionImpl.GetPayload();
						connectionImpl.SetFlagSeven(false);
						switch (firewallSettings.k())
						{
						case 1:
							connectionImpl.SetPayload(PlatformInfo.LineFeed);
							headerBuffer.Reset();
							statusLine = null;
							SendHttpConnect();
							break;
						case 8:
							connectionImpl.SetFlagSeven(true);
							headerBuffer.Reset();
							statusLine = null;
							digestAuth.ClearSession();
							this.SendDigestConnect();
							break;
						case 4:
						case 5:
							connectionImpl.SetFlagSeven(true);
							headerBuffer.Reset();
							statusLine = null;
							this.SendNtlmConnect();
							break;
						case 2:
							connectionImpl.SetPayload(PlatformInfo.EmptyBytes);
							connectionImpl.SetRank(8);
							SendSocks4Request();
							break;
						case 6:
							connectionImpl.SetPayload(PlatformInfo.EmptyBytes);
							connectionImpl.SetRank(8);
							SendSocks4aRequest();
							break;
						case 3:
							this.proxyState = 1;
							connectionImpl.SetPayload(PlatformInfo.EmptyBytes);
							connectionImpl.SetRank(2);
							this.SendSocks5Greeting();
							break;
						}
					}
				}
				catch (MailException failure)
				{
					this.t(failure);
					if (connectMode == 1)
					{
						this.connectionState = 0;
					}
					try
					{
						connectionImpl.SetFlagPair(false, false);
					}
					catch (MailException )
					{
					}
				}
			}
		}

		/// <summary>
		/// Entry point for received bytes, which are dropped while an error is stored. While
		/// connected they first complete a waiting ReceiveResponse or else go to outputStream, and
		/// are then raised to the sink directly or regrouped by DeliverPendingData. Before that
		/// they belong to the proxy handshake or, without one, are held back until the state
		/// reaches 2.
		/// </summary>
		internal void OnDataReceived(byte[] data, bool lineComplete)
		{
			if (((PlatformInfo) this).pendingMailError != null)
			{
				return;
			}
			if (this.connectionState == 2)
			{
				if (responseText == null)
				{
					lineBuffer.AppendBytes(data);
					if (lineComplete || (responseLength > 0 && lineBuffer.CountBytes() >= responseLength))
					{
						if (responseEncoding == null)
						{
							responseText = lineBuffer.GetText();
						}
						else
						{
							responseText = StringUtilities.GetString(lineBuffer.ToArray(), responseEncoding);
						}
						lineBuffer.Reset();
						this.SetSendEnabled(false);
					}
				}
				else
				{
					try
					{
						if (outputStream != null)
						{
							outputStream.WriteBytes(data);
						}
					}
					catch (System.Exception error)
					{
						this.t(error);
					}
				}
				if (pendingRecvSize > 0)
				{
					DeliverPendingData(data, lineComplete);
				}
				else
				{
					RaiseDataReceived(data, lineComplete);
				}
				return;
			}
			try
			{
				if (firewallSettings == null || firewallSettings.k() == 0 || !firewallSettings.s())
				{
					// Waits in 100 ms slices for the connection to complete and then re-enters
					// with the same data; it gives up when connectionImpl's socket object changes
					// or the state becomes 3.
					object socket = connectionImpl.GetObjectValue();
					while (socket == connectionImpl.GetObjectValue() && this.connectionState != 3)
					{
						PlatformUtils.WaitWithTimeout(SyncRoot, 100);
						if (this.connectionState == 2)
						{
							OnDataReceived(data, lineComplete);
							break;
						}
					}
				}
				else
				{
					// Apart from the HTTP CONNECT handler, which passes on trimmed data itself,
					// each handshake reply is first offered to OnFirewallData.
					if (firewallSettings.k() != 1)
					{
						OnFirewallData(data);
					}
					switch (firewallSettings.k())
					{
					case 1:
						HandleHttpConnectResponse(data, lineComplete);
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
			catch (MailException failure)
			{
				this.t(failure);
				if (connectMode == 1)
				{
					this.connectionState = 0;
				}
				try
				{
					connectionImpl.SetFlagPair(false, false);
				}
				catch (MailException )
				{
				}
			}
		}

		/// <summary>
		/// Hook for subclasses to see raw proxy handshake bytes; does nothing here.
		/// </summary>
		protected virtual void OnFirewallData(byte[] data)
		{
		}

		/// <summary>
		/// Called when the connection fails or ends: records the error, calls Nt(), and reports a
		/// failed connect (the stored error or a 32000 error) when the state was 1, or a disconnect
		/// when it was 2 or 3.
		/// </summary>
		internal void OnConnectFailed(MailException error)
		{
			if (error != null)
			{
				this.t(error);
			}
			this.Nt();
			this.sslState = 0;
			if (this.connectionState == 1)
			{
				OnConnected(((PlatformInfo) this).pendingMailError == null ? new MailException(ErrorGeneral, "Could not establish connection.") : ((PlatformInfo) this).pendingMailError);
			}
			else if (this.connectionState != 0)
			{
				OnDisconnected(((PlatformInfo) this).pendingMailError);
			}
			if (firewallSettings != null)
			{
				firewallSettings.Rt(false);
			}
		}

		internal void OnSocketError(MailException error)
		{
			if (this.connectionState == 2)
			{
				base.L(error);
			}
		}

		/// <summary>
		/// Raises ReadyToSend once connected, or, when sslStartMode is 1, only once sslState has
		/// reached 3.
		/// </summary>
		internal void CheckSslAutoStart()
		{
			bool ready = this.connectionState == 2;
			if (sslStartMode == 1)
			{
				ready = this.sslState == 3;
			}
			if (ready)
			{
				this.RaiseReady();
			}
		}

		internal void ResetSslAuthenticated()
		{
			sslAuthenticated = false;
		}

		/// <summary>
		/// Builds a TlsConnection2 from the current TLS settings, passing maxTransferRate as the DH
		/// key size, and installs it as connectionImpl's sink; a stored session of another type is
		/// dropped. With a positive timeout in seconds it pumps ProcessTimeout until sslState
		/// reaches 3 or connectionState changes, so 20 sets a deadline 20000 ms ahead. If the
		/// connection closed meanwhile, the TLS connection's last exception or a 32000 error is
		/// thrown. With timeout 0 it returns without waiting, and the result is always true.
		/// </summary>
		private bool NegotiateSsl(int timeout)
		{
			lock (SyncRoot)
			{
				bool internalProvider = B();
				try
				{
					negotiatingSsl = true;
					TlsProtocolBase connection = null;
					connection = new TlsConnection2(sslClientMode, this.GetSslSecurityFlags());
					((TlsConnection2) connection).p(tls12SignatureAlgorithms);
					((TlsConnection2) connection).H(tls13SignatureAlgorithms);
					((TlsConnection2) connection).j(tls13DheGroups);
					((TlsConnection2) connection).x(alpnExtension);
					((TlsConnection2) connection).SetAllowWeakKeys(allowWeakDhKeys);
					((TlsConnection2) connection).SetDhKeySize(this.maxTransferRate);
					((TlsConnection2) connection).F(caCertFilePaths);
					if (sslSession != null && !(sslSession is TlsSession))
					{
						sslSession = null;
					}
					connection.SetConnectionEvents(this);
					connection.SetLocalCertificate(sslClientCertificate);
					connection.SetRequireClientCert(this.GetRequireClientCert());
					connection.SetSession(sslSession);
					connection.SetSessionStore(sessionStore);
					connection.SetProtocolFlags(this.sslEnabledProtocols);
					// The TLS server name is the remote host in client mode and the local host
					// otherwise.
					connection.SetServerName(sslClientMode ? GetRemoteHost() : GetLocalHost());
					connection.SetAllowResumption(reuseSslSession);
					connection.SetRequestCertificate(internalProvider ? includeCertChainInternal : includeCertChainPlatform);
					connection.SetCipherFilter(this.SslCipherList);
					connection.SetAllowRenegotiation(this.sslRenegotiation);
					connectionImpl.SetSink(connection);
					if (timeout > 0)
					{
						long deadline = Clock.CurrentTimeMillis() + timeout * 1000;
						int startState = this.connectionState;
						while (this.sslState != 3 && this.connectionState == startState)
						{
							ProcessTimeout((int) (deadline - Clock.CurrentTimeMillis()));
						}
						if (this.connectionState == 0)
						{
							TlsConnection2 tls = (TlsConnection2) connection;
							if (tls.lastException != null)
							{
								throw tls.lastException;
							}
							throw new MailException(ErrorGeneral, "Remote host disconnected during SSL negotiation.");
						}
						negotiatedProtocol = ((TlsConnection2) connection).M();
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
		/// Logs completion, adding a firewall line when a proxy handshake was used, and continues
		/// with CompleteConnect.
		/// </summary>
		private void OnTunnelEstablished()
		{
			Q();
			if (firewallSettings != null && firewallSettings.k() != 0 && firewallSettings.s())
			{
				RaiseLogMessage("Firewall connection complete.", null);
			}
			RaiseLogMessage("Remote host connection complete.", null);
			this.CompleteConnect();
		}

		/// <summary>
		/// Final connect step. Sending is paused and a timeout chosen: ConnectionTimeout when set,
		/// else iel when iem is nonzero, else 20. sslMode 1 negotiates now; 2 with sslState 1 moves
		/// to 2, sets a CRLF payload and returns to wait, with sslState 2 negotiates, and otherwise
		/// connects without TLS; 3 skips TLS. On success line settings are restored, the connection
		/// reported, sending resumed as configured and waiters woken; any exception stops the
		/// connection.
		/// </summary>
		private void CompleteConnect()
		{
			try
			{
				connectionImpl.SetFlagEighteen(false);
				bool completed = true;
				int timeout = iem != 0 ? iel : 20;
				if (GetConnectionTimeout() > 0)
				{
					timeout = GetConnectionTimeout();
				}
				switch (this.sslMode)
				{
				case 1:
					completed = NegotiateSsl(timeout);
					break;
				case 2:
					switch (this.sslState)
					{
					case 1:
						this.sslState = 2;
						connectionImpl.SetPayload(PlatformInfo.CrLf);
						connectionImpl.SetFlagEighteen(true);
						return;
					case 2:
						completed = NegotiateSsl(timeout);
						break;
					}
					break;
				case 3:
					break;
				}
				if (completed)
				{
					this.RestoreLineSettings();
					OnConnected(null);
					connectionImpl.SetFlagEighteen(sendEnabled);
					PlatformUtils.PulseAllWaiters(SyncRoot);
				}
			}
			catch (System.Exception error)
			{
				this.t(error);
				OnConnected(base.k());
				try
				{
					connectionImpl.SetFlagPair(false, false);
				}
				catch (MailException )
				{
				}
			}
		}

		/// <summary>
		/// Wakes threads waiting on SyncRoot and polls every 20 ms until the event queue is idle or
		/// an error is stored; callers that queued an event use it to block until the iep thread
		/// has raised it.
		/// </summary>
		internal void WaitForEventQueue()
		{
			PlatformUtils.PulseAllWaiters(SyncRoot);
			while (((PlatformInfo) this).pendingMailError == null && !pendingEvents.IsIdle())
			{
				PlatformUtils.WaitWithTimeout(SyncRoot, 20);
			}
		}

		/// <summary>
		/// Appends data and raises it in pieces of pendingRecvSize bytes with lineComplete false;
		/// with size 4 and 10 buffered bytes, two 4-byte events go out and 2 bytes wait. With size
		/// 0 everything buffered goes out in one event carrying lineComplete. The flag blocks
		/// re-entry from SetPendingRecvSize.
		/// </summary>
		private void DeliverPendingData(byte[] data, bool lineComplete)
		{
			flushingPending = true;
			try
			{
				if (data != null && data.Length != 0)
				{
					pendingData.AppendBytes(data);
				}
				while (pendingData.CountBytes() >= pendingRecvSize && pendingData.CountBytes() > 0)
				{
					if (pendingRecvSize > 0)
					{
						byte[] chunk = pendingData.GetRange(0, pendingRecvSize);
						pendingData = pendingData.DropRange(0, pendingRecvSize);
						RaiseDataReceived(chunk, false);
					}
					else
					{
						data = pendingData.ToArray();
						pendingData.Reset();
						RaiseDataReceived(data, lineComplete);
					}
				}
			}
			finally
			{
				flushingPending = false;
			}
		}

		/// <summary>
		/// Closes the connection, ignoring errors, and then calls H() on the base class, both under
		/// the lock.
		/// </summary>
		public override void Dispose7()
		{
			lock (SyncRoot)
			{
				try
				{
					Process(false, false);
				}
				catch (MailException )
				{
				}
				((ArchiveEntryBase) this).H();
			}
		}

		internal void RaiseStatusMessage(string message)
		{
			RaiseStatus(message);
		}

		public virtual void OnSslModeChanged()
		{
		}

		/// <summary>
		/// Status text is queued for the iep thread when called from another thread; otherwise it
		/// goes straight to statusSink.
		/// </summary>
		public virtual void RaiseStatus(string message)
		{
			if (iep != null && PlatformUtils.GetCurrentThread() != iep)
			{
				pendingEvents.ScheduleLabel(message);
				this.WaitForEventQueue();
			}
			else if (statusSink != null)
			{
				statusSink.RaiseStatus(message);
			}
		}

		internal void RaiseCertificateValidation(byte[] certificateData, string subject, string issuer, string status, bool[] accept)
		{
			ValidateCertificate(certificateData, subject, issuer, status, accept);
		}

		/// <summary>
		/// Sets accept[0] for a received certificate. AcceptAnyServerCert accepts outright;
		/// otherwise the names of sslCertificate and then sslServerCertificate are compared byte
		/// for byte with the received names, where a stored * accepts anything and empty names are
		/// skipped. The received certificate is kept as peerCertificate, and statusSink is called
		/// last with the same array, so it can still change accept[0].
		/// </summary>
		public virtual void ValidateCertificate(byte[] certificateData, string subject, string issuer, string status, bool[] accept)
		{
			if (iep != null && PlatformUtils.GetCurrentThread() != iep)
			{
				pendingEvents.ScheduleFile(certificateData, subject, issuer, status, accept);
				this.WaitForEventQueue();
			}
			else
			{
				Certificate2 trusted = this.GetSslCertificate();
				Certificate2 received = new Certificate2(certificateData);
				if (acceptAnyServerCert)
				{
					accept[0] = true;
				}
				else if (trusted != null)
				{
					byte[] expected = trusted.GetNames();
					if (!accept[0] && expected.Length != 0)
					{
						if (StringUtilities.AreEqual(expected, wildcardBytes))
						{
							accept[0] = true;
						}
						else
						{
							accept[0] = StringUtilities.AreEqual(expected, received.GetNames());
						}
					}
				}
				if (!accept[0] && sslServerCertificate != null)
				{
					byte[] expected = sslServerCertificate.GetNames();
					if (expected.Length != 0)
					{
						if (StringUtilities.AreEqual(expected, wildcardBytes))
						{
							accept[0] = true;
						}
						else
						{
							accept[0] = StringUtilities.AreEqual(expected, received.GetNames());
						}
					}
				}
				this.peerCertificate = received;
				if (statusSink != null)
				{
					statusSink.ValidateCertificate(certificateData, subject, issuer, status, accept);
				}
			}
		}

		/// <summary>
		/// On success logs the handshake and records the TLS session; a new, different session
		/// replaces disposableSession after the old one is disposed. On failure the error is
		/// recorded and the connection closed. The connect result is reported when connected or
		/// failed, and sslState 3 ends the wait in NegotiateSsl.
		/// </summary>
		internal void OnSslHandshakeComplete(MailException error)
		{
			if (iep != null && PlatformUtils.GetCurrentThread() != iep)
			{
				pendingEvents.ScheduleAbort(error);
				this.WaitForEventQueue();
			}
			else
			{
				if (error == null)
				{
					RaiseLogMessage("SSL handshake complete.", ((PlatformInfo) this).pendingMailError);
					if (connectionImpl.GetSink() != null)
					{
						object session = connectionImpl.GetSink().GetSession();
						if (session != null && !session.Equals(sslSession))
						{
							if (disposableSession is System.IDisposable)
							{
								((System.IDisposable) disposableSession).Dispose();
							}
							disposableSession = session;
						}
						sslSession = session;
					}
				}
				else
				{
					this.t(error);
					RaiseLogMessage("SSL connection broken.", ((PlatformInfo) this).pendingMailError);
					try
					{
						Process(false, false);
					}
					catch (MailException )
					{
					}
				}
				if (this.connectionState == 2 || error != null)
				{
					OnConnected(error);
				}
				this.sslState = 3;
			}
		}

		internal void ResetSslAwaiting()
		{
			this.sslState = 0;
		}

		/// <summary>
		/// Queued for the iep thread when needed; otherwise logs the outcome and finishes through
		/// CompleteSslHandshake.
		/// </summary>
		internal void OnSslError(MailException error, object first, object second)
		{
			if (iep != null && PlatformUtils.GetCurrentThread() != iep)
			{
				pendingEvents.ScheduleRespond(error, first, second);
				this.WaitForEventQueue();
			}
			else
			{
				if (error != null)
				{
					this.t(error);
					RaiseLogMessage("SSL connection broken.", ((PlatformInfo) this).pendingMailError);
				}
				else
				{
					RaiseLogMessage("SSL handshake complete.", ((PlatformInfo) this).pendingMailError);
				}
				CompleteSslHandshake(error, first, second, false);
			}
		}

		/// <summary>
		/// Same as OnSslError but runs on the calling thread without queueing.
		/// </summary>
		internal void OnSslSuccess(MailException error, object first, object second)
		{
			if (error != null)
			{
				this.t(error);
				RaiseLogMessage("SSL connection broken.", ((PlatformInfo) this).pendingMailError);
			}
			else
			{
				RaiseLogMessage("SSL handshake complete.", ((PlatformInfo) this).pendingMailError);
			}
			CompleteSslHandshake(error, first, second, true);
		}

		/// <summary>
		/// With no stored error, turns on connection flag seventeen and commits; with an error,
		/// closes the connection. Then reports the connect result when connected or failed and
		/// marks the handshake done with sslState 3.
		/// </summary>
		internal void CompleteSslHandshake(MailException error, object first, object second, bool direct)
		{
			if (((PlatformInfo) this).pendingMailError == null)
			{
				connectionImpl.SetFlagSeventeen(true);
				connectionImpl.Commit();
			}
			else
			{
				try
				{
					Process(false, false);
				}
				catch (MailException )
				{
				}
			}
			if (((PlatformInfo) this).pendingMailError == null)
			{
				connectionImpl.SetFlagSeventeen(true);
				connectionImpl.Commit();
			}
			else
			{
				try
				{
					Process(false, false);
				}
				catch (MailException )
				{
				}
			}
			if (this.connectionState == 2 || error != null)
			{
				OnConnected(error);
			}
			this.sslState = 3;
		}

		/// <summary>
		/// Marks the TLS side as authenticated and raises ReadyToSend.
		/// </summary>
		private void RaiseReady()
		{
			sslAuthenticated = true;
			this.RaiseReadyToSend();
		}

		/// <summary>
		/// Queues for the iep thread only when the hf13FireConnectionStatusFromMainThread option is
		/// on; a null error is logged with code 0 and OK.
		/// </summary>
		public void RaiseLogMessage(string message, MailException error)
		{
			if (fireFromMainThread && iep != null && PlatformUtils.GetCurrentThread() != iep)
			{
				pendingEvents.ScheduleSend(message, error);
				this.WaitForEventQueue();
			}
			else
			if (error == null)
			{
				RaiseLogEvent(message, 0, "OK", "");
			}
			else
			{
				RaiseLogEvent(message, error.ErrorCodeValue(), error.GetDescription(), "");
			}
		}

		/// <summary>
		/// Sets the state from the result, 2 on success and 0 on failure, calls Rt with whether it
		/// is now connected, and raises Connected; after a proxy handshake a success also raises
		/// ReadyToSend.
		/// </summary>
		public void OnConnected(MailException error)
		{
			if (iep != null && PlatformUtils.GetCurrentThread() != iep)
			{
				pendingEvents.ScheduleOpen(error);
				this.WaitForEventQueue();
			}
			else
			{
				this.connectionState = error == null ? 2 : 0;
				if (firewallSettings != null)
				{
					firewallSettings.Rt(this.connectionState == 2);
				}
				if (error != null)
				{
					RaiseConnected(error.ErrorCodeValue(), error.GetDescription());
				}
				else
				{
					RaiseConnected(0, "OK");
					if (firewallSettings != null && firewallSettings.k() != 0 && firewallSettings.s())
					{
						this.RaiseReady();
					}
				}
			}
		}

		/// <summary>
		/// Marks the connection closed (state 0, sslState 0), logs the disconnect and raises
		/// Disconnected, with code 0 and OK when there is no error.
		/// </summary>
		public void OnDisconnected(MailException error)
		{
			if (iep != null && PlatformUtils.GetCurrentThread() != iep)
			{
				pendingEvents.ScheduleFinish(error);
				this.WaitForEventQueue();
			}
			else
			{
				this.sslState = 0;
				this.connectionState = 0;
				if (firewallSettings != null)
				{
					firewallSettings.Rt(false);
				}
				RaiseLogMessage("Remote host disconnected.", error);
				if (error != null)
				{
					RaiseDisconnected(error.ErrorCodeValue(), error.GetDescription());
				}
				else
				{
					RaiseDisconnected(0, "OK");
				}
			}
		}

		/// <summary>
		/// Each Raise method forwards to eventSink and does nothing when no sink is set; they are
		/// virtual so subclasses can replace them.
		/// </summary>
		public virtual void RaiseConnected(int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.c(code, description);
			}
		}

		public virtual void RaiseLogEvent(string message, int code, string description, string detail)
		{
			if (eventSink != null)
			{
				eventSink.w(message, code, description);
			}
		}

		public virtual void RaiseDataReceived(byte[] data, bool lineComplete)
		{
			if (eventSink != null)
			{
				eventSink.T(data, lineComplete);
			}
		}

		public virtual void RaiseReserved(int code, byte[] data)
		{
		}

		public override void RaiseError(int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.U(code, description);
			}
		}

		public virtual void RaiseReadyToSend()
		{
			if (eventSink != null)
			{
				eventSink.b();
			}
		}

		public virtual void RaiseDisconnected(int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.m(code, description);
			}
		}

	}
}
