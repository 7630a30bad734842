using System;
using System.Collections;

using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;

using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
	internal sealed class PemKeyHelper
	{
		public const int StoreUser = 0;

		public const int StoreMachine = 1;

		public const int StorePfxFile = 2;

		public const int StorePfxBlob = 3;

		public const int StoreJksFile = 4;

		public const int StoreJksBlob = 5;

		public const int StorePemKeyFile = 6;

		public const int StorePemKeyBlob = 7;

		public const int StorePublicKeyFile = 8;

		public const int StorePublicKeyBlob = 9;

		public const int StoreSshPublicKeyBlob = 10;

		public const int StoreP7bFile = 11;

		public const int StoreP7bBlob = 12;

		public const int StoreSshPublicKeyFile = 13;

		public const int StorePpkFile = 14;

		public const int StorePpkBlob = 15;

		public const int StoreXmlFile = 16;

		public const int StoreXmlBlob = 17;

		public const int StoreJwkFile = 18;

		public const int KeyTypeUnknown = -1;

		public const int KeyTypeNone = 0;

		public const int KeyTypeRsa = 1;

		public const int KeyTypeDsa = 2;

		public const int KeyTypeEc = 3;

		public const int KeyTypeAny = 255;

		public const int FlagClear = 0;

		public const int FlagSet = 1;

		public static int[] KeyUsageBits;

		public static string[] KeyUsageNames = new string[]
		{
			"Digital Signatures",
			"Key Authentication",
			"Key Encryption",
			"Data Encryption",
			"Key Agreement",
			"Certificate Signing",
			"Key Signing",
			"Encryption Only"
		};

		public const int PemGroupAll = 0;

		public const int PemGroupBeginLine = 1;

		public const int PemGroupDashes = 2;

		public const int PemGroupLabel = 3;

		public const int PemGroupKeyLabel = 4;

		public const int PemGroupKeyKind = 5;

		public const int PemGroupAlgorithm = 6;

		public const int PemGroupVisibility = 7;

		public const int PemGroupHeaders = 8;

		public const int PemGroupBody = 9;

		public const int PemGroupEndLine = 10;

		public const string LineBreakPattern = "(?:\\r\\n|\\r|\\n)";

		public const string OptionalLineBreaksPattern = "(?:[\\r\\n|\\r|\\n]*)";

		public const string LineBreaksPattern = "(?:[\\r\\n|\\r|\\n]+)";

		public const string BlankPattern = "[ \\t]";

		public const string Base64Pattern = "[a-zA-Z0-9+/]+={0,2}";

		public static string PemBlockPattern = "((-{4,5})[ \\t]?BEGIN ((((?:(.+) )?(PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\" + 2.ToString() + ")(?:[\\r\\n|\\r|\\n]*)((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:[\\r\\n|\\r|\\n]*)((?:[a-zA-Z0-9+/]+={0,2}(?:[\\r\\n|\\r|\\n]+))+)(\\" + 2.ToString() + "[ \\t]?END \\" + 3.ToString() + "[ \\t]?\\" + 2.ToString() + ")(?:[\\r\\n|\\r|\\n]*)";

		public static string HeaderFieldPattern = "([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)";

		public static string SshPublicKeyPattern = "((ssh-(rsa|dsa|dss))|(ecdsa-sha2-nistp(256|384|521))) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";

		public static string PuttyKeyPattern = "PuTTY-User-Key-File-(1|2):[ \\t]*ssh-(rsa|dss)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Encryption:[ \\t]*(aes256-cbc|none)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Comment:[ \\t]*(.*)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Public-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-MAC:[ \\t]*([a-zA-Z0-9]+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)";

		public const int PpkGroupVersion = 1;

		public const int PpkGroupAlgorithm = 2;

		public const int PpkGroupEncryption = 3;

		public const int PpkGroupComment = 4;

		public const int PpkGroupPublicLines = 5;

		public const int PpkGroupPublicKey = 6;

		public const int PpkGroupPrivateLines = 7;

		public const int PpkGroupPrivateKey = 8;

		public const int PpkGroupMac = 9;

		public static RegexPattern PemBlockRegex = new RegexPattern(PemKeyHelper.PemBlockPattern, 6);

		public static RegexPattern HeaderFieldRegex = new RegexPattern(PemKeyHelper.HeaderFieldPattern, 6);

		public static RegexPattern SshPublicKeyRegex = new RegexPattern(PemKeyHelper.SshPublicKeyPattern, 6);

		public static RegexPattern PuttyKeyRegex = new RegexPattern(PemKeyHelper.PuttyKeyPattern, 6);

		protected internal static AttributeMap OidNameMap = new AttributeMap();

		public static int CertificateCounter;

		public const string CaBundlePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";

		static PemKeyHelper()
		{
			int[] bits = new int[8];
			bits[0] = 128;
			bits[1] = 64;
			bits[2] = 32;
			bits[3] = 16;
			bits[4] = 8;
			bits[5] = 4;
			bits[6] = 2;
			bits[7] = 1;
			PemKeyHelper.KeyUsageBits = bits;
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "1.2.840.113549.1.9.1", "E");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.3", "CN");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.6", "C");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.7", "L");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.8", "S");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.9", "STREET");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.10", "O");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.11", "OU");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.12", "T");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.17", "PostalCode");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.4", "SN");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.42", "G");
			PlatformUtils.SetEntry(PemKeyHelper.OidNameMap, "2.5.4.43", "I");
		}

		public static DateTime ParseAsn1Time(int tag, string text)
		{
			DateTime result;
			if (tag == 24)
			{
				string[] formats = new string[]
				{
					"yyyyMMddHH",
					"yyyyMMddHHmm",
					"yyyyMMddHHmmss",
					"yyyyMMddHHmmss.fff",
					"yyyyMMddHHZ",
					"yyyyMMddHHmmZ",
					"yyyyMMddHHmmssZ",
					"yyyyMMddHHmmss.ffZ",
					"yyyyMMddHHmmss.fffZ"
				};
				result = DateTimeValue.ParseDateWithFormats(text, formats, true);
			}
			else
			{
				if (TextEncoder.ParseInt(StringHelper.Substring(text, 0, 2)) < 50)
				{
					text = "20" + text;
				}
				result = DateTimeValue.ParseDate(text);
			}
			return result;
		}

		public static string LookupOidName(string oid)
		{
			return (string)PlatformUtils.GetEntry(PemKeyHelper.OidNameMap, oid);
		}

		public static RdnSequence2 ParseDistinguishedName(string dn)
		{
			RdnSequence2 sequence = new RdnSequence2();
			TextBuilder2 name = new TextBuilder2();
			TextBuilder2 value = new TextBuilder2();
			bool readingName = true;
			bool quoted = false;
			bool complete = false;
			for (int i = 0; i < dn.Length; i++)
			{
				char c = dn[i];
				if (readingName)
				{
					if (c == '=')
					{
						readingName = false;
					}
					else if (c != ' ')
					{
						name.Append(c);
					}
				}
				else
				{
					if (quoted)
					{
						if (c == '"')
						{
							quoted = false;
						}
						else
						{
							value.Append(c);
						}
					}
					else if (c == '"')
					{
						quoted = true;
					}
					else if (c == ',')
					{
						readingName = true;
						complete = true;
					}
					else
					{
						value.Append(c);
					}
					if (i == dn.Length - 1)
					{
						complete = true;
					}
					if (complete)
					{
						AttributeTypeValue attribute = new AttributeTypeValue();
						string oid = PemKeyHelper.FindOidForName(name.ToString());
						attribute.AttributeType.Value = oid;
						attribute.AttributeValue.Tag = PemKeyHelper.GetStringTag(oid);
						attribute.AttributeValue.Data = TextEncoder.GetUtf8Bytes(value.ToString());
						RdnSet rdn = new RdnSet();
						rdn.Add(attribute);
						sequence.Add(rdn);
						complete = false;
						name = new TextBuilder2();
						value = new TextBuilder2();
					}
				}
			}
			return sequence;
		}

		public static string FormatDistinguishedName(RdnSequence2 sequence)
		{
			ObjectList3 rdns = sequence.Items;
			string text = "";
			for (int i = 0; i < rdns.Size(); i++)
			{
				ObjectList3 attributes = ((RdnSet)rdns.Get(i)).Items;
				for (int j = 0; j < attributes.Size(); j++)
				{
					AttributeTypeValue attribute = (AttributeTypeValue)attributes.Get(j);
					string name = attribute.AttributeType.Value;
					string value = "";
					if (attribute.AttributeValue.Tag == 30)
					{
						value = TextEncoder.GetString(attribute.AttributeValue.Data, "UTF-16BE");
					}
					else
					{
						value = TextEncoder.GetUtf8String(attribute.AttributeValue.Data);
					}
					if (value.IndexOf(",") >= 0)
					{
						value = "\"" + value + "\"";
					}
					if (PemKeyHelper.LookupOidName(name) != null)
					{
						name = PemKeyHelper.LookupOidName(name);
					}
					text = text + ((text.Length > 0) ? ", " : "") + name + "=" + value;
				}
			}
			return text;
		}

		private static string FindOidForName(string name)
		{
			IEnumerator enumerator = PlatformUtils.GetDictionaryEnumerator(PemKeyHelper.OidNameMap);
			while (enumerator.MoveNext())
			{
				string oid = (string)enumerator.Current;
				string shortName = (string)PlatformUtils.GetEntry(PemKeyHelper.OidNameMap, oid);
				if (name.Equals(shortName))
				{
					return oid;
				}
			}
			return name;
		}

		private static int GetStringTag(string oid)
		{
			int result;
			if (oid.Equals("1.2.840.113549.1.9.1") || oid.Equals("0.9.2342.19200300.100.1.25") || oid.Equals("0.9.2342.19200300.100.1.3") || oid.Equals("1.2.840.113549.1.9.2"))
			{
				result = 22;
			}
			else
			{
				result = 19;
			}
			return result;
		}

		public static string FormatAsn1Time(DateTime time)
		{
			string utcTime = time.ToString("yyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			string generalizedTime = time.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			string result;
			if (time.Year >= 2050)
			{
				result = generalizedTime;
			}
			else
			{
				result = utcTime;
			}
			return result;
		}

		public static object ExtractRsaKey(Certificate2 certificate)
		{
			ICompositeSource privateKey = (ICompositeSource)certificate.GetPrivateKey();
			RsaKey publicKey = (RsaKey)certificate.GetPublicKey();
			if (certificate.GetStoreKeyLabel().Length <= 0)
			{
				publicKey = null;
			}
			if (!certificate.HasStoredEntry())
			{
				privateKey = null;
			}
			return PemKeyHelper.BuildRsaParameters(privateKey, publicKey);
		}

		public static object BuildRsaParameters(ICompositeSource privateKey, RsaKey publicKey)
		{
			object result;
			if (privateKey == null && publicKey == null)
			{
				result = null;
			}
			else
			{
				RSAParameters parameters = default(RSAParameters);
				if (publicKey != null)
				{
					parameters.Modulus = PemKeyHelper.ToBytes(publicKey.GetModulus());
					parameters.Exponent = PemKeyHelper.ToBytes(publicKey.GetExponent());
				}
				if (privateKey != null)
				{
					parameters.Modulus = PemKeyHelper.ToBytes(privateKey.GetModulus());
					parameters.D = PemKeyHelper.ToBytes(privateKey.ResolveCompound());
					if (privateKey is RsaPrivateCrtKeyStructure)
					{
						RsaPrivateCrtKeyStructure crtKey = (RsaPrivateCrtKeyStructure)privateKey;
						parameters.Exponent = PemKeyHelper.ToBytes(crtKey.GetPublicExponent());
						parameters.P = PemKeyHelper.ToBytes(crtKey.GetPrime1());
						parameters.Q = PemKeyHelper.ToBytes(crtKey.GetPrime2());
						parameters.DP = PemKeyHelper.ToBytes(crtKey.GetExponent1());
						parameters.DQ = PemKeyHelper.ToBytes(crtKey.GetExponent2());
						parameters.InverseQ = PemKeyHelper.ToBytes(crtKey.GetCoefficient());
					}
				}
				result = parameters;
			}
			return result;
		}

		public static object ExtractDsaKey(Certificate2 certificate)
		{
			DsaPrivateKeyStructure privateKey = (DsaPrivateKeyStructure)certificate.GetPrivateKey();
			IRecordSource publicKey = (IRecordSource)certificate.GetPublicKey();
			if (certificate.GetStoreKeyLabel().Length <= 0)
			{
				publicKey = null;
			}
			if (!certificate.HasStoredEntry())
			{
				privateKey = null;
			}
			return PemKeyHelper.BuildDsaParameters(privateKey, publicKey);
		}

		public static object BuildDsaParameters(DsaPrivateKeyStructure privateKey, IRecordSource publicKey)
		{
			object result;
			if (privateKey == null && publicKey == null)
			{
				result = null;
			}
			else
			{
				DsaParameters parameters = new DsaParameters();
				IQueryFactory domain = null;
				if (publicKey != null)
				{
					parameters.Y = PemKeyHelper.ToBytes(publicKey.BuildRecordSet());
					domain = publicKey.GetParams();
				}
				if (privateKey != null)
				{
					parameters.X = PemKeyHelper.ToBytes(privateKey.GetX());
					domain = privateKey.GetParams();
				}
				if (domain != null)
				{
					parameters.P = PemKeyHelper.ToBytes(domain.BuildSelect());
					parameters.G = PemKeyHelper.ToBytes(domain.BuildUpdate());
					parameters.Q = PemKeyHelper.ToBytes(domain.BuildInsert());
				}
				result = parameters;
			}
			return result;
		}

		public static object ExtractEcKey(Certificate2 certificate)
		{
			EcPrivateKey privateKey = (EcPrivateKey)certificate.GetPrivateKey();
			CurveInfo publicKey = (CurveInfo)certificate.GetPublicKey();
			if (certificate.GetStoreKeyLabel().Length <= 0)
			{
				publicKey = null;
			}
			if (!certificate.HasStoredEntry())
			{
				privateKey = null;
			}
			return PemKeyHelper.BuildEcParameters(privateKey, publicKey);
		}

		public static object BuildEcParameters(EcPrivateKey privateKey, CurveInfo publicKey)
		{
			object result;
			if (privateKey == null)
			{
				result = null;
			}
			else
			{
				result = null;
			}
			return result;
		}

		public static void NormalizeDsaParameters(ref DsaParameters parameters)
		{
			int keyBits = (parameters.P.Length * 8 + 8) / 64 * 64;
			parameters.Y = PemKeyHelper.PadToLength(keyBits / 8, parameters.Y);
			parameters.G = PemKeyHelper.PadToLength(keyBits / 8, parameters.G);
			parameters.P = PemKeyHelper.PadToLength(keyBits / 8, parameters.P);
			int subgroupBits;
			if (keyBits < 2048)
			{
				subgroupBits = 160;
			}
			else if (keyBits < 3072)
			{
				subgroupBits = 224;
			}
			else
			{
				subgroupBits = 256;
			}
			parameters.Q = PemKeyHelper.PadToLength(subgroupBits / 8, parameters.Q);
			parameters.X = PemKeyHelper.PadToLength(subgroupBits / 8, parameters.X);
		}

		public static void NormalizeRsaParameters(ref RSAParameters parameters)
		{
			if (parameters.Modulus != null)
			{
				int keyBits = (parameters.Modulus.Length - parameters.Modulus.Length % 8 + ((parameters.Modulus.Length % 8 >= 4) ? 8 : 0)) * 8;
				parameters.Modulus = PemKeyHelper.PadToLength(keyBits / 8, parameters.Modulus);
				parameters.D = PemKeyHelper.PadToLength(keyBits / 8, parameters.D);
				parameters.P = PemKeyHelper.PadToLength(keyBits / 16, parameters.P);
				parameters.Q = PemKeyHelper.PadToLength(keyBits / 16, parameters.Q);
				parameters.DQ = PemKeyHelper.PadToLength(keyBits / 16, parameters.DQ);
				parameters.InverseQ = PemKeyHelper.PadToLength(keyBits / 16, parameters.InverseQ);
				parameters.DP = PemKeyHelper.PadToLength(keyBits / 16, parameters.DP);
			}
		}

		public static byte[] PadToLength(int length, byte[] data)
		{
			byte[] result;
			if (data == null)
			{
				result = null;
			}
			else
			{
				int difference = length - data.Length;
				if (difference != 0)
				{
					byte[] padded = new byte[data.Length + difference];
					if (difference > 0)
					{
						ArrayUtil.Copy(data, 0, padded, difference, data.Length);
					}
					else
					{
						ArrayUtil.Copy(data, -difference, padded, 0, padded.Length);
					}
					result = padded;
				}
				else
				{
					result = data;
				}
			}
			return result;
		}

		public static string ExportKeyXml(Certificate2 certificate, bool includePrivate)
		{
			string result;
			if (certificate == null)
			{
				result = "";
			}
			else if (certificate.GetKeyType() == 1)
			{
				object parameters = PemKeyHelper.ExtractRsaKey(certificate);
				if (parameters == null)
				{
					result = "";
				}
				else
				{
					result = PemKeyHelper.RsaToXml((RSAParameters)parameters, includePrivate);
				}
			}
			else if (certificate.GetKeyType() == 2)
			{
				object parameters = PemKeyHelper.ExtractDsaKey(certificate);
				if (parameters == null)
				{
					result = "";
				}
				else
				{
					result = PemKeyHelper.DsaToXml((DsaParameters)parameters, includePrivate);
				}
			}
			else
			{
				result = "";
			}
			return result;
		}

		public static string RsaToXml(RSAParameters parameters, bool includePrivate)
		{
			TextBuilder2 builder = new TextBuilder2();
			PemKeyHelper.NormalizeRsaParameters(ref parameters);
			builder.Append("<RSAKeyValue>");
			PemKeyHelper.AppendXmlElement(builder, "Modulus", parameters.Modulus);
			PemKeyHelper.AppendXmlElement(builder, "Exponent", parameters.Exponent);
			if (includePrivate)
			{
				PemKeyHelper.AppendXmlElement(builder, "P", parameters.P);
				PemKeyHelper.AppendXmlElement(builder, "Q", parameters.Q);
				PemKeyHelper.AppendXmlElement(builder, "DP", parameters.DP);
				PemKeyHelper.AppendXmlElement(builder, "DQ", parameters.DQ);
				PemKeyHelper.AppendXmlElement(builder, "InverseQ", parameters.InverseQ);
				PemKeyHelper.AppendXmlElement(builder, "D", parameters.D);
			}
			builder.Append("</RSAKeyValue>");
			return builder.ToString();
		}

		public static string DsaToXml(DsaParameters parameters, bool includePrivate)
		{
			PemKeyHelper.NormalizeDsaParameters(ref parameters);
			TextBuilder2 builder = new TextBuilder2();
			builder.Append("<DSAKeyValue>");
			PemKeyHelper.AppendXmlElement(builder, "P", parameters.P);
			PemKeyHelper.AppendXmlElement(builder, "Q", parameters.Q);
			PemKeyHelper.AppendXmlElement(builder, "G", parameters.G);
			PemKeyHelper.AppendXmlElement(builder, "Y", parameters.Y);
			PemKeyHelper.AppendXmlElement(builder, "J", parameters.J);
			if (includePrivate)
			{
				PemKeyHelper.AppendXmlElement(builder, "X", parameters.X);
			}
			builder.Append("</DSAKeyValue>");
			return builder.ToString();
		}

		private static void AppendXmlElement(TextBuilder2 builder, string name, byte[] value)
		{
			if (value != null && value.Length != 0)
			{
				builder.Append("<" + name + ">");
				builder.Append(TextEncoder.ToLatin1String(TextEncoder.EncodeBase64(value, false)));
				builder.Append("</" + name + ">");
			}
		}

		private static byte[] ToBytes(BigNumber number)
		{
			byte[] result;
			if (number == null)
			{
				result = null;
			}
			else
			{
				result = number.ToByteArray();
			}
			return result;
		}

		public static byte[] ReadFileBytes(string path)
		{
			FileReader reader = null;
			byte[] buffer;
			int read;
			int offset;
			try
			{
				reader = new FileReader(path);
			}
			catch (IOException)
			{
				string message = "Could not open file (" + path + ").";
				throw new MailException(303, message);
			}
			FileLocator file = new FileLocator(path);
			buffer = new byte[(int)file.Length];
			read = 0;
			offset = 0;
			try
			{
				while ((read = reader.Read(buffer, offset, buffer.Length - offset)) > 0 && offset < buffer.Length)
				{
					offset = offset + read;
				}
			}
			catch (IOException)
			{
				throw new MailException(305, "Could not read file contents (" + path + ").");
			}
			finally
			{
				try
				{
					reader.Close();
				}
				catch (IOException)
				{
				}
			}
			if (offset < buffer.Length)
			{
				string message = "Could not read file contents: reached unexpected EOF (" + path + ").";
				throw new MailException(305, message);
			}
			return buffer;
		}

		public static string DecryptToHex(string hashName, byte[] data)
		{
			string result;
			if (data == null || data.Length == 0)
			{
				result = "";
			}
			else
			{
				byte[] hash = ArchiveConstants.EmptyBytes;
				try
				{
					hash = DigestBase.CreateByName(hashName).ComputeHash(data);
				}
				catch (Exception)
				{
				}
				result = TextEncoder.GetUtf8String(TextEncoder.Encode(8, hash, 0, hash.Length));
			}
			return result;
		}

		protected internal static byte[] MaybeDecodePem(byte[] data)
		{
			RegexMatchCursor match = PemKeyHelper.PemBlockRegex.Matches(TextEncoder.ToLatin1String(data));
			byte[] result;
			if (!match.HasAnyMatch())
			{
				result = data;
			}
			else
			{
				result = PemKeyHelper.EnsureSignPadding(TextEncoder.GetLatin1Bytes(match.GetGroupValue(9)));
			}
			return result;
		}

		public static byte[] EnsureSignPadding(byte[] data)
		{
			if (!TextEncoder.IsPadded(data))
			{
				data = TextEncoder.Pad(1, data);
			}
			return data;
		}

		public static byte[] DecryptPemBody(byte[] data, string password, string algorithm, byte[] iv, bool deriveIv)
		{
			return PemKeyHelper.DecryptPemBody(data, password, algorithm, iv, deriveIv, null, 0, null);
		}

		public static byte[] DecryptPemBody(byte[] data, string password, string algorithm, byte[] iv, bool deriveIv, string hashName, int iterations, byte[] explicitIv)
		{
			if (algorithm != null && !StringHelper.EqualsIgnoreCase(algorithm, "none"))
			{
				SymmetricCipher2 cipher = null;
				byte[] key = null;
				byte[] derivedIv = null;
				string cipherName = "";
				int keyLength = 0;
				if (algorithm.Equals("DES-EDE3-CBC") || algorithm.Equals("3des-cbc") || algorithm.Equals("DES-EDE3-CFB"))
				{
					cipherName = "3des";
					keyLength = 24;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "AES-128-CBC"))
				{
					cipherName = "aes";
					keyLength = 16;
				}
				else
				{
					string message = "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".";
					throw new MailException(271, message);
				}
				key = new byte[keyLength];
				if (deriveIv)
				{
					derivedIv = new byte[8];
				}
				try
				{
					cipher = CryptoHelper.CreateSymmetricAlgorithm(cipherName);
				}
				catch (Exception ex)
				{
					throw new MailException(271, MailException.GetMessage(ex));
				}
				CryptoHelper.SetBlockMode(cipher, (ReportKind)(algorithm.EndsWith("CFB") ? 4 : 1));
				CryptoHelper.SetPadding(cipher, ResultState.Pending);
				try
				{
					Pbkdf1Deriver deriver = new Pbkdf1Deriver();
					if (hashName != null)
					{
						deriver.SetHashName(hashName);
					}
					deriver.SetPassword(password);
					if (iv != null && iv.Length > 8)
					{
						deriver.SetSalt(TextEncoder.CopyRange(iv, 0, 8));
					}
					else
					{
						deriver.SetSalt(iv);
					}
					deriver.DeriveInto(iterations, key, null, deriveIv);
					byte[] cipherIv = deriveIv ? derivedIv : iv;
					if (explicitIv != null && explicitIv.Length != 0)
					{
						cipherIv = explicitIv;
					}
					data = cipher.CreateDecryptor(key, cipherIv).ProcessBlock(data, 0, data.Length);
				}
				catch (Exception ex)
				{
					string message = "Cannot open certificate store: could not decrypt data (" + MailException.GetMessage(ex) + ").";
					throw new MailException(271, message);
				}
			}
			return data;
		}

		public static byte[] EncryptPemBody(byte[] data, string password, byte[] iv)
		{
			return PemKeyHelper.EncryptPemBodyWithOptions(data, password, "", iv, null, 0, null);
		}

		public static byte[] EncryptPemBodyWithOptions(byte[] data, string password, string algorithm, byte[] iv, string hashName, int iterations, byte[] explicitIv)
		{
			SymmetricCipher2 cipher = null;
			byte[] key = null;
			byte[] cipherIv = null;
			string cipherName = "";
			int keyLength = 0;
			if (TextEncoder.IsNullOrEmpty(algorithm) || algorithm.Equals("DES-EDE3-CBC") || algorithm.Equals("3des-cbc") || algorithm.Equals("DES-EDE3-CFB"))
			{
				cipherName = "3des";
				keyLength = 24;
			}
			else if (StringHelper.EqualsIgnoreCase(algorithm, "AES-128-CBC"))
			{
				cipherName = "aes";
				keyLength = 16;
			}
			else
			{
				string message = "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".";
				throw new MailException(271, message);
			}
			key = new byte[keyLength];
			try
			{
				cipher = CryptoHelper.CreateSymmetricAlgorithm(cipherName);
			}
			catch (Exception ex)
			{
				throw new MailException(271, MailException.GetMessage(ex));
			}
			CryptoHelper.SetBlockMode(cipher, (ReportKind)(algorithm.EndsWith("CFB") ? 4 : 1));
			CryptoHelper.SetPadding(cipher, ResultState.Ready);
			try
			{
				Pbkdf1Deriver deriver = new Pbkdf1Deriver();
				if (hashName != null)
				{
					deriver.SetHashName(hashName);
				}
				deriver.SetPassword(password);
				if (iv != null && iv.Length > 8)
				{
					deriver.SetSalt(TextEncoder.CopyRange(iv, 0, 8));
				}
				else
				{
					deriver.SetSalt(iv);
				}
				deriver.DeriveInto(iterations, key, null, false);
				cipherIv = iv;
				if (explicitIv != null && explicitIv.Length != 0)
				{
					cipherIv = explicitIv;
				}
				data = cipher.CreateEncryptor(key, cipherIv).ProcessBlock(data, 0, data.Length);
			}
			catch (Exception ex)
			{
				string message = "Could not encrypt data (" + MailException.GetMessage(ex) + ").";
				throw new MailException(271, message);
			}
			return data;
		}

		public static byte[] EncryptPrivateKeyPem(byte[] data, string label, string password)
		{
			byte[] iv = CryptoHelper.GenerateRandomBytes(8);
			byte[] encrypted = PemKeyHelper.EncryptPemBody(data, password, iv);
			string headers = "Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC," + TextEncoder.ToLatin1String(TextEncoder.Encode(8, iv, true)) + "\r\n\r\n";
			return TextEncoder.EncodePemWithHeaders(encrypted, label, 5, 64, headers);
		}

		public static byte[] DecryptPkcs8Body(byte[] data, string password, string algorithm)
		{
			if (algorithm != null && !StringHelper.EqualsIgnoreCase(algorithm, "none"))
			{
				algorithm = algorithm.ToLower();
				SymmetricCipher2 cipher = null;
				if (algorithm.Equals("aes256-cbc"))
				{
					try
					{
						cipher = CryptoHelper.CreateSymmetricAlgorithm("aes");
					}
					catch (Exception ex)
					{
						throw new MailException(271, MailException.GetMessage(ex));
					}
					CryptoHelper.SetBlockMode(cipher, ReportKind.Summary);
					try
					{
						byte[] passwordBytes = TextEncoder.GetUtf8Bytes(password);
						byte[] key = new byte[32];
						Sha1Digest3 digest = new Sha1Digest3();
						digest.Transform(new byte[4], 0, 4, key, 0);
						digest.ProcessBlock(passwordBytes, 0, passwordBytes.Length);
						PlatformUtils.CopyBytes(CryptoHelper.GetHashResult(digest), 0, key, 0, 20);
						digest.Reset();
						digest.Transform(new byte[]
						{
							0,
							0,
							0,
							1
						}, 0, 4, key, 20);
						digest.ProcessBlock(passwordBytes, 0, passwordBytes.Length);
						PlatformUtils.CopyBytes(CryptoHelper.GetHashResult(digest), 0, key, 20, 12);
						data = cipher.CreateDecryptor(key, new byte[16]).ProcessBlock(data, 0, data.Length);
					}
					catch (Exception ex)
					{
						string message = "Cannot open certificate store: could not decrypt data (" + MailException.GetMessage(ex) + ").";
						throw new MailException(271, message);
					}
				}
				else
				{
					string message = "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".";
					throw new MailException(271, message);
				}
			}
			return data;
		}

		private static OptionalTaggedSequence BuildRsaPrivateKeyInfo(RSAParameters parameters)
		{
			RsaPrivateKey key = new RsaPrivateKey();
			key.Version.Number = 0;
			key.Modulus.Data = PemKeyHelper.EnsurePositive(parameters.Modulus);
			key.PublicExponent.Data = PemKeyHelper.EnsurePositive(parameters.Exponent);
			key.PrivateExponent.Data = PemKeyHelper.EnsurePositive(parameters.D);
			key.Prime1.Data = PemKeyHelper.EnsurePositive(parameters.P);
			key.Prime2.Data = PemKeyHelper.EnsurePositive(parameters.Q);
			key.Exponent1.Data = PemKeyHelper.EnsurePositive(parameters.DP);
			key.Exponent2.Data = PemKeyHelper.EnsurePositive(parameters.DQ);
			key.Coefficient.Data = PemKeyHelper.EnsurePositive(parameters.InverseQ);
			key.OtherPrimeInfos.IsPresent = false;
			return new OptionalTaggedSequence
			{
				Version =
				{
					Number = 0
				},
				Algorithm =
				{
					Oid =
					{
						Value = "1.2.840.113549.1.1.1"
					}
				},
				Name =
				{
					Data = key.Encode()
				},
				Attributes =
				{
					IsPresent = true
				}
			};
		}

		private static OptionalTaggedSequence BuildDsaPrivateKeyInfo(DsaParameters parameters)
		{
			IntegerTriple domain = new IntegerTriple();
			domain.Third.Data = PemKeyHelper.EnsurePositive(parameters.G);
			domain.First.Data = PemKeyHelper.EnsurePositive(parameters.P);
			domain.Second.Data = PemKeyHelper.EnsurePositive(parameters.Q);
			IntegerMarker privateValue = new IntegerMarker();
			privateValue.Data = PemKeyHelper.EnsurePositive(parameters.X);
			return new OptionalTaggedSequence
			{
				Version =
				{
					Number = 0
				},
				Algorithm =
				{
					Oid =
					{
						Value = "1.2.840.10040.4.1"
					},
					Parameters = domain
				},
				Name =
				{
					Data = privateValue.Encode()
				},
				Attributes =
				{
					IsPresent = true
				}
			};
		}

		public static byte[] CreatePkcs12Bytes(string subject, int serialNumber, string password, int startOffsetDays, int validDays, Certificate2 issuer, CertificateInfo issuerInfo, ObjectList3 extensions, int keySize, string signatureHash)
		{
			string keyAlgorithm = "1.2.840.113549.1.1.1";
			if (issuer != null && issuer.GetKeyAlgorithm().Equals("X957_DSA"))
			{
				keyAlgorithm = "1.2.840.10040.4.1";
			}
			else if (issuerInfo != null && issuerInfo.GetAlgorithm().Equals("X957_DSA"))
			{
				keyAlgorithm = "1.2.840.10040.4.1";
			}
			object keyParameters = null;
			OptionalTaggedSequence privateKeyInfo = null;
			if (keyAlgorithm.Equals("1.2.840.113549.1.1.1"))
			{
				RsaCipher2 rsa = new RsaCipher2();
				rsa.KeySize = keySize;
				RSAParameters parameters = rsa.ExportKeyParameters(true);
				privateKeyInfo = PemKeyHelper.BuildRsaPrivateKeyInfo(parameters);
				keyParameters = parameters;
			}
			else if (keyAlgorithm.Equals("1.2.840.10040.4.1"))
			{
				DsaAlgorithm dsa = new DsaAlgorithm();
				dsa.KeySize = keySize;
				DsaParameters parameters = dsa.ExportKeyParameters(true);
				privateKeyInfo = PemKeyHelper.BuildDsaPrivateKeyInfo(parameters);
				keyParameters = parameters;
			}
			VersionedDataSequence pbeParameters = new VersionedDataSequence();
			byte[] salt = CryptoHelper.GenerateRandomBytes(8);
			CryptoHelper.FillRandomBytes(salt);
			pbeParameters.Version.Data = salt;
			pbeParameters.Payload.Number = 2000;
			ShroudedKeyBag keyBag = new ShroudedKeyBag();
			keyBag.Algorithm.Oid.Value = "1.2.840.113549.1.12.1.3";
			keyBag.Algorithm.Parameters = pbeParameters;
			keyBag.EncryptedData.Data = PemKeyHelper.ApplyPbeCipher(privateKeyInfo.Encode(), "1.2.840.113549.1.12.1.3", pbeParameters.Version.Data, pbeParameters.Payload.Number, password);
			BagAttribute2 localKeyId = new BagAttribute2();
			localKeyId.TypeOid.Value = "1.2.840.113549.1.9.21";
			NullElement keyIdValue = new NullElement();
			keyIdValue.Data = TextEncoder.ToBigEndian(16777216);
			localKeyId.ValueSet.Add(keyIdValue);
			BagAttribute2 friendlyName = new BagAttribute2();
			friendlyName.TypeOid.Value = "1.2.840.113549.1.9.20";
			string name = "";
			Random random = new Random();
			for (int i = 0; i < 18; i++)
			{
				name = name + random.Next(0, 9);
			}
			AsnElement nameValue = new AsnElement();
			nameValue.SetTag(30);
			nameValue.Data = TextEncoder.EncodeString(name, "UTF-16BE");
			friendlyName.ValueSet.Add(nameValue);
			SafeBag2 safeBag = new SafeBag2();
			safeBag.BagType.Value = "1.2.840.113549.1.12.10.1.2";
			safeBag.BagValue.Inner = keyBag;
			safeBag.BagAttributes.Add(localKeyId);
			safeBag.BagAttributes.Add(friendlyName);
			SafeContentsSequence2 keyContents = new SafeContentsSequence2();
			keyContents.Add(safeBag);
			OctetStringContent keyData = new OctetStringContent();
			keyData.Data = keyContents.Encode();
			TaggedContentInfo keyContentInfo = new TaggedContentInfo();
			keyContentInfo.ContentTypeOidField.Value = "1.2.840.113549.1.7.1";
			keyContentInfo.ContentValue.Inner = keyData;
			Certificate3 certificate = PemKeyHelper.BuildCertificate(keyParameters, subject, serialNumber, startOffsetDays, validDays, issuer, extensions, signatureHash);
			CertificateValue2 certificateValue = new CertificateValue2();
			certificateValue.Data = certificate.Encode();
			SafeContentsSequence2 certificateContents = new SafeContentsSequence2();
			PemKeyHelper.AddCertBag(certificateContents, localKeyId, certificateValue);
			if (issuer != null)
			{
				Certificate2[] chain = issuer.GetChain();
				for (int j = 0; j < chain.Length; j++)
				{
					CertificateValue2 chainValue = new CertificateValue2();
					chainValue.Data = chain[j].HasNames();
					PemKeyHelper.AddCertBag(certificateContents, null, chainValue);
				}
			}
			CryptoHelper.FillRandomBytes(salt);
			pbeParameters.Version.Data = salt;
			VersionAndPayload encryptedData = new VersionAndPayload();
			encryptedData.Version.Number = 0;
			encryptedData.Payload.ContentType.Value = "1.2.840.113549.1.7.1";
			encryptedData.Payload.Algorithm.Oid.Value = "1.2.840.113549.1.12.1.6";
			encryptedData.Payload.Algorithm.Parameters = pbeParameters;
			encryptedData.Payload.EncryptedContent.Data = PemKeyHelper.ApplyPbeCipher(certificateContents.Encode(), "1.2.840.113549.1.12.1.6", pbeParameters.Version.Data, pbeParameters.Payload.Number, password);
			TaggedContentInfo certificateContentInfo = new TaggedContentInfo();
			certificateContentInfo.ContentTypeOidField.Value = "1.2.840.113549.1.7.6";
			certificateContentInfo.ContentValue.Inner = encryptedData;
			ContentInfoSequence2 authenticatedSafe = new ContentInfoSequence2();
			authenticatedSafe.Add(keyContentInfo);
			authenticatedSafe.Add(certificateContentInfo);
			EnvelopedContent macData = new EnvelopedContent();
			macData.Identifier.DigestAlgorithm.Oid.Value = "1.3.14.3.2.26";
			macData.Identifier.DigestAlgorithm.Parameters.SetPresent(false);
			salt = new byte[20];
			CryptoHelper.FillRandomBytes(salt);
			macData.Body.Data = salt;
			macData.Identifier.Digest.Data = PemKeyHelper.ComputeMac(authenticatedSafe.Encode(), salt, password);
			macData.Extension.SetPresent(false);
			return new AuthenticatedSafe2
			{
				Version =
				{
					Number = 3
				},
				Content =
				{
					ContentTypeOidField =
					{
						Value = "1.2.840.113549.1.7.1"
					},
					ContentValue =
					{
						Inner = new NullElement(authenticatedSafe.Encode())
					}
				},
				Encryption = macData
			}.Encode();
		}

		public static Certificate3 BuildCertificate(object keyParameters, string subject, int serialNumber, int startOffsetDays, int validDays, Certificate2 issuer, ObjectList3 extensions, string signatureHash)
		{
			string keyAlgorithm = "1.2.840.113549.1.1.1";
			string signatureAlgorithm = PemKeyHelper.MapHashToOid(signatureHash);
			if (keyParameters is DsaParameters)
			{
				keyAlgorithm = "1.2.840.10040.4.1";
				signatureAlgorithm = "1.2.840.10040.4.3";
			}
			VersionInteger version = new VersionInteger();
			version.Number = 2;
			Certificate3 certificate = new Certificate3();
			certificate.TbsCertificate.VersionTag.Inner = version;
			certificate.TbsCertificate.SerialNumber.Data = new BigNumber(1, TextEncoder.ToBigEndian(serialNumber)).ToByteArray();
			if (issuer == null)
			{
				certificate.TbsCertificate.Issuer.Name = PemKeyHelper.ParseDistinguishedName(subject);
			}
			else
			{
				certificate.TbsCertificate.Issuer.Name = PemKeyHelper.ParseDistinguishedName(issuer.GetSubjectName());
			}
			ValidityTime notBefore = certificate.TbsCertificate.Validity.NotBefore;
			DateTime now = DateTime.UtcNow;
			notBefore.Value = PemKeyHelper.FormatAsn1Time(now.AddDays((double)startOffsetDays));
			ValidityTime notAfter = certificate.TbsCertificate.Validity.NotAfter;
			now = DateTime.UtcNow;
			now = now.AddDays((double)startOffsetDays);
			notAfter.Value = PemKeyHelper.FormatAsn1Time(now.AddDays((double)validDays));
			certificate.TbsCertificate.Subject.Name = PemKeyHelper.ParseDistinguishedName(subject);
			byte[] encoded = null;
			if (keyAlgorithm.Equals("1.2.840.113549.1.1.1"))
			{
				RSAParameters parameters = (RSAParameters)keyParameters;
				RsaPublicKey3 publicKey = new RsaPublicKey3();
				publicKey.Exponent.Data = parameters.Exponent;
				publicKey.Modulus.Data = parameters.Modulus;
				encoded = publicKey.Encode();
				byte[] keyBits = new byte[encoded.Length + 1];
				ArrayUtil.Copy(encoded, 0, keyBits, 1, encoded.Length);
				certificate.TbsCertificate.PublicKeyInfo.Algorithm.Oid.Value = "1.2.840.113549.1.1.1";
				certificate.TbsCertificate.PublicKeyInfo.KeyData.Data = keyBits;
				certificate.TbsCertificate.PublicKeyInfo.PublicKey = publicKey;
				certificate.TbsCertificate.SignatureAlgorithm.Oid.Value = signatureAlgorithm;
			}
			else if (keyAlgorithm.Equals("1.2.840.10040.4.1"))
			{
				DsaParameters parameters = (DsaParameters)keyParameters;
				IntegerTriple domain = new IntegerTriple();
				domain.Third.Data = PemKeyHelper.EnsurePositive(parameters.G);
				domain.First.Data = PemKeyHelper.EnsurePositive(parameters.P);
				domain.Second.Data = PemKeyHelper.EnsurePositive(parameters.Q);
				IntegerValue publicValue = new IntegerValue();
				publicValue.Data = PemKeyHelper.EnsurePositive(parameters.Y);
				encoded = publicValue.Encode();
				byte[] keyBits = new byte[encoded.Length + 1];
				ArrayUtil.Copy(encoded, 0, keyBits, 1, encoded.Length);
				certificate.TbsCertificate.PublicKeyInfo.Algorithm.Oid.Value = "1.2.840.10040.4.1";
				certificate.TbsCertificate.PublicKeyInfo.KeyData.Data = keyBits;
				certificate.TbsCertificate.PublicKeyInfo.PublicKey = publicValue;
				certificate.TbsCertificate.PublicKeyInfo.Algorithm.Parameters = domain;
				certificate.TbsCertificate.SignatureAlgorithm.Oid.Value = signatureAlgorithm;
			}
			if (extensions != null && extensions.Size() > 0)
			{
				certificate.TbsCertificate.Extensions.IsPresent = true;
				CertificateExtensionSet extensionSet = new CertificateExtensionSet();
				for (int i = 0; i < extensions.Size(); i++)
				{
					NamedBinaryValue entry = (NamedBinaryValue)extensions.Get(i);
					string oid = entry.GetName();
					CertificateExtension extension = new CertificateExtension();
					extension.ObjectId.Value = oid;
					extension.Value.Data = entry.GetContent();
					if (entry.GetIsFlagged())
					{
						extension.Critical.IsPresent = true;
						extension.Critical.Data = new byte[]
						{
							byte.MaxValue
						};
					}
					else
					{
						extension.Critical.IsPresent = false;
					}
					extensionSet.Add(extension);
				}
				certificate.TbsCertificate.Extensions.Data = extensionSet.Encode();
			}
			if (issuer != null)
			{
				if (issuer.GetKeyType() == 1)
				{
					certificate.SignatureAlgorithmField.Oid.Value = signatureAlgorithm;
					RSAParameters issuerParameters = (RSAParameters)PemKeyHelper.ExtractRsaKey(issuer);
					RsaCipher2 rsa = new RsaCipher2();
					rsa.ImportKeyParameters(issuerParameters);
					encoded = rsa.SignData(certificate.TbsCertificate.Encode(), PemKeyHelper.CreateRsaSignatureDigest(signatureAlgorithm));
				}
				else if (issuer.GetKeyType() == 2)
				{
					certificate.SignatureAlgorithmField.Oid.Value = signatureAlgorithm;
					DsaParameters issuerParameters = (DsaParameters)PemKeyHelper.ExtractDsaKey(issuer);
					DsaAlgorithm dsa = new DsaAlgorithm();
					dsa.ImportParameters(issuerParameters);
					byte[] signature = dsa.SignData(certificate.TbsCertificate.Encode());
					IntegerPair pair = new IntegerPair();
					pair.First.Data = TextEncoder.CopyRange(signature, 0, 20);
					pair.Second.Data = TextEncoder.CopyRange(signature, 20, 20);
					encoded = pair.Encode();
				}
			}
			else if (keyAlgorithm.Equals("1.2.840.113549.1.1.1"))
			{
				certificate.SignatureAlgorithmField.Oid.Value = signatureAlgorithm;
				RsaCipher2 rsa = new RsaCipher2();
				rsa.ImportKeyParameters((RSAParameters)keyParameters);
				encoded = rsa.SignData(certificate.TbsCertificate.Encode(), PemKeyHelper.CreateRsaSignatureDigest(signatureAlgorithm));
			}
			else if (keyAlgorithm.Equals("1.2.840.10040.4.1"))
			{
				certificate.SignatureAlgorithmField.Oid.Value = signatureAlgorithm;
				DsaAlgorithm dsa = new DsaAlgorithm();
				dsa.ImportParameters((DsaParameters)keyParameters);
				byte[] signature = dsa.SignData(certificate.TbsCertificate.Encode());
				IntegerPair pair = new IntegerPair();
				pair.First.Data = TextEncoder.CopyRange(signature, 0, 20);
				pair.Second.Data = TextEncoder.CopyRange(signature, 20, 20);
				encoded = pair.Encode();
			}
			byte[] signatureBits = new byte[encoded.Length + 1];
			ArrayUtil.Copy(encoded, 0, signatureBits, 1, encoded.Length);
			certificate.SignatureValueField.Data = signatureBits;
			return certificate;
		}

		public static bool VerifyCertificateBytes(byte[] data, byte[] issuerData)
		{
			ExtendedCertificateOrCertificate choice = new ExtendedCertificateOrCertificate();
			choice.Decode(data);
			return PemKeyHelper.VerifyCertificateSignature(choice.CertificateChoice, new Certificate2(issuerData));
		}

		public static bool VerifyCertificateSignature(Certificate3 certificate, Certificate2 issuer)
		{
			bool result;
			if (issuer.GetKeyType() == 1)
			{
				RSAParameters parameters = (RSAParameters)PemKeyHelper.ExtractRsaKey(issuer);
				RsaCipher2 rsa = new RsaCipher2();
				rsa.ImportKeyParameters(parameters);
				result = rsa.VerifyData(certificate.TbsCertificate.Encode(), PemKeyHelper.CreateRsaSignatureDigest(certificate.SignatureAlgorithmField.Oid.Value), TextEncoder.CopyRange(certificate.SignatureValueField.Data, 1, certificate.SignatureValueField.Data.Length - 1));
			}
			else if (issuer.GetKeyType() == 2)
			{
				DsaParameters parameters = (DsaParameters)PemKeyHelper.ExtractDsaKey(issuer);
				DsaAlgorithm dsa = new DsaAlgorithm();
				dsa.ImportParameters(parameters);
				IntegerPair pair = new IntegerPair();
				pair.Decode(certificate.SignatureValueField.Data, 1);
				byte[] signature = new byte[pair.First.Data.Length + pair.Second.Data.Length];
				ArrayUtil.Copy(pair.First.Data, 0, signature, 0, pair.First.Data.Length);
				ArrayUtil.Copy(pair.Second.Data, 0, signature, pair.First.Data.Length, pair.Second.Data.Length);
				result = dsa.VerifyData(certificate.TbsCertificate.Encode(), signature);
			}
			else
			{
				result = false;
			}
			return result;
		}

		private static DigestBase CreateRsaSignatureDigest(string oid)
		{
			DigestBase result;
			if (oid.Equals("1.2.840.113549.1.1.2"))
			{
				result = new Md2Digest();
			}
			else if (oid.Equals("1.2.840.113549.1.1.4"))
			{
				result = new Md5Digest2();
			}
			else if (oid.Equals("1.2.840.113549.1.1.5") || oid.Equals("1.3.14.3.2.29"))
			{
				result = new Sha1Digest3();
			}
			else if (oid.Equals("1.2.840.113549.1.1.11"))
			{
				result = new Sha256Digest2();
			}
			else if (oid.Equals("1.2.840.113549.1.1.12"))
			{
				result = new Sha384Digest2();
			}
			else if (oid.Equals("1.2.840.113549.1.1.13"))
			{
				result = new Sha512Digest();
			}
			else if (oid.Equals("1.2.840.113549.1.1.14"))
			{
				result = new Sha224Digest2();
			}
			else
			{
				throw new CipherException("Unsupported hash.");
			}
			return result;
		}

		private static DigestBase CreateEcSignatureDigest(string oid)
		{
			DigestBase result;
			if (oid.Equals("1.2.840.10045.4.1"))
			{
				result = new Sha1Digest3();
			}
			else if (oid.Equals("1.2.840.10045.4.3.2"))
			{
				result = new Sha256Digest2();
			}
			else if (oid.Equals("1.2.840.10045.4.3.3"))
			{
				result = new Sha384Digest2();
			}
			else if (oid.Equals("1.2.840.10045.4.3.4"))
			{
				result = new Sha512Digest();
			}
			else if (oid.Equals("1.2.840.10045.4.3.1"))
			{
				result = new Sha224Digest2();
			}
			else
			{
				throw new CipherException("Unsupported hash.");
			}
			return result;
		}

		private static string GetCurveName(int curve)
		{
			throw new CipherException("Unsupported curve.");
		}

		public static string MapHashToOid(string hashName)
		{
			string result;
			if (hashName == null || hashName.Length <= 0)
			{
				result = "1.2.840.113549.1.1.5";
			}
			else
			{
				string upper = hashName.ToUpper();
				if (upper.IndexOf("MD2") >= 0)
				{
					result = "1.2.840.113549.1.1.2";
				}
				else if (upper.IndexOf("MD5") >= 0)
				{
					result = "1.2.840.113549.1.1.4";
				}
				else if (upper.IndexOf("SHA1") >= 0 || upper.IndexOf("SHA-1") >= 0)
				{
					result = "1.2.840.113549.1.1.5";
				}
				else if (upper.IndexOf("SHA256") >= 0 || upper.IndexOf("SHA-256") >= 0)
				{
					result = "1.2.840.113549.1.1.11";
				}
				else if (upper.IndexOf("SHA384") >= 0 || upper.IndexOf("SHA-384") >= 0)
				{
					result = "1.2.840.113549.1.1.12";
				}
				else if (upper.IndexOf("SHA512") >= 0 || upper.IndexOf("SHA-512") >= 0)
				{
					result = "1.2.840.113549.1.1.13";
				}
				else if (upper.IndexOf("SHA224") >= 0 || upper.IndexOf("SHA-224") >= 0)
				{
					result = "1.2.840.113549.1.1.14";
				}
				else
				{
					result = hashName;
				}
			}
			return result;
		}

		private static byte[] ApplyPbeCipher(byte[] data, string oid, byte[] salt, int iterations, string password)
		{
			int keyBits = 40;
			if (oid.Equals("1.2.840.113549.1.12.1.1"))
			{
				keyBits = 128;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.2"))
			{
				keyBits = 40;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.3"))
			{
				keyBits = 192;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.4"))
			{
				keyBits = 128;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.5"))
			{
				keyBits = 128;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.6"))
			{
				keyBits = 40;
			}
			Pkcs12KeyDerivation2 derivation = new Pkcs12KeyDerivation2();
			derivation.SetSalt(salt);
			derivation.SetHashName("SHA1");
			derivation.SetPassword(password);
			byte[] result;
			try
			{
				byte[] key = derivation.DeriveKey(iterations, keyBits / 8);
				byte[] iv = derivation.DeriveIV(iterations, 8);
				if (oid.Equals("1.2.840.113549.1.12.1.1") || oid.Equals("1.2.840.113549.1.12.1.2"))
				{
					result = Rc4Codec.Transform(data, key);
				}
				else if (oid.Equals("1.2.840.113549.1.12.1.3") || oid.Equals("1.2.840.113549.1.12.1.4"))
				{
					result = TripleDesCodec.Transform(data, key, iv);
				}
				else if (oid.Equals("1.2.840.113549.1.12.1.5") || oid.Equals("1.2.840.113549.1.12.1.6"))
				{
					result = Rc2Codec.Transform(data, key, iv, keyBits);
				}
				else
				{
					result = ArchiveConstants.EmptyBytes;
				}
			}
			catch (Exception)
			{
				throw new MailException(271, "Cannot open certificate store: The specified password is not correct.");
			}
			return result;
		}

		private static byte[] EnsurePositive(byte[] value)
		{
			byte[] result;
			if (value[0] >= 128)
			{
				byte[] padded = new byte[value.Length + 1];
				ArrayUtil.Copy(value, 0, padded, 1, value.Length);
				result = padded;
			}
			else
			{
				result = value;
			}
			return result;
		}

		private static void AddCertBag(SafeContentsSequence2 contents, BagAttribute2 attribute, CertificateValue2 certificateValue)
		{
			CertBagContent certBag = new CertBagContent();
			certBag.BagId.Value = "1.2.840.113549.1.9.22.1";
			certBag.BagValue.Inner = certificateValue;
			SafeBag2 safeBag = new SafeBag2();
			safeBag.BagType.Value = "1.2.840.113549.1.12.10.1.3";
			safeBag.BagValue.Inner = certBag;
			if (attribute != null)
			{
				safeBag.BagAttributes.Add(attribute);
			}
			contents.Add(safeBag);
		}

		private static byte[] ComputeMac(byte[] data, byte[] salt, string password)
		{
			Pkcs12KeyDerivation2 derivation = new Pkcs12KeyDerivation2();
			derivation.SetSalt(salt);
			derivation.SetHashName("SHA1");
			derivation.SetPassword(password);
			byte[] result;
			try
			{
				byte[] key = derivation.DeriveMac(1, 20);
				HmacSha12 hmac = new HmacSha12(key);
				result = hmac.ComputeHash(data);
			}
			catch (Exception)
			{
				throw new MailException(222, "The specified password is not correct.");
			}
			return result;
		}

		private static string NextDnToken(string[] input)
		{
			TextBuilder2 token = new TextBuilder2();
			string result;
			if (input == null || input.Length == 0 || input[0] == null)
			{
				result = null;
			}
			else
			{
				input[0] = input[0].Trim();
				if (input[0].Length == 0)
				{
					result = null;
				}
				else if (input[0][0] == '=' || input[0][0] == ',')
				{
					TextBuilder2 separator = new TextBuilder2(input[0].Substring(0, 1));
					input[0] = input[0].Substring(1);
					result = separator.ToString();
				}
				else if (input[0][0] == '"')
				{
					for (int i = 1; i < input[0].Length; i++)
					{
						if (input[0][i] == '\\')
						{
							i++;
						}
						else if (input[0][i] == '"')
						{
							TextBuilder2 quoted = new TextBuilder2(input[0].Substring(0, i + 1));
							input[0] = input[0].Substring(i + 1);
							return quoted.ToString();
						}
					}
					result = null;
				}
				else
				{
					for (int j = 0; j < input[0].Length; j++)
					{
						if (input[0][j] == '\\')
						{
							j++;
						}
						else if (input[0][j] == ',' || input[0][j] == '=')
						{
							TextBuilder2 word = new TextBuilder2(input[0].Substring(0, j));
							input[0] = input[0].Substring(j);
							return word.ToString();
						}
					}
					token = new TextBuilder2(input[0]);
					input[0] = "";
					result = token.ToString();
				}
			}
			return result;
		}

		public static string NormalizeDistinguishedName(string dn)
		{
			string result = "";
			try
			{
				ObjectList3 names = new ObjectList3();
				ObjectList3 values = new ObjectList3();
				string[] remaining = new string[]
				{
					dn
				};
				while (remaining[0].Length > 0)
				{
					string name = PemKeyHelper.NextDnToken(remaining);
					if (PemKeyHelper.NextDnToken(remaining) != "=")
					{
						return dn;
					}
					string value = PemKeyHelper.NextDnToken(remaining);
					names.Add(name);
					values.Add(value);
					string separator = PemKeyHelper.NextDnToken(remaining);
					if (separator == null && remaining[0].Length == 0)
					{
						break;
					}
					if (separator != ",")
					{
						return dn;
					}
				}
				for (int i = 0; i < names.Size(); i++)
				{
					if ((string)names.Get(i) == "S")
					{
						names.Set("ST", i);
					}
				}
				for (int j = 0; j < names.Size(); j++)
				{
					for (int k = names.Size() - 1; k > j; k--)
					{
						string previousName = (string)names.Get(k - 1);
						string currentName = (string)names.Get(k);
						string previousValue = (string)values.Get(k - 1);
						string currentValue = (string)values.Get(k);
						if (previousName.CompareTo(currentName) > 0 || (previousName.CompareTo(currentName) == 0 && previousValue.CompareTo(currentValue) > 0))
						{
							names.Set(currentName, k - 1);
							values.Set(currentValue, k - 1);
							names.Set(previousName, k);
							values.Set(previousValue, k);
						}
					}
				}
				for (int l = 0; l < names.Size(); l++)
				{
					if (result.Length > 0)
					{
						result += ",";
					}
					result = string.Concat(new object[]
					{
						result,
						names.Get(l),
						"=",
						values.Get(l)
					});
				}
			}
			catch (Exception)
			{
				result = dn;
			}
			return result;
		}

		public static bool DnContainsSubject(string subject, string dn)
		{
			bool result;
			if (dn.IndexOf(subject) >= 0)
			{
				result = true;
			}
			else
			{
				TextBuilder2 builder = new TextBuilder2();
				int position = 0;
				bool quoted = false;
				for (int i = 0; i < subject.Length; i++)
				{
					char c = subject[i];
					if (position != 0 || c != ' ')
					{
						if (!quoted && c == ',')
						{
							position = 0;
							builder.Insert(0, ", ");
						}
						else
						{
							if (c == '"')
							{
								quoted = !quoted;
							}
							builder.Insert(position++, c.ToString() ?? "");
						}
					}
				}
				result = (dn.IndexOf(builder.ToString()) >= 0);
			}
			return result;
		}

		public static string OidToSignatureName(string oid)
		{
			string result;
			if (oid.Equals("1.3.14.3.2.29"))
			{
				result = "sha1RSA";
			}
			else if (oid.Equals("1.2.840.113549.1.1.5"))
			{
				result = "RSA_SHA1RSA";
			}
			else if (oid.Equals("1.2.840.10040.4.3"))
			{
				result = "DATA_STRUCTURE";
			}
			else if (oid.Equals("1.2.840.113549.1.1.4"))
			{
				result = "RSA_MD5";
			}
			else
			{
				result = PemKeyHelper.OidToAlgorithmName(oid);
			}
			return result;
		}

		public static string OidToAlgorithmName(string oid)
		{
			string result;
			if (oid.Equals("1.2.840.113549")) result = "RSA";
			else if (oid.Equals("1.2.840.113549.1")) result = "PKCS";
			else if (oid.Equals("1.2.840.113549.2")) result = "RSA_HASH";
			else if (oid.Equals("1.2.840.113549.3")) result = "RSA_ENCRYPT";
			else if (oid.Equals("1.2.840.113549.1.1")) result = "PKCS_1";
			else if (oid.Equals("1.2.840.113549.1.2")) result = "PKCS_2";
			else if (oid.Equals("1.2.840.113549.1.3")) result = "PKCS_3";
			else if (oid.Equals("1.2.840.113549.1.4")) result = "PKCS_4";
			else if (oid.Equals("1.2.840.113549.1.5")) result = "PKCS_5";
			else if (oid.Equals("1.2.840.113549.1.6")) result = "PKCS_6";
			else if (oid.Equals("1.2.840.113549.1.7")) result = "PKCS_7";
			else if (oid.Equals("1.2.840.113549.1.8")) result = "PKCS_8";
			else if (oid.Equals("1.2.840.113549.1.9")) result = "PKCS_9";
			else if (oid.Equals("1.2.840.113549.1.10")) result = "PKCS_10";
			else if (oid.Equals("1.2.840.113549.1.12")) result = "PKCS_12";
			else if (oid.Equals("1.2.840.113549.1.1.2")) result = "RSA_MD2";
			else if (oid.Equals("1.2.840.113549.1.1.3")) result = "RSA_MD4";
			else if (oid.Equals("1.2.840.113549.1.1.4")) result = "RSA_MD5";
			else if (oid.Equals("1.2.840.113549.1.1.1")) result = "RSA_RSA";
			else if (oid.Equals("1.2.840.113549.1.1.5")) result = "RSA_SHA1RSA";
			else if (oid.Equals("1.2.840.113549.1.1.6")) result = "RSA_SETOAEP_RSA";
			else if (oid.Equals("1.2.840.113549.1.1.11")) result = "RSA_SHA256RSA";
			else if (oid.Equals("1.2.840.113549.1.1.12")) result = "RSA_SHA384RSA";
			else if (oid.Equals("1.2.840.113549.1.1.13")) result = "RSA_SHA512RSA";
			else if (oid.Equals("1.2.840.113549.1.1.14")) result = "RSA_SHA224RSA";
			else if (oid.Equals("1.2.840.113549.1.3.1")) result = "RSA_DH";
			else if (oid.Equals("1.2.840.113549.1.7.1")) result = "RSA_data";
			else if (oid.Equals("1.2.840.113549.1.7.2")) result = "RSA_signedData";
			else if (oid.Equals("1.2.840.113549.1.7.3")) result = "RSA_envelopedData";
			else if (oid.Equals("1.2.840.113549.1.7.4")) result = "RSA_signEnvData";
			else if (oid.Equals("1.2.840.113549.1.7.5")) result = "RSA_digestedData";
			else if (oid.Equals("1.2.840.113549.1.7.6")) result = "RSA_encryptedData";
			else if (oid.Equals("1.2.840.113549.1.9.1")) result = "RSA_emailAddr";
			else if (oid.Equals("1.2.840.113549.1.9.2")) result = "RSA_unstructName";
			else if (oid.Equals("1.2.840.113549.1.9.3")) result = "RSA_contentType";
			else if (oid.Equals("1.2.840.113549.1.9.4")) result = "RSA_messageDigest";
			else if (oid.Equals("1.2.840.113549.1.9.5")) result = "RSA_signingTime";
			else if (oid.Equals("1.2.840.113549.1.9.6")) result = "RSA_counterSign";
			else if (oid.Equals("1.2.840.113549.1.9.7")) result = "RSA_challengePwd";
			else if (oid.Equals("1.2.840.113549.1.9.8")) result = "RSA_unstructAddr";
			else if (oid.Equals("1.2.840.113549.1.9.9")) result = "RSA_extCertAttrs";
			else if (oid.Equals("1.2.840.113549.1.9.15")) result = "RSA_SMIMECapabilities";
			else if (oid.Equals("1.2.840.113549.1.9.15.1")) result = "RSA_preferSignedData";
			else if (oid.Equals("1.2.840.113549.3.2")) result = "RSA_RC2CBC";
			else if (oid.Equals("1.2.840.113549.3.4")) result = "RSA_RC4";
			else if (oid.Equals("1.2.840.113549.3.7")) result = "RSA_DES_EDE3_CBC";
			else if (oid.Equals("1.2.840.113549.3.9")) result = "RSA_RC5_CBCPad";
			else if (oid.Equals("1.2.840.10046")) result = "ANSI_x942";
			else if (oid.Equals("1.2.840.10046.2.1")) result = "ANSI_x942_DH";
			else if (oid.Equals("1.2.840.10040")) result = "X957";
			else if (oid.Equals("1.2.840.10040.4.1")) result = "X957_DSA";
			else if (oid.Equals("1.2.840.10040.4.3")) result = "DATA_STRUCTURE";
			else if (oid.Equals("2.16.840.1.101.3.4.3.2")) result = "dsa-with-sha256";
			else if (oid.Equals("2.5")) result = "DS";
			else if (oid.Equals("2.5.8")) result = "DSALG";
			else if (oid.Equals("2.5.8.1")) result = "DSALG_CRPT";
			else if (oid.Equals("2.5.8.2")) result = "DSALG_HASH";
			else if (oid.Equals("2.5.8.3")) result = "DSALG_SIGN";
			else if (oid.Equals("2.5.8.1.1")) result = "DSALG_RSA";
			else if (oid.Equals("1.3.14")) result = "OIW";
			else if (oid.Equals("1.3.14.3.2")) result = "OIWSEC";
			else if (oid.Equals("1.3.14.3.2.2")) result = "OIWSEC_md4RSA";
			else if (oid.Equals("1.3.14.3.2.3")) result = "OIWSEC_md5RSA";
			else if (oid.Equals("1.3.14.3.2.4")) result = "OIWSEC_md4RSA2";
			else if (oid.Equals("1.3.14.3.2.6")) result = "OIWSEC_desECB";
			else if (oid.Equals("1.3.14.3.2.7")) result = "OIWSEC_desCBC";
			else if (oid.Equals("1.3.14.3.2.8")) result = "OIWSEC_desOFB";
			else if (oid.Equals("1.3.14.3.2.9")) result = "OIWSEC_desCFB";
			else if (oid.Equals("1.3.14.3.2.10")) result = "OIWSEC_desMAC";
			else if (oid.Equals("1.3.14.3.2.11")) result = "OIWSEC_rsaSign";
			else if (oid.Equals("1.3.14.3.2.12")) result = "OIWSEC_dsa";
			else if (oid.Equals("1.3.14.3.2.13")) result = "OIWSEC_shaDSA";
			else if (oid.Equals("1.3.14.3.2.14")) result = "OIWSEC_mdc2RSA";
			else if (oid.Equals("1.3.14.3.2.15")) result = "OIWSEC_shaRSA";
			else if (oid.Equals("1.3.14.3.2.16")) result = "OIWSEC_dhCommMod";
			else if (oid.Equals("1.3.14.3.2.17")) result = "OIWSEC_desEDE";
			else if (oid.Equals("1.3.14.3.2.18")) result = "OIWSEC_sha";
			else if (oid.Equals("1.3.14.3.2.19")) result = "OIWSEC_mdc2";
			else if (oid.Equals("1.3.14.3.2.20")) result = "OIWSEC_dsaComm";
			else if (oid.Equals("1.3.14.3.2.21")) result = "OIWSEC_dsaCommSHA";
			else if (oid.Equals("1.3.14.3.2.22")) result = "OIWSEC_rsaXchg";
			else if (oid.Equals("1.3.14.3.2.23")) result = "OIWSEC_keyHashSeal";
			else if (oid.Equals("1.3.14.3.2.24")) result = "OIWSEC_md2RSASign";
			else if (oid.Equals("1.3.14.3.2.25")) result = "OIWSEC_md5RSASign";
			else if (oid.Equals("1.3.14.3.2.26")) result = "OIWSEC_sha1";
			else if (oid.Equals("1.3.14.3.2.27")) result = "OIWSEC_dsaSHA1";
			else if (oid.Equals("1.3.14.3.2.28")) result = "OIWSEC_dsaCommSHA1";
			else if (oid.Equals("1.3.14.3.2.29")) result = "OIWSEC_sha1RSASign";
			else if (oid.Equals("1.3.14.7.2")) result = "OIWDIR";
			else if (oid.Equals("1.3.14.7.2.1")) result = "OIWDIR_CRPT";
			else if (oid.Equals("1.3.14.7.2.2")) result = "OIWDIR_HASH";
			else if (oid.Equals("1.3.14.7.2.3")) result = "OIWDIR_SIGN";
			else if (oid.Equals("1.3.14.7.2.2.1")) result = "OIWDIR_md2";
			else if (oid.Equals("1.3.14.7.2.3.1")) result = "OIWDIR_md2RSA";
			else if (oid.Equals("2.16.840.1.101.2.1")) result = "INFOSEC";
			else if (oid.Equals("2.16.840.1.101.2.1.1.1")) result = "INFOSEC_sdnsSignature";
			else if (oid.Equals("2.16.840.1.101.2.1.1.2")) result = "INFOSEC_mosaicSignature";
			else if (oid.Equals("2.16.840.1.101.2.1.1.3")) result = "INFOSEC_sdnsConfidentiality";
			else if (oid.Equals("2.16.840.1.101.2.1.1.4")) result = "INFOSEC_mosaicConfidentiality";
			else if (oid.Equals("2.16.840.1.101.2.1.1.5")) result = "INFOSEC_sdnsIntegrity";
			else if (oid.Equals("2.16.840.1.101.2.1.1.6")) result = "INFOSEC_mosaicIntegrity";
			else if (oid.Equals("2.16.840.1.101.2.1.1.7")) result = "INFOSEC_sdnsTokenProtection";
			else if (oid.Equals("2.16.840.1.101.2.1.1.8")) result = "INFOSEC_mosaicTokenProtection";
			else if (oid.Equals("2.16.840.1.101.2.1.1.9")) result = "INFOSEC_sdnsKeyManagement";
			else if (oid.Equals("2.16.840.1.101.2.1.1.10")) result = "INFOSEC_mosaicKeyManagement";
			else if (oid.Equals("2.16.840.1.101.2.1.1.11")) result = "INFOSEC_sdnsKMandSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.12")) result = "INFOSEC_mosaicKMandSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.13")) result = "INFOSEC_SuiteASignature";
			else if (oid.Equals("2.16.840.1.101.2.1.1.14")) result = "INFOSEC_SuiteAConfidentiality";
			else if (oid.Equals("2.16.840.1.101.2.1.1.15")) result = "INFOSEC_SuiteAIntegrity";
			else if (oid.Equals("2.16.840.1.101.2.1.1.16")) result = "INFOSEC_SuiteATokenProtection";
			else if (oid.Equals("2.16.840.1.101.2.1.1.17")) result = "INFOSEC_SuiteAKeyManagement";
			else if (oid.Equals("2.16.840.1.101.2.1.1.18")) result = "INFOSEC_SuiteAKMandSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.19")) result = "INFOSEC_mosaicUpdatedSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.20")) result = "INFOSEC_mosaicKMandUpdSig";
			else if (oid.Equals("2.16.840.1.101.2.1.1.21")) result = "INFOSEC_mosaicUpdatedInteg";
			else result = oid;
			return result;
		}

		public static string RsaToPem(RSAParameters parameters)
		{
			Asn1Buffer buffer = new Asn1Buffer();
			buffer.SetSequenceTag();
			bool isPrivate = (parameters.D != null && parameters.D.Length != 0) || (parameters.P != null && parameters.P.Length != 0 && parameters.Q != null && parameters.Q.Length != 0);
			if (isPrivate)
			{
				buffer.WriteInteger(0);
			}
			if (parameters.Modulus != null && parameters.Modulus.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.Modulus);
			}
			if (parameters.Exponent != null && parameters.Exponent.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.Exponent);
			}
			if (parameters.D != null && parameters.D.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.D);
			}
			if (parameters.P != null && parameters.P.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.P);
			}
			if (parameters.Q != null && parameters.Q.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.Q);
			}
			if (parameters.DP != null && parameters.DP.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.DP);
			}
			if (parameters.DQ != null && parameters.DQ.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.DQ);
			}
			if (parameters.InverseQ != null && parameters.InverseQ.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.InverseQ);
			}
			return TextEncoder.GetUtf8String(TextEncoder.EncodePem(buffer.GetEncodedBytes(), "RSA " + (isPrivate ? "PRIVATE" : "PUBLIC") + " KEY"));
		}

		public static string DsaToPem(DsaParameters parameters)
		{
			Asn1Buffer buffer = new Asn1Buffer();
			buffer.SetSequenceTag();
			bool isPrivate = parameters.X != null && parameters.X.Length != 0;
			if (isPrivate)
			{
				buffer.WriteInteger(0);
			}
			if (parameters.P != null && parameters.P.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.P);
			}
			if (parameters.Q != null && parameters.Q.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.Q);
			}
			if (parameters.G != null && parameters.G.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.G);
			}
			if (parameters.Y != null && parameters.Y.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.Y);
			}
			if (parameters.X != null && parameters.X.Length != 0)
			{
				buffer.WriteUnsignedInteger(parameters.X);
			}
			return TextEncoder.GetUtf8String(TextEncoder.EncodePem(buffer.GetEncodedBytes(), "DSA " + (isPrivate ? "PRIVATE" : "PUBLIC") + " KEY"));
		}

		public static GeneralNameSet ParseSubjectAltNames(string text)
		{
			GeneralNameSet names = new GeneralNameSet();
			string[] entries = TextEncoder.Split(text, ",");
			for (int i = 0; i < entries.Length; i++)
			{
				string entry = entries[i];
				int colon = entry.IndexOf(':');
				if (colon <= 0 || colon >= entry.Length)
				{
					throw new MailException("Bad format in SubjectAltNames");
				}
				string type = StringHelper.Substring(entry, 0, colon).ToLower();
				string value = StringHelper.Substring(entry, colon + 1);
				int tag = 0;
				AsnElement name = new GeneralName
				{
					Text = value
				};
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
					throw new MailException(type + " not supported.");
				}
				name.SetTag(tag | 128);
				names.Add(name);
			}
			return names;
		}

		public static string FormatSubjectAltNames(byte[] data)
		{
			if (data[0] == 4)
			{
				NullElement wrapper = new NullElement();
				wrapper.Decode(data);
				data = wrapper.Data;
			}
			GeneralNameSet names = new GeneralNameSet();
			names.Decode(data);
			string text = "";
			for (int i = 0; i < names.Count(); i++)
			{
				GeneralName name = (GeneralName)names.GetItem(i);
				if (name.Text != null)
				{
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
							throw new MailException("SubjectAltName type is not supported.");
					}
					text += name.Text;
				}
			}
			return text;
		}

		public static int GetKeySizeBits(byte[] data)
		{
			return (new BigNumber(data).BitLength() + 7) / 8 * 8;
		}

		public static int GetPublicKeyBitLength(SubjectPublicKeyInfo info)
		{
			AsnElement key = info.PublicKey;
			int result;
			if (key is RsaPublicKey3)
			{
				RsaPublicKey3 rsaKey = (RsaPublicKey3)key;
				result = PemKeyHelper.GetKeySizeBits(rsaKey.Modulus.Data);
			}
			else if (key is IntegerValue)
			{
				IntegerValue dsaKey = (IntegerValue)key;
				result = PemKeyHelper.GetKeySizeBits(dsaKey.Data);
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public static string GetPublicKeyAlgorithmName(SubjectPublicKeyInfo info)
		{
			string oid = info.Algorithm.Oid.Value;
			string result;
			if (oid.Equals("1.2.840.113549.1.1.1"))
			{
				result = "RSA_RSA";
			}
			else if (oid.Equals("1.2.840.10040.4.1"))
			{
				result = "X957_DSA";
			}
			else if (oid.Equals("1.2.840.10045.2.1"))
			{
				result = "IdEcPublicKey";
			}
			else
			{
				result = "";
			}
			return result;
		}

		public static PublicKeyPart LoadPublicKey(SubjectPublicKeyInfo info)
		{
			PublicKeyPart result = null;
			AsnElement key = info.PublicKey;
			if (key is RsaPublicKey3)
			{
				try
				{
					CryptoProvider3 factory = CryptoProvider3.GetInstance("RSA");
					BigNumber modulus = new BigNumber(1, ((RsaPublicKey3)key).Modulus.Data);
					BigNumber exponent = new BigNumber(1, ((RsaPublicKey3)key).Exponent.Data);
					result = factory.GeneratePublic(new RsaPublicInput(modulus, exponent));
				}
				catch (Exception)
				{
					string message = "Could not validate key data.";
					throw new MailException(280, message);
				}
			}
			else if (key is IntegerValue)
			{
				try
				{
					IntegerTriple domain = new IntegerTriple();
					domain.Decode(info.Algorithm.Parameters.Encode());
					BigNumber publicValue = new BigNumber(1, ((IntegerValue)key).Data);
					BigNumber p = new BigNumber(1, domain.First.Data);
					BigNumber q = new BigNumber(1, domain.Second.Data);
					BigNumber g = new BigNumber(1, domain.Third.Data);
					IKeySpec spec = new DsaPublicInput(publicValue, p, q, g);
					result = CryptoProvider3.GetInstance("DSA").GeneratePublic(spec);
				}
				catch (Exception)
				{
					string message = "Could not validate key data.";
					throw new MailException(280, message);
				}
			}
			else if (key is RawOctetString)
			{
				try
				{
					CryptoProvider3 factory = CryptoProvider3.GetInstance("EC");
					string curveOid = ((ObjectIdentifier)info.Algorithm.Parameters).Value;
					EcCurve curve = EcKeyBase.LookupCurve(curveOid);
					IKeySpec spec = new EcPublicInput(EcKeyBase.DecodePublicPoint(((RawOctetString)key).Data, curveOid), curve);
					result = factory.GeneratePublic(spec);
				}
				catch (Exception)
				{
					string message = "Could not validate key data.";
					throw new MailException(280, message);
				}
			}
			else
			{
				string message = "Unrecognized public key format.";
				throw new MailException(280, message);
			}
			return result;
		}

		public static string ExportPublicKeyPem(SubjectPublicKeyInfo info)
		{
			byte[] encoded = info.Encode();
			string oid = info.Algorithm.Oid.Value;
			if (oid.Equals("1.2.840.113549.1.1.1"))
			{
				encoded = TextEncoder.EncodePem(encoded, "RSA PUBLIC KEY");
			}
			else if (oid.Equals("1.2.840.10040.4.1"))
			{
				encoded = TextEncoder.EncodePem(encoded, "DSA PUBLIC KEY");
			}
			return TextEncoder.GetUtf8String(encoded);
		}

		public static CertificateExtensionSet ExtractExtensionRequests(AttributeEntrySet attributes)
		{
			CertificateExtensionSet extensions = new CertificateExtensionSet();
			for (int i = 0; i < attributes.Count(); i++)
			{
				AttributeEntry attribute = (AttributeEntry)attributes.GetItem(i);
				if (attribute.TypeOid.Value.Equals("1.2.840.113549.1.9.14"))
				{
					Asn1Buffer buffer = new Asn1Buffer(attribute.ValueSet.GetItem(0).Data);
					int index = 0;
					while (true)
					{
						Asn1Buffer entry;
						try
						{
							entry = buffer.ReadNestedBufferAt(index);
						}
						catch (Exception)
						{
							break;
						}
						string oid = entry.ReadObjectIdentifierStringAt(0);
						Asn1Buffer value = entry.ReadNestedBufferAt(1);
						CertificateExtension extension = new CertificateExtension();
						extension.ObjectId.Value = oid;
						extension.Value.Data = value.Buffer;
						extension.Critical.IsPresent = false;
						extensions.Add(extension);
						index++;
					}
				}
			}
			return extensions;
		}

		public static ObjectList3 ConvertAttributes(CertificateExtensionSet extensions)
		{
			ObjectList3 list = new ObjectList3();
			for (int i = 0; i < extensions.Count(); i++)
			{
				CertificateExtension extension = (CertificateExtension)extensions.GetItem(i);
				list.Add(new NamedBinaryValue(extension.ObjectId.Value, extension.Value.Data, extension.Critical.IsSet() && extension.Critical.Data[0] != 0));
			}
			return list;
		}

		public static byte[] ReadAllFileBytes(string path)
		{
			FileLocator file = new FileLocator(path);
			byte[] result;
			if (!file.Exists())
			{
				result = ArchiveConstants.EmptyBytes;
			}
			else
			{
				ByteBuffer output = new ByteBuffer();
				byte[] buffer = new byte[65536];
				int read = 0;
				FileReader reader = null;
				try
				{
					reader = new FileReader(file);
					while ((read = reader.Read(buffer)) > 0)
					{
						output.Write(buffer, 0, read);
					}
					reader.Close();
				}
				catch (Exception)
				{
					throw new MailException(305, "Could not read file (" + file.GetPath() + ").");
				}
				finally
				{
					if (reader != null)
					{
						try
						{
							reader.Close();
						}
						catch (Exception)
						{
						}
					}
				}
				result = output.ToArray();
			}
			return result;
		}

		public static Certificate2 ParseCertificateRequest(string csr, string[] description)
		{
			Certificate2 certificate = null;
			if (new FileLocator(csr).Exists())
			{
				try
				{
					csr = TextEncoder.ToLatin1String(PemKeyHelper.ReadAllFileBytes(csr));
				}
				catch (Exception ex)
				{
					throw new MailException(303, "Failed to open CSR file.(error: " + MailException.GetMessage(ex) + ")");
				}
			}
			string newBegin = "-----BEGIN NEW CERTIFICATE REQUEST-----";
			string newEnd = "-----END NEW CERTIFICATE REQUEST-----";
			string begin = "-----BEGIN CERTIFICATE REQUEST-----";
			string end = "-----END CERTIFICATE REQUEST-----";
			byte[] der = null;
			if (csr.Contains(newBegin))
			{
				int start = csr.IndexOf(newBegin) + newBegin.Length;
				int stop = csr.IndexOf(newEnd);
				if (stop < start)
				{
					throw new MailException(0, "Cannot find \"" + newEnd + "\" in the CSR string.");
				}
				der = TextEncoder.DecodeBase64(StringHelper.Substring(csr, start, stop).Trim().Replace("\r", "").Replace("\n", ""));
			}
			else if (csr.Contains(begin))
			{
				int start = csr.IndexOf(begin) + begin.Length;
				int stop = csr.IndexOf(end);
				if (stop < start)
				{
					throw new MailException(0, "Cannot find \"" + end + "\" in the CSR string.");
				}
				der = TextEncoder.DecodeBase64(StringHelper.Substring(csr, start, stop).Trim().Replace("\r", "").Replace("\n", ""));
			}
			else
			{
				der = TextEncoder.GetLatin1Bytes(csr);
			}
			PrivateKeyWrapper request = new PrivateKeyWrapper();
			try
			{
				request.Decode(der);
			}
			catch (Exception ex)
			{
				throw new MailException(0, "Failed to parse CSR ASN.1 data.(error: " + MailException.GetMessage(ex) + ")");
			}
			try
			{
				Asn1Buffer buffer = new Asn1Buffer(der);
				byte[] requestInfo = buffer.ReadBytesAt(0);
				buffer = new Asn1Buffer(requestInfo);
				buffer.SkipToElement(1);
				byte[] signedData = TextEncoder.CopyRange(requestInfo, 0, buffer.GetPosition());
				if (!CryptoHelper.VerifySignatureSafe(PemKeyHelper.GetBcPublicKey(request.Header.PublicKeyInfo), CryptoHelper.StripLeadingZero(request.Key.Data), signedData, PemKeyHelper.SignatureHashName(request.Algorithm.Oid.Value)))
				{
					throw new Exception("Verify Failed.");
				}
			}
			catch (Exception ex)
			{
				throw new MailException(0, "Failed to verify CSR signature.(error: " + MailException.GetMessage(ex) + ")");
			}
			certificate = new Certificate2(TextEncoder.GetLatin1Bytes(PemKeyHelper.ExportPublicKeyPem(request.Header.PublicKeyInfo)));
			certificate.GetCertificateInfo().SetIsRequest(true);
			certificate.GetCertificateInfo().SetVersion("" + request.Header.Version.Number);
			certificate.GetCertificateInfo().SetSignatureAlgorithm(PemKeyHelper.OidToSignatureName(request.Algorithm.Oid.Value));
			certificate.GetCertificateInfo().SetSubject(PemKeyHelper.FormatDistinguishedName(request.Header.Subject.Name));
			certificate.GetCertificateInfo().SetExtensions(PemKeyHelper.ConvertAttributes(PemKeyHelper.ExtractExtensionRequests(request.Header.Attributes)));
			if (description != null && description.Length != 0)
			{
				string template = "Certificate Request:\n    Data:\n        Version: {0} (0x{1})\n        Subject: {2}\n        Subject Public Key Info:\n            Public Key Algorithm: {3}\n                Public-Key: ({4} bit)\n" + PemKeyHelper.FormatPublicKeyText(request.Header.PublicKeyInfo, "                ", 16, "\n") + "        Attributes:\n" + PemKeyHelper.FormatHexDump(request.Header.Attributes.Data, "            ", ":", false, 16, "\n") + "    Signature Algorithm: {5}\n" + PemKeyHelper.FormatHexDump(request.Key.Data, "         ", ":", false, 16, "\n");
				description[0] = template.Replace("{0}", certificate.GetVersion()).Replace("{1}", TextEncoder.ToHex(request.Header.Version.Number)).Replace("{2}", certificate.GetSubjectName()).Replace("{3}", certificate.GetKeyAlgorithm() + " (" + request.Header.PublicKeyInfo.Algorithm.Oid.Value + ")").Replace("{4}", "" + certificate.GetKeySize()).Replace("{5}", certificate.GetPublicKeyAlgorithm() + " (" + request.Algorithm.Oid.Value + ")");
			}
			return certificate;
		}

		public static string FormatHexDump(byte[] data, string indent, string separator, bool upperCase, int bytesPerLine, string lineBreak)
		{
			TextBuilder2 builder = new TextBuilder2();
			int index = 0;
			char[] digits = upperCase ? new char[]
			{
				'0',
				'1',
				'2',
				'3',
				'4',
				'5',
				'6',
				'7',
				'8',
				'9',
				'A',
				'B',
				'C',
				'D',
				'E',
				'F'
			} : new char[]
			{
				'0',
				'1',
				'2',
				'3',
				'4',
				'5',
				'6',
				'7',
				'8',
				'9',
				'a',
				'b',
				'c',
				'd',
				'e',
				'f'
			};
			while (index < data.Length)
			{
				if (index % bytesPerLine == 0)
				{
					builder.Append(indent);
				}
				builder.Append(digits[(int)(data[index] & 240) >> 4]);
				builder.Append(digits[(int)(data[index] & 15)]);
				builder.Append(separator);
				index++;
				if (index % bytesPerLine == 0 && index < data.Length)
				{
					builder.Append(lineBreak);
				}
			}
			builder.Append(lineBreak);
			return builder.ToString();
		}

		public static string FormatPublicKeyText(SubjectPublicKeyInfo info, string indent, int bytesPerLine, string lineBreak)
		{
			TextBuilder2 builder = new TextBuilder2();
			AsnElement key = info.PublicKey;
			if (key is RsaPublicKey3)
			{
				try
				{
					builder.Append(indent + "Modulus:\n");
					builder.Append(PemKeyHelper.FormatHexDump(((RsaPublicKey3)key).Modulus.Data, indent + "    ", ":", false, bytesPerLine, lineBreak));
					builder.Append(indent + "Exponent: ");
					BigNumber exponent = new BigNumber(1, ((RsaPublicKey3)key).Exponent.Data);
					builder.Append(exponent.IntValue() + " (0x");
					builder.Append(TextEncoder.ToHex(exponent.IntValue()));
					builder.Append(")\n");
				}
				catch (Exception)
				{
					builder.Append(indent + "Error!!!");
				}
			}
			else if (key is IntegerValue)
			{
				try
				{
					IntegerTriple domain = new IntegerTriple();
					domain.Decode(info.Algorithm.Parameters.Encode());
					builder.Append(indent + "pub:\n");
					builder.Append(PemKeyHelper.FormatHexDump(((IntegerValue)key).Data, indent + "    ", ":", false, bytesPerLine, lineBreak));
					builder.Append(indent + "P:\n");
					builder.Append(PemKeyHelper.FormatHexDump(domain.First.Data, indent + "    ", ":", false, bytesPerLine, lineBreak));
					builder.Append(indent + "Q:\n");
					builder.Append(PemKeyHelper.FormatHexDump(domain.Second.Data, indent + "    ", ":", false, bytesPerLine, lineBreak));
					builder.Append(indent + "G:\n");
					builder.Append(PemKeyHelper.FormatHexDump(domain.Third.Data, indent + "    ", ":", false, bytesPerLine, lineBreak));
				}
				catch (Exception)
				{
					builder.Append(indent + "Error!!!");
				}
			}
			else
			{
				builder.Append(indent + "Data:\n");
				builder.Append(PemKeyHelper.FormatHexDump(key.Data, indent + "    ", ":", false, 16, "\n"));
			}
			return builder.ToString();
		}

		public static object GetBcPublicKey(SubjectPublicKeyInfo info)
		{
			AsnElement key = info.PublicKey;
			object result;
			if (key is RsaPublicKey3)
			{
				try
				{
					RSAParameters parameters = new RSAParameters();
					parameters.Modulus = ((RsaPublicKey3)key).Modulus.Data;
					parameters.Exponent = ((RsaPublicKey3)key).Exponent.Data;
					result = parameters;
				}
				catch (Exception)
				{
					throw new MailException(0, "Failed to parse RSA public key.");
				}
			}
			else if (key is IntegerValue)
			{
				try
				{
					IntegerTriple domain = new IntegerTriple();
					domain.Decode(info.Algorithm.Parameters.Encode());
					DsaParameters parameters = new DsaParameters();
					parameters.Y = ((IntegerValue)key).Data;
					parameters.P = domain.First.Data;
					parameters.Q = domain.Second.Data;
					parameters.G = domain.Third.Data;
					result = parameters;
				}
				catch (Exception)
				{
					throw new MailException(0, "Failed to parse DSA public key.");
				}
			}
			else
			{
				throw new MailException(0, "Failed to parse public key.");
			}
			return result;
		}

		public static string SignatureHashName(string oid)
		{
			string result;
			if (oid.Equals("1.2.840.10040.4.3"))
			{
				result = "SHA1";
			}
			else if (oid.Equals("2.16.840.1.101.3.4.3.2"))
			{
				result = "SHA256";
			}
			else if (oid.Equals("1.2.840.113549.1.1.5"))
			{
				result = "SHA1";
			}
			else if (oid.Equals("1.2.840.113549.1.1.11"))
			{
				result = "SHA256";
			}
			else if (oid.Equals("1.2.840.113549.1.1.12"))
			{
				result = "SHA384";
			}
			else if (oid.Equals("1.2.840.113549.1.1.13"))
			{
				result = "SHA512";
			}
			else
			{
				string message = "Unknown signature Hash algorithm: " + oid + ".";
				throw new MailException(0, message);
			}
			return result;
		}

		public static byte[] BuildEncryptedPkcs8(string password, byte[] data)
		{
			int iterations = 2048;
			string pbes2Oid = "1.2.840.113549.1.5.13";
			string pbkdf2Oid = "1.2.840.113549.1.5.12";
			string cipherOid = "1.2.840.113549.3.7";
			byte[] salt = CryptoHelper.GenerateRandomBytes(8);
			byte[] iv = CryptoHelper.GenerateRandomBytes(8);
			Asn1Buffer outer = new Asn1Buffer();
			outer.WriteOctetString(salt);
			outer.WriteInteger(iterations);
			outer.SetSequenceTag();
			Asn1Buffer inner = new Asn1Buffer();
			inner.WriteObjectIdentifier(pbkdf2Oid);
			inner.WriteBuffer(outer);
			inner.SetSequenceTag();
			outer = new Asn1Buffer();
			outer.WriteBuffer(inner);
			inner = new Asn1Buffer();
			inner.WriteObjectIdentifier(cipherOid);
			inner.WriteOctetString(iv);
			inner.SetSequenceTag();
			outer.WriteBuffer(inner);
			outer.SetSequenceTag();
			inner = new Asn1Buffer();
			inner.WriteObjectIdentifier(pbes2Oid);
			inner.WriteBuffer(outer);
			inner.SetSequenceTag();
			outer = new Asn1Buffer();
			outer.WriteBuffer(inner);
			byte[] encrypted = PemKeyHelper.EncryptPemBodyWithOptions(data, password, "DES-EDE3-CBC", salt, "hmacsha1", iterations, iv);
			outer.WriteOctetString(encrypted);
			outer.SetSequenceTag();
			return outer.GetEncodedBytes();
		}

		public static string ConvertPrivateKey(string pem, string password)
		{
			string result;
			if (pem.Contains("RSA"))
			{
				EncryptedRsaKeyReader reader = new EncryptedRsaKeyReader(TextEncoder.DecodePem(TextEncoder.GetLatin1Bytes(pem), "RSA PRIVATE KEY"), "");
				RSAParameters parameters = new RSAParameters
				{
					Exponent = ((reader.PublicExponent == null) ? null : reader.PublicExponent.ToByteArray()),
					Modulus = ((reader.Modulus2 == null) ? null : reader.Modulus2.ToByteArray()),
					D = ((reader.PrivateExponent == null) ? null : reader.PrivateExponent.ToByteArray()),
					DP = ((reader.Exponent1 == null) ? null : reader.Exponent1.ToByteArray()),
					DQ = ((reader.Exponent2 == null) ? null : reader.Exponent2.ToByteArray()),
					P = ((reader.Prime1 == null) ? null : reader.Prime1.ToByteArray()),
					Q = ((reader.Prime2 == null) ? null : reader.Prime2.ToByteArray()),
					InverseQ = ((reader.Coefficient == null) ? null : reader.Coefficient.ToByteArray())
				};
				if (TextEncoder.IsNullOrEmpty(password))
				{
					result = PemKeyHelper.RsaToPem(parameters);
				}
				else
				{
					result = TextEncoder.ToLatin1String(PemKeyHelper.EncryptPrivateKeyPem(TextEncoder.DecodePem(TextEncoder.GetLatin1Bytes(PemKeyHelper.RsaToPem(parameters)), "RSA PRIVATE KEY"), "RSA PRIVATE KEY", password));
				}
			}
			else
			{
				EncryptedDsaKeyReader reader = new EncryptedDsaKeyReader(TextEncoder.DecodePem(TextEncoder.GetLatin1Bytes(pem), "DSA PRIVATE KEY"), "");
				DsaParameters parameters = new DsaParameters();
				parameters.P = ((reader.PrimeP == null) ? null : reader.PrimeP.ToByteArray());
				parameters.Q = ((reader.PrimeQ == null) ? null : reader.PrimeQ.ToByteArray());
				parameters.G = ((reader.GeneratorG == null) ? null : reader.GeneratorG.ToByteArray());
				parameters.X = ((reader.PrivateValueX == null) ? null : reader.PrivateValueX.ToByteArray());
				parameters.Y = ((reader.PublicValueY == null) ? null : reader.PublicValueY.ToByteArray());
				if (TextEncoder.IsNullOrEmpty(password))
				{
					result = PemKeyHelper.DsaToPem(parameters);
				}
				else
				{
					result = TextEncoder.ToLatin1String(PemKeyHelper.EncryptPrivateKeyPem(TextEncoder.DecodePem(TextEncoder.GetLatin1Bytes(PemKeyHelper.DsaToPem(parameters)), "DSA PRIVATE KEY"), "DSA PRIVATE KEY", password));
				}
			}
			return result;
		}

		public static string EncryptPrivateKeyText(string pem, string password)
		{
			byte[] der = null;
			if (pem.Contains("RSA"))
			{
				der = TextEncoder.DecodePem(TextEncoder.GetLatin1Bytes(pem), "RSA PRIVATE KEY");
			}
			else
			{
				der = TextEncoder.DecodePem(TextEncoder.GetLatin1Bytes(pem), "DSA PRIVATE KEY");
			}
			string result;
			if (TextEncoder.IsNullOrEmpty(password))
			{
				result = TextEncoder.ToLatin1String(TextEncoder.EncodePem(der, "PRIVATE KEY"));
			}
			else
			{
				result = TextEncoder.ToLatin1String(TextEncoder.EncodePem(PemKeyHelper.BuildEncryptedPkcs8(password, der), "ENCRYPTED PRIVATE KEY"));
			}
			return result;
		}
	}
}
