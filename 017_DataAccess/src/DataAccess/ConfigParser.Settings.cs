/*
 * Maps a connection format value onto a fixed setting and parses bracketed key/value text into a
 * ConfigNode. ApplyConnectionSettings reads the context's ResultState, matches its Format text
 * against groups of decoded names and writes one value pair into a named entry. UnquoteValue and
 * NormalizeValue pass non-empty text through ByteConverter with key 3. ExtractAfterDelimiter keeps
 * the text after a colon. ParseKeyValuePairs strips whitespace outside quotes, splits on commas
 * and appends each pair to the node.
 */
using System;



namespace DataAccess
{
	internal sealed partial class ConfigParser
	{
		internal static void ApplyConnectionSettings(FeedContext a)
		{
			// The target entry must exist before anything is written; a context without it is left
			// unchanged.
			if (a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(1, 1116040069, 4)) == null)
			{
				return;
			}
			// Nothing is changed when ResultState.Ⴍ is already set.
			if (a.ResultState.Ⴍ != null)
			{
				return;
			}
			// Format is cast rather than tested, so a non-string Format would throw here, while a
			// null Format ends the method quietly.
			string text = (string)a.ResultState.Format;
			if (text == null)
			{
				return;
			}
			// Each branch compares the format against one or more decoded names and writes exactly
			// one value pair. Branch order decides the outcome, since only the first match is
			// applied.
			if (SmpSessionTable.KeysEqual<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(SecureConnection), 0, 1094182885), 'ʋ', '˥'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(11, 1116040073, 8)).SetValue(ResponseParser.DecodeStringFromTable(6, 851952685, 'H'), ResponseParser.DecodeStringFromTable(4, 851948278, 'É'));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(ResponseStream), 8, 1094158607), 'Ⱦ', 'ɐ')
				|| SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringFromTable(2, 851948190, '\u0012'), 'î', '\u0080')
				|| SmpSessionTable.KeysEqual<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675280882), 'Ͳ', '̜')
				|| SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Ë', 278984558), 'l', '\u0002'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(5, 1116040070, 7)).SetValue(ResponseParser.DecodeStringFromTable(4, 851952687, 'S'), nsoftware.IPWorks.ECertMgr.Ⴍ(7, 0, 675280867));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.Formatters.toitalic.Ⴃ(991531073, 'Ì', 1), 'š', 'ď'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(13, 1116040064, 1)).SetValue(ResponseParser.DecodeStringFromTable(5, 851952686, 'd'), ResponseParser.DecodeStringAlternate(1, 333533615, 'i'));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675280839), 'ů', 'ā')
				|| SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '¤', 278984569), 'P', '>')
				|| SmpSessionTable.KeysEqual<string, string>(text, DaemonDataSourceFactory.ResolveName('j', 0, 1485127531, typeof(RequestRecord)), 'ϲ', 'Μ'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(13, 1116040071, 6)).SetValue(ResponseParser.DecodeStringFromTable(8, 851952675, '±'), MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'Ë', 278984573));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.BigDecimalImp), 3, 1094182803), '̏', '͡')
				|| SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079494365, 15, 0, 13L), 'ǀ', 'Ʈ')
				|| SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringFromTable(7, 851948180, 'µ'), 'Ŵ', 'Ě'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(10, 1116040071, 6)).SetValue(ResponseParser.DecodeStringFromTable(4, 851952687, '3'), ReturnValueCommand.DecodeTableEntry(1079494341, 17, 0, 10L));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079471033, 15, 0, 13L), 'è', '\u0086'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(1, 1116040068, 5)).SetValue(ResponseParser.DecodeStringFromTable(5, 851952686, '\u008D'), DaemonDataSourceFactory.ResolveName('§', 1, 1485127515, typeof(NativeBinaryBuffer)));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079494386, 0, 3, 5L), '˩', 'ʇ'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(0, 1116040073, 8)).SetValue(ResponseParser.DecodeStringFromTable(4, 851952687, '\u008E'), MelmeTro.Formatters.toitalic.Ⴃ(991531101, '\u0006', 5));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, DaemonDataSourceFactory.ResolveName('¾', 6, 1485127611, typeof(ႭႣႷႼ)), 'ͦ', '̈')
				|| SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(5, 1116040113, 1), '\u009D', 'ó')
				|| SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringAlternate(6, 333533249, '\u0090'), 'Β', 'ϼ'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(11, 1116040069, 4)).SetValue(ResponseParser.DecodeStringFromTable(0, 851952683, '\u0017'), ResponseParser.DecodeStringFromTable(3, 851948273, '\u0099'));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringFromTable(4, 851948195, 'Å'), '*', 'D'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(3, 1116040071, 6)).SetValue(ResponseParser.DecodeStringFromTable(0, 851952683, '@'), TDS.Core.TDS_Token.DecodeCachedString(typeof(StringEnumeration), 5, 1094182796));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(text, DaemonDataSourceFactory.ResolveName('0', 2, 1485127557, typeof(Community.CsharpSqlite.Sqlite3.sqlite3_module)), 'Ʀ', 'ǈ'))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(1, 1116040069, 4)).SetValue(ResponseParser.DecodeStringFromTable(7, 851952684, 'v'), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675280397));
			}
			else if (text.Equals(StringResolver.DecodeString(15L, null, 994165582, 1)))
			{
				a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(0, 1116040068, 5)).SetValue(ResponseParser.DecodeStringFromTable(7, 851952684, 'æ'), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675280392));
			}
		}
		public static string UnquoteValue(string a)
		{
			object result;
			// Null or zero-length input is returned as it is, so callers may pass empty values
			// without a guard.
			if (a != null && (execmodel.ExistsExecutor.ParseOrLength<string>(a, 'Ȃ', 'ȶ') > 0))
			{
				// UnquoteValue and NormalizeValue share this guard and key 3, differing only in
				// the ByteConverter method they call.
				result = ByteConverter.UnscrambleTextWithKey(3, a);
			}
			else
			{
				result = a;
			}
			return (string)result;
		}
		public static string NormalizeValue(string a)
		{
			object result;
			if (a != null && (execmodel.ExistsExecutor.ParseOrLength<string>(a, '¹', '\u008D') > 0))
			{
				result = ByteConverter.ReadKeyedText(3, a);
			}
			else
			{
				result = a;
			}
			return (string)result;
		}
		public static string ExtractAfterDelimiter(string a)
		{
			string result;
			// When the colon is found at index 4, the result starts at index 5, so "host:1433"
			// becomes "1433". Without a colon the input comes back unchanged.
			int num = Sha256Variant.IndexOfChar<string>(a, ':', 13, 123);
			if (num > -1)
			{
				result = MelmeTro.core.j2cs.Converter.GetSubstring(a, num + 1);
			}
			else
			{
				result = a;
			}
			return result;
		}
		/// <summary>
		/// Returns true once a bracketed section with at least one character inside is found, even
		/// if no pair is produced.
		/// </summary>
		public static bool ParseKeyValuePairs(string a, ConfigNode b)
		{
			bool result = false;
			if (a != null)
			{
				int num = Sha256Variant.IndexOfChar<string>(a, '(', 533, 611);
				// The closing bracket is searched from the end, so nested brackets stay in the
				// inner text.
				int num2 = MelmeTro.Formatters.lessthan.FindLastCharIndex<string>(a, ')', 251, 248);
				// "()" fails this check because the closing index is not greater than the opening
				// index plus one.
				if ((num != -1) && (num2 != -1) && num2 > num + 1)
				{
					result = true;
					a = MelmeTro.core.j2cs.Converter.GetSubstring(a, num + 1, num2);
					MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
					// The flag marks whether the scan is inside quotes, and c holds the quote
					// character that opened them. Only that same character ends the quoted run.
					bool flag = false;
					char c = '\'';
					int num3 = 0;
					while (num3 < execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ʢ', 'ʖ'))
					{
						char c2 = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, num3, 'k', 5);
						if (flag)
						{
							// Quote characters are dropped, and spaces inside quotes are kept. An
							// unclosed quote keeps everything to the end.
							if (c2 == c)
							{
								flag = false;
							}
							else
							{
								buffer.Append(c2);
							}
						}
						else if (c2 == '\'' || c2 == '"')
						{
							c = c2;
							flag = true;
						}
						else if (c2 != ' ' && c2 != '\t')
						{
							buffer.Append(c2);
						}
						num3++;
					}
					string value = (string)ObjectHelper.ToText<object>(buffer, 462, 'ǹ');
					string[] parts = null;
					// Text without a comma becomes a single-element array, so the pair loop below
					// runs once.
					if (Sha256Variant.IndexOfChar<string>(value, ',', 271, 377) > -1)
					{
						parts = MelmeTro.core.Utilities.SplitString(value, true, ',');
					}
					else
					{
						string[] array = new string[1];
						array[0] = value;
						parts = array;
					}
					int i = 0;
					while (i < parts.Length)
					{
						// For "b=2", the '=' is at index 1, giving the key "b" (passed through
						// ToLowerOrFullPath) and the value "2".
						int num4 = Sha256Variant.IndexOfChar<string>(parts[i], '=', 247, 129);
						if (num4 != -1)
						{
							b.AppendValue(StringConverter2.ToLowerOrFullPath<string>(QueryFormatter.ExtractSegment<string>(parts[i], 0, num4, 300, 277), 'K', 'Q'), ManagedRsa.DecodeConstant<string>(parts[i], num4 + 1, 893, '\u034F'));
						}
						else
						{
							// A part without '=' is stored whole under a fixed decoded key, so a
							// bare value is still kept.
							b.AppendValue(ResponseParser.DecodeStringAlternate(4, 333533311, '/'), parts[i]);
						}
						i++;
					}
				}
			}
			return result;
		}
	}
}
