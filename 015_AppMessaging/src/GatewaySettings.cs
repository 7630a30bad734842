/*
 * Wraps one SmppSession behind paired methods, where the same name reads with no argument and
 * writes with one, and relays the session's events to an optional FrameListener. The constructor
 * builds the session with this object as both callback arguments and gives it starting values.
 * Apart from SetEventSink and the On* relays, each public member reads or writes session, its
 * ChannelHost view, or an object one of those returns: the proxy object, the client, server and CA
 * certificate objects, or the recipient list. Setters and actions turn a CodedException into an
 * AdapterException; getters without a try let whatever they throw pass unchanged. The *Name
 * methods convert integer codes to and from upper-case names and reject anything outside their
 * tables.
 */
using System;

namespace App.Messaging {
	/// <summary>
	/// Implements SmppSessionListener and IClientEvents, which is what lets the constructor pass
	/// this instance to new SmppSession for both arguments; IDisposable lets callers release that
	/// session with a using block.
	/// </summary>
	internal class GatewaySettings : SmppSessionListener,IClientEvents,IDisposable {
		/// <summary>
		/// Proxy type codes 0 to 3. ProxyTypeName() turns them into NONE, TUNNEL, SOCKS4 and
		/// SOCKS5, and ProxyTypeName(String) turns those names back into codes. Any other stored
		/// code makes ProxyTypeName() throw AdapterException.
		/// </summary>
		public const int ProxyNone = 0;
		public const int ProxyTunnel = 1;
		public const int ProxySocks4 = 2;
		public const int ProxySocks5 = 3;

		/// <summary>
		/// Protocol codes. ProtocolTypeName() names only these two, so a stored 2 comes back as an
		/// AdapterException wrapping "The Enum value '2' is invalid."
		/// </summary>
		public const int ProtocolSmpp = 0;
		public const int ProtocolCimd2 = 1;

		/// <summary>
		/// Service codes 0 to 7, used by ServiceType and its name pair. The constructor starts the
		/// session on ServiceDefault.
		/// </summary>
		public const int ServiceDefault = 0;
		public const int ServiceCmt = 1;
		public const int ServiceCpt = 2;
		public const int ServiceVmn = 3;
		public const int ServiceVma = 4;
		public const int ServiceWap = 5;
		public const int ServiceUssd = 6;
		public const int ServiceCbs = 7;

		/// <summary>
		/// SMPP version codes count down as the version number goes up: VersionSmpp50 is 0 and
		/// VersionSmpp33 is 2, so a larger code never means a newer version. The constructor starts
		/// on VersionSmpp34.
		/// </summary>
		public const int VersionSmpp50 = 0;
		public const int VersionSmpp34 = 1;
		public const int VersionSmpp33 = 2;

		/// <summary>
		/// Priority codes rise with urgency, from PriorityLow at 0 to PriorityUrgent at 3. The
		/// constructor starts on PriorityNormal.
		/// </summary>
		public const int PriorityLow = 0;
		public const int PriorityNormal = 1;
		public const int PriorityHigh = 2;
		public const int PriorityUrgent = 3;

		/// <summary>
		/// The one wrapped session. It is assigned only in the constructor and set to null only in
		/// Dispose, so every getter and setter acts on the same instance. If new SmppSession itself
		/// throws CodedException, the constructor swallows it and this field stays null.
		/// </summary>
		private SmppSession session;
		/// <summary>
		/// Receiver for relayed events. It may be null, because the parameterless constructor
		/// passes null; while it is null, each On* method does nothing.
		/// </summary>
		private FrameListener listener;

		/// <summary>
		/// Creates a wrapper with no listener. Events are dropped until SetEventSink supplies one.
		/// </summary>
		public GatewaySettings() : this(null) {
		}

		/// <summary>
		/// Stores the listener before the session is built, then primes the session inside a single
		/// try block.
		/// </summary>
		public GatewaySettings(FrameListener listener) {
			this.listener = listener;
			// The try covers session creation and every starting value below. A CodedException
			// from any of them is swallowed, so construction still returns, but the remaining
			// starting values are skipped. If new SmppSession was the call that failed, session
			// stays null and later calls throw NullReferenceException.
			try {
				// This instance fills both arguments. The On* methods at the end of the class are
				// where it passes events on to listener.
				session = new SmppSession(this,this);
				// Each starting value from here to the end of the try uses the same session call
				// as a public setter further down. SetSourceAddress is used by Host, SetPriority
				// by MessagePriority, SetPassword by SystemId, SetProtocolMode by ProtocolType,
				// SetDestinationAddress by Password, SetLocalAddress by SystemType and
				// SetServiceType by ServiceType. Changing a starting value here therefore has the
				// same effect as calling that setter right after construction.
				session.SetSourceAddress("");
				session.SetPriority(PriorityNormal);
				session.SetPassword("");
				session.SetProtocolMode(ProtocolSmpp);
				session.SetDestinationAddress("");
				session.SetLocalAddress("");
				session.SetServiceType(ServiceDefault);
				// Port(int) forwards to SetPort3, so this is the starting value that Port(int)
				// replaces.
				session.SetPort3(0x00000ad7);
				// AddressRange(String) forwards to this same g call with the caller's string.
				session.g("");
				// SmppVersion(int) forwards to this same i call, so this line has the same effect
				// as SmppVersionName("VERSION_34").
				session.i(VersionSmpp34);
				// TlsMode(int) also forwards to SetPort, and TlsModeName(String) maps NONE to 3,
				// so this is the call TlsModeName("NONE") makes.
				session.SetPort(3);
				// Label(String) forwards to SetSystemType, so this empty string is what Label
				// replaces.
				session.SetSystemType("");
				// Timeout(int) forwards to OnLock, so 60 is the starting value that Timeout(int)
				// replaces.
				session.OnLock(60);
				// StatusText(String) forwards to this same A call.
				session.A("");
			}
			catch (CodedException) {
			}
		}

		/// <summary>
		/// The null check makes a second Dispose do nothing. After Dispose, every member that
		/// dereferences session throws NullReferenceException. SetEventSink and the On* relays do
		/// not touch session and keep working.
		/// </summary>
		public void Dispose() {
			if (session != null) {
				session.Dispose();
				session = null;
			}
		}

		/// <summary>
		/// Replaces the event receiver at any time. Passing null turns relaying off. The session
		/// itself is not touched.
		/// </summary>
		public void SetEventSink(FrameListener listener) {
			this.listener = listener;
		}

		/// <summary>
		/// The cast selects ChannelHost's GetSourceAddress, which returns bool. Without the cast,
		/// session.GetSourceAddress() returns the string that GatewayId uses, so removing the cast
		/// would call a different member.
		/// </summary>
		public bool IsEnabled() {
			return ((ChannelHost)session).GetSourceAddress();
		}

		/// <summary>
		/// Passes null to session.Um. ResetPrivateKey passes a newly built ProxySettings2 instead,
		/// so callers choose between no object and a fresh one.
		/// </summary>
		public void ClearPrivateKey() {
			try {
				session.Um(null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Like ClearPrivateKey, this wraps any CodedException from session.Um as AdapterException.
		/// </summary>
		public void ResetPrivateKey() {
			try {
				session.Um(new ProxySettings2());
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Every Proxy* member goes through the object returned by
		/// ((ChannelHost)session).GetSourceNpi(). That object is fetched again on each call;
		/// nothing in this class keeps a reference to it.
		/// </summary>
		public bool ProxyEnabled() {
			return ((ChannelHost)session).GetSourceNpi().E();
		}

		/// <summary>
		/// Same name as the getter; this bool overload writes. Like every setter here, it turns a
		/// CodedException into AdapterException.
		/// </summary>
		public void ProxyEnabled(bool value) {
			try {
				((ChannelHost)session).GetSourceNpi().w(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Returns the raw code. ProxyTypeName() turns it into text.
		/// </summary>
		public int ProxyType() {
			return ((ChannelHost)session).GetSourceNpi().i();
		}

		/// <summary>
		/// The code is read inside the try, so the CodedException from the default case is caught
		/// just below and leaves as AdapterException. Example: a stored 2 returns "SOCKS4", while a
		/// stored 9 raises AdapterException wrapping "The Enum value '9' is invalid."
		/// </summary>
		public String ProxyTypeName() {
			try {
				int code = ProxyType();
				switch (code) {
					case ProxyNone: {
						return "NONE";
					}
					case ProxyTunnel: {
						return "TUNNEL";
					}
					case ProxySocks4: {
						return "SOCKS4";
					}
					case ProxySocks5: {
						return "SOCKS5";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// This method does no range check of its own and forwards any int. The name methods
		/// understand only 0 to 3.
		/// </summary>
		public void ProxyType(int value) {
			try {
				((ChannelHost)session).GetSourceNpi().p(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The value is upper-cased before matching, so "socks5" and "Socks5" both call
		/// ProxyType(ProxySocks5). Null is rejected before ToUpper runs. Null and unknown names
		/// throw CodedException, which is caught below and rethrown as AdapterException.
		/// </summary>
		public void ProxyTypeName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "NONE": {
						this.ProxyType(ProxyNone);
						break;
					}
					case "TUNNEL": {
						this.ProxyType(ProxyTunnel);
						break;
					}
					case "SOCKS4": {
						this.ProxyType(ProxySocks4);
						break;
					}
					case "SOCKS5": {
						this.ProxyType(ProxySocks5);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// ProxyHost, ProxyUserName, ProxyPort and ProxyPassword share one shape. The getter
		/// returns the proxy object's value as it is, and the setter forwards the value and wraps
		/// any CodedException.
		/// </summary>
		public String ProxyHost() {
			return ((ChannelHost)session).GetSourceNpi().j();
		}

		public void ProxyHost(String value) {
			try {
				((ChannelHost)session).GetSourceNpi().B(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ProxyUserName() {
			return ((ChannelHost)session).GetSourceNpi().Q();
		}

		public void ProxyUserName(String value) {
			try {
				((ChannelHost)session).GetSourceNpi().F(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int ProxyPort() {
			return ((ChannelHost)session).GetSourceNpi().O();
		}

		public void ProxyPort(int value) {
			try {
				((ChannelHost)session).GetSourceNpi().c(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ProxyPassword() {
			return ((ChannelHost)session).GetSourceNpi().N();
		}

		public void ProxyPassword(String value) {
			try {
				((ChannelHost)session).GetSourceNpi().E(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public bool IsSessionOpen() {
			return session.GetIgnoreExtraChars();
		}

		/// <summary>
		/// SessionInfo and SessionName(String) work as a pair on session's LocalHost accessors.
		/// Only the setter wraps exceptions.
		/// </summary>
		public String SessionInfo() {
			return session.GetLocalHost();
		}

		public void SessionName(String value) {
			try {
				session.SetLocalHost(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Reads the string form of session.GetSourceAddress(). Host(String) writes through
		/// SetSourceAddress, and the constructor primes that setter with an empty string.
		/// </summary>
		public String GatewayId() {
			return session.GetSourceAddress();
		}

		public void Host(String value) {
			try {
				session.SetSourceAddress(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Read-only; this class has no matching setter.
		/// </summary>
		public String SessionToken() {
			return session.GetLastResponse();
		}

		/// <summary>
		/// Returns the raw code. MessagePriorityName() gives the text form.
		/// </summary>
		public int MessagePriority() {
			return session.GetPriority();
		}

		/// <summary>
		/// Example: a stored 3 returns "MESSAGE_PRIORITY_URGENT". Any value outside 0 to 3 raises
		/// AdapterException from the default case.
		/// </summary>
		public String MessagePriorityName() {
			try {
				int code = MessagePriority();
				switch (code) {
					case PriorityLow: {
						return "MESSAGE_PRIORITY_LOW";
					}
					case PriorityNormal: {
						return "MESSAGE_PRIORITY_NORMAL";
					}
					case PriorityHigh: {
						return "MESSAGE_PRIORITY_HIGH";
					}
					case PriorityUrgent: {
						return "MESSAGE_PRIORITY_URGENT";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Forwards any int without checking it. The constructor's SetPriority(PriorityNormal) is
		/// the same call.
		/// </summary>
		public void MessagePriority(int value) {
			try {
				session.SetPriority(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Upper-cases the input, so "message_priority_high" selects PriorityHigh. The full
		/// prefixed name is required: "HIGH" alone falls to the default case and throws.
		/// </summary>
		public void MessagePriorityName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "MESSAGE_PRIORITY_LOW": {
						this.MessagePriority(PriorityLow);
						break;
					}
					case "MESSAGE_PRIORITY_NORMAL": {
						this.MessagePriority(PriorityNormal);
						break;
					}
					case "MESSAGE_PRIORITY_HIGH": {
						this.MessagePriority(PriorityHigh);
						break;
					}
					case "MESSAGE_PRIORITY_URGENT": {
						this.MessagePriority(PriorityUrgent);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String SystemId() {
			return session.GetDestinationStream();
		}

		public void SystemId(String value) {
			try {
				session.SetPassword(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The ProtocolType pair reads and writes session's ProtocolMode. It starts at ProtocolSmpp
		/// from the constructor.
		/// </summary>
		public int ProtocolType() {
			return session.GetProtocolMode();
		}

		/// <summary>
		/// Only 0 and 1 have names. Example: 1 returns "CIMD2"; anything else becomes
		/// AdapterException.
		/// </summary>
		public String ProtocolTypeName() {
			try {
				int code = ProtocolType();
				switch (code) {
					case ProtocolSmpp: {
						return "SMPP";
					}
					case ProtocolCimd2: {
						return "CIMD2";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void ProtocolType(int value) {
			try {
				session.SetProtocolMode(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Matching ignores case, so "cimd2" sets ProtocolCimd2. The null check comes first, so a
		/// null never reaches ToUpper and cannot escape as an unwrapped NullReferenceException.
		/// </summary>
		public void ProtocolTypeName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "SMPP": {
						this.ProtocolType(ProtocolSmpp);
						break;
					}
					case "CIMD2": {
						this.ProtocolType(ProtocolCimd2);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Endpoint members index straight into session.GetRecipients(). Only the two endpoint
		/// setters catch CodedException; the others let any exception from the list pass unchanged.
		/// </summary>
		public void RemoveEndpoint(int index) {
			session.GetRecipients().RemoveAt(index);
		}

		public void ClearEndpoints() {
			session.GetRecipients().Clear();
		}

		/// <summary>
		/// Each overload appends a new LoginCredentials, built with no arguments, a host, or a host
		/// and port. Nothing here checks for an existing entry with the same host.
		/// </summary>
		public void AddEndpoint() {
			session.GetRecipients().Add(new LoginCredentials());
		}

		public void AddEndpoint(String host) {
			session.GetRecipients().Add(new LoginCredentials(host));
		}

		public void AddEndpoint(String host, int port) {
			session.GetRecipients().Add(new LoginCredentials(host, port));
		}

		public int EndpointCount() {
			return session.GetRecipients().Count();
		}

		/// <summary>
		/// The list's items are cast to LoginCredentials on each access. The host is that entry's
		/// Name.
		/// </summary>
		public String EndpointHost(int index) {
			return ((LoginCredentials)session.GetRecipients()[index]).GetName();
		}

		public void EndpointHost(int index, String value) {
			try {
				((LoginCredentials)session.GetRecipients()[index]).SetName(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The port value is that entry's AccessLevel, read here and written by EndpointPort(int,
		/// int).
		/// </summary>
		public int EndpointPort(int index) {
			return ((LoginCredentials)session.GetRecipients()[index]).GetAccessLevel();
		}

		public void EndpointPort(int index, int value) {
			try {
				((LoginCredentials)session.GetRecipients()[index]).SetAccessLevel(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The Password pair uses session's DestinationAddress accessors, which the constructor
		/// primes with an empty string. Without the ChannelHost cast this returns a string; the
		/// CaCertificate* members use the cast and get a certificate object instead.
		/// </summary>
		public String Password() {
			return session.GetDestinationAddress();
		}

		public void Password(String value) {
			try {
				session.SetDestinationAddress(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The SystemType pair uses session's LocalAddress accessors, which the constructor primes
		/// with an empty string.
		/// </summary>
		public String SystemType() {
			return session.GetLocalAddress();
		}

		public void SystemType(string value) {
			try {
				session.SetLocalAddress(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Raw service code, named by ServiceTypeName().
		/// </summary>
		public int ServiceType() {
			return session.GetServiceType();
		}

		/// <summary>
		/// Example: 5 returns "SERVICE_WAP". Codes below 0 or above 7 throw AdapterException.
		/// </summary>
		public String ServiceTypeName() {
			try {
				int code = ServiceType();
				switch (code) {
					case ServiceDefault: {
						return "SERVICE_DEFAULT";
					}
					case ServiceCmt: {
						return "SERVICE_CMT";
					}
					case ServiceCpt: {
						return "SERVICE_CPT";
					}
					case ServiceVmn: {
						return "SERVICE_VMN";
					}
					case ServiceVma: {
						return "SERVICE_VMA";
					}
					case ServiceWap: {
						return "SERVICE_WAP";
					}
					case ServiceUssd: {
						return "SERVICE_USSD";
					}
					case ServiceCbs: {
						return "SERVICE_CBS";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void ServiceType(int value) {
			try {
				session.SetServiceType(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Names need the SERVICE_ prefix. The upper-cased input is compared with eight names, one
		/// for each code 0 to 7.
		/// </summary>
		public void ServiceTypeName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "SERVICE_DEFAULT": {
						this.ServiceType(ServiceDefault);
						break;
					}
					case "SERVICE_CMT": {
						this.ServiceType(ServiceCmt);
						break;
					}
					case "SERVICE_CPT": {
						this.ServiceType(ServiceCpt);
						break;
					}
					case "SERVICE_VMN": {
						this.ServiceType(ServiceVmn);
						break;
					}
					case "SERVICE_VMA": {
						this.ServiceType(ServiceVma);
						break;
					}
					case "SERVICE_WAP": {
						this.ServiceType(ServiceWap);
						break;
					}
					case "SERVICE_USSD": {
						this.ServiceType(ServiceUssd);
						break;
					}
					case "SERVICE_CBS": {
						this.ServiceType(ServiceCbs);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int Port() {
			return session.GetParseFlags();
		}

		public void Port(int value) {
			try {
				session.SetPort3(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String AddressRange() {
			return session.GetPort();
		}

		public void AddressRange(String value) {
			try {
				session.g(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Raw version code from session.GetLevel(). See the constants for the reversed numbering.
		/// </summary>
		public int SmppVersion() {
			return session.GetLevel();
		}

		/// <summary>
		/// Example: 1 returns "VERSION_34", and 0 returns "VERSION_50".
		/// </summary>
		public String SmppVersionName() {
			try {
				int code = SmppVersion();
				switch (code) {
					case VersionSmpp50: {
						return "VERSION_50";
					}
					case VersionSmpp34: {
						return "VERSION_34";
					}
					case VersionSmpp33: {
						return "VERSION_33";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SmppVersion(int value) {
			try {
				session.i(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Accepts VERSION_50, VERSION_34 and VERSION_33 in any case, and calls SmppVersion(int)
		/// with the matching constant.
		/// </summary>
		public void SmppVersionName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "VERSION_50": {
						SmppVersion(VersionSmpp50);
						break;
					}
					case "VERSION_34": {
						SmppVersion(VersionSmpp34);
						break;
					}
					case "VERSION_33": {
						SmppVersion(VersionSmpp33);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Signing certificate: Clear passes null, Reset passes a newly built CertificateHolder,
		/// and each Set overload builds a CertificateHolder from its arguments. All of them hand
		/// the result to session.ms.
		/// </summary>
		public void ClearSigningCertificate() {
			try {
				session.ms(null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void ResetSigningCertificate() {
			try {
				session.ms(new CertificateHolder());
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetSigningCertificate(String certificate) {
			try {
				session.ms(new CertificateHolder(certificate));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Clone gives the holder its own array, so changing the caller's array afterwards does not
		/// change what was set. A null array stays null instead of throwing.
		/// </summary>
		public void SetSigningCertificate(byte[] certificate) {
			try {
				session.ms(new CertificateHolder(certificate != null ? (byte[])certificate.Clone() : null));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// storeType, store, storePassword and subject go to CertificateHolder as given; this
		/// method checks none of them.
		/// </summary>
		public void SetSigningCertificate(int storeType,String store,String storePassword,String subject) {
			try {
				session.ms(new CertificateHolder(storeType,store,storePassword,subject));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetSigningCertificate(int storeType,String store,String storePassword,String subject,String configuration) {
			try {
				session.ms(new CertificateHolder(storeType,store,storePassword,subject,configuration));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Only the byte array is cloned. .NET strings are immutable, so the string arguments need
		/// no copy.
		/// </summary>
		public void SetSigningCertificate(int storeType,String store,String storePassword,byte[] encoded) {
			try {
				session.ms(new CertificateHolder(storeType,store,storePassword,encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetSigningCertificate(int storeType,byte[] storeBytes,String storePassword,String subject) {
			try {
				session.ms(new CertificateHolder(storeType,storeBytes != null ? (byte[])storeBytes.Clone() : null,storePassword,subject));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetSigningCertificate(int storeType,byte[] storeBytes,String storePassword,String subject,String configuration) {
			try {
				session.ms(new CertificateHolder(storeType,storeBytes != null ? (byte[])storeBytes.Clone() : null,storePassword,subject,configuration));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Both arrays are cloned separately, and each clone is null-checked on its own.
		/// </summary>
		public void SetSigningCertificate(int storeType,byte[] storeBytes,String storePassword,byte[] encoded) {
			try {
				session.ms(new CertificateHolder(storeType,storeBytes != null ? (byte[])storeBytes.Clone() : null,storePassword,encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Client certificate members act on the object from
		/// ((ChannelHost)session).GetSystemType(). Without the cast, session.GetSystemType()
		/// returns the string that ConfigurationName uses.
		/// </summary>
		public String ClientCertificateNotBefore() {
			return ((ChannelHost)session).GetSystemType().GetNotBefore();
		}

		public byte[] ClientCertificateDataBytes() {
			return ((ChannelHost)session).GetSystemType().GetEncoded();
		}

		/// <summary>
		/// Clones the input, as SetSigningCertificate(byte[]) does, so the caller can reuse its
		/// array; null is passed through unchanged.
		/// </summary>
		public void SetClientCertificateData(byte[] value) {
			try {
				((ChannelHost)session).GetSystemType().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// offset and length are handed to StringUtil2.CopyRange unchecked, so range errors come from
		/// there.
		/// </summary>
		public void SetClientCertificateData(byte[] value, int offset, int length) {
			try {
				((ChannelHost)session).GetSystemType().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The string is turned into bytes by StringUtil2.GetLatin1Bytes before it is stored. The
		/// three SetClientCertificateData overloads differ only in how they produce the bytes.
		/// </summary>
		public void SetClientCertificateData(String value) {
			try {
				((ChannelHost)session).GetSystemType().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ClientCertificateNotAfter() {
			return ((ChannelHost)session).GetSystemType().GetNotAfter();
		}

		public String ClientCertificateEnhancedKeyUsage() {
			return ((ChannelHost)session).GetSystemType().GetEnhancedKeyUsage();
		}

		public void SetClientCertificateEnhancedKeyUsage(String value) {
			try {
				((ChannelHost)session).GetSystemType().SetEnhancedKeyUsage(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ClientCertificateMd5Fingerprint() {
			return ((ChannelHost)session).GetSystemType().GetMd5Fingerprint();
		}

		public String ClientCertificateIssuerName() {
			return ((ChannelHost)session).GetSystemType().GetIssuerName();
		}

		public String ClientCertificateThumbprint() {
			return ((ChannelHost)session).GetSystemType().GetEncodedPrimary();
		}

		public bool ClientCertificateHasPrivateKey() {
			return ((ChannelHost)session).GetSystemType().HasPrivateKey();
		}

		public String ClientCertificateFriendlyName() {
			return ((ChannelHost)session).GetSystemType().GetKeyAlgorithmText();
		}

		public String ClientCertificateLocation() {
			return ((ChannelHost)session).GetSystemType().GetPemPrimary();
		}

		public String ClientCertificateKeyAlgorithm() {
			return ((ChannelHost)session).GetSystemType().GetKeyAlgorithmName();
		}

		public void SetClientCertificateKeyAlgorithm(String value) {
			try {
				((ChannelHost)session).GetSystemType().SetKeyAlgorithm(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int ClientCertificateSize() {
			return ((ChannelHost)session).GetSystemType().GetKeySize();
		}

		public String ClientCertificateSerialNumber() {
			return ((ChannelHost)session).GetSystemType().GetSerialNumberHex();
		}

		public String ClientCertificateSignatureAlgorithm() {
			return ((ChannelHost)session).GetSystemType().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns what the certificate object gives back; this method makes no copy, unlike the
		/// setters.
		/// </summary>
		public byte[] ClientCertificateHash() {
			return ((ChannelHost)session).GetSystemType().GetStoreBytes();
		}

		/// <summary>
		/// The byte, byte-range and Latin-1 string overloads follow the same pattern as
		/// SetClientCertificateData.
		/// </summary>
		public void SetClientCertificateHash(byte[] value) {
			try {
				((ChannelHost)session).GetSystemType().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// offset and length go to StringUtil2.CopyRange unchecked, as in the matching
		/// SetClientCertificateData overload.
		/// </summary>
		public void SetClientCertificateHash(byte[] value, int offset, int length) {
			try {
				((ChannelHost)session).GetSystemType().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetClientCertificateHash(String value) {
			try {
				((ChannelHost)session).GetSystemType().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ClientCertificateName() {
			return ((ChannelHost)session).GetSystemType().GetPassword();
		}

		public void SetClientCertificateName(String value) {
			try {
				((ChannelHost)session).GetSystemType().SetPassword(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int ClientCertificateKeyStoreType() {
			return ((ChannelHost)session).GetSystemType().GetStoreType();
		}

		/// <summary>
		/// Maps store type codes 0 to 19 to names; for example, 3 returns "PFXBLOB". The same table
		/// appears in ServerCertificateKeyStoreTypeName, CaCertificateKeyStoreTypeName and the
		/// three matching Set...Name methods, so a new code must be added in all six.
		/// </summary>
		public String ClientCertificateKeyStoreTypeName() {
			try {
				int code = ClientCertificateKeyStoreType();
				switch (code) {
					case 0: {
						return "USER";
					}
					case 1: {
						return "MACHINE";
					}
					case 2: {
						return "PFXFILE";
					}
					case 3: {
						return "PFXBLOB";
					}
					case 4: {
						return "JKSFILE";
					}
					case 5: {
						return "JKSBLOB";
					}
					case 6: {
						return "PEMKEY_FILE";
					}
					case 7: {
						return "PEMKEY_BLOB";
					}
					case 8: {
						return "PUBLIC_KEY_FILE";
					}
					case 9: {
						return "PUBLIC_KEY_BLOB";
					}
					case 10: {
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11: {
						return "P7BFILE";
					}
					case 12: {
						return "P7BBLOB";
					}
					case 13: {
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14: {
						return "PPKFILE";
					}
					case 15: {
						return "PPKBLOB";
					}
					case 16: {
						return "XMLFILE";
					}
					case 17: {
						return "XMLBLOB";
					}
					case 18: {
						return "JWKFILE";
					}
					case 19: {
						return "JWKBLOB";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Forwards the raw code; this method does no range check of its own.
		/// </summary>
		public void SetClientCertificateKeyStoreType(int value) {
			try {
				((ChannelHost)session).GetSystemType().SetStoreType(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Reverses the table above. The input is upper-cased, so "pfxfile" selects 2 and "JwkBlob"
		/// selects 19.
		/// </summary>
		public void SetClientCertificateKeyStoreTypeName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "USER": {
						this.SetClientCertificateKeyStoreType(0);
						break;
					}
					case "MACHINE": {
						this.SetClientCertificateKeyStoreType(1);
						break;
					}
					case "PFXFILE": {
						this.SetClientCertificateKeyStoreType(2);
						break;
					}
					case "PFXBLOB": {
						this.SetClientCertificateKeyStoreType(3);
						break;
					}
					case "JKSFILE": {
						this.SetClientCertificateKeyStoreType(4);
						break;
					}
					case "JKSBLOB": {
						this.SetClientCertificateKeyStoreType(5);
						break;
					}
					case "PEMKEY_FILE": {
						this.SetClientCertificateKeyStoreType(6);
						break;
					}
					case "PEMKEY_BLOB": {
						this.SetClientCertificateKeyStoreType(7);
						break;
					}
					case "PUBLIC_KEY_FILE": {
						this.SetClientCertificateKeyStoreType(8);
						break;
					}
					case "PUBLIC_KEY_BLOB": {
						this.SetClientCertificateKeyStoreType(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB": {
						this.SetClientCertificateKeyStoreType(10);
						break;
					}
					case "P7BFILE": {
						this.SetClientCertificateKeyStoreType(11);
						break;
					}
					case "P7BBLOB": {
						this.SetClientCertificateKeyStoreType(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE": {
						this.SetClientCertificateKeyStoreType(13);
						break;
					}
					case "PPKFILE": {
						this.SetClientCertificateKeyStoreType(14);
						break;
					}
					case "PPKBLOB": {
						this.SetClientCertificateKeyStoreType(15);
						break;
					}
					case "XMLFILE": {
						this.SetClientCertificateKeyStoreType(16);
						break;
					}
					case "XMLBLOB": {
						this.SetClientCertificateKeyStoreType(17);
						break;
					}
					case "JWKFILE": {
						this.SetClientCertificateKeyStoreType(18);
						break;
					}
					case "JWKBLOB": {
						this.SetClientCertificateKeyStoreType(19);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ClientCertificatePath() {
			return ((ChannelHost)session).GetSystemType().GetSubjectName();
		}

		public void SetClientCertificatePath(String value) {
			try {
				((ChannelHost)session).GetSystemType().SetAlias(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ClientCertificateDnsNames() {
			return ((ChannelHost)session).GetSystemType().GetDnsNames();
		}

		public String ClientCertificateThumbprintMD5() {
			return ((ChannelHost)session).GetSystemType().GetThumbprintMD5();
		}

		public String ClientCertificateThumbprintSHA1() {
			return ((ChannelHost)session).GetSystemType().GetThumbprintSHA1();
		}

		public String ClientCertificateThumbprintSHA256() {
			return ((ChannelHost)session).GetSystemType().GetThumbprintSHA256();
		}

		public String ClientCertificateKeyUsage() {
			return ((ChannelHost)session).GetSystemType().GetKeyUsageText();
		}

		public void SetClientCertificateKeyUsage(String value) {
			try {
				((ChannelHost)session).GetSystemType().SetKeyUsageText(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int ClientCertificateKeyUsageFlags() {
			return ((ChannelHost)session).GetSystemType().GetKeyUsageBits();
		}

		public void SetClientCertificateKeyUsageFlags(int value) {
			try {
				((ChannelHost)session).GetSystemType().SetKeyUsageBits(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ClientCertificateCertificateVersion() {
			return ((ChannelHost)session).GetSystemType().GetCertificateVersion();
		}

		/// <summary>
		/// Encryption certificate members follow the signing pattern but pass to session.XJ instead
		/// of session.ms. Clear passes null, and Reset passes a newly built CertificateHolder.
		/// </summary>
		public void ClearEncryptionCertificate() {
			try {
				session.XJ(null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void ResetEncryptionCertificate() {
			try {
				session.XJ(new CertificateHolder());
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetEncryptionCertificate(String certificate) {
			try {
				session.XJ(new CertificateHolder(certificate));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Uses the same null-checked cloning as the signing overload, so later changes to the
		/// caller's array are not seen.
		/// </summary>
		public void SetEncryptionCertificate(byte[] certificate) {
			try {
				session.XJ(new CertificateHolder(certificate != null ? (byte[])certificate.Clone() : null));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetEncryptionCertificate(int storeType,String store,String storePassword,String subject) {
			try {
				session.XJ(new CertificateHolder(storeType,store,storePassword,subject));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetEncryptionCertificate(int storeType,String store,String storePassword,String subject,String configuration) {
			try {
				session.XJ(new CertificateHolder(storeType,store,storePassword,subject,configuration));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetEncryptionCertificate(int storeType,String store,String storePassword,byte[] encoded) {
			try {
				session.XJ(new CertificateHolder(storeType,store,storePassword,encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetEncryptionCertificate(int storeType,byte[] storeBytes,String storePassword,String subject) {
			try {
				session.XJ(new CertificateHolder(storeType,storeBytes != null ? (byte[])storeBytes.Clone() : null,storePassword,subject));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetEncryptionCertificate(int storeType,byte[] storeBytes,String storePassword,String subject,String configuration) {
			try {
				session.XJ(new CertificateHolder(storeType,storeBytes != null ? (byte[])storeBytes.Clone() : null,storePassword,subject,configuration));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetEncryptionCertificate(int storeType,byte[] storeBytes,String storePassword,byte[] encoded) {
			try {
				session.XJ(new CertificateHolder(storeType,storeBytes != null ? (byte[])storeBytes.Clone() : null,storePassword,encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Server certificate members call session.qa() on every access and use the object it
		/// returns. No cast is needed here, unlike the client and CA groups.
		/// </summary>
		public String ServerCertificateNotBefore() {
			return session.qa().GetNotBefore();
		}

		public byte[] ServerCertificateDataBytes() {
			return session.qa().GetEncoded();
		}

		/// <summary>
		/// Clones before storing, as the client certificate setters do; null is passed through.
		/// </summary>
		public void SetServerCertificateData(byte[] value) {
			try {
				session.qa().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetServerCertificateData(byte[] value, int offset, int length) {
			try {
				session.qa().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetServerCertificateData(String value) {
			try {
				session.qa().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ServerCertificateNotAfter() {
			return session.qa().GetNotAfter();
		}

		public String ServerCertificateEnhancedKeyUsage() {
			return session.qa().GetEnhancedKeyUsage();
		}

		public void SetServerCertificateEnhancedKeyUsage(String value) {
			try {
				session.qa().SetEnhancedKeyUsage(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ServerCertificateMd5Fingerprint() {
			return session.qa().GetMd5Fingerprint();
		}

		public String ServerCertificateIssuerName() {
			return session.qa().GetIssuerName();
		}

		public String ServerCertificateThumbprint() {
			return session.qa().GetEncodedPrimary();
		}

		public bool ServerCertificateHasPrivateKey() {
			return session.qa().HasPrivateKey();
		}

		public String ServerCertificateFriendlyName() {
			return session.qa().GetKeyAlgorithmText();
		}

		public String ServerCertificateLocation() {
			return session.qa().GetPemPrimary();
		}

		public String ServerCertificateKeyAlgorithm() {
			return session.qa().GetKeyAlgorithmName();
		}

		public void SetServerCertificateKeyAlgorithm(String value) {
			try {
				session.qa().SetKeyAlgorithm(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int ServerCertificateSize() {
			return session.qa().GetKeySize();
		}

		public String ServerCertificateSerialNumber() {
			return session.qa().GetKeyParams();
		}

		public String ServerCertificateSignatureAlgorithm() {
			return session.qa().GetSignatureAlgorithm();
		}

		public byte[] ServerCertificateHash() {
			return session.qa().GetStoreBytes();
		}

		public void SetServerCertificateHash(byte[] value) {
			try {
				session.qa().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetServerCertificateHash(byte[] value, int offset, int length) {
			try {
				session.qa().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetServerCertificateHash(String value) {
			try {
				session.qa().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ServerCertificateName() {
			return session.qa().GetPassword();
		}

		public void SetServerCertificateName(String value) {
			try {
				session.qa().SetPassword(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int ServerCertificateKeyStoreType() {
			return session.qa().GetStoreType();
		}

		/// <summary>
		/// Same 0 to 19 table as the client and CA versions. Example: 19 returns "JWKBLOB".
		/// </summary>
		public String ServerCertificateKeyStoreTypeName() {
			try {
				int code = ServerCertificateKeyStoreType();
				switch (code) {
					case 0: {
						return "USER";
					}
					case 1: {
						return "MACHINE";
					}
					case 2: {
						return "PFXFILE";
					}
					case 3: {
						return "PFXBLOB";
					}
					case 4: {
						return "JKSFILE";
					}
					case 5: {
						return "JKSBLOB";
					}
					case 6: {
						return "PEMKEY_FILE";
					}
					case 7: {
						return "PEMKEY_BLOB";
					}
					case 8: {
						return "PUBLIC_KEY_FILE";
					}
					case 9: {
						return "PUBLIC_KEY_BLOB";
					}
					case 10: {
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11: {
						return "P7BFILE";
					}
					case 12: {
						return "P7BBLOB";
					}
					case 13: {
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14: {
						return "PPKFILE";
					}
					case 15: {
						return "PPKBLOB";
					}
					case 16: {
						return "XMLFILE";
					}
					case 17: {
						return "XMLBLOB";
					}
					case 18: {
						return "JWKFILE";
					}
					case 19: {
						return "JWKBLOB";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetServerCertificateKeyStoreType(int value) {
			try {
				session.qa().SetStoreType(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Upper-cased lookup; for example, "jksfile" gives 4. Null and unknown names end as
		/// AdapterException.
		/// </summary>
		public void SetServerCertificateKeyStoreTypeName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "USER": {
						this.SetServerCertificateKeyStoreType(0);
						break;
					}
					case "MACHINE": {
						this.SetServerCertificateKeyStoreType(1);
						break;
					}
					case "PFXFILE": {
						this.SetServerCertificateKeyStoreType(2);
						break;
					}
					case "PFXBLOB": {
						this.SetServerCertificateKeyStoreType(3);
						break;
					}
					case "JKSFILE": {
						this.SetServerCertificateKeyStoreType(4);
						break;
					}
					case "JKSBLOB": {
						this.SetServerCertificateKeyStoreType(5);
						break;
					}
					case "PEMKEY_FILE": {
						this.SetServerCertificateKeyStoreType(6);
						break;
					}
					case "PEMKEY_BLOB": {
						this.SetServerCertificateKeyStoreType(7);
						break;
					}
					case "PUBLIC_KEY_FILE": {
						this.SetServerCertificateKeyStoreType(8);
						break;
					}
					case "PUBLIC_KEY_BLOB": {
						this.SetServerCertificateKeyStoreType(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB": {
						this.SetServerCertificateKeyStoreType(10);
						break;
					}
					case "P7BFILE": {
						this.SetServerCertificateKeyStoreType(11);
						break;
					}
					case "P7BBLOB": {
						this.SetServerCertificateKeyStoreType(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE": {
						this.SetServerCertificateKeyStoreType(13);
						break;
					}
					case "PPKFILE": {
						this.SetServerCertificateKeyStoreType(14);
						break;
					}
					case "PPKBLOB": {
						this.SetServerCertificateKeyStoreType(15);
						break;
					}
					case "XMLFILE": {
						this.SetServerCertificateKeyStoreType(16);
						break;
					}
					case "XMLBLOB": {
						this.SetServerCertificateKeyStoreType(17);
						break;
					}
					case "JWKFILE": {
						this.SetServerCertificateKeyStoreType(18);
						break;
					}
					case "JWKBLOB": {
						this.SetServerCertificateKeyStoreType(19);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ServerCertificatePath() {
			return session.qa().GetSubjectName();
		}

		public void SetServerCertificatePath(String value) {
			try {
				session.qa().SetAlias(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ServerCertificateDnsNames() {
			return session.qa().GetDnsNames();
		}

		public String ServerCertificateThumbprintMD5() {
			return session.qa().GetSerialNumber();
		}

		public String ServerCertificateThumbprintSHA1() {
			return session.qa().GetPublicKeyText();
		}

		public String ServerCertificateThumbprintSHA256() {
			return session.qa().GetSignatureHashText();
		}

		public String ServerCertificateKeyUsage() {
			return session.qa().GetKeyUsageText();
		}

		public void SetServerCertificateKeyUsage(String value) {
			try {
				session.qa().SetKeyUsageText(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int ServerCertificateKeyUsageFlags() {
			return session.qa().GetKeyUsageBits();
		}

		public void SetServerCertificateKeyUsageFlags(int value) {
			try {
				session.qa().SetKeyUsageBits(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String ServerCertificateCertificateVersion() {
			return session.qa().GetThumbprintHex();
		}

		/// <summary>
		/// UseTls() reads through session.Ob, and the bool overload writes through session.mg. Only
		/// the writer wraps exceptions.
		/// </summary>
		public bool UseTls() {
			return session.Ob();
		}

		public void UseTls(bool value) {
			try {
				session.mg(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// CA certificate members use ((ChannelHost)session).GetDestinationAddress(). Without the
		/// cast, session.GetDestinationAddress() is the string behind Password().
		/// </summary>
		public String CaCertificateNotBefore() {
			return ((ChannelHost)session).GetDestinationAddress().GetNotBefore();
		}

		public byte[] CaCertificateDataBytes() {
			return ((ChannelHost)session).GetDestinationAddress().GetEncoded();
		}

		/// <summary>
		/// Clones before storing, as the client and server certificate setters do; null is passed
		/// through.
		/// </summary>
		public void SetCaCertificateData(byte[] value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetCaCertificateData(byte[] value, int offset, int length) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetCaCertificateData(String value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String CaCertificateNotAfter() {
			return ((ChannelHost)session).GetDestinationAddress().GetNotAfter();
		}

		public String CaCertificateEnhancedKeyUsage() {
			return ((ChannelHost)session).GetDestinationAddress().GetEnhancedKeyUsage();
		}

		public void SetCaCertificateEnhancedKeyUsage(String value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetEnhancedKeyUsage(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String CaCertificateMd5Fingerprint() {
			return ((ChannelHost)session).GetDestinationAddress().GetMd5Fingerprint();
		}

		public String CaCertificateIssuerName() {
			return ((ChannelHost)session).GetDestinationAddress().GetIssuerName();
		}

		public String CaCertificateThumbprint() {
			return ((ChannelHost)session).GetDestinationAddress().GetEncodedPrimary();
		}

		public bool CaCertificateHasPrivateKey() {
			return ((ChannelHost)session).GetDestinationAddress().HasPrivateKey();
		}

		public String CaCertificateFriendlyName() {
			return ((ChannelHost)session).GetDestinationAddress().GetKeyAlgorithmText();
		}

		public String CaCertificateLocation() {
			return ((ChannelHost)session).GetDestinationAddress().GetPemPrimary();
		}

		public String CaCertificateKeyAlgorithm() {
			return ((ChannelHost)session).GetDestinationAddress().GetKeyAlgorithmName();
		}

		public void SetCaCertificateKeyAlgorithm(String value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetKeyAlgorithm(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int CaCertificateSize() {
			return ((ChannelHost)session).GetDestinationAddress().GetKeySize();
		}

		public String CaCertificateSerialNumber() {
			return ((ChannelHost)session).GetDestinationAddress().GetSerialNumberHex();
		}

		public String CaCertificateSignatureAlgorithm() {
			return ((ChannelHost)session).GetDestinationAddress().GetSignatureAlgorithm();
		}

		public byte[] CaCertificateHash() {
			return ((ChannelHost)session).GetDestinationAddress().GetStoreBytes();
		}

		public void SetCaCertificateHash(byte[] value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetCaCertificateHash(byte[] value, int offset, int length) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetCaCertificateHash(string value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String CaCertificateName() {
			return ((ChannelHost)session).GetDestinationAddress().GetPassword();
		}

		public void SetCaCertificateName(String value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetPassword(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int CaCertificateKeyStoreType() {
			return ((ChannelHost)session).GetDestinationAddress().GetStoreType();
		}

		/// <summary>
		/// Third copy of the store type table. Example: 6 returns "PEMKEY_FILE".
		/// </summary>
		public String CaCertificateKeyStoreTypeName() {
			try {
				int code = CaCertificateKeyStoreType();
				switch (code) {
					case 0: {
						return "USER";
					}
					case 1: {
						return "MACHINE";
					}
					case 2: {
						return "PFXFILE";
					}
					case 3: {
						return "PFXBLOB";
					}
					case 4: {
						return "JKSFILE";
					}
					case 5: {
						return "JKSBLOB";
					}
					case 6: {
						return "PEMKEY_FILE";
					}
					case 7: {
						return "PEMKEY_BLOB";
					}
					case 8: {
						return "PUBLIC_KEY_FILE";
					}
					case 9: {
						return "PUBLIC_KEY_BLOB";
					}
					case 10: {
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11: {
						return "P7BFILE";
					}
					case 12: {
						return "P7BBLOB";
					}
					case 13: {
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14: {
						return "PPKFILE";
					}
					case 15: {
						return "PPKBLOB";
					}
					case 16: {
						return "XMLFILE";
					}
					case 17: {
						return "XMLBLOB";
					}
					case 18: {
						return "JWKFILE";
					}
					case 19: {
						return "JWKBLOB";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Forwards the raw code with no range check in this method.
		/// </summary>
		public void SetCaCertificateKeyStoreType(int value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetStoreType(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Upper-cased lookup into codes 0 to 19; for example, "ppkblob" gives 15.
		/// </summary>
		public void SetCaCertificateKeyStoreTypeName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "USER": {
						this.SetCaCertificateKeyStoreType(0);
						break;
					}
					case "MACHINE": {
						this.SetCaCertificateKeyStoreType(1);
						break;
					}
					case "PFXFILE": {
						this.SetCaCertificateKeyStoreType(2);
						break;
					}
					case "PFXBLOB": {
						this.SetCaCertificateKeyStoreType(3);
						break;
					}
					case "JKSFILE": {
						this.SetCaCertificateKeyStoreType(4);
						break;
					}
					case "JKSBLOB": {
						this.SetCaCertificateKeyStoreType(5);
						break;
					}
					case "PEMKEY_FILE": {
						this.SetCaCertificateKeyStoreType(6);
						break;
					}
					case "PEMKEY_BLOB": {
						this.SetCaCertificateKeyStoreType(7);
						break;
					}
					case "PUBLIC_KEY_FILE": {
						this.SetCaCertificateKeyStoreType(8);
						break;
					}
					case "PUBLIC_KEY_BLOB": {
						this.SetCaCertificateKeyStoreType(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB": {
						this.SetCaCertificateKeyStoreType(10);
						break;
					}
					case "P7BFILE": {
						this.SetCaCertificateKeyStoreType(11);
						break;
					}
					case "P7BBLOB": {
						this.SetCaCertificateKeyStoreType(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE": {
						this.SetCaCertificateKeyStoreType(13);
						break;
					}
					case "PPKFILE": {
						this.SetCaCertificateKeyStoreType(14);
						break;
					}
					case "PPKBLOB": {
						this.SetCaCertificateKeyStoreType(15);
						break;
					}
					case "XMLFILE": {
						this.SetCaCertificateKeyStoreType(16);
						break;
					}
					case "XMLBLOB": {
						this.SetCaCertificateKeyStoreType(17);
						break;
					}
					case "JWKFILE": {
						this.SetCaCertificateKeyStoreType(18);
						break;
					}
					case "JWKBLOB": {
						this.SetCaCertificateKeyStoreType(19);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String CaCertificatePath() {
			return ((ChannelHost)session).GetDestinationAddress().GetSubjectName();
		}

		public void SetCaCertificatePath(string value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetAlias(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String CaCertificateDnsNames() {
			return ((ChannelHost)session).GetDestinationAddress().GetDnsNames();
		}

		public String CaCertificateThumbprintMD5() {
			return ((ChannelHost)session).GetDestinationAddress().GetThumbprintMD5();
		}

		public String CaCertificateThumbprintSHA1() {
			return ((ChannelHost)session).GetDestinationAddress().GetThumbprintSHA1();
		}

		public String CaCertificateThumbprintSHA256() {
			return ((ChannelHost)session).GetDestinationAddress().GetThumbprintSHA256();
		}

		public String CaCertificateKeyUsage() {
			return ((ChannelHost)session).GetDestinationAddress().GetKeyUsageText();
		}

		public void SetCaCertificateKeyUsage(string value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetKeyUsageText(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public int CaCertificateKeyUsageFlags() {
			return ((ChannelHost)session).GetDestinationAddress().GetKeyUsageBits();
		}

		public void SetCaCertificateKeyUsageFlags(int value) {
			try {
				((ChannelHost)session).GetDestinationAddress().SetKeyUsageBits(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String CaCertificateCertificateVersion() {
			return ((ChannelHost)session).GetDestinationAddress().GetCertificateVersion();
		}

		/// <summary>
		/// Raw TLS mode code, named by TlsModeName().
		/// </summary>
		public int TlsMode() {
			return session.OQ();
		}

		/// <summary>
		/// 0 is AUTOMATIC, 1 is IMPLICIT, 2 is EXPLICIT and 3 is NONE; any other value throws
		/// AdapterException. Example: 2 returns "EXPLICIT".
		/// </summary>
		public String TlsModeName() {
			try {
				int code = TlsMode();
				switch (code) {
					case 0: {
						return "AUTOMATIC";
					}
					case 1: {
						return "IMPLICIT";
					}
					case 2: {
						return "EXPLICIT";
					}
					case 3: {
						return "NONE";
					}
					default:
						throw new CodedException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void TlsMode(int value) {
			try {
				session.SetPort(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// "implicit" in any case gives TlsMode(1). NONE maps to 3, the value the constructor
		/// passes to SetPort.
		/// </summary>
		public void TlsModeName(String value) {
			try {
				if (value == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (value.ToUpper()) {
					case "AUTOMATIC": {
						this.TlsMode(0);
						break;
					}
					case "IMPLICIT": {
						this.TlsMode(1);
						break;
					}
					case "EXPLICIT": {
						this.TlsMode(2);
						break;
					}
					case "NONE": {
						this.TlsMode(3);
						break;
					}
					default:
						throw new CodedException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Returns the string from session.GetSystemType(), not the ChannelHost member of the same
		/// name that the ClientCertificate* members use.
		/// </summary>
		public String ConfigurationName() {
			return session.GetSystemType();
		}

		public void Label(String value) {
			try {
				session.SetSystemType(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The cast to BaseCodec selects that type's IsFinished, which returns an int here.
		/// </summary>
		public int ConnectionLimit() {
			return ((BaseCodec)session).IsFinished();
		}

		/// <summary>
		/// This class has no getter for Timeout. The constructor starts it at 60 through the same
		/// OnLock call.
		/// </summary>
		public void Timeout(int value) {
			try {
				session.OnLock(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public String StatusText() {
			return session.GetTargetFilePath();
		}

		/// <summary>
		/// Shares session.A with the constructor's empty-string starting value.
		/// </summary>
		public void StatusText(String value) {
			try {
				session.A(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// index and value are forwarded together, with no bounds check in this method.
		/// </summary>
		public void SetIndexedProperty(int index, String value) {
			try {
				session.AddRecipientEntry(index, value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetLogFile(String value) {
			try {
				session.CancelMessage(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The actions from here on each make one session call and turn a CodedException into
		/// AdapterException. Any other exception type passes through unchanged.
		/// </summary>
		public void Connect() {
			try {
				session.SendEnquireLink();
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetDumpFile(string value) {
			try {
				session.QueryMessageStatus(value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Casts to AuthenticatorSettings and returns the L result unchanged; a CodedException
		/// becomes AdapterException.
		/// </summary>
		public string LookupValue(string key) {
			try {
				return ((AuthenticatorSettings)session).L(key);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetProperty(String name,String value) {
			try {
				session.Bind(name,value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void Disconnect() {
			try {
				session.Unbind();
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void Bind() {
			try {
				session.TJ();
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void Unbind() {
			try {
				session.ResetSession();
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void SetProperty2(string name,string value) {
			try {
				session.ReplaceMessage(name,value);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		public void Flush() {
			try {
				session.Reinitialize();
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// data is not cloned here, unlike in the certificate setters, so the session receives the
		/// caller's own array. The returned array is passed back as it is.
		/// </summary>
		public byte[] ProcessBytes(int command, byte[] data) {
			try {
				return session.SendRawPdu(command, data);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// data goes to session.SubmitData without a copy, and the string it returns is passed back
		/// unchanged.
		/// </summary>
		public String FormatBytes(byte[] data) {
			try {
				return session.SubmitData(data);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// The result of session.EncodeText is returned unchanged. This method does no null check
		/// on text.
		/// </summary>
		public String ResolveName(String text) {
			try {
				return session.EncodeText(text);
			}
			catch (CodedException ex) {
				throw new AdapterException(ex);
			}
		}

		/// <summary>
		/// Event relays: each checks listener for null and forwards its arguments unchanged to one
		/// listener method, so events that arrive while no listener is set are lost. They are
		/// virtual, so a subclass can override one to act before the relay or instead of it.
		/// </summary>
		public virtual void OnError(int code,string description) {
			if (listener != null) {
				listener.VT(code,description);
			}
		}

		/// <summary>
		/// Forwards all three values to the three-argument CK. OnDisconnected uses the
		/// parameterless CK.
		/// </summary>
		public virtual void OnDeliveryReceipt(string messageId,int status,string text) {
			if (listener != null) {
				listener.CK(messageId,status,text);
			}
		}

		public virtual void OnConnectionStateChanged(int code,String description) {
			if (listener != null) {
				listener.Vq(code,description);
			}
		}

		public virtual void OnBindResponse(int code,String description) {
			if (listener != null) {
				listener.Vf(code,description);
			}
		}

		/// <summary>
		/// The nine values are forwarded in the same order. parts is the same array object, not a
		/// copy, so changes the listener makes to it are shared with the caller.
		/// </summary>
		public virtual void OnMessageReceived(String messageId,String sourceAddress,String destinationAddress,String text,int status,int code,int count,String details,int[] parts) {
			if (listener != null) {
				listener.m(messageId,sourceAddress,destinationAddress,text,status,code,count,details,parts);
			}
		}

		public virtual void OnSubmitResponse(String messageId,int status,int code,String description) {
			if (listener != null) {
				listener.DR(messageId,status,code,description);
			}
		}

		/// <summary>
		/// data is forwarded with its offset and length rather than sliced, so the listener
		/// receives the whole array and must use the range itself.
		/// </summary>
		public virtual void OnDataReceived(int direction,byte[] data,int offset,int length,String source,String destination,int flags) {
			if (listener != null) {
				listener.U(direction,data,offset,length,source,destination,flags);
			}
		}

		public virtual void OnDisconnected() {
			if (listener != null) {
				listener.CK();
			}
		}

		/// <summary>
		/// accept is an array, so the listener gets the caller's own array. Any element the
		/// listener sets is visible to whoever raised the event once this method returns.
		/// </summary>
		public virtual void OnCertificateReceived(byte[] certificate,String subject,String issuer,String status,bool[] accept) {
			if (listener != null) {
				listener.RC(certificate,subject,issuer,status,accept);
			}
		}

		/// <summary>
		/// text is forwarded as it is; only a null listener stops it.
		/// </summary>
		public virtual void OnDebugMessage(String text) {
			if (listener != null) {
				listener.TY(text);
			}
		}
	}
}
