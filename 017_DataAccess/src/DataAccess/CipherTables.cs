using System;
using System.Collections;

namespace DataAccess
{
	internal sealed partial class CipherTables
	{
		public static byte[] KeyMaterialA;
		public static byte[] KeyMaterialB;
		public static byte[] KeyMaterialC;
		public static byte[] KeyMaterialD;
		public static byte[] KeyMaterialE;
		public static byte[] KeyMaterialF;
		public static byte[] KeyMaterialG;
		public static byte[] KeyMaterialH;
		public static byte[] KeyMaterialI;
		public static byte[] KeyMaterialJ;
		public static uint StatusCodeZero;
		public static uint StatusCodeHigh;
		public static uint StatusCodeLow;
		public static byte[] BlockTableA;
		public static byte[] BlockTableB;
		public static byte[] BlockTableC;
		public static byte[] BlockTableD;
		public static byte[] BlockTableE;
		public static byte[] BlockTableF;
		public static byte[] BlockTableG;
		public static byte[] BlockTableH;
		public static byte[] BlockTableI;
		public static byte[] BlockTableJ;
		public static byte[] ChainTableA;
		public static byte[] ChainTableB;
		public static byte[] ChainTableC;
		public static byte[] ChainTableD;
		public static byte[] ChainTableE;
		public static byte[] MarkerBytesA;
		public static byte[] MarkerBytesB;
		public static byte[] KeyBytes;

		/// <summary>
		/// Returns a new array holding a followed by b, and never modifies either input. Lengths 3
		/// and 5 give an 8-byte result with b starting at index 3. A null argument fails on its
		/// Length before anything is copied.
		/// </summary>
		internal static byte[] ConcatBytes(byte[] a, byte[] b)
		{
			byte[] result = new byte[a.Length + b.Length];
			TimeHelper.CopyBlock(a, 0, result, 0, a.Length);
			TimeHelper.CopyBlock(b, 0, result, a.Length, b.Length);
			return result;
		}

		/// <summary>
		/// Three-way version of ConcatBytes. Lengths 2, 3 and 4 give 9 bytes, with b at offset 2
		/// and c at offset 5.
		/// </summary>
		internal static byte[] ConcatThreeBytes(byte[] a, byte[] b, byte[] c)
		{
			byte[] result = new byte[a.Length + b.Length + c.Length];
			TimeHelper.CopyBlock(a, 0, result, 0, a.Length);
			TimeHelper.CopyBlock(b, 0, result, a.Length, b.Length);
			TimeHelper.CopyBlock(c, 0, result, a.Length + b.Length, c.Length);
			return result;
		}

		/// <summary>
		/// Resolves a code to a display name through a state machine that starts at state 21 and
		/// only leaves by returning from state 28. When code is 1, flag picks between two names.
		/// Any other code is copied into alert and routed by range and exact value. Some targets
		/// come from table entries rather than literals, so a transition cannot be read from the
		/// constants alone.
		/// </summary>
		internal static string LookupName(int code, bool flag)
		{
			object text = null;
			int alert = 0;
			// This must remain the entry state, because the default branch also jumps back here.
			int state = 21;
			while (true)
			{
				switch (state)
				{
				case 0:
					text = MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'µ', 278925251);
					state = 28;
					break;
				case 1:
					text = ResponseParser.DecodeStringFromTable(4, 851922603, 'é');
					state = 28;
					break;
				case 2:
					state = (alert == 0) ? 11 : 15;
					break;
				case 3:
					text = nsoftware.IPWorks.ECertMgr.Ⴍ(5, 3, 675230937);
					state = QueryExecutor2.delimiters[149] - 55912;
					break;
				case 4:
					state = flag ? 34 : 38;
					break;
				case 5:
					state = SessionConnectorBase.CharTable[85] - 48448;
					break;
				case 6:
				case 18:
					switch (alert)
					{
					case 30:
						state = EvdeFen.Sql.SqlJoin.ႰႠ[175] - 209;
						break;
					case 31:
					case 32:
					case 34:
					case 37:
					case 38:
					case 39:
						state = 41;
						break;
					case 33:
						state = nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[129] - 31726;
						break;
					case 35:
						state = PatternMatcher.LookupTable[97] - 12798;
						break;
					case 36:
						state = ComparisonFormula.charTable[65] - 35873;
						break;
					case 40:
						state = 10;
						break;
					case 41:
						state = 44;
						break;
					case 42:
						state = 0;
						break;
					case 43:
						state = 36;
						break;
					case 44:
						state = 13;
						break;
					case 45:
						state = 26;
						break;
					case 46:
						state = 8;
						break;
					case 47:
						state = MelmeTro.Formatters.fullpath.Codes[187] + 33;
						break;
					case 48:
						state = Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ႣႳ[80] - 34;
						break;
					case 49:
						state = 23;
						break;
					case 50:
						state = 25;
						break;
					case 51:
						state = SessionConnectorBase.CharTable[221] - 46778;
						break;
					default:
						state = MelmeTro.core.ConnectionStringPrps.Codes[132] - 22000;
						break;
					}
					break;
				case 7:
					text = ReturnValueCommand.DecodeTableEntry(1079429394, 9, 3, 4L);
					state = 28;
					break;
				case 8:
					text = MelmeTro.Formatters.toitalic.Ⴃ(991515326, 'h', 0);
					state = PatternMatcher.LookupTable[84] - 27822;
					break;
				case 9:
					state = MelmeTro.core.ADOValuesModifier.Numbers[16] - 11191;
					break;
				case 10:
					text = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.mathpow), 4, 1094132278);
					state = 28;
					break;
				case 11:
					text = StringResolver.DecodeString(4L, null, 994094444, 6);
					state = 28;
					break;
				case 12:
					state = (alert > 10) ? 24 : RollingFileLogger.lookupTable[138] - 16120;
					break;
				case 13:
					text = ResponseParser.DecodeStringAlternate(8, 333549815, '"');
					state = 28;
					break;
				case 14:
					state = 38;
					break;
				case 15:
					state = (alert == 10) ? CharTable.Chars[33] - 39475 : 43;
					break;
				case 16:
					switch (alert)
					{
					case 70:
						state = 46;
						break;
					case 71:
						state = 37;
						break;
					default:
						state = 33;
						break;
					}
					break;
				case 17:
					text = MelmeTro.Formatters.toitalic.Ⴃ(991515260, 'ö', 1);
					state = CharTable.Chars[45] - 3723;
					break;
				case 19:
					state = (alert == 90) ? 17 : 42;
					break;
				case 20:
					state = (alert == 60) ? Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ႣႳ[76] * 3 : nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[156] - 47114;
					break;
				case 21:
					// Code 1 is the only value whose result depends on flag. Every other code goes
					// through state 38.
					state = (code != 1) ? 14 : 4;
					break;
				case 23:
					text = ResponseParser.DecodeStringAlternate(5, 333549716, '\u0095');
					state = 28;
					break;
				case 24:
					switch (alert)
					{
					case 20:
						state = 1;
						break;
					case 21:
						state = 30;
						break;
					case 22:
						state = 31;
						break;
					default:
						state = MelmeTro.core.ConnectionStringPrps.Codes[148] - 40819;
						break;
					}
					break;
				case 25:
					text = nsoftware.IPWorks.ECertMgr.Ⴍ(code, 5, 675230881);
					state = CharTable.Chars[231] - 24875;
					break;
				case 26:
					text = nsoftware.IPWorks.ECertMgr.Ⴍ(5, 6, 675230860);
					state = 28;
					break;
				case 27:
					text = nsoftware.IPWorks.ECertMgr.Ⴍ(code, 6, 675230868);
					state = CharTable.Chars[377] - 59130;
					break;
				case 28:
					return text as string;
				case 29:
					state = (alert == 80) ? 3 : 19;
					break;
				case 30:
					text = MelmeTro.Formatters.toitalic.Ⴃ(991515304, 'P', 2);
					state = KeyComparer.OffsetTable[164] - 35271;
					break;
				case 31:
					text = MelmeTro.core.ConnectionOption.DecodeString(2, 1116057130, 8);
					state = 28;
					break;
				case 32:
				case 48:
					text = DaemonDataSourceFactory.ResolveName('ã', 6, 1485170187, typeof(MelmeTro.Formatters.utcnow));
					state = 28;
					break;
				case 33:
					state = MelmeTro.core.ConnectionStringPrps.Codes[239] - 29192;
					break;
				case 34:
					text = ResponseParser.DecodeStringAlternate(8, 333549784, '\u000F');
					state = 28;
					break;
				case 35:
					state = (alert > 71) ? 29 : MelmeTro.core.ADOValuesModifier.Numbers[22] - 37809;
					break;
				case 36:
					text = ReturnValueCommand.DecodeTableEntry(1079429367, 31, 0, 5L);
					state = ComparisonFormula.charTable[106] - 31592;
					break;
				case 37:
					text = ResponseParser.DecodeStringAlternate(2, 333549699, 'Õ');
					state = 28;
					break;
				case 38:
					// From this point alert holds the code. The range tests after it (above 51,
					// above 10, above 71) split the search before the exact matches.
					alert = code;
					state = (alert > 51) ? QueryExecutor2.delimiters[6] - 62602 : 12;
					break;
				case 39:
					text = DaemonDataSourceFactory.ResolveName('´', 3, 1485169871, typeof(TDS.Core.TDSCollations));
					state = nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[24];
					break;
				case 40:
					state = 28;
					break;
				case 41:
					text = ReturnValueCommand.DecodeTableEntry(1079429431, 21, 6, 8L);
					state = 28;
					break;
				case 42:
					state = (alert == 100) ? Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ႣႳ[28] : 9;
					break;
				case 43:
					state = ConditionCollector.Lookup[38] - 2665;
					break;
				case 44:
					text = ResponseParser.DecodeStringAlternate(4, 333549765, '+');
					state = 28;
					break;
				case 45:
					text = DaemonDataSourceFactory.ResolveName('Þ', 3, 1485169912, typeof(Community.CsharpSqlite.Sqlite3.FKey.sColMap));
					state = 28;
					break;
				case 46:
					text = ReturnValueCommand.DecodeTableEntry(1079429406, 4, 0, 4L);
					state = 28;
					break;
				case 47:
					text = DaemonDataSourceFactory.ResolveName('´', 4, 1485169892, typeof(MelmeTro.core.SAXParser));
					state = 28;
					break;
				case 49:
					text = MelmeTro.Formatters.toitalic.Ⴃ(991515332, '£', 0);
					state = 28;
					break;
				// Any state without a case restarts at 21. A new state number therefore needs its
				// own case here, or the machine loops.
				default:
					state = 21;
					break;
				}
			}
		}

		/// <summary>
		/// Inclusive range, so 20, 21, 22 and 23 match and 19 and 24 do not.
		/// </summary>
		internal static bool IsDelimiterByte(byte a)
		{
			return a >= 20 && a <= 23;
		}

		/// <summary>
		/// Reads the string as base 16. SplitTokens relies on this to turn a two-character escape
		/// into one char.
		/// </summary>
		internal static int ParseIntValue(string a)
		{
			return SqlBaseStatement.ParseIntWithRadix<string>(a, 16, 556, 634);
		}

		/// <summary>
		/// These are the characters a backslash passes through literally in unquoted text. After a
		/// backslash, any other character starts a two-digit hex escape.
		/// </summary>
		internal static bool IsSpecialChar(char a)
		{
			return a == ',' || a == '=' || a == '+' || a == '<' || a == '>' || a == '#' || a == ':' || a == ';' || a == '\\' || a == '"';
		}

		/// <summary>
		/// Splits a comma-separated list and keeps commas that are quoted or escaped. Inside
		/// quotes, a backslash takes the next character literally and the quote marks are dropped.
		/// Outside quotes, a backslash followed by a special character keeps that character.
		/// Otherwise the next two characters are read as hex and appended as one char. An empty
		/// input yields an empty list.
		/// </summary>
		internal static ItemList SplitTokens(string a)
		{
			object token = ResponseParser.DecodeStringAlternate(4, 333513046, ')');
			ItemList tokens = new ItemList();
			bool escaped = false;
			bool quoted = false;
			// Holds the hex digits of the escape in progress. It is reset whenever a new backslash
			// is seen.
			object hex = ResponseParser.DecodeStringAlternate(8, 333513050, '|');
			for (int index = 0; index < a.Length; index++)
			{
				char ch = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, index, 'Ǹ', 406);
				// The quoted state is tested before the escaped state, so a backslash inside
				// quotes never starts a hex escape.
				if (quoted)
				{
					if (escaped)
					{
						token = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>((string)token, (object)ch, 'Ϳ', 813);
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
						token = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(token as string, (object)ch, 'ʟ', 717);
					}
				}
				else if (escaped)
				{
					if (IsSpecialChar(ch))
					{
						token = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(token as string, (object)ch, 'Ā', 338);
						escaped = false;
					}
					else if (execmodel.ExistsExecutor.ParseOrLength<string>(hex as string, 'ʃ', 'ʷ') == 0)
					{
						hex = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>((string)hex, (object)ch, 'î', 188);
					}
					else
					{
						// The second digit completes the pair and appends the decoded char. For
						// example, a backslash followed by 2C appends a comma that does not split
						// the token.
						hex = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(hex as string, (object)ch, 'Ύ', 988);
						token = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>((string)token, (object)(char)ParseIntValue((string)hex), 'ɺ', 552);
						escaped = false;
					}
				}
				else if (ch == '\\')
				{
					escaped = true;
					hex = ResponseParser.DecodeStringAlternate(2, 333513040, 'È');
				}
				else if (ch == '"')
				{
					quoted = true;
				}
				else if (ch == ',')
				{
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(tokens, EvdeFen.Functions.UPPER.TrimText<string>((string)token, 994, 930), 4, 53);
					token = ResponseParser.DecodeStringAlternate(0, 333513042, '\u001D');
				}
				else
				{
					token = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(token as string, (object)ch, '¨', 250);
				}
			}
			// Only the last token gets the length check, and it is trimmed before it is stored.
			if (((string)token).Length > 0)
			{
				tokens.Add(((string)token).Trim());
			}
			return tokens;
		}

		/// <summary>
		/// Looks for the first token carrying one fixed prefix and matches b against the text after
		/// it, ignoring case. Only that first matching token decides the result, and later tokens
		/// are not tried. The result is false when no token has the prefix.
		/// </summary>
		internal static bool MatchTokenLists(string a, string b)
		{
			ItemList tokens = SplitTokens(a);
			for (int index = 0; index < tokens.CountItems(); index++)
			{
				string token = (string)StringConverter2.ToLowerOrFullPath<string>((string)tokens.GetValueAt(index), 'μ', 'Φ');
				if (StringMatcher3.Matches<string, string>(token, ResponseParser.DecodeStringAlternate(1, 333550390, 'â'), 'Ɛ', 'ǰ'))
				{
					// The offset of 3 must equal the length of the prefix tested above. Changing
					// one without the other shifts the pattern.
					return App.Messaging.WildcardMatcher3.IsMatchWithCase(b, StringDecoder.SubstringFrom(token, 3), true);
				}
			}
			return false;
		}

		/// <summary>
		/// Same idea as MatchTokenLists, but any token can succeed and two prefixes are accepted.
		/// It returns false at once when either argument is null or empty.
		/// </summary>
		internal static bool MatchKeyword(string a, string b)
		{
			if (StringDecoder.IsNullOrEmpty(a) || StringDecoder.IsNullOrEmpty(b))
			{
				return false;
			}
			ItemList tokens = SplitTokens(a);
			for (int index = 0; index < tokens.CountItems(); index++)
			{
				string token = (string)StringConverter2.ToLowerOrFullPath<string>((string)tokens.GetValueAt(index), 'ˣ', '˹');
				if (StringMatcher3.Matches<string, string>(token, DaemonDataSourceFactory.ResolveName('\u008F', 8, 1485170386, typeof(Endpoint)), 'Ŭ', 'Č')
					&& App.Messaging.WildcardMatcher3.IsMatchWithCase(b, StringDecoder.SubstringFrom(token, 4), true))
				{
					return true;
				}
				if (StringMatcher3.Matches<string, string>(token, StringResolver.DecodeString(7L, null, 994094651, 5), 'ϵ', 'Ε')
					&& App.Messaging.WildcardMatcher3.IsMatchWithCase(b, StringDecoder.SubstringFrom(token, 3), true))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Converts a scheme name to its code, ignoring case. An unknown name throws AppException
		/// with the name in the message, so callers never get a sentinel value back. The names and
		/// codes must stay in step with ErrorMessageFor and CodeToName.
		/// </summary>
		internal static int ParseSchemeCode(string a)
		{
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079430788, 21, 5, 4L)))
			{
				return 1025;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079430837, 19, 1, 10L)))
			{
				return 1281;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079430823, 8, 0, 0L)))
			{
				return 1537;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079430879, 11, 5, 13L)))
			{
				return 1027;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079430896, 18, 3, 6L)))
			{
				return 1283;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079428335, 27, 0, 14L)))
			{
				return 1539;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079428366, 16, 6, 7L)))
			{
				return 2052;
			}
			if (StringDecoder.EqualsIgnoreCase(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.POSITION), 4, 1094132842)))
			{
				return 2053;
			}
			if (StringDecoder.EqualsIgnoreCase(a, MelmeTro.Formatters.toitalic.Ⴃ(991514678, 'è', 5)))
			{
				return 2054;
			}
			if (StringDecoder.EqualsIgnoreCase(a, StringResolver.DecodeString(8L, null, 994094637, 7)))
			{
				return 2055;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ResponseParser.DecodeStringAlternate(0, 333550379, 'ò')))
			{
				return 2056;
			}
			throw new AppException(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(3, 1116055984, 4), a, 591, 601));
		}

		/// <summary>
		/// Covers the same eleven codes as ParseSchemeCode. It does not throw: an unknown code
		/// comes back as its number converted to text.
		/// </summary>
		internal static string ErrorMessageFor(int a)
		{
			switch (a)
			{
			case 1025:
				return ReturnValueCommand.DecodeTableEntry(1079430791, 17, 6, 8L);
			case 1281:
				return ReturnValueCommand.DecodeTableEntry(1079430837, 7, 1, 3L);
			case 1537:
				return ReturnValueCommand.DecodeTableEntry(1079430818, 2, 5, 14L);
			case 1027:
				return ReturnValueCommand.DecodeTableEntry(1079430878, 28, 4, 14L);
			case 1283:
				return ReturnValueCommand.DecodeTableEntry(1079430900, 22, 7, 4L);
			case 1539:
				return ReturnValueCommand.DecodeTableEntry(1079428328, 7, 7, 13L);
			case 2052:
				return ReturnValueCommand.DecodeTableEntry(1079428367, 2, 7, 10L);
			case 2053:
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnConverterBase), 8, 1094132838);
			case 2054:
				return MelmeTro.Formatters.toitalic.Ⴃ(991514683, '\t', 8);
			case 2055:
				return StringResolver.DecodeString(10L, null, 994094633, 3);
			case 2056:
				return ResponseParser.DecodeStringAlternate(1, 333550378, 'Å');
			default:
				return (string)SubExpressionWrapper.ToText<object>((object)a, 'Ȏ', 589);
			}
		}

		/// <summary>
		/// Accepts only nine of the scheme codes, and 2055 and 2056 throw here. A code added to
		/// ParseSchemeCode needs a case here before it can be named.
		/// </summary>
		internal static string CodeToName(int a)
		{
			object name;
			switch (a)
			{
			case 1025:
				name = ResponseParser.DecodeStringAlternate(2, 333546375, '\u0083');
				break;
			case 1027:
				name = ResponseParser.DecodeStringAlternate(1, 333546372, 'â');
				break;
			case 1281:
				name = nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675225981);
				break;
			case 1283:
				name = nsoftware.IPWorks.ECertMgr.Ⴍ(12, 2, 675225980);
				break;
			case 1537:
				name = MelmeTro.Formatters.toitalic.Ⴃ(991511218, 'f', 8);
				break;
			case 1539:
				name = MelmeTro.Formatters.toitalic.Ⴃ(991511226, '\u0096', 0);
				break;
			case 2052:
				name = ResponseParser.DecodeStringAlternate(5, 333546368, '`');
				break;
			case 2053:
				name = nsoftware.IPWorks.ECertMgr.Ⴍ(15, 7, 675225977);
				break;
			case 2054:
				name = MelmeTro.Formatters.toitalic.Ⴃ(991511224, 'A', 2);
				break;
			default:
				throw new AppException(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(StringResolver.DecodeString(6L, null, 994094688, 1), (object)a, '\u008C', 222));
			}
			return name as string;
		}

		/// <summary>
		/// Converts a key group token to its code, ignoring case. The results fall in two ranges,
		/// 256 to 260 and 23 to 30. An unknown token throws AppException.
		/// </summary>
		internal static int TokenToCode(string a)
		{
			if (StringDecoder.EqualsIgnoreCase(a, DaemonDataSourceFactory.ResolveName('Ö', 5, 1485175090, typeof(Community.CsharpSqlite.Sqlite3.Column))))
			{
				return 256;
			}
			if (StringDecoder.EqualsIgnoreCase(a, DaemonDataSourceFactory.ResolveName('\u001F', 4, 1485175072, typeof(ShortMessage))))
			{
				return 257;
			}
			if (StringDecoder.EqualsIgnoreCase(a, DaemonDataSourceFactory.ResolveName('k', 4, 1485175069, typeof(BasePushOptimizer))))
			{
				return 258;
			}
			if (StringDecoder.EqualsIgnoreCase(a, DaemonDataSourceFactory.ResolveName('p', 6, 1485175048, typeof(FileWriter))))
			{
				return 259;
			}
			if (StringDecoder.EqualsIgnoreCase(a, DaemonDataSourceFactory.ResolveName('t', 3, 1485175040, typeof(IProgressSink))))
			{
				return 260;
			}
			if (StringDecoder.EqualsIgnoreCase(a, DaemonDataSourceFactory.ResolveName('ë', 0, 1485175152, typeof(EventRouter))))
			{
				return 23;
			}
			if (StringDecoder.EqualsIgnoreCase(a, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675225123)))
			{
				return 24;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ReturnValueCommand.DecodeTableEntry(1079428392, 25, 7, 1L)))
			{
				return 25;
			}
			if (StringDecoder.EqualsIgnoreCase(a, MelmeTro.Formatters.toitalic.Ⴃ(991516580, 'e', 0)))
			{
				return 29;
			}
			if (StringDecoder.EqualsIgnoreCase(a, ResponseParser.DecodeStringAlternate(3, 333550471, '\u0011')))
			{
				return 30;
			}
			throw new AppException(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u0096', 7, 1485175141, typeof(ParseState2)), a, 416, 438));
		}

		/// <summary>
		/// Gives text for every code from TokenToCode. An unknown code does not throw; it returns a
		/// fixed prefix followed by the number.
		/// </summary>
		internal static string CodeToDescription(int a)
		{
			object description;
			switch (a)
			{
			case 256:
				description = DaemonDataSourceFactory.ResolveName('Â', 7, 1485175088, typeof(EvdeFen.Sql.SqlModifierStatus));
				break;
			case 257:
				description = DaemonDataSourceFactory.ResolveName('È', 0, 1485175076, typeof(NativeApi.QueryInfoDelegate));
				break;
			case 258:
				description = DaemonDataSourceFactory.ResolveName('m', 7, 1485175070, typeof(AggregateOperator.CountBigAccumulator));
				break;
			case 259:
				description = DaemonDataSourceFactory.ResolveName('W', 3, 1485175053, typeof(QueryExecutor2));
				break;
			case 260:
				description = DaemonDataSourceFactory.ResolveName('\u000B', 4, 1485175047, typeof(MelmeTro.core.MySQLSysSchemaQueryEvaluation));
				break;
			case 23:
				description = DaemonDataSourceFactory.ResolveName(':', 0, 1485175152, typeof(PacketCipher));
				break;
			case 24:
				description = nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675225120);
				break;
			case 25:
				description = ReturnValueCommand.DecodeTableEntry(1079428395, 20, 4, 4L);
				break;
			case 29:
				description = MelmeTro.Formatters.toitalic.Ⴃ(991516577, 'Ï', 5);
				break;
			case 30:
				description = ResponseParser.DecodeStringAlternate(6, 333550466, 'Y');
				break;
			default:
				description = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ReturnValueCommand.DecodeTableEntry(1079428416, 22, 1, 11L), (object)a, 'ʠ', 754);
				break;
			}
			return (string)description;
		}

		/// <summary>
		/// Maps a group code to a size. For example, 256 gives 2048 and 23 gives 256, so the input
		/// ranges overlap the output values and must not be confused with them. Codes 29 and 30 are
		/// accepted by TokenToCode but throw here, as does any unknown code.
		/// </summary>
		internal static int MapCodeValue(int a)
		{
			switch (a)
			{
			case 256:
				return 2048;
			case 257:
				return 3072;
			case 258:
				return 4096;
			case 259:
				return 6144;
			case 260:
				return 8192;
			case 23:
				return 256;
			case 24:
				return 384;
			case 25:
				return 521;
			default:
				throw new AppException(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(MelmeTro.Formatters.toitalic.Ⴃ(991516595, 'Ô', 6), (object)a, '\u0092', 192));
			}
		}

		/// <summary>
		/// Runs once, before the first use of any member. An exception here leaves the type
		/// unusable for the life of the process.
		/// </summary>
		static CipherTables()
		{
			// Registered before any decode call below, so that every field initialisation comes
			// after it.
			QueryNormalizer2.RegisterResourceResolver();
			// Unlike the other key material fields, this one goes through GetBytes rather than
			// EncodeDefault.
			KeyMaterialA = StringDecoder.GetBytes(ResponseParser.DecodeStringFromTable(4, 851956684, 'ì'));
			KeyMaterialB = StringDecoder.EncodeDefault(MelmeTro.Formatters.toitalic.Ⴃ(991516638, 'd', 6));
			KeyMaterialC = StringDecoder.EncodeDefault(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '«', 278934292));
			KeyMaterialD = StringDecoder.EncodeDefault(MelmeTro.Formatters.toitalic.Ⴃ(991516651, '$', 3));
			KeyMaterialE = StringDecoder.EncodeDefault(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u008A', 278934368));
			KeyMaterialF = StringDecoder.EncodeDefault(MelmeTro.Formatters.toitalic.Ⴃ(991516664, '\u008E', 2));
			KeyMaterialG = StringDecoder.EncodeDefault(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'E', 278934388));
			KeyMaterialH = StringDecoder.EncodeDefault(MelmeTro.Formatters.toitalic.Ⴃ(991516431, 'o', 0));
			KeyMaterialI = StringDecoder.EncodeDefault(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '0', 278934354));
			KeyMaterialJ = StringDecoder.EncodeDefault(MelmeTro.Formatters.toitalic.Ⴃ(991516441, '\u0002', 1));
			StatusCodeZero = 0u;
			StatusCodeHigh = 2148204801u;
			StatusCodeLow = 2148204809u;
			BlockTableA = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(12, 1116061188, 8));
			BlockTableB = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079428476, 4, 3, 14L));
			BlockTableC = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(15, 1116061319, 4));
			BlockTableD = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079428480, 16, 0, 4L));
			BlockTableE = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(11, 1116061418, 5));
			BlockTableF = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079428576, 31, 5, 0L));
			BlockTableG = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(15, 1116061445, 1));
			BlockTableH = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079428613, 29, 5, 3L));
			BlockTableI = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(7, 1116061474, 3));
			BlockTableJ = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079428695, 29, 4, 6L));
			ChainTableA = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(8, 1116061515, 6));
			ChainTableB = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079428686, 21, 4, 14L));
			ChainTableC = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(8, 1116061544, 6));
			ChainTableD = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079428740, 23, 5, 13L));
			ChainTableE = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(8, 1116061591, 6));
			MarkerBytesA = new byte[] { 68, 79, 87, 78, 71, 82, 68, 1 };
			MarkerBytesB = new byte[] { 68, 79, 87, 78, 71, 82, 68, 0 };
			KeyBytes = new byte[]
			{
				254, 8, 193, 26, 229, 205, 22, 102, 186, 20, 232, 102, 107, 98, 131, 131,
				254, 196, 88, 66, 82, 248, 160, 89, 65, 220, 0, 155, 131, 202, 96, 129
			};
		}
	}
}
