/*
 * Holds shared protocol constants: line-ending strings and bytes, a header separator, a random
 * boundary token with its UTF-8 bytes, and a header text string. The static constructor fills
 * every field once, in order, so CrLf is built only after CarriageReturn and LineFeed, and
 * BoundaryBytes only after BoundaryToken. It then performs a configuration lookup and discards any
 * exception from it.
 */
using System;
using System.Configuration;
using DataAccess;

namespace DataAccess
{
	internal class ProtocolDefaults
	{
		static ProtocolDefaults()
		{
			QueryNormalizer2.RegisterResourceResolver();
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			CarriageReturn = SubExpressionWrapper.ToText<object>('\r', 'ŭ', 302);
			LineFeed = SubExpressionWrapper.ToText<object>('\n', 'ͼ', 831);
			HeaderSeparator = SubExpressionWrapper.ToText<object>(':', '͇', 772);
			// Joins the two strings set just above, so it must run after them.
			CrLf = QueryPreparationStatement.ConcatenateValues<string, string>(CarriageReturn, LineFeed, 562, 548);
			CrByte = new byte[]
			{
				13
			};
			LfByte = new byte[]
			{
				10
			};
			SpaceByte = new byte[]
			{
				32
			};
			TabByte = new byte[]
			{
				9
			};
			CrLfBytes = new byte[]
			{
				13,
				10
			};
			// Two CR LF pairs, the sequence that ends a header block.
			HeaderEndBytes = new byte[]
			{
				13,
				10,
				13,
				10
			};
			BoundaryToken = BuildToken();
			BoundaryBytes = ByteConverter.EncodeUtf8Bytes(BoundaryToken);
			HeaderBlock = BuildHeaderText();
			// Swallowing a lookup failure keeps the static constructor from throwing, which would
			// otherwise make the whole type unusable.
			try
			{
				ConfigurationSettings.GetConfig(ResponseParser.DecodeStringAlternate(1, 333513043, '['));
			}
			catch (Exception)
			{
			}
		}

		public static string BuildToken()
		{
			return (string)(object)nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(24, 2);
		}

		public static string BuildHeaderText()
		{
			return string.Concat(StringResolver.DecodeString(7L, null, 994125985, 8), EvdeFen.Sql.TransformEventArgs.Ⴓ<Version>(KeyVersionLoader.GetRuntimeVersion('Ŭ', 299), '͓', '̥'));
		}

		public static int GetOsMajorVersion()
		{
			// Only the Major component of the operating system version is returned.
			return ChecksumWriterBase.GetVersion<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(812, 787), 237, 156).Major;
		}

		public static byte[] EmptyBytes;

		public static char[] EmptyChars;

		public static string CarriageReturn;

		public static string LineFeed;

		public static string HeaderSeparator;

		public static string CrLf;

		public static byte[] CrByte;

		public static byte[] LfByte;

		public static byte[] SpaceByte;

		public static byte[] TabByte;

		public static byte[] CrLfBytes;

		public static byte[] HeaderEndBytes;

		public static string BoundaryToken;

		public static byte[] BoundaryBytes;

		public static string HeaderBlock;

		internal string DisplayName;
	}
}
