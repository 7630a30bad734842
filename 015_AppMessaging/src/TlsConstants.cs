/*
 * Holds the shared byte-string labels and numeric codes for the TLS handshake, plus helpers that
 * use them. The helpers join byte arrays, name alert codes, check record content types, and map
 * signature-scheme and group names to and from their numeric ids. ParseEscapedList splits an
 * escaped, comma-separated subject string, using IsSpecialChar and ParseHex for escapes.
 * MatchesCommonName and MatchesSubjectAltName build on it to test a host name through
 * WildcardMatcher. The static byte-array fields are single instances shared by every caller, so
 * callers must treat them as read-only.
 */
using System;

namespace App.Messaging
{
internal sealed class TlsConstants
{
	public TlsConstants()
	{
	}

	/// <summary>
	/// Latin-1 bytes of the single wildcard character; the array is shared, so callers must not
	/// write into it.
	/// </summary>
	public static byte[] WildcardBytes = StringUtil2.GetLatin1Bytes("*");

	/// <summary>
	/// ASCII label bytes for the pre-TLS 1.3 key schedule. TlsContext.PrfWithSeed puts a non-empty
	/// label in front of the seed before the PRF runs.
	/// </summary>
	public static byte[] MasterSecretLabel = StringUtil2.GetAsciiBytes("master secret");

	public static byte[] ClientFinishedLabel = StringUtil2.GetAsciiBytes("client finished");

	public static byte[] ServerFinishedLabel = StringUtil2.GetAsciiBytes("server finished");

	public static byte[] KeyExpansionLabel = StringUtil2.GetAsciiBytes("key expansion");

	public static byte[] ClientWriteKeyLabel = StringUtil2.GetAsciiBytes("client write key");

	public static byte[] ServerWriteKeyLabel = StringUtil2.GetAsciiBytes("server write key");

	public static byte[] IvBlockLabel = StringUtil2.GetAsciiBytes("IV block");

	/// <summary>
	/// Four-byte sender values. TlsContext.SenderLabelFor returns these only for SSL 3.0, in place
	/// of the finished labels.
	/// </summary>
	public static byte[] ClientSenderLabel = StringUtil2.GetAsciiBytes("CLNT");

	public static byte[] ServerSenderLabel = StringUtil2.GetAsciiBytes("SRVR");

	public static uint SslMacPadZero = 0u;

	public static uint TlsSecpFlagA = 2148204801u;

	public static uint TlsSecpFlagB = 2148204809u;

	public const int GroupShiftTwelve = 12;

	public const int GroupShiftFortyEight = 48;

	public const int GroupShiftOneNinetyTwo = 192;

	public const int ExtensionTypeServerName = 768;

	public const int ExtensionGroupMask = 3072;

	public const int ExtensionReserved = 12288;

	public const string InternalLabel = "Internal";

	public const int LevelNone = 0;

	public const int LevelWarning = 1;

	public const int LevelFatal = 2;

	public const int StatusPending = 3;

	public const int StatusComplete = 4;

	public const int StatusFailed = 5;

	/// <summary>
	/// Two-byte protocol version numbers as carried on the wire (major byte times 256 plus minor),
	/// e.g. 3 * 256 + 3 = 771; TlsContext compares ProtocolVersion against these values.
	/// </summary>
	public const int VersionSsl30 = 768;

	public const int VersionTls10 = 769;

	public const int VersionTls11 = 770;

	public const int VersionTls12 = 771;

	public const int VersionTls13 = 772;

	/// <summary>
	/// Same value as VersionTls10.
	/// </summary>
	public const int VersionTls10Legacy = 769;

	public const int CompressionNull = 0;

	public const int CompressionDeflate = 1;

	public const int CompressionReserved = 2;

	public const int KeyExchangeRsaSize = 48;

	public const int CipherSuiteCount = 5;

	public const int CipherSuiteRounds = 4;

	public const int MacLength32 = 32;

	public const int KeyBlockLength48 = 48;

	public const int MaxFragmentLength512 = 512;

	public const int ExtensionNoneValue = 0;

	/// <summary>
	/// Record content types. IsRecordContentType accepts exactly the range these four values cover,
	/// 20 through 23.
	/// </summary>
	public const byte ContentTypeChangeCipherSpec = 20;

	public const byte ContentTypeAlert = 21;

	public const byte ContentTypeHandshake = 22;

	public const byte ContentTypeApplicationData = 23;

	public const int ExtensionEmptyValue = 0;

	public const byte HandshakeHelloRequest = 0;

	public const byte HandshakeClientHello = 1;

	public const byte HandshakeServerHello = 2;

	public const byte HandshakeCertificate = 3;

	public const byte HandshakeServerKeyExchange = 4;

	public const byte HandshakeCertificateRequest = 5;

	public const byte HandshakeServerHelloDone = 6;

	public const byte HandshakeCertificateVerify = 8;

	public const int ExtensionFlagOne = 1;

	public const int ExtensionFlagTwo = 2;

	public const byte HandshakeEncryptedExtensions = 24;

	public const int ExtensionPadding = 254;

	public const int ExtensionSupportedGroupsOne = 1;

	public const int ExtensionStatusRequest = 2;

	public const int ExtensionSignatureAlgorithms = 3;

	public const int ExtensionUseSrtp = 4;

	public const int ExtensionHeartbeat = 5;

	public const int ExtensionAlpn = 6;

	public const int ExtensionStatusRequestV2 = 7;

	public const int ExtensionSignedCertificateTimestamp = 8;

	public const int ExtensionClientCertType = 9;

	public const int ExtensionServerCertType = 10;

	public const int ExtensionPadding11 = 11;

	public const int ExtensionEncryptThenMac = 12;

	public const int ExtensionExtendedMasterSecret = 13;

	public const int ExtensionTokenBinding = 14;

	public const int ExtensionCachedInfo = 15;

	public const int ExtensionCompressCertificate = 16;

	public const int ExtensionRecordSizeLimit = 17;

	public const int ExtensionDelegatedCredential = 18;

	public const int ExtensionSessionTicket = 19;

	public const int ExtensionPreSharedKey = 20;

	public const int ExtensionEarlyData = 21;

	public const int ExtensionSupportedVersions = 22;

	public const int ExtensionCookie = 23;

	public const int ExtensionPskKeyExchangeModes = 24;

	public const int ExtensionCertificateAuthorities = 25;

	public const int ExtensionKeyShare = 29;

	public const int ExtensionQuicTransportParameters = 30;

	public const int ExtensionRenegotiationInfo = 0xff01;

	public const int ExtensionRenegotiationInfoLegacy = 0xff02;

	public const byte SupportedGroupsCurve = 11;

	public const byte ExtensionFormatsRaw = 12;

	public const byte ExtensionFormatUncompressed = 13;

	public const byte ExtensionFormatCompressed = 14;

	public const byte ExtensionFormatHybrid = 15;

	public const byte ExtensionFormatEnd = 16;

	public const byte ExtensionFormatLast = 20;

	public const int CertificateTypeRsa = 1;

	public const int CertificateTypeDss = 2;

	public const int CertificateTypeNone = 0;

	public const int ClientCertTypeEcdsa = 10;

	public const int KeyExchangeDhe = 20;

	public const int KeyExchangeEcdhe = 21;

	public const int KeyExchangePsk = 22;

	public const int KeyExchangeRsaPsk = 30;

	public const int AlertLevelSeries40 = 40;

	public const int AlertDescriptionCloseNotifyEx = 41;

	public const int AlertDescriptionReserved42 = 42;

	public const int AlertDescriptionReserved43 = 43;

	public const int AlertDescriptionReserved44 = 44;

	public const int AlertDescriptionReserved45 = 45;

	public const int AlertDescriptionReserved46 = 46;

	public const int AlertDescriptionReserved47 = 47;

	public const int AlertDescriptionReserved48 = 48;

	public const int AlertDescriptionReserved49 = 49;

	public const int AlertDescriptionReserved50 = 50;

	public const int AlertDescriptionReserved51 = 51;

	public const int AlertDescriptionReserved60 = 60;

	public const int AlertDescriptionProtocolVersion = 70;

	public const int AlertDescriptionInsufficientSecurity = 71;

	public const int AlertDescriptionInternalError = 80;

	public const int AlertDescriptionInappropriateFallback = 86;

	public const int AlertDescriptionUserCanceled = 90;

	public const int AlertDescriptionNoRenegotiation = 100;

	public const int AlertDescriptionMissingExtension = 109;

	public const int AlertDescriptionUnsupportedExtension = 110;

	public const int AlertDescriptionCertificateUnobtainable = 111;

	public const int AlertDescriptionUnrecognizedName = 112;

	public const int AlertDescriptionBadCertificateStatus = 113;

	public const int AlertDescriptionBadCertificateHashValue = 114;

	public const int AlertDescriptionUnknownPskIdentity = 115;

	public const int AlertDescriptionCertificateRequired = 116;

	public const int AlertDescriptionNoApplicationProtocol = 120;

	public const int HashNone = 1;

	public const int HashMd5 = 1;

	public const int HashSha1 = 2;

	public const int HashSha224 = 3;

	public const int HashSha256 = 4;

	public const int HashSha384 = 5;

	public const int HashSha512 = 6;

	public const int SignatureAnonymous = 20;

	public const int SignatureRsa = 0;

	public const int SignatureDsa = 1;

	public const int SignatureEcdsa = 10;

	public const int SignatureEd25519Reserved = 11;

	public const int SignatureRsaPss = 13;

	public const int SignatureEd448Reserved = 14;

	public const int NamedCurveSecp256r1 = 15;

	public const int NamedCurveSecp384r1 = 16;

	public const int NamedCurveSecp521r1 = 19;

	public const int NamedCurveX25519Reserved = 20;

	public const int NamedCurveX448Reserved = 41;

	public const int NamedCurveFfdhe2048 = 42;

	public const int NamedCurveFfdhe3072 = 43;

	public const int NamedCurveFfdhe4096 = 44;

	public const int NamedCurveFfdhe6144 = 45;

	public const int NamedCurveFfdhe8192 = 47;

	public const int PointFormatUncompressedList = 48;

	public const int PointFormatListEnd = 49;

	public const int PointFormatHybridList = 51;

	public const int EcPointFormatRaw = 23;

	public const int EcPointFormatAll = 24;

	public const int EcPointFormatNone = 25;

	public const int EcCurveX25519Id = 29;

	public const int EcCurveX448Id = 30;

	/// <summary>
	/// Group names accepted case-insensitively by GroupNameToId and returned by GroupIdToName.
	/// </summary>
	public const string GroupNameSecp256r1 = "ecdhe_secp256r1";

	public const string GroupNameSecp384r1 = "ecdhe_secp384r1";

	public const string GroupNameSecp521r1 = "ecdhe_secp521r1";

	public const string GroupNameX25519 = "ecdhe_x25519";

	public const string GroupNameX448 = "ecdhe_x448";

	/// <summary>
	/// These five ids are the values GroupNameToId returns for the ffdhe names. GroupIdToKeySize
	/// maps them to 2048 through 8192 bits.
	/// </summary>
	public const int GroupIdFfdhe2048 = 256;

	public const int GroupIdFfdhe3072 = 257;

	public const int GroupIdFfdhe4096 = 258;

	public const int GroupIdFfdhe6144 = 259;

	public const int GroupIdFfdhe8192 = 260;

	public const string GroupNameFfdhe2048 = "ffdhe_2048";

	public const string GroupNameFfdhe3072 = "ffdhe_3072";

	public const string GroupNameFfdhe4096 = "ffdhe_4096";

	public const string GroupNameFfdhe6144 = "ffdhe_6144";

	public const string GroupNameFfdhe8192 = "ffdhe_8192";

	public const int SigSchemeNoneId = 0;

	public const int SigSchemeReservedId = 1;

	/// <summary>
	/// Hex forms of the ids used by SignatureSchemeToId and SignatureSchemeName, e.g. 0x401 = 4 *
	/// 256 + 1 = 1025.
	/// </summary>
	public const int SigSchemeRsaPkcs1Sha256 = 0x401;

	public const int SigSchemeRsaPkcs1Sha384 = 0x501;

	public const int SigSchemeRsaPkcs1Sha512 = 0x601;

	public const string SigSchemeNameRsaPkcs1Sha256 = "rsa_pkcs1_sha256";

	public const string SigSchemeNameRsaPkcs1Sha384 = "rsa_pkcs1_sha384";

	public const string SigSchemeNameRsaPkcs1Sha512 = "rsa_pkcs1_sha512";

	public const int SigSchemeEcdsaSecp256r1Sha256 = 0x403;

	public const int SigSchemeEcdsaSecp384r1Sha384 = 0x503;

	public const int SigSchemeEcdsaSecp521r1Sha512 = 0x603;

	public const string SigSchemeNameEcdsaSecp256r1Sha256 = "ecdsa_secp256r1_sha256";

	public const string SigSchemeNameEcdsaSecp384r1Sha384 = "ecdsa_secp384r1_sha384";

	public const string SigSchemeNameEcdsaSecp521r1Sha512 = "ecdsa_secp521r1_sha512";

	public const int SigSchemeRsaPssSha256 = 0x804;

	public const int SigSchemeRsaPssSha384 = 0x805;

	public const int SigSchemeRsaPssSha512 = 0x806;

	public const string SigSchemeNameRsaPssSha256 = "rsa_pss_sha256";

	public const string SigSchemeNameRsaPssSha384 = "rsa_pss_sha384";

	public const string SigSchemeNameRsaPssSha512 = "rsa_pss_sha512";

	/// <summary>
	/// Ids 0x807 = 2055 and 0x808 = 2056 have names, but HashAlgorithmName has no entry for them
	/// and throws.
	/// </summary>
	public const int SigSchemeEd25519 = 0x807;

	public const int SigSchemeEd448 = 0x808;

	public const string SigSchemeNameEd25519 = "ed25519";

	public const string SigSchemeNameEd448 = "ed448";

	public const int SigAlgSha256Legacy = 513;

	public const int SigAlgSha512Legacy = 515;

	public const int PskKeyExchangeModeNone = 0;

	public const int PskKeyExchangeModeDhe = 1;

	public const int PskKeyExchangeModeDefault = 0;

	/// <summary>
	/// Eight bytes each, identical except for the last byte.
	/// </summary>
	public static byte[] DowngradeTlsOneThree = new byte[]{68, 79, 87, 78, 71, 82, 68, 1};
	public static byte[] DowngradeTlsOneTwo = new byte[]{68, 79, 87, 78, 71, 82, 68, 0};
	/// <summary>
	/// Zero-length array shared by all callers.
	/// </summary>
	public static byte[] EmptyBytes = new byte[0];

	/// <summary>
	/// ASCII labels for the TLS 1.3 key schedule, next to the CertificateVerify context strings
	/// that TlsContext.CertificateVerifyHash appends.
	/// </summary>
	public static byte[] ExternalPskBinderLabel = StringUtil2.GetAsciiBytes("external psk binder key");

	public static byte[] ResumptionPskBinderLabel = StringUtil2.GetAsciiBytes("resumption psk binder key");

	public static byte[] ClientEarlyTrafficLabel = StringUtil2.GetAsciiBytes("client early traffic secret");

	public static byte[] EarlyExporterLabel = StringUtil2.GetAsciiBytes("early exporter master secret");

	public static byte[] ExporterMasterLabel = StringUtil2.GetAsciiBytes("exporter master secret");

	public static byte[] ResumptionMasterLabel = StringUtil2.GetAsciiBytes("resumption master secret");

	public static byte[] FinishedLabel = StringUtil2.GetAsciiBytes("finished");

	/// <summary>
	/// Placed after 64 bytes of value 32 and before a zero byte in the data that
	/// CertificateVerifyHash hashes.
	/// </summary>
	public static byte[] ServerCertVerifyContext = StringUtil2.GetAsciiBytes("TLS 1.3, server CertificateVerify");

	public static byte[] ClientCertVerifyContext = StringUtil2.GetAsciiBytes("TLS 1.3, client CertificateVerify");

	public static byte[] ClientHandshakeTrafficLabel = StringUtil2.GetAsciiBytes("c hs traffic");

	public static byte[] ServerHandshakeTrafficLabel = StringUtil2.GetAsciiBytes("s hs traffic");

	public static byte[] ClientAppTrafficLabel = StringUtil2.GetAsciiBytes("c ap traffic");

	public static byte[] ServerAppTrafficLabel = StringUtil2.GetAsciiBytes("s ap traffic");

	public static byte[] DerivedLabel = StringUtil2.GetAsciiBytes("derived");

	/// <summary>
	/// Zero-length label; TlsContext.PrfWithSeed sees Length 0 and passes the seed through
	/// unchanged.
	/// </summary>
	public static byte[] EmptyLabel = StringUtil2.GetAsciiBytes("");

	/// <summary>
	/// Returns a new array holding first followed by second, e.g. {1,2} and {3} give {1,2,3}. Empty
	/// inputs are fine, but a null input throws when its Length is read.
	/// </summary>
	internal static byte[] ConcatBytes(byte[] first, byte[] second)
	{
		byte[] result = new byte[first.Length + second.Length];
		ArrayUtil.Copy(first, 0, result, 0, first.Length);
		ArrayUtil.Copy(second, 0, result, first.Length, second.Length);
		return result;
	}

	/// <summary>
	/// Three-way form of ConcatBytes. The third block starts at offset first.Length +
	/// second.Length.
	/// </summary>
	internal static byte[] ConcatBytesThree(byte[] first, byte[] second, byte[] third)
	{
		byte[] result = new byte[first.Length + second.Length + third.Length];
		ArrayUtil.Copy(first, 0, result, 0, first.Length);
		ArrayUtil.Copy(second, 0, result, first.Length, second.Length);
		ArrayUtil.Copy(third, 0, result, first.Length + second.Length, third.Length);
		return result;
	}

	/// <summary>
	/// Turns an alert description code into an upper-case name for messages. Code 1 only has a name
	/// when tls13 is true.
	/// </summary>
	internal static string AlertName(int code, bool tls13)
	{
		// Uses the non-short-circuit & on two bools, so both sides are evaluated. This check runs
		// before the switch, so code 1 with tls13 false falls through to the unknown result.
		if (1 == code & tls13)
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
		// Reached for any code not listed above, including 86, 109 to 116 and 120, even though
		// this class defines constants for them.
		return "UNKOWN_ALERT";
	}

	/// <summary>
	/// True only for 20 to 23 inclusive, e.g. 22 gives true and 24 gives false.
	/// </summary>
	internal static bool IsRecordContentType(byte contentType)
	{
		if (contentType >= 20 && contentType <= 23)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads the text as base-16, e.g. "41" gives 65. Convert.ToInt32 throws on characters that are
	/// not hex digits.
	/// </summary>
	internal static int ParseHex(string text)
	{
		return System.Convert.ToInt32(text, 16);
	}

	/// <summary>
	/// The characters that may follow a backslash and be taken literally by ParseEscapedList. Any
	/// other character after a backslash starts a two-digit hex escape.
	/// </summary>
	internal static bool IsSpecialChar(char ch)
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
		case '"':
			return true;
		}
		return false;
	}

	/// <summary>
	/// Splits a comma-separated string into trimmed items, honouring backslash escapes and double
	/// quotes, with a character-by-character state machine. For example, CN=a\,b, O="x,y" gives
	/// "CN=a,b" and "O=x,y", and a\41b gives "aAb". Empty items between commas are kept, e.g. ",,"
	/// gives two empty strings. A trailing empty segment is dropped, but a whitespace-only final
	/// segment becomes an empty item. A null text throws on text.Length.
	/// </summary>
	internal static ObjectList ParseEscapedList(string text)
	{
		string current = "";
		ObjectList list = new ObjectList();
		// escaped is set after a backslash; quoted is set between double quotes; hex collects the
		// first digit of a two-digit escape.
		bool escaped = false;
		bool quoted = false;
		string hex = "";
		for (int i = 0; i < text.Length; i++)
		{
			char ch = text[i];
			// Inside quotes, commas do not split, and a backslash makes the next character literal
			// without hex decoding. If the closing quote is missing, the rest of the text stays in
			// the current item.
			if (quoted)
			{
				if (escaped)
				{
					current += ch.ToString();
					escaped = false;
				}
				else if (ch == '\\')
				{
					escaped = true;
				}
				else if (ch == '"')
				{
					quoted = false;
				}
				else
				{
					current += ch.ToString();
				}
			}
			else if (escaped)
			{
				// Outside quotes, a special character after a backslash is taken as-is. Otherwise
				// two characters are collected and decoded as one hex character code.
				if (IsSpecialChar(ch))
				{
					current += ch.ToString();
					escaped = false;
				}
				else if (hex.Length == 0)
				{
					// First hex digit; escaped stays true so that the next character completes the
					// pair.
					hex += ch.ToString();
				}
				else
				{
					// Second digit, e.g. "4" then "1" gives 0x41 = 65, which is 'A'. A backslash
					// or a single hex digit left unfinished at the end of the text is dropped.
					hex += ch.ToString();
					current += ((char)ParseHex(hex)).ToString();
					escaped = false;
				}
			}
			else if (ch == ',')
			{
				// An unquoted, unescaped comma ends the current item, which is trimmed before it
				// is stored.
				list.Add(current.Trim());
				current = "";
			}
			else if (ch == '\\')
			{
				// hex is reset here, so each escape starts with a fresh digit buffer.
				escaped = true;
				hex = "";
			}
			else if (ch == '"')
			{
				quoted = true;
			}
			else
			{
				current += ch.ToString();
			}
		}
		// Keeps the last item unless nothing at all followed the final comma.
		if (current.Length > 0)
		{
			list.Add(current.Trim());
		}
		return list;
	}

	/// <summary>
	/// Splits the subject, lowercases each part and stops at the first part that starts with "cn=".
	/// The result of matching the host against that part decides the answer, so later CN parts are
	/// never tried. A part written as "CN = x" does not start with "cn=" and is skipped.
	/// </summary>
	internal static bool MatchesCommonName(string subject, string host)
	{
		ObjectList parts = ParseEscapedList(subject);
		for (int i = 0; i < parts.Count(); i++)
		{
			string part = ((string)parts.Get(i)).ToLower();
			if (part.StartsWith("cn="))
			{
				// Passes the part from index 3 onward, which is already lowercased, as the
				// pattern. The host is the first argument.
				return WildcardMatcher.MatchIgnoreCase(host, StringUtil2.Substring(part, 3));
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true as soon as any "dns:" or "ip:" part matches the host through WildcardMatcher.
	/// Any other prefix is ignored. A null or empty argument returns false without parsing.
	/// </summary>
	internal static bool MatchesSubjectAltName(string altNames, string host)
	{
		if (StringUtil2.IsNullOrEmpty(altNames) || StringUtil2.IsNullOrEmpty(host))
		{
			return false;
		}
		ObjectList parts = ParseEscapedList(altNames);
		for (int i = 0; i < parts.Count(); i++)
		{
			string part = ((string)parts.Get(i)).ToLower();
			// The pattern starts right after the colon, at index 4 for "dns:" and index 3 for
			// "ip:". A space after the colon stays in the pattern, because trimming only applies
			// to the whole part.
			if (part.StartsWith("dns:") && WildcardMatcher.MatchIgnoreCase(host, StringUtil2.Substring(part, 4)) || part.StartsWith("ip:") && WildcardMatcher.MatchIgnoreCase(host, StringUtil2.Substring(part, 3)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Matches names case-insensitively, e.g. "RSA_PSS_SHA256" gives 2052. The ids match the
	/// SigScheme constants above.
	/// </summary>
	internal static int SignatureSchemeToId(string name)
	{
		if (StringUtil2.EqualsIgnoreCase(name, "rsa_pkcs1_sha256"))
		{
			return 1025;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "rsa_pkcs1_sha384"))
		{
			return 1281;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "rsa_pkcs1_sha512"))
		{
			return 1537;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdsa_secp256r1_sha256"))
		{
			return 1027;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdsa_secp384r1_sha384"))
		{
			return 1283;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdsa_secp521r1_sha512"))
		{
			return 1539;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "rsa_pss_sha256"))
		{
			return 2052;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "rsa_pss_sha384"))
		{
			return 2053;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "rsa_pss_sha512"))
		{
			return 2054;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ed25519"))
		{
			return 2055;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ed448"))
		{
			return 2056;
		}
		// Unlike SignatureSchemeName, an unknown input throws rather than returning a fallback.
		throw new CodedException("Not supported signature scheme:" + name);
	}

	/// <summary>
	/// Reverse of SignatureSchemeToId for the same eleven ids.
	/// </summary>
	internal static string SignatureSchemeName(int id)
	{
		if (id == 1025)
		{
			return "rsa_pkcs1_sha256";
		}
		if (id == 1281)
		{
			return "rsa_pkcs1_sha384";
		}
		if (id == 1537)
		{
			return "rsa_pkcs1_sha512";
		}
		if (id == 1027)
		{
			return "ecdsa_secp256r1_sha256";
		}
		if (id == 1283)
		{
			return "ecdsa_secp384r1_sha384";
		}
		if (id == 1539)
		{
			return "ecdsa_secp521r1_sha512";
		}
		if (id == 2052)
		{
			return "rsa_pss_sha256";
		}
		if (id == 2053)
		{
			return "rsa_pss_sha384";
		}
		if (id == 2054)
		{
			return "rsa_pss_sha512";
		}
		if (id == 2055)
		{
			return "ed25519";
		}
		if (id == 2056)
		{
			return "ed448";
		}
		// Unknown ids come back as their decimal text, e.g. 2057 gives "2057". Passing that text
		// to SignatureSchemeToId throws.
		return id.ToString();
	}

	/// <summary>
	/// Picks the hash by the scheme's hash size, so the RSA PKCS#1, ECDSA and RSA-PSS ids of one
	/// size share a name, e.g. 1283 gives "SHA384".
	/// </summary>
	internal static string HashAlgorithmName(int scheme)
	{
		string name = "";
		switch (scheme)
		{
		case 1025:
		case 1027:
		case 2052:
			name = "SHA256";
			break;
		case 1281:
		case 1283:
		case 2053:
			name = "SHA384";
			break;
		case 1537:
		case 1539:
		case 2054:
			name = "SHA512";
			break;
		// Includes 2055 and 2056, so callers passing an Ed25519 or Ed448 scheme get an exception
		// here.
		default:
			throw new CodedException("Unknown signature scheme:" + scheme);
		}
		return name;
	}

	/// <summary>
	/// The ffdhe names map to 256 to 260, and the ecdhe names to 23, 24, 25, 29 and 30.
	/// </summary>
	internal static int GroupNameToId(string name)
	{
		if (StringUtil2.EqualsIgnoreCase(name, "ffdhe_2048"))
		{
			return 256;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ffdhe_3072"))
		{
			return 257;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ffdhe_4096"))
		{
			return 258;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ffdhe_6144"))
		{
			return 259;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ffdhe_8192"))
		{
			return 260;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdhe_secp256r1"))
		{
			return 23;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdhe_secp384r1"))
		{
			return 24;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdhe_secp521r1"))
		{
			return 25;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdhe_x25519"))
		{
			return 29;
		}
		if (StringUtil2.EqualsIgnoreCase(name, "ecdhe_x448"))
		{
			return 30;
		}
		// An unknown name throws. GroupIdToName below does not throw for an unknown id.
		throw new CodedException("Not supported group:" + name);
	}

	internal static string GroupIdToName(int id)
	{
		if (id == 256)
		{
			return "ffdhe_2048";
		}
		if (id == 257)
		{
			return "ffdhe_3072";
		}
		if (id == 258)
		{
			return "ffdhe_4096";
		}
		if (id == 259)
		{
			return "ffdhe_6144";
		}
		if (id == 260)
		{
			return "ffdhe_8192";
		}
		if (id == 23)
		{
			return "ecdhe_secp256r1";
		}
		if (id == 24)
		{
			return "ecdhe_secp384r1";
		}
		if (id == 25)
		{
			return "ecdhe_secp521r1";
		}
		if (id == 29)
		{
			return "ecdhe_x25519";
		}
		if (id == 30)
		{
			return "ecdhe_x448";
		}
		// Returns a message string for unknown ids instead of throwing, so the result is not
		// always a valid input for GroupNameToId.
		return "Unknown group name for id: " + id;
	}

	/// <summary>
	/// Bit size for each group id, e.g. 258 gives 4096 and 24 gives 384. The x25519 and x448 ids,
	/// 29 and 30, are not listed and throw.
	/// </summary>
	internal static int GroupIdToKeySize(int id)
	{
		if (id == 256)
		{
			return 2048;
		}
		if (id == 257)
		{
			return 3072;
		}
		if (id == 258)
		{
			return 4096;
		}
		if (id == 259)
		{
			return 6144;
		}
		if (id == 260)
		{
			return 8192;
		}
		if (id == 23)
		{
			return 256;
		}
		if (id == 24)
		{
			return 384;
		}
		if (id == 25)
		{
			return 521;
		}
		throw new CodedException("Not supported gid:" + id);
	}
}
}
