/*
 * Loads one key and any number of X.509 certificates from PEM blocks, raw certificate bytes, SSH
 * public key lines, PuTTY key files or XML key markup, then answers lookups against them. Open
 * records the passphrase and store type and hands the bytes to LoadStoreData. LoadStoreData picks
 * a parser from the store type and the PEM labels, puts the key in Key and the certificates in
 * Entries, and generates a self-signed certificate when a private key arrives without one.
 * SetPassword must come before Open, because that password is passed into each key object as it is
 * built. SelectIdentity, GetPublicKey, GetPublicKeyPem and GetCertificateChain search Entries by
 * subject text, serial or raw certificate bytes. Several store-writing members only throw
 * MailException 702.
 */
using System;
using System.Security.Cryptography;

namespace App.Messaging {
	
	
	/// <summary>  Certificate and key store read from PEM, SSH, PuTTY or XML data.
	/// 
	/// </summary>
	internal class CertificateStore2 : PlatformInfo, IKeyStore {
		/// <summary>
		/// Expected leading value of OpenSSH private key data; ReadOpenSshPrivateKey compares it
		/// ignoring case.
		/// </summary>
		public const string AuthMagic = "openssh-key-v1";
		/// <summary>
		/// The store's single key. Each key block read during a load replaces it, so the last one
		/// wins, and several lookups prefer it over certificates.
		/// </summary>
		protected internal KeyBase Key;
		/// <summary>
		/// Store type from the last Open; LoadStoreData decides from its own argument, not from
		/// this field.
		/// </summary>
		protected internal int StoreType;
		/// <summary>
		/// For store types 6, 8, 13, 14 and 16, holds the text given to Open before ReadFileBytes
		/// replaced it; Reset clears it.
		/// </summary>
		protected internal string DecodedData;
		/// <summary>
		/// Normalised by SetPassword and passed unchanged into every key object built during a
		/// load; decryption uses Passphrase instead.
		/// </summary>
		protected internal string Password = "";
		/// <summary>
		/// Decrypts encrypted key material. When a PEM block has no label, a non-empty value also
		/// makes the block be read as a private key.
		/// </summary>
		protected internal string Passphrase = "";
		/// <summary>
		/// StoreEntry items in load order. Nothing here clears it, so repeated Open calls append.
		/// </summary>
		protected internal ObjectList3 Entries = new ObjectList3();
		/// <summary>
		/// Set by SelectIdentity to the GetIssuerName text of the matched certificate.
		/// </summary>
		protected internal string Subject = "";
		protected internal byte[] LastResult = PlatformInfo.EmptyBytes;
		protected internal byte[] PublicKeyBlob = PlatformInfo.EmptyBytes;
		/// <summary>
		/// Non-empty once a public key is loaded (the whole PEM block text, or the SSH key bytes).
		/// While set, SelectIdentity describes this key instead of any certificate.
		/// </summary>
		protected internal byte[] PublicKeyData = PlatformInfo.EmptyBytes;
		
		protected internal CertificateStore2():base(new System.Object())	{
		}
		
		/// <summary>
		/// Null becomes empty and a lone "*" also becomes empty, so both mean no password.
		/// </summary>
		public void  SetPassword(string password)			{
			this.Password = StringUtilities.NullToEmpty(password);
			if (this.Password.Equals("*")) {
				this.Password = "";
			}
		}
		
		
		/// <summary>
		/// Passphrase and StoreType are assigned before LoadStoreData runs because the loader reads
		/// this.Passphrase when it decides the key kind and when it decrypts.
		/// </summary>
		public virtual void  Open(int storeType, byte[] data, string passphrase)			{
			this.Passphrase = passphrase;
			this.StoreType = storeType;
			this.LoadStoreData(storeType, data);
		}
		
		
		/// <summary>
		/// Only DecodedData is cleared; Key, Entries and PublicKeyData stay as they are.
		/// </summary>
		public virtual void  Reset()			{
			this.DecodedData = null;
		}


		/// <summary>
		/// PEM blocks are tried first for every store type; only when none match does the store
		/// type choose a raw format. Data that fits no accepted form raises MailException 271,
		/// while empty text returns without adding anything.
		/// </summary>
		private void  LoadStoreData(int storeType, byte[] data)			{
			string text = StringUtilities.ToText(data);
			switch (storeType) {
				
				case 6: 
				case 8: 
				case 13: 
				case 14: 
				case 16: 
					
					// These types carry text that is kept in DecodedData and passed to
					// ReadFileBytes. The returned bytes and their text replace the input for every
					// later step.
					this.DecodedData = text;
					data = PemKeyHelper.ReadFileBytes(text);
					text = StringUtilities.ToText(data);
					break;
				}

			// Null or empty text ends the load with no entry, no key and no generated certificate.
			if (StringUtilities.IsNullOrEmpty(text))
				return ;
			// Entry count before this load. It is compared at the end to tell whether this load
			// added a certificate.
			int entryCount = this.Entries.Size();
			RegexMatchCursor match = PemKeyHelper.PemBlockRegex.d(text);
			if (match.HasAnyMatch()) {
				do {
					// Group 0 is the whole match and may be kept as PublicKeyData; the other
					// groups feed the certificate or key decision below.
					string block = match.GetGroupValue(0);
					string label = match.GetGroupValue(3);
					string keyFormat = match.GetGroupValue(5);
					string keyKind = match.GetGroupValue(7);
					string headers = match.GetGroupValue(8);
					string body = match.GetGroupValue(9);
					// For an unlabeled block, types 6 to 9 reject it, and types 10 and 13 build an
					// SSH2 format from the matched kind ("PUBLIC" gives "SSH2 PUBLIC"). Other
					// types keep the matched format. The kind is then overwritten from the
					// passphrase, so the format must be built first.
					if (label == null || label.Length == 0) {
						switch (storeType) {
							
							case 6:
							case 7:
							case 8:
							case 9:
								
								throw new MailException(271, "Cannot open certificate store: public key encoding method is unknown.");
							
							case 10:
							case 13:
								
								keyFormat = "SSH2 " + keyKind;
								break;
							}
						if (this.Passphrase != null && this.Passphrase.Length > 0) {
							keyKind = "PRIVATE";
						}
						else {
							keyKind = "PUBLIC";
						}
					}
					// A CERTIFICATE label, in any case, sends the padded body bytes to
					// ParseCertificate. The new entry caches the GetIssuerName text as its
					// Subject.
					if (label != null && StringHelper.EqualsIgnoreCase(label, "CERTIFICATE")) {
						StoreEntry entry = new StoreEntry();
						entry.Certificate = ParseCertificate(PemKeyHelper.EnsureSignPadding(StringUtilities.ToBytes(body)));
						entry.Subject = GetIssuerName(entry.Certificate);
						this.Entries.Add(entry);
					}
					else {
						// A public block keeps its full block text in PublicKeyData, which later
						// changes what SelectIdentity reports.
						if (StringUtilities.EqualsIgnoreCase(keyKind, "PUBLIC")) {
							this.PublicKeyData = StringUtilities.ToBytes(block);
						}
						// Every block that is not a certificate goes to ReadKeyFromText; an error
						// there propagates and stops the load partway.
						Key = ReadKeyFromText(body, this.Passphrase, headers, keyKind, keyFormat, this.Password);
					}
				}
				while (match.MoveNext());
			}
			else if (storeType == 8 || storeType == 9) {
				// Types 8 and 9 without PEM parse the bytes as one certificate. A parse failure
				// becomes MailException 271 with the cause attached.
				try {
					StoreEntry entry = new StoreEntry();
					entry.Certificate = ParseCertificate(PemKeyHelper.EnsureSignPadding(data));
					entry.Subject = GetIssuerName(entry.Certificate);
					this.Entries.Add(entry);
				}
				catch (MailException error) {
					throw new MailException(error, 271, "Invalid certificate.");
				}
			}
			else if (storeType == 13 || storeType == 10) {
				// Types 10 and 13 without PEM use group 6 as UTF-8 bytes when the SSH public key
				// pattern matches, and the whole input otherwise. Either way the bytes are read as
				// "SSH2 PUBLIC" and kept in PublicKeyData.
				match = PemKeyHelper.SshPublicKeyRegex.d(text);
				if (match.HasAnyMatch()) {
					text = match.GetGroupValue(6);
					data = StringUtilities.GetUtf8Bytes(text);
				}
				this.PublicKeyData = data;
				Key = ReadKey(data, "", "", "PUBLIC", "SSH2 PUBLIC", this.Password);
			}
			else if (storeType == 14 || storeType == 15) {
				// Types 14 and 15 require the text to match the PPK pattern; otherwise
				// MailException 271 is raised.
				match = PemKeyHelper.PuttyKeyRegex.d(text);
				if (match.HasAnyMatch()) {
					Key = ReadPuttyKey(match, this.Passphrase, this.Password);
				}
				else {
					throw new MailException(271, "Cannot open certificate store: PPK encoding method is unknown.");
				}
			}
			else if (storeType == 16 || storeType == 17) {
				// Types 16 and 17 need one of the three element names in the text before the
				// markup is parsed into a DOM and walked. Certificates go straight into Entries,
				// only the first key found becomes Key, and finding neither raises 271.
				if (text.IndexOf("DSAKeyValue") >= 0 || text.IndexOf("RSAKeyValue") >= 0 || text.IndexOf("X509Data") >= 0) {
					MarkupParser parser = new MarkupParser(null, new System.Object());
					parser.SetBuildDom(true);
					parser.FeedText(text);
					ObjectList3 keys = new ObjectList3();
					CollectXmlEntries(parser.RootNode, this.Password, this.Entries, keys);
					if (this.Entries.Size() <= 0 && keys.Size() <= 0) {
						throw new MailException(271, "Cannot open certificate store: XML encoding method is unknown.");
					}
					if (keys.Size() > 0) {
						Key = (KeyBase) keys.Get(0);
					}
				}
				else {
					throw new MailException(271, "Cannot open certificate store: XML encoding method is unknown.");
				}
			}
			else if (storeType == 7 || storeType == 6) {
				// Types 6 and 7 use the same certificate parse as 8 and 9, but the cause is
				// dropped from the error.
				try {
					StoreEntry entry = new StoreEntry();
					entry.Certificate = ParseCertificate(PemKeyHelper.EnsureSignPadding(data));
					entry.Subject = GetIssuerName(entry.Certificate);
					this.Entries.Add(entry);
				}
				catch (MailException) {
					string message = "Cannot open certificate store: could not read store data.";
					throw new MailException(271, message);
				}
			}
			else {
				string message = "Cannot open certificate store: could not read store data.";
				throw new MailException(271, message);
			}
			// A private key with no certificate added by this load gets a generated self-signed
			// certificate flagged IsGenerated, so identity lookups still find an entry. A
			// public-only key gets none, and entries from an earlier Open do not count.
			if (this.Entries.Size() == entryCount && Key != null && Key.GetPrivateKey() != null) {
				StoreEntry generated = new StoreEntry();
				generated.Certificate = CreateSelfSignedCertificate(Key);
				StringUtilities.CloneBytes(this.GetRawCertificate(generated.Certificate));
				generated.Subject = GetIssuerName(generated.Certificate);
				generated.IsGenerated = true;
				this.Entries.Add(generated);
			}
		}


		/// <summary>
		/// Algorithm code 2 uses the DSA builder, 3 the EC builder and any other code the RSA
		/// builder. The casts throw InvalidCastException if the key parts are of other types. The
		/// subject is CN=pem_key_ plus a new GUID hex string, so every call differs.
		/// CipherException is rewrapped as MailException.
		/// </summary>
		private static ExtendedCertificateOrCertificate CreateSelfSignedCertificate(KeyBase key)		{
			ExtendedCertificateOrCertificate result = new ExtendedCertificateOrCertificate();
			System.Object parameters = null;
			if (key.GetAlgorithm() == 2) {
				parameters = PemKeyHelper.BuildDsaParameters((DsaPrivateKeyStructure) key.GetPrivateKey(), (IRecordSource) key.GetPublicKey());
			}
			else if (key.GetAlgorithm() == 3) {
				parameters = PemKeyHelper.BuildEcParameters((qEv) key.GetPrivateKey(), (CurveInfo) key.GetPublicKey());
			}
			else {
				parameters = PemKeyHelper.BuildRsaParameters((ICompositeSource) key.GetPrivateKey(), (RsaPublicKey2) key.GetPublicKey());
			}
			try {
				result.CertificateChoice = PemKeyHelper.BuildCertificate(parameters, "CN=pem_key_" + StringUtilities.NewGuidHex(), 1, 0, 365, null, null, "SHA1");
			}
			catch (CipherException error) {
				throw new MailException(error);
			}
			return result;
		}


		/// <summary>
		/// A new certificate holder is given the bytes and returned; any exception from the parse
		/// reaches the caller.
		/// </summary>
		private static ExtendedCertificateOrCertificate ParseCertificate(byte[] data)		{
			ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
			certificate.j(data);
			return certificate;
		}


		/// <summary>
		/// Depth-first walk that adds certificates to one list and keys to the other. An X509Data
		/// node is used only through its X509Certificate child; without that child it adds nothing
		/// and its children are not visited. RSAKeyValue and DSAKeyValue nodes add one key each and
		/// are not descended into. All other nodes are recursed.
		/// </summary>
		private static void  CollectXmlEntries(ElementNode node, string password, ObjectList3 certificates, ObjectList3 keys)		{
			if (node == null) {
				return ;
			}
			if (node.MatchesName("X509Data"))
			{
				ElementNode certificateNode = node.FindChild("X509Certificate");
				if (certificateNode != null) {
					StoreEntry entry = new StoreEntry();
					entry.Certificate = ParseCertificate(StringUtilities.DecodeBase64(certificateNode.GetText()));
					entry.Subject = GetIssuerName(entry.Certificate);
					certificates.Add(entry);
					return ;
				}
			}
			else {
				if (node.MatchesName("RSAKeyValue")) {
					RSAParameters rsaParameters;
					rsaParameters = new RSAParameters();
					// Children are matched by element name and base64-decoded. Unknown names are
					// skipped, and absent ones leave their field null.
					for (int index = 0; index < node.GetChildCount(); index++) {
						ElementNode child = node.GetChildAt(index);
						if (child.MatchesName("Modulus")) {
							rsaParameters.Modulus = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Exponent")) {
							rsaParameters.Exponent = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("D")) {
							rsaParameters.D = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("P")) {
							rsaParameters.P = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Q")) {
							rsaParameters.Q = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("InverseQ")) {
							rsaParameters.InverseQ = StringUtilities.DecodeBase64(child.GetText());
						}
					}
					// password is stored with the key object; it plays no part in reading these
					// values.
					keys.Add(new RsaParametersKey(rsaParameters, password));
					return ;
				}
				if (node.MatchesName("DSAKeyValue")) {
					DsaParameters dsaParameters = new DsaParameters();
					// Same name matching as the RSA case, over the five DSA fields.
					for (int index = 0; index < node.GetChildCount(); index++) {
						ElementNode child = node.GetChildAt(index);
						if (child.MatchesName("P")) {
							dsaParameters.P = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Q")) {
							dsaParameters.Q = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("G")) {
							dsaParameters.G = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Y")) {
							dsaParameters.Y = StringUtilities.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("X")) {
							dsaParameters.X = StringUtilities.DecodeBase64(child.GetText());
						}
					}
					keys.Add(new DsaParametersKey(dsaParameters, password));
					return ;
				}
				else {
					for (int index = 0; index < node.GetChildCount(); index++) {
						CollectXmlEntries(node.GetChildAt(index), password, certificates, keys);
					}
				}
			}
		}


		/// <summary>
		/// Group 3 names the encryption, group 6 holds the public blob and group 8 the private
		/// blob. The private blob is decrypted with the passphrase before the key type is known.
		/// The algorithm name in the public blob picks the RSA or DSA builder, which receives both
		/// readers; any other name raises 271.
		/// </summary>
		private static KeyBase ReadPuttyKey(RegexMatchCursor match, string passphrase, string password)		{
			string encryption = match.GetGroupValue(3);
			string publicBlob = match.GetGroupValue(6);
			ByteReader privateReader = new ByteReader(PemKeyHelper.DecryptPkcs8Body(PemKeyHelper.EnsureSignPadding(StringUtilities.ToBytes(match.GetGroupValue(8))), passphrase, encryption));
			ByteReader publicReader = new ByteReader(PemKeyHelper.EnsureSignPadding(StringUtilities.ToBytes(publicBlob)));
			string algorithm = "";
			try {
				// A failure while reading the algorithm name is reported as a malformed key
				// structure, with the cause attached.
				algorithm = publicReader.Tc();
			}
			catch (MailException error) {
				string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
				throw new MailException(error, 271, message);
			}
			if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-rsa")) {
				return new RsaPrivateKeyFromParts(publicReader, privateReader, password);
			}
			else if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-dss")) {
				return new DsaKeyFromParts(publicReader, privateReader, password);
			}
			throw new MailException(271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
		}


		/// <summary>
		/// Only turns the PEM body text into bytes; all decoding happens in ReadKey.
		/// </summary>
		private static KeyBase ReadKeyFromText(string body, string passphrase, string headers, string keyKind, string keyFormat, string password)		{
			return ReadKey(StringUtilities.ToBytes(body), passphrase, headers, keyKind, keyFormat, password);
		}


		/// <summary>
		/// keyFormat chooses the decoder, and keyKind matters only for formats other than the SSH2
		/// ones. Header lines are scanned first for DEK-Info, which supplies the cipher and IV of
		/// classic encrypted PEM. Any path that leaves key null, such as an unlisted format or an
		/// unmatched SSH2 key type, ends in MailException 271.
		/// </summary>
		private static KeyBase ReadKey(byte[] data, string passphrase, string headers, string keyKind, string keyFormat, string password)		{
			byte[] iv = null;
			string cipherName = null;
			bool isPrivate = keyKind != null && StringHelper.EqualsIgnoreCase(keyKind, "PRIVATE");
			KeyBase key = null;
			// Each header line yields a name and a value. Only DEK-Info is used, and a later
			// DEK-Info line overrides an earlier one.
			if (headers != null && headers.Length > 0) {
				var header = PemKeyHelper.HeaderFieldRegex.d(headers);
				if (header.HasAnyMatch()) {
					do {
						string name = header.GetGroupValue(1);
						string value = header.GetGroupValue(2);
						if (value != null && value.Length > 0) {
							value = value.Trim();
							if (StringHelper.EqualsIgnoreCase(name, "DEK-Info")) {
								// The value is split on commas: the first part is the cipher name
								// and the second goes through DecodeBytes to become the IV. For
								// example, "AES-128-CBC,A1B2..." gives cipherName "AES-128-CBC".
								string[] parts = StringUtilities.Split(value, ",", true);
								cipherName = parts[0];
								iv = StringUtilities.DecodeBytes(8, StringUtilities.ToBytes(parts[1]));
							}
						}
					}
					while (header.MoveNext());
				}
			}
			// Padding is applied here once for every branch below, which is why ReadPkcs8Key is
			// called with decode false.
			data = PemKeyHelper.EnsureSignPadding(data);
			// SSH2 encrypted data must open with a fixed header value. After it come an ignored
			// field, the key type, the cipher name and the encrypted body, taken in that order.
			// The body is decrypted before the type is examined.
			if (StringHelper.EqualsIgnoreCase(keyFormat, "SSH2 ENCRYPTED PRIVATE")) {
				ByteReader encryptedReader = new ByteReader(data);
				string keyType;
				if (encryptedReader.Td() != 1064303083) {
					string message = "Cannot open certificate store: invalid header in \"" + keyFormat + "\" data.";
					throw new MailException(271, message);
				}
				encryptedReader.Td();
				keyType = encryptedReader.Tc();
				cipherName = encryptedReader.Tc();
				data = encryptedReader.TO();
				data = PemKeyHelper.DecryptPemBody(data, passphrase, cipherName, null, true);
				// The key type is lower-cased and matched by prefix, so longer names that start
				// with a listed prefix are accepted. An unmatched type leaves key null.
				keyType = keyType.ToLower();
				if (keyType.StartsWith("if-modn{sign{rsa")) {
					key = new RsaPrivateKeyReader2(data, password);
				}
				else if (keyType.StartsWith("dl-modp{sign{dsa")) {
					key = new DsaPrivateKeyReader2(data, password);
				}
				else if (keyType.StartsWith("ec-modp")) {
					key = new EcPrivateKeyInfoReader(data, password);
				}
			}
			else if (StringHelper.EqualsIgnoreCase(keyFormat, "SSH2 PUBLIC")) {
				// The algorithm name at the start of the blob picks the reader, and the same
				// ByteReader is handed on. ECDSA names match by prefix.
				ByteReader publicReader = new ByteReader(data);
				string algorithm = "";
				try {
					algorithm = publicReader.Tc();
				}
				catch (MailException error) {
					string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
					throw new MailException(error, 271, message);
				}
				if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-rsa")) {
					key = new RsaPublicKeyReader2(publicReader, password);
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-dss")) {
					key = new DsaPublicKeyReader(publicReader, password);
				}
				else if (algorithm.StartsWith("ecdsa-sha2-")) {
					key = new EcPublicKeyFromReader(publicReader, password);
				}
				
				else {
					string message = "Cannot open certificate store: unrecognized SSH public key algorithm.";
					throw new MailException(271, message);
				}
			}
			else if (isPrivate) {
				// The PKCS8 path is taken only when no DEK-Info header supplied a cipher or IV. A
				// PRIVATE block with DEK-Info goes to the legacy decryption branch instead.
				if (cipherName == null && iv == null && (StringHelper.EqualsIgnoreCase(keyFormat, "ENCRYPTED PRIVATE") || StringHelper.EqualsIgnoreCase(keyFormat, "PRIVATE"))) {
					key = ReadPkcs8Key(data, false, StringHelper.EqualsIgnoreCase(keyFormat, "ENCRYPTED PRIVATE"), passphrase, password);
				}
				else if (StringHelper.EqualsIgnoreCase(keyFormat, "OPENSSH PRIVATE")) {
					// OpenSSH data carries its own KDF and cipher fields, so headers and the
					// DEK-Info values are not used here.
					key = ReadOpenSshPrivateKey(data, passphrase, password);
				}
				else {
					// Legacy PEM: the body is decrypted with the header's cipher and IV, then
					// parsed by RSA, DSA or EC format. Any other format leaves key null.
					data = PemKeyHelper.DecryptPemBody(data, passphrase, cipherName, iv, false);
					if (StringHelper.EqualsIgnoreCase(keyFormat, "RSA PRIVATE")) {
						key = new EncryptedRsaKeyReader(data, password);
					}
					else if (StringHelper.EqualsIgnoreCase(keyFormat, "DSA PRIVATE")) {
						key = new EncryptedDsaKeyReader(data, password);
					}
					else if (StringHelper.EqualsIgnoreCase(keyFormat, "EC PRIVATE")) {
						key = new EcKeyBlobReader(data, password);
					}
				}
			}
			else if (StringHelper.EqualsIgnoreCase(keyFormat, "RSA PUBLIC")) {
				key = new Pkcs1RsaKeyReader(data, password);
			}
			else if (StringHelper.EqualsIgnoreCase(keyFormat, "DSA PUBLIC")) {
				key = new Pkcs8DsaKeyReader(data, password);
			}
			else if (StringHelper.EqualsIgnoreCase(keyFormat, "EC PUBLIC")) {
				key = new EcPublicKeyInfoReader(data, password);
			}
			else if (StringHelper.EqualsIgnoreCase(keyFormat, "PUBLIC")) {
				key = ReadPublicKeyInfo(data, password);
			}
			
			
			if (key == null) {
				string message = "Cannot open certificate store: the private key format is unknown.";
				throw new MailException(271, message);
			}
			return key;
		}
		
		/// <summary>
		/// When kdfName is bcrypt (ignoring case), fills key and iv from 48 derived bytes. For any
		/// other name it does nothing and leaves both arrays as given. key may be at most 48 bytes
		/// and iv at most 16, because iv is copied from offset 32.
		/// </summary>
		internal static void  DeriveBcryptKey(string passphrase, string kdfName, byte[] salt, int rounds, byte[] key, byte[] iv)		{
			
			
			if (StringUtilities.EqualsIgnoreCase(kdfName, "bcrypt")) {
				byte[] output = new byte[48];
				byte[] result = new byte[32];
				byte[] block = new byte[32];
				int remaining = 48;
				// With 48 bytes wanted and 32-byte blocks, stride is (48+31)/32 = 2 and
				// blockLength is (48+1)/2 = 24, so each pass contributes 24 bytes placed two
				// apart.
				int stride = (remaining + 32 - 1) / 32;
				int blockLength = (remaining + stride - 1) / stride;
				int outputLength = remaining;
				DigestBase digest = CryptoHelper.CreateHashAlgorithm("sha512");
				digest.Reset();
				// The passphrase is hashed once with SHA-512, while the salt plus counter is
				// hashed again on every pass.
				byte[] passwordBytes = StringUtilities.ToBytes(passphrase);
				digest.ProcessBlock(passwordBytes, 0, passwordBytes.Length);
				byte[] passwordHash = CryptoHelper.GetHash(digest);
				byte[] countedSalt = new byte[salt.Length + 4];
				PlatformUtils.CopyBytes(salt, 0, countedSalt, 0, salt.Length);
				int count = 1;
				
				while (remaining > 0) {
					// The counter is appended to the salt big-endian, so count 1 gives the bytes
					// 00 00 00 01.
					countedSalt[salt.Length] = (byte) ((count & unchecked((int) 0xff000000)) >> 24);
					countedSalt[salt.Length + 1] = (byte) ((count & 0x00ff0000) >> 16);
					countedSalt[salt.Length + 2] = (byte) ((count & 0x0000ff00) >> 8);
					countedSalt[salt.Length + 3] = (byte) (count & 0x000000ff);
					digest.Reset();
					digest.ProcessBlock(countedSalt, 0, countedSalt.Length);
					byte[] saltHash = CryptoHelper.GetHash(digest);
					BlowfishAlgorithm2.BcryptHash(passwordHash, saltHash, result);
					
					Array.Copy(result, 0, block, 0, block.Length);
					int used;
					// For rounds 0 or 1 this loop does not run and result is the first hash alone.
					// Each further round rehashes the previous block and XORs it into result.
					for (int round = 1; round < rounds; round++) {
						digest.Reset();
						digest.ProcessBlock(block, 0, block.Length);
						saltHash = CryptoHelper.GetHash(digest);
						BlowfishAlgorithm2.BcryptHash(passwordHash, saltHash, block);
						for (int index = 0; index < 32; index++) {
							result[index] ^= block[index];
						}
					}
					used = blockLength;
					blockLength = blockLength > remaining?remaining:blockLength;
					for (int index = 0; index < blockLength; index++) {
						// Output is interleaved: pass 1 writes result[0..23] to positions 0, 2,
						// ..., 46 and pass 2 writes to 1, 3, ..., 47. remaining goes 48, 24, 0, so
						// two passes fill the buffer.
						int position = index * stride + (count - 1);
						if (position >= outputLength) {
							used = index;
							break;
						}
						output[position] = result[index];
					}
					remaining -= used;
					count++;
				}
				
				// The first key.Length bytes become the key and the bytes from offset 32 the IV.
				// With the 32- and 16-byte arrays from ReadOpenSshPrivateKey, all 48 bytes are
				// used.
				Array.Copy(output, 0, key, 0, key.Length);
				Array.Copy(output, 32, iv, 0, iv.Length);
			}
		}
		
		/// <summary>
		/// Reads the OpenSSH private key layout field by field. Calls whose results are dropped
		/// step past fields that are not needed, so their order must follow the layout.
		/// MailException passes through unchanged, and any other failure becomes 271 with the
		/// cause's message.
		/// </summary>
		private static KeyBase ReadOpenSshPrivateKey(byte[] data, string passphrase, string password)		{
			KeyBase key = null;

			try {
				byte[] salt = new byte[0];
				byte[] cipherKey = new byte[32];
				byte[] cipherIv = new byte[16];
				int rounds = 0;
				ByteReader reader = new ByteReader(data);
				// The data must start with AuthMagic, compared ignoring case.
				if (!StringHelper.EqualsIgnoreCase(reader.u(), CertificateStore2.AuthMagic)) {
					throw new MailException("Error decoding MAGIC.");
				}
				reader.Tc();
				string kdfName = reader.Tc();
				// With KDF "none", one field is skipped and salt and rounds stay empty and zero.
				// Otherwise they are taken for DeriveBcryptKey.
				if (StringHelper.EqualsIgnoreCase(kdfName, "none")) {
					reader.Tc();
				}
				else {
					reader.Td();
					salt = reader.TO();
					rounds = reader.Td();
				}
				reader.Td();
				reader.Td();
				// Runs for every KDF name but writes cipherKey and cipherIv only for bcrypt.
				DeriveBcryptKey(passphrase, kdfName, salt, rounds, cipherKey, cipherIv);
				// The public key section is skipped with a field count per type: two for ssh-rsa,
				// four for ssh-dss, two for nistp256 and one for ed25519. Other types skip nothing
				// here.
				string publicKeyType = reader.Tc();
				if (StringHelper.EqualsIgnoreCase(publicKeyType, "ssh-rsa")) {
					reader.TO();
					reader.TO();
				}
				else if (StringHelper.EqualsIgnoreCase(publicKeyType, "ssh-dss")) {
					reader.TO();
					reader.TO();
					reader.TO();
					reader.TO();
				}
				else if (StringHelper.EqualsIgnoreCase(publicKeyType, "ecdsa-sha2-nistp256")) {
					reader.Tc();
					reader.TO();
				}
				else if (StringHelper.EqualsIgnoreCase(publicKeyType, "ssh-ed25519")) {
					reader.TO();
				}
				int privateLength = reader.Td();
				// Only bcrypt data is decrypted, using AES over privateLength bytes with the
				// derived key and IV. The decrypted bytes are then given to the reader before the
				// fields below are read.
				if (StringUtilities.EqualsIgnoreCase(kdfName, "bcrypt")) {
					SymmetricCipher2 cipher = null;
					byte[] decrypted;
					
					try {
						cipher = CryptoHelper.CreateSymmetricAlgorithm("aes");
					}
					catch (System.Exception error) {
						throw new MailException(271, MailException.GetMessage(error));
					}
					CryptoHelper.SetBlockMode(cipher, ReportKind.Summary);
					CryptoHelper.SetPadding(cipher, ResultState.Pending);
					decrypted = cipher.CreateDecryptor(cipherKey, cipherIv).ProcessBlock(reader.bt(privateLength), 0, privateLength);
					reader.g();
					reader.k(decrypted, 0, decrypted.Length);
				}
				// Two fields come before the key type and are not checked.
				reader.Td();
				reader.Td();
				string keyType = reader.Tc();
				// Object initializers run in written order, so these reads follow the layout:
				// modulus, exponent, D, InverseQ, P, Q. Reordering the lines would assign the
				// wrong values.
				if (StringHelper.EqualsIgnoreCase(keyType, "ssh-rsa")) {
					key = new RsaParametersKey(new RSAParameters() {
						Modulus = reader.TO(), 
						Exponent = reader.TO(), 
						D = reader.TO(), 
						InverseQ = reader.TO(), 
						P = reader.TO(), 
						Q = reader.TO()
					}, password);
				}
				else if (StringHelper.EqualsIgnoreCase(keyType, "ssh-dss")) {
					key = new DsaParametersKey(new DsaParameters() {
						P = reader.TO(), 
						Q = reader.TO(), 
						G = reader.TO(), 
						Y = reader.TO(), 
						X = reader.TO()
					}, password);
				}
				else if (StringHelper.EqualsIgnoreCase(keyType, "ecdsa-sha2-nistp256")) {
					// EC keys are handled only for nistp256. The curve name maps to an OID, the
					// public point is decoded for that curve, and the private scalar is built as a
					// positive big number.
					string curveOid = EcKeyBase.GetCurveOid(reader.Tc());
					EcPoint point = EcKeyBase.DecodePublicPoint(reader.TO(), curveOid);
					BigNumber privateValue = new BigNumber(1, reader.TO());
					key = new EcKeyFromParts(curveOid, point, privateValue, password);
				}
				else if (StringHelper.EqualsIgnoreCase(keyType, "ssh-ed25519")) {
					reader.TO();
					reader.TO();
					reader.TO();
				}
			}
			catch (MailException error) {
				throw error;
			}
			
			catch (CipherException error) {
				throw new MailException(271, "Failed to decode OpenSSH private key: " + MailException.GetMessage(error));
			}
			catch (System.Exception error) {
				throw new MailException(271, "Failed to decode OpenSSH private key: " + MailException.GetMessage(error));
			}
			return key;
		}
		
		/// <summary>
		/// decode false skips padding that ReadKey already applied. For encrypted input, the outer
		/// structure gives the ciphertext, scheme, KDF, salt, iteration count, cipher OID and IV.
		/// Only the combination named in the error messages is accepted, and decryption uses
		/// HMAC-SHA1 with the stored salt and iterations.
		/// </summary>
		private static KeyBase ReadPkcs8Key(byte[] data, bool decode, bool encrypted, string passphrase, string password)		{
			KeyBase key = null;

			try {
				if (decode) {
					data = PemKeyHelper.EnsureSignPadding(data);
				}
				string algorithmOid;
				if (encrypted) {
					Asn1Buffer encryptedInfo = new Asn1Buffer(data);
					data = encryptedInfo.ReadNestedBufferAt(0).ReadBytesAt(1);
					string schemeOid = encryptedInfo.ReadNestedBufferAt(0).ReadNestedBufferAt(0).ReadObjectIdentifierString();
					string kdfOid = encryptedInfo.ReadNestedBufferAt(0).ReadNestedBufferAt(0).ReadNestedBufferAt(1).ReadNestedBufferAt(0).ReadObjectIdentifierString();
					Asn1Buffer kdfParameters = encryptedInfo.ReadNestedBufferAt(0).ReadNestedBufferAt(0).ReadNestedBufferAt(1).ReadNestedBufferAt(0).ReadNestedBufferAt(1);
					byte[] salt = kdfParameters.ReadOctetContent();
					int iterations = kdfParameters.DecodeInt32();
					Asn1Buffer cipherInfo = encryptedInfo.ReadNestedBufferAt(0).ReadNestedBufferAt(0).ReadNestedBufferAt(1).ReadNestedBufferAt(1);
					string cipherName = cipherInfo.ReadObjectIdentifierString();
					byte[] cipherIv = cipherInfo.ReadOctetContent();
					if (!kdfOid.Equals("1.2.840.113549.1.5.12") || !schemeOid.Equals("1.2.840.113549.1.5.13")) {
						throw new MailException(271, "Failed to decode PKCS8 private key: we only support pkcs5PBKDF2 & pkcs5PBES2.");
					}
					if (!cipherName.Equals("1.2.840.113549.3.7")) {
						throw new MailException(271, "Failed to decode PKCS8 private key: we only support DES-EDE3-CBC encryption schema.");
					}
					
					cipherName = "DES-EDE3-CBC";
					data = PemKeyHelper.DecryptPemBody(data, passphrase, cipherName, salt, false, "hmacsha1", iterations, cipherIv);
				}
				Asn1Buffer keyInfo = new Asn1Buffer(data);
				keyInfo.TrimToElement();
				// The algorithm OID is read from element 1 of the plaintext structure and selects
				// the RSA, DSA or EC reader, each given the whole data.
				algorithmOid = keyInfo.ReadNestedBufferAt(1).ReadObjectIdentifierString();
				if (algorithmOid.Equals("1.2.840.113549.1.1.1")) {
					key = new EncryptedRsaKeyReader(data, password);
				}
				else if (algorithmOid.Equals("1.2.840.10040.4.1")) {
					key = new EncryptedDsaKeyReader(data, password);
				}
				else if (algorithmOid.Equals("1.2.840.10045.2.1")) {
					key = new EncryptedEcKeyReader(data, password);
				}
				else {
					string message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
					throw new MailException(271, message);
				}
			}
			catch (MailException error) {
				throw error;
			}
			
			catch (System.Exception error) {
				throw new MailException(271, "Failed to decode PKCS8 private key: " + MailException.GetMessage(error));
			}
			return key;
		}
		
		/// <summary>
		/// Same OID dispatch as ReadPkcs8Key, but the algorithm identifier is element 0. Failures
		/// other than MailException become 271.
		/// </summary>
		private static KeyBase ReadPublicKeyInfo(byte[] data, string password)		{
			KeyBase key = null;

			try {
				Asn1Buffer keyInfo = new Asn1Buffer(data);
				keyInfo.TrimToElement();
				string algorithmOid = keyInfo.ReadNestedBufferAt(0).ReadObjectIdentifierString();
				if (algorithmOid.Equals("1.2.840.113549.1.1.1")) {
					key = new Pkcs1RsaKeyReader(data, password);
				}
				else if (algorithmOid.Equals("1.2.840.10040.4.1")) {
					key = new Pkcs8DsaKeyReader(data, password);
				}
				else if (algorithmOid.Equals("1.2.840.10045.2.1")) {
					key = new EcPublicKeyInfoReader(data, password);
				}
				else {
					string message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
					throw new MailException(271, message);
				}
			}
			catch (MailException error) {
				throw error;
			}
			
			catch (System.Exception error) {
				throw new MailException(271, "Failed to decode public key: " + MailException.GetMessage(error));
			}
			return key;
		}
		
		/// <summary> Returns the matching certificate object from the store.</summary>
		/// <param name="name">the name field to look for
		/// </param>
		/// <param name="serialNumber">the serial number to look for
		/// </param>
		public virtual CertificateInfo FindIdentity(string name, string serialNumber)		{
			// If name or serialNumber is empty, SelectIdentity falls back to subject matching with
			// an empty subject. An empty subject is found in every subject text, so the first
			// entry matches by substring.
			return this.SelectIdentity(name, serialNumber, "", null);
		}
		
		
		
		/// <summary>
		/// Empty name and serial force the subject-and-hash branch of SelectIdentity.
		/// </summary>
		public virtual CertificateInfo FindIdentityByHash(string subject, byte[] hash)		{
			return this.SelectIdentity("", "", subject, hash);
		}
		
		
		/// <summary> 
		/// Retrieves from the certificate store the certificate with a matching name field and serial number, or
		/// which contains the given subject text, or with the provided hash, and 
		/// returns its related properties.
		/// </summary>
		protected internal virtual CertificateInfo SelectIdentity(string name, string serialNumber, string subject, byte[] hash)		{
			StoreEntry found = null;
			for (int index = 0; index < this.Entries.Size(); index++) {
				StoreEntry entry = (StoreEntry) this.Entries.Get(index);
				// Name-and-serial mode needs both values non-empty. The name must equal
				// GetSubjectName exactly, and the serial is compared with GetThumbprint ignoring
				// case. There is no break, so the last matching entry wins.
				if (name.Length > 0 && serialNumber.Length > 0) {
					string entryName = this.GetSubjectName(entry.Certificate);
					string entrySerial = this.GetThumbprint(entry.Certificate);
					if (entryName.Equals(name) && entrySerial.ToUpper().Equals(serialNumber.ToUpper())) {
						found = entry;
					}
				}
				else {
					string entrySubject = GetIssuerName(entry.Certificate);
					// "*" takes the first entry. An exact or DN-normalised match (ignoring case)
					// takes that entry and stops. A substring match counts only while nothing is
					// chosen. Example: subject "CN=Test" over "CN=Test CA" then "CN=Test" picks
					// the first by substring, then replaces it with the exact second.
					if (subject.Equals("*")) {
						found = entry;
						break;
					}
					if (StringUtilities.EqualsIgnoreCase(entrySubject, subject) || StringUtilities.EqualsIgnoreCase(PemKeyHelper.NormalizeDistinguishedName(entrySubject), PemKeyHelper.NormalizeDistinguishedName(subject))) {
						found = entry;
						break;
					}
					else if (found == null) {
						if (entrySubject.ToLower().IndexOf(subject.ToLower()) > - 1 || PemKeyHelper.NormalizeDistinguishedName(entrySubject).ToLower().IndexOf(PemKeyHelper.NormalizeDistinguishedName(subject.ToLower())) > - 1) {
							found = entry;
						}
					}
					// A raw-certificate match with hash replaces any earlier choice, but entries
					// after a break are never reached.
					if (StringUtilities.AreEqual(hash, this.GetRawCertificate(entry.Certificate))) {
						found = entry;
					}
				}
			}
			CertificateInfo info = new CertificateInfo();
			// While a public key is loaded, the result describes that key rather than any
			// certificate: an algorithm label from Key plus MD5, SHA1 and SHA256 hex digests of
			// the key bytes. The bytes are PEM-decoded first when PublicKeyData holds PEM text.
			if (this.PublicKeyData != null && this.PublicKeyData.Length > 0) {
				info.j(this.PublicKeyData);
				if (this.Key.GetAlgorithm() == 1) {
					info.y("RSA_RSA");
				}
				else if (this.Key.GetAlgorithm() == 2) {
					info.y("X957_DSA");
				}
				byte[] keyBytes = PlatformInfo.EmptyBytes;
				if (!PemKeyHelper.PemBlockRegex.d(StringUtilities.ToText(this.PublicKeyData)).HasAnyMatch())
				{
					keyBytes = PemKeyHelper.EnsureSignPadding(this.PublicKeyData);
				}
				else {
					keyBytes = PemKeyHelper.MaybeDecodePem(this.PublicKeyData);
				}
				info.Rw(PemKeyHelper.DecryptToHex("MD5", keyBytes));
				info.Ri(PemKeyHelper.DecryptToHex("SHA1", keyBytes));
				info.Ry(PemKeyHelper.DecryptToHex("SHA256", keyBytes));
				if (this.Key != null) {
					info.Rj(this.Key.KeySize());
				}
			}
			else if (found != null) {
				this.Subject = GetIssuerName(found.Certificate);
				byte[] raw = this.GetRawCertificate(found.Certificate);
				info.j(raw);
				info.N(this.GetNotBefore(found.Certificate));
				info.s(this.GetNotAfter(found.Certificate));
				info.L(this.GetExtensions(found.Certificate));
				info.w(this.GetSubjectName(found.Certificate));
				info.i(found.Subject);
				info.y(this.GetSignatureAlgorithm(found.Certificate));
				info.Rj(this.GetVersionNumber(found.Certificate));
				info.RN(this.GetThumbprint(found.Certificate));
				info.Rs(this.GetKeyIdentifier(found.Certificate));
				info.RL(this.Subject);
				info.Rw(PemKeyHelper.DecryptToHex("MD5", raw));
				info.Ri(PemKeyHelper.DecryptToHex("SHA1", raw));
				info.Ry(PemKeyHelper.DecryptToHex("SHA256", raw));
				info.hN(this.GetVersionLabel(found.Certificate));
				info.hj(found.Alias);
				info.hs(found.IsGenerated);
			}
			else if (this.Key == null) {
				throw new MailException(272, "Cannot find specified certificate.");
			}
			this.LastResult = info.A();
			return info;
		}
		
		public virtual void  ThrowNotSupported(string alias)		{
			throw new MailException(702, "Not implemented.");
		}
		
		/// <summary>  Protected internal methods that extract values from X509 Certificate
		/// 
		/// </summary>
		protected internal byte[] GetRawCertificate(ExtendedCertificateOrCertificate certificate)		{
			return StringUtilities.CloneBytes(certificate.F());
		}
		
		/// <summary>
		/// Both validity getters parse an ASN.1 time and format it with the same pattern; they
		/// differ only in the certificate field they read.
		/// </summary>
		protected internal string GetNotBefore(ExtendedCertificateOrCertificate certificate)		{
			return DateTimeValue.FormatDateWithOffset(PemKeyHelper.ParseAsn1Time(certificate.CertificateChoice.a.jxg.P.iok, certificate.CertificateChoice.a.jxg.P.c), "dd-MMM-yyyy HH:mm:ss");
		}
		
		protected internal string GetNotAfter(ExtendedCertificateOrCertificate certificate)		{
			return DateTimeValue.FormatDateWithOffset(PemKeyHelper.ParseAsn1Time(certificate.CertificateChoice.a.jxg.a.iok, certificate.CertificateChoice.a.jxg.a.c), "dd-MMM-yyyy HH:mm:ss");
		}
		
		protected internal ObjectList3 GetExtensions(ExtendedCertificateOrCertificate certificate)		{
			// Extensions are converted only when the flag tested here is set; otherwise an empty
			// list is returned.
			if (certificate.CertificateChoice.a.y.B) {
				CertificateExtensionSet extensions = new CertificateExtensionSet();
				extensions.j(certificate.CertificateChoice.a.y.iol);
				return PemKeyHelper.ConvertAttributes(extensions);
			}
			
			return new ObjectList3();
		}
		
		protected internal string GetSubjectName(ExtendedCertificateOrCertificate certificate)		{
			return PemKeyHelper.FormatDistinguishedName(certificate.CertificateChoice.a.o.v);
		}
		
		/// <summary>
		/// Returns the ExportPublicKeyPem text, not an algorithm name.
		/// </summary>
		protected internal static string GetKeyAlgorithm(ExtendedCertificateOrCertificate certificate)		{
			return PemKeyHelper.ExportPublicKeyPem(certificate.CertificateChoice.a.a);
		}
		
		/// <summary>
		/// Returns GetPublicKeyAlgorithmName; GetPublicKeyPem compares this text with labels such
		/// as RSA_RSA.
		/// </summary>
		protected internal string GetSignatureAlgorithm(ExtendedCertificateOrCertificate certificate)		{
			return PemKeyHelper.GetPublicKeyAlgorithmName(certificate.CertificateChoice.a.a);
		}

		/// <summary>
		/// Returns the public key bit length from PemKeyHelper.
		/// </summary>
		protected internal int GetVersionNumber(ExtendedCertificateOrCertificate certificate)		{
			return PemKeyHelper.GetPublicKeyBitLength(certificate.CertificateChoice.a.a);
		}

		protected internal string GetThumbprint(ExtendedCertificateOrCertificate certificate)		{
			// Serial bytes become upper-case hex, left-padded to two digits per byte. For bytes 00
			// 1A, BigNumber gives "1A", which is padded to "001A".
			byte[] serial = certificate.CertificateChoice.a.H.iol;
			string hex = new BigNumber(1, serial).ToString(16).ToUpper();
			for (var length = hex.Length; length < serial.Length * 2; length++) {
				hex = "0" + hex;
			}
			return hex;
		}
		
		protected internal string GetKeyIdentifier(ExtendedCertificateOrCertificate certificate)		{
			// Returns the OidToSignatureName result.
			return PemKeyHelper.OidToSignatureName(certificate.CertificateChoice.j.c.h);
		}
		
		protected internal static string GetIssuerName(ExtendedCertificateOrCertificate certificate)		{
			return PemKeyHelper.FormatDistinguishedName(certificate.CertificateChoice.a.A.v);
		}
		
		protected internal string GetVersionLabel(ExtendedCertificateOrCertificate certificate)		{
			// Values 0, 1 and 2 map to V1, V2 and V3; any other value gives an empty string.
			switch (((VersionInteger) certificate.CertificateChoice.a.t.f).H)
			{
				case 0 :
					return "V1";
				
				case 1 :
					return "V2";
				
				case 2 :
					return "V3";
				
				default :
					return "";
				}
		}
		
		
		/// <summary>
		/// Both parameters are ignored, and the single Key answers for any alias.
		/// </summary>
		public virtual PrivateKey GetPrivateKey(string alias, string password)		{
			if (this.Key != null) {
				return this.Key.GetPrivateKey();
			}
			return null;
		}
		
		/// <summary>
		/// Key wins when present. Otherwise entries are searched case-sensitively: "*" keeps
		/// overwriting, so the last entry wins; an exact GetIssuerName match replaces any earlier
		/// choice; a substring counts only if nothing is chosen; a raw-bytes match with hash
		/// overrides. A null subject throws NullReferenceException.
		/// </summary>
		public virtual PublicKey GetPublicKey(string subject, byte[] hash)		{
			if (this.Key != null) {
				return this.Key.GetPublicKey();
			}
			StoreEntry found = null;
			for (int index = 0; index < this.Entries.Size(); index++) {
				StoreEntry entry = (StoreEntry) this.Entries.Get(index);
				if (subject.Equals("*")) {
					found = entry;
				}
				else if (GetIssuerName(entry.Certificate).Equals(subject)) {
					found = entry;
				}
				else if (found == null && GetIssuerName(entry.Certificate).IndexOf(subject) > - 1) {
					found = entry;
				}
				if (StringUtilities.AreEqual(hash, this.GetRawCertificate(entry.Certificate))) {
					found = entry;
				}
			}
			if (found == null) {
				return null;
			}
			return this.ToPublicKey(found.Certificate);
		}
		
		protected internal PublicKey ToPublicKey(ExtendedCertificateOrCertificate certificate)		{
			if (certificate == null)
			{
				return null;
			}
			return PemKeyHelper.LoadPublicKey(certificate.CertificateChoice.a.a);
		}
		
		/// <summary>
		/// Same search as GetPublicKey, but a found certificate takes precedence over Key. The
		/// algorithm label picks the PEM label. An unmatched label returns the key bytes as text
		/// without wrapping, and with neither certificate nor key the result is empty text.
		/// </summary>
		public virtual string GetPublicKeyPem(string subject, byte[] hash)		{
			StoreEntry found = null;
			byte[] keyBytes;
			
			for (int index = 0; index < this.Entries.Size(); index++) {
				StoreEntry entry = (StoreEntry) this.Entries.Get(index);
				if (subject.Equals("*")) {
					found = entry;
				}
				else if (GetIssuerName(entry.Certificate).Equals(subject)) {
					found = entry;
				}
				else if (found == null && GetIssuerName(entry.Certificate).IndexOf(subject) > - 1) {
					found = entry;
				}
				if (StringUtilities.AreEqual(hash, this.GetRawCertificate(entry.Certificate))) {
					found = entry;
				}
			}

			keyBytes = PlatformInfo.EmptyBytes;
			PublicKey publicKey = null;
			string algorithm = "";
			if (found != null && found.Certificate != null) {
				publicKey = this.ToPublicKey(found.Certificate);
				algorithm = this.GetSignatureAlgorithm(found.Certificate);
			}
			else if (this.Key != null) {
				publicKey = this.Key.GetPublicKey();
				// Codes 1, 2 and 3 map to the labels tested below; any other code leaves the label
				// empty.
				if (this.Key.GetAlgorithm() == 1) {
					algorithm = "RSA_RSA";
				}
				else if (this.Key.GetAlgorithm() == 2) {
					algorithm = "X957_DSA";
				}
				else if (this.Key.GetAlgorithm() == 3) {
					algorithm = "IdEcPublicKey";
				}
			}
			
			if (publicKey != null) {
				keyBytes = publicKey.zo();
			}
			if (algorithm.Equals("RSA_RSA")) {
				keyBytes = StringUtilities.ToPem(keyBytes, "RSA PUBLIC KEY");
			}
			else if (algorithm.Equals("X957_DSA")) {
				keyBytes = StringUtilities.ToPem(keyBytes, "DSA PUBLIC KEY");
			}
			else if (algorithm.Equals("IdEcPublicKey"))
				keyBytes = StringUtilities.ToPem(keyBytes, "EC PUBLIC KEY");
			return StringUtilities.ToText(keyBytes);
		}
		
		/// <summary>
		/// Wraps the private key's encoded bytes in a PEM label chosen by GetKeyType: 1 RSA, 2 DSA,
		/// 3 EC. Other codes return the bytes unwrapped. A missing Key or any exception yields
		/// null.
		/// </summary>
		public virtual string GetPrivateKeyPem(string alias, string password)		{
			try {
				if (this.Key == null) {
					return null;
				}
				PrivateKey privateKey = this.Key.GetPrivateKey();
				byte[] keyBytes = PlatformInfo.EmptyBytes;
				if (privateKey != null) {
					keyBytes = privateKey.zo();
				}
				switch (this.GetKeyType()) {
					
					case 1 :
						keyBytes = StringUtilities.ToPem(keyBytes, "RSA PRIVATE KEY");
						break;
					
					case 2 :
						keyBytes = StringUtilities.ToPem(keyBytes, "DSA PRIVATE KEY");
						break;
					
					case 3 :
						keyBytes = StringUtilities.ToPem(keyBytes, "EC PRIVATE KEY");
						break;
					}
				return StringUtilities.ToText(keyBytes);
			}
			catch (System.Exception) {
			}
			return null;
		}
		
		/// <summary>
		/// Any exception from the key counts as having no private key.
		/// </summary>
		public virtual bool HasPrivateKey(string alias)		{
			try {
				if (this.Key == null) {
					return false;
				}
				return this.Key.GetPrivateKey() != null;
			}
			catch (System.Exception) {
			}
			return false;
		}
		
		/// <summary>
		/// Returns an empty string for any alias.
		/// </summary>
		public virtual string GetAlias(string alias)		{
			return "";
		}
		
		/// <summary>
		/// Returns 0 for an empty store and -1 for certificates only; otherwise the key's algorithm
		/// code, which this class treats as 1 RSA, 2 DSA and 3 EC.
		/// </summary>
		public virtual int GetKeyType()		{
			if (this.Key == null)
			{
				if (this.Entries.Size() > 0) {
					return - 1;
				}
				return 0;
			}
			return this.Key.GetAlgorithm();
		}
		
		/// <summary>
		/// alias is compared with each entry's cached Subject; the last match wins, and with no
		/// match the first entry is used. The leaf goes first, followed by issuers from
		/// AppendIssuerChain. An empty store yields an empty array.
		/// </summary>
		public virtual Certificate2[] GetCertificateChain(string alias)		{
			ObjectList3 chain = new ObjectList3();
			ExtendedCertificateOrCertificate certificate = null;
			for (int index = 0; index < this.Entries.Size(); index++) {
				StoreEntry entry = (StoreEntry) this.Entries.Get(index);
				if (entry.Subject.Equals(alias)) {
					certificate = entry.Certificate;
				}
			}
			if (certificate == null && this.Entries.Size() > 0) {
				certificate = ((StoreEntry) this.Entries.Get(0)).Certificate;
			}
			
			if (certificate != null) {
				chain.Add(new Certificate2(StringUtilities.ToPem(this.GetRawCertificate(certificate), "CERTIFICATE")));
				this.AppendIssuerChain(certificate, chain);
			}
			return (Certificate2[]) chain.ToArray(typeof(Certificate2));
		}
		
		/// <summary>
		/// Stops when the certificate's GetIssuerName and GetSubjectName are equal. Otherwise it
		/// looks for an entry whose GetIssuerName equals this certificate's GetSubjectName and
		/// whose certificate verifies its signature. The first that verifies is appended and the
		/// search recurses from it. A CipherException moves on to the next candidate, and if none
		/// verifies the chain ends.
		/// </summary>
		private void  AppendIssuerChain(ExtendedCertificateOrCertificate certificate, ObjectList3 chain)		{
			string ownName = GetIssuerName(certificate);
			string signerName = this.GetSubjectName(certificate);
			if (ownName.Equals(signerName)) {
				return ;
			}
			
			for (int index = 0; index < this.Entries.Size(); index++) {
				StoreEntry entry = (StoreEntry) this.Entries.Get(index);
				string entryName = GetIssuerName(entry.Certificate);
				if (signerName.Equals(entryName)) {
					Certificate2 signer = new Certificate2(StringUtilities.ToPem(this.GetRawCertificate(entry.Certificate), "CERTIFICATE"));
					try {
						if (PemKeyHelper.VerifyCertificateSignature(certificate.CertificateChoice, signer)) {
							chain.Add(signer);
							this.AppendIssuerChain(entry.Certificate, chain);
							break;
						}
					}
					catch (CipherException) {
					}
				}
			}
		}
		
		/// <summary>
		/// Makes one handler call per entry in load order, generated certificates included, always
		/// passing false as the last argument.
		/// </summary>
		public virtual void  ExportCertificates(CertificateHandler handler)		{
			for (int index = 0; index < this.Entries.Size(); index++) {
				StoreEntry entry = (StoreEntry) this.Entries.Get(index);
				handler.WriteRecordFlag(StringUtilities.ToPem(this.GetRawCertificate(entry.Certificate), "CERTIFICATE"), GetIssuerName(entry.Certificate), this.GetSubjectName(entry.Certificate), this.GetThumbprint(entry.Certificate), false);
			}
		}
		
		/// <summary>
		/// This member and the import, export, add, store and handle members below throw
		/// MailException 702 without touching the store.
		/// </summary>
		public virtual void  ImportCertificate(string alias, int keyType, int keyLength, int validity, Certificate2 issuer, CertificateInfo info, ObjectList3 extensions, string hashAlgorithm, int mode, string password)		{
			throw new MailException(702, "Functionality not available");
		}
		
		public virtual byte[] ExportKey(string alias)		{
			throw new MailException(702, "Functionality not available");
		}
		
		public virtual void  AddStoreEntry(string alias, string subject, string data, int flags)		{
			throw new MailException(702, "Functionality not available");
		}
		
		public virtual void  AddCertificate(byte[] data, string alias, string password, int flags)		{
			throw new MailException(702, "Functionality not available");
		}
		
		
		public virtual void  StoreCertificate(string alias, int keyType, int keyLength, int validity, Certificate2 issuer, CertificateInfo info, ObjectList3 extensions, string hashAlgorithm, int mode, string password)		{
			throw new MailException(702, "Functionality not available");
		}
		
		public virtual String ExportEncrypted(byte[] data, long length, int mode, int flags, string password)		{
			throw new MailException(702, "Functionality not available");
		}
		
		public virtual nint GetHandle()		{
			throw new MailException(702, "Functionality not available");
		}
		
		public virtual void  SetHandle(nint handle)		{
			throw new MailException(702, "Functionality not available");
		}
	}
	/// <summary>
	/// One certificate in the store. Subject caches the certificate's GetIssuerName text at load,
	/// IsGenerated marks a self-signed certificate made for a bare private key, and SelectIdentity
	/// reports Alias.
	/// </summary>
	internal sealed class StoreEntry {

		internal ExtendedCertificateOrCertificate Certificate;
		internal bool IsGenerated;
		internal string Subject = "";
		internal string Alias = "";
		public StoreEntry() {
		}
	}
}
