using System;

namespace App.Messaging
{
	/// <summary>
	/// Wraps one SnppClient and passes itself to it twice, as listener and as event target. Setters
	/// and loaders turn a CodedException from the client into an AdapterException, while plain
	/// getters let client exceptions through unchanged. Protocol events are forwarded to an
	/// optional ISender.
	/// </summary>
	internal class ConnectionAdapter : IPagerListener, IClientEvents, IDisposable
	{
		/// <summary>
		/// These values are indexes into SslModeNames, so the constants and that array must keep
		/// the same order. For example, SslModeExplicit = 2 maps to "EXPLICIT".
		/// </summary>
		public const int SslModeAutomatic = 0;
		public const int SslModeImplicit = 1;
		public const int SslModeExplicit = 2;
		public const int SslModeNone = 3;

		/// <summary>
		/// The array index is the proxy kind code returned by GetKind, so "SOCKS4" is 2. Reordering
		/// the entries changes the meaning of every stored code.
		/// </summary>
		private static readonly string[] ProxyTypeNames = { "NONE", "TUNNEL", "SOCKS4", "SOCKS5" };

		/// <summary>
		/// The array index is the store type code passed to CertificateHolder and SetStoreType. For
		/// example, "PFXFILE" is 2 and "JWKBLOB" is 19. New names may only be appended.
		/// </summary>
		private static readonly string[] StoreTypeNames =
		{
			"USER", "MACHINE", "PFXFILE", "PFXBLOB", "JKSFILE", "JKSBLOB", "PEMKEY_FILE", "PEMKEY_BLOB",
			"PUBLIC_KEY_FILE", "PUBLIC_KEY_BLOB", "SSHPUBLIC_KEY_BLOB", "P7BFILE", "P7BBLOB", "SSHPUBLIC_KEY_FILE",
			"PPKFILE", "PPKBLOB", "XMLFILE", "XMLBLOB", "JWKFILE", "JWKBLOB"
		};

		private static readonly string[] SslModeNames = { "AUTOMATIC", "IMPLICIT", "EXPLICIT", "NONE" };

		/// <summary>
		/// Set to null by Dispose. After that, every member except Dispose and SetEventSink throws
		/// NullReferenceException.
		/// </summary>
		private SnppClient client;
		/// <summary>
		/// Can be null, in which case raised events are dropped.
		/// </summary>
		private ISender eventSink;

		public ConnectionAdapter() : this(null)
		{
		}

		public ConnectionAdapter(ISender sink)
		{
			eventSink = sink;
			// Defaults are applied before the adapter is handed out: empty strings for the text
			// settings, no SSL, and 60 passed to OnLock.
			try
			{
				this.client = new SnppClient(this, this);
				this.client.SetCallName("");
				this.client.SetMessage("");
				this.client.SetPagerId("");
				this.client.SetSourceFilePath("");
				this.client.SetSslMode(SslModeNone);
				this.client.OnLock(60);
			}
			catch (CodedException)
			{
			}
		}

		/// <summary>
		/// Can be called more than once, because the null check makes every call after the first do
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if (this.client != null)
			{
				this.client.Dispose();
				this.client = null;
			}
		}

		/// <summary>
		/// Clones the array, so if the caller changes its array afterwards, the copy handed to the
		/// client is not affected. A null array is passed on as null.
		/// </summary>
		private static byte[] Copy(byte[] data)
		{
			return data != null ? (byte[])data.Clone() : null;
		}

		/// <summary>
		/// Maps a code to its name. Any value outside 0..Length-1 throws; for example, 4 throws for
		/// ProxyTypeNames, which has four entries.
		/// </summary>
		private static string NameOf(string[] names, int value)
		{
			if (value < 0 || value >= names.Length)
			{
				throw new CodedException("The Enum value '" + value + "' is invalid.");
			}
			return names[value];
		}

		/// <summary>
		/// Case-insensitive lookup by upper-casing the input, so "socks5" gives 3. ToUpper uses the
		/// current culture, so the match can depend on the locale. Null and unknown names throw.
		/// </summary>
		private static int ValueOf(string[] names, string name)
		{
			if (name == null)
			{
				throw new CodedException("The Enum string value can't be null.");
			}
			// Array.IndexOf returns -1 when the name is absent, and that case is rejected just
			// below.
			int index = Array.IndexOf(names, name.ToUpper());
			if (index < 0)
			{
				throw new CodedException("The Enum string value '" + name + "' is invalid.");
			}
			return index;
		}

		public void SetEventSink(ISender sink)
		{
			eventSink = sink;
		}

		public string GetServerAddress()
		{
			return this.client.GetCallName();
		}

		public void SetServerAddress(string value)
		{
			try { this.client.SetCallName(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetAccount(string value)
		{
			try { this.client.SetPendingLine(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public bool IsConnected()
		{
			return this.client.IsConnected();
		}

		public void SetEnabled(bool value)
		{
			try { this.client.SetEnabled(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Passing null removes the proxy settings object. Proxy getters and setters then depend on
		/// what the client returns from GetProxySettings.
		/// </summary>
		public void ClearCertificate()
		{
			try { this.client.SetProxySettings(null); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Replaces any existing proxy settings with a fresh ProxySettings2, discarding the earlier
		/// host, port, user and password.
		/// </summary>
		public void LoadCertificate()
		{
			try { this.client.SetProxySettings(new ProxySettings2()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public bool IsProxyEnabled()
		{
			return this.client.GetProxySettings().IsEnabled();
		}

		public void SetProxyEnabled(bool value)
		{
			try { this.client.GetProxySettings().SetEnabled(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetProxyTypeCode()
		{
			return this.client.GetProxySettings().GetKind();
		}

		public string GetProxyType()
		{
			// A code the client returns outside the name table comes back to the caller as an
			// AdapterException rather than an out-of-range index.
			try { return NameOf(ProxyTypeNames, GetProxyTypeCode()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetProxyTypeCode(int value)
		{
			try { this.client.GetProxySettings().SetKind(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// The name is converted to a code first, so an unknown name fails before the client is
		/// touched.
		/// </summary>
		public void SetProxyType(string value)
		{
			try { SetProxyTypeCode(ValueOf(ProxyTypeNames, value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetProxyHost()
		{
			return this.client.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string value)
		{
			try { this.client.GetProxySettings().SetHost(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetProxyUser()
		{
			return this.client.GetProxySettings().GetUser();
		}

		public void SetProxyUser(string value)
		{
			try { this.client.GetProxySettings().SetUser(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetProxyPort()
		{
			return this.client.GetProxySettings().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try { this.client.GetProxySettings().SetPort(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetProxyPassword()
		{
			return this.client.GetProxySettings().GetPassword();
		}

		public void SetProxyPassword(string value)
		{
			try { this.client.GetProxySettings().SetPassword(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public bool IsTraceEnabled()
		{
			return this.client.IsWrapped();
		}

		public string GetTraceFile()
		{
			return this.client.GetTraceFile();
		}

		public string GetCertificateStoreName()
		{
			return this.client.GetCertificateStoreName();
		}

		public void SetTraceFile(string value)
		{
			try { this.client.SetTraceFile(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetLogFile()
		{
			return this.client.GetContentKeyAlias();
		}

		public void SetLogFile(string value)
		{
			try { this.client.SetMessage(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetCertificatePath()
		{
			return this.client.GetPagerId();
		}

		public void SetCertificatePath(string value)
		{
			try { this.client.SetPagerId(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetPrivateKeyPath()
		{
			return this.client.IsFinished();
		}

		public void SetPrivateKeyPath(string value)
		{
			try { this.client.SetSourceFilePath(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetTimeout()
		{
			return this.client.GetPort();
		}

		public void SetTimeout(int value)
		{
			try { this.client.SetTimeout(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Passing null removes the holder. The store getters and setters below all call through
		/// GetCertificateStore.
		/// </summary>
		public void ClearCertificateStore()
		{
			try { this.client.SetCertificateStore(null); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Installs an empty holder, replacing any store loaded earlier.
		/// </summary>
		public void ResetCertificateStore()
		{
			try { this.client.SetCertificateStore(new CertificateHolder()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadCertificateStoreFromFile(string path)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(path)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// The bytes are copied before they reach the holder.
		/// </summary>
		public void LoadCertificateStoreFromBytes(byte[] data)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(Copy(data))); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadCertificateStoreWithType(int storeType, string store, string password, string subject)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(storeType, store, password, subject)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadCertificateStoreWithAlias(int storeType, string store, string password, string subject, string alias)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(storeType, store, password, subject, alias)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadCertificateStoreFromBlob(int storeType, string store, string password, byte[] encoded)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(storeType, store, password, Copy(encoded))); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadCertificateStoreFromBlobWithPassword(int storeType, byte[] store, string password, string subject)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(storeType, Copy(store), password, subject)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadCertificateStoreFromBlobWithAlias(int storeType, byte[] store, string password, string subject, string alias)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(storeType, Copy(store), password, subject, alias)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Both arrays are copied separately, so a null in either one is passed through as null.
		/// </summary>
		public void LoadCertificateStoreFromBlobs(int storeType, byte[] store, string password, byte[] encoded)
		{
			try { this.client.SetCertificateStore(new CertificateHolder(storeType, Copy(store), password, Copy(encoded))); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetKeyStoreNotBefore()
		{
			return this.client.GetCertificateStore().GetNotBefore();
		}

		public byte[] GetKeyStoreData()
		{
			return this.client.GetCertificateStore().GetEncoded();
		}

		public void SetKeyStoreData(byte[] value)
		{
			try { this.client.GetCertificateStore().SetPrivateKey(Copy(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Only the offset/length slice of value is used. How a slice out of range is reported is
		/// up to StringUtil2.CopyRange.
		/// </summary>
		public void SetKeyStoreDataRange(byte[] value, int offset, int length)
		{
			try { this.client.GetCertificateStore().SetPrivateKey(StringUtil2.CopyRange(value, offset, length)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// The string is converted to bytes by StringUtil2.GetLatin1Bytes before it is stored.
		/// </summary>
		public void SetKeyStoreFromString(string value)
		{
			try { this.client.GetCertificateStore().SetPrivateKey(StringUtil2.GetLatin1Bytes(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetKeyStoreNotAfter()
		{
			return this.client.GetCertificateStore().GetNotAfter();
		}

		public string GetKeyStoreEnhancedKeyUsage()
		{
			return this.client.GetCertificateStore().GetEnhancedKeyUsage();
		}

		public void SetKeyStoreEnhancedKeyUsage(string value)
		{
			try { this.client.GetCertificateStore().SetEnhancedKeyUsage(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetKeyStoreMd5Fingerprint()
		{
			return this.client.GetCertificateStore().GetMd5Fingerprint();
		}

		public string GetKeyStoreIssuerName()
		{
			return this.client.GetCertificateStore().GetIssuerName();
		}

		public string GetKeyStoreIssuer()
		{
			return this.client.GetCertificateStore().GetEncodedPrimary();
		}

		public bool HasKeyStorePrivateKey()
		{
			return this.client.GetCertificateStore().HasPrivateKey();
		}

		public string GetKeyStoreAlgorithm()
		{
			return this.client.GetCertificateStore().GetKeyAlgorithmText();
		}

		public string GetKeyStoreFormat()
		{
			return this.client.GetCertificateStore().GetPemPrimary();
		}

		public string GetKeyStoreKeyAlgorithm()
		{
			return this.client.GetCertificateStore().GetKeyAlgorithmName();
		}

		public void SetKeyStoreKeyAlgorithm(string value)
		{
			try { this.client.GetCertificateStore().SetKeyAlgorithm(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetKeyStoreKeySize()
		{
			return this.client.GetCertificateStore().GetKeySize();
		}

		public string GetKeyStoreSerialNumber()
		{
			return this.client.GetCertificateStore().GetKeyParams();
		}

		public string GetKeyStoreSignatureAlgorithm()
		{
			return this.client.GetCertificateStore().GetSignatureAlgorithm();
		}

		public byte[] GetKeyStoreRawData()
		{
			return this.client.GetCertificateStore().GetStoreBytes();
		}

		public void SetKeyStoreRawData(byte[] value)
		{
			try { this.client.GetCertificateStore().SetStoreBytes(Copy(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetKeyStoreRawDataRange(byte[] value, int offset, int length)
		{
			try { this.client.GetCertificateStore().SetStoreBytes(StringUtil2.CopyRange(value, offset, length)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetKeyStoreFromText(string value)
		{
			try { this.client.GetCertificateStore().SetStoreBytes(StringUtil2.GetLatin1Bytes(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetKeyStorePassword()
		{
			return this.client.GetCertificateStore().GetPassword();
		}

		public void SetKeyStorePassword(string value)
		{
			try { this.client.GetCertificateStore().SetPassword(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetKeyStoreType()
		{
			return this.client.GetCertificateStore().GetStoreType();
		}

		public string GetKeyStoreTypeName()
		{
			try { return NameOf(StoreTypeNames, GetKeyStoreType()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetKeyStoreType(int value)
		{
			try { this.client.GetCertificateStore().SetStoreType(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Takes a name such as "PEMKEY_FILE", which becomes 6, and then goes through the integer
		/// setter.
		/// </summary>
		public void SetKeyStoreTypeName(string value)
		{
			try { SetKeyStoreType(ValueOf(StoreTypeNames, value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetKeyStoreDescription()
		{
			return this.client.GetCertificateStore().GetSubjectName();
		}

		public void SetKeyStoreDescription(string value)
		{
			try { this.client.GetCertificateStore().SetAlias(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetKeyStoreDnsNames()
		{
			return this.client.GetCertificateStore().GetDnsNames();
		}

		public string GetKeyStoreThumbprintMD5()
		{
			return this.client.GetCertificateStore().GetSerialNumber();
		}

		public string GetKeyStoreThumbprintSHA1()
		{
			return this.client.GetCertificateStore().GetPublicKeyText();
		}

		public string GetKeyStoreThumbprintSHA256()
		{
			return this.client.GetCertificateStore().GetSignatureHashText();
		}

		public string GetKeyStoreKeyUsage()
		{
			return this.client.GetCertificateStore().GetKeyUsageText();
		}

		public void SetKeyStoreKeyUsage(string value)
		{
			try { this.client.GetCertificateStore().SetKeyUsageText(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetKeyStoreKeyUsageFlags()
		{
			return this.client.GetCertificateStore().GetKeyUsageBits();
		}

		public void SetKeyStoreKeyUsageFlags(int value)
		{
			try { this.client.GetCertificateStore().SetKeyUsageBits(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetKeyStoreCertificateVersion()
		{
			return this.client.GetCertificateStore().GetThumbprintHex();
		}

		/// <summary>
		/// Passing null removes the server certificate holder. The ServerKey members below reach it
		/// through GetServerCertificate.
		/// </summary>
		public void ClearServerCertificate()
		{
			try { this.client.SetServerCertificate(null); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Installs an empty holder, replacing any server certificate loaded earlier.
		/// </summary>
		public void ResetServerCertificate()
		{
			try { this.client.SetServerCertificate(new CertificateHolder()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadServerCertificateFromFile(string path)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(path)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// The bytes are copied, so later changes by the caller do not reach the stored
		/// certificate.
		/// </summary>
		public void LoadServerCertificateFromBytes(byte[] data)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(Copy(data))); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadServerCertificateWithType(int storeType, string store, string password, string subject)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(storeType, store, password, subject)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadServerCertificateWithAlias(int storeType, string store, string password, string subject, string alias)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(storeType, store, password, subject, alias)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadServerCertificateFromBlob(int storeType, string store, string password, byte[] encoded)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(storeType, store, password, Copy(encoded))); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadServerCertificateFromBlobWithPassword(int storeType, byte[] store, string password, string subject)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(storeType, Copy(store), password, subject)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void LoadServerCertificateFromBlobWithAlias(int storeType, byte[] store, string password, string subject, string alias)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(storeType, Copy(store), password, subject, alias)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Both arrays are copied separately, so a null in either one is passed through as null.
		/// </summary>
		public void LoadServerCertificateFromBlobs(int storeType, byte[] store, string password, byte[] encoded)
		{
			try { this.client.SetServerCertificate(new CertificateHolder(storeType, Copy(store), password, Copy(encoded))); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetServerKeyNotBefore()
		{
			return this.client.GetServerCertificate().GetNotBefore();
		}

		public byte[] GetServerKeyData()
		{
			return this.client.GetServerCertificate().GetEncoded();
		}

		public void SetServerKeyData(byte[] value)
		{
			try { this.client.GetServerCertificate().SetPrivateKey(Copy(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Only the offset/length slice of value is stored.
		/// </summary>
		public void SetServerKeyDataRange(byte[] value, int offset, int length)
		{
			try { this.client.GetServerCertificate().SetPrivateKey(StringUtil2.CopyRange(value, offset, length)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetServerKeyFromString(string value)
		{
			try { this.client.GetServerCertificate().SetPrivateKey(StringUtil2.GetLatin1Bytes(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetServerKeyNotAfter()
		{
			return this.client.GetServerCertificate().GetNotAfter();
		}

		public string GetServerKeyEnhancedKeyUsage()
		{
			return this.client.GetServerCertificate().GetEnhancedKeyUsage();
		}

		public void SetServerKeyEnhancedKeyUsage(string value)
		{
			try { this.client.GetServerCertificate().SetEnhancedKeyUsage(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetServerKeyMd5Fingerprint()
		{
			return this.client.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetServerKeyIssuerName()
		{
			return this.client.GetServerCertificate().GetIssuerName();
		}

		public string GetServerKeyIssuer()
		{
			return this.client.GetServerCertificate().GetEncodedPrimary();
		}

		public bool HasServerKeyPrivateKey()
		{
			return this.client.GetServerCertificate().HasPrivateKey();
		}

		public string GetServerKeyAlgorithm()
		{
			return this.client.GetServerCertificate().GetKeyAlgorithmText();
		}

		public string GetServerKeyFormat()
		{
			return this.client.GetServerCertificate().GetPemPrimary();
		}

		public string GetServerKeyKeyAlgorithm()
		{
			return this.client.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetServerKeyKeyAlgorithm(string value)
		{
			try { this.client.GetServerCertificate().SetKeyAlgorithm(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetServerKeyKeySize()
		{
			return this.client.GetServerCertificate().GetKeySize();
		}

		public string GetServerKeySerialNumber()
		{
			return this.client.GetServerCertificate().GetKeyParams();
		}

		public string GetServerKeySignatureAlgorithm()
		{
			return this.client.GetServerCertificate().GetSignatureAlgorithm();
		}

		public byte[] GetServerKeyRawData()
		{
			return this.client.GetServerCertificate().GetStoreBytes();
		}

		public void SetServerKeyRawData(byte[] value)
		{
			try { this.client.GetServerCertificate().SetStoreBytes(Copy(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetServerKeyRawDataRange(byte[] value, int offset, int length)
		{
			try { this.client.GetServerCertificate().SetStoreBytes(StringUtil2.CopyRange(value, offset, length)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetServerKeyFromText(string value)
		{
			try { this.client.GetServerCertificate().SetStoreBytes(StringUtil2.GetLatin1Bytes(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetServerKeyPassword()
		{
			return this.client.GetServerCertificate().GetPassword();
		}

		public void SetServerKeyPassword(string value)
		{
			try { this.client.GetServerCertificate().SetPassword(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetServerKeyType()
		{
			return this.client.GetServerCertificate().GetStoreType();
		}

		public string GetServerKeyTypeName()
		{
			try { return NameOf(StoreTypeNames, GetServerKeyType()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetServerKeyType(int value)
		{
			try { this.client.GetServerCertificate().SetStoreType(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Takes a name, case-insensitive, and maps it to its index in StoreTypeNames before
		/// setting it.
		/// </summary>
		public void SetServerKeyTypeName(string value)
		{
			try { this.SetServerKeyType(ValueOf(StoreTypeNames, value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetServerKeyDescription()
		{
			return this.client.GetServerCertificate().GetSubjectName();
		}

		public void SetServerKeyDescription(string value)
		{
			try { this.client.GetServerCertificate().SetAlias(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetServerKeyDnsNames()
		{
			return this.client.GetServerCertificate().GetDnsNames();
		}

		public string GetServerKeyThumbprintMD5()
		{
			return this.client.GetServerCertificate().GetSerialNumber();
		}

		public string GetServerKeyThumbprintSHA1()
		{
			return this.client.GetServerCertificate().GetPublicKeyText();
		}

		public string GetServerKeyThumbprintSHA256()
		{
			return this.client.GetServerCertificate().GetSignatureHashText();
		}

		public string GetServerKeyKeyUsage()
		{
			return this.client.GetServerCertificate().GetKeyUsageText();
		}

		public void SetServerKeyKeyUsage(string value)
		{
			try { this.client.GetServerCertificate().SetKeyUsageText(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetServerKeyKeyUsageFlags()
		{
			return this.client.GetServerCertificate().GetKeyUsageBits();
		}

		public void SetServerKeyKeyUsageFlags(int value)
		{
			try { this.client.GetServerCertificate().SetKeyUsageBits(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetServerKeyCertificateVersion()
		{
			return this.client.GetServerCertificate().GetThumbprintHex();
		}

		public bool IsSecure()
		{
			return this.client.IsSecure();
		}

		public void SetSecure(bool value)
		{
			try { this.client.SetSecure(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// The ClientKey members reach the client certificate holder through GetClientCertificate.
		/// This class offers no method that loads or clears that holder.
		/// </summary>
		public string GetClientKeyNotBefore()
		{
			return this.client.GetClientCertificate().GetNotBefore();
		}

		public byte[] GetClientKeyData()
		{
			return this.client.GetClientCertificate().GetEncoded();
		}

		public void SetClientKeyData(byte[] value)
		{
			try { this.client.GetClientCertificate().SetPrivateKey(Copy(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Only the offset/length slice of value is stored.
		/// </summary>
		public void SetClientKeyDataRange(byte[] value, int offset, int length)
		{
			try { this.client.GetClientCertificate().SetPrivateKey(StringUtil2.CopyRange(value, offset, length)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetClientKeyFromString(string value)
		{
			try { this.client.GetClientCertificate().SetPrivateKey(StringUtil2.GetLatin1Bytes(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetClientKeyNotAfter()
		{
			return this.client.GetClientCertificate().GetNotAfter();
		}

		public string GetClientKeyEnhancedKeyUsage()
		{
			return this.client.GetClientCertificate().GetEnhancedKeyUsage();
		}

		public void SetClientKeyEnhancedKeyUsage(string value)
		{
			try { this.client.GetClientCertificate().SetEnhancedKeyUsage(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetClientKeyMd5Fingerprint()
		{
			return this.client.GetClientCertificate().GetMd5Fingerprint();
		}

		public string GetClientKeyIssuerName()
		{
			return this.client.GetClientCertificate().GetIssuerName();
		}

		public string GetClientKeyIssuer()
		{
			return this.client.GetClientCertificate().GetEncodedPrimary();
		}

		public bool HasClientKeyPrivateKey()
		{
			return this.client.GetClientCertificate().HasPrivateKey();
		}

		public string GetClientKeyAlgorithm()
		{
			return this.client.GetClientCertificate().GetKeyAlgorithmText();
		}

		public string GetClientKeyFormat()
		{
			return this.client.GetClientCertificate().GetPemPrimary();
		}

		public string GetClientKeyKeyAlgorithm()
		{
			return this.client.GetClientCertificate().GetKeyAlgorithmName();
		}

		public void SetClientKeyKeyAlgorithm(string value)
		{
			try { this.client.GetClientCertificate().SetKeyAlgorithm(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetClientKeyKeySize()
		{
			return this.client.GetClientCertificate().GetKeySize();
		}

		public string GetClientKeySerialNumber()
		{
			return this.client.GetClientCertificate().GetSerialNumberHex();
		}

		public string GetClientKeySignatureAlgorithm()
		{
			return this.client.GetClientCertificate().GetSignatureAlgorithm();
		}

		public byte[] GetClientKeyRawData()
		{
			return this.client.GetClientCertificate().GetStoreBytes();
		}

		public void SetClientKeyRawData(byte[] value)
		{
			try { this.client.GetClientCertificate().SetStoreBytes(Copy(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetClientKeyRawDataRange(byte[] value, int offset, int length)
		{
			try { this.client.GetClientCertificate().SetStoreBytes(StringUtil2.CopyRange(value, offset, length)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetClientKeyFromText(string value)
		{
			try { this.client.GetClientCertificate().SetStoreBytes(StringUtil2.GetLatin1Bytes(value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetClientKeyPassword()
		{
			return this.client.GetClientCertificate().GetPassword();
		}

		public void SetClientKeyPassword(string value)
		{
			try { this.client.GetClientCertificate().SetPassword(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetClientKeyType()
		{
			return this.client.GetClientCertificate().GetStoreType();
		}

		public string GetClientKeyTypeName()
		{
			try { return NameOf(StoreTypeNames, GetClientKeyType()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetClientKeyType(int value)
		{
			try { this.client.GetClientCertificate().SetStoreType(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Takes a name, case-insensitive, and maps it to its index in StoreTypeNames before
		/// setting it.
		/// </summary>
		public void SetClientKeyTypeName(string value)
		{
			try { this.SetClientKeyType(ValueOf(StoreTypeNames, value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetClientKeyDescription()
		{
			return this.client.GetClientCertificate().GetSubjectName();
		}

		public void SetClientKeyDescription(string value)
		{
			try { this.client.GetClientCertificate().SetAlias(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetClientKeyDnsNames()
		{
			return this.client.GetClientCertificate().GetDnsNames();
		}

		public string GetClientKeyThumbprintMD5()
		{
			return this.client.GetClientCertificate().GetThumbprintMD5();
		}

		public string GetClientKeyThumbprintSHA1()
		{
			return this.client.GetClientCertificate().GetThumbprintSHA1();
		}

		public string GetClientKeyThumbprintSHA256()
		{
			return this.client.GetClientCertificate().GetThumbprintSHA256();
		}

		public string GetClientKeyKeyUsage()
		{
			return this.client.GetClientCertificate().GetKeyUsageText();
		}

		public void SetClientKeyKeyUsage(string value)
		{
			try { this.client.GetClientCertificate().SetKeyUsageText(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetClientKeyKeyUsageFlags()
		{
			return this.client.GetClientCertificate().GetKeyUsageBits();
		}

		public void SetClientKeyKeyUsageFlags(int value)
		{
			try { this.client.GetClientCertificate().SetKeyUsageBits(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string GetClientKeyCertificateVersion()
		{
			return this.client.GetClientCertificate().GetCertificateVersion();
		}

		public int GetSslMode()
		{
			return this.client.GetSslMode();
		}

		/// <summary>
		/// A mode outside 0..3 comes back as an AdapterException.
		/// </summary>
		public string GetSslModeName()
		{
			try { return NameOf(SslModeNames, GetSslMode()); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void SetSslMode(int value)
		{
			try { this.client.SetSslMode(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// Takes a name such as "implicit", which becomes SslModeImplicit (1), and then goes
		/// through the integer setter.
		/// </summary>
		public void SetSslModeName(string value)
		{
			try { this.SetSslMode(ValueOf(SslModeNames, value)); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public int GetConnectionState()
		{
			// The cast to BaseCodec selects that type's IsFinished, which returns an int state.
			return ((BaseCodec)this.client).IsFinished();
		}

		/// <summary>
		/// The constructor passes 60 to this same call, so that is the value in effect until this
		/// setter is used.
		/// </summary>
		public void SetBufferSize(int value)
		{
			try { this.client.OnLock(value); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public string TranslateMessage(string message)
		{
			// The cast picks the AuthenticatorSettings implementation of TranslateMessage.
			try { return ((AuthenticatorSettings)this.client).TranslateMessage(message); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void Open()
		{
			try { this.client.GetText(); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void Close()
		{
			try { this.client.Disconnect(); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void Connect()
		{
			try { this.client.Connect(); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void Disconnect()
		{
			try { this.client.ResetSession(); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void Reconnect()
		{
			try { this.client.Reinitialize(); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		public void Flush()
		{
			try { this.client.GetDestinationStream(); }
			catch (CodedException ex) { throw new AdapterException(ex); }
		}

		/// <summary>
		/// The Raise methods are virtual so a subclass can intercept events. Each one forwards only
		/// when a sink is set and does nothing otherwise.
		/// </summary>
		public virtual void RaiseMessage(string source, int code, string text)
		{
			// The sink is read again on every event, so SetEventSink takes effect from the next
			// event onward.
			if (eventSink != null)
			{
				eventSink.SendTriple(source, code, text);
			}
		}

		public virtual void RaiseCodeMessage(int code, string text)
		{
			if (eventSink != null)
			{
				eventSink.SendTagged(code, text);
			}
		}

		public virtual void RaiseStatusChanged(int code, string text)
		{
			if (eventSink != null)
			{
				eventSink.SendLabeled(code, text);
			}
		}

		/// <summary>
		/// The data and flags arrays are passed to the sink as they are, without copying.
		/// </summary>
		public virtual void OnCertificateReceived(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (eventSink != null)
			{
				eventSink.SendBlock(data, first, second, third, flags);
			}
		}

		public virtual void OnDebugMessage(string text)
		{
			if (eventSink != null)
			{
				eventSink.SendName(text);
			}
		}
	}
}
