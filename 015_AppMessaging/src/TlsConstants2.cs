/*
 * Collects the protocol numbers, labels and lookup helpers that the TLS code shares: record
 * content types, handshake and alert codes, signature-scheme and group identifiers with their text
 * names, and the byte labels used in key derivation. The name and id helpers convert in both
 * directions. GetSignatureSchemeId, GetSignatureHashName, GetGroupId and GetFfdheKeySize throw
 * MailException on an unmapped input, while GetGroupName returns a descriptive string instead.
 * ParseQuotedList splits a comma-separated subject or alternative-name string, honouring quotes
 * and backslash escapes, and MatchesCommonName and MatchesSubjectAltName use it to test a host
 * name against certificate text. Every member apart from the empty public constructor is static or
 * const.
 */
using System;

namespace App.Messaging
{
    internal sealed class TlsConstants2
    {

        public const int KeyExchangeNull = 0;
        public const int KeyExchangeRsa = 1;
        public const int KeyExchangeDhe = 2;
        public const int KeyExchangeDheDss = 3;
        public const int KeyExchangeAnon = 4;
        public const int KeyExchangeEcdhe = 5;
        /// <summary>
        /// Protocol versions are the two-byte wire value held as one int, major version in the high
        /// byte and minor in the low, e.g. 771 = 0x0303 for TLS 1.2; the Draft values carry the
        /// 0x7F prefix of TLS 1.3 drafts, e.g. 32530 = 0x7F12 for draft 18.
        /// </summary>
        public const int ProtocolVersionSsl30 = 768;
        public const int ProtocolVersionTls10 = 769;
        public const int ProtocolVersionTls11 = 770;
        public const int ProtocolVersionTls12 = 771;
        public const int ProtocolVersionTls13 = 772;
        public const int ProtocolVersionDraft18 = 32530;
        public const int ProtocolVersionDraft19 = 32531;
        public const int ProtocolVersionDraft20 = 32532;
        public const int ProtocolVersionDraft21 = 32533;
        /// <summary>
        /// Shares the value 769 with ProtocolVersionTls10, so the two are interchangeable in any
        /// comparison.
        /// </summary>
        public const int ProtocolVersionTls10Legacy = 769;
        public const int CompressionNull = 0;
        public const int CompressionDeflate = 1;
        public const int CompressionReserved = 2;
        public const int ExtensionMaxFragment = 48;
        public const int SignatureDsa = 5;
        public const int SignatureRsa = 4;
        public const int SignatureEcdsa = 32;
        public const int ExtensionSignatureAlgorithms = 48;
        public const int ExtensionPadding = 512;
        public const int AlertLevelWarning = 0;
        public const int AlertLevelFatal = 0;
        public const int AlertLevelUnused = 1;
        public const int AlertLevelReserved = 2;
        /// <summary>
        /// Record content types run from 20 to 23; IsValidContentType accepts exactly this range.
        /// </summary>
        public const byte ContentTypeChangeCipherSpec = 20;
        public const byte ContentTypeAlert = 21;
        public const byte ContentTypeHandshake = 22;
        public const byte ContentTypeApplicationData = 23;
        /// <summary>
        /// Handshake message type codes as carried in the one-byte type field of a handshake
        /// header.
        /// </summary>
        public const byte HandshakeHelloRequest = 0;
        public const byte HandshakeClientHello = 1;
        public const byte HandshakeServerHello = 2;
        public const byte HandshakeNewSessionTicket = 3;
        public const byte HandshakeEndOfEarlyData = 4;
        public const byte HandshakeHelloRetryRequest = 5;
        public const byte HandshakeEncryptedExtensions = 6;
        public const byte HandshakeCertificate = 8;
        public const byte HandshakeKeyUpdate = 24;
        public const byte HandshakeCertificateRequest = 11;
        public const byte HandshakeServerKeyExchange = 12;
        public const byte HandshakeServerHelloDone = 13;
        public const byte HandshakeCertificateVerify = 14;
        public const byte HandshakeClientKeyExchange = 15;
        public const byte HandshakeCertificateStatus = 16;
        public const byte HandshakeFinished = 20;
        public const int CertificateTypeRsaSign = 1;
        public const int CertificateTypeDssSign = 2;
        public const int CertificateTypeUnused = 0;
        /// <summary>
        /// Alert description codes; GetAlertName names the codes from 0 to 100 that its switch
        /// lists, while the others, such as 86 and 109 to 120, fall through to its default string.
        /// </summary>
        public const int AlertUnexpectedMessage = 10;
        public const int AlertBadRecordMac = 20;
        public const int AlertDecryptionFailed = 21;
        public const int AlertRecordOverflow = 22;
        public const int AlertDecompressionFailure = 30;
        public const int AlertHandshakeFailure = 40;
        public const int AlertNoCertificate = 41;
        public const int AlertBadCertificate = 42;
        public const int AlertUnsupportedCertificate = 43;
        public const int AlertCertificateRevoked = 44;
        public const int AlertCertificateExpired = 45;
        public const int AlertCertificateUnknown = 46;
        public const int AlertIllegalParameter = 47;
        public const int AlertUnknownCa = 48;
        public const int AlertAccessDenied = 49;
        public const int AlertDecodeError = 50;
        public const int AlertDecryptError = 51;
        public const int AlertExportRestriction = 60;
        public const int AlertProtocolVersion = 70;
        public const int AlertInsufficientSecurity = 71;
        public const int AlertInternalError = 80;
        public const int AlertInappropriateFallback = 86;
        public const int AlertUserCanceled = 90;
        public const int AlertNoRenegotiation = 100;
        public const int AlertMissingExtension = 109;
        public const int AlertUnsupportedExtension = 110;
        public const int AlertCertificateUnobtainable = 111;
        public const int AlertUnrecognizedName = 112;
        public const int AlertBadCertificateStatus = 113;
        public const int AlertBadCertificateHashValue = 114;
        public const int AlertUnknownPskIdentity = 115;
        public const int AlertCertificateRequired = 116;
        public const int AlertNoApplicationProtocol = 120;
        public const int HashMd5Sha1 = 1;
        public const int HashSha1 = 1;
        public const int HashSha224 = 2;
        public const int HashSha256 = 3;
        public const int HashSha384 = 4;
        public const int HashSha512 = 5;
        public const int HashIntrinsic = 6;
        public const int HashSha1Legacy = 20;
        public const int SignatureAnonymous = 0;
        public const int SignatureRsaPkcs1 = 1;
        public const int SignatureDsaSha1 = 10;
        public const int SignatureEcdsaSha1 = 13;
        public const int SignatureRsaPss = 14;
        public const int SignatureEd25519 = 15;
        /// <summary>
        /// Base passed to Convert.ToInt32 by ParseHexByte, so escape digits are read as
        /// hexadecimal.
        /// </summary>
        public const int ParseRadix = 16;
        public const int SignatureEd448 = 19;
        public const int ExtensionServerName = 20;
        public const int ExtensionMaxFragmentLength = 40;
        public const int ExtensionClientCertificateUrl = 41;
        public const int ExtensionTrustedCaKeys = 42;
        public const int ExtensionTruncatedHmac = 43;
        public const int ExtensionStatusRequest = 44;
        public const int ExtensionUserMapping = 45;
        public const int ExtensionAlpn = 47;
        public const int ExtensionSct = 48;
        public const int ExtensionClientCertType = 49;
        /// <summary>
        /// GetGroupId returns these five values (23, 24, 25, 29, 30) for the elliptic-curve group
        /// names, and GetGroupName maps them back, so those two methods and these constants have to
        /// change together.
        /// </summary>
        public const int ExtensionSupportedGroups = 23;
        public const int ExtensionEcPointFormats = 24;
        public const int ExtensionSrp = 25;
        public const int ExtensionSignatureAlgorithmsCert = 29;
        public const int ExtensionKeyShare = 30;
        /// <summary>
        /// Text names that match the literals GetGroupId accepts and GetGroupName returns for the
        /// elliptic-curve groups.
        /// </summary>
        public const string GroupSecp256r1Name = "ecdhe_secp256r1";
        public const string GroupSecp384r1Name = "ecdhe_secp384r1";
        public const string GroupSecp521r1Name = "ecdhe_secp521r1";
        public const string GroupX25519Name = "ecdhe_x25519";
        public const string GroupX448Name = "ecdhe_x448";
        /// <summary>
        /// Finite-field group ids 256 to 260, each paired with a Name constant below and with a key
        /// size in GetFfdheKeySize.
        /// </summary>
        public const int GroupFfdhe2048 = 256;
        public const int GroupFfdhe3072 = 257;
        public const int GroupFfdhe4096 = 258;
        public const int GroupFfdhe6144 = 259;
        public const int GroupFfdhe8192 = 260;
        public const string GroupFfdhe2048Name = "ffdhe_2048";
        public const string GroupFfdhe3072Name = "ffdhe_3072";
        public const string GroupFfdhe4096Name = "ffdhe_4096";
        public const string GroupFfdhe6144Name = "ffdhe_6144";
        public const string GroupFfdhe8192Name = "ffdhe_8192";
        public const int PointFormatUncompressed = 0;
        public const int PointFormatCompressed = 1;
        /// <summary>
        /// Signature scheme ids are two-byte wire codes held as one int, e.g. 1025 = 0x0401, 1027 =
        /// 0x0403, 2052 = 0x0804; GetSignatureSchemeId produces them and GetSignatureHashName reads
        /// them.
        /// </summary>
        public const int SchemeRsaPkcs1Sha256 = 1025;
        public const int SchemeRsaPkcs1Sha384 = 1281;
        public const int SchemeRsaPkcs1Sha512 = 1537;
        public const string SchemeRsaPkcs1Sha256Name = "rsa_pkcs1_sha256";
        public const string SchemeRsaPkcs1Sha384Name = "rsa_pkcs1_sha384";
        public const string SchemeRsaPkcs1Sha512Name = "rsa_pkcs1_sha512";
        public const int SchemeEcdsaSecp256r1Sha256 = 1027;
        public const int SchemeEcdsaSecp384r1Sha384 = 1283;
        public const int SchemeEcdsaSecp521r1Sha512 = 1539;
        public const string SchemeEcdsaSecp256r1Sha256Name = "ecdsa_secp256r1_sha256";
        public const string SchemeEcdsaSecp384r1Sha384Name = "ecdsa_secp384r1_sha384";
        public const string SchemeEcdsaSecp521r1Sha512Name = "ecdsa_secp521r1_sha512";
        public const int SchemeRsaPssSha256 = 2052;
        public const int SchemeRsaPssSha384 = 2053;
        public const int SchemeRsaPssSha512 = 2054;
        public const string SchemeRsaPssSha256Name = "rsa_pss_sha256";
        public const string SchemeRsaPssSha384Name = "rsa_pss_sha384";
        public const string SchemeRsaPssSha512Name = "rsa_pss_sha512";
        public const int SchemeEd25519 = 2055;
        public const int SchemeEd448 = 2056;
        public const string SchemeEd25519Name = "ed25519";
        public const string SchemeEd448Name = "ed448";
        public const int SchemeRsaPssRsaeSha256 = 513;
        public const int SchemeRsaPssRsaeSha512 = 515;
        public const int CompressionMethodNone = 0;
        public const int CompressionMethodDeflate = 1;
        public const int CompressionMethodUnused = 0;
 /// <summary>
 /// Returns a new array holding first followed by second, and leaves both inputs unchanged.
 /// Example: {1,2} and {3,4,5} give {1,2,3,4,5}, with second copied in at offset 2. A null argument
 /// throws when its Length is read.
 /// </summary>
 internal static byte[] ConcatTwoArrays(byte[] first,byte[] second)

		{
			byte[] result = new byte[first.Length + second.Length];
			ArrayUtil.Copy(first, 0, result, 0, first.Length);
			ArrayUtil.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}

		/// <summary>
		/// Works like ConcatTwoArrays with three parts; third starts at first.Length +
		/// second.Length. Example: lengths 2, 3 and 1 put it at offset 5 of a 6-byte result.
		/// </summary>
		internal static byte[] ConcatThreeArrays(byte[] first, byte[] second, byte[] third)
		{
			byte[] result = new byte[first.Length + second.Length + third.Length];
			ArrayUtil.Copy(first, 0, result, 0, first.Length);
			ArrayUtil.Copy(second, 0, result, first.Length, second.Length);
			ArrayUtil.Copy(third, 0, result, first.Length + second.Length, third.Length);
			return result;
		}

		/// <summary>
		/// Returns the upper-case name for an alert description code, or the fixed unknown string
		/// for any code that is not listed. The earlyData flag matters only for code 1, which has
		/// no case of its own and otherwise falls through to the unknown string.
		/// </summary>
		internal static string GetAlertName(int code,bool earlyData)

		{
			// The non-short-circuit & evaluates both sides, so this is true only when code is 1
			// and earlyData is set.
			if (1 == code & earlyData)
			{
				return "ENDOFEARLYDATA";
			}
			switch (code)
			{
				case 0:
					return "CLOSE_NOTIFY";
				case 10:
					return "UNEXPECTED_MESSAGE";
				case 20:
					return "BAD_RECORD_MAC";
				case 21:
					return "DECRYPTION_FAILED";
				case 22:
					return "RECORD_OVERFLOW";
				case 30:
					return "DECOMPRESSION_FAILURE";
				case 40:
					return "HANDSHAKE_FAILURE";
				case 41:
					return "NO_CERTIFICATE_RESERVED";
				case 42:
					return "BAD_CERTIFICATE";
				case 43:
					return "UNSUPPORTED_CERTIFICATE";
				case 44:
					return "CERTIFICATE_REVOKED";
				case 45:
					return "CERTIFICATE_EXPIRED";
				case 46:
					return "CERTIFICATE_UNKNOWN";
				case 47:
					return "ILLEGAL_PARAMETER";
				case 48:
					return "UNKNOWN_CA";
				case 49:
					return "ACCESS_DENIED";
				case 50:
					return "DECODE_ERROR";
				case 51:
					return "DECRYPT_ERROR";
				case 60:
					return "EXPORT_RESTRICTION_RESERVED";
				case 70:
					return "PROTOCOL_VERSION";
				case 71:
					return "INSUFFICIENT_SECURITY";
				case 80:
					return "INTERNAL_ERROR";
				case 90:
					return "USER_CANCELED";
				case 100:
					return "NO_RENEGOTIATION";
			}
			return "UNKOWN_ALERT";
		}

		/// <summary>
		/// Accepts content types 20 through 23 inclusive. The upper bound comes from
		/// ExtensionSupportedGroups, which holds 23, the same value as ContentTypeApplicationData.
		/// </summary>
		internal static bool IsValidContentType(byte contentType)
		{
			if (contentType >= 20 && contentType <= TlsConstants2.ExtensionSupportedGroups)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses a hexadecimal digit string, e.g. "2C" gives 44; Convert.ToInt32 throws
		/// FormatException when the text holds a non-hex character.
		/// </summary>
		internal static int ParseHexByte(string hex)
		{
			return System.Convert.ToInt32(hex, TlsConstants2.ParseRadix);
		}

		/// <summary>
		/// Characters that ParseQuotedList takes literally after a backslash outside quotes: the
		/// distinguished-name specials plus the double quote. Any other character after a backslash
		/// starts a two-digit hex escape.
		/// </summary>
		internal static bool IsSpecialDnChar(char ch)
		{
			switch (ch)
			{
				case ',':
				case '=':
				case '+':
				case '<':
				case '>':
				case '#':
				case ':':
				case ';':
				case '\\':
					return true;
			}
			return ch == '"';
		}

		/// <summary>
		/// Splits text on commas that fall outside double quotes and trims each piece. Inside
		/// quotes, a backslash makes the next character literal and a closing quote ends the run
		/// without being stored. Outside quotes, a backslash is followed either by one special
		/// character or by two hex digits that become one char. Example: a\2Cb, "c,d" gives ["a,b",
		/// "c,d"].
		/// </summary>
		internal static ObjectList3 ParseQuotedList(string text)
		{
			string current = "";
			ObjectList3 items = new ObjectList3();
			// escaped and quoted are the two parser modes and can both be set; current accumulates
			// the piece in progress and hex holds escape digits.
			bool escaped = false;
			bool quoted = false;
			string hex = "";
			for (int index = 0; index < text.Length; index++)
			{
				char ch = text[index];
				if (quoted)
				{
					if (escaped)
					{
						current += ch.ToString();
						escaped = false;
					}
					else
					{
						if (ch == '\\')
						{
							escaped = true;
						}
						else
						{
							if (ch == '"')
							{
								quoted = false;
							}
							else
							{
								current += ch.ToString();
							}
						}
					}
				}
				else
				{
					if (escaped)
					{
						if (TlsConstants2.IsSpecialDnChar(ch))
						{
							current += ch.ToString();
							escaped = false;
						}
						else
						{
							// The first non-special character after the backslash is kept as the
							// first hex digit; the next character completes the pair.
							if (hex.Length == 0)
							{
								hex += ch.ToString();
							}
							else
							{
								// Second digit: the pair is parsed and appended as one char, so
								// "2C" becomes ',' and leaves escape mode.
								hex += ch.ToString();
								current += ((char)TlsConstants2.ParseHexByte(hex)).ToString();
								escaped = false;
							}
						}
					}
					else
					{
						if (ch == ',')
						{
							// An unquoted comma closes the current piece; two commas in a row
							// still add an empty string.
							items.Add(current.Trim());
							current = "";
						}
						else
						{
							if (ch == '\\')
							{
								escaped = true;
								// hex is cleared at the start of every escape, so digits from an
								// earlier escape do not carry over.
								hex = "";
							}
							else
							{
								if (ch == '"')
								{
									// The quote itself is not stored; text up to the closing quote
									// is kept verbatim, commas included.
									quoted = true;
								}
								else
								{
									current += ch.ToString();
								}
							}
						}
					}
				}
			}
			// The last piece is added only when non-empty, so a trailing comma adds no extra item;
			// whitespace-only text still adds an empty string after Trim.
			if (current.Length > 0)
			{
				items.Add(current.Trim());
			}
			return items;
		}

		/// <summary>
		/// Looks for the first element that starts with cn=, compared after lowercasing the whole
		/// element, and returns WildcardMatcher's result for host against the rest of it. Later CN
		/// elements are never examined, and a subject with no CN gives false. Because the element
		/// is lowercased, the name handed to the matcher is lowercase too.
		/// </summary>
		internal static bool MatchesCommonName(string subject, string host)

		{
			ObjectList3 parts = TlsConstants2.ParseQuotedList(subject);
			for (int index = 0; index < parts.GetCount(); index++)
			{
				string part = ((string)parts.GetItem(index)).ToLower();
				if (part.StartsWith("cn="))
				{
					return WildcardMatcher.Matches(host, StringHelper.Substring(part, 3), true);
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true as soon as any element is dns: or ip: followed by a name that
		/// WildcardMatcher accepts for host, e.g. "DNS:mail.test, DNS:*.test" is split into two
		/// lowercased elements and each is tried in turn. A null or empty value on either side
		/// returns false before any parsing.
		/// </summary>
		internal static bool MatchesSubjectAltName(string altNames, string host)

		{
			if (StringUtilities.IsNullOrEmpty(altNames) || StringUtilities.IsNullOrEmpty(host))
			{
				return false;
			}
			ObjectList3 parts = TlsConstants2.ParseQuotedList(altNames);
			for (int index = 0; index < parts.GetCount(); index++)
			{
				string part = ((string)parts.GetItem(index)).ToLower();
				if ((part.StartsWith("dns:") && WildcardMatcher.Matches(host, StringHelper.Substring(part, 4), true)) || (part.StartsWith("ip:") && WildcardMatcher.Matches(host, StringHelper.Substring(part, 3), true)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Maps a scheme name to its wire id with a case-insensitive comparison, e.g.
		/// "RSA_PSS_SHA256" gives 2052; any name not in the list throws MailException.
		/// </summary>
		internal static int GetSignatureSchemeId(string name)
		{
			if (StringUtilities.EqualsIgnoreCase(name, "rsa_pkcs1_sha256"))
			{
				return TlsConstants2.SchemeRsaPkcs1Sha256;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "rsa_pkcs1_sha384"))
			{
				return TlsConstants2.SchemeRsaPkcs1Sha384;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "rsa_pkcs1_sha512"))
			{
				return TlsConstants2.SchemeRsaPkcs1Sha512;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ecdsa_secp256r1_sha256"))
			{
				return TlsConstants2.SchemeEcdsaSecp256r1Sha256;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ecdsa_secp384r1_sha384"))
			{
				return TlsConstants2.SchemeEcdsaSecp384r1Sha384;
			}
			if (StringUtilities.EqualsIgnoreCase(name, TlsConstants2.SchemeEcdsaSecp521r1Sha512Name))
			{
				return TlsConstants2.SchemeEcdsaSecp521r1Sha512;
			}
			if (StringUtilities.EqualsIgnoreCase(name, TlsConstants2.SchemeRsaPssSha256Name))
			{
				return TlsConstants2.SchemeRsaPssSha256;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "rsa_pss_sha384"))
			{
				return TlsConstants2.SchemeRsaPssSha384;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "rsa_pss_sha512"))
			{
				return TlsConstants2.SchemeRsaPssSha512;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ed25519"))
			{
				return TlsConstants2.SchemeEd25519;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ed448"))
			{
				return TlsConstants2.SchemeEd448;
			}
			throw new MailException("Not supported signature scheme:" + name);
		}

		/// <summary>
		/// Gives the hash used by a scheme id for the RSA PKCS#1, ECDSA and RSA-PSS ids only, e.g.
		/// 1283 gives SHA384. Every other id, including SchemeEd25519, SchemeEd448 and the values
		/// 513 and 515, throws MailException.
		/// </summary>
		internal static string GetSignatureHashName(int scheme)
		{
			string hashName = "";
			switch (scheme)
			{
				case 1025:
				hashName = "SHA256";
				break;
				case 1281:
				hashName = "SHA384";
				break;
				case 1537:
				hashName = "SHA512";
				break;
				case 1027:
				hashName = "SHA256";
				break;
				case 1283:
				hashName = "SHA384";
				break;
				case 1539:
				hashName = "SHA512";
				break;
				case 2052:
				hashName = "SHA256";
				break;
				case 2053:
				hashName = "SHA384";
				break;
				case 2054:
				hashName = "SHA512";
				break;
				default:
				throw new MailException("Unknown signature scheme:" + scheme);
			}
			return hashName;
		}

		/// <summary>
		/// Maps a group name to its id case-insensitively: the ffdhe names go to 256 through 260
		/// and the ecdhe names to 23, 24, 25, 29 and 30, numbers shared with the Extension
		/// constants. Unknown names throw MailException, and GetGroupName is the inverse for these
		/// ten ids.
		/// </summary>
		internal static int GetGroupId(string name)

		{
			if (StringUtilities.EqualsIgnoreCase(name, "ffdhe_2048"))
			{
				return TlsConstants2.GroupFfdhe2048;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ffdhe_3072"))
			{
				return TlsConstants2.GroupFfdhe3072;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ffdhe_4096"))
			{
				return TlsConstants2.GroupFfdhe4096;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ffdhe_6144"))
			{
				return TlsConstants2.GroupFfdhe6144;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ffdhe_8192"))
			{
				return TlsConstants2.GroupFfdhe8192;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ecdhe_secp256r1"))
			{
				return TlsConstants2.ExtensionSupportedGroups;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ecdhe_secp384r1"))
			{
				return TlsConstants2.ExtensionEcPointFormats;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ecdhe_secp521r1"))
			{
				return TlsConstants2.ExtensionSrp;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ecdhe_x25519"))
			{
				return TlsConstants2.ExtensionSignatureAlgorithmsCert;
			}
			if (StringUtilities.EqualsIgnoreCase(name, "ecdhe_x448"))
			{
				return 30;
			}
			throw new MailException("Not supported group:" + name);
		}

		/// <summary>
		/// Inverse of GetGroupId. An unknown id does not throw but returns a message string that
		/// contains the id, so callers cannot rely on the result being a valid group name.
		/// </summary>
		internal static string GetGroupName(int groupId)
		{
			if (groupId == TlsConstants2.GroupFfdhe2048)
			{
				return TlsConstants2.GroupFfdhe2048Name;
			}
			if (groupId == TlsConstants2.GroupFfdhe3072)
			{
				return "ffdhe_3072";
			}
			if (groupId == TlsConstants2.GroupFfdhe4096)
			{
				return "ffdhe_4096";
			}
			if (groupId == TlsConstants2.GroupFfdhe6144)
			{
				return "ffdhe_6144";
			}
			if (groupId == TlsConstants2.GroupFfdhe8192)
			{
				return "ffdhe_8192";
			}

			if (groupId == TlsConstants2.ExtensionSupportedGroups)
			{
				return "ecdhe_secp256r1";
			}
			if (groupId == TlsConstants2.ExtensionEcPointFormats)
			{
				return "ecdhe_secp384r1";
			}
			if (groupId == TlsConstants2.ExtensionSrp)
			{
				return "ecdhe_secp521r1";
			}
			if (groupId == TlsConstants2.ExtensionSignatureAlgorithmsCert)
			{
				return "ecdhe_x25519";
			}
			if (groupId == 30)
			{
				return "ecdhe_x448";
			}
			return "Unknown group name for id: " + groupId;
		}

		/// <summary>
		/// Returns the modulus size in bits for the five ffdhe group ids, e.g. 257 gives 3072;
		/// every other id, the elliptic-curve ones included, throws MailException.
		/// </summary>
		internal static int GetFfdheKeySize(int groupId)

		{
			if (groupId == TlsConstants2.GroupFfdhe2048)
			{
				return 2048;
			}
			if (groupId == TlsConstants2.GroupFfdhe3072)
			{
				return 3072;
			}
			if (groupId == TlsConstants2.GroupFfdhe4096)
			{
				return 4096;
			}
			if (groupId == TlsConstants2.GroupFfdhe6144)
			{
				return 6144;
			}
			if (groupId == TlsConstants2.GroupFfdhe8192)
			{
				return 8192;
			}
			throw new MailException("Not supported gid:" + groupId);
		}
        public TlsConstants2()
        {
        }

        /// <summary>
        /// Labels are encoded once from fixed strings by StringUtilities.ToBytes and returned or
        /// passed as shared static instances, e.g. by GetFinishedLabel, so callers must copy them
        /// rather than write into them.
        /// </summary>
        public static byte[] MasterSecretLabel = StringUtilities.ToBytes("master secret");

        public static byte[] ClientFinishedLabel = StringUtilities.ToBytes("client finished");

        public static byte[] ServerFinishedLabel = StringUtilities.ToBytes("server finished");

        public static byte[] KeyExpansionLabel = StringUtilities.ToBytes("key expansion");

        public static byte[] ClientWriteKeyLabel = StringUtilities.ToBytes("client write key");

        public static byte[] ServerWriteKeyLabel = StringUtilities.ToBytes("server write key");

        public static byte[] IvBlockLabel = StringUtilities.ToBytes("IV block");

        /// <summary>
        /// SSL 3.0 sender markers, which GetFinishedLabel returns in place of the finished labels
        /// when the protocol version is 768.
        /// </summary>
        public static byte[] ClientSenderLabel = StringUtilities.ToBytes("CLNT");

        public static byte[] ServerSenderLabel = StringUtilities.ToBytes("SRVR");

        public static uint ErrorCodeZero = 0U;

        public static uint ErrorCodeFirst = 2148204801U;

        public static uint ErrorCodeSecond = 2148204809U;

        /// <summary>
        /// Labels for the TLS 1.3 key schedule; both the long forms and the short forms such as "c
        /// hs traffic" are kept.
        /// </summary>
        public static byte[] ExternalPskBinderLabel = StringUtilities.ToBytes("external psk binder key");

        public static byte[] ResumptionPskBinderLabel = StringUtilities.ToBytes("resumption psk binder key");

        public static byte[] ClientEarlyTrafficLabel = StringUtilities.ToBytes("client early traffic secret");

        public static byte[] EarlyExporterLabel = StringUtilities.ToBytes("early exporter master secret");

        public static byte[] ClientHandshakeTrafficLabel = StringUtilities.ToBytes("client handshake traffic secret");

        public static byte[] ServerHandshakeTrafficLabel = StringUtilities.ToBytes("server handshake traffic secret");

        public static byte[] ClientAppTrafficLabel = StringUtilities.ToBytes("client application traffic secret");

        public static byte[] ServerAppTrafficLabel = StringUtilities.ToBytes("server application traffic secret");

        public static byte[] ExporterMasterLabel = StringUtilities.ToBytes("exporter master secret");

        public static byte[] ResumptionMasterLabel = StringUtilities.ToBytes("resumption master secret");

        public static byte[] FinishedLabel = StringUtilities.ToBytes("finished");

        /// <summary>
        /// Context strings for the TLS 1.3 CertificateVerify; ComputeCertificateVerify writes one
        /// of them after 64 bytes of value 32 and before a zero byte.
        /// </summary>
        public static byte[] ServerCertVerifyLabel = StringUtilities.ToBytes("TLS 1.3, server CertificateVerify");

        public static byte[] ClientCertVerifyLabel = StringUtilities.ToBytes("TLS 1.3, client CertificateVerify");

        public static byte[] ClientHandshakeLabel = StringUtilities.ToBytes("c hs traffic");

        public static byte[] ServerHandshakeLabel = StringUtilities.ToBytes("s hs traffic");

        public static byte[] ClientAppLabel = StringUtilities.ToBytes("c ap traffic");

        public static byte[] ServerAppLabel = StringUtilities.ToBytes("s ap traffic");

        public static byte[] DerivedLabel = StringUtilities.ToBytes("derived");

        public static byte[] EmptyLabel = StringUtilities.ToBytes("");

        public static byte[] Tls13PrefixLabel = StringUtilities.ToBytes("TLS 1.3, ");

        /// <summary>
        /// Two eight-byte markers that differ only in the last byte: 1 here and 0 in
        /// DowngradeTls12Marker.
        /// </summary>
        public static byte[] DowngradeTls13Marker = new byte[]
        {
            68,
            79,
            87,
            78,
            71,
            82,
            68,
            1
        };

        public static byte[] DowngradeTls12Marker = new byte[]
        {
            68,
            79,
            87,
            78,
            71,
            82,
            68,
            0
        };

    }
}
