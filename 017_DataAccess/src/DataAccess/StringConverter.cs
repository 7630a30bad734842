/*
 * StringConverter maps input strings to fixed output strings. It compares each input with decoded
 * constants in a fixed order and returns the result tied to the first match, and several inputs
 * often share one result. ConvertValue and ClassifyString throw AppException on unmatched input.
 * ConvertOrEmpty turns any failure of ConvertValue into a fixed fallback string. ClassifyKind,
 * ToCharSequence and GetLengthCode fall back to a default instead of throwing, which for
 * GetLengthCode is -1.
 */
using System;

namespace DataAccess
{
	internal sealed class StringConverter
	{
		static StringConverter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public static string ConvertOrEmpty(string a)
		{
			string result;
			try
			{
				// Any exception from ConvertValue, including its AppException for unrecognized
				// input, is swallowed and replaced by the fixed fallback in the catch block.
				result = StringConverter.ConvertValue(a);
			}
			catch (Exception)
			{
				result = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0018');
			}
			return result;
		}

		public static string ConvertValue(string a)
		{
			// Checks run top to bottom and the first match wins. Each KeysEqual call also receives
			// two char arguments that differ per comparison.
			if (SmpSessionTable.KeysEqual<string, string>(a, DaemonDataSourceFactory.ResolveName('7', 0, 1485153838, typeof(PayloadBuffer)), '˓', 'ʽ'))
			{
				return StringResolver.DecodeString(1L, null, 994177133, 3);
			}
			// Either of these two inputs yields the same result.
			if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'C', 278921415), 'P', '>') || SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(ClientContext), 7, 1094134336), 'ț', 'ɵ'))
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaArrayListEnum<>), 0, 1094184770);
			}
			// Three different inputs map to one result here.
			if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.AWSSignatureDateTime), 4, 1094128503), 'Ą', 'Ū') || SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079439727, 16, 4, 14L), 'ƛ', 'ǵ') || SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringFromTable(6, 851921774, '\u0004'), 'Ť', 'Ċ'))
			{
				return MelmeTro.core.ConnectionOption.DecodeString(2, 1116046150, 3);
			}
			if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.core.ConnectionOption.DecodeString(10, 1116045373, 6), 'ȳ', 'ɝ') || SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(LongDataHandler), 5, 1094134381), 'ϒ', 'μ'))
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(ErrorInfo), 2, 1094128604);
			}
			if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringFromTable(3, 851926524, 'á'), 'Ŗ', 'ĸ') || SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.Formatters.toitalic.Ⴃ(991517251, '\u007F', 0), 'ů', 'ā'))
			{
				return MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'O', 278921297);
			}
			// This last check calls a.Equals directly instead of KeysEqual. A null input that
			// matched nothing earlier therefore throws NullReferenceException here.
			if (SmpSessionTable.KeysEqual<string, string>(a, StringResolver.DecodeString(12L, null, 994136240, 5), 'i', '\u0007') || a.Equals(StringResolver.DecodeString(7L, null, 994137842, 4)))
			{
				return StringResolver.DecodeString(5L, null, 994140038, 5);
			}
			// Unmatched input raises AppException whose message is a decoded prefix followed by
			// the input itself.
			throw new AppException(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 8, 675234593) + a);
		}

		public static string ClassifyString(string a)
		{
			IComparable<string> result;
			// Unlike ConvertValue, this method compares with StringDecoder.EqualsIgnoreCase. The
			// result is held as IComparable<string> and cast back with 'as string' on return.
			if (StringDecoder.EqualsIgnoreCase(a, StringResolver.DecodeString(0L, null, 994177129, 7)))
			{
				result = DaemonDataSourceFactory.ResolveName('º', 2, 1485153836, typeof(MelmeTro.core.RowScanDataType));
			}
			else if (StringDecoder.EqualsIgnoreCase(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(Md4HashAlgorithm), 6, 1094184772)) || StringDecoder.EqualsIgnoreCase(a, MelmeTro.core.ConnectionOption.DecodeString(6, 1116046301, 1)))
			{
				result = MelmeTro.core.MIMEPart.Ⴃ(null, 6, '¶', 278921408);
			}
			else if (StringDecoder.EqualsIgnoreCase(a, MelmeTro.core.ConnectionOption.DecodeString(6, 1116046149, 0)) || StringDecoder.EqualsIgnoreCase(a, StringResolver.DecodeString(5L, null, 994140057, 4)))
			{
				result = TDS.Core.TDS_Token.DecodeCachedString(typeof(ListWriter), 3, 1094128496);
			}
			else if (StringDecoder.EqualsIgnoreCase(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CryptoUtils), 8, 1094128598)) || StringDecoder.EqualsIgnoreCase(a, ResponseParser.DecodeStringFromTable(2, 851926943, 'Ì')))
			{
				result = MelmeTro.core.ConnectionOption.DecodeString(11, 1116045368, 3);
			}
			else if (StringDecoder.EqualsIgnoreCase(a, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '{', 278921301)) || StringDecoder.EqualsIgnoreCase(a, MelmeTro.core.ConnectionOption.DecodeString(13, 1116046294, 0)))
			{
				result = ResponseParser.DecodeStringFromTable(2, 851926525, '\u0012');
			}
			else if (StringDecoder.EqualsIgnoreCase(a, StringResolver.DecodeString(4L, null, 994140035, 0)) || StringDecoder.EqualsIgnoreCase(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(DateFormulaRegistry), 3, 1094128633)))
			{
				result = StringResolver.DecodeString(6L, null, 994136240, 5);
			}
			else
			{
				// No match throws AppException carrying the decoded prefix and the input, combined
				// by ConcatenateValues.
				throw new AppException(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 6, 675234607), a, 104, 126));
			}
			return result as string;
		}

		public static string ClassifyKind(string a)
		{
			IComparable result;
			// Only one input is recognized here, and every other input gets the value from the
			// else branch.
			if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.Formatters.toitalic.Ⴃ(991503468, '\u0091', 8), 'ˀ', 'ʮ'))
			{
				result = DaemonDataSourceFactory.ResolveName('\u0010', 4, 1485153823, typeof(EvdeFen.Functions.DATEFROMPARTS));
			}
			else
			{
				result = StringResolver.DecodeString(6L, null, 994107414, 4);
			}
			return result as string;
		}

		public static string ToCharSequence(string a)
		{
			// This is a two-way choice: the matched value maps to one result, and every other
			// input maps to the default.
			if (SmpSessionTable.KeysEqual<string, string>(a, DaemonDataSourceFactory.ResolveName('y', 7, 1485174430, typeof(nsoftware.core.IZipEvents)), '͗', '̹'))
			{
				return ResponseParser.DecodeStringFromTable(1, 851902844, 'n');
			}
			return DaemonDataSourceFactory.ResolveName('ã', 0, 1485153800, typeof(AesCipher2.CipherTransform));
		}

		public static int GetLengthCode(string a)
		{
			int result;
			// Each recognized input gets a numeric code. Three distinct inputs give 128, two give
			// 192, one gives 64 and one gives 256.
			if (SmpSessionTable.KeysEqual<string, string>(a, DaemonDataSourceFactory.ResolveName('\u0092', 2, 1485168816, typeof(GzipEntryWriter)), 'f', '\u0008'))
			{
				result = 128;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079440149, 10, 3, 4L), 'Û', 'µ'))
			{
				result = 192;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079440481, 31, 2, 15L), 'Ɋ', 'Ȥ'))
			{
				result = 64;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(a, StringResolver.DecodeString(1L, null, 994093210, 4), '\u0001', 'o'))
			{
				result = 128;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(a, StringResolver.DecodeString(6L, null, 994109873, 3), 'ɚ', 'ȴ'))
			{
				result = 128;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'ì', 278949841), 'ʃ', '˭'))
			{
				result = 192;
			}
			else if (a.Equals(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0016', 278947172)))
			{
				// The 256 case compares with a.Equals, so a null input that matched nothing
				// earlier throws NullReferenceException here.
				result = 256;
			}
			else
			{
				// Unrecognized input returns -1 instead of throwing, so callers must test for it
				// before using the value as a length.
				result = -1;
			}
			return result;
		}
	}
}
