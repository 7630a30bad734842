using System;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// A TLS cipher suite: the table of the suites this stack speaks (by IANA id and name), the
	/// choice of suites to offer (GetOfferedSuiteIds) and to accept (ChooseServerSuite), the TLS 1.3 key schedule (HKDF: HkdfExtract, DeriveSecret, HkdfExpandLabel)
	/// and, per connection direction, the record protection with the keys set through CipherState
	/// (Encrypt, Decrypt; AEAD records take their nonce and associated data from SetAeadParameters first).
	/// Key exchange kinds (GetKeyExchange): 1 RSA, 2 RSA_EXPORT, 3 DH_DSS, 4 DH_RSA, 5 DHE_DSS, 6 DHE_DSS_EXPORT,
	/// 7 DHE_RSA, 8 DHE_RSA_EXPORT, 9 DH_anon, 10 DH_anon_EXPORT, 11 ECDHE_ECDSA, 12 ECDHE_RSA,
	/// 13 ECDH_ECDSA, 14 ECDH_RSA, 15 ECDH_anon, 0 for the TLS 1.3 suites.
	/// </summary>
	internal sealed class CipherStateFactory
	{
		private const int Aes128Cbc = 1;
		private const int Aes256Cbc = 2;
		private const int TripleDesCbc = 3;
		private const int Aes128Gcm = 4;
		private const int Aes256Gcm = 5;
		private const int ChaCha20Poly1305 = 6;

		/// <summary>The SSL 3.0 MAC pads: pad1 (0x36) and pad2 (0x5C), 48 bytes for MD5, 40 for SHA-1.</summary>
		public static readonly byte[] Ssl3Pad1Md5 = Fill(0x36, 48);
		public static readonly byte[] Ssl3Pad2Md5 = Fill(0x5C, 48);
		public static readonly byte[] Ssl3Pad1Sha1 = Fill(0x36, 40);
		public static readonly byte[] Ssl3Pad2Sha1 = Fill(0x5C, 40);

		internal static readonly byte[] Tls13Prefix = Encoding.ASCII.GetBytes("tls13 ");

		private static readonly CipherStateFactory[] Suites = new CipherStateFactory[]
		{
			new CipherStateFactory(0x1301, "TLS_AES_128_GCM_SHA256", 0, Aes128Gcm, "SHA256", 772),
			new CipherStateFactory(0x1302, "TLS_AES_256_GCM_SHA384", 0, Aes256Gcm, "SHA384", 772),
			new CipherStateFactory(0x1303, "TLS_CHACHA20_POLY1305_SHA256", 0, ChaCha20Poly1305, "SHA256", 772),
			new CipherStateFactory(0xC02B, "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", 11, Aes128Gcm, "SHA256", 771),
			new CipherStateFactory(0xC02C, "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", 11, Aes256Gcm, "SHA384", 771),
			new CipherStateFactory(0xC02F, "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", 12, Aes128Gcm, "SHA256", 771),
			new CipherStateFactory(0xC030, "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", 12, Aes256Gcm, "SHA384", 771),
			new CipherStateFactory(0xCCA9, "TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256", 11, ChaCha20Poly1305, "SHA256", 771),
			new CipherStateFactory(0xCCA8, "TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256", 12, ChaCha20Poly1305, "SHA256", 771),
			new CipherStateFactory(0x009E, "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256", 7, Aes128Gcm, "SHA256", 771),
			new CipherStateFactory(0x009F, "TLS_DHE_RSA_WITH_AES_256_GCM_SHA384", 7, Aes256Gcm, "SHA384", 771),
			new CipherStateFactory(0x009C, "TLS_RSA_WITH_AES_128_GCM_SHA256", 1, Aes128Gcm, "SHA256", 771),
			new CipherStateFactory(0x009D, "TLS_RSA_WITH_AES_256_GCM_SHA384", 1, Aes256Gcm, "SHA384", 771),
			new CipherStateFactory(0xC023, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", 11, Aes128Cbc, "SHA256", 771),
			new CipherStateFactory(0xC024, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", 11, Aes256Cbc, "SHA384", 771),
			new CipherStateFactory(0xC027, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", 12, Aes128Cbc, "SHA256", 771),
			new CipherStateFactory(0xC028, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", 12, Aes256Cbc, "SHA384", 771),
			new CipherStateFactory(0x0067, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 7, Aes128Cbc, "SHA256", 771),
			new CipherStateFactory(0x006B, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 7, Aes256Cbc, "SHA256", 771),
			new CipherStateFactory(0x003C, "TLS_RSA_WITH_AES_128_CBC_SHA256", 1, Aes128Cbc, "SHA256", 771),
			new CipherStateFactory(0x003D, "TLS_RSA_WITH_AES_256_CBC_SHA256", 1, Aes256Cbc, "SHA256", 771),
			new CipherStateFactory(0xC009, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", 11, Aes128Cbc, "SHA1", 769),
			new CipherStateFactory(0xC00A, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", 11, Aes256Cbc, "SHA1", 769),
			new CipherStateFactory(0xC013, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", 12, Aes128Cbc, "SHA1", 769),
			new CipherStateFactory(0xC014, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", 12, Aes256Cbc, "SHA1", 769),
			new CipherStateFactory(0x0033, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 7, Aes128Cbc, "SHA1", 768),
			new CipherStateFactory(0x0039, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 7, Aes256Cbc, "SHA1", 768),
			new CipherStateFactory(0x0032, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 5, Aes128Cbc, "SHA1", 768),
			new CipherStateFactory(0x0038, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 5, Aes256Cbc, "SHA1", 768),
			new CipherStateFactory(0x002F, "TLS_RSA_WITH_AES_128_CBC_SHA", 1, Aes128Cbc, "SHA1", 768),
			new CipherStateFactory(0x0035, "TLS_RSA_WITH_AES_256_CBC_SHA", 1, Aes256Cbc, "SHA1", 768),
			new CipherStateFactory(0xC012, "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", 12, TripleDesCbc, "SHA1", 769),
			new CipherStateFactory(0x0016, "TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 7, TripleDesCbc, "SHA1", 768),
			new CipherStateFactory(0x000A, "TLS_RSA_WITH_3DES_EDE_CBC_SHA", 1, TripleDesCbc, "SHA1", 768),
			new CipherStateFactory(0xC018, "TLS_ECDH_anon_WITH_AES_128_CBC_SHA", 15, Aes128Cbc, "SHA1", 769),
			new CipherStateFactory(0xC019, "TLS_ECDH_anon_WITH_AES_256_CBC_SHA", 15, Aes256Cbc, "SHA1", 769),
			new CipherStateFactory(0x0034, "TLS_DH_anon_WITH_AES_128_CBC_SHA", 9, Aes128Cbc, "SHA1", 768),
			new CipherStateFactory(0x003A, "TLS_DH_anon_WITH_AES_256_CBC_SHA", 9, Aes256Cbc, "SHA1", 768)
		};

		private int id;
		private string name;
		private int keyExchange;
		private int cipher;
		private string hash;
		private int version;

		private byte[] key = AuthenticatorSettings.EmptyBytes;
		private byte[] salt = AuthenticatorSettings.EmptyBytes;
		private byte[] macKey = AuthenticatorSettings.EmptyBytes;
		private ICryptoTransform encryptor;
		private ICryptoTransform decryptor;
		private byte[] nonce;
		private byte[] associatedData;
		private byte[] tag;

		private CipherStateFactory(int id, string name, int keyExchange, int cipher, string hash, int version)
		{
			this.id = id;
			this.name = name;
			this.keyExchange = keyExchange;
			this.cipher = cipher;
			this.hash = hash;
			this.version = version;
		}

		/// <summary>A copy of the suite without keys, for one direction of a connection.</summary>
		public CipherStateFactory Clone()
		{
			return new CipherStateFactory(id, name, keyExchange, cipher, hash, version);
		}

		public override string ToString()
		{
			return name;
		}

		// ---- the table ----

		/// <summary>A fresh copy of the suite with the id, or null for an unknown id.</summary>
		public static CipherStateFactory Create(int suiteId)
		{
			CipherStateFactory suite = Find(suiteId);
			return suite == null ? null : suite.Clone();
		}

		private static CipherStateFactory Find(int suiteId)
		{
			foreach (CipherStateFactory suite in Suites)
			{
				if (suite.id == suiteId)
				{
					return suite;
				}
			}
			return null;
		}

		/// <summary>The name of the suite, or its id in hex when it is unknown.</summary>
		public static string GetCipherSuiteName(int suiteId)
		{
			CipherStateFactory suite = Find(suiteId);
			return suite == null ? "UNKNOWN (0x" + suiteId.ToString("X4") + ")" : suite.name;
		}

		/// <summary>The id of the named suite (ignoring case), or -1.</summary>
		public static int GetCipherSuiteId(string suiteName)
		{
			foreach (CipherStateFactory suite in Suites)
			{
				if (string.Compare(suite.name, suiteName.Trim(), true) == 0)
				{
					return suite.id;
				}
			}
			return -1;
		}

		/// <summary>Whether the names (separated by ';' or ',') allow every suite: empty or "*".</summary>
		private static bool AllowsAll(string names)
		{
			return names == null || names.Trim().Length == 0 || names.IndexOf('*') >= 0;
		}

		private static bool IsListed(string names, string suiteName)
		{
			foreach (string listed in names.Split(';', ','))
			{
				if (string.Compare(listed.Trim(), suiteName, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The ids to offer: every suite but the anonymous and export ones (or the named ones, in
		/// the order named), up to the highest version; protocol flags 12288 (TLS 1.3 only) keep
		/// the TLS 1.3 suites alone. Export suites are kept only when weak keys are allowed.
		/// </summary>
		public static int[] GetOfferedSuiteIds(string names, int maxVersion, bool weakKeysAllowed, int protocolFlags)
		{
			ObjectList chosen = new ObjectList();
			if (AllowsAll(names))
			{
				foreach (CipherStateFactory suite in Suites)
				{
					if (!suite.IsAnonymous())
					{
						chosen.Put(suite);
					}
				}
			}
			else
			{
				foreach (string listed in names.Split(';', ','))
				{
					CipherStateFactory suite = Find(GetCipherSuiteId(listed));
					if (suite != null)
					{
						chosen.Put(suite);
					}
				}
			}
			ObjectList kept = new ObjectList();
			for (int index = 0; index < chosen.Size(); index++)
			{
				CipherStateFactory suite = (CipherStateFactory)chosen.Get(index);
				if ((suite.IsExportCipher() && !weakKeysAllowed) || suite.version > maxVersion || (protocolFlags == 12288 && suite.version < 772))
				{
					continue;
				}
				kept.Put(suite.id);
			}
			int[] ids = new int[kept.Size()];
			for (int index = 0; index < ids.Length; index++)
			{
				ids[index] = (int)kept.Get(index);
			}
			return ids;
		}

		/// <summary>
		/// The server's choice among the suites the client offers, in the client's order: a TLS
		/// 1.3 suite for TLS 1.3, otherwise a suite the local certificate can serve (RSA, DSA or
		/// EC key), an elliptic curve exchange only when the client named groups, an anonymous one
		/// only when no client certificate is required. Null when none fits.
		/// </summary>
		public static CipherStateFactory ChooseServerSuite(int[] offered, CertificateHolder localCertificate, ObjectList groups, string names, bool clientAuthRequired, bool weakKeysAllowed, bool tls13)
		{
			int keyType = localCertificate == null ? 0 : localCertificate.GetKeyType();
			bool hasGroups = groups != null && groups.Size() > 0;
			foreach (int suiteId in offered)
			{
				CipherStateFactory suite = Find(suiteId);
				if (suite == null || (!AllowsAll(names) && !IsListed(names, suite.name)))
				{
					continue;
				}
				if (suite.version == 772 || tls13)
				{
					if (suite.version == 772 && tls13)
					{
						return suite;
					}
					continue;
				}
				if ((suite.IsExportCipher() && !weakKeysAllowed) || (suite.IsEcKeyExchange() && !hasGroups))
				{
					continue;
				}
				if (suite.IsAnonymous())
				{
					if (!clientAuthRequired)
					{
						return suite;
					}
					continue;
				}
				int kx = suite.keyExchange;
				if ((keyType == 1 && suite.IsRsaAuthenticated()) || (keyType == 2 && (kx == 3 || kx == 5 || kx == 6)) || (keyType == 3 && kx == 11))
				{
					return suite;
				}
			}
			return null;
		}

		/// <summary>Whether the suite uses an elliptic curve key exchange.</summary>
		public static bool IsEcSuite(int suiteId)
		{
			CipherStateFactory suite = Find(suiteId);
			if (suite != null)
			{
				return suite.IsEcKeyExchange();
			}
			return (suiteId >= 0xC001 && suiteId <= 0xC019) || (suiteId >= 0xC023 && suiteId <= 0xC032);
		}

		/// <summary>Whether any of the suites uses an elliptic curve key exchange.</summary>
		public static bool AnyEcSuite(ObjectList suites)
		{
			for (int index = 0; index < suites.Size(); index++)
			{
				if (IsEcSuite((int)suites.Get(index)))
				{
					return true;
				}
			}
			return false;
		}

		// ---- the TLS 1.3 key schedule (RFC 8446 7.1) ----

		/// <summary>HKDF-Extract: the HMAC of the input keyed with the salt.</summary>
		public static byte[] HkdfExtract(string hashName, byte[] salt, byte[] inputKey)
		{
			using (HMAC hmac = CreateHmac(hashName, salt ?? AuthenticatorSettings.EmptyBytes))
			{
				return hmac.ComputeHash(inputKey ?? AuthenticatorSettings.EmptyBytes);
			}
		}

		/// <summary>
		/// HKDF-Expand-Label: length bytes expanded from the secret with the label (after
		/// "tls13 ", or after the prefix when one is given) and the context.
		/// </summary>
		public static byte[] HkdfExpandLabel(string hashName, byte[] secret, byte[] label, byte[] context, int length, byte[] prefix)
		{
			byte[] fullLabel = TlsConstants.ConcatBytes(prefix != null && prefix.Length > 0 ? prefix : Tls13Prefix, label);
			context = context ?? AuthenticatorSettings.EmptyBytes;
			byte[] info = new byte[4 + fullLabel.Length + context.Length];
			info[0] = (byte)(length >> 8);
			info[1] = (byte)length;
			info[2] = (byte)fullLabel.Length;
			Array.Copy(fullLabel, 0, info, 3, fullLabel.Length);
			info[3 + fullLabel.Length] = (byte)context.Length;
			Array.Copy(context, 0, info, 4 + fullLabel.Length, context.Length);
			byte[] output = new byte[length];
			byte[] previous = AuthenticatorSettings.EmptyBytes;
			using (HMAC hmac = CreateHmac(hashName, secret))
			{
				for (int done = 0, counter = 1; done < length; counter++)
				{
					byte[] input = new byte[previous.Length + info.Length + 1];
					Array.Copy(previous, 0, input, 0, previous.Length);
					Array.Copy(info, 0, input, previous.Length, info.Length);
					input[input.Length - 1] = (byte)counter;
					previous = hmac.ComputeHash(input);
					int count = Math.Min(previous.Length, length - done);
					Array.Copy(previous, 0, output, done, count);
					done += count;
				}
			}
			return output;
		}

		/// <summary>Derive-Secret: the label expanded over the transcript hash, as long as the hash.</summary>
		public static byte[] DeriveSecret(string hashName, byte[] secret, byte[] label, byte[] transcriptHash, byte[] prefix)
		{
			return HkdfExpandLabel(hashName, secret, label, transcriptHash, HashLength(hashName), prefix);
		}

		private static HMAC CreateHmac(string hashName, byte[] hmacKey)
		{
			switch (hashName.ToUpperInvariant())
			{
				case "MD5":
					return new HMACMD5(hmacKey);
				case "SHA1":
					return new HMACSHA1(hmacKey);
				case "SHA384":
					return new HMACSHA384(hmacKey);
				default:
					return new HMACSHA256(hmacKey);
			}
		}

		private static int HashLength(string hashName)
		{
			switch (hashName.ToUpperInvariant())
			{
				case "MD5":
					return 16;
				case "SHA1":
					return 20;
				case "SHA384":
					return 48;
				default:
					return 32;
			}
		}

		private static byte[] Fill(byte value, int count)
		{
			byte[] data = new byte[count];
			for (int index = 0; index < count; index++)
			{
				data[index] = value;
			}
			return data;
		}

		// ---- what the suite is ----

		/// <summary>The suite id.</summary>
		public int GetId()
		{
			return id;
		}

		/// <summary>The key exchange kind (see the class summary).</summary>
		public int GetKeyExchange()
		{
			return keyExchange;
		}

		/// <summary>The name of the bulk cipher.</summary>
		public string GetCipherName()
		{
			return cipher == TripleDesCbc ? "3DES" : cipher == ChaCha20Poly1305 ? "CHACHA20" : "AES";
		}

		/// <summary>The name of the key exchange.</summary>
		public string GetKeyExchangeName()
		{
			string[] kinds = new string[] { "DHE/ECDHE", "RSA", "RSA_EXPORT", "DH_DSS", "DH_RSA", "DHE_DSS", "DHE_DSS_EXPORT", "DHE_RSA", "DHE_RSA_EXPORT", "DH_anon", "DH_anon_EXPORT", "ECDHE_ECDSA", "ECDHE_RSA", "ECDH_ECDSA", "ECDH_RSA", "ECDH_anon" };
			return kinds[keyExchange];
		}

		/// <summary>Whether records are sealed with an AEAD cipher (GCM or ChaCha20-Poly1305).</summary>
		public bool IsAead()
		{
			return cipher == Aes128Gcm || cipher == Aes256Gcm || cipher == ChaCha20Poly1305;
		}

		/// <summary>Whether the cipher is a stream cipher (no block padding); none of these is.</summary>
		public bool IsStreamCipher()
		{
			return false;
		}

		/// <summary>Whether it is an export suite.</summary>
		public bool IsExportCipher()
		{
			return keyExchange == 2 || keyExchange == 6 || keyExchange == 8 || keyExchange == 10;
		}

		/// <summary>Whether the server authenticates with an RSA key.</summary>
		public bool IsRsaAuthenticated()
		{
			return keyExchange == 1 || keyExchange == 2 || keyExchange == 4 || keyExchange == 7 || keyExchange == 8 || keyExchange == 12 || keyExchange == 14;
		}

		/// <summary>Whether the key exchange is anonymous.</summary>
		public bool IsAnonymous()
		{
			return keyExchange == 9 || keyExchange == 10 || keyExchange == 15;
		}

		/// <summary>Whether the key exchange is over an elliptic curve.</summary>
		public bool IsEcKeyExchange()
		{
			return keyExchange >= 11 && keyExchange <= 15;
		}

		/// <summary>Whether the curve is that of the certificate's key (fixed ECDH).</summary>
		public bool IsFixedEcdh()
		{
			return keyExchange == 13 || keyExchange == 14;
		}

		/// <summary>The key length in bytes.</summary>
		public int GetKeyLength()
		{
			return cipher == Aes256Cbc || cipher == Aes256Gcm || cipher == ChaCha20Poly1305 ? 32 : cipher == TripleDesCbc ? 24 : 16;
		}

		/// <summary>The IV length: the block size of a CBC cipher, 12 for an AEAD one.</summary>
		public int GetIvLength()
		{
			return IsAead() ? 12 : cipher == TripleDesCbc ? 8 : 16;
		}

		/// <summary>The hash of the record MAC (and of the PRF of an AEAD suite).</summary>
		public string GetMacHash()
		{
			return hash;
		}

		/// <summary>The hash of the TLS 1.3 key schedule.</summary>
		public string GetKeyScheduleHash()
		{
			return hash;
		}

		/// <summary>The MAC length: the length of the hash.</summary>
		public int GetMacLength()
		{
			return HashLength(hash);
		}

		/// <summary>The PRF of the version: 0 MD5+SHA-1 (before TLS 1.2), 1 SHA-256, 2 SHA-384.</summary>
		public int GetPrfType(int protocolVersion)
		{
			if (protocolVersion < 771)
			{
				return 0;
			}
			return hash == "SHA384" ? 2 : 1;
		}

		/// <summary>The length of the Finished message's verify data.</summary>
		public int GetVerifyDataLength()
		{
			return 12;
		}

		/// <summary>The AEAD tag length.</summary>
		public int GetTagLength()
		{
			return IsAead() ? 16 : 0;
		}

		/// <summary>The SSL 3.0 pad1 of the MAC hash.</summary>
		public byte[] GetPad1()
		{
			return hash == "MD5" ? Ssl3Pad1Md5 : Ssl3Pad1Sha1;
		}

		/// <summary>The SSL 3.0 pad2 of the MAC hash.</summary>
		public byte[] GetPad2()
		{
			return hash == "MD5" ? Ssl3Pad2Md5 : Ssl3Pad2Sha1;
		}

		// ---- the keys of one direction ----

		/// <summary>The encryption key.</summary>
		public byte[] GetKey()
		{
			return key;
		}

		/// <summary>The MAC key (the finished key in TLS 1.3).</summary>
		public byte[] GetMacKey()
		{
			return macKey;
		}

		/// <summary>The implicit part of the AEAD nonce (the whole IV in TLS 1.3).</summary>
		public byte[] GetSalt()
		{
			return salt;
		}

		public void SetMacKey(byte[] value)
		{
			macKey = value ?? AuthenticatorSettings.EmptyBytes;
		}

		public void SetSalt(byte[] value)
		{
			salt = value ?? AuthenticatorSettings.EmptyBytes;
		}

		/// <summary>The encryption key and, for a CBC cipher, the IV the record chain starts from.</summary>
		public void SetKeys(byte[] encryptionKey, byte[] iv)
		{
			key = encryptionKey ?? AuthenticatorSettings.EmptyBytes;
			if (!IsAead())
			{
				System.Security.Cryptography.SymmetricAlgorithm algorithm = cipher == TripleDesCbc ? TripleDES.Create() : Aes.Create();
				algorithm.Mode = CipherMode.CBC;
				algorithm.Padding = PaddingMode.None;
				encryptor = algorithm.CreateEncryptor(key, iv);
				decryptor = algorithm.CreateDecryptor(key, iv);
			}
		}

		/// <summary>The HMAC of the data with the MAC key.</summary>
		public byte[] ComputeMac(byte[] data)
		{
			using (HMAC hmac = CreateHmac(hash, macKey))
			{
				return hmac.ComputeHash(data);
			}
		}

		/// <summary>The nonce, associated data and (to decrypt) tag of the next AEAD record.</summary>
		public void SetAeadParameters(byte[] recordNonce, byte[] additionalData, byte[] expectedTag)
		{
			nonce = recordNonce;
			associatedData = additionalData;
			tag = expectedTag;
		}

		/// <summary>Encrypts a record: an AEAD one gives the ciphertext and the tag after it.</summary>
		public byte[] Encrypt(byte[] data)
		{
			if (!IsAead())
			{
				return Transform(encryptor, data);
			}
			byte[] sealedData;
			byte[] computedTag;
			if (cipher == ChaCha20Poly1305)
			{
				AuthenticatedEngine engine = new AuthenticatedEngine();
				engine.Init(key, nonce, associatedData, null, 128, 0, true);
				sealedData = engine.Process(data, 0, data.Length);
				computedTag = engine.GetTag();
			}
			else
			{
				AesGcmEngine engine = new AesGcmEngine();
				engine.SetTagLength(128);
				IBufferedCodec codec = engine.CreateEncryptor(key, nonce, associatedData);
				sealedData = codec.Process(data, 0, data.Length);
				computedTag = codec.GetBuffer();
			}
			return TlsConstants.ConcatBytes(sealedData, computedTag);
		}

		/// <summary>Decrypts a record; an AEAD one is checked against the tag given to SetAeadParameters.</summary>
		public byte[] Decrypt(byte[] data)
		{
			if (!IsAead())
			{
				return Transform(decryptor, data);
			}
			if (cipher == ChaCha20Poly1305)
			{
				AuthenticatedEngine engine = new AuthenticatedEngine();
				engine.Init(key, nonce, associatedData, tag, 128, 0, false);
				return engine.Process(data, 0, data.Length);
			}
			AesGcmEngine gcm = new AesGcmEngine();
			gcm.SetTagLength(128);
			return gcm.CreateDecryptor(key, nonce, associatedData, tag).Process(data, 0, data.Length);
		}

		private static byte[] Transform(ICryptoTransform transform, byte[] data)
		{
			byte[] output = new byte[data.Length];
			if (data.Length > 0)
			{
				transform.TransformBlock(data, 0, data.Length, output, 0);
			}
			return output;
		}
	}
}
