/*
 * Turns delimited text of name/value pairs into codes and back. ParseEntry maps each recognized
 * pair to a two-byte record. CompareValues reports whether any pair matches the expected name and
 * value, and ConvertCodesToString joins resolved strings for an array of codes. The first two
 * methods split and normalize entries the same way, so they treat input text alike.
 */
using System;

namespace DataAccess
{
internal sealed partial class HandshakeSession : IStreamCodec
{
/// <summary>
/// Each entry must split into exactly two parts, and both parts must be recognized; otherwise the
/// entry is skipped without error.
/// </summary>
internal static byte[] ParseEntry(string text)
{
	string[] entries = StringDecoder.SplitString(text, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 5, 675265679), true, true);
	ByteBuffer7 buffer = new ByteBuffer7();
	// Entries are read in input order, and each accepted entry adds two bytes. For example, three
	// entries with one unrecognized name give a four-byte result.
	for (int index = 0; index < entries.Length; index++)
	{
		string[] pair = StringDecoder.SplitString(entries[index], MelmeTro.core.ConnectionOption.DecodeString(12, 1116017351, 4), true, true);
		// Entries with a missing part or extra parts are ignored rather than rejected.
		if (pair.Length != 2)
		{
			continue;
		}
		// The -1 sentinels mark "not recognized". They stay negative unless a branch below assigns
		// a code.
		int first = -1;
		int second = -1;
		// Both parts are trimmed and converted before matching, so the comparisons act on
		// normalized text.
		string name = StringConverter2.ToLowerOrFullPath<string>(EvdeFen.Functions.UPPER.TrimText<string>(pair[0], 421, 485), 'ƪ', 'ư');
		string value = StringConverter2.ToLowerOrFullPath<string>(EvdeFen.Functions.UPPER.TrimText<string>(pair[1], 6, 70), ';', 'ͤ');

		// Names map to codes 0 through 6, or to 255 for the last recognized name. The first
		// matching branch wins.
		if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(1, 851951737, 'å'), 'Ț', 'ɴ'))
		{
			first = 0;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(2L, null, 994177135, 1), 'ε', 'ϛ'))
		{
			first = 1;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.ifmatches), 7, 1094184773), 'ͳ', '̝'))
		{
			first = 2;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(15L, null, 994140039, 4), 'ķ', 'ř'))
		{
			first = 3;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(6, 1116046144, 5), '̢', '͌'))
		{
			first = 4;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.TAN), 5, 1094128603), 'ɫ', 'ȅ'))
		{
			first = 5;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 't', 278921299), 'Ϸ', 'Ι'))
		{
			first = 6;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(3L, null, 994155797, 3), 'Ċ', 'Ť'))
		{
			first = 255;
		}

		// Values map to codes 0 through 3, or to 255 for the last recognized value.
		if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(4, 851950549, 'ë'), 'ϲ', 'Μ'))
		{
			second = 0;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(2, 851927035, 'X'), 'g', '\t'))
		{
			second = 1;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(0, 851927031, 'C'), 'Z', '4'))
		{
			second = 2;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(value, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0082', 278923521), 'ɜ', 'Ȳ'))
		{
			second = 3;
		}
		else if (SmpSessionTable.KeysEqual<string, string>(value, StringResolver.DecodeString(2L, null, 994155795, 5), 'Ľ', 'œ'))
		{
			second = 255;
		}

		// A pair is kept only if both parts matched, so the output length is always even.
		if (first < 0 || second < 0)
		{
			continue;
		}
		// The name code is written before the value code, which fixes the byte order of each
		// record.
		buffer.WriteBuffer(new byte[] { (byte)first, (byte)second });
	}
	return buffer.ToArray();
}

/// <summary>
/// Returns true only when some entry supplies an accepted name and some entry supplies an accepted
/// value. The two may come from different entries.
/// </summary>
internal static bool CompareValues(string text, string expectedFirst, string expectedSecond)
{
	string[] entries = StringDecoder.SplitString(text, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 7, 675265677), true, true);
	bool firstFound = false;
	bool secondFound = false;
	for (int index = 0; index < entries.Length; index++)
	{
		string[] pair = StringDecoder.SplitString(entries[index], MelmeTro.core.ConnectionOption.DecodeString(8, 1116017350, 5), true, true);
		if (pair.Length != 2)
		{
			continue;
		}
		string name = StringConverter2.ToLowerOrFullPath<string>(EvdeFen.Functions.UPPER.TrimText<string>(pair[0], 545, 609), 'ʒ', 'ʈ');
		string value = StringConverter2.ToLowerOrFullPath<string>(EvdeFen.Functions.UPPER.TrimText<string>(pair[1], 103, 39), 'U', 'O');

		// Once a flag is set, later entries are not checked for that part.
		if (!firstFound)
		{
			// Most branches require the name to be both a recognized name and equal to
			// expectedFirst.
			if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(3, 851951739, '\u0012'), '\r', 'c') && SmpSessionTable.KeysEqual<string, string>(name, expectedFirst, '˟', 'ʱ'))
			{
				firstFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(4L, null, 994177130, 4), '0', '^') && SmpSessionTable.KeysEqual<string, string>(name, expectedFirst, 'ʻ', '˕'))
			{
				firstFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.OutputNode), 7, 1094184773), 'ä', '\u008A') && SmpSessionTable.KeysEqual<string, string>(name, expectedFirst, 'ɮ', 'Ȁ'))
			{
				firstFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(11L, null, 994140036, 7), '͌', '̢') && SmpSessionTable.KeysEqual<string, string>(name, expectedFirst, '¨', 'Æ'))
			{
				firstFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(10, 1116046144, 5), 'ɉ', 'ȧ') && SmpSessionTable.KeysEqual<string, string>(name, expectedFirst, '̕', 'ͻ'))
			{
				firstFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(AggregateOperator.MinAccumulator), 6, 1094128600), 'Ȇ', 'ɨ') && SmpSessionTable.KeysEqual<string, string>(name, expectedFirst, 'ŀ', 'Į'))
			{
				firstFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0097', 278921297), '˧', 'ʉ') && SmpSessionTable.KeysEqual<string, string>(name, expectedFirst, 'Ϣ', 'Ό'))
			{
				firstFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(3L, null, 994155798, 0), 'Ż', 'ĕ'))
			{
				firstFound = true;
			}
		}

		if (!secondFound)
		{
			// The first three value branches compare with KeysEqual and also against
			// expectedSecond.
			if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(4, 851950549, '~'), 'Ķ', 'Ř') && SmpSessionTable.KeysEqual<string, string>(value, expectedSecond, 'ˉ', 'ʧ'))
			{
				secondFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(8, 851927025, '÷'), 'Ǭ', 'Ƃ') && SmpSessionTable.KeysEqual<string, string>(value, expectedSecond, 'Ɵ', 'Ǳ'))
			{
				secondFound = true;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringFromTable(1, 851927030, '¬'), '͜', '̲') && SmpSessionTable.KeysEqual<string, string>(value, expectedSecond, '̲', '͜'))
			{
				secondFound = true;
			}
			else if (value.Equals(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '"', 278923523)) && value.Equals(expectedSecond))
			{
				secondFound = true;
			}
			else if (value.Equals(StringResolver.DecodeString(14L, null, 994155792, 6)))
			{
				secondFound = true;
			}
		}

		// The loop stops early once both flags are set, because later entries cannot change the
		// result.
		if (firstFound && secondFound)
		{
			break;
		}
	}
	return firstFound && secondFound;
}

/// <summary>
/// The result always starts with a fixed prefix, followed by the resolved text of each code in
/// array order. An empty array yields just the prefix, and a null array throws at codes.Length.
/// </summary>
internal static string ConvertCodesToString(int[] codes)
{
	TextBuffer text = new TextBuffer();
	text.Append(ResponseParser.DecodeStringFromTable(2, 851932902, '«'));
	for (int index = 0; index < codes.Length; index++)
	{
		// The separator goes before every element except the first. For example, codes {5, 7}
		// produce prefix, text for 5, separator, text for 7.
		if (index > 0)
		{
			text.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522214, '®', 4));
		}
		text.Append(CryptoContext2.ResolveString(codes[index]));
	}
	return text.ToText();
}
}
}
