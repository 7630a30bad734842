/*
 * Wraps one TelnetClient behind flat get and set methods and relays the client's callbacks to an
 * optional IReceiver. Callers configure the connection, the firewall and three certificate holders
 * through the setters, then drive the session with connect, send, sendLine, disconnect or reset.
 * Setters hand their value to the client or one of its sub-objects and rethrow any CodedException
 * as an AdapterException, while plain getters return the client's value unwrapped. The constructor
 * passes this for both client arguments, so the client can call back into the On methods, and each
 * of them forwards to BeanOp only when it is set.
 */
namespace App.Messaging {
	using System;
	
	/// <summary>
	/// State is just the client and the receiver; everything else lives inside the client. The try
	/// and catch pattern repeated below means callers of a setter only have to handle
	/// AdapterException for CodedException failures, while any other exception type passes through
	/// as thrown.
	/// </summary>
	class SDKListenerAccess : ITelnetHandler, IClientEvents, IDisposable {
		public const int ACTION_NONE = 0;
		public const int ACTION_QUIT = 1;
		public const int ACTION_STOP = 2;
		public const int ACTION_CONTINUE = 3;
		/// <summary>
		/// Created in the constructor and owned by this object; Dispose releases it and sets it to
		/// null, so every member that reads it must run before Dispose.
		/// </summary>
		TelnetClient client;
		/// <summary>
		/// May be null: the one-argument constructor accepts null and the default constructor
		/// passes null, and each On method checks for null before forwarding, so events are dropped
		/// until a receiver is supplied.
		/// </summary>
		IReceiver BeanOp;
	
	/// <summary>
	/// Chains to the one-argument constructor with a null receiver, so the client is built and
	/// configured the same way but callbacks go nowhere until setBeanOp is called.
	/// </summary>
	public SDKListenerAccess() : this(null) {
	}
	
	/// <summary>
	/// The receiver is stored before the client is created, so it is already in place if the client
	/// calls back during its own construction or setup.
	/// </summary>
	public SDKListenerAccess(IReceiver h) {
		BeanOp = h;
		// Each setting call here is the same client call that a public setter makes later:
		// setKeepAlive, setLinger, setLocalPort, setTimeout and setTransparent. The values chosen
		// here are therefore the starting state that those setters overwrite.
		try {
			// This object is passed for both constructor arguments, which is how client events
			// reach the On methods at the end of the class.
			client = new TelnetClient(this, this);
			client.SetKeepAlive(false);
			client.SetLinger(true);
			client.SetLocalPort(0);
			client.SetIfModifiedSince("");
			client.SetPort(3);
			client.OnLock(0);
			client.SetBindAsTransmitter(false);
		} catch (CodedException ) {
		}
	}

	/// <summary>
	/// Safe to call more than once: the null check turns the second call into a no-op. After it
	/// runs, any other member dereferences a null client and throws NullReferenceException, so
	/// dispose only once the wrapper is finished with.
	/// </summary>
	public void Dispose() {
		if (client != null) {
			client.Dispose();
			client = null;
		}
	}
	
	/// <summary>
	/// Replaces the receiver at any time; events raised after this call go to the new receiver, and
	/// passing null silences them.
	/// </summary>
	public void setBeanOp(IReceiver h) {
		BeanOp = h;
	}
	
	/// <summary>
	/// Like the other plain getters, this has no try block, so a CodedException from the client
	/// reaches the caller unwrapped rather than as AdapterException.
	/// </summary>
	public bool getIsClosed() {
		return client.GetLastResponse();
	}
	
	/// <summary>
	/// The catch keeps the original CodedException as the inner cause, so its code and message stay
	/// available through the AdapterException.
	/// </summary>
	public void setIsClosed(bool p_IsClosed) {
		try {
			client.SetUsePlatformClient(p_IsClosed);
		} catch (CodedException e) {
			throw new AdapterException(e);
		}
	}
	
	public int getLocalChannelNum() {
		return client.GetPort2();
	}
	
	/// <summary>
	/// The int is passed through unchanged; no range checking happens in this wrapper.
	/// </summary>
	public void setLocalChannelNum(int p_LocalChannelNum) {
		try {
			client.SendCommandByte(p_LocalChannelNum);
		} catch (CodedException e) {
			throw new AdapterException(e);
		}
	}
	
	public bool getIsErrorSDPFormed() {
		return client.GetSourceAddress();
	}
	
	/// <summary>
	/// Follows the same wrap-and-rethrow rule as the other setters; only CodedException is
	/// converted.
	/// </summary>
	public void setIsErrorSDPFormed(bool p_IsErrorSDPFormed) {
		try {
			client.SetConnected(p_IsErrorSDPFormed);
		} catch (CodedException e) {
			throw new AdapterException(e);
		}
	}
	
	/// <summary>
	/// The caller's array reference is handed over without Clone, unlike the certificate setters,
	/// so whether later edits by the caller are seen depends on SetDataToSend.
	/// </summary>
	public void setChannelInitData(byte[] p_ChannelInitData) {
		try {
			client.SetDataToSend(p_ChannelInitData);
		} catch (CodedException e) {
			throw new AdapterException(e);
		}
	}
	
	/// <summary>
	/// Only the slice from p_Offset of p_Length bytes is sent. For example, offset 2 and length 3
	/// on a 10-byte array send bytes 2, 3 and 4. Bounds checking is left to StringUtil2.CopyRange.
	/// </summary>
	public void setChannelInitData(byte[] p_ChannelInitData, int p_Offset, int p_Length) {
		try {
			client.SetDataToSend(StringUtil2.CopyRange(p_ChannelInitData, p_Offset, p_Length));
		} catch (CodedException e) {
			throw new AdapterException(e);
		}
	}
	
	/// <summary>
	/// Bytes come from StringEncoder using the charset the client reports at call time, so changing
	/// the client's charset between calls changes the bytes sent for the same string. Contrast the
	/// certificate string setters, which use Latin-1.
	/// </summary>
	public void setChannelInitData(string p_ChannelInitData) {
		try {
			client.SetDataToSend(StringEncoder.GetBytes(p_ChannelInitData, client.GetCharset()));
		} catch (CodedException e) {
			throw new AdapterException(e);
		}
	}
	
	/// <summary>
	/// Passes the option number straight to SendDont; this wrapper does not validate the range, so
	/// any check is left to the client.
	/// </summary>
	public void setDontOption(int value) {
		try {
			client.SendDont(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Same pass-through as setDontOption, but through SendDo.
	/// </summary>
	public void setDoOption(int value) {
		try {
			client.SendDo(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The three setDoSubOption overloads mirror the setChannelInitData trio: raw array, slice via
	/// StringUtil2.CopyRange, and string encoded with the client's charset.
	/// </summary>
	public void setDoSubOption(byte[] value) {
		try {
			client.SendSubnegotiation(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Only the slice from offset of length bytes is passed; for example offset 1 and length 2 on a
	/// 5-byte array pass bytes 1 and 2.
	/// </summary>
	public void setDoSubOption(byte[] value, int offset, int length) {
		try {
			client.SendSubnegotiation(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Encoding uses the client's current charset, the same as the string form of
	/// setChannelInitData.
	/// </summary>
	public void setDoSubOption(string value) {
		try {
			client.SendSubnegotiation(StringEncoder.GetBytes(value, client.GetCharset()));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Clears the firewall settings object by passing null; initFirewall installs a fresh
	/// ProxySettings2 instead.
	/// </summary>
	public void resetFirewall() {
		try {
			client.SetFirewall(null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// A new ProxySettings2 is built on each call, so any host, port, user or password set earlier
	/// on the previous object is not carried over to the new one.
	/// </summary>
	public void initFirewall() {
		try {
			client.SetFirewall(new ProxySettings2());
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// All firewall getters and setters below go through client.GetSourceNpi(), so they read or
	/// change whatever settings object the client returns at call time.
	/// </summary>
	public bool getFirewallAutoDetect() {
		return client.GetSourceNpi().GetAutoDetect();
	}
	
	public void setFirewallAutoDetect(bool value) {
		try {
			client.GetSourceNpi().SetAutoDetect(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getFirewallType() {
		return client.GetSourceNpi().GetFirewallType();
	}
	
	/// <summary>
	/// Translates the numeric firewall type into its name. For example, a stored value of 2 returns
	/// "SOCKS4", while 7 falls to the default branch.
	/// </summary>
	public string getFirewallTypeName() {
		try {
			int value = getFirewallType();
			switch (value) {
			case 0:
				return "NONE";
			case 1:
				return "TUNNEL";
			case 2:
				return "SOCKS4";
			case 3:
				return "SOCKS5";
			default:
				// The CodedException is thrown inside the try block, so the catch below converts
				// it: callers see an AdapterException for an unknown value, not a CodedException.
				throw new CodedException("The Enum value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Takes the numeric code directly; the string overload below maps names onto these same
	/// numbers, 0 to 3.
	/// </summary>
	public void setFirewallType(int value) {
		try {
			client.GetSourceNpi().SetFirewallType(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Inverse of getFirewallTypeName: the names and numbers in both switches must stay in step, or
	/// a round trip through name and back changes the value.
	/// </summary>
	public void setFirewallType(string value) {
		try {
			// Checked first because value.ToUpper() would otherwise throw NullReferenceException,
			// which is not a CodedException and so would escape the catch unwrapped.
			if (value == null) {
				throw new CodedException("The Enum string value can't be null.");
			}
			// Matching ignores case by upper-casing first; for example "socks5" becomes "SOCKS5"
			// and calls setFirewallType(3). ToUpper with no argument uses the current culture.
			switch (value.ToUpper()) {
			case "NONE":
				setFirewallType(0);
				break;
			case "TUNNEL":
				setFirewallType(1);
				break;
			case "SOCKS4":
				setFirewallType(2);
				break;
			case "SOCKS5":
				setFirewallType(3);
				break;
			default:
				throw new CodedException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Host, password, port and user are each a direct get or set on the object from
	/// GetSourceNpi(); no validation happens here.
	/// </summary>
	public string getFirewallHost() {
		return client.GetSourceNpi().GetHost();
	}
	
	public void setFirewallHost(string value) {
		try {
			client.GetSourceNpi().SetHost(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getFirewallPassword() {
		return client.GetSourceNpi().GetPassword();
	}
	
	public void setFirewallPassword(string value) {
		try {
			client.GetSourceNpi().SetPassword(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getFirewallPort() {
		return client.GetSourceNpi().GetPort();
	}
	
	/// <summary>
	/// The port is passed through unchanged, so any range check is left to the settings object.
	/// </summary>
	public void setFirewallPort(int value) {
		try {
			client.GetSourceNpi().SetPort(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getFirewallUser() {
		return client.GetSourceNpi().GetUser();
	}
	
	public void setFirewallUser(string value) {
		try {
			client.GetSourceNpi().SetUser(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Socket options read straight from the client. The constructor's SetKeepAlive(false) and
	/// SetLinger(true) are the starting values until these setters change them.
	/// </summary>
	public bool getKeepAlive() {
		return client.GetKeepAlive();
	}
	
	public void setKeepAlive(bool value) {
		try {
			client.SetKeepAlive(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public bool getLinger() {
		return client.GetLinger();
	}
	
	public void setLinger(bool value) {
		try {
			client.SetLinger(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getLocalHost() {
		return client.GetLocalHost();
	}
	
	public void setLocalHost(string value) {
		try {
			client.SetLocalHost(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The constructor's SetLocalPort(0) is the value this returns until setLocalPort changes it.
	/// </summary>
	public int getLocalPort() {
		return client.GetLocalPort();
	}
	
	public void setLocalPort(int value) {
		try {
			client.SetLocalPort(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getRemoteHost() {
		return client.GetRemoteHost();
	}
	
	public void setRemoteHost(string value) {
		try {
			client.SetIfModifiedSince(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getRemotePort() {
		return client.GetMailboxSize();
	}
	
	public void setRemotePort(int value) {
		try {
			client.SetRemotePort(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Clears the accepted server certificate by passing null; initSslAcceptServerCert installs an
	/// empty CertificateHolder instead.
	/// </summary>
	public void resetSslAcceptServerCert() {
		try {
			client.SetSslAcceptServerCert(null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Builds a CertificateHolder with no arguments, as a starting point for the per-field setters
	/// below.
	/// </summary>
	public void initSslAcceptServerCert() {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder());
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The encoded string goes to CertificateHolder unchanged; strings are immutable, so no copy is
	/// needed, unlike the byte-array overload that follows.
	/// </summary>
	public void setSslAcceptServerCert(string encoded) {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder(encoded));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslAcceptServerCert(byte[] encoded) {
		try {
			// Cloning means later changes to the caller's array cannot alter the installed
			// certificate data; a null array stays null instead of failing on Clone.
			client.SetSslAcceptServerCert(new CertificateHolder(encoded != null ? (byte[])encoded.Clone() : null));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Builds the holder from a store type, store location as a string, password and subject; the
	/// overload after it adds one more string argument for CertificateHolder.
	/// </summary>
	public void setSslAcceptServerCert(int storeType, string store, string password, string subject) {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder(storeType, store, password, subject));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslAcceptServerCert(int storeType, string store, string password, string subject, string extra) {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder(storeType, store, password, subject, extra));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Only the byte-array argument is cloned; the store, password and type are immutable or value
	/// types.
	/// </summary>
	public void setSslAcceptServerCert(int storeType, string store, string password, byte[] encoded) {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// With the store given as bytes it is cloned the same way, so the holder keeps its own copy;
	/// null passes through as null.
	/// </summary>
	public void setSslAcceptServerCert(int storeType, byte[] store, string password, string subject) {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslAcceptServerCert(int storeType, byte[] store, string password, string subject, string extra) {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Both byte arrays are cloned independently, each guarded against null.
	/// </summary>
	public void setSslAcceptServerCert(int storeType, byte[] store, string password, byte[] encoded) {
		try {
			client.SetSslAcceptServerCert(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The accepted-server-certificate getters and setters from here on all act on
	/// client.GetSystemType(), so they read or edit the holder the client returns at call time. A
	/// later setSslAcceptServerCert call builds a new CertificateHolder rather than reusing that
	/// one.
	/// </summary>
	public string getSslAcceptServerCertNotBefore() {
		return client.GetSystemType().GetNotBefore();
	}
	
	public byte[] getSslAcceptServerCertEncoded() {
		return client.GetSystemType().GetEncoded();
	}
	
	/// <summary>
	/// The value is cloned before SetPrivateKey, so the caller keeps ownership of its array.
	/// </summary>
	public void setSslAcceptServerCertEncoded(byte[] value) {
		try {
			client.GetSystemType().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The range overload passes the StringUtil2.CopyRange result with no further Clone.
	/// </summary>
	public void setSslAcceptServerCertEncoded(byte[] value, int offset, int length) {
		try {
			client.GetSystemType().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The string is turned into bytes by StringUtil2.GetLatin1Bytes, not by the client's charset.
	/// </summary>
	public void setSslAcceptServerCertEncoded(string value) {
		try {
			client.GetSystemType().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslAcceptServerCertNotAfter() {
		return client.GetSystemType().GetNotAfter();
	}
	
	public string getSslAcceptServerCertEnhancedKeyUsage() {
		return client.GetSystemType().GetEnhancedKeyUsage();
	}
	
	public void setSslAcceptServerCertEnhancedKeyUsage(string value) {
		try {
			client.GetSystemType().SetEnhancedKeyUsage(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslAcceptServerCertFingerprint() {
		return client.GetSystemType().GetMd5Fingerprint();
	}
	
	public string getSslAcceptServerCertIssuer() {
		return client.GetSystemType().GetIssuerName();
	}
	
	public string getSslAcceptServerCertEncodedPrimary() {
		return client.GetSystemType().GetEncodedPrimary();
	}
	
	/// <summary>
	/// Reports only whether the holder has a private key; the key itself is not exposed by this
	/// class.
	/// </summary>
	public bool hasSslAcceptServerCertPrivateKey() {
		return client.GetSystemType().HasPrivateKey();
	}
	
	public string getSslAcceptServerCertKeyAlgorithmText() {
		return client.GetSystemType().GetKeyAlgorithmText();
	}
	
	public string getSslAcceptServerCertPemPrimary() {
		return client.GetSystemType().GetPemPrimary();
	}
	
	public string getSslAcceptServerCertKeyAlgorithm() {
		return client.GetSystemType().GetKeyAlgorithmName();
	}
	
	public void setSslAcceptServerCertKeyAlgorithm(string value) {
		try {
			client.GetSystemType().SetKeyAlgorithm(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getSslAcceptServerCertKeySize() {
		return client.GetSystemType().GetKeySize();
	}
	
	public string getSslAcceptServerCertSerialNumber() {
		return client.GetSystemType().GetSerialNumberHex();
	}
	
	public string getSslAcceptServerCertSignatureAlgorithm() {
		return client.GetSystemType().GetSignatureAlgorithm();
	}
	
	/// <summary>
	/// Returns whatever array GetStoreBytes gives back; this getter adds no copy of its own.
	/// </summary>
	public byte[] getSslAcceptServerCertStore() {
		return client.GetSystemType().GetStoreBytes();
	}
	
	/// <summary>
	/// The store setters follow the same three forms as the encoded setters: cloned array, slice
	/// via CopyRange, and Latin-1 string.
	/// </summary>
	public void setSslAcceptServerCertStore(byte[] value) {
		try {
			client.GetSystemType().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslAcceptServerCertStore(byte[] value, int offset, int length) {
		try {
			client.GetSystemType().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The string is converted with StringUtil2.GetLatin1Bytes, not the client's charset, unlike
	/// the channel and subnegotiation string setters.
	/// </summary>
	public void setSslAcceptServerCertStore(string value) {
		try {
			client.GetSystemType().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslAcceptServerCertStorePassword() {
		return client.GetSystemType().GetPassword();
	}
	
	public void setSslAcceptServerCertStorePassword(string value) {
		try {
			client.GetSystemType().SetPassword(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getSslAcceptServerCertStoreType() {
		return client.GetSystemType().GetStoreType();
	}
	
	/// <summary>
	/// Maps store type codes 0 to 19 to names. The order is not alphabetical: 10 is
	/// "SSHPUBLIC_KEY_BLOB" while 13 is "SSHPUBLIC_KEY_FILE". Any code outside 0 to 19 becomes an
	/// AdapterException through the catch below.
	/// </summary>
	public string getSslAcceptServerCertStoreTypeName() {
		try {
			int value = getSslAcceptServerCertStoreType();
			switch (value) {
			case 0:
				return "USER";
			case 1:
				return "MACHINE";
			case 2:
				return "PFXFILE";
			case 3:
				return "PFXBLOB";
			case 4:
				return "JKSFILE";
			case 5:
				return "JKSBLOB";
			case 6:
				return "PEMKEY_FILE";
			case 7:
				return "PEMKEY_BLOB";
			case 8:
				return "PUBLIC_KEY_FILE";
			case 9:
				return "PUBLIC_KEY_BLOB";
			case 10:
				return "SSHPUBLIC_KEY_BLOB";
			case 11:
				return "P7BFILE";
			case 12:
				return "P7BBLOB";
			case 13:
				return "SSHPUBLIC_KEY_FILE";
			case 14:
				return "PPKFILE";
			case 15:
				return "PPKBLOB";
			case 16:
				return "XMLFILE";
			case 17:
				return "XMLBLOB";
			case 18:
				return "JWKFILE";
			case 19:
				return "JWKBLOB";
			default:
				throw new CodedException("The Enum value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslAcceptServerCertStoreType(int value) {
		try {
			client.GetSystemType().SetStoreType(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Inverse of getSslAcceptServerCertStoreTypeName. This table is repeated for the SslCert and
	/// SslServerCert families, and all six switches must list the same name for each number.
	/// </summary>
	public void setSslAcceptServerCertStoreType(string value) {
		try {
			// The null check keeps ToUpper from raising NullReferenceException, which the
			// CodedException catch would not convert.
			if (value == null) {
				throw new CodedException("The Enum string value can't be null.");
			}
			// Case is ignored: "pfxfile" and "PfxFile" both map to 2.
			switch (value.ToUpper()) {
			case "USER":
				setSslAcceptServerCertStoreType(0);
				break;
			case "MACHINE":
				setSslAcceptServerCertStoreType(1);
				break;
			case "PFXFILE":
				setSslAcceptServerCertStoreType(2);
				break;
			case "PFXBLOB":
				setSslAcceptServerCertStoreType(3);
				break;
			case "JKSFILE":
				setSslAcceptServerCertStoreType(4);
				break;
			case "JKSBLOB":
				setSslAcceptServerCertStoreType(5);
				break;
			case "PEMKEY_FILE":
				setSslAcceptServerCertStoreType(6);
				break;
			case "PEMKEY_BLOB":
				setSslAcceptServerCertStoreType(7);
				break;
			case "PUBLIC_KEY_FILE":
				setSslAcceptServerCertStoreType(8);
				break;
			case "PUBLIC_KEY_BLOB":
				setSslAcceptServerCertStoreType(9);
				break;
			case "SSHPUBLIC_KEY_BLOB":
				setSslAcceptServerCertStoreType(10);
				break;
			case "P7BFILE":
				setSslAcceptServerCertStoreType(11);
				break;
			case "P7BBLOB":
				setSslAcceptServerCertStoreType(12);
				break;
			case "SSHPUBLIC_KEY_FILE":
				setSslAcceptServerCertStoreType(13);
				break;
			case "PPKFILE":
				setSslAcceptServerCertStoreType(14);
				break;
			case "PPKBLOB":
				setSslAcceptServerCertStoreType(15);
				break;
			case "XMLFILE":
				setSslAcceptServerCertStoreType(16);
				break;
			case "XMLBLOB":
				setSslAcceptServerCertStoreType(17);
				break;
			case "JWKFILE":
				setSslAcceptServerCertStoreType(18);
				break;
			case "JWKBLOB":
				setSslAcceptServerCertStoreType(19);
				break;
			default:
				throw new CodedException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslAcceptServerCertSubject() {
		return client.GetSystemType().GetSubjectName();
	}
	
	public void setSslAcceptServerCertSubject(string value) {
		try {
			client.GetSystemType().SetAlias(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslAcceptServerCertDnsNames() {
		return client.GetSystemType().GetDnsNames();
	}
	
	public string getSslAcceptServerCertThumbprintMD5() {
		return client.GetSystemType().GetThumbprintMD5();
	}
	
	public string getSslAcceptServerCertThumbprintSHA1() {
		return client.GetSystemType().GetThumbprintSHA1();
	}
	
	public string getSslAcceptServerCertThumbprintSHA256() {
		return client.GetSystemType().GetThumbprintSHA256();
	}
	
	public string getSslAcceptServerCertKeyUsage() {
		return client.GetSystemType().GetKeyUsageText();
	}
	
	public void setSslAcceptServerCertKeyUsage(string value) {
		try {
			client.GetSystemType().SetKeyUsageText(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Key usage is exposed two ways: as text through getSslAcceptServerCertKeyUsage and as an int
	/// of flags here.
	/// </summary>
	public int getSslAcceptServerCertKeyUsageFlags() {
		return client.GetSystemType().GetKeyUsageBits();
	}
	
	/// <summary>
	/// The flags int is passed through as is; combining bits is left to the caller.
	/// </summary>
	public void setSslAcceptServerCertKeyUsageFlags(int value) {
		try {
			client.GetSystemType().SetKeyUsageBits(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslAcceptServerCertCertificateVersion() {
		return client.GetSystemType().GetCertificateVersion();
	}
	
	/// <summary>
	/// The SslCert family below mirrors the accepted-server-certificate family, but its holder is
	/// installed with SetSslCert and read back through GetSslCert.
	/// </summary>
	public void resetSslCert() {
		try {
			client.SetSslCert(null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Installs an empty CertificateHolder; each call replaces the previous holder with a new one.
	/// </summary>
	public void initSslCert() {
		try {
			client.SetSslCert(new CertificateHolder());
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The encoded string is passed unchanged; the byte-array overload below clones its input
	/// instead.
	/// </summary>
	public void setSslCert(string encoded) {
		try {
			client.SetSslCert(new CertificateHolder(encoded));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Cloned, so later caller edits cannot reach the holder; null stays null.
	/// </summary>
	public void setSslCert(byte[] encoded) {
		try {
			client.SetSslCert(new CertificateHolder(encoded != null ? (byte[])encoded.Clone() : null));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Store-based overloads: the store as a string is passed unchanged, while store or encoded
	/// bytes are cloned when not null.
	/// </summary>
	public void setSslCert(int storeType, string store, string password, string subject) {
		try {
			client.SetSslCert(new CertificateHolder(storeType, store, password, subject));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslCert(int storeType, string store, string password, string subject, string extra) {
		try {
			client.SetSslCert(new CertificateHolder(storeType, store, password, subject, extra));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslCert(int storeType, string store, string password, byte[] encoded) {
		try {
			client.SetSslCert(new CertificateHolder(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslCert(int storeType, byte[] store, string password, string subject) {
		try {
			client.SetSslCert(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslCert(int storeType, byte[] store, string password, string subject, string extra) {
		try {
			client.SetSslCert(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Both arrays are cloned on their own null checks, so either may be null independently.
	/// </summary>
	public void setSslCert(int storeType, byte[] store, string password, byte[] encoded) {
		try {
			client.SetSslCert(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Getters from here on read the object returned by client.GetSslCert() at call time.
	/// </summary>
	public string getSslCertNotBefore() {
		return client.GetSslCert().GetNotBefore();
	}
	
	public byte[] getSslCertEncoded() {
		return client.GetSslCert().GetEncoded();
	}
	
	/// <summary>
	/// The value is cloned before SetPrivateKey, matching the other byte-array setters.
	/// </summary>
	public void setSslCertEncoded(byte[] value) {
		try {
			client.GetSslCert().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The CopyRange result is passed directly; offset and length checks happen inside CopyRange.
	/// </summary>
	public void setSslCertEncoded(byte[] value, int offset, int length) {
		try {
			client.GetSslCert().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Uses Latin-1 bytes, as the other certificate string setters do.
	/// </summary>
	public void setSslCertEncoded(string value) {
		try {
			client.GetSslCert().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslCertNotAfter() {
		return client.GetSslCert().GetNotAfter();
	}
	
	public string getSslCertEnhancedKeyUsage() {
		return client.GetSslCert().GetEnhancedKeyUsage();
	}
	
	public void setSslCertEnhancedKeyUsage(string value) {
		try {
			client.GetSslCert().SetEnhancedKeyUsage(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslCertFingerprint() {
		return client.GetSslCert().GetMd5Fingerprint();
	}
	
	public string getSslCertIssuer() {
		return client.GetSslCert().GetIssuerName();
	}
	
	public string getSslCertEncodedPrimary() {
		return client.GetSslCert().GetEncodedPrimary();
	}
	
	public bool hasSslCertPrivateKey() {
		return client.GetSslCert().HasPrivateKey();
	}
	
	public string getSslCertKeyAlgorithmText() {
		return client.GetSslCert().GetKeyAlgorithmText();
	}
	
	public string getSslCertPemPrimary() {
		return client.GetSslCert().GetPemPrimary();
	}
	
	public string getSslCertKeyAlgorithm() {
		return client.GetSslCert().GetKeyAlgorithmName();
	}
	
	public void setSslCertKeyAlgorithm(string value) {
		try {
			client.GetSslCert().SetKeyAlgorithm(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getSslCertKeySize() {
		return client.GetSslCert().GetKeySize();
	}
	
	public string getSslCertSerialNumber() {
		return client.GetSslCert().GetKeyParams();
	}
	
	public string getSslCertSignatureAlgorithm() {
		return client.GetSslCert().GetSignatureAlgorithm();
	}
	
	public byte[] getSslCertStore() {
		return client.GetSslCert().GetStoreBytes();
	}
	
	/// <summary>
	/// Same three-form store setters as the accepted-certificate family: clone, slice and Latin-1.
	/// </summary>
	public void setSslCertStore(byte[] value) {
		try {
			client.GetSslCert().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslCertStore(byte[] value, int offset, int length) {
		try {
			client.GetSslCert().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslCertStore(string value) {
		try {
			client.GetSslCert().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslCertStorePassword() {
		return client.GetSslCert().GetPassword();
	}
	
	public void setSslCertStorePassword(string value) {
		try {
			client.GetSslCert().SetPassword(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getSslCertStoreType() {
		return client.GetSslCert().GetStoreType();
	}
	
	/// <summary>
	/// Same code-to-name table as getSslAcceptServerCertStoreTypeName; keep the three copies
	/// identical. An unknown code is wrapped into AdapterException.
	/// </summary>
	public string getSslCertStoreTypeName() {
		try {
			int value = getSslCertStoreType();
			switch (value) {
			case 0:
				return "USER";
			case 1:
				return "MACHINE";
			case 2:
				return "PFXFILE";
			case 3:
				return "PFXBLOB";
			case 4:
				return "JKSFILE";
			case 5:
				return "JKSBLOB";
			case 6:
				return "PEMKEY_FILE";
			case 7:
				return "PEMKEY_BLOB";
			case 8:
				return "PUBLIC_KEY_FILE";
			case 9:
				return "PUBLIC_KEY_BLOB";
			case 10:
				return "SSHPUBLIC_KEY_BLOB";
			case 11:
				return "P7BFILE";
			case 12:
				return "P7BBLOB";
			case 13:
				return "SSHPUBLIC_KEY_FILE";
			case 14:
				return "PPKFILE";
			case 15:
				return "PPKBLOB";
			case 16:
				return "XMLFILE";
			case 17:
				return "XMLBLOB";
			case 18:
				return "JWKFILE";
			case 19:
				return "JWKBLOB";
			default:
				throw new CodedException("The Enum value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslCertStoreType(int value) {
		try {
			client.GetSslCert().SetStoreType(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Name-to-code inverse of getSslCertStoreTypeName; the case-insensitive match and the null
	/// check work as in the other store type setters.
	/// </summary>
	public void setSslCertStoreType(string value) {
		try {
			// Guards ToUpper, whose NullReferenceException would bypass the CodedException catch.
			if (value == null) {
				throw new CodedException("The Enum string value can't be null.");
			}
			switch (value.ToUpper()) {
			case "USER":
				setSslCertStoreType(0);
				break;
			case "MACHINE":
				setSslCertStoreType(1);
				break;
			case "PFXFILE":
				setSslCertStoreType(2);
				break;
			case "PFXBLOB":
				setSslCertStoreType(3);
				break;
			case "JKSFILE":
				setSslCertStoreType(4);
				break;
			case "JKSBLOB":
				setSslCertStoreType(5);
				break;
			case "PEMKEY_FILE":
				setSslCertStoreType(6);
				break;
			case "PEMKEY_BLOB":
				setSslCertStoreType(7);
				break;
			case "PUBLIC_KEY_FILE":
				setSslCertStoreType(8);
				break;
			case "PUBLIC_KEY_BLOB":
				setSslCertStoreType(9);
				break;
			case "SSHPUBLIC_KEY_BLOB":
				setSslCertStoreType(10);
				break;
			case "P7BFILE":
				setSslCertStoreType(11);
				break;
			case "P7BBLOB":
				setSslCertStoreType(12);
				break;
			case "SSHPUBLIC_KEY_FILE":
				setSslCertStoreType(13);
				break;
			case "PPKFILE":
				setSslCertStoreType(14);
				break;
			case "PPKBLOB":
				setSslCertStoreType(15);
				break;
			case "XMLFILE":
				setSslCertStoreType(16);
				break;
			case "XMLBLOB":
				setSslCertStoreType(17);
				break;
			case "JWKFILE":
				setSslCertStoreType(18);
				break;
			case "JWKBLOB":
				setSslCertStoreType(19);
				break;
			default:
				throw new CodedException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslCertSubject() {
		return client.GetSslCert().GetSubjectName();
	}
	
	public void setSslCertSubject(string value) {
		try {
			client.GetSslCert().SetAlias(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslCertDnsNames() {
		return client.GetSslCert().GetDnsNames();
	}
	
	public string getSslCertThumbprintMD5() {
		return client.GetSslCert().GetSerialNumber();
	}
	
	public string getSslCertThumbprintSHA1() {
		return client.GetSslCert().GetPublicKeyText();
	}
	
	public string getSslCertThumbprintSHA256() {
		return client.GetSslCert().GetSignatureHashText();
	}
	
	public string getSslCertKeyUsage() {
		return client.GetSslCert().GetKeyUsageText();
	}
	
	public void setSslCertKeyUsage(string value) {
		try {
			client.GetSslCert().SetKeyUsageText(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Flags form of the key usage; the text form is getSslCertKeyUsage.
	/// </summary>
	public int getSslCertKeyUsageFlags() {
		return client.GetSslCert().GetKeyUsageBits();
	}
	
	public void setSslCertKeyUsageFlags(int value) {
		try {
			client.GetSslCert().SetKeyUsageBits(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslCertCertificateVersion() {
		return client.GetSslCert().GetThumbprintHex();
	}
	
	/// <summary>
	/// SslEnabled is a single flag on the client, separate from the start mode below.
	/// </summary>
	public bool getSslEnabled() {
		return client.GetSslEnabled();
	}
	
	public void setSslEnabled(bool value) {
		try {
			client.SetSslEnabled(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The server certificate family reads and edits client.GetDestinationAddress(). This family
	/// has no reset, init or whole-certificate setter here, only per-field access to that object.
	/// </summary>
	public string getSslServerCertNotBefore() {
		return client.GetDestinationAddress().GetNotBefore();
	}
	
	public byte[] getSslServerCertEncoded() {
		return client.GetDestinationAddress().GetEncoded();
	}
	
	/// <summary>
	/// Cloned before SetPrivateKey so the caller keeps its own array; null stays null.
	/// </summary>
	public void setSslServerCertEncoded(byte[] value) {
		try {
			client.GetDestinationAddress().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslServerCertEncoded(byte[] value, int offset, int length) {
		try {
			client.GetDestinationAddress().SetPrivateKey(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Converted with Latin-1, as in the other certificate families.
	/// </summary>
	public void setSslServerCertEncoded(string value) {
		try {
			client.GetDestinationAddress().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslServerCertNotAfter() {
		return client.GetDestinationAddress().GetNotAfter();
	}
	
	public string getSslServerCertEnhancedKeyUsage() {
		return client.GetDestinationAddress().GetEnhancedKeyUsage();
	}
	
	public void setSslServerCertEnhancedKeyUsage(string value) {
		try {
			client.GetDestinationAddress().SetEnhancedKeyUsage(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslServerCertFingerprint() {
		return client.GetDestinationAddress().GetMd5Fingerprint();
	}
	
	public string getSslServerCertIssuer() {
		return client.GetDestinationAddress().GetIssuerName();
	}
	
	public string getSslServerCertEncodedPrimary() {
		return client.GetDestinationAddress().GetEncodedPrimary();
	}
	
	public bool hasSslServerCertPrivateKey() {
		return client.GetDestinationAddress().HasPrivateKey();
	}
	
	public string getSslServerCertKeyAlgorithmText() {
		return client.GetDestinationAddress().GetKeyAlgorithmText();
	}
	
	public string getSslServerCertPemPrimary() {
		return client.GetDestinationAddress().GetPemPrimary();
	}
	
	public string getSslServerCertKeyAlgorithm() {
		return client.GetDestinationAddress().GetKeyAlgorithmName();
	}
	
	public void setSslServerCertKeyAlgorithm(string value) {
		try {
			client.GetDestinationAddress().SetKeyAlgorithm(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getSslServerCertKeySize() {
		return client.GetDestinationAddress().GetKeySize();
	}
	
	public string getSslServerCertSerialNumber() {
		return client.GetDestinationAddress().GetSerialNumberHex();
	}
	
	public string getSslServerCertSignatureAlgorithm() {
		return client.GetDestinationAddress().GetSignatureAlgorithm();
	}
	
	public byte[] getSslServerCertStore() {
		return client.GetDestinationAddress().GetStoreBytes();
	}
	
	/// <summary>
	/// Same clone, slice and Latin-1 forms as the other store setters.
	/// </summary>
	public void setSslServerCertStore(byte[] value) {
		try {
			client.GetDestinationAddress().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslServerCertStore(byte[] value, int offset, int length) {
		try {
			client.GetDestinationAddress().SetStoreBytes(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslServerCertStore(string value) {
		try {
			client.GetDestinationAddress().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslServerCertStorePassword() {
		return client.GetDestinationAddress().GetPassword();
	}
	
	public void setSslServerCertStorePassword(string value) {
		try {
			client.GetDestinationAddress().SetPassword(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getSslServerCertStoreType() {
		return client.GetDestinationAddress().GetStoreType();
	}
	
	/// <summary>
	/// Third copy of the store type table; codes outside 0 to 19 become an AdapterException.
	/// </summary>
	public string getSslServerCertStoreTypeName() {
		try {
			int value = getSslServerCertStoreType();
			switch (value) {
			case 0:
				return "USER";
			case 1:
				return "MACHINE";
			case 2:
				return "PFXFILE";
			case 3:
				return "PFXBLOB";
			case 4:
				return "JKSFILE";
			case 5:
				return "JKSBLOB";
			case 6:
				return "PEMKEY_FILE";
			case 7:
				return "PEMKEY_BLOB";
			case 8:
				return "PUBLIC_KEY_FILE";
			case 9:
				return "PUBLIC_KEY_BLOB";
			case 10:
				return "SSHPUBLIC_KEY_BLOB";
			case 11:
				return "P7BFILE";
			case 12:
				return "P7BBLOB";
			case 13:
				return "SSHPUBLIC_KEY_FILE";
			case 14:
				return "PPKFILE";
			case 15:
				return "PPKBLOB";
			case 16:
				return "XMLFILE";
			case 17:
				return "XMLBLOB";
			case 18:
				return "JWKFILE";
			case 19:
				return "JWKBLOB";
			default:
				throw new CodedException("The Enum value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslServerCertStoreType(int value) {
		try {
			client.GetDestinationAddress().SetStoreType(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Inverse mapping for the server certificate store type; must agree with
	/// getSslServerCertStoreTypeName.
	/// </summary>
	public void setSslServerCertStoreType(string value) {
		try {
			// Prevents the NullReferenceException ToUpper would throw, which would escape the
			// catch unwrapped.
			if (value == null) {
				throw new CodedException("The Enum string value can't be null.");
			}
			switch (value.ToUpper()) {
			case "USER":
				setSslServerCertStoreType(0);
				break;
			case "MACHINE":
				setSslServerCertStoreType(1);
				break;
			case "PFXFILE":
				setSslServerCertStoreType(2);
				break;
			case "PFXBLOB":
				setSslServerCertStoreType(3);
				break;
			case "JKSFILE":
				setSslServerCertStoreType(4);
				break;
			case "JKSBLOB":
				setSslServerCertStoreType(5);
				break;
			case "PEMKEY_FILE":
				setSslServerCertStoreType(6);
				break;
			case "PEMKEY_BLOB":
				setSslServerCertStoreType(7);
				break;
			case "PUBLIC_KEY_FILE":
				setSslServerCertStoreType(8);
				break;
			case "PUBLIC_KEY_BLOB":
				setSslServerCertStoreType(9);
				break;
			case "SSHPUBLIC_KEY_BLOB":
				setSslServerCertStoreType(10);
				break;
			case "P7BFILE":
				setSslServerCertStoreType(11);
				break;
			case "P7BBLOB":
				setSslServerCertStoreType(12);
				break;
			case "SSHPUBLIC_KEY_FILE":
				setSslServerCertStoreType(13);
				break;
			case "PPKFILE":
				setSslServerCertStoreType(14);
				break;
			case "PPKBLOB":
				setSslServerCertStoreType(15);
				break;
			case "XMLFILE":
				setSslServerCertStoreType(16);
				break;
			case "XMLBLOB":
				setSslServerCertStoreType(17);
				break;
			case "JWKFILE":
				setSslServerCertStoreType(18);
				break;
			case "JWKBLOB":
				setSslServerCertStoreType(19);
				break;
			default:
				throw new CodedException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslServerCertSubject() {
		return client.GetDestinationAddress().GetSubjectName();
	}
	
	public void setSslServerCertSubject(string value) {
		try {
			client.GetDestinationAddress().SetAlias(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslServerCertDnsNames() {
		return client.GetDestinationAddress().GetDnsNames();
	}
	
	public string getSslServerCertThumbprintMD5() {
		return client.GetDestinationAddress().GetThumbprintMD5();
	}
	
	public string getSslServerCertThumbprintSHA1() {
		return client.GetDestinationAddress().GetThumbprintSHA1();
	}
	
	public string getSslServerCertThumbprintSHA256() {
		return client.GetDestinationAddress().GetThumbprintSHA256();
	}
	
	public string getSslServerCertKeyUsage() {
		return client.GetDestinationAddress().GetKeyUsageText();
	}
	
	public void setSslServerCertKeyUsage(string value) {
		try {
			client.GetDestinationAddress().SetKeyUsageText(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getSslServerCertKeyUsageFlags() {
		return client.GetDestinationAddress().GetKeyUsageBits();
	}
	
	public void setSslServerCertKeyUsageFlags(int value) {
		try {
			client.GetDestinationAddress().SetKeyUsageBits(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public string getSslServerCertCertificateVersion() {
		return client.GetDestinationAddress().GetCertificateVersion();
	}
	
	public int getSslStartMode() {
		return client.GetSslStartMode();
	}
	
	/// <summary>
	/// Maps 0 to 3 to AUTOMATIC, IMPLICIT, EXPLICIT and NONE; for example 1 returns "IMPLICIT", and
	/// 4 becomes an AdapterException.
	/// </summary>
	public string getSslStartModeName() {
		try {
			int value = getSslStartMode();
			switch (value) {
			case 0:
				return "AUTOMATIC";
			case 1:
				return "IMPLICIT";
			case 2:
				return "EXPLICIT";
			case 3:
				return "NONE";
			default:
				throw new CodedException("The Enum value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setSslStartMode(int value) {
		try {
			client.SetPort(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Case-insensitive names mapped onto the int overload: "explicit" calls setSslStartMode(2).
	/// </summary>
	public void setSslStartMode(string value) {
		try {
			// Checked before ToUpper so a null name becomes an AdapterException like any other
			// invalid name.
			if (value == null) {
				throw new CodedException("The Enum string value can't be null.");
			}
			switch (value.ToUpper()) {
			case "AUTOMATIC":
				setSslStartMode(0);
				break;
			case "IMPLICIT":
				setSslStartMode(1);
				break;
			case "EXPLICIT":
				setSslStartMode(2);
				break;
			case "NONE":
				setSslStartMode(3);
				break;
			default:
				throw new CodedException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public int getTimeout() {
		return ((BaseCodec)client).IsFinished();
	}
	
	/// <summary>
	/// OnLock is the same call the constructor makes with 0, so 0 is the starting value this setter
	/// overwrites.
	/// </summary>
	public void setTimeout(int value) {
		try {
			client.OnLock(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public bool getTransparent() {
		return client.IsRawMode();
	}
	
	/// <summary>
	/// The constructor calls SetBindAsTransmitter(false), which is the starting state this setter
	/// replaces.
	/// </summary>
	public void setTransparent(bool value) {
		try {
			client.SetBindAsTransmitter(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The three setUrgentData overloads follow the same pattern as setChannelInitData: raw array,
	/// CopyRange slice, and string encoded with the client's charset.
	/// </summary>
	public void setUrgentData(byte[] value) {
		try {
			client.SendBytes(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setUrgentData(byte[] value, int offset, int length) {
		try {
			client.SendBytes(StringUtil2.CopyRange(value, offset, length));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The charset is read from the client on each call, so a charset change affects the next call.
	/// </summary>
	public void setUrgentData(string value) {
		try {
			client.SendBytes(StringEncoder.GetBytes(value, client.GetCharset()));
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Passes the option number to SendWill unchanged; setWontOption does the same with SendWont.
	/// </summary>
	public void setWillOption(int value) {
		try {
			client.SendWill(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void setWontOption(int value) {
		try {
			client.SendWont(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The client is cast to AuthenticatorSettings and the string from Configure is returned as is.
	/// Only CodedException is wrapped; a failing cast throws InvalidCastException, which reaches
	/// the caller unwrapped.
	/// </summary>
	public string config(string value) {
		try {
			return ((AuthenticatorSettings)client).Configure(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The string goes to SendLine2 unchanged; encoding and line termination are left to the
	/// client.
	/// </summary>
	public void sendLine(string value) {
		try {
			client.SendLine2(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	public void connect() {
		try {
			client.GetMessageInServiceType();
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Failures during disconnect are wrapped like any other setter failure.
	/// </summary>
	public void disconnect() {
		try {
			client.Disconnect();
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// Reinitialize runs on the same client object; the client field is not replaced, and the
	/// receiver stays as it was.
	/// </summary>
	public void reset() {
		try {
			client.Reinitialize();
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}
	
	/// <summary>
	/// The caller's array is passed to Send without a copy.
	/// </summary>
	public void send(byte[] value) {
		try {
			client.Send(value);
		} catch (CodedException ex) {
			throw new AdapterException(ex);
		}
	}

	/// <summary>
	/// Each On method below follows one rule: forward the arguments unchanged to a single IReceiver
	/// method, and do nothing when BeanOp is null. They are virtual, so a subclass can override one
	/// to intercept an event without changing the others.
	/// </summary>
	public virtual void OnQuitChannel(int h) {
		if (BeanOp != null) {
			BeanOp.ReceiveCount(h);
		}
	}
	
	public virtual void OnStringPropertyNeeded(int h, string prop) {
		if (BeanOp != null) {
			BeanOp.ReceiveTagged(h, prop);
		}
	}
	
	public virtual void OnWebSite(string cookie, int uri, string reason) {
		if (BeanOp != null) {
			BeanOp.ReceiveTriple(cookie, uri, reason);
		}
	}
	
	public virtual void OnInterServClose(byte[] h) {
		if (BeanOp != null) {
			BeanOp.ReceiveBytes(h);
		}
	}
	
	public virtual void OnIntegerPropertyNeeded(int h, string prop) {
		if (BeanOp != null) {
			BeanOp.ReceiveIndexed(h, prop);
		}
	}
	
	public virtual void OnSize(int h) {
		if (BeanOp != null) {
			BeanOp.ReceiveSize(h);
		}
	}
	
	public virtual void OnFlag(int h) {
		if (BeanOp != null) {
			BeanOp.ReceiveFlag(h);
		}
	}
	
	public virtual void OnNewChannel(int h, string prop) {
		if (BeanOp != null) {
			BeanOp.ReceivePair(h, prop);
		}
	}
	
	/// <summary>
	/// The only callback with no arguments; it forwards the bare notification to ReceiveComplete.
	/// </summary>
	public virtual void OnNotifyEOP() {
		if (BeanOp != null) {
			BeanOp.ReceiveComplete();
		}
	}
	
	/// <summary>
	/// The bool array is passed by reference, so any element the receiver writes is visible to
	/// whoever called OnCertificateReceived after this method returns.
	/// </summary>
	public virtual void OnCertificateReceived(byte[] h, string atomicSIMOperationType, string resultToken, string setupString, bool[] isContinuationProfile) {
		if (BeanOp != null) {
			BeanOp.ReceiveBlock(h, atomicSIMOperationType, resultToken, setupString, isContinuationProfile);
		}
	}
	
	public virtual void OnDebugMessage(string h) {
		if (BeanOp != null) {
			BeanOp.ReceiveName(h);
		}
	}
	
	public virtual void OnShutdown(byte[] h) {
		if (BeanOp != null) {
			BeanOp.ReceiveRaw(h);
		}
	}
	
	public virtual void OnObjectPropertyNeeded(int h) {
		if (BeanOp != null) {
			BeanOp.ReceiveLevel(h);
		}
	}
	
	/// <summary>
	/// Last relay: with no receiver set, the event is dropped silently like every other callback.
	/// </summary>
	public virtual void OnMasterDBClosed(int h) {
		if (BeanOp != null) {
			BeanOp.ReceiveStatus(h);
		}
	}
}

}
