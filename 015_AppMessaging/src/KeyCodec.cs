using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using RSAParameters = System.Security.Cryptography.RSAParameters;

namespace App.Messaging
{
	/// <summary>
	/// Key and certificate encodings of the certificate stores: PEM, PKCS #1, #8, #10 and #12,
	/// JWK, PuTTY and OpenSSH key files, XML key values, X.509 names, times and extensions, and the
	/// building and checking of certificate signatures. Keys travel as KeyMaterial or as the
	/// parameter objects CryptographyHelper signs with (RSAParameters, DhPublicParameters for DSA,
	/// DsaPublicKey for EC and EdDSA).
	/// </summary>
	internal static class KeyCodec
	{
		/// <summary>The KeyFormat setting: 1 exports keys as XML key values instead of PEM.</summary>
		internal static int KeyFormat;

		public static string PemBlockPattern = "((-{4,5})[ \\t]?BEGIN ((((?:(.+) )?(PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\2)(?:[\\r\\n|\\r|\\n]*)((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:[\\r\\n|\\r|\\n]*)((?:[a-zA-Z0-9+/]+={0,2}(?:[\\r\\n|\\r|\\n]+))+)(\\2[ \\t]?END \\3[ \\t]?\\2)(?:[\\r\\n|\\r|\\n]*)";

		public static string SshPublicKeyPattern = "((ssh-(rsa|dsa|dss))|(ecdsa-sha2-nistp(256|384|521))) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";

		public static string PuttyKeyPattern = "PuTTY-User-Key-File-(1|2):[ \\t]*ssh-(rsa|dss)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Encryption:[ \\t]*(aes256-cbc|none)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Comment:[ \\t]*(.*)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Public-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-MAC:[ \\t]*([a-zA-Z0-9]+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)";

		/// <summary>
		/// Groups: 3 the label (for example "RSA PRIVATE KEY" or "CERTIFICATE"), 5 the key label,
		/// 7 PRIVATE or PUBLIC, 8 the header lines, 9 the Base64 body.
		/// </summary>
		public static PatternMatcher PemBlockRegex = new PatternMatcher(PemBlockPattern, 6);

		/// <summary>Group 6 is the Base64 key blob of an "ssh-rsa AAAA... comment" line.</summary>
		public static PatternMatcher SshPublicKeyRegex = new PatternMatcher(SshPublicKeyPattern, 6);

		/// <summary>
		/// Groups: 2 the algorithm, 3 the encryption, 4 the comment, 6 the public blob, 8 the
		/// private blob, 9 the MAC.
		/// </summary>
		public static PatternMatcher PuttyKeyRegex = new PatternMatcher(PuttyKeyPattern, 6);

		private static Hashtable oidNames = new Hashtable();

		private const string RsaOid = "1.2.840.113549.1.1.1";

		private const string DsaOid = "1.2.840.10040.4.1";

		private const string EcOid = "1.2.840.10045.2.1";

		private const string Ed25519Oid = "1.3.101.112";

		private const string Ed448Oid = "1.3.101.113";

		static KeyCodec()
		{
			oidNames["1.2.840.113549.1.9.1"] = "E";
			oidNames["2.5.4.3"] = "CN";
			oidNames["2.5.4.6"] = "C";
			oidNames["2.5.4.7"] = "L";
			oidNames["2.5.4.8"] = "S";
			oidNames["2.5.4.9"] = "STREET";
			oidNames["2.5.4.10"] = "O";
			oidNames["2.5.4.11"] = "OU";
			oidNames["2.5.4.12"] = "T";
			oidNames["2.5.4.17"] = "PostalCode";
			oidNames["2.5.4.4"] = "SN";
			oidNames["2.5.4.42"] = "G";
			oidNames["2.5.4.43"] = "I";
		}

		// ---- files and encodings ----

		public static byte[] ReadFileBytes(string path)
		{
			if (!File.Exists(path))
			{
				throw new CodedException(303, "Could not open file (" + path + ").");
			}
			try
			{
				return File.ReadAllBytes(path);
			}
			catch (IOException)
			{
				throw new CodedException(305, "Could not read file contents (" + path + ").");
			}
		}

		/// <summary>Base64 text is decoded; bytes that are not text are taken as they are.</summary>
		public static byte[] DecodeBase64IfText(byte[] data)
		{
			if (!StringUtil2.IsBinary(data))
			{
				data = StringUtil2.Decode(1, data);
			}
			return data;
		}

		/// <summary>The body of the first PEM block in the data, or the data itself.</summary>
		public static byte[] GetPemBody(byte[] data)
		{
			MatchEnumerator match = PemBlockRegex.Match(StringUtil2.ToLatin1String(data));
			if (!match.HasMatch())
			{
				return data;
			}
			return DecodeBase64IfText(StringUtil2.GetLatin1Bytes(match.GetGroupValue(9)));
		}

		/// <summary>The hash of the data in hex, "" for no data.</summary>
		public static string HashHex(string hashName, byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return "";
			}
			byte[] hash = AuthenticatorSettings.EmptyBytes;
			try
			{
				hash = CryptographyHelper.ComputeHashOfBytes(hashName, data);
			}
			catch (Exception)
			{
			}
			return StringUtil2.ToLatin1String(StringUtil2.Encode(8, hash));
		}

		/// <summary>True when the two INTEGER contents are the same number (leading zeros aside).</summary>
		public static bool IntegerBytesEqual(byte[] first, byte[] second)
		{
			byte[] a = Unsigned(first);
			byte[] b = Unsigned(second);
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return true;
		}

		private static byte[] Unsigned(byte[] value)
		{
			if (value == null)
			{
				return AuthenticatorSettings.EmptyBytes;
			}
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0)
			{
				start++;
			}
			return start == 0 ? value : StringUtil2.CopyRange(value, start, value.Length - start);
		}

		/// <summary>The INTEGER content of an unsigned magnitude: a zero octet in front of a high bit.</summary>
		private static byte[] Positive(byte[] value)
		{
			value = Unsigned(value);
			if (value.Length > 0 && value[0] >= 128)
			{
				byte[] padded = new byte[value.Length + 1];
				Array.Copy(value, 0, padded, 1, value.Length);
				return padded;
			}
			return value;
		}

		private static byte[] PadToLength(int length, byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			int difference = length - data.Length;
			if (difference == 0)
			{
				return data;
			}
			byte[] padded = new byte[length];
			if (difference > 0)
			{
				Array.Copy(data, 0, padded, difference, data.Length);
			}
			else
			{
				Array.Copy(data, -difference, padded, 0, length);
			}
			return padded;
		}

		private static byte[] Bytes(BigNumber2 number)
		{
			return number == null ? null : Unsigned(number.ToUnsignedByteArray());
		}

		private static string Base64Url(byte[] data)
		{
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		private static byte[] FromBase64Url(string text)
		{
			text = text.Replace('-', '+').Replace('_', '/');
			while (text.Length % 4 != 0)
			{
				text += "=";
			}
			return Convert.FromBase64String(text);
		}

		private static string Pem(byte[] der, string label)
		{
			return StringUtil2.ToLatin1String(StringUtil2.ToPem(der, label));
		}

		// ---- PEM body encryption ----

		/// <summary>
		/// Decrypts a PEM body: "DES-EDE3-CBC", "DES-EDE3-CFB", "3des-cbc" or "AES-128-CBC"
		/// (OpenSSL's DEK-Info, key from the MD5 of the passphrase and the first 8 IV bytes), or
		/// with passwordFirst the SSH2 format's key (MD5 of the passphrase, then of passphrase and
		/// that digest) under a zero IV. "none" or null leave the data as it is.
		/// </summary>
		public static byte[] Decrypt(byte[] data, string passphrase, string cipherName, byte[] iv, bool passwordFirst)
		{
			return Decrypt(data, passphrase, cipherName, iv, passwordFirst, null, 0, null);
		}

		/// <summary>
		/// Decrypts with a password-derived key. A hash name with "hmac" derives by PBKDF2 over the
		/// salt with the iterations (PKCS #5 v2, IV given); other hashes by OpenSSL's iterated
		/// digest. AES-256-CBC is accepted as well.
		/// </summary>
		public static byte[] Decrypt(byte[] data, string passphrase, string cipherName, byte[] salt, bool passwordFirst, string hashName, int iterations, byte[] iv)
		{
			if (cipherName == null || StringUtil2.EqualsIgnoreCase(cipherName, "none"))
			{
				return data;
			}
			return PasswordCipher(data, passphrase, cipherName, salt, passwordFirst, hashName, iterations, iv, false);
		}

		private static byte[] PasswordCipher(byte[] data, string passphrase, string cipherName, byte[] salt, bool passwordFirst, string hashName, int iterations, byte[] iv, bool encrypt)
		{
			string algorithm;
			int keyLength;
			if (cipherName.Equals("DES-EDE3-CBC") || cipherName.Equals("3des-cbc") || cipherName.Equals("DES-EDE3-CFB"))
			{
				algorithm = "3des";
				keyLength = 24;
			}
			else if (StringUtil2.EqualsIgnoreCase(cipherName, "AES-128-CBC"))
			{
				algorithm = "aes";
				keyLength = 16;
			}
			else if (StringUtil2.EqualsIgnoreCase(cipherName, "AES-256-CBC"))
			{
				algorithm = "aes";
				keyLength = 32;
			}
			else
			{
				throw new CodedException(271, "Cannot open certificate store: unknown algorithm identifer \"" + cipherName + "\".");
			}
			SymmetricAlgorithm cipher;
			try
			{
				cipher = CryptographyHelper.CreateSymmetricAlgorithm(algorithm);
			}
			catch (Exception ex)
			{
				throw new CodedException(271, CodedException.GetMessage(ex));
			}
			CryptographyHelper.SetInitialVector(cipher, cipherName.EndsWith("CFB") ? CipherMode2.CFB : CipherMode2.CBC);
			CryptographyHelper.SetPaddingMode(cipher, CacheLevel.Memory);
			try
			{
				byte[] key = new byte[keyLength];
				PasswordKeyDeriver deriver = new PasswordKeyDeriver();
				if (hashName != null)
				{
					deriver.SetHashName(hashName);
				}
				deriver.SetPassword(passphrase);
				deriver.SetSalt(salt != null && salt.Length > 8 && hashName == null ? StringUtil2.CopyRange(salt, 0, 8) : (salt ?? AuthenticatorSettings.EmptyBytes));
				deriver.FillBytesCore(iterations, key, null, passwordFirst);
				byte[] cipherIv = passwordFirst ? new byte[cipher.BlockSize / 8] : (iv ?? salt);
				IStreamCodec codec = encrypt ? cipher.CreateEncryptor(key, cipherIv) : cipher.CreateDecryptor(key, cipherIv);
				return codec.Process(data, 0, data.Length);
			}
			catch (Exception ex)
			{
				if (encrypt)
				{
					throw new CodedException(271, "Could not encrypt data (" + CodedException.GetMessage(ex) + ").");
				}
				throw new CodedException(271, "Cannot open certificate store: could not decrypt data (" + CodedException.GetMessage(ex) + ").");
			}
		}

		/// <summary>
		/// A traditional encrypted PEM: DES-EDE3-CBC under OpenSSL's key derivation with a random
		/// IV, announced in Proc-Type and DEK-Info headers.
		/// </summary>
		private static string EncryptedPem(byte[] der, string label, string password)
		{
			byte[] iv = CryptographyHelper.GenerateRandomBytes(8);
			byte[] encrypted = PasswordCipher(der, password, "DES-EDE3-CBC", iv, false, null, 1, iv, true);
			string body = StringUtil2.ToLatin1String(StringUtil2.ToPem(encrypted, label));
			string begin = "-----BEGIN " + label + "-----\r\n";
			return begin + "Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC," + StringUtil2.ToLatin1String(StringUtil2.Encode(8, iv)) + "\r\n\r\n" + body.Substring(begin.Length);
		}

		/// <summary>
		/// An EncryptedPrivateKeyInfo under PBES2: PBKDF2 with HMAC-SHA1, 2048 iterations and an
		/// 8-byte salt, then DES-EDE3-CBC.
		/// </summary>
		private static byte[] EncryptPkcs8(byte[] privateKeyInfo, string password)
		{
			int iterations = 2048;
			byte[] salt = CryptographyHelper.GenerateRandomBytes(8);
			byte[] iv = CryptographyHelper.GenerateRandomBytes(8);
			byte[] encrypted = PasswordCipher(privateKeyInfo, password, "DES-EDE3-CBC", salt, false, "hmacsha1", iterations, iv, true);
			Asn1Writer kdfParameters = new Asn1Writer();
			kdfParameters.WriteOctetString(salt);
			kdfParameters.WriteInteger(iterations);
			kdfParameters.BeginSequence();
			Asn1Writer kdf = new Asn1Writer();
			kdf.WriteObjectId("1.2.840.113549.1.5.12");
			kdf.WriteElement(kdfParameters);
			kdf.BeginSequence();
			Asn1Writer scheme = new Asn1Writer();
			scheme.WriteObjectId("1.2.840.113549.3.7");
			scheme.WriteOctetString(iv);
			scheme.BeginSequence();
			Asn1Writer pbes2 = new Asn1Writer();
			pbes2.WriteElement(kdf);
			pbes2.WriteElement(scheme);
			pbes2.BeginSequence();
			Asn1Writer algorithm = new Asn1Writer();
			algorithm.WriteObjectId("1.2.840.113549.1.5.13");
			algorithm.WriteElement(pbes2);
			algorithm.BeginSequence();
			Asn1Writer result = new Asn1Writer();
			result.WriteElement(algorithm);
			result.WriteOctetString(encrypted);
			result.BeginSequence();
			return result.GetEncodedBytes();
		}

		/// <summary>
		/// The AES-256-CBC of a PuTTY key file: the key is SHA-1 of 00000000 and the passphrase
		/// followed by SHA-1 of 00000001 and the passphrase, cut to 32 bytes; the IV is zero.
		/// </summary>
		private static byte[] PuttyCipher(byte[] data, string passphrase, bool encrypt)
		{
			byte[] passwordBytes = StringUtil2.GetUtf8Bytes(passphrase);
			byte[] key = new byte[32];
			for (int round = 0; round < 2; round++)
			{
				byte[] input = new byte[4 + passwordBytes.Length];
				input[3] = (byte)round;
				Array.Copy(passwordBytes, 0, input, 4, passwordBytes.Length);
				byte[] digest = CryptographyHelper.ComputeHashOfBytes("SHA1", input);
				Array.Copy(digest, 0, key, round * 20, round == 0 ? 20 : 12);
			}
			SymmetricAlgorithm aes = CryptographyHelper.CreateSymmetricAlgorithm("aes");
			CryptographyHelper.SetInitialVector(aes, CipherMode2.CBC);
			CryptographyHelper.SetPaddingMode(aes, CacheLevel.None);
			IStreamCodec codec = encrypt ? aes.CreateEncryptor(key, new byte[16]) : aes.CreateDecryptor(key, new byte[16]);
			return codec.Process(data, 0, data.Length);
		}

		// ---- names and times ----

		/// <summary>The short name of an attribute type (CN, O, E …), or null.</summary>
		public static string LookupOidName(string oid)
		{
			return (string)oidNames[oid];
		}

		private static string FindOidForName(string name)
		{
			foreach (DictionaryEntry entry in oidNames)
			{
				if (name.Equals(entry.Value))
				{
					return (string)entry.Key;
				}
			}
			return name;
		}

		/// <summary>IA5String for the mail and domain attributes, PrintableString for the rest.</summary>
		private static int GetStringTag(string oid)
		{
			if (oid.Equals("1.2.840.113549.1.9.1") || oid.Equals("0.9.2342.19200300.100.1.25") || oid.Equals("0.9.2342.19200300.100.1.3") || oid.Equals("1.2.840.113549.1.9.2"))
			{
				return 22;
			}
			return 19;
		}

		/// <summary>
		/// "CN=a, O=b" to a Name, one attribute per RDN in the order given; a value may be quoted
		/// to hold a comma.
		/// </summary>
		private static RdnSequence ParseDistinguishedName(string dn)
		{
			RdnSequence sequence = new RdnSequence();
			StringBuilder name = new StringBuilder();
			StringBuilder value = new StringBuilder();
			bool readingName = true;
			bool quoted = false;
			bool complete = false;
			for (int i = 0; i < dn.Length; i++)
			{
				char ch = dn[i];
				if (readingName)
				{
					if (ch == '=')
					{
						readingName = false;
					}
					else if (ch != ' ')
					{
						name.Append(ch);
					}
					continue;
				}
				if (quoted)
				{
					if (ch == '"')
					{
						quoted = false;
					}
					else
					{
						value.Append(ch);
					}
				}
				else if (ch == '"')
				{
					quoted = true;
				}
				else if (ch == ',')
				{
					readingName = true;
					complete = true;
				}
				else
				{
					value.Append(ch);
				}
				if (i == dn.Length - 1)
				{
					complete = true;
				}
				if (complete)
				{
					AttributeTypeAndValue attribute = new AttributeTypeAndValue();
					string oid = FindOidForName(name.ToString());
					attribute.AttributeType.Value = oid;
					attribute.AttributeValue.Tag = GetStringTag(oid);
					attribute.AttributeValue.Content = StringUtil2.GetUtf8Bytes(value.ToString().Trim());
					RelativeDistinguishedName rdn = new RelativeDistinguishedName();
					rdn.AddChild(attribute);
					sequence.AddChild(rdn);
					complete = false;
					name = new StringBuilder();
					value = new StringBuilder();
				}
			}
			return sequence;
		}

		/// <summary>"C=US, O=Org, CN=Name" in the order of the Name, short names where known.</summary>
		public static string FormatDistinguishedName(RdnSequence sequence)
		{
			return FormatNameAttributes(sequence, false);
		}

		/// <summary>
		/// The Name as text; with reverse set the last RDN comes first ("CN=Name, O=Org, C=US"), as
		/// RFC 4514 writes names. A value with a comma is quoted; a BMPString is read as UTF-16.
		/// </summary>
		public static string FormatNameAttributes(RdnSequence sequence, bool reverse)
		{
			string text = "";
			int count = sequence.ChildCount();
			for (int n = 0; n < count; n++)
			{
				RelativeDistinguishedName rdn = (RelativeDistinguishedName)sequence.GetChild(reverse ? count - 1 - n : n);
				for (int j = 0; j < rdn.ChildCount(); j++)
				{
					AttributeTypeAndValue attribute = (AttributeTypeAndValue)rdn.GetChild(j);
					string name = attribute.AttributeType.Value;
					string value = attribute.AttributeValue.Tag == 30 ? StringUtil2.GetString(attribute.AttributeValue.Content, "UTF-16BE") : StringUtil2.DecodeUtf8(attribute.AttributeValue.Content);
					if (value.IndexOf(",") >= 0)
					{
						value = "\"" + value + "\"";
					}
					if (LookupOidName(name) != null)
					{
						name = LookupOidName(name);
					}
					text = text + (text.Length > 0 ? ", " : "") + name + "=" + value;
				}
			}
			return text;
		}

		private static string NextDnToken(string[] input)
		{
			if (input == null || input.Length == 0 || input[0] == null)
			{
				return null;
			}
			input[0] = input[0].Trim();
			if (input[0].Length == 0)
			{
				return null;
			}
			if (input[0][0] == '=' || input[0][0] == ',')
			{
				string separator = input[0].Substring(0, 1);
				input[0] = input[0].Substring(1);
				return separator;
			}
			if (input[0][0] == '"')
			{
				for (int i = 1; i < input[0].Length; i++)
				{
					if (input[0][i] == '\\')
					{
						i++;
					}
					else if (input[0][i] == '"')
					{
						string quoted = input[0].Substring(0, i + 1);
						input[0] = input[0].Substring(i + 1);
						return quoted;
					}
				}
				return null;
			}
			for (int j = 0; j < input[0].Length; j++)
			{
				if (input[0][j] == '\\')
				{
					j++;
				}
				else if (input[0][j] == ',' || input[0][j] == '=')
				{
					string word = input[0].Substring(0, j);
					input[0] = input[0].Substring(j);
					return word;
				}
			}
			string rest = input[0];
			input[0] = "";
			return rest;
		}

		/// <summary>
		/// A name in a form fit for comparing: S becomes ST and the attributes are sorted by name
		/// and value, joined by commas without spaces. Text that is no name is returned as it is.
		/// </summary>
		public static string NormalizeSubjectName(string dn)
		{
			string result = "";
			try
			{
				ArrayList names = new ArrayList();
				ArrayList values = new ArrayList();
				string[] remaining = new string[] { dn };
				while (remaining[0].Length > 0)
				{
					string name = NextDnToken(remaining);
					if (NextDnToken(remaining) != "=")
					{
						return dn;
					}
					string value = NextDnToken(remaining);
					names.Add(name);
					values.Add(value);
					string separator = NextDnToken(remaining);
					if (separator == null && remaining[0].Length == 0)
					{
						break;
					}
					if (separator != ",")
					{
						return dn;
					}
				}
				for (int i = 0; i < names.Count; i++)
				{
					if ((string)names[i] == "S")
					{
						names[i] = "ST";
					}
				}
				for (int j = 0; j < names.Count; j++)
				{
					for (int k = names.Count - 1; k > j; k--)
					{
						string previousName = (string)names[k - 1];
						string currentName = (string)names[k];
						string previousValue = (string)values[k - 1];
						string currentValue = (string)values[k];
						if (string.CompareOrdinal(previousName, currentName) > 0 || (previousName == currentName && string.CompareOrdinal(previousValue, currentValue) > 0))
						{
							names[k - 1] = currentName;
							values[k - 1] = currentValue;
							names[k] = previousName;
							values[k] = previousValue;
						}
					}
				}
				for (int l = 0; l < names.Count; l++)
				{
					if (result.Length > 0)
					{
						result += ",";
					}
					result = result + names[l] + "=" + values[l];
				}
			}
			catch (Exception)
			{
				result = dn;
			}
			return result;
		}

		/// <summary>
		/// A UTCTime (tag 23, years below 50 in this century) or GeneralizedTime (tag 24) as a
		/// date.
		/// </summary>
		public static DateTime ParseAsn1Time(int tag, string text)
		{
			if (tag == 24)
			{
				string[] formats = new string[] { "yyyyMMddHH", "yyyyMMddHHmm", "yyyyMMddHHmmss", "yyyyMMddHHmmss.fff", "yyyyMMddHHZ", "yyyyMMddHHmmZ", "yyyyMMddHHmmssZ", "yyyyMMddHHmmss.ffZ", "yyyyMMddHHmmss.fffZ" };
				return CommandEncoder.Parse(text, formats, true);
			}
			if (int.Parse(text.Substring(0, 2), CultureInfo.InvariantCulture) < 50)
			{
				text = "20" + text;
			}
			return CommandEncoder.Parse(text);
		}

		/// <summary>UTCTime text before 2050, GeneralizedTime text from then on.</summary>
		private static string FormatAsn1Time(DateTime time)
		{
			if (time.Year >= 2050)
			{
				return time.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			}
			return time.ToString("yyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
		}

		// ---- certificates ----

		/// <summary>The name of a signature algorithm OID, for example "RSA_SHA256RSA".</summary>
		public static string SignatureAlgorithmName(string oid)
		{
			if (oid.Equals("1.3.14.3.2.29"))
			{
				return "sha1RSA";
			}
			if (oid.Equals("1.2.840.10045.4.1"))
			{
				return "ECDSA_SHA1";
			}
			if (oid.Equals("1.2.840.10045.4.3.1"))
			{
				return "ECDSA_SHA224";
			}
			if (oid.Equals("1.2.840.10045.4.3.2"))
			{
				return "ECDSA_SHA256";
			}
			if (oid.Equals("1.2.840.10045.4.3.3"))
			{
				return "ECDSA_SHA384";
			}
			if (oid.Equals("1.2.840.10045.4.3.4"))
			{
				return "ECDSA_SHA512";
			}
			if (oid.Equals(Ed25519Oid))
			{
				return "Ed25519";
			}
			if (oid.Equals(Ed448Oid))
			{
				return "Ed448";
			}
			return OidToFriendlyName(oid);
		}

		/// <summary>The name of an OID of the PKCS, X9.57, directory and OIW arcs; the OID itself if unknown.</summary>
		public static string OidToFriendlyName(string oid)
		{
			switch (oid)
			{
				case "1.2.840.113549": return "RSA";
				case "1.2.840.113549.1": return "PKCS";
				case "1.2.840.113549.2": return "RSA_HASH";
				case "1.2.840.113549.3": return "RSA_ENCRYPT";
				case "1.2.840.113549.1.1": return "PKCS_1";
				case "1.2.840.113549.1.7": return "PKCS_7";
				case "1.2.840.113549.1.9": return "PKCS_9";
				case "1.2.840.113549.1.12": return "PKCS_12";
				case "1.2.840.113549.1.1.1": return "RSA_RSA";
				case "1.2.840.113549.1.1.2": return "RSA_MD2";
				case "1.2.840.113549.1.1.3": return "RSA_MD4";
				case "1.2.840.113549.1.1.4": return "RSA_MD5";
				case "1.2.840.113549.1.1.5": return "RSA_SHA1RSA";
				case "1.2.840.113549.1.1.6": return "RSA_SETOAEP_RSA";
				case "1.2.840.113549.1.1.10": return "RSA_PSS";
				case "1.2.840.113549.1.1.11": return "RSA_SHA256RSA";
				case "1.2.840.113549.1.1.12": return "RSA_SHA384RSA";
				case "1.2.840.113549.1.1.13": return "RSA_SHA512RSA";
				case "1.2.840.113549.1.1.14": return "RSA_SHA224RSA";
				case "1.2.840.113549.1.7.1": return "RSA_data";
				case "1.2.840.113549.1.7.2": return "RSA_signedData";
				case "1.2.840.113549.1.7.3": return "RSA_envelopedData";
				case "1.2.840.113549.1.7.6": return "RSA_encryptedData";
				case "1.2.840.113549.1.9.1": return "RSA_emailAddr";
				case "1.2.840.113549.1.9.3": return "RSA_contentType";
				case "1.2.840.113549.1.9.4": return "RSA_messageDigest";
				case "1.2.840.113549.1.9.5": return "RSA_signingTime";
				case "1.2.840.113549.1.9.15": return "RSA_SMIMECapabilities";
				case "1.2.840.113549.3.2": return "RSA_RC2CBC";
				case "1.2.840.113549.3.4": return "RSA_RC4";
				case "1.2.840.113549.3.7": return "RSA_DES_EDE3_CBC";
				case "1.2.840.10040.4.1": return "X957_DSA";
				case "1.2.840.10040.4.3": return "X957_SHA1DSA";
				case "2.16.840.1.101.3.4.3.2": return "dsa-with-sha256";
				case "1.2.840.10045.2.1": return "IdEcPublicKey";
				case "1.3.14.3.2.26": return "OIWSEC_sha1";
				case "1.3.14.3.2.27": return "OIWSEC_dsaSHA1";
				case "1.3.14.3.2.29": return "OIWSEC_sha1RSASign";
				default: return oid;
			}
		}

		/// <summary>The key algorithm name CertificateHolder keys its key type on.</summary>
		public static string GetPublicKeyAlgorithmName(PublicKeyInfo info)
		{
			string oid = info.Algorithm.AlgorithmOid.Value;
			if (oid.Equals(RsaOid))
			{
				return "RSA_RSA";
			}
			if (oid.Equals(DsaOid))
			{
				return "X957_DSA";
			}
			if (oid.Equals(EcOid))
			{
				return "IdEcPublicKey";
			}
			if (oid.Equals(Ed25519Oid) || oid.Equals(Ed448Oid))
			{
				return "EdDSA";
			}
			return "";
		}

		/// <summary>The key size in bits: of the modulus for RSA, of y for DSA; 0 for other keys.</summary>
		public static int GetPublicKeyBits(PublicKeyInfo info)
		{
			if (info.PublicKey is RsaPublicKey)
			{
				return (new BigNumber2(1, ((RsaPublicKey)info.PublicKey).Modulus.Content).BitLength() + 7) / 8 * 8;
			}
			if (info.PublicKey is Asn1Primitive)
			{
				return (new BigNumber2(1, info.PublicKey.Content).BitLength() + 7) / 8 * 8;
			}
			return 0;
		}

		/// <summary>
		/// The SubjectPublicKeyInfo as PEM: labelled RSA PUBLIC KEY or DSA PUBLIC KEY for those
		/// keys, PUBLIC KEY for the others.
		/// </summary>
		public static string PublicKeyPem(PublicKeyInfo info)
		{
			byte[] encoded = info.GetEncodedBytes();
			string oid = info.Algorithm.AlgorithmOid.Value;
			if (oid.Equals(RsaOid))
			{
				return Pem(encoded, "RSA PUBLIC KEY");
			}
			if (oid.Equals(DsaOid))
			{
				return Pem(encoded, "DSA PUBLIC KEY");
			}
			return Pem(encoded, "PUBLIC KEY");
		}

		/// <summary>The public key of a SubjectPublicKeyInfo as a key object.</summary>
		public static CertificateObject ParsePublicKey(PublicKeyInfo info)
		{
			byte[] encoded = info.GetEncodedBytes();
			string oid = info.Algorithm.AlgorithmOid.Value;
			try
			{
				if (oid.Equals(RsaOid))
				{
					return new RsaPublicKeyReader(encoded, null).GetPublicKey();
				}
				if (oid.Equals(DsaOid))
				{
					return new DsaPkcs8KeyReader(encoded, null).GetPublicKey();
				}
				if (oid.Equals(EcOid))
				{
					return new EcPublicKeyReader(encoded, null).GetPublicKey();
				}
				if (oid.Equals(Ed25519Oid) || oid.Equals(Ed448Oid))
				{
					return new EdDsaKeyParameters(oid.Equals(Ed25519Oid) ? 3 : 4, Unsigned(info.PublicKey.Content), null, "", null).GetPublicKey();
				}
			}
			catch (CodedException)
			{
				throw new CodedException(280, "Could not validate key data.");
			}
			throw new CodedException(280, "Unrecognized public key format.");
		}

		/// <summary>
		/// The public key of a SubjectPublicKeyInfo as the parameters CryptographyHelper verifies
		/// with.
		/// </summary>
		private static object GetPublicParameters(PublicKeyInfo info)
		{
			string oid = info.Algorithm.AlgorithmOid.Value;
			if (info.PublicKey is RsaPublicKey)
			{
				RSAParameters parameters = new RSAParameters();
				parameters.Modulus = Unsigned(((RsaPublicKey)info.PublicKey).Modulus.Content);
				parameters.Exponent = Unsigned(((RsaPublicKey)info.PublicKey).PublicExponent.Content);
				return parameters;
			}
			if (info.PublicKey is Asn1Primitive)
			{
				DssParameters domain = new DssParameters();
				domain.DecodeFrom(info.Algorithm.Parameters.GetEncodedBytes());
				DhPublicParameters parameters = new DhPublicParameters();
				parameters.Y = Unsigned(info.PublicKey.Content);
				parameters.P = Unsigned(domain.Prime.Content);
				parameters.Q = Unsigned(domain.SubPrime.Content);
				parameters.G = Unsigned(domain.Generator.Content);
				return parameters;
			}
			if (oid.Equals(EcOid))
			{
				// The parameters of id-ecPublicKey are the named curve's OID.
				Asn1Writer curve = new Asn1Writer(info.Algorithm.Parameters.GetEncodedBytes());
				DsaPublicKey key = new DsaPublicKey();
				key.curveId = EcdsaCng2.GetCurveIdFromOid(curve.ReadOidString());
				byte[] point = info.PublicKey.Content;
				int size = (point.Length - 1) / 2;
				key.publicX = StringUtil2.CopyRange(point, 1, size);
				key.publicY = StringUtil2.CopyRange(point, 1 + size, size);
				return key;
			}
			if (oid.Equals(Ed25519Oid) || oid.Equals(Ed448Oid))
			{
				DsaPublicKey key = new DsaPublicKey();
				key.curveId = oid.Equals(Ed25519Oid) ? 3 : 4;
				key.publicKeyBytes = info.PublicKey.Content;
				return key;
			}
			throw new CodedException(280, "Unrecognized public key format.");
		}

		/// <summary>The hash a signature algorithm OID signs over; null for EdDSA, which signs the data.</summary>
		private static string SignatureHashName(string oid)
		{
			switch (oid)
			{
				case "1.2.840.113549.1.1.4": return "MD5";
				case "1.2.840.113549.1.1.5":
				case "1.3.14.3.2.29":
				case "1.2.840.10040.4.3":
				case "1.2.840.10045.4.1": return "SHA1";
				case "1.2.840.113549.1.1.14":
				case "1.2.840.10045.4.3.1": return "SHA224";
				case "1.2.840.113549.1.1.11":
				case "2.16.840.1.101.3.4.3.2":
				case "1.2.840.10045.4.3.2": return "SHA256";
				case "1.2.840.113549.1.1.12":
				case "1.2.840.10045.4.3.3": return "SHA384";
				case "1.2.840.113549.1.1.13":
				case "1.2.840.10045.4.3.4": return "SHA512";
				case Ed25519Oid:
				case Ed448Oid: return null;
				default: throw new CodedException(0, "Unknown signature Hash algorithm: " + oid + ".");
			}
		}

		/// <summary>
		/// The signature algorithm OID for a key algorithm ("RSA", "DSA", "ECDSA", "EdDSA") and a
		/// hash name ("SHA256" …); SHA-1 when no hash is named.
		/// </summary>
		private static string SignatureOid(string keyAlgorithm, string hashName, int curve)
		{
			string hash = (hashName ?? "").ToUpper().Replace("-", "");
			if (keyAlgorithm == "EdDSA")
			{
				return curve == 4 ? Ed448Oid : Ed25519Oid;
			}
			if (keyAlgorithm == "DSA")
			{
				return hash.IndexOf("SHA256") >= 0 ? "2.16.840.1.101.3.4.3.2" : "1.2.840.10040.4.3";
			}
			if (keyAlgorithm == "ECDSA")
			{
				if (hash.IndexOf("SHA224") >= 0)
				{
					return "1.2.840.10045.4.3.1";
				}
				if (hash.IndexOf("SHA256") >= 0)
				{
					return "1.2.840.10045.4.3.2";
				}
				if (hash.IndexOf("SHA384") >= 0)
				{
					return "1.2.840.10045.4.3.3";
				}
				if (hash.IndexOf("SHA512") >= 0)
				{
					return "1.2.840.10045.4.3.4";
				}
				return "1.2.840.10045.4.1";
			}
			if (hash.IndexOf("MD5") >= 0)
			{
				return "1.2.840.113549.1.1.4";
			}
			if (hash.IndexOf("SHA224") >= 0)
			{
				return "1.2.840.113549.1.1.14";
			}
			if (hash.IndexOf("SHA256") >= 0)
			{
				return "1.2.840.113549.1.1.11";
			}
			if (hash.IndexOf("SHA384") >= 0)
			{
				return "1.2.840.113549.1.1.12";
			}
			if (hash.IndexOf("SHA512") >= 0)
			{
				return "1.2.840.113549.1.1.13";
			}
			return "1.2.840.113549.1.1.5";
		}

		/// <summary>
		/// A DER Dss-Sig-Value SEQUENCE { r, s } as r and s side by side, each of size octets, the
		/// form DSA and ECDSA verify.
		/// </summary>
		private static byte[] SignatureValues(byte[] der, int size)
		{
			Asn1Writer reader = new Asn1Writer(der);
			reader.TruncateToElement();
			byte[] r = Unsigned(reader.ReadContentBytes());
			byte[] s = Unsigned(reader.ReadContentBytes());
			if (size <= 0)
			{
				size = Math.Max(r.Length, s.Length);
			}
			byte[] result = new byte[size * 2];
			Array.Copy(PadToLength(size, r), 0, result, 0, size);
			Array.Copy(PadToLength(size, s), 0, result, size, size);
			return result;
		}

		/// <summary>The public key parameters of the certificate's subject key.</summary>
		public static object GetPublicKey(CertificateHolder certificate)
		{
			Certificate parsed = new Certificate();
			parsed.DecodeFrom(certificate.GetRawCertBytes());
			return GetPublicParameters(parsed.TbsCertificate.SubjectPublicKey);
		}

		/// <summary>Whether the issuer's public key verifies the certificate's signature.</summary>
		public static bool VerifyCertificateSignature(Certificate certificate, CertificateHolder issuer)
		{
			Certificate issuerCertificate = new Certificate();
			issuerCertificate.DecodeFrom(issuer.GetRawCertBytes());
			object key = GetPublicParameters(issuerCertificate.TbsCertificate.SubjectPublicKey);
			string oid = certificate.SignatureAlgorithm.AlgorithmOid.Value;
			byte[] signed = certificate.TbsCertificate.GetEncodedBytes();
			byte[] signature = StringUtil2.CopyRange(certificate.Signature.Content, 1, certificate.Signature.Content.Length - 1);
			string hashName = SignatureHashName(oid);
			if (key is DhPublicParameters)
			{
				signature = SignatureValues(signature, ((DhPublicParameters)key).Q.Length);
			}
			else if (key is DsaPublicKey && ((DsaPublicKey)key).publicKeyBytes == null)
			{
				signature = SignatureValues(signature, ((DsaPublicKey)key).publicX.Length);
			}
			return CryptographyHelper.VerifyData(key, signature, signed, hashName);
		}

		/// <summary>Whether the certificate (DER or PEM) is signed by the key of the issuer's certificate.</summary>
		public static bool VerifySignature(byte[] certificate, byte[] issuer)
		{
			CertificateChoice choice = new CertificateChoice();
			choice.DecodeFrom(certificate);
			return VerifyCertificateSignature(choice.Certificate, new CertificateHolder(issuer));
		}

		/// <summary>The extensions as BinaryAttachment entries: the OID, the value octets and the critical flag.</summary>
		public static ObjectList ToExtensionList(Extensions extensions)
		{
			ObjectList list = new ObjectList();
			for (int i = 0; i < extensions.ChildCount(); i++)
			{
				Extension extension = (Extension)extensions.GetChild(i);
				bool critical = extension.Critical.IsPresent() && extension.Critical.Content.Length > 0 && extension.Critical.Content[0] != 0;
				list.Add(new BinaryAttachment(extension.ExtensionId.Value, extension.ExtensionValue.Content, critical));
			}
			return list;
		}

		/// <summary>
		/// The names of a subjectAltName value as "dns:host,email:a@b,ip:1.2.3.4,uri:…"; the value
		/// may still be wrapped in its OCTET STRING.
		/// </summary>
		public static string FormatSubjectAltNames(byte[] data)
		{
			if (data[0] == 4)
			{
				OctetStringElement wrapper = new OctetStringElement();
				wrapper.DecodeFrom(data);
				data = wrapper.Content;
			}
			GeneralNames names = new GeneralNames();
			names.DecodeFrom(data);
			string text = "";
			for (int i = 0; i < names.ChildCount(); i++)
			{
				GeneralName2 name = (GeneralName2)names.GetChild(i);
				if (name.TextValue == null)
				{
					continue;
				}
				if (text.Length > 0)
				{
					text += ",";
				}
				switch (name.TagNumber)
				{
					case 0:
						break;
					case 1:
						text += "email:";
						break;
					case 2:
						text += "dns:";
						break;
					case 4:
						text += "dirname:";
						break;
					case 6:
						text += "uri:";
						break;
					case 7:
						text += "ip:";
						break;
					case 8:
						text += "rid:";
						break;
					default:
						throw new CodedException("SubjectAltName type is not supported.");
				}
				text += name.TextValue;
			}
			return text;
		}

		/// <summary>"dns:host,email:a@b,uri:…,ip:1.2.3.4,rid:…" as GeneralNames.</summary>
		public static GeneralNames ParseSubjectAltNames(string text)
		{
			GeneralNames names = new GeneralNames();
			foreach (string entry in text.Split(','))
			{
				int colon = entry.IndexOf(':');
				if (colon <= 0)
				{
					throw new CodedException("Bad format in SubjectAltNames");
				}
				string type = entry.Substring(0, colon).Trim().ToLower();
				int tag;
				if (type.StartsWith("email"))
				{
					tag = 1;
				}
				else if (type.StartsWith("uri"))
				{
					tag = 6;
				}
				else if (type.StartsWith("dns"))
				{
					tag = 2;
				}
				else if (type.StartsWith("rid"))
				{
					tag = 8;
				}
				else if (type.StartsWith("ip"))
				{
					tag = 7;
				}
				else
				{
					throw new CodedException(type + " not supported.");
				}
				GeneralName2 name = new GeneralName2();
				name.TextValue = entry.Substring(colon + 1).Trim();
				name.SetTag(tag | 128);
				names.AddChild(name);
			}
			return names;
		}

		// ---- signing keys from key objects ----

		/// <summary>The RSA key pair as RSAParameters (CRT values when the private key has them); null for no key.</summary>
		public static object ToRsaSigningKey(RsaPrivateKeyStructure privateKey, RsaKey publicKey)
		{
			if (privateKey == null && publicKey == null)
			{
				return null;
			}
			RSAParameters parameters = new RSAParameters();
			if (publicKey != null)
			{
				parameters.Modulus = Bytes(publicKey.GetModulus());
				parameters.Exponent = Bytes(publicKey.GetPublicExponent());
			}
			if (privateKey != null)
			{
				parameters.Modulus = Bytes(privateKey.GetModulus());
				parameters.D = Bytes(privateKey.GetPrivateExponent());
				if (privateKey is RsaPrivateKeyExtended)
				{
					RsaPrivateKeyExtended crtKey = (RsaPrivateKeyExtended)privateKey;
					parameters.Exponent = Bytes(crtKey.GetPublicExponent());
					parameters.P = Bytes(crtKey.GetPrime1());
					parameters.Q = Bytes(crtKey.GetPrime2());
					parameters.DP = Bytes(crtKey.GetExponent1());
					parameters.DQ = Bytes(crtKey.GetExponent2());
					parameters.InverseQ = Bytes(crtKey.GetCoefficient());
				}
			}
			return parameters;
		}

		/// <summary>The DSA key pair as DhPublicParameters; null for no key.</summary>
		public static object ToDsaSigningKey(global::DsaKeyParameters privateKey, DsaKey2 publicKey)
		{
			if (privateKey == null && publicKey == null)
			{
				return null;
			}
			DhPublicParameters parameters = new DhPublicParameters();
			DsaParameterSet domain = null;
			if (publicKey != null)
			{
				parameters.Y = Bytes(publicKey.GetY());
				domain = publicKey.GetParameters();
			}
			if (privateKey != null)
			{
				parameters.X = Bytes(privateKey.GetX());
				domain = privateKey.GetParameters();
			}
			if (domain != null)
			{
				parameters.P = Bytes(domain.GetP());
				parameters.Q = Bytes(domain.GetQ());
				parameters.G = Bytes(domain.GetG());
			}
			return parameters;
		}

		/// <summary>The EC key pair as a DsaPublicKey (curve, point and scalar); null without a private key.</summary>
		public static object ToEcSigningKey(global::EcKeyParameters privateKey, EcKey publicKey)
		{
			if (privateKey == null)
			{
				return null;
			}
			DsaPublicKey key = new DsaPublicKey();
			key.curveId = EcKeyParameters.GetCurveId(privateKey.GetParameters());
			int size = EcdsaCng2.GetCoordinateSize(key.curveId);
			key.privateValue = PadToLength(size, Bytes(privateKey.GetValue()));
			if (publicKey != null)
			{
				key.publicX = PadToLength(size, Bytes(publicKey.GetPublicPoint().GetX()));
				key.publicY = PadToLength(size, Bytes(publicKey.GetPublicPoint().GetY()));
			}
			return key;
		}

		/// <summary>The EdDSA key pair as a DsaPublicKey (curve, public and private bytes); null without a private key.</summary>
		public static object ToEdDsaSigningKey(EdDsaEncodedPrivateKey privateKey, EdDsaEncodedPublicKey publicKey)
		{
			if (privateKey == null)
			{
				return null;
			}
			DsaPublicKey key = new DsaPublicKey();
			key.curveId = privateKey.GetCurve().GetCurveId();
			key.privateKeyBytes = privateKey.GetKeyBytes();
			if (publicKey != null)
			{
				key.publicKeyBytes = publicKey.GetKeyBytes();
			}
			return key;
		}

		private static string KeyAlgorithmOf(object key)
		{
			if (key is RSAParameters)
			{
				return "RSA";
			}
			if (key is DhPublicParameters)
			{
				return "DSA";
			}
			if (key is DsaPublicKey && (((DsaPublicKey)key).curveId == 3 || ((DsaPublicKey)key).curveId == 4))
			{
				return "EdDSA";
			}
			if (key is DsaPublicKey)
			{
				return "ECDSA";
			}
			throw new CodedException(0, "Unsupported key algorithm.");
		}

		/// <summary>The SubjectPublicKeyInfo of the public part of a signing key.</summary>
		private static PublicKeyInfo BuildPublicKeyInfo(object key)
		{
			PublicKeyInfo info = new PublicKeyInfo();
			Asn1Writer keyBits = new Asn1Writer();
			string algorithm = KeyAlgorithmOf(key);
			if (algorithm == "RSA")
			{
				RSAParameters parameters = (RSAParameters)key;
				RsaPublicKey publicKey = new RsaPublicKey();
				publicKey.Modulus.Content = Positive(parameters.Modulus);
				publicKey.PublicExponent.Content = Positive(parameters.Exponent);
				info.Algorithm.AlgorithmOid.Value = RsaOid;
				info.PublicKey = publicKey;
				keyBits.WriteRaw(publicKey.GetEncodedBytes());
			}
			else if (algorithm == "DSA")
			{
				DhPublicParameters parameters = (DhPublicParameters)key;
				DssParameters domain = new DssParameters();
				domain.Prime.Content = Positive(parameters.P);
				domain.SubPrime.Content = Positive(parameters.Q);
				domain.Generator.Content = Positive(parameters.G);
				Asn1Primitive publicValue = new Asn1Primitive();
				publicValue.Content = Positive(parameters.Y);
				info.Algorithm.AlgorithmOid.Value = DsaOid;
				info.Algorithm.Parameters = domain;
				info.PublicKey = publicValue;
				keyBits.WriteRaw(publicValue.GetEncodedBytes());
			}
			else if (algorithm == "ECDSA")
			{
				DsaPublicKey ecKey = (DsaPublicKey)key;
				ObjectIdentifierElement curve = new ObjectIdentifierElement();
				curve.Value = EcdsaCng2.GetCurveOid(ecKey.curveId);
				info.Algorithm.AlgorithmOid.Value = EcOid;
				info.Algorithm.Parameters = curve;
				keyBits.WriteRaw(new byte[] { 4 });
				keyBits.WriteRaw(ecKey.publicX);
				keyBits.WriteRaw(ecKey.publicY);
			}
			else
			{
				DsaPublicKey edKey = (DsaPublicKey)key;
				info.Algorithm.AlgorithmOid.Value = edKey.curveId == 4 ? Ed448Oid : Ed25519Oid;
				info.Algorithm.Parameters.SetPresent(false);
				keyBits.WriteRaw(edKey.publicKeyBytes);
			}
			byte[] bits = keyBits.GetEncodedBytes();
			info.KeyBits.Content = new byte[bits.Length + 1];
			Array.Copy(bits, 0, info.KeyBits.Content, 1, bits.Length);
			if (info.PublicKey == null)
			{
				info.PublicKey = new BitStringElement(bits);
			}
			return info;
		}

		/// <summary>The signature of the data: DER r and s for DSA and ECDSA, the raw data signed for EdDSA.</summary>
		private static byte[] Sign(object key, byte[] data, string hashName)
		{
			if (KeyAlgorithmOf(key) == "EdDSA")
			{
				return CryptographyHelper.SignBytes(key, data, "");
			}
			byte[] hash = CryptographyHelper.ComputeHashOfBytes(hashName, data);
			return CryptographyHelper.SignDataWithOptions(key, hash, hashName, false, hashName, -1, true);
		}

		/// <summary>
		/// An X.509 v3 certificate for the key: the serial number, subject, validity from
		/// startOffsetDays for validDays days, and the extensions (BinaryAttachment entries) given.
		/// Without an issuer it is self-signed with the key; with one it carries the issuer's name
		/// and is signed with the issuer's private key. hashName names the signature hash.
		/// </summary>
		public static Certificate CreateCertificate(object key, string subject, int serialNumber, int startOffsetDays, int validDays, CertificateHolder issuer, ObjectList extensions, string hashName)
		{
			object signingKey = key;
			if (issuer != null)
			{
				KeyMaterial issuerKey = new KeyMaterial();
				LoadKeyFromPem(issuerKey, issuer.GetStoreKeyData());
				signingKey = SigningParameters(issuerKey);
			}
			string signingAlgorithm = KeyAlgorithmOf(signingKey);
			int curve = signingAlgorithm == "EdDSA" ? ((DsaPublicKey)signingKey).curveId : 0;
			string signatureOid = SignatureOid(signingAlgorithm, hashName, curve);
			if (StringUtil2.IsNullOrEmpty(hashName))
			{
				hashName = "SHA1";
			}
			Certificate certificate = new Certificate();
			TbsCertificate tbs = certificate.TbsCertificate;
			VersionNumber version = (VersionNumber)tbs.Version.Inner;
			version.Value = 2;
			tbs.SerialNumber.Bytes = Positive(StringUtil2.ToBigEndian(serialNumber, 4));
			SetSignatureAlgorithm(tbs.Signature, signatureOid);
			tbs.Issuer.Names = ParseDistinguishedName(issuer == null ? subject : issuer.GetSubjectName());
			tbs.Subject.Names = ParseDistinguishedName(subject);
			DateTime start = DateTime.UtcNow.AddDays(startOffsetDays);
			tbs.Validity.First.Time = FormatAsn1Time(start);
			tbs.Validity.First.Tag = tbs.Validity.First.Time.Length == 13 ? 23 : 24;
			tbs.Validity.Second.Time = FormatAsn1Time(start.AddDays(validDays));
			tbs.Validity.Second.Tag = tbs.Validity.Second.Time.Length == 13 ? 23 : 24;
			tbs.SubjectPublicKey = BuildPublicKeyInfo(key);
			if (extensions != null && extensions.Size() > 0)
			{
				Extensions extensionList = new Extensions();
				for (int i = 0; i < extensions.Size(); i++)
				{
					BinaryAttachment entry = (BinaryAttachment)extensions.Get(i);
					Extension extension = new Extension();
					extension.ExtensionId.Value = entry.GetFileName();
					extension.ExtensionValue.Content = entry.GetData();
					if (entry.IsInline())
					{
						extension.Critical.Content = new byte[] { 255 };
					}
					else
					{
						extension.Critical.SetPresent(false);
					}
					extensionList.AddChild(extension);
				}
				tbs.Extensions.SetPresent(true);
				tbs.Extensions.Content = extensionList.GetEncodedBytes();
			}
			SetSignatureAlgorithm(certificate.SignatureAlgorithm, signatureOid);
			byte[] signature = Sign(signingKey, tbs.GetEncodedBytes(), hashName);
			certificate.Signature.Content = new byte[signature.Length + 1];
			Array.Copy(signature, 0, certificate.Signature.Content, 1, signature.Length);
			return certificate;
		}

		/// <summary>RSA signatures carry NULL parameters; DSA, ECDSA and EdDSA ones none.</summary>
		private static void SetSignatureAlgorithm(AlgorithmIdentifier algorithm, string oid)
		{
			algorithm.AlgorithmOid.Value = oid;
			algorithm.Parameters.SetPresent(oid.StartsWith("1.2.840.113549.") || oid.Equals("1.3.14.3.2.29"));
		}

		// ---- PKCS #12 ----

		/// <summary>
		/// Encrypts with a PKCS #12 password-based scheme (1.2.840.113549.1.12.1.x): the key and IV
		/// derived from the password with SHA-1, then RC4, 3DES-CBC or RC2-CBC.
		/// </summary>
		private static byte[] Pkcs12Encrypt(byte[] data, string oid, byte[] salt, int iterations, string password)
		{
			int keyBits = 40;
			if (oid.Equals("1.2.840.113549.1.12.1.1") || oid.Equals("1.2.840.113549.1.12.1.4") || oid.Equals("1.2.840.113549.1.12.1.5"))
			{
				keyBits = 128;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.3"))
			{
				keyBits = 192;
			}
			Pkcs12KeyDerivation derivation = new Pkcs12KeyDerivation();
			derivation.SetSalt(salt);
			derivation.SetHashName("SHA1");
			derivation.SetPassword(password);
			try
			{
				byte[] key = derivation.DeriveKey(iterations, keyBits / 8);
				byte[] iv = derivation.DeriveIv(iterations, 8);
				if (oid.Equals("1.2.840.113549.1.12.1.1") || oid.Equals("1.2.840.113549.1.12.1.2"))
				{
					return Rc4Unavailable.Encrypt(data, key);
				}
				SymmetricAlgorithm cipher = CryptographyHelper.CreateSymmetricAlgorithm(oid.Equals("1.2.840.113549.1.12.1.3") || oid.Equals("1.2.840.113549.1.12.1.4") ? "3des" : "rc2");
				CryptographyHelper.SetPaddingMode(cipher, CacheLevel.Memory);
				CryptographyHelper.SetInitialVector(cipher, CipherMode2.CBC);
				if (!oid.Equals("1.2.840.113549.1.12.1.3") && !oid.Equals("1.2.840.113549.1.12.1.4"))
				{
					CryptographyHelper.SetKeySize(cipher, keyBits);
				}
				return cipher.CreateEncryptor(key, iv).Process(data, 0, data.Length);
			}
			catch (Exception)
			{
				throw new CodedException(271, "Cannot open certificate store: The specified password is not correct.");
			}
		}

		/// <summary>The HMAC-SHA1 of the data under the PKCS #12 MAC key of the password (1 iteration).</summary>
		private static byte[] Pkcs12Mac(byte[] data, byte[] salt, string password)
		{
			Pkcs12KeyDerivation derivation = new Pkcs12KeyDerivation();
			derivation.SetSalt(salt);
			derivation.SetHashName("SHA1");
			derivation.SetPassword(password);
			try
			{
				SecretKey hmac = CryptographyHelper.CreateKeyedHashAlgorithm("hmacsha1");
				CryptographyHelper.SetKeyedHashKey(hmac, derivation.DeriveMacKey(1, 20));
				return hmac.ComputeHash(data);
			}
			catch (Exception)
			{
				throw new CodedException(222, "The specified password is not correct.");
			}
		}

		private static AlgorithmIdentifier2 Pkcs12PbeParameters(int iterations)
		{
			AlgorithmIdentifier2 parameters = new AlgorithmIdentifier2();
			parameters.Oid.Content = CryptographyHelper.GenerateRandomBytes(8);
			parameters.Parameters.Value = iterations;
			return parameters;
		}

		private static SafeBag CertificateSafeBag(byte[] certificate, BagAttribute attribute)
		{
			CertificateValue value = new CertificateValue();
			value.Content = certificate;
			CertificateBag bag = new CertificateBag();
			bag.TypeOid.Value = "1.2.840.113549.1.9.22.1";
			bag.Value.Inner = value;
			SafeBag safeBag = new SafeBag();
			safeBag.BagType.Value = "1.2.840.113549.1.12.10.1.3";
			safeBag.BagValue.Inner = bag;
			if (attribute != null)
			{
				safeBag.BagAttributes.AddChild(attribute);
			}
			else
			{
				safeBag.BagAttributes.SetPresent(false);
			}
			return safeBag;
		}

		/// <summary>
		/// A new PKCS #12 (PFX) store: a new RSA or DSA key of keyLength bits (DSA when keyAlgorithm
		/// or the issuer's key says so), its certificate for the subject (see CreateCertificate), the issuer's
		/// chain, the key in a 3DES shrouded key bag and the certificates in an RC2-40 encrypted
		/// content, under an HMAC-SHA1 MAC, all with the password.
		/// </summary>
		public static byte[] CreatePfx(string subject, int serialNumber, string password, int startOffsetDays, int validDays, CertificateHolder issuer, DocumentInfo issuerInfo, ObjectList extensions, int keyLength, string hashName, string keyAlgorithm)
		{
			bool dsa = StringUtil2.EqualsIgnoreCase(keyAlgorithm, "DSA") || (issuer != null && issuer.GetKeyType() == 2) || (issuerInfo != null && "X957_DSA".Equals(issuerInfo.GetSource()));
			AsymmetricAlgorithmBase generator = CryptographyHelper.CreateAsymmetricAlgorithm(dsa ? "DSA" : "RSA");
			CryptographyHelper.SetAsymmetricKeySize(generator, keyLength);
			object key = CryptographyHelper.ExportAsymmetricKeyParameters(generator, true);
			KeyMaterial material = new KeyMaterial();
			if (dsa)
			{
				material.KeyType = 2;
				material.DsaParameters = (DhPublicParameters)key;
			}
			else
			{
				material.KeyType = 1;
				material.RsaParameters = (RSAParameters)key;
			}
			int iterations = 2000;
			AlgorithmIdentifier2 keyParameters = Pkcs12PbeParameters(iterations);
			ShroudedKeyBagValue keyBag = new ShroudedKeyBagValue();
			keyBag.ContentTypeValue.AlgorithmOid.Value = "1.2.840.113549.1.12.1.3";
			keyBag.ContentTypeValue.Parameters = keyParameters;
			keyBag.ContentValue.Content = Pkcs12Encrypt(PrivateKeyInfoBytes(material), "1.2.840.113549.1.12.1.3", keyParameters.Oid.Content, iterations, password);
			BagAttribute localKeyId = new BagAttribute();
			localKeyId.AttributeType.Value = "1.2.840.113549.1.9.21";
			OctetStringElement keyIdValue = new OctetStringElement();
			keyIdValue.Content = new byte[] { 1, 0, 0, 0 };
			localKeyId.Values.AddChild(keyIdValue);
			BagAttribute friendlyName = new BagAttribute();
			friendlyName.AttributeType.Value = "1.2.840.113549.1.9.20";
			string name = "";
			Random random = new Random();
			for (int i = 0; i < 18; i++)
			{
				name += random.Next(0, 9);
			}
			AlgorithmParams nameValue = new AlgorithmParams();
			nameValue.SetTag(30);
			nameValue.Content = StringUtil2.GetBytes(name, "UTF-16BE");
			friendlyName.Values.AddChild(nameValue);
			SafeBag safeBag = new SafeBag();
			safeBag.BagType.Value = "1.2.840.113549.1.12.10.1.2";
			safeBag.BagValue.Inner = keyBag;
			safeBag.BagAttributes.AddChild(localKeyId);
			safeBag.BagAttributes.AddChild(friendlyName);
			SafeContentsSequence keyContents = new SafeContentsSequence();
			keyContents.AddChild(safeBag);
			ConstructedOctetString keyData = new ConstructedOctetString();
			keyData.Content = keyContents.GetEncodedBytes();
			EncapsulatedContent keyContentInfo = new EncapsulatedContent();
			keyContentInfo.ContentType.Value = "1.2.840.113549.1.7.1";
			keyContentInfo.ExplicitContent.Inner = keyData;
			Certificate certificate = CreateCertificate(key, subject, serialNumber, startOffsetDays, validDays, issuer, extensions, hashName);
			SafeContentsSequence certificateContents = new SafeContentsSequence();
			certificateContents.AddChild(CertificateSafeBag(certificate.GetEncodedBytes(), localKeyId));
			if (issuer != null)
			{
				CertificateHolder[] chain = issuer.GetChain();
				for (int j = 0; j < chain.Length; j++)
				{
					certificateContents.AddChild(CertificateSafeBag(chain[j].GetRawCertBytes(), null));
				}
			}
			AlgorithmIdentifier2 certificateParameters = Pkcs12PbeParameters(iterations);
			Asn1PlainContent encryptedData = new Asn1PlainContent();
			encryptedData.Version.Value = 0;
			encryptedData.Algorithm.ContentType.Value = "1.2.840.113549.1.7.1";
			encryptedData.Algorithm.Algorithm.AlgorithmOid.Value = "1.2.840.113549.1.12.1.6";
			encryptedData.Algorithm.Algorithm.Parameters = certificateParameters;
			encryptedData.Algorithm.Content.Content = Pkcs12Encrypt(certificateContents.GetEncodedBytes(), "1.2.840.113549.1.12.1.6", certificateParameters.Oid.Content, iterations, password);
			EncapsulatedContent certificateContentInfo = new EncapsulatedContent();
			certificateContentInfo.ContentType.Value = "1.2.840.113549.1.7.6";
			certificateContentInfo.ExplicitContent.Inner = encryptedData;
			ContentInfoSequence authenticatedSafe = new ContentInfoSequence();
			authenticatedSafe.AddChild(keyContentInfo);
			authenticatedSafe.AddChild(certificateContentInfo);
			byte[] safeBytes = authenticatedSafe.GetEncodedBytes();
			EncryptedDataInfo macData = new EncryptedDataInfo();
			macData.Header.Algorithm.AlgorithmOid.Value = "1.3.14.3.2.26";
			macData.Payload.Content = CryptographyHelper.GenerateRandomBytes(20);
			macData.Header.Digest.Content = Pkcs12Mac(safeBytes, macData.Payload.Content, password);
			macData.Attributes.SetPresent(false);
			ConstructedOctetString safeData = new ConstructedOctetString();
			safeData.Content = safeBytes;
			AuthenticatedSafe pfx = new AuthenticatedSafe();
			pfx.Version.Value = 3;
			pfx.Content.ContentType.Value = "1.2.840.113549.1.7.1";
			pfx.Content.ExplicitContent.Inner = safeData;
			pfx.Attributes = macData;
			return pfx.GetEncodedBytes();
		}

		// ---- key material ----

		/// <summary>The tags and contents of the elements inside a DER SEQUENCE.</summary>
		private static ArrayList ReadSequence(byte[] der, ArrayList tags)
		{
			Asn1Writer reader = new Asn1Writer(der);
			reader.TruncateToElement();
			ArrayList items = new ArrayList();
			while (reader.HasMoreData())
			{
				items.Add(reader.ReadContentBytes());
				tags.Add(reader.GetTagByte());
			}
			return items;
		}

		private static int OuterTag(byte[] der)
		{
			return der.Length > 0 ? der[0] & 0xff : -1;
		}

		/// <summary>
		/// Reads a key from PEM or Base64 text: PKCS #1 and traditional DSA keys, PKCS #8 private
		/// keys of RSA, DSA, EC and EdDSA, SEC 1 EC keys, SubjectPublicKeyInfo and PKCS #1 public
		/// keys, and a bare EdDSA seed.
		/// </summary>
		public static void LoadKeyFromPem(KeyMaterial material, string pem)
		{
			material.Reset();
			if (StringUtil2.IsNullOrEmpty(pem))
			{
				throw new CodedException(280, "No key data.");
			}
			MatchEnumerator match = PemBlockRegex.Match(pem);
			byte[] der = match.HasMatch() ? DecodeBase64IfText(StringUtil2.GetLatin1Bytes(match.GetGroupValue(9))) : DecodeBase64IfText(StringUtil2.GetLatin1Bytes(pem));
			ReadKeyDer(material, der, null);
		}

		private static void ReadKeyDer(KeyMaterial material, byte[] der, string algorithmOid)
		{
			if (OuterTag(der) == 4)
			{
				// An EdDSA private key is the seed in an OCTET STRING.
				OctetStringElement seed = new OctetStringElement();
				seed.DecodeFrom(der);
				material.KeyType = 4;
				material.EdDsaParameters.curveId = Ed448Oid.Equals(algorithmOid) || seed.Content.Length == 57 ? 4 : 3;
				material.EdDsaParameters.privateKeyBytes = seed.Content;
				return;
			}
			ArrayList tags = new ArrayList();
			ArrayList items = ReadSequence(der, tags);
			if (items.Count >= 3 && (int)tags[0] == 2 && (int)tags[1] == 48 && (int)tags[2] == 4)
			{
				// PrivateKeyInfo: the algorithm names the key inside the OCTET STRING.
				ArrayList algorithmTags = new ArrayList();
				ArrayList algorithm = ReadSequenceContents((byte[])items[1], algorithmTags);
				string oid = new Asn1Writer(Tlv(6, (byte[])algorithm[0])).ReadOidString();
				byte[] inner = (byte[])items[2];
				if (oid.Equals(DsaOid))
				{
					ArrayList domainTags = new ArrayList();
					ArrayList domain = ReadSequenceContents((byte[])algorithm[1], domainTags);
					DhPublicParameters dsa = new DhPublicParameters();
					dsa.P = Unsigned((byte[])domain[0]);
					dsa.Q = Unsigned((byte[])domain[1]);
					dsa.G = Unsigned((byte[])domain[2]);
					Asn1Primitive x = new Asn1Primitive();
					x.DecodeFrom(inner);
					dsa.X = Unsigned(x.Content);
					dsa.Y = Bytes(new BigNumber2(1, dsa.G).ModPow(new BigNumber2(1, dsa.X), new BigNumber2(1, dsa.P)));
					material.KeyType = 2;
					material.DsaParameters = dsa;
					return;
				}
				if (oid.Equals(EcOid))
				{
					ReadKeyDer(material, inner, new Asn1Writer(Tlv(6, (byte[])algorithm[1])).ReadOidString());
					return;
				}
				ReadKeyDer(material, inner, oid);
				return;
			}
			if (items.Count >= 2 && (int)tags[0] == 48 && (int)tags[1] == 3)
			{
				// SubjectPublicKeyInfo.
				PublicKeyInfo info = new PublicKeyInfo();
				info.DecodeFrom(der);
				object key = GetPublicParameters(info);
				if (key is RSAParameters)
				{
					material.KeyType = 1;
					material.RsaParameters = (RSAParameters)key;
				}
				else if (key is DhPublicParameters)
				{
					material.KeyType = 2;
					material.DsaParameters = (DhPublicParameters)key;
				}
				else if (((DsaPublicKey)key).publicKeyBytes != null)
				{
					material.KeyType = 4;
					material.EdDsaParameters = (DsaPublicKey)key;
				}
				else
				{
					material.KeyType = 3;
					material.EcParameters = (DsaPublicKey)key;
				}
				return;
			}
			if (items.Count >= 2 && (int)tags[0] == 2 && (int)tags[1] == 4)
			{
				// ECPrivateKey (SEC 1): version 1, d, [0] the curve, [1] the public point.
				DsaPublicKey ec = new DsaPublicKey();
				string curveOid = algorithmOid;
				byte[] point = null;
				for (int i = 2; i < items.Count; i++)
				{
					if ((int)tags[i] == 160)
					{
						curveOid = new Asn1Writer((byte[])items[i]).ReadOidString();
					}
					else if ((int)tags[i] == 161)
					{
						point = new Asn1Writer((byte[])items[i]).ReadBitString();
					}
				}
				ec.curveId = EcdsaCng2.GetCurveIdFromOid(curveOid);
				ec.privateValue = (byte[])items[1];
				if (point != null)
				{
					int size = (point.Length - 2) / 2;
					ec.publicX = StringUtil2.CopyRange(point, 2, size);
					ec.publicY = StringUtil2.CopyRange(point, 2 + size, size);
				}
				material.KeyType = 3;
				material.EcParameters = ec;
				return;
			}
			for (int i = 0; i < items.Count; i++)
			{
				if ((int)tags[i] != 2)
				{
					throw new CodedException(280, "Unknown ASN.1 format for key.");
				}
			}
			if (items.Count >= 9)
			{
				RSAParameters rsa = new RSAParameters();
				rsa.Modulus = Unsigned((byte[])items[1]);
				rsa.Exponent = Unsigned((byte[])items[2]);
				rsa.D = Unsigned((byte[])items[3]);
				rsa.P = Unsigned((byte[])items[4]);
				rsa.Q = Unsigned((byte[])items[5]);
				rsa.DP = Unsigned((byte[])items[6]);
				rsa.DQ = Unsigned((byte[])items[7]);
				rsa.InverseQ = Unsigned((byte[])items[8]);
				material.KeyType = 1;
				material.RsaParameters = rsa;
			}
			else if (items.Count == 6)
			{
				DhPublicParameters dsa = new DhPublicParameters();
				dsa.P = Unsigned((byte[])items[1]);
				dsa.Q = Unsigned((byte[])items[2]);
				dsa.G = Unsigned((byte[])items[3]);
				dsa.Y = Unsigned((byte[])items[4]);
				dsa.X = Unsigned((byte[])items[5]);
				material.KeyType = 2;
				material.DsaParameters = dsa;
			}
			else if (items.Count == 2)
			{
				RSAParameters rsa = new RSAParameters();
				rsa.Modulus = Unsigned((byte[])items[0]);
				rsa.Exponent = Unsigned((byte[])items[1]);
				material.KeyType = 1;
				material.RsaParameters = rsa;
			}
			else
			{
				throw new CodedException(280, "Unknown ASN.1 format for key.");
			}
		}

		/// <summary>The elements of a SEQUENCE given by its content octets.</summary>
		private static ArrayList ReadSequenceContents(byte[] content, ArrayList tags)
		{
			return ReadSequence(Tlv(48, content), tags);
		}

		private static byte[] Tlv(int tag, byte[] content)
		{
			Asn1Writer writer = new Asn1Writer();
			writer.WriteTaggedBytes(content, tag);
			return writer.GetEncodedBytes();
		}

		/// <summary>The parameters CryptographyHelper signs and verifies with, for the key in the material.</summary>
		private static object SigningParameters(KeyMaterial material)
		{
			switch (material.KeyType)
			{
				case 1:
					return material.RsaParameters;
				case 2:
					return material.DsaParameters;
				case 3:
					return material.EcParameters;
				case 4:
					return material.EdDsaParameters;
			}
			throw new CodedException(280, "No key data.");
		}

		/// <summary>PKCS #1 RSAPrivateKey, or RSAPublicKey when there is no private exponent.</summary>
		private static byte[] RsaKeyBytes(RSAParameters parameters)
		{
			Asn1Writer writer = new Asn1Writer();
			bool isPrivate = parameters.D != null && parameters.D.Length != 0;
			if (isPrivate)
			{
				writer.WriteInteger(0);
			}
			foreach (byte[] value in new byte[][] { parameters.Modulus, parameters.Exponent, parameters.D, parameters.P, parameters.Q, parameters.DP, parameters.DQ, parameters.InverseQ })
			{
				if (value != null && value.Length != 0)
				{
					writer.WriteTaggedBytes(Positive(value), 2);
				}
			}
			writer.BeginSequence();
			return writer.GetEncodedBytes();
		}

		/// <summary>The traditional DSA key SEQUENCE { 0, p, q, g, y, x }, or without 0 and x for a public key.</summary>
		private static byte[] DsaKeyBytes(DhPublicParameters parameters)
		{
			Asn1Writer writer = new Asn1Writer();
			bool isPrivate = parameters.X != null && parameters.X.Length != 0;
			if (isPrivate)
			{
				writer.WriteInteger(0);
			}
			foreach (byte[] value in new byte[][] { parameters.P, parameters.Q, parameters.G, parameters.Y, parameters.X })
			{
				if (value != null && value.Length != 0)
				{
					writer.WriteTaggedBytes(Positive(value), 2);
				}
			}
			writer.BeginSequence();
			return writer.GetEncodedBytes();
		}

		/// <summary>
		/// The ECPrivateKey (RFC 5915): version 1, d, the curve as [0] when the key stands alone
		/// (inside PKCS #8 the algorithm names it), and the public point as [1].
		/// </summary>
		private static byte[] EcPrivateKeyBytes(DsaPublicKey ec, bool withCurve)
		{
			Asn1Writer key = new Asn1Writer();
			key.WriteInteger(1);
			key.WriteOctetString(ec.privateValue);
			if (withCurve)
			{
				Asn1Writer curve = new Asn1Writer();
				curve.WriteObjectId(EcdsaCng2.GetCurveOid(ec.curveId));
				curve.SetExplicitTag(160);
				key.WriteElement(curve);
			}
			if (ec.publicX != null && ec.publicY != null)
			{
				byte[] point = new byte[1 + ec.publicX.Length + ec.publicY.Length];
				point[0] = 4;
				Array.Copy(ec.publicX, 0, point, 1, ec.publicX.Length);
				Array.Copy(ec.publicY, 0, point, 1 + ec.publicX.Length, ec.publicY.Length);
				Asn1Writer publicKey = new Asn1Writer();
				publicKey.WriteBitStringPadded(point, 3);
				publicKey.SetExplicitTag(161);
				key.WriteElement(publicKey);
			}
			key.BeginSequence();
			return key.GetEncodedBytes();
		}

		/// <summary>The PKCS #8 PrivateKeyInfo of the private key in the material.</summary>
		private static byte[] PrivateKeyInfoBytes(KeyMaterial material)
		{
			PrivateKeyInfo info = new PrivateKeyInfo();
			info.Version.Value = 0;
			switch (material.KeyType)
			{
				case 1:
					info.Algorithm.AlgorithmOid.Value = RsaOid;
					info.PrivateKey.Content = RsaKeyBytes(material.RsaParameters);
					break;
				case 2:
				{
					DhPublicParameters dsa = material.DsaParameters;
					DssParameters domain = new DssParameters();
					domain.Prime.Content = Positive(dsa.P);
					domain.SubPrime.Content = Positive(dsa.Q);
					domain.Generator.Content = Positive(dsa.G);
					info.Algorithm.AlgorithmOid.Value = DsaOid;
					info.Algorithm.Parameters = domain;
					Asn1Primitive x = new Asn1Primitive();
					x.Content = Positive(dsa.X);
					info.PrivateKey.Content = x.GetEncodedBytes();
					break;
				}
				case 3:
				{
					DsaPublicKey ec = material.EcParameters;
					ObjectIdentifierElement curve = new ObjectIdentifierElement();
					curve.Value = EcdsaCng2.GetCurveOid(ec.curveId);
					info.Algorithm.AlgorithmOid.Value = EcOid;
					info.Algorithm.Parameters = curve;
					info.PrivateKey.Content = EcPrivateKeyBytes(ec, false);
					break;
				}
				case 4:
				{
					DsaPublicKey ed = material.EdDsaParameters;
					info.Algorithm.AlgorithmOid.Value = ed.curveId == 4 ? Ed448Oid : Ed25519Oid;
					info.Algorithm.Parameters.SetPresent(false);
					info.PrivateKey.Content = Tlv(4, ed.privateKeyBytes);
					break;
				}
				default:
					throw new CodedException(280, "No private key data.");
			}
			return info.GetEncodedBytes();
		}

		/// <summary>The public key of the material as a "PUBLIC KEY" PEM (SubjectPublicKeyInfo).</summary>
		public static string ExportKeyPem(KeyMaterial material)
		{
			object key = SigningParameters(material);
			if (key is RSAParameters)
			{
				RSAParameters rsa = (RSAParameters)key;
				rsa.D = null;
				key = rsa;
			}
			return Pem(BuildPublicKeyInfo(key).GetEncodedBytes(), "PUBLIC KEY");
		}

		/// <summary>The key object for the key in the material (see the key readers).</summary>
		public static KeyParameterBase CreateKeyFromParameters(KeyMaterial material, string password)
		{
			switch (material.KeyType)
			{
				case 1:
					return new RsaParametersKeyReader(material.RsaParameters, password);
				case 2:
					return new DsaParametersKeyReader(material.DsaParameters, password);
				case 3:
				{
					DsaPublicKey ec = material.EcParameters;
					EcCurve point = ec.publicX == null ? null : new EcCurve(new BigNumber2(1, ec.publicX), new BigNumber2(1, ec.publicY));
					return new EcKeyFromParameters(EcdsaCng2.GetCurveOid(ec.curveId), point, ec.privateValue == null ? null : new BigNumber2(1, ec.privateValue), password);
				}
				case 4:
				{
					DsaPublicKey ed = material.EdDsaParameters;
					return new EdDsaKeyParameters(ed.curveId, ed.publicKeyBytes, ed.privateKeyBytes, "", password);
				}
			}
			throw new CodedException(280, "Key data contained no key.");
		}

		// ---- JWK ----

		/// <summary>Reads a JSON Web Key; members other than the key's go to material.SecretKey.</summary>
		public static void ParseJwk(KeyMaterial material, string text)
		{
			material.Reset();
			Hashtable members = new Hashtable();
			ArrayList order = new ArrayList();
			int position = 0;
			SkipSpace(text, ref position);
			if (position >= text.Length || text[position] != '{')
			{
				throw new CodedException(271, "Cannot open certificate store: invalid JWK data.");
			}
			position++;
			while (true)
			{
				SkipSpace(text, ref position);
				if (position < text.Length && text[position] == '}')
				{
					break;
				}
				string name = ReadJsonString(text, ref position);
				SkipSpace(text, ref position);
				if (position >= text.Length || text[position] != ':')
				{
					throw new CodedException(271, "Cannot open certificate store: invalid JWK data.");
				}
				position++;
				SkipSpace(text, ref position);
				object value = text[position] == '"' ? ReadJsonString(text, ref position) : new JsonRaw(ReadJsonValue(text, ref position));
				members[name] = value;
				order.Add(name);
				SkipSpace(text, ref position);
				if (position < text.Length && text[position] == ',')
				{
					position++;
					continue;
				}
				if (position < text.Length && text[position] == '}')
				{
					break;
				}
				throw new CodedException(271, "Cannot open certificate store: invalid JWK data.");
			}
			string kty = members["kty"] as string;
			string crv = members["crv"] as string;
			string[] keyMembers;
			if ("RSA".Equals(kty))
			{
				RSAParameters rsa = new RSAParameters();
				rsa.Modulus = JwkBytes(members, "n");
				rsa.Exponent = JwkBytes(members, "e");
				rsa.D = JwkBytes(members, "d");
				rsa.P = JwkBytes(members, "p");
				rsa.Q = JwkBytes(members, "q");
				rsa.DP = JwkBytes(members, "dp");
				rsa.DQ = JwkBytes(members, "dq");
				rsa.InverseQ = JwkBytes(members, "qi");
				material.KeyType = 1;
				material.RsaParameters = rsa;
				keyMembers = new string[] { "kty", "n", "e", "d", "p", "q", "dp", "dq", "qi" };
			}
			else if ("EC".Equals(kty))
			{
				DsaPublicKey ec = new DsaPublicKey();
				ec.curveId = "P-384".Equals(crv) ? 1 : "P-521".Equals(crv) ? 2 : 0;
				ec.publicX = JwkBytes(members, "x");
				ec.publicY = JwkBytes(members, "y");
				ec.privateValue = JwkBytes(members, "d");
				material.KeyType = 3;
				material.EcParameters = ec;
				keyMembers = new string[] { "kty", "crv", "x", "y", "d" };
			}
			else if ("OKP".Equals(kty))
			{
				DsaPublicKey ed = new DsaPublicKey();
				ed.curveId = "Ed448".Equals(crv) ? 4 : 3;
				ed.publicKeyBytes = JwkBytes(members, "x");
				ed.privateKeyBytes = JwkBytes(members, "d");
				material.KeyType = 4;
				material.EdDsaParameters = ed;
				keyMembers = new string[] { "kty", "crv", "x", "d" };
			}
			else
			{
				throw new CodedException(271, "Cannot open certificate store: unsupported JWK key type \"" + kty + "\".");
			}
			foreach (string name in order)
			{
				if (Array.IndexOf(keyMembers, name) < 0)
				{
					material.SecretKey[name] = members[name];
				}
			}
		}

		/// <summary>
		/// The key as a JSON Web Key (RSA, EC or OKP), with the private members when includePrivate
		/// is set and the members kept in material.SecretKey.
		/// </summary>
		public static string ToJwk(KeyMaterial material, bool includePrivate)
		{
			StringBuilder json = new StringBuilder("{");
			switch (material.KeyType)
			{
				case 1:
				{
					RSAParameters rsa = material.RsaParameters;
					JwkMember(json, "kty", "RSA");
					JwkMember(json, "n", rsa.Modulus);
					JwkMember(json, "e", rsa.Exponent);
					if (includePrivate)
					{
						JwkMember(json, "d", rsa.D);
						JwkMember(json, "p", rsa.P);
						JwkMember(json, "q", rsa.Q);
						JwkMember(json, "dp", rsa.DP);
						JwkMember(json, "dq", rsa.DQ);
						JwkMember(json, "qi", rsa.InverseQ);
					}
					break;
				}
				case 3:
				{
					DsaPublicKey ec = material.EcParameters;
					JwkMember(json, "kty", "EC");
					JwkMember(json, "crv", ec.curveId == 1 ? "P-384" : ec.curveId == 2 ? "P-521" : "P-256");
					JwkMember(json, "x", ec.publicX);
					JwkMember(json, "y", ec.publicY);
					if (includePrivate)
					{
						JwkMember(json, "d", ec.privateValue);
					}
					break;
				}
				case 4:
				{
					DsaPublicKey ed = material.EdDsaParameters;
					JwkMember(json, "kty", "OKP");
					JwkMember(json, "crv", ed.curveId == 4 ? "Ed448" : "Ed25519");
					JwkMember(json, "x", ed.publicKeyBytes);
					if (includePrivate)
					{
						JwkMember(json, "d", ed.privateKeyBytes);
					}
					break;
				}
				default:
					throw new CodedException(288, "The key can not be written as a JWK.");
			}
			foreach (DictionaryEntry entry in (IDictionary)material.SecretKey)
			{
				json.Append(',');
				JsonString(json, entry.Key.ToString());
				json.Append(':');
				if (entry.Value is JsonRaw)
				{
					json.Append(((JsonRaw)entry.Value).Text);
				}
				else
				{
					JsonString(json, Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
				}
			}
			json.Append('}');
			return json.ToString();
		}

		/// <summary>A JSON value other than a string, kept as its text.</summary>
		private sealed class JsonRaw
		{
			internal string Text;

			internal JsonRaw(string text)
			{
				Text = text;
			}
		}

		private static byte[] JwkBytes(Hashtable members, string name)
		{
			string value = members[name] as string;
			return value == null ? null : FromBase64Url(value);
		}

		private static void JwkMember(StringBuilder json, string name, byte[] value)
		{
			if (value != null && value.Length != 0)
			{
				JwkMember(json, name, Base64Url(value));
			}
		}

		private static void JwkMember(StringBuilder json, string name, string value)
		{
			if (json.Length > 1)
			{
				json.Append(',');
			}
			JsonString(json, name);
			json.Append(':');
			JsonString(json, value);
		}

		private static void JsonString(StringBuilder json, string value)
		{
			json.Append('"');
			foreach (char ch in value)
			{
				if (ch == '"' || ch == '\\')
				{
					json.Append('\\').Append(ch);
				}
				else if (ch < ' ')
				{
					json.Append("\\u").Append(((int)ch).ToString("x4"));
				}
				else
				{
					json.Append(ch);
				}
			}
			json.Append('"');
		}

		private static void SkipSpace(string text, ref int position)
		{
			while (position < text.Length && char.IsWhiteSpace(text[position]))
			{
				position++;
			}
		}

		private static string ReadJsonString(string text, ref int position)
		{
			if (position >= text.Length || text[position] != '"')
			{
				throw new CodedException(271, "Cannot open certificate store: invalid JWK data.");
			}
			StringBuilder value = new StringBuilder();
			position++;
			while (position < text.Length && text[position] != '"')
			{
				char ch = text[position++];
				if (ch == '\\' && position < text.Length)
				{
					char escaped = text[position++];
					switch (escaped)
					{
						case 'n':
							value.Append('\n');
							break;
						case 'r':
							value.Append('\r');
							break;
						case 't':
							value.Append('\t');
							break;
						case 'b':
							value.Append('\b');
							break;
						case 'f':
							value.Append('\f');
							break;
						case 'u':
							value.Append((char)int.Parse(text.Substring(position, 4), NumberStyles.HexNumber));
							position += 4;
							break;
						default:
							value.Append(escaped);
							break;
					}
				}
				else
				{
					value.Append(ch);
				}
			}
			position++;
			return value.ToString();
		}

		/// <summary>A number, literal, array or object, as its text.</summary>
		private static string ReadJsonValue(string text, ref int position)
		{
			int start = position;
			int depth = 0;
			bool inString = false;
			while (position < text.Length)
			{
				char ch = text[position];
				if (inString)
				{
					if (ch == '\\')
					{
						position++;
					}
					else if (ch == '"')
					{
						inString = false;
					}
				}
				else if (ch == '"')
				{
					inString = true;
				}
				else if (ch == '[' || ch == '{')
				{
					depth++;
				}
				else if (ch == ']' || ch == '}')
				{
					if (depth == 0)
					{
						break;
					}
					depth--;
				}
				else if (ch == ',' && depth == 0)
				{
					break;
				}
				position++;
			}
			return text.Substring(start, position - start).Trim();
		}

		// ---- PuTTY, XML, PEM and OpenSSH exports ----

		/// <summary>
		/// Reads a PuTTY private key file (version 1 or 2, ssh-rsa or ssh-dss, unencrypted or
		/// AES-256-CBC); a version 2 file's MAC is checked against the passphrase.
		/// </summary>
		public static void DecodePuttyKey(KeyMaterial material, string text, string passphrase)
		{
			material.Reset();
			MatchEnumerator match = PuttyKeyRegex.Match(text);
			if (!match.HasMatch())
			{
				throw new CodedException(271, "Cannot open certificate store: invalid PuTTY key data.");
			}
			string encryption = match.GetGroupValue(3);
			string comment = match.GetGroupValue(4).Trim();
			byte[] publicBlob = StringUtil2.Decode(1, StringUtil2.GetLatin1Bytes(match.GetGroupValue(6)));
			byte[] privateBlob = StringUtil2.Decode(1, StringUtil2.GetLatin1Bytes(match.GetGroupValue(8)));
			if (StringUtil2.EqualsIgnoreCase(encryption, "aes256-cbc"))
			{
				privateBlob = PuttyCipher(privateBlob, passphrase ?? "", false);
			}
			if (match.GetGroupValue(1) == "2")
			{
				string mac = StringUtil2.ToLatin1String(StringUtil2.Encode(8, PuttyMac("ssh-" + match.GetGroupValue(2), encryption, comment, publicBlob, privateBlob, StringUtil2.EqualsIgnoreCase(encryption, "none") ? "" : passphrase)));
				if (!StringUtil2.EqualsIgnoreCase(mac, match.GetGroupValue(9)))
				{
					throw new CodedException(271, "Cannot open certificate store: The specified password is not correct.");
				}
			}
			PacketBuffer publicReader = new PacketBuffer(publicBlob);
			PacketBuffer privateReader = new PacketBuffer(privateBlob);
			string algorithm = publicReader.ReadAsciiString();
			if (StringUtil2.EqualsIgnoreCase(algorithm, "ssh-rsa"))
			{
				RSAParameters rsa = new RSAParameters();
				rsa.Exponent = Unsigned(publicReader.ReadPrefixedBytes());
				rsa.Modulus = Unsigned(publicReader.ReadPrefixedBytes());
				rsa.D = Unsigned(privateReader.ReadPrefixedBytes());
				rsa.P = Unsigned(privateReader.ReadPrefixedBytes());
				rsa.Q = Unsigned(privateReader.ReadPrefixedBytes());
				rsa.InverseQ = Unsigned(privateReader.ReadPrefixedBytes());
				material.KeyType = 1;
				material.RsaParameters = rsa;
			}
			else if (StringUtil2.EqualsIgnoreCase(algorithm, "ssh-dss"))
			{
				DhPublicParameters dsa = new DhPublicParameters();
				dsa.P = Unsigned(publicReader.ReadPrefixedBytes());
				dsa.Q = Unsigned(publicReader.ReadPrefixedBytes());
				dsa.G = Unsigned(publicReader.ReadPrefixedBytes());
				dsa.Y = Unsigned(publicReader.ReadPrefixedBytes());
				dsa.X = Unsigned(privateReader.ReadPrefixedBytes());
				material.KeyType = 2;
				material.DsaParameters = dsa;
			}
			else
			{
				throw new CodedException(271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
			}
		}

		/// <summary>
		/// The MAC of a version 2 PuTTY key file: HMAC-SHA1, keyed with the SHA-1 of
		/// "putty-private-key-file-mac-key" and the passphrase, over the algorithm, encryption,
		/// comment, public blob and unencrypted private blob, each length-prefixed.
		/// </summary>
		private static byte[] PuttyMac(string algorithm, string encryption, string comment, byte[] publicBlob, byte[] privateBlob, string passphrase)
		{
			PacketBuffer data = new PacketBuffer();
			data.WriteString(algorithm);
			data.WriteString(encryption);
			data.WriteString(comment);
			data.WriteBlock(publicBlob);
			data.WriteBlock(privateBlob);
			SecretKey hmac = CryptographyHelper.CreateKeyedHashAlgorithm("hmacsha1");
			CryptographyHelper.SetKeyedHashKey(hmac, CryptographyHelper.ComputeHashOfBytes("SHA1", StringUtil2.GetUtf8Bytes("putty-private-key-file-mac-key" + (passphrase ?? ""))));
			return hmac.ComputeHash(data.ToArray());
		}

		private static void AppendLines(StringBuilder text, byte[] data)
		{
			string base64 = Convert.ToBase64String(data);
			for (int index = 0; index < base64.Length; index += 64)
			{
				text.Append(base64, index, Math.Min(64, base64.Length - index)).Append("\r\n");
			}
		}

		/// <summary>The private key (RSA or DSA) in PEM as a version 2 PuTTY key file, AES-256-CBC encrypted when a password is given.</summary>
		public static string ConvertToPuttyKey(string pem, string password, string comment)
		{
			KeyMaterial material = new KeyMaterial();
			LoadKeyFromPem(material, pem);
			PacketBuffer publicPart = new PacketBuffer();
			PacketBuffer privatePart = new PacketBuffer();
			string algorithm;
			if (material.KeyType == 1)
			{
				RSAParameters rsa = material.RsaParameters;
				algorithm = "ssh-rsa";
				publicPart.WriteString(algorithm);
				publicPart.WriteBlock(Positive(rsa.Exponent));
				publicPart.WriteBlock(Positive(rsa.Modulus));
				privatePart.WriteBlock(Positive(rsa.D));
				privatePart.WriteBlock(Positive(rsa.P));
				privatePart.WriteBlock(Positive(rsa.Q));
				privatePart.WriteBlock(Positive(rsa.InverseQ));
			}
			else if (material.KeyType == 2)
			{
				DhPublicParameters dsa = material.DsaParameters;
				algorithm = "ssh-dss";
				publicPart.WriteString(algorithm);
				publicPart.WriteBlock(Positive(dsa.P));
				publicPart.WriteBlock(Positive(dsa.Q));
				publicPart.WriteBlock(Positive(dsa.G));
				publicPart.WriteBlock(Positive(dsa.Y));
				privatePart.WriteBlock(Positive(dsa.X));
			}
			else
			{
				throw new CodedException(288, "Only RSA and DSA keys can be written as PuTTY keys.");
			}
			comment = comment ?? "";
			string encryption = StringUtil2.IsNullOrEmpty(password) ? "none" : "aes256-cbc";
			byte[] publicBlob = publicPart.ToArray();
			byte[] privateBlob = privatePart.ToArray();
			if (encryption != "none" && privateBlob.Length % 16 != 0)
			{
				// Padded to the cipher block with bytes of the blob's SHA-1, as PuTTY does.
				byte[] hash = CryptographyHelper.ComputeHashOfBytes("SHA1", privateBlob);
				byte[] padded = new byte[privateBlob.Length + 16 - privateBlob.Length % 16];
				Array.Copy(privateBlob, 0, padded, 0, privateBlob.Length);
				Array.Copy(hash, 0, padded, privateBlob.Length, padded.Length - privateBlob.Length);
				privateBlob = padded;
			}
			byte[] mac = PuttyMac(algorithm, encryption, comment, publicBlob, privateBlob, encryption == "none" ? "" : password);
			byte[] storedPrivate = encryption == "none" ? privateBlob : PuttyCipher(privateBlob, password, true);
			StringBuilder text = new StringBuilder();
			text.Append("PuTTY-User-Key-File-2: ").Append(algorithm).Append("\r\n");
			text.Append("Encryption: ").Append(encryption).Append("\r\n");
			text.Append("Comment: ").Append(comment).Append("\r\n");
			text.Append("Public-Lines: ").Append((Convert.ToBase64String(publicBlob).Length + 63) / 64).Append("\r\n");
			AppendLines(text, publicBlob);
			text.Append("Private-Lines: ").Append((Convert.ToBase64String(storedPrivate).Length + 63) / 64).Append("\r\n");
			AppendLines(text, storedPrivate);
			text.Append("Private-MAC: ").Append(StringUtil2.ToLatin1String(StringUtil2.Encode(8, mac)).ToLower()).Append("\r\n");
			return text.ToString();
		}

		private static void AppendXmlElement(StringBuilder xml, string name, byte[] value)
		{
			if (value != null && value.Length != 0)
			{
				xml.Append("<" + name + ">").Append(Convert.ToBase64String(value)).Append("</" + name + ">");
			}
		}

		/// <summary>
		/// The certificate's key as an XML key value (RSAKeyValue or DSAKeyValue), with the private
		/// parts when withPrivateKey is set and the private key is at hand; "" for other keys.
		/// </summary>
		public static string ToXmlKeyValue(CertificateHolder certificate, bool withPrivateKey)
		{
			if (certificate == null)
			{
				return "";
			}
			KeyMaterial material = new KeyMaterial();
			try
			{
				LoadKeyFromPem(material, withPrivateKey ? certificate.GetStoreKeyData() : certificate.GetStoreDataText());
			}
			catch (Exception)
			{
				return "";
			}
			StringBuilder xml = new StringBuilder();
			if (material.KeyType == 1)
			{
				RSAParameters rsa = material.RsaParameters;
				// Values padded to whole octets of the key size, as .NET writes them.
				int length = rsa.Modulus.Length - rsa.Modulus.Length % 8 + (rsa.Modulus.Length % 8 >= 4 ? 8 : 0);
				xml.Append("<RSAKeyValue>");
				AppendXmlElement(xml, "Modulus", PadToLength(length, rsa.Modulus));
				AppendXmlElement(xml, "Exponent", rsa.Exponent);
				if (withPrivateKey)
				{
					AppendXmlElement(xml, "P", PadToLength(length / 2, rsa.P));
					AppendXmlElement(xml, "Q", PadToLength(length / 2, rsa.Q));
					AppendXmlElement(xml, "DP", PadToLength(length / 2, rsa.DP));
					AppendXmlElement(xml, "DQ", PadToLength(length / 2, rsa.DQ));
					AppendXmlElement(xml, "InverseQ", PadToLength(length / 2, rsa.InverseQ));
					AppendXmlElement(xml, "D", PadToLength(length, rsa.D));
				}
				xml.Append("</RSAKeyValue>");
			}
			else if (material.KeyType == 2)
			{
				DhPublicParameters dsa = material.DsaParameters;
				int length = (dsa.P.Length * 8 + 8) / 64 * 64 / 8;
				int subgroup = length * 8 < 2048 ? 20 : length * 8 < 3072 ? 28 : 32;
				xml.Append("<DSAKeyValue>");
				AppendXmlElement(xml, "P", PadToLength(length, dsa.P));
				AppendXmlElement(xml, "Q", PadToLength(subgroup, dsa.Q));
				AppendXmlElement(xml, "G", PadToLength(length, dsa.G));
				AppendXmlElement(xml, "Y", PadToLength(length, dsa.Y));
				if (withPrivateKey)
				{
					AppendXmlElement(xml, "X", PadToLength(subgroup, dsa.X));
				}
				xml.Append("</DSAKeyValue>");
			}
			return xml.ToString();
		}

		/// <summary>
		/// The private key as traditional PEM ("RSA PRIVATE KEY", "DSA PRIVATE KEY" or "EC PRIVATE
		/// KEY"), encrypted with DES-EDE3-CBC when a password is given.
		/// </summary>
		public static string ConvertPrivateKeyToPem(string pem, string password)
		{
			KeyMaterial material = new KeyMaterial();
			LoadKeyFromPem(material, pem);
			byte[] der;
			string label;
			switch (material.KeyType)
			{
				case 1:
					der = RsaKeyBytes(material.RsaParameters);
					label = "RSA PRIVATE KEY";
					break;
				case 2:
					der = DsaKeyBytes(material.DsaParameters);
					label = "DSA PRIVATE KEY";
					break;
				case 3:
					der = EcPrivateKeyBytes(material.EcParameters, true);
					label = "EC PRIVATE KEY";
					break;
				default:
					throw new CodedException(288, "The key has no traditional PEM form.");
			}
			if (StringUtil2.IsNullOrEmpty(password))
			{
				return Pem(der, label);
			}
			return EncryptedPem(der, label, password);
		}

		/// <summary>The private key as PKCS #8 PEM, "ENCRYPTED PRIVATE KEY" under PBES2 when a password is given.</summary>
		public static string EncodePrivateKeyPem(string pem, string password)
		{
			KeyMaterial material = new KeyMaterial();
			LoadKeyFromPem(material, pem);
			byte[] der = PrivateKeyInfoBytes(material);
			if (StringUtil2.IsNullOrEmpty(password))
			{
				return Pem(der, "PRIVATE KEY");
			}
			return Pem(EncryptPkcs8(der, password), "ENCRYPTED PRIVATE KEY");
		}

		/// <summary>
		/// The private key as an OpenSSH private key file. curveName ("Ed25519" or "Ed448") names
		/// the curve of an EdDSA key whose PEM does not.
		/// </summary>
		public static string ToOpenSshPrivateKey(string pem, string password, string curveName)
		{
			KeyMaterial material = new KeyMaterial();
			LoadKeyFromPem(material, pem);
			if (material.KeyType == 4 && StringUtil2.EqualsIgnoreCase(curveName, "Ed448"))
			{
				material.EdDsaParameters.curveId = 4;
			}
			KeyParameterBase key = CreateKeyFromParameters(material, null);
			return Pem(PemKeyStore.ExportOpenSshKey(key, password, ""), "OPENSSH PRIVATE KEY");
		}

		// ---- certificate requests ----

		private static string HexDump(byte[] data, string indent, int bytesPerLine, string lineBreak)
		{
			StringBuilder text = new StringBuilder();
			for (int index = 0; index < data.Length; index++)
			{
				if (index % bytesPerLine == 0)
				{
					text.Append(indent);
				}
				text.Append(data[index].ToString("x2")).Append(':');
				if ((index + 1) % bytesPerLine == 0 && index + 1 < data.Length)
				{
					text.Append(lineBreak);
				}
			}
			return text.Append(lineBreak).ToString();
		}

		private static string PublicKeyText(PublicKeyInfo info, string indent)
		{
			StringBuilder text = new StringBuilder();
			if (info.PublicKey is RsaPublicKey)
			{
				RsaPublicKey rsa = (RsaPublicKey)info.PublicKey;
				int exponent = new BigNumber2(1, rsa.PublicExponent.Content).IntValue();
				text.Append(indent + "Modulus:\n").Append(HexDump(rsa.Modulus.Content, indent + "    ", 16, "\n"));
				text.Append(indent + "Exponent: " + exponent + " (0x" + exponent.ToString("x") + ")\n");
			}
			else if (info.PublicKey is Asn1Primitive)
			{
				DssParameters domain = new DssParameters();
				domain.DecodeFrom(info.Algorithm.Parameters.GetEncodedBytes());
				text.Append(indent + "pub:\n").Append(HexDump(info.PublicKey.Content, indent + "    ", 16, "\n"));
				text.Append(indent + "P:\n").Append(HexDump(domain.Prime.Content, indent + "    ", 16, "\n"));
				text.Append(indent + "Q:\n").Append(HexDump(domain.SubPrime.Content, indent + "    ", 16, "\n"));
				text.Append(indent + "G:\n").Append(HexDump(domain.Generator.Content, indent + "    ", 16, "\n"));
			}
			else
			{
				text.Append(indent + "Data:\n").Append(HexDump(info.PublicKey.Content, indent + "    ", 16, "\n"));
			}
			return text.ToString();
		}

		/// <summary>
		/// Reads a PKCS #10 certificate request (a file name, PEM or DER text), checks its
		/// signature and returns its public key as a certificate holder carrying the request's
		/// subject, signature algorithm, version and requested extensions. description[0], when
		/// given, receives the request as readable text.
		/// </summary>
		public static CertificateHolder ParseCsr(string csr, string[] description)
		{
			if (File.Exists(csr))
			{
				try
				{
					csr = StringUtil2.ToLatin1String(ReadFileBytes(csr));
				}
				catch (Exception ex)
				{
					throw new CodedException(303, "Failed to open CSR file.(error: " + CodedException.GetMessage(ex) + ")");
				}
			}
			byte[] der = null;
			foreach (string label in new string[] { "NEW CERTIFICATE REQUEST", "CERTIFICATE REQUEST" })
			{
				string begin = "-----BEGIN " + label + "-----";
				string end = "-----END " + label + "-----";
				if (csr.Contains(begin))
				{
					int start = csr.IndexOf(begin) + begin.Length;
					int stop = csr.IndexOf(end);
					if (stop < start)
					{
						throw new CodedException(0, "Cannot find \"" + end + "\" in the CSR string.");
					}
					der = StringUtil2.Decode(1, StringUtil2.GetLatin1Bytes(csr.Substring(start, stop - start)));
					break;
				}
			}
			if (der == null)
			{
				der = StringUtil2.GetLatin1Bytes(csr);
			}
			byte[] requestInfo;
			int version;
			RdnSequence subject = new RdnSequence();
			PublicKeyInfo publicKeyInfo = new PublicKeyInfo();
			byte[] attributes = AuthenticatorSettings.EmptyBytes;
			string signatureOid;
			byte[] signature;
			try
			{
				Asn1Writer request = new Asn1Writer(der);
				request.TruncateToElement();
				requestInfo = request.ReadPrimitiveBytes();
				signatureOid = new Asn1Writer(request.ReadContentBytes()).ReadOidString();
				signature = request.ReadBitString();
				Asn1Writer info = new Asn1Writer(requestInfo);
				info.TruncateToElement();
				version = new Asn1Writer(info.ReadPrimitiveBytes()).ReadInteger();
				subject.DecodeFrom(info.ReadPrimitiveBytes());
				publicKeyInfo.DecodeFrom(info.ReadPrimitiveBytes());
				if (info.HasMoreData())
				{
					attributes = info.ReadContentBytes();
				}
			}
			catch (Exception ex)
			{
				throw new CodedException(0, "Failed to parse CSR ASN.1 data.(error: " + CodedException.GetMessage(ex) + ")");
			}
			try
			{
				object key = GetPublicParameters(publicKeyInfo);
				byte[] value = StringUtil2.CopyRange(signature, 1, signature.Length - 1);
				if (key is DhPublicParameters)
				{
					value = SignatureValues(value, ((DhPublicParameters)key).Q.Length);
				}
				else if (key is DsaPublicKey && ((DsaPublicKey)key).publicKeyBytes == null)
				{
					value = SignatureValues(value, ((DsaPublicKey)key).publicX.Length);
				}
				if (!CryptographyHelper.VerifyData(key, value, requestInfo, SignatureHashName(signatureOid)))
				{
					throw new Exception("Verify Failed.");
				}
			}
			catch (Exception ex)
			{
				throw new CodedException(0, "Failed to verify CSR signature.(error: " + CodedException.GetMessage(ex) + ")");
			}
			// The extensionRequest attribute (1.2.840.113549.1.9.14) holds a SET with the extensions.
			ObjectList extensions = new ObjectList();
			Asn1Writer attributeReader = new Asn1Writer(attributes);
			while (attributeReader.HasMoreData())
			{
				Asn1Writer attribute = attributeReader.ReadChild();
				if (attribute.ReadOidString().Equals("1.2.840.113549.1.9.14"))
				{
					Extensions requested = new Extensions();
					requested.DecodeFrom(attribute.ReadContentBytes());
					extensions = ToExtensionList(requested);
				}
			}
			CertificateHolder certificate = new CertificateHolder(StringUtil2.GetLatin1Bytes(PublicKeyPem(publicKeyInfo)));
			DocumentInfo entry = certificate.GetEntry();
			entry.SetTimestamp("V" + (version + 1));
			entry.SetOwner(SignatureAlgorithmName(signatureOid));
			entry.SetReference(FormatDistinguishedName(subject));
			entry.SetLabel(FormatNameAttributes(subject, true));
			entry.SetDetails(extensions);
			if (description != null && description.Length != 0)
			{
				description[0] = "Certificate Request:\n    Data:\n        Version: " + version + " (0x" + version.ToString("x") + ")\n        Subject: " + certificate.GetSubjectName() + "\n        Subject Public Key Info:\n            Public Key Algorithm: " + certificate.GetKeyAlgorithmName() + " (" + publicKeyInfo.Algorithm.AlgorithmOid.Value + ")\n                Public-Key: (" + GetPublicKeyBits(publicKeyInfo) + " bit)\n" + PublicKeyText(publicKeyInfo, "                ") + "        Attributes:\n" + HexDump(attributes, "            ", 16, "\n") + "    Signature Algorithm: " + certificate.GetSignatureAlgorithm() + " (" + signatureOid + ")\n" + HexDump(signature, "         ", 16, "\n");
			}
			return certificate;
		}
	}
}
