using App.Messaging;

namespace DataAccess
{
	/// <summary>
	/// 017's name for the TLS constants: the labels of the key schedules and the Finished and
	/// CertificateVerify messages, the certificate check statuses and the helpers beside them are
	/// 015's TlsConstants. The labels of TLS 1.3 draft 18 (Version 32530), which TlsConstants does
	/// not keep, stand here.
	/// </summary>
	internal sealed class ResourceTables
	{
		public static byte[] PrimaryTable = TlsConstants.MasterSecretLabel;
		public static byte[] SecondaryTable = TlsConstants.ClientFinishedLabel;
		public static byte[] TertiaryTable = TlsConstants.ServerFinishedLabel;
		public static byte[] QuaternaryTable = TlsConstants.KeyExpansionLabel;
		public static byte[] QuinaryTable = TlsConstants.ClientWriteKeyLabel;
		public static byte[] SenaryTable = TlsConstants.ServerWriteKeyLabel;
		public static byte[] SeptenaryTable = TlsConstants.IvBlockLabel;
		public static byte[] OctonaryTable = TlsConstants.ClientSenderLabel;
		public static byte[] NonaryTable = TlsConstants.ServerSenderLabel;

		public static uint HashSeedLow = TlsConstants.SslMacPadZero;
		public static uint HashSeedHigh = TlsConstants.TlsSecpFlagA;
		public static uint HashSeedMix = TlsConstants.TlsSecpFlagB;

		public static byte[] HeaderTableD = StringUtil2.GetAsciiBytes("client handshake traffic secret");
		public static byte[] HeaderTableE = StringUtil2.GetAsciiBytes("server handshake traffic secret");
		public static byte[] HeaderTableJ = TlsConstants.FinishedLabel;

		public static byte[] BlockTableA = TlsConstants.ServerCertVerifyContext;
		public static byte[] BlockTableB = TlsConstants.ClientCertVerifyContext;
		public static byte[] BlockTableC = TlsConstants.ClientHandshakeTrafficLabel;
		public static byte[] BlockTableD = TlsConstants.ServerHandshakeTrafficLabel;
		public static byte[] BlockTableG = TlsConstants.DerivedLabel;
		// The label prefix of TLS 1.3 (RFC 8446, HKDF-Expand-Label), which CacheEntry.HashConcat writes as given.
		public static byte[] BlockTableH = CipherStateFactory.Tls13Prefix;
		public static byte[] BlockTableI = StringUtil2.GetAsciiBytes("TLS 1.3, ");

		internal static byte[] ConcatBytes(byte[] first, byte[] second)
		{
			return TlsConstants.ConcatBytes(first, second);
		}

		internal static byte[] ConcatBytes(byte[] first, byte[] second, byte[] third)
		{
			return TlsConstants.ConcatBytesThree(first, second, third);
		}

		internal static bool MatchesTokenList(string subject, string host)
		{
			return TlsConstants.MatchesCommonName(subject, host);
		}

		internal static bool ContainsTokenSequence(string altNames, string host)
		{
			return TlsConstants.MatchesSubjectAltName(altNames, host);
		}

		internal static int ParseOptionFlags(string signatureScheme)
		{
			return TlsConstants.SignatureSchemeToId(signatureScheme);
		}

		internal static string FormatStatusText(int signatureScheme)
		{
			return TlsConstants.HashAlgorithmName(signatureScheme);
		}

		internal static int ParseCodeValue(string groupName)
		{
			return TlsConstants.GroupNameToId(groupName);
		}

		internal static int MapCodeToFlags(int groupId)
		{
			return TlsConstants.GroupIdToKeySize(groupId);
		}
	}
}
