/*
 * Loads keys and certificates from one in-memory blob and answers certificate-store queries over
 * them. Load records the passphrase, format code and a copy of the data, then ParseStoreData picks
 * a decoder from the PEM labels it finds or, failing that, from the format code alone. X.509
 * certificates become CertificateEntry items in Entries, while PEM, SSH, XML, JWK and other text
 * key forms become a single KeyParameterBase held in Key. When a private key arrives without a
 * certificate, a self-signed certificate is generated so that certificate lookups still find an
 * entry. The lookup methods read Entries, Key and PublicKeyData, the save, import and handle
 * methods throw, and EncodeOpenSshKey with DeriveBcryptKey writes protected OpenSSH keys without
 * using any loaded state.
 */
namespace App.Messaging {
	using System;
	using RSAParameters = System.Security.Cryptography.RSAParameters;
	/// <summary>
	/// Load must run before the query methods give useful answers, and all per-store state lives in
	/// the fields at the end of the class.
	/// </summary>
	internal class PemKeyStore:AuthenticatorSettings, CertificateStore {
		protected internal PemKeyStore(): base(new object()) {
		}
		/// <summary>
		/// The stored password is handed to every key reader while parsing, so it must be set
		/// before Load to have any effect. A lone "*" left after normalization becomes an empty
		/// password.
		/// </summary>
		public void SetPassword(string password) {
			Password = StringUtil2.Normalize(password);
			if (Password.Equals("*")) {
				Password = "";
			}
		}
		/// <summary>
		/// Passphrase is assigned before parsing because ParseStoreData and ReadKey read it from
		/// the field. Entries is not cleared here, so a second Load appends certificates to those
		/// already held, while Key is replaced whenever the new data carries a key.
		/// </summary>
		public virtual void Load(int format, byte[] data, string passphrase) {
			Passphrase = passphrase;
			this.Format = format;
			RawData = StringUtil2.CloneBytes(data);
			ParseStoreData(format, data);
		}
		public virtual void OnLoaded() {
		}
		/// <summary>
		/// PEM blocks in the text are handled first, whatever the format code. Without them, the
		/// format code alone picks a decoder, and an unknown code throws error 271. Codes are
		/// tested in pairs (6/7, 8/9, 10/13, 14/15, 16/17, 18/19), and in each pair exactly one
		/// member first goes through the ReadFileBytes step below.
		/// </summary>
		private void ParseStoreData(int format, byte[] data) {
			string text = StringUtil2.DecodeUtf8(data); switch (format) {
			// For these codes the UTF-8 text is passed to KeyCodec.ReadFileBytes, and its result
			// replaces both the byte array and the Latin-1 text that every branch below uses.
			case 6: case 8: case 13: case 16: case 14: case 18: {
					data = KeyCodec.ReadFileBytes(text);
					text = StringUtil2.ToLatin1String(data);
					break;
				}
			default: break;}
			// Empty text leaves the store untouched: no entry is added, no key is set and no
			// certificate is generated.
			if (StringUtil2.IsNullOrEmpty(text)) {
				return;
			}
			// Entry count before parsing, compared at the end to tell whether this call added any
			// certificate.
			int entryCount = this.Entries.Size();
			// Groups used below: 0 is the whole block, 3 is the label tested for CERTIFICATE, 5 is
			// the key label, 7 is the key kind, 8 holds the encapsulated headers and 9 the base64
			// body.
			MatchEnumerator match = KeyCodec.PemBlockRegex.Match(text);
			if (match.HasMatch()) {
				do {
					string block = match.GetGroupValue(0);
					string label = match.GetGroupValue(3);
					string keyLabel = match.GetGroupValue(5);
					string keyKind = match.GetGroupValue(7);
					string headers = match.GetGroupValue(8);
					string body = match.GetGroupValue(9);
					// A block without a label is rejected for formats 6 to 9. For formats 10 and
					// 13 the key label becomes "SSH2 " plus the kind. In every accepted case the
					// kind is then forced to PRIVATE when a passphrase exists and to PUBLIC
					// otherwise. The label is built before that overwrite, so it keeps the
					// captured kind.
					if (label == null || label.Length == 0) {
						switch (format) {
							case 6: case 7: case 8: case 9: {
									throw new CodedException(271, "Cannot open certificate store: public key encoding method is unknown.");
								}

							case 10: case 13: {
									keyLabel = "SSH2 " + keyKind;
									break;
								}

						}
						if (Passphrase != null && Passphrase.Length > 0) {
							keyKind = "PRIVATE";
						}
						else {
							keyKind = "PUBLIC";
						}
					}
					// Each CERTIFICATE block adds its own entry, aliased by subject name, so a
					// file with a chain yields several entries.
					if (label != null && StringUtil2.EqualsIgnoreCase(label, "CERTIFICATE")) {
						CertificateEntry entry = new CertificateEntry();
						entry.Certificate = ParseCertificate(KeyCodec.DecodeBase64IfText(StringUtil2.GetLatin1Bytes(body)));
						entry.Alias = GetSubjectName(entry.Certificate);
						Entries.Add(entry);
					}
					else {
						// For public keys the whole block, armor included, goes into
						// PublicKeyData, which later makes FindCertificate describe the key
						// instead of a certificate. Every key block replaces Key, so when several
						// key blocks are present the last one wins.
						if (StringUtil2.EqualsIgnoreCase(keyKind, "PUBLIC")) {
							this.PublicKeyData = StringUtil2.GetLatin1Bytes(block);
						}
						this.Key = ReadKey(body, Passphrase, headers, keyKind, keyLabel, this.Password);
					}
				}
				while (match.MoveNext());
			}
			else if (format == 8 || format == 9) {
				try {
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(KeyCodec.DecodeBase64IfText(data));
					entry.Alias = GetSubjectName(entry.Certificate);
					Entries.Add(entry);
				}
				catch (CodedException ex) {
					throw new CodedException((System.Exception)ex, 271, "Invalid certificate.");
				}
			}
			else if (format == 13 || format == 10) {
				// When the SSH public key pattern matches, its group 6 text replaces the data.
				// Otherwise the whole input is used as it is. Either way the bytes also become
				// PublicKeyData.
				match = KeyCodec.SshPublicKeyRegex.Match(text);
				if (match.HasMatch()) {
					text = match.GetGroupValue(6);
					data = StringUtil2.GetUtf8Bytes(text);
				}
				this.PublicKeyData = data;
				this.Key = ReadKey(data, "", "", "PUBLIC", "SSH2 PUBLIC", this.Password);
			}
			else if (format == 14 || format == 15) {
				// The text is decoded into KeyMaterial using the passphrase and then turned into a
				// key. This path sets no PublicKeyData.
				KeyMaterial material = new KeyMaterial();
				KeyCodec.DecodePuttyKey(material, text, Passphrase);
				this.Key = KeyCodec.CreateKeyFromParameters(material, this.Password);
			}
			else if (format == 16 || format == 17) {
				// The XML path runs only when the text names one of the three elements ReadXmlKeys
				// handles. Certificates found go straight into Entries. If neither certificates
				// nor keys are found, error 271 is thrown, and when several key values appear only
				// the first becomes Key.
				if (text.IndexOf("DSAKeyValue") >= 0 || text.IndexOf("RSAKeyValue") >= 0 || text.IndexOf("X509Data") >= 0) {
					XmlMarkupParser parser = new XmlMarkupParser(null, new object());
					parser.SetBuildDom(true);
					parser.WriteText(text);
					ObjectList keys = new ObjectList();
					ReadXmlKeys(parser.DocumentRoot, this.Password, Entries, keys);
					if (Entries.Size() <= 0 && keys.Size() <= 0) {
						throw new CodedException(271, "Cannot open certificate store: XML encoding method is unknown.");
					}
					if (keys.Size() > 0) {
						this.Key = (KeyParameterBase)keys.Get(0);
					}
				}
				else {
					throw new CodedException(271, "Cannot open certificate store: XML encoding method is unknown.");
				}
			}
			else if (format == 19 || format == 18) {
				// The JWK's SecretKey dictionary is exposed through Attributes. When IsValid
				// reports false, the material is exported as PEM and passed through FromPem with
				// the PUBLIC KEY label to fill PublicKeyData.
				KeyMaterial material = new KeyMaterial();
				KeyCodec.ParseJwk(material, text);
				Attributes = material.SecretKey;
				if (!material.IsValid()) {
					this.PublicKeyData = StringUtil2.FromPem(StringUtil2.GetLatin1Bytes(KeyCodec.ExportKeyPem(material)), "PUBLIC KEY");
				}
				this.Key = KeyCodec.CreateKeyFromParameters(material, this.Password);
			}
			else if (format == 7 || format == 6) {
				// Unarmored formats 6 and 7 accept one certificate. A decode failure becomes a
				// generic error 271 without the inner exception.
				try {
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(KeyCodec.DecodeBase64IfText(data));
					entry.Alias = GetSubjectName(entry.Certificate);
					this.Entries.Add(entry);
				}
				catch (CodedException) {
					string message = "Cannot open certificate store: could not read store data.";
					throw new CodedException(271, message);
				}
			}
			else {
				string message = "Cannot open certificate store: could not read store data.";
				throw new CodedException(271, message);
			}
			// A private key with no certificate added by this call gets a generated self-signed
			// certificate, flagged HasPrivateKey, so subject and alias lookups have an entry. A
			// public-only key never triggers this. Because the comparison uses the count taken
			// before parsing, entries left from an earlier Load do not suppress it.
			if (Entries.Size() == entryCount && Key != null && Key.GetPrivateKey() != null) {
				CertificateEntry generated = new CertificateEntry();
				generated.Certificate = CreateCertificateForKey(Key);
				StringUtil2.ToBase64(GetCertificateData(generated.Certificate));
				generated.Alias = GetSubjectName(generated.Certificate);
				generated.HasPrivateKey = true;
				Entries.Add(generated);
			}
		}
		/// <summary>
		/// Key type codes 1 to 4 select the RSA, DSA, EC or EdDSA signing structure built from the
		/// key's private and public halves, and any other code throws. The subject is "CN=pem_key_"
		/// followed by a fresh GUID, so each generated certificate has a distinct name. A
		/// CryptoException during creation is wrapped in CodedException.
		/// </summary>
		private static CertificateChoice CreateCertificateForKey(KeyParameterBase key) {
			CertificateChoice certificate = new CertificateChoice();
			object structure = null;
			if (key.GetKeyType() == 2) {
				structure = KeyCodec.ToDsaSigningKey((global::DsaKeyParameters)((object)key.GetPrivateKey()), (DsaKey2)((object)key.GetPublicKey()));
			}
			else if (key.GetKeyType() == 3) {
				structure = KeyCodec.ToEcSigningKey((global::EcKeyParameters)((object)key.GetPrivateKey()), (EcKey)((object)key.GetPublicKey()));
			}
			else if (key.GetKeyType() == 1) {
				structure = KeyCodec.ToRsaSigningKey((RsaPrivateKeyStructure)((object)key.GetPrivateKey()), (RsaKey)((object)key.GetPublicKey()));
			}
			else if (key.GetKeyType() == 4) {
				structure = KeyCodec.ToEdDsaSigningKey((EdDsaEncodedPrivateKey)((object)key.GetPrivateKey()), (EdDsaEncodedPublicKey)((object)key.GetPublicKey()));
			}
			else {
				throw new CodedException("Unsupported key algorithm.");
			}
			try {
				certificate.Certificate = KeyCodec.CreateCertificate(structure, "CN=pem_key_" + StringUtil2.NewGuid(), 1, 0, 365, null, null, "SHA1");
			}
			catch (CryptoException ex) {
				throw new CodedException((System.Exception)ex);
			}
			return certificate;
		}
		/// <summary>
		/// Callers pass bytes that have already been base64-decoded wherever the source might be
		/// text.
		/// </summary>
		private static CertificateChoice ParseCertificate(byte[] data) {
			CertificateChoice certificate = new CertificateChoice();
			certificate.DecodeFrom(data);
			return certificate;
		}
		/// <summary>
		/// Depth-first walk of the XML DOM. An X509Data element with an X509Certificate child adds
		/// one certificate entry, and RSAKeyValue and DSAKeyValue elements each add one key reader.
		/// These three element kinds end the descent, so their children are not searched further.
		/// Any other element is searched child by child in document order. An X509Data element
		/// without that child adds nothing.
		/// </summary>
		private static void ReadXmlKeys(XmlNode2 node, string password, ObjectList certificates, ObjectList keys) {
			if (node == null) {
				return;
			}
			if (node.MatchesName("X509Data")) {
				XmlNode2 certificateNode = node.FindChild("X509Certificate");
				if (certificateNode != null) {
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(StringUtil2.DecodeBase64(certificateNode.GetText()));
					entry.Alias = GetSubjectName(entry.Certificate);
					certificates.Add(entry);
					return;
				}
			}
			else {
				if (node.MatchesName("RSAKeyValue")) {
					// Only Modulus, Exponent, D, P, Q and InverseQ are copied in. Other children
					// are ignored, and absent ones stay null in the struct.
					RSAParameters parameters = default(RSAParameters);
					for (int index = 0; index < node.GetChildTotal(); index++) {
						XmlNode2 child = node.GetChildAt(index);
						if (child.MatchesName("Modulus")) {
							parameters.Modulus = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Exponent")) {
							parameters.Exponent = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("D")) {
							parameters.D = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("P")) {
							parameters.P = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Q")) {
							parameters.Q = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("InverseQ")) {
							parameters.InverseQ = StringUtil2.DecodeBase64(child.GetText());
						}
					}
					keys.Add(new RsaParametersKeyReader(parameters, password));
					return;
				}
				else if (node.MatchesName("DSAKeyValue")) {
					// P, Q, G, Y and X are collected by element name, and any other child is
					// ignored.
					DhPublicParameters parameters = new DhPublicParameters();
					for (int index = 0; index < node.GetChildTotal(); index++) {
						XmlNode2 child = node.GetChildAt(index);
						if (child.MatchesName("P")) {
							parameters.P = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Q")) {
							parameters.Q = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("G")) {
							parameters.G = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("Y")) {
							parameters.Y = StringUtil2.DecodeBase64(child.GetText());
						}
						else if (child.MatchesName("X")) {
							parameters.X = StringUtil2.DecodeBase64(child.GetText());
						}
					}
					keys.Add(new DsaParametersKeyReader(parameters, password));
					return;
				}
				else {
					for (int index = 0; index < node.GetChildTotal(); index++) {
						ReadXmlKeys(node.GetChildAt(index), password, certificates, keys);
					}
				}
			}
		}
		/// <summary>
		/// Latin-1 conversion turns each body character into exactly one byte ahead of base64
		/// decoding.
		/// </summary>
		private static KeyParameterBase ReadKey(string body, string passphrase, string headers, string kind, string type, string password) {
			return ReadKey(StringUtil2.GetLatin1Bytes(body), passphrase, headers, kind, type, password);
		}
		/// <summary>
		/// The type label chooses the decoder, in this order: SSH2 encrypted private, SSH2 public,
		/// the private forms (PKCS#8, OpenSSH or algorithm-specific), then the labeled public
		/// forms. Any path that leaves key null ends in error 271, including an unknown label or an
		/// unmatched SSH algorithm.
		/// </summary>
		private static KeyParameterBase ReadKey(byte[] data, string passphrase, string headers, string kind, string type, string password) {
			byte[] iv = null;
			string cipherName = null;
			bool isPrivate = kind != null && StringUtil2.EqualsIgnoreCase(kind, "PRIVATE");
			KeyParameterBase key = null;
			// Headers are parsed as "Name: value" lines. A backslash followed by a line break
			// continues the value on the next line, and the scans expect every header line to end
			// in '\n'. Only DEK-Info is used: "DEK-Info: A,B" gives cipherName A and an IV
			// produced from B by StringUtil2.Decode.
			if (headers != null && headers.Length > 0) {
				int pos = 0;
				while (headers.IndexOf(':', pos) > 0) {
					string name = "";
					string value = "";
					while (headers[pos] != ':') {
						name += headers[pos].ToString();
						pos++;
					}
					while (headers[pos] == ':' || headers[pos] == ' ') {
						pos++;
					}
					while (headers[pos] != '\r' && headers[pos] != '\n') {
						if (headers[pos] == '\\' && headers.Length > pos + 1) {
							if (headers[pos + 1] == '\n' || headers[pos + 1] == '\r') {
								while (headers[pos] != '\n') {
									pos++;
								}
								pos++;
							}
						}
						value += headers[pos].ToString();
						pos++;
					}
					while (headers[pos] != '\n') {
						pos++;
					}
					pos++;
					name = name.Trim();
					value = value.Trim();
					if (StringUtil2.EqualsIgnoreCase(name, "DEK-Info")) {
						string[] parts = StringUtil2.Split(value, ",", true);
						cipherName = parts[0];
						iv = StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(parts[1]));
					}
				}
			}
			// Base64 decoding happens after header parsing, so every branch below works on binary
			// data.
			data = KeyCodec.DecodeBase64IfText(data);
			// SSH2 encrypted container. After the magic integer check, one integer is skipped,
			// then the algorithm name and cipher name are read and the length-prefixed payload is
			// decrypted with the passphrase. The algorithm is matched by lower-cased prefix.
			if (StringUtil2.EqualsIgnoreCase(type, "SSH2 ENCRYPTED PRIVATE")) {
				PacketBuffer reader = new PacketBuffer(data);
				// Any other leading value throws error 271 naming the type.
				if (reader.ReadInt32Next() != 1064303083) {
					string message = "Cannot open certificate store: invalid header in \"" + type + "\" data.";
					throw new CodedException(271, message);
				}
				reader.ReadInt32Next();
				string algorithm = reader.ReadAsciiString();
				cipherName = reader.ReadAsciiString();
				data = reader.ReadPrefixedBytes();
				data = KeyCodec.Decrypt(data, passphrase, cipherName, null, true);
				algorithm = algorithm.ToLower();
				if (algorithm.StartsWith("if-modn{sign{rsa")) {
					key = new RsaSshKeyReader(data, password);
				}
				else if (algorithm.StartsWith("dl-modp{sign{dsa")) {
					key = new DsaSshKeyReader(data, password);
				}
				else if (algorithm.StartsWith("ec-modp")) {
					key = new EcSshPublicKeyReader(data, password);
				}
			}
			else if (StringUtil2.EqualsIgnoreCase(type, "SSH2 PUBLIC")) {
				// The leading string names the algorithm, and the reader, now positioned just
				// after it, is handed to the matching key class. A blob too short to hold that
				// string is reported as an encoding problem instead of the raw read error.
				PacketBuffer reader = new PacketBuffer(data);
				string algorithm = "";
				try {
					algorithm = reader.ReadAsciiString();
				}
				catch (CodedException ex) {
					throw new CodedException((System.Exception)ex, 271, "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.");
				}
				if (StringUtil2.EqualsIgnoreCase(algorithm, "ssh-rsa")) {
					key = new RsaSshPublicKeyReader(reader, password);
				}
				else if (StringUtil2.EqualsIgnoreCase(algorithm, "ssh-dss")) {
					key = new DsaSshPublicKeyReader(reader, password);
				}
				else if (algorithm.StartsWith("ecdsa-sha2-")) {
					key = new EcSshKeyWriter(reader, password);
				}
				else if (StringUtil2.EqualsIgnoreCase(algorithm, "ssh-ed25519")) {
					key = new EdDsaSshKeyWriter(reader, password);
				}
				else {
					string message = "Cannot open certificate store: unrecognized SSH public key algorithm.";
					throw new CodedException(271, message);
				}
			}
			else if (isPrivate) {
				// Labels PRIVATE and ENCRYPTED PRIVATE are read as PKCS#8 only when no DEK-Info
				// header was seen; with one they fall to the algorithm-specific branch. False is
				// passed for decodeBase64 because that step already ran.
				if (cipherName == null && iv == null && (StringUtil2.EqualsIgnoreCase(type, "ENCRYPTED PRIVATE") || StringUtil2.EqualsIgnoreCase(type, "PRIVATE"))) {
					key = ReadPkcs8PrivateKey(data, false, StringUtil2.EqualsIgnoreCase(type, "ENCRYPTED PRIVATE"), passphrase, password);
				}
				else if (StringUtil2.EqualsIgnoreCase(type, "OPENSSH PRIVATE")) {
					key = ReadOpenSshPrivateKey(data, passphrase, password);
				}
				else {
					// Algorithm-specific keys are decrypted with the DEK-Info cipher and IV, which
					// are still null when no header was present, before the RSA, DSA or EC reader
					// parses them.
					data = KeyCodec.Decrypt(data, passphrase, cipherName, iv, false);
					if (StringUtil2.EqualsIgnoreCase(type, "RSA PRIVATE")) {
						key = new RsaPrivateKeyReader(data, password);
					}
					else if (StringUtil2.EqualsIgnoreCase(type, "DSA PRIVATE")) {
						key = new DsaPrivateKeyReader(data, password);
					}
					else if (StringUtil2.EqualsIgnoreCase(type, "EC PRIVATE")) {
						key = new EcKeyReader(data, password);
					}
				}
			}
			else if (StringUtil2.EqualsIgnoreCase(type, "RSA PUBLIC")) {
				key = new RsaPublicKeyReader(data, password);
			}
			else if (StringUtil2.EqualsIgnoreCase(type, "DSA PUBLIC")) {
				key = new DsaPkcs8KeyReader(data, password);
			}
			else if (StringUtil2.EqualsIgnoreCase(type, "EC PUBLIC")) {
				key = new EcPublicKeyReader(data, password);
			}
			else if (StringUtil2.EqualsIgnoreCase(type, "PUBLIC")) {
				key = ReadPublicKey(data, password);
			}
			if (key == null) {
				string message = "Cannot open certificate store: the private key format is unknown.";
				throw new CodedException(271, message);
			}
			return key;
		}
		public CloneableDictionary GetAttributes() {
			return Attributes;
		}
		/// <summary>
		/// bcrypt-based derivation for OpenSSH keys, producing 48 bytes: the first key.Length go to
		/// key, and bytes from offset 32 go to iv. FIPS mode throws before anything else, and any
		/// kdfName other than bcrypt returns with key and iv unchanged. The passphrase is hashed
		/// once with SHA-512. Each output block hashes the salt plus a counter, runs BcryptHash,
		/// then for rounds-1 more passes rehashes the previous result and XORs it into the block.
		/// </summary>
		internal static void DeriveBcryptKey(string passphrase, string kdfName, byte[] salt, int rounds, byte[] key, byte[] iv) {
			if (AuthenticatorSettings.FipsMode) {
				throw new CryptoException("OpenSSH formatted keys are not supported in FIPS compliance mode.");
			}
			if (StringUtil2.EqualsIgnoreCase(kdfName, "bcrypt")) {
				byte[] output = new byte[48];
				byte[] block = new byte[32];
				byte[] temp = new byte[32];
				int remaining = 48;
				// With 48 bytes wanted and 32-byte blocks: stride = (48+31)/32 = 2, and
				// blockLength = (48+1)/2 = 24.
				int stride = (remaining + 32 - 1) / 32;
				int blockLength = (remaining + stride - 1) / stride;
				int total = remaining;
				HashAlgorithmBase sha = CryptographyHelper.CreateHashAlgorithm("sha512");
				sha.Initialize();
				byte[] passwordBytes = StringUtil2.GetLatin1Bytes(passphrase);
				sha.Process(passwordBytes, 0, passwordBytes.Length);
				byte[] passwordHash = CryptographyHelper.GetHashDigestBytes(sha);
				byte[] countSalt = new byte[salt.Length + 4];
				Platform.CopyBytes(salt, 0, countSalt, 0, salt.Length);
				int count = 1;
				while (remaining > 0) {
					// The counter is appended big-endian after the salt, so count 1 adds the
					// trailing bytes 00 00 00 01.
					countSalt[salt.Length] = (byte)((count & 0xff000000L) >> 24);
					countSalt[salt.Length + 1] = (byte)((count & 0xff0000) >> 16);
					countSalt[salt.Length + 2] = (byte)((count & 0xff00) >> 8);
					countSalt[salt.Length + 3] = (byte)(count & 0xff);
					sha.Initialize();
					sha.Process(countSalt, 0, countSalt.Length);
					byte[] saltHash = CryptographyHelper.GetHashDigestBytes(sha);
					BlowfishAlgorithm2.BcryptHash(passwordHash, saltHash, block);
					System.Array.Copy(block, 0, temp, 0, temp.Length);
					int used;
					// A rounds value of 0 or 1 skips this loop, leaving the block as the first
					// BcryptHash alone.
					for (int round = 1; round < rounds; round++) {
						sha.Initialize();
						sha.Process(temp, 0, temp.Length);
						saltHash = CryptographyHelper.GetHashDigestBytes(sha);
						BlowfishAlgorithm2.BcryptHash(passwordHash, saltHash, temp);
						for (int i = 0; i < 32; i++) {
							block[i] ^= temp[i];
						}
					}
					// Byte i of block number count lands at i*stride + count-1. Trace: count 1
					// fills offsets 0, 2, ..., 46 and remaining drops to 24; count 2 fills 1, 3,
					// ..., 47 and remaining reaches 0. A destination past the end stops the copy,
					// and only the bytes actually written are subtracted.
					used = blockLength;
					blockLength = blockLength > remaining ? remaining : blockLength;
					for (int i = 0; i < blockLength; i++) {
						int dest = i * stride + (count - 1);
						if (dest >= total) {
							used = i;
							break;
						}
						output[dest] = block[i];
					}
					remaining -= used;
					count++;
				}
				// key may be at most 48 bytes and iv at most 16. With the 32 and 16 used by the
				// callers, key gets bytes 0 to 31 and iv bytes 32 to 47.
				System.Array.Copy(output, 0, key, 0, key.Length);
				System.Array.Copy(output, 32, iv, 0, iv.Length);
			}
		}
		/// <summary>
		/// Decodes an openssh-key-v1 container by reading, in order: magic, cipher name (read and
		/// discarded), KDF name, KDF options, key count, public blob, private section. The private
		/// section is AES-decrypted only when the KDF is bcrypt and is otherwise read in place.
		/// Only the first key is decoded. CodedException passes through unchanged, and any other
		/// failure becomes error 271 with a prefix.
		/// </summary>
		private static KeyParameterBase ReadOpenSshPrivateKey(byte[] data, string passphrase, string password) {
			KeyParameterBase key = null;
			try {
				byte[] salt = new byte[0];
				byte[] aesKey = new byte[32];
				byte[] aesIv = new byte[16];
				int rounds = 0;
				PacketBuffer reader = new PacketBuffer(data);
				if (!StringUtil2.EqualsIgnoreCase(reader.ReadNullTerminatedString(), "openssh-key-v1")) {
					throw new CodedException("Error decoding MAGIC.");
				}
				reader.ReadAsciiString();
				string kdfName = reader.ReadAsciiString();
				// With KDF none the options field is an empty string. With bcrypt it is a block
				// whose outer length is skipped before the salt and round count are read.
				if (StringUtil2.EqualsIgnoreCase(kdfName, "none")) {
					reader.ReadAsciiString();
				}
				else {
					reader.ReadInt32Next();
					salt = reader.ReadPrefixedBytes();
					rounds = reader.ReadInt32Next();
				}
				// Key count, then the public blob's length. The blob's fields are then read one by
				// one and discarded, so the skip below depends on each algorithm's field count.
				reader.ReadInt32Next();
				reader.ReadInt32Next();
				// This runs before the key type is known. For KDF none, aesKey and aesIv stay zero
				// and are not used.
				DeriveBcryptKey(passphrase, kdfName, salt, rounds, aesKey, aesIv);
				string publicKeyType = reader.ReadAsciiString();
				if (StringUtil2.EqualsIgnoreCase(publicKeyType, "ssh-rsa")) {
					reader.ReadPrefixedBytes();
					reader.ReadPrefixedBytes();
				}
				else if (StringUtil2.EqualsIgnoreCase(publicKeyType, "ssh-dss")) {
					reader.ReadPrefixedBytes();
					reader.ReadPrefixedBytes();
					reader.ReadPrefixedBytes();
					reader.ReadPrefixedBytes();
				}
				else if (publicKeyType.StartsWith("ecdsa-sha2-")) {
					reader.ReadAsciiString();
					reader.ReadPrefixedBytes();
				}
				else if (StringUtil2.EqualsIgnoreCase(publicKeyType, "ssh-ed25519") || StringUtil2.EqualsIgnoreCase(publicKeyType, "ssh-ed448")) {
					reader.ReadPrefixedBytes();
				}
				int privateLength = reader.ReadInt32Next();
				if (StringUtil2.EqualsIgnoreCase(kdfName, "bcrypt")) {
					// The declared private length must lie between 0 and the whole input size
					// before it sizes the read.
					if (privateLength < 0 || privateLength > data.Length) {
						throw new CodedException(271, "Failed to decode OpenSSH private key: invalid private key length.");
					}
					SymmetricAlgorithm aes = null;
					try {
						aes = CryptographyHelper.CreateSymmetricAlgorithm("aes");
					}
					catch (System.Exception ex) {
						throw new CodedException(271, CodedException.GetMessage(ex));
					}
					// Padding is set to None, so the padding bytes stay in the plaintext and are
					// simply never read. The decrypted bytes then replace the reader's buffer, so
					// the reads below walk the plaintext.
					CryptographyHelper.SetInitialVector(aes, CipherMode2.y);
					CryptographyHelper.SetPaddingMode(aes, CacheLevel.None);
					byte[] decrypted = aes.CreateDecryptor(aesKey, aesIv).Process(reader.ReadExactBytes(privateLength), 0, privateLength);
					reader.Reset();
					reader.SetBufferRange(decrypted, 0, decrypted.Length);
				}
				// Two check integers open the private section and are skipped.
				reader.ReadInt32Next();
				reader.ReadInt32Next();
				string keyType = reader.ReadAsciiString();
				if (StringUtil2.EqualsIgnoreCase(keyType, "ssh-rsa")) {
					// Object initializer members are evaluated in textual order, so these six
					// sequential reads follow the OpenSSH private field order n, e, d, iqmp, p, q.
					key = new RsaParametersKeyReader(new RSAParameters() {
						Modulus = reader.ReadPrefixedBytes(), Exponent = reader.ReadPrefixedBytes(), D = reader.ReadPrefixedBytes(), InverseQ = reader.ReadPrefixedBytes(), P = reader.ReadPrefixedBytes(), Q = reader.ReadPrefixedBytes()
					}, password);
				}
				else if (StringUtil2.EqualsIgnoreCase(keyType, "ssh-dss")) {
					key = new DsaParametersKeyReader(new DhPublicParameters() {
						P = reader.ReadPrefixedBytes(), Q = reader.ReadPrefixedBytes(), G = reader.ReadPrefixedBytes(), Y = reader.ReadPrefixedBytes(), X = reader.ReadPrefixedBytes()
					}, password);
				}
				else if (keyType.StartsWith("ecdsa-sha2-")) {
					// The curve name is mapped to an OID, the point is decoded for that curve, and
					// the private scalar is read as a positive big number (sign 1).
					string curveOid = EcKeyParameters.GetCurveOid(reader.ReadAsciiString());
					EcCurve point = EcKeyParameters.DecodePoint(reader.ReadPrefixedBytes(), curveOid);
					BigNumber2 privateValue = new BigNumber2(1, reader.ReadPrefixedBytes());
					key = new EcKeyFromParameters(curveOid, point, privateValue, password);
				}
				else if (StringUtil2.EqualsIgnoreCase(keyType, "ssh-ed25519")) {
					// The second field holds the private part followed by the public key. Only its
					// first 32 bytes (Ed25519) or 57 bytes (Ed448) are copied as the private key.
					// Curve codes 3 and 4 are the same ones EncodeOpenSshKey tests through Curve.
					byte[] publicKey = reader.ReadPrefixedBytes();
					byte[] keyPair = reader.ReadPrefixedBytes();
					string comment = reader.ReadAsciiString();
					byte[] privateKey = new byte[32];
					ArrayUtil.Copy(keyPair, 0, privateKey, 0, 32);
					key = new EdDsaKeyParameters(3, publicKey, privateKey, comment, password);
				}
				else if (StringUtil2.EqualsIgnoreCase(keyType, "ssh-ed448")) {
					byte[] publicKey = reader.ReadPrefixedBytes();
					byte[] keyPair = reader.ReadPrefixedBytes();
					string comment = reader.ReadAsciiString();
					byte[] privateKey = new byte[57];
					ArrayUtil.Copy(keyPair, 0, privateKey, 0, 57);
					key = new EdDsaKeyParameters(4, publicKey, privateKey, comment, password);
				}
			}
			catch (CodedException ex) {
				throw ex;
			}
			catch (CryptoException ex) {
				throw new CodedException(271, "Failed to decode OpenSSH private key: " + CodedException.GetMessage(ex));
			}
			catch (System.Exception ex) {
				throw new CodedException(271, "Failed to decode OpenSSH private key: " + CodedException.GetMessage(ex));
			}
			// null for an unrecognized key type, which ReadKey turns into error 271.
			return key;
		}
		/// <summary>
		/// AES-256-CBC with 16 bcrypt rounds, or no encryption at all when the passphrase is empty.
		/// </summary>
		public static byte[] ExportOpenSshKey(KeyParameterBase key, string passphrase, string comment) {
			return EncodeOpenSshKey(key, passphrase, comment, "aes256-cbc", 16);
		}
		/// <summary>
		/// Writes the layout ReadOpenSshPrivateKey reads. A non-positive round count becomes 16. An
		/// empty passphrase sets both cipher and KDF to none. An empty cipher name defaults to
		/// aes256-cbc, and any other name throws error 283. Key types 1 to 4 (RSA, DSA, EC, EdDSA)
		/// are handled and others throw. A CryptoException raised inside becomes error 271.
		/// </summary>
		public static byte[] EncodeOpenSshKey(KeyParameterBase key, string passphrase, string comment, string cipherName, int rounds) {
			string kdfName = "bcrypt";
			if (rounds <= 0) {
				rounds = 16;
			}
			if (StringUtil2.IsNullOrEmpty(passphrase)) {
				cipherName = "none";
				kdfName = "none";
			}
			else if (StringUtil2.IsNullOrEmpty(cipherName)) {
				cipherName = "aes256-cbc";
			}
			else if (!StringUtil2.EqualsIgnoreCase(cipherName, "aes256-cbc")) {
				throw new CodedException(283, "Cannot encode certificate: unsupported encryption algorithm " + cipherName);
			}
			byte[] aesKey = new byte[32];
			byte[] aesIv = new byte[16];
			int blockSize = 16;
			PacketBuffer output = new PacketBuffer();
			output.WriteAsciiString("openssh-key-v1");
			output.WriteString(cipherName);
			output.WriteString(kdfName);
			try {
				if (StringUtil2.EqualsIgnoreCase(kdfName, "bcrypt")) {
					byte[] salt = new byte[16];
					CryptographyHelper.FillRandomBytes(salt);
					DeriveBcryptKey(passphrase, kdfName, salt, rounds, aesKey, aesIv);
					// The options block holds the length-prefixed 16-byte random salt followed by
					// the round count.
					PacketBuffer options = new PacketBuffer();
					options.WriteBlock(salt);
					options.AppendInt32(rounds);
					output.WriteBlock(options.ToArray());
				}
				else if (StringUtil2.EqualsIgnoreCase(kdfName, "none")) {
					output.WriteString("");
				}
				// Key count: the container always holds exactly one key.
				output.AppendInt32(1);
				// The same random value goes in twice at the start of the private section, so a
				// reader decrypting with the right key sees two equal integers.
				int checkValue = new System.Random().Next();
				PacketBuffer publicPart = new PacketBuffer();
				PacketBuffer privatePart = new PacketBuffer();
				privatePart.AppendInt32(checkValue);
				privatePart.AppendInt32(checkValue);
				int keyType = key.GetKeyType();
				if (keyType == 1) {
					RsaKeyParameters rsa = (RsaKeyParameters)((object)key);
					publicPart.WriteString("ssh-rsa");
					// The RSA public blob is ordered e then n. The private section uses n, e, d,
					// iqmp, p, q, matching the reader.
					publicPart.WriteBlock(rsa.PublicExponent.ToUnsignedByteArray());
					publicPart.WriteBlock(rsa.Modulus.ToUnsignedByteArray());
					output.WriteBlock(publicPart.ToArray());
					privatePart.WriteString("ssh-rsa");
					privatePart.WriteBlock(rsa.Modulus.ToUnsignedByteArray());
					privatePart.WriteBlock(rsa.PublicExponent.ToUnsignedByteArray());
					privatePart.WriteBlock(rsa.PrivateExponent.ToUnsignedByteArray());
					privatePart.WriteBlock(rsa.Coefficient.ToUnsignedByteArray());
					privatePart.WriteBlock(rsa.Prime1.ToUnsignedByteArray());
					privatePart.WriteBlock(rsa.Prime2.ToUnsignedByteArray());
				}
				else if (keyType == 2) {
					publicPart.WriteString("ssh-dss");
					DsaKeyParameters dsa = (DsaKeyParameters)((object)key);
					publicPart.WriteBlock(dsa.PrimeP.ToUnsignedByteArray());
					publicPart.WriteBlock(dsa.PrimeQ.ToUnsignedByteArray());
					publicPart.WriteBlock(dsa.GeneratorG.ToUnsignedByteArray());
					publicPart.WriteBlock(dsa.PublicValue.ToUnsignedByteArray());
					output.WriteBlock(publicPart.ToArray());
					privatePart.WriteString("ssh-dss");
					privatePart.WriteBlock(dsa.PrimeP.ToUnsignedByteArray());
					privatePart.WriteBlock(dsa.PrimeQ.ToUnsignedByteArray());
					privatePart.WriteBlock(dsa.GeneratorG.ToUnsignedByteArray());
					privatePart.WriteBlock(dsa.PublicValue.ToUnsignedByteArray());
					privatePart.WriteBlock(dsa.PrivateValue.ToUnsignedByteArray());
				}
				else if (keyType == 3) {
					EcKeyParameters ec = (EcKeyParameters)((object)key);
					int curveId = ec.CurveId;
					string curveName;
					// Curve ids 0, 1 and 2 map to the nistp256, nistp384 and nistp521 names. Any
					// other id throws error 283 before the point is encoded.
					switch (curveId) {
					case 0: {
							publicPart.WriteString("ecdsa-sha2-nistp256");
							privatePart.WriteString("ecdsa-sha2-nistp256");
							curveName = "nistp256";
							break;
						}
					case 1: {
							publicPart.WriteString("ecdsa-sha2-nistp384");
							privatePart.WriteString("ecdsa-sha2-nistp384");
							curveName = "nistp384";
							break;
						}
					case 2: {
							publicPart.WriteString("ecdsa-sha2-nistp521");
							privatePart.WriteString("ecdsa-sha2-nistp521");
							curveName = "nistp521";
							break;
						}
					default: {
							throw new CodedException(283, "Unsupported curve.");
						}
					}
					// The point is built from the X and Y coordinates for the curve and written to
					// both parts. The private scalar follows it in the private part.
					byte[] point = EcKeyParameters.EncodePoint(ec.PointX.ToUnsignedByteArray(), ec.PointY.ToUnsignedByteArray(), curveId);
					publicPart.WriteString(curveName);
					publicPart.WriteBlock(point);
					output.WriteBlock(publicPart.ToArray());
					privatePart.WriteString(curveName);
					privatePart.WriteBlock(point);
					privatePart.WriteBlock(ec.PrivateKeyValue.ToUnsignedByteArray());
				}
				else if (keyType == 4) {
					EdDsaKeyParameters edKey = (EdDsaKeyParameters)((object)key);
					byte[] publicKey = ((EdDsaEncodedPublicKey)((object)edKey.GetPublicKey())).GetKeyBytes();
					// Curve code 3 selects ssh-ed25519, and any other code selects ssh-ed448. The
					// private part receives the type, the public key and a private-then-public key
					// pair, appended as raw bytes in the order the reader takes them.
					string keyTypeName = edKey.Curve == 3 ? "ssh-ed25519" : "ssh-ed448";
					publicPart.WriteString(keyTypeName);
					publicPart.WriteBlock(publicKey);
					output.WriteBlock(publicPart.ToArray());
					byte[] privateKey = ((EdDsaEncodedPrivateKey)((object)edKey.GetPrivateKey())).GetKeyBytes();
					PacketBuffer keyBlock = new PacketBuffer();
					keyBlock.WriteString(keyTypeName);
					keyBlock.WriteBlock(publicKey);
					byte[] keyPair = new byte[privateKey.Length + publicKey.Length];
					ArrayUtil.Copy(privateKey, 0, keyPair, 0, privateKey.Length);
					ArrayUtil.Copy(publicKey, 0, keyPair, privateKey.Length, publicKey.Length);
					keyBlock.WriteBlock(keyPair);
					privatePart.WriteBytes(keyBlock.ToArray());
				}
				else {
					throw new CodedException("Unsupported key algorithm.");
				}
				privatePart.WriteString(comment);
				// Padding bytes 1, 2, 3, ... bring the private section to a multiple of 16. A
				// length already on a boundary still gets a full block: 48 % 16 = 0 gives 16
				// bytes, while 37 gives 11 bytes valued 1 to 11.
				int paddingLength = blockSize - privatePart.GetValidLength() % blockSize;
				byte[] padding = new byte[paddingLength];
				for (int i = 0; i < paddingLength; i++) {
					padding[i] = (byte)(i + 1);
				}
				privatePart.WriteBytes(padding);
				byte[] privateBytes = privatePart.ToArray();
				// Only aes256-cbc encrypts. With cipher none the padded plaintext is written
				// unchanged.
				if (StringUtil2.EqualsIgnoreCase(cipherName, "aes256-cbc")) {
					SymmetricAlgorithm aes = CryptographyHelper.CreateSymmetricAlgorithm("aes");
					CryptographyHelper.SetInitialVector(aes, CipherMode2.y);
					CryptographyHelper.SetPaddingMode(aes, CacheLevel.None);
					IStreamCodec encryptor = aes.CreateEncryptor(aesKey, aesIv);
					try {
						privateBytes = encryptor.Process(privateBytes, 0, privateBytes.Length);
					}
					catch (System.Exception ex) {
						throw new CodedException(283, CodedException.GetMessage(ex));
					}
				}
				output.WriteBlock(privateBytes);
			}
			catch (CryptoException ex) {
				throw new CodedException(271, "Failed to encode OpenSSH private key: " + CodedException.GetMessage(ex));
			}
			return output.ToArray();
		}
		/// <summary>
		/// Reads PKCS#8, first decrypting an EncryptedPrivateKeyInfo when asked. Only PBES2 with
		/// PBKDF2 and DES-EDE3-CBC is accepted, with hmacsha1 as the PRF; the salt, iteration count
		/// and IV come from the ASN.1 parameters. The decrypted structure's algorithm OID then
		/// selects the RSA, DSA, EC or EdDSA reader, and an unknown OID throws 271 naming it.
		/// </summary>
		private static KeyParameterBase ReadPkcs8PrivateKey(byte[] data, bool decodeBase64, bool encrypted, string passphrase, string password) {
			KeyParameterBase key = null;
			try {
				if (decodeBase64) {
					data = KeyCodec.DecodeBase64IfText(data);
				}
				if (encrypted) {
					// These chains walk the ASN.1 tree by child index: first the scheme OID, then
					// under its parameters the KDF OID with salt and iteration count, then the
					// cipher OID with its IV.
					Asn1Writer root = new Asn1Writer(data);
					data = root.ReadChildAt(0).ReadBytesAt(1);
					string schemeOid = root.ReadChildAt(0).ReadChildAt(0).ReadOidString();
					string kdfOid = root.ReadChildAt(0).ReadChildAt(0).ReadChildAt(1).ReadChildAt(0).ReadOidString();
					Asn1Writer kdfParameters = root.ReadChildAt(0).ReadChildAt(0).ReadChildAt(1).ReadChildAt(0).ReadChildAt(1);
					byte[] salt = kdfParameters.ReadContentBytes();
					int iterations = kdfParameters.ReadInteger();
					Asn1Writer cipherParameters = root.ReadChildAt(0).ReadChildAt(0).ReadChildAt(1).ReadChildAt(1);
					string cipherOid = cipherParameters.ReadOidString();
					byte[] iv = cipherParameters.ReadContentBytes();
					if (!kdfOid.Equals("1.2.840.113549.1.5.12") || !schemeOid.Equals("1.2.840.113549.1.5.13")) {
						throw new CodedException(271, "Failed to decode PKCS8 private key: we only support pkcs5PBKDF2 & pkcs5PBES2.");
					}
					if (!cipherOid.Equals("1.2.840.113549.3.7")) {
						throw new CodedException(271, "Failed to decode PKCS8 private key: we only support DES-EDE3-CBC encryption schema.");
					}
					cipherOid = "DES-EDE3-CBC";
					data = KeyCodec.Decrypt(data, passphrase, cipherOid, salt, false, "hmacsha1", iterations, iv);
				}
				// Child 1, after the version, holds the algorithm identifier. Its OID decides the
				// reader, and each reader is given the whole data array.
				Asn1Writer keyInfo = new Asn1Writer(data);
				keyInfo.TruncateToElement();
				if (keyInfo.ReadChildAt(1).ReadOidString().Equals("1.2.840.113549.1.1.1")) {
					key = new RsaPrivateKeyReader(data, password);
				}
				else if (keyInfo.ReadChildAt(1).ReadOidString().Equals("1.2.840.10040.4.1")) {
					key = new DsaPrivateKeyReader(data, password);
				}
				else if (keyInfo.ReadChildAt(1).ReadOidString().Equals("1.2.840.10045.2.1")) {
					key = new EcPkcs8KeyReader(data, password);
				}
				else if (keyInfo.ReadChildAt(1).ReadOidString().Equals("1.3.101.112") || keyInfo.ReadChildAt(1).ReadOidString().Equals("1.3.101.113")) {
					key = new EdDsaPkcs8KeyReader(data, password);
				}
				else {
					string message = "Cannot open certificate store: unknown algorithm OID: " + keyInfo.ReadChildAt(1).ReadOidString();
					throw new CodedException(271, message);
				}
			}
			catch (CodedException ex) {
				throw ex;
			}
			catch (System.Exception ex) {
				throw new CodedException(271, "Failed to decode PKCS8 private key: " + CodedException.GetMessage(ex));
			}
			return key;
		}
		/// <summary>
		/// Reads a SubjectPublicKeyInfo. The OID of its first child chooses the RSA, DSA or EC
		/// reader, and any other OID throws 271 naming it. Failures that are not CodedException are
		/// wrapped with a "Failed to decode public key" prefix.
		/// </summary>
		private static KeyParameterBase ReadPublicKey(byte[] data, string password) {
			KeyParameterBase key = null;
			try {
				Asn1Writer keyInfo = new Asn1Writer(data);
				keyInfo.TruncateToElement();
				if (keyInfo.ReadChildAt(0).ReadOidString().Equals("1.2.840.113549.1.1.1")) {
					key = new RsaPublicKeyReader(data, password);
				}
				else if (keyInfo.ReadChildAt(0).ReadOidString().Equals("1.2.840.10040.4.1")) {
					key = new DsaPkcs8KeyReader(data, password);
				}
				else if (keyInfo.ReadChildAt(0).ReadOidString().Equals("1.2.840.10045.2.1")) {
					key = new EcPublicKeyReader(data, password);
				}
				else {
					string message = "Cannot open certificate store: unknown algorithm OID: " + keyInfo.ReadChildAt(0).ReadOidString();
					throw new CodedException(271, message);
				}
			}
			catch (CodedException ex) {
				throw ex;
			}
			catch (System.Exception ex) {
				throw new CodedException(271, "Failed to decode public key: " + CodedException.GetMessage(ex));
			}
			return key;
		}
		public virtual DocumentInfo GetCertificateInfo(string issuerName, string serialNumber) {
			// The subject and encoded arguments are set to neutral values. If issuer or serial is
			// empty, the search falls back to subject matching with an empty subject.
			return this.FindCertificate(issuerName, serialNumber, "", null);
		}
		public virtual DocumentInfo GetCertificateInfo(string subject, byte[] encoded) {
			// Empty issuer and serial force the subject branch, so the result can come from the
			// subject or from identical encoded bytes.
			return this.FindCertificate("", "", subject, encoded);
		}
		/// <summary>
		/// Selects an entry, then describes it in a DocumentInfo whose payload is also kept in
		/// LastResult. With issuer and serial both given, the last entry with an exactly equal
		/// issuer and a serial equal ignoring case wins. Otherwise "*" takes the first entry, an
		/// exact or normalized subject match stops the search, a substring match is kept only while
		/// nothing is found, and equal encoded bytes override both. Loaded public key data takes
		/// precedence over any match.
		/// </summary>
		protected internal virtual DocumentInfo FindCertificate(string issuerName, string serialNumber, string subject, byte[] encoded) {
			CertificateEntry found = null;
			for (int index = 0; index < this.Entries.Size(); index++) {
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				if (issuerName.Length > 0 && serialNumber.Length > 0) {
					string issuer = GetIssuerName(entry.Certificate);
					string serial = GetSerialNumberHex(entry.Certificate);
					if (issuer.Equals(issuerName) && serial.ToUpper().Equals(serialNumber.ToUpper())) {
						found = entry;
					}
				}
				else {
					string entrySubject = GetSubjectName(entry.Certificate);
					if (subject.Equals("*")) {
						found = entry;
						break;
					}
					if (StringUtil2.EqualsIgnoreCase(entrySubject, subject) || StringUtil2.EqualsIgnoreCase(KeyCodec.NormalizeSubjectName(entrySubject), KeyCodec.NormalizeSubjectName(subject))) {
						found = entry;
						break;
					}
					// Both sides are lower-cased before the substring test, so an empty subject
					// matches every entry and the first one is kept.
					if (found == null && ((entrySubject.ToLower().IndexOf(subject.ToLower()) > -1 || KeyCodec.NormalizeSubjectName(entrySubject).ToLower().IndexOf(KeyCodec.NormalizeSubjectName(subject.ToLower())) > -1))) {
						found = entry;
					}
					if (StringUtil2.BytesEqual(encoded, GetCertificateData(entry.Certificate))) {
						found = entry;
					}
				}
			}
			DocumentInfo info = new DocumentInfo();
			// A loaded public key is described instead of a certificate: an algorithm name from
			// the key type, MD5, SHA-1 and SHA-256 hex digests of the key bytes, and the key size.
			// PEM data is reduced to its body first; anything else goes through base64 decoding
			// when it is text.
			if (this.PublicKeyData != null && this.PublicKeyData.Length != 0) {
				info.SetPayload(this.PublicKeyData);
				if (this.Key.GetKeyType() == 1) {
					info.SetSource("RSA_RSA");
				}
				else if (this.Key.GetKeyType() == 2) {
					info.SetSource("X957_DSA");
				}
				else if (this.Key.GetKeyType() == 3) {
					info.SetSource("IdEcPublicKey");
				}
				else if (this.Key.GetKeyType() == 4) {
					info.SetSource("EdDSA");
				}
				byte[] keyBytes = AuthenticatorSettings.EmptyBytes;
				if (!KeyCodec.PemBlockRegex.Match(StringUtil2.ToLatin1String(this.PublicKeyData)).HasMatch()) {
					keyBytes = KeyCodec.DecodeBase64IfText(this.PublicKeyData);
				}
				else {
					keyBytes = KeyCodec.GetPemBody(this.PublicKeyData);
				}
				info.SetCategory(KeyCodec.HashHex("MD5", keyBytes));
				info.SetVersion(KeyCodec.HashHex("SHA1", keyBytes));
				info.SetLocation(KeyCodec.HashHex("SHA256", keyBytes));
				if (this.Key != null) {
					info.SetRevision(Key.GetKeySize());
				}
			}
			else if (found != null) {
				// Certificate details, including the three digests over the DER certificate and
				// whether a private key accompanies it. Alias is set to the subject as a side
				// effect.
				this.Alias = GetSubjectName(found.Certificate);
				byte[] certificateBytes = GetCertificateData(found.Certificate);
				info.SetPayload(certificateBytes);
				info.SetTitle(this.GetValidFrom(found.Certificate));
				info.SetSummary(GetValidTo(found.Certificate));
				info.SetDetails(GetExtensions(found.Certificate));
				info.SetAuthor(GetIssuerName(found.Certificate));
				info.SetAlias(this.GetIssuerDigest(found.Certificate));
				info.SetTag(found.Alias);
				info.SetSource(this.GetPublicKeyAlgorithm(found.Certificate));
				info.SetRevision(this.GetPublicKeyBits(found.Certificate));
				info.SetSubject(GetSerialNumberHex(found.Certificate));
				info.SetOwner(GetSignatureAlgorithm(found.Certificate));
				info.SetReference(this.Alias);
				info.SetLabel(GetSubjectDigest(found.Certificate));
				info.SetCategory(KeyCodec.HashHex("MD5", certificateBytes));
				info.SetVersion(KeyCodec.HashHex("SHA1", certificateBytes));
				info.SetLocation(KeyCodec.HashHex("SHA256", certificateBytes));
				info.SetTimestamp(GetVersion(found.Certificate));
				info.SetComment(found.LocalKeyId);
				info.SetEnabled(found.HasPrivateKey);
			}
			else {
				// No match and no key throws error 272. With a key but no public data and no
				// match, an empty DocumentInfo is returned.
				if (this.Key == null) {
					throw new CodedException(272, "Cannot find specified certificate.");
				}
			}
			this.LastResult = info.GetPayload();
			return info;
		}
		public virtual void ThrowNotImplemented(string subject) {
			throw new CodedException(702, "Not implemented.");
		}
		protected internal byte[] GetCertificateData(CertificateChoice certificate) {
			return StringUtil2.CloneBytes(certificate.GetEncodedBytes());
		}
		protected internal string GetValidFrom(CertificateChoice certificate) {
			return CommandEncoder.Format(KeyCodec.ParseAsn1Time(certificate.Certificate.TbsCertificate.Validity.First.Tag, certificate.Certificate.TbsCertificate.Validity.First.Time), "dd-MMM-yyyy HH:mm:ss");
		}
		protected internal string GetValidTo(CertificateChoice certificate) {
			return CommandEncoder.Format(KeyCodec.ParseAsn1Time(certificate.Certificate.TbsCertificate.Validity.Second.Tag, certificate.Certificate.TbsCertificate.Validity.Second.Time), "dd-MMM-yyyy HH:mm:ss");
		}
		protected internal ObjectList GetExtensions(CertificateChoice certificate) {
			if (certificate.Certificate.TbsCertificate.Extensions.IsPresent()) {
				Extensions reader = new Extensions();
				reader.DecodeFrom(certificate.Certificate.TbsCertificate.Extensions.RawContent);
				return KeyCodec.ToExtensionList(reader);
			}
			return new ObjectList();
		}
		protected internal string GetIssuerName(CertificateChoice certificate) {
			return KeyCodec.FormatDistinguishedName(certificate.Certificate.TbsCertificate.Issuer.Names);
		}
		protected internal string GetIssuerDigest(CertificateChoice certificate) {
			return KeyCodec.FormatNameAttributes(certificate.Certificate.TbsCertificate.Issuer.Names, true);
		}
		protected internal static string GetPublicKeyOid(CertificateChoice certificate) {
			return KeyCodec.PublicKeyPem(certificate.Certificate.TbsCertificate.SubjectPublicKey);
		}
		protected internal string GetPublicKeyAlgorithm(CertificateChoice certificate) {
			return KeyCodec.GetPublicKeyAlgorithmName(certificate.Certificate.TbsCertificate.SubjectPublicKey);
		}
		protected internal int GetPublicKeyBits(CertificateChoice certificate) {
			return KeyCodec.GetPublicKeyBits(certificate.Certificate.TbsCertificate.SubjectPublicKey);
		}
		/// <summary>
		/// Upper-case hex, left-padded to two digits per content byte so leading zero bytes
		/// survive. Content bytes 00 0A give hex "A", padded to "000A".
		/// </summary>
		protected internal string GetSerialNumberHex(CertificateChoice certificate) {
			byte[] serial = certificate.Certificate.TbsCertificate.SerialNumber.RawContent;
			string hex = new BigNumber2(1, serial).ToString(16).ToUpper();
			for (int length = hex.Length; length < serial.Length * 2; length++) {
				hex = "0" + hex;
			}
			return hex;
		}
		protected internal string GetSignatureAlgorithm(CertificateChoice certificate) {
			return KeyCodec.SignatureAlgorithmName(certificate.Certificate.SignatureAlgorithm.AlgorithmOid.Value);
		}
		protected internal static string GetSubjectName(CertificateChoice certificate) {
			return KeyCodec.FormatDistinguishedName(certificate.Certificate.TbsCertificate.Subject.Names);
		}
		protected internal static string GetSubjectDigest(CertificateChoice certificate) {
			return KeyCodec.FormatNameAttributes(certificate.Certificate.TbsCertificate.Subject.Names, true);
		}
		protected internal string GetVersion(CertificateChoice certificate) {
			// The X.509 version field values 0, 1 and 2 map to V1, V2 and V3. Any other value
			// yields "".
			switch (((VersionNumber)((object)certificate.Certificate.TbsCertificate.Version.Inner)).Value) {
			case 0: {
					return "V1";
				}
			case 1: {
					return "V2";
				}
			case 2: {
					return "V3";
				}
			default: {
					return "";
				}
			}
		}
		public virtual IPrivateKey GetPrivateKeyParameters(string subject, string password) {
			// Returns the loaded key's private half, or null when no key was loaded.
			if (this.Key != null) {
				return Key.GetPrivateKey();
			}
			return null;
		}
		/// <summary>
		/// A loaded key wins over certificates. Otherwise the match is case-sensitive: "*" selects
		/// every entry in turn so the last one is kept, an exact subject replaces the current
		/// choice, a substring applies only while nothing is found, and equal encoded bytes
		/// override all. With no match the result is null.
		/// </summary>
		public virtual CertificateObject GetPublicKeyParameters(string subject, byte[] encoded) {
			if (this.Key != null) {
				return Key.GetPublicKey();
			}
			CertificateEntry found = null;
			for (int index = 0; index < this.Entries.Size(); index++) {
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				if (subject.Equals("*")) {
					found = entry;
				}
				else if (GetSubjectName(entry.Certificate).Equals(subject)) {
					found = entry;
				}
				else if (found == null && GetSubjectName(entry.Certificate).IndexOf(subject) > -1) {
					found = entry;
				}
				if (StringUtil2.BytesEqual(encoded, GetCertificateData(entry.Certificate))) {
					found = entry;
				}
			}
			if (found == null) {
				return null;
			}
			return this.GetPublicKeyFromCertificate(found.Certificate);
		}
		protected internal CertificateObject GetPublicKeyFromCertificate(CertificateChoice certificate) {
			if (certificate == null) {
				return null;
			}
			return KeyCodec.ParsePublicKey(certificate.Certificate.TbsCertificate.SubjectPublicKey);
		}
		/// <summary>
		/// Selection follows GetPublicKeyParameters, but here a matched certificate takes
		/// precedence over the loaded key. The DER key is wrapped in PEM labeled by algorithm name:
		/// RSA PUBLIC KEY, DSA PUBLIC KEY, EC PUBLIC KEY, or PUBLIC KEY for EdDSA. An unrecognized
		/// name returns the bytes unarmored as Latin-1 text. With no match and no key, an empty
		/// array is converted.
		/// </summary>
		public virtual string GetPublicKeyPem(string subject, byte[] encoded) {
			CertificateEntry found = null;
			for (int index = 0; index < this.Entries.Size(); index++) {
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				if (subject.Equals("*")) {
					found = entry;
				}
				else if (GetSubjectName(entry.Certificate).Equals(subject)) {
					found = entry;
				}
				else if (found == null && GetSubjectName(entry.Certificate).IndexOf(subject) > -1) {
					found = entry;
				}
				if (StringUtil2.BytesEqual(encoded, GetCertificateData(entry.Certificate))) {
					found = entry;
				}
			}
			byte[] keyBytes = AuthenticatorSettings.EmptyBytes;
			CertificateObject publicKey = null;
			string algorithm = "";
			if (found != null && found.Certificate != null) {
				publicKey = GetPublicKeyFromCertificate(found.Certificate);
				algorithm = this.GetPublicKeyAlgorithm(found.Certificate);
			}
			else if (this.Key != null) {
				publicKey = this.Key.GetPublicKey();
				if (Key.GetKeyType() == 1) {
					algorithm = "RSA_RSA";
				}
				else if (Key.GetKeyType() == 2) {
					algorithm = "X957_DSA";
				}
				else if (Key.GetKeyType() == 3) {
					algorithm = "IdEcPublicKey";
				}
				else if (Key.GetKeyType() == 4) {
					algorithm = "EdDSA";
				}
			}
			if (publicKey != null) {
				keyBytes = publicKey.GetEncoded();
			}
			if (algorithm.Equals("RSA_RSA")) {
				keyBytes = StringUtil2.ToPem(keyBytes, "RSA PUBLIC KEY");
			}
			else if (algorithm.Equals("X957_DSA")) {
				keyBytes = StringUtil2.ToPem(keyBytes, "DSA PUBLIC KEY");
			}
			else if (algorithm.Equals("IdEcPublicKey")) {
				keyBytes = StringUtil2.ToPem(keyBytes, "EC PUBLIC KEY");
			}
			else if (algorithm.Equals("EdDSA")) {
				keyBytes = StringUtil2.ToPem(keyBytes, "PUBLIC KEY");
			}
			return StringUtil2.ToLatin1String(keyBytes);
		}
		/// <summary>
		/// PEM of the loaded private key, labeled by GetKeyType, with EdDSA (type 4) using the
		/// generic PRIVATE KEY label. Any exception, including one from encoding, yields null, and
		/// so does a store without a key.
		/// </summary>
		public virtual string GetPrivateKeyPem(string subject, string password) {
			try {
				if (this.Key == null) {
					return null;
				}
				IPrivateKey privateKey = this.Key.GetPrivateKey();
				byte[] keyBytes = AuthenticatorSettings.EmptyBytes;
				if (privateKey != null) {
					keyBytes = privateKey.GetEncoded();
				}
				switch (GetKeyType()) {
				case 1: {
						keyBytes = StringUtil2.ToPem(keyBytes, "RSA PRIVATE KEY");
						break;
					}
				case 2: {
						keyBytes = StringUtil2.ToPem(keyBytes, "DSA PRIVATE KEY");
						break;
					}
				case 3: {
						keyBytes = StringUtil2.ToPem(keyBytes, "EC PRIVATE KEY");
						break;
					}
				case 4: {
						keyBytes = StringUtil2.ToPem(keyBytes, "PRIVATE KEY");
						break;
					}
				}
				return StringUtil2.ToLatin1String(keyBytes);
			}
			catch (System.Exception) {
			}
			return null;
		}
		public virtual bool HasPrivateKey(string subject) {
			// False when no key is loaded or when reading its private half throws.
			try {
				if (this.Key == null) {
					return false;
				}
				return Key.GetPrivateKey() != null;
			}
			catch (System.Exception) {
			}
			return false;
		}
		public virtual string GetPassphraseHint(string subject) {
			return "";
		}
		public virtual int GetKeyType() {
			// 0 for an empty store, -1 when only certificates are loaded, and otherwise the key's
			// own type code.
			if (this.Key == null) {
				if (this.Entries.Size() > 0) {
					return -1;
				}
				return 0;
			}
			return Key.GetKeyType();
		}
		/// <summary>
		/// Starts from the last entry whose alias equals the argument, or from the first entry when
		/// none does. It returns that certificate as PEM followed by any issuer chain found in the
		/// store. An empty store gives an empty array.
		/// </summary>
		public virtual CertificateHolder[] GetCertificateChain(string alias) {
			ObjectList chain = new ObjectList();
			CertificateChoice certificate = null;
			for (int index = 0; index < this.Entries.Size(); index++) {
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				if (entry.Alias.Equals(alias)) {
					certificate = entry.Certificate;
				}
			}
			if (certificate == null && this.Entries.Size() > 0) {
				certificate = ((CertificateEntry)this.Entries.Get(0)).Certificate;
			}
			if (certificate != null) {
				chain.Add(new CertificateHolder(StringUtil2.ToPem(GetCertificateData(certificate), "CERTIFICATE")));
				AddIssuerChain(certificate, chain);
			}
			return (CertificateHolder[])chain.ToTypedArray(typeof (CertificateHolder));
		}
		/// <summary>
		/// Appends issuers recursively. It stops at a certificate whose subject equals its issuer.
		/// Otherwise it takes the first entry whose subject equals this issuer and whose key
		/// verifies this certificate's signature. A CryptoException from verification moves on to
		/// the next candidate, and when no candidate verifies, the chain ends there.
		/// </summary>
		private void AddIssuerChain(CertificateChoice certificate, ObjectList chain) {
			string subject = GetSubjectName(certificate);
			string issuer = GetIssuerName(certificate);
			if (subject.Equals(issuer)) {
				return;
			}
			for (int index = 0; index < this.Entries.Size(); index++) {
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				string entrySubject = GetSubjectName(entry.Certificate);
				if (issuer.Equals(entrySubject)) {
					CertificateHolder holder = new CertificateHolder(StringUtil2.ToPem(GetCertificateData(entry.Certificate), "CERTIFICATE"));
					try {
						if (KeyCodec.VerifyCertificateSignature(certificate.Certificate, holder)) {
							chain.Add(holder);
							AddIssuerChain(entry.Certificate, chain);
							break;
						}
					}
					catch (CryptoException) {
					}
				}
			}
		}
		public virtual void ExportCertificates(CertificateProvider provider) {
			// Every entry is handed to the provider as PEM, together with its subject, issuer and
			// hex serial and a false flag.
			for (int index = 0; index < this.Entries.Size(); index++) {
				CertificateChoice certificate = ((CertificateEntry)this.Entries.Get(index)).Certificate;
				provider.WriteFlagEntry(StringUtil2.ToPem(GetCertificateData(certificate), "CERTIFICATE"), GetSubjectName(certificate), GetIssuerName(certificate), GetSerialNumberHex(certificate), false);
			}
		}
		/// <summary>
		/// Saving, importing and handle access are unavailable in this store: each of these methods
		/// throws error 702.
		/// </summary>
		public virtual void SaveToStore(string subject, int storeType, int keyType, int keyLength, CertificateHolder certificate, DocumentInfo info, ObjectList extensions, string password, int validityDays, string algorithm, string target) {
			throw new CodedException(702, "Functionality not available");
		}
		public virtual byte[] ReadStoreBytes(string path) {
			throw new CodedException(702, "Functionality not available");
		}
		public virtual void SaveKeyFile(string path, string password, string format, int flags) {
			throw new CodedException(702, "Functionality not available");
		}
		public virtual void SaveKeyData(byte[] data, string password, string format, int flags) {
			throw new CodedException(702, "Functionality not available");
		}
		public virtual void ImportCertificate(string subject, int storeType, int keyType, int keyLength, CertificateHolder certificate, DocumentInfo info, ObjectList extensions, string password, int validityDays, string algorithm) {
			throw new CodedException(702, "Functionality not available");
		}
		public virtual string ExportPkcs12(byte[] data, long serialNumber, int validityDays, int flags, string password) {
			throw new CodedException(702, "Functionality not available");
		}
		public virtual nint GetHandle() {
			throw new CodedException(702, "Functionality not available");
		}
		public virtual void SetHandle(nint handle) {
			throw new CodedException(702, "Functionality not available");
		}
		/// <summary>
		/// Magic text that opens openssh-key-v1 containers.
		/// </summary>
		public const string OpenSshKeyMagic = "openssh-key-v1";
		/// <summary>
		/// Last key decoded by Load, or null when only certificates or nothing were loaded. Its
		/// presence changes the answers of most lookup methods.
		/// </summary>
		protected internal KeyParameterBase Key;
		/// <summary>
		/// Format code passed to the last Load.
		/// </summary>
		protected internal int Format = 0;
		/// <summary>
		/// Handed to every key reader and key constructor during parsing, so it must be set through
		/// SetPassword before Load.
		/// </summary>
		protected internal string Password = "";
		/// <summary>
		/// CertificateEntry items from loading plus any generated certificate. No method here
		/// removes entries.
		/// </summary>
		protected internal ObjectList Entries = new ObjectList();
		/// <summary>
		/// Subject of the certificate last chosen by FindCertificate.
		/// </summary>
		protected internal string Alias = "";
		/// <summary>
		/// Bytes given to Load, stored through StringUtil2.CloneBytes.
		/// </summary>
		protected internal byte[] RawData = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// Decryption passphrase for encrypted keys. When non-empty, unlabeled PEM blocks are
		/// treated as private.
		/// </summary>
		protected internal string Passphrase = "";
		/// <summary>
		/// Public key bytes, as a PEM block or raw, kept from public-key inputs. When non-empty,
		/// FindCertificate reports on this key instead of a certificate.
		/// </summary>
		protected internal byte[] PublicKeyData = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// Payload of the last DocumentInfo built by FindCertificate.
		/// </summary>
		protected internal byte[] LastResult = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// SecretKey dictionary taken from JWK input and returned by GetAttributes.
		/// </summary>
		protected internal CloneableDictionary Attributes = new CloneableDictionary();
	}
}
