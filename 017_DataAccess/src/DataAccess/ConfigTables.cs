/*
 * Builds a set of static lookup values once, in the static constructor: labels, derived name
 * strings, four PatternMatcher2 instances and a name map held in LookupTable. ParseTree turns a
 * comma-separated list of key=value pairs into a NameSequence of rows, each holding one
 * ConverterSequence. Keys are mapped back through LookupTable, and each entry gets a kind code
 * from ClassifyToken. RenderTree walks that same row-and-entry shape to build a string, mapping
 * names forward through LookupValue. ParseDate parses date text one of two ways depending on its
 * tag.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace DataAccess
{
	sealed partial class ConfigTables
	{
		/// <summary>
		/// The eight powers of two from 128 down to 1, one per bit position of a byte, most
		/// significant first.
		/// </summary>
		public static int[] LookupTable2;
		public static string [] Labels;
		public static String DefaultValue;
		public static String AlgorithmName;
		public static String DefaultName;
		public static String FallbackName;
		public static PatternMatcher2 ActiveEncoder;
		public static PatternMatcher2 SecondaryCache;
		public static PatternMatcher2 ActiveCipher;
		public static PatternMatcher2 FallbackCache;
		/// <summary>
		/// Filled with thirteen key/value pairs in the static constructor. LookupValue reads it by
		/// key, and ResolveAlias scans it by value, so the two give opposite directions of the same
		/// mapping.
		/// </summary>
		protected internal static MelmeTro.core.j2cs.JavaHashtable LookupTable;

		public static int Counter = (0);

		/// <summary>
		/// Runs once, before the first use of any static member. The string fields must be assigned
		/// before the PatternMatcher2 instances that take them as arguments are created.
		/// </summary>
		static ConfigTables()
		{
			QueryNormalizer2.RegisterResourceResolver();
			LookupTable2 = new int[]{128, 64, 32, 16, 8, 4, 2, 1};
			{
				String[] labels = new String[8];
				labels[0] = ReturnValueCommand.DecodeTableEntry(1079443370, 7, 0, 8L);
				labels[1] = ResponseParser.DecodeStringAlternate((6), 333547788, '\u008A');
				labels[2] = nsoftware.IPWorks.ECertMgr.DecodeString((2), 4, 675232984);
				labels[3] = MelmeTro.Formatters.toitalic.DecodeString(991517681L, 's', 3);
				labels[4] = DaemonDataSourceFactory.ResolveName('ý', 2, 1485172258, typeof(Community.CsharpSqlite.Sqlite3.dxMutexLeave));
				labels[5] = ReturnValueCommand.DecodeTableEntry(1079443421, 26, 2, 14L);
				labels[6] = ResponseParser.DecodeStringAlternate((3), 333547836, '¹');
				labels[7] = nsoftware.IPWorks.ECertMgr.DecodeString((8), 1, 675232972);
				Labels = labels;
			}

			{
				// Holds strings at even indexes and integers at odd indexes, nine items in all,
				// which JoinValues combines into DefaultValue.
				Object[] values = new Object[9];
				values[0] = ResponseParser.DecodeStringAlternate((7), 333547822, '»');
				values[1] = ((int) (2));
				values[2] = MelmeTro.core.ConnectionOption.DecodeString((5), 1116051824, 1);
				values[3] = ((int) (2));
				values[4] = DaemonDataSourceFactory.ResolveName('\u0083', 1, 1485172241, typeof(BufferedSink2));
				values[5] = ((int) (3));
				values[6] = MelmeTro.core.MIMEPart.DecodeString(null, 2, '7', (278923045L));
				values[7] = ((int) (2));
				values[8] = nsoftware.IPWorks.ECertMgr.DecodeString((1), 8, 675233011);
				DefaultValue = ArrayJoiner.JoinValues(values, 'Ȗ', 'ɼ');
			}

			AlgorithmName = ResponseParser.DecodeStringFromTable( (0), 851919158, '\u0004');
			DefaultName = ResponseParser.DecodeStringFromTable( (6), 851918982, 'º');
			FallbackName = ResponseParser.DecodeStringFromTable( (3), 851918952, '¬');
			// Each matcher is built from one of the strings assigned just above, all with the same
			// second argument, 6.
			ActiveEncoder = new PatternMatcher2(DefaultValue, (6));
			SecondaryCache = new PatternMatcher2(AlgorithmName, (6));
			ActiveCipher = new PatternMatcher2(DefaultName, (6));
			FallbackCache = new PatternMatcher2(FallbackName, (6));
			LookupTable = new MelmeTro.core.j2cs.JavaHashtable();
			Counter = 0;
			NetworkHelper.SetValue(LookupTable,MelmeTro.core.MIMEPart.DecodeString(null, 3, 'ì', (278923070L)),MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0081', (278964003L)));
			NetworkHelper.SetValue(LookupTable,ReturnValueCommand.DecodeTableEntry(1079443443, 28, 6, 3L),MelmeTro.core.ConnectionOption.DecodeString((int) (14), 1116050963, 7));
			NetworkHelper.SetValue(LookupTable,StringResolver.DecodeString(6L, null, 994137646, 3),MelmeTro.core.MIMEPart.DecodeString(null, 5, 'Õ', (278979839L)));
			NetworkHelper.SetValue(LookupTable,DaemonDataSourceFactory.ResolveName('á', 4, 1485172226, typeof(Community.CsharpSqlite.Sqlite3.VdbeFunc)),TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ConstantModifier), (int) (0), 1094134029));
			NetworkHelper.SetValue(LookupTable,ResponseParser.DecodeStringFromTable( (2), 851920566, 'Ú'),MelmeTro.core.ConnectionOption.DecodeString((int) (5), 1116021751, 7));
			NetworkHelper.SetValue(LookupTable,MelmeTro.Formatters.toitalic.DecodeString(991517516L, '¨', 1),MelmeTro.core.MIMEPart.DecodeString(null, 1, 'ø', (278923013L)));
			NetworkHelper.SetValue(LookupTable,MelmeTro.core.ConnectionOption.DecodeString((int) (5), 1116050962, 3),MelmeTro.core.MIMEPart.DecodeString(null, 1, 'ø', (278964024L)));
			NetworkHelper.SetValue(LookupTable,nsoftware.IPWorks.ECertMgr.DecodeString( (9), 6, 675233554),StringResolver.DecodeString(3L, null, 994137636, 3));
			NetworkHelper.SetValue(LookupTable,TDS.Core.TDS_Token.DecodeCachedString(typeof(XmlParserBase), (int) (0), 1094134017),ReturnValueCommand.DecodeTableEntry(1079457972, 0, 3, 2L));
			NetworkHelper.SetValue(LookupTable,ResponseParser.DecodeStringAlternate((int) (7), 333547935, '÷'),ResponseParser.DecodeStringFromTable((int) (4), 851920458, 'K'));
			NetworkHelper.SetValue(LookupTable,MelmeTro.core.MIMEPart.DecodeString(null, 1, 'v', (278923036L)),MelmeTro.Formatters.toitalic.DecodeString(991517505L, 'b', 6));
			NetworkHelper.SetValue(LookupTable,ReturnValueCommand.DecodeTableEntry(1079443451, 7, 4, 10L),StringResolver.DecodeString(10L, null, 994178333, 8));
			NetworkHelper.SetValue(LookupTable,StringResolver.DecodeString(8L, null, 994137688, 4),MelmeTro.Formatters.toitalic.DecodeString(991559551, '\u0016', 7));
		}

		/// <summary>
		/// Tag 24 tries a fixed list of nine formats through ParseExact. Any other tag uses the
		/// two-digit-year rule below.
		/// </summary>
		public static DateTime ParseDate(int tag,String text)
		{
			DateTime result;
			if ((tag == (24)))
			{
				String[] formats = new String[9];
				formats[0] = nsoftware.IPWorks.ECertMgr.DecodeString(tag, 6, 675233587);
				formats[1] = MelmeTro.core.ConnectionOption.DecodeString((int) (8), 1116050951, 3);
				formats[2] = MelmeTro.Formatters.toitalic.DecodeString(991517548L, '²', 8);
				formats[3] = ResponseParser.DecodeStringFromTable((int) (8), 851920494, 'µ');
				formats[4] = DaemonDataSourceFactory.ResolveName('1', 7, 1485172318, typeof(PrivilegeValue));
				formats[5] = StringResolver.DecodeString(1L, null, 994137714, 3);
				formats[6] = MelmeTro.core.MIMEPart.DecodeString(null, 0, '\t', (278923075L));
				formats[7] = MelmeTro.core.MIMEPart.DecodeString(null, 8, 'g', (278923097L));
				formats[8] = ResponseParser.DecodeStringAlternate((int) (7), 333547965, 'f');
				result = DateValue.ParseExact(text, formats, true);
			}
			else
			{
				// The text is expected to start with two digits. If those digits are below 50, a
				// prefix is added before parsing, so "49…" is prefixed and "50…" is parsed as it
				// stands.
				int year = ByteConverter.ParseInt(((MelmeTro.core.j2cs.Converter.GetSubstring(text, (int) (0), (int) (2)))));
				if ((year < 50))
				{
					text = QueryPreparationStatement.ConcatenateValues<string, string>(((MelmeTro.Formatters.toitalic.DecodeString(991517559L, '\u0006', 0))), text, 632, 622);
				}

				result = DateValue.ParseDate(text);
			}

			return result;
		}

		/// <summary>
		/// Returns null whenever the stored value is not a string, because of the "as" cast.
		/// </summary>
		public static String LookupValue(String text)
		{
			Object value = NetworkHelper.GetValue(((IDictionary)LookupTable),((Object)text));
			return (value as String);
		}

		/// <summary>
		/// A character-by-character state machine. inKey collects the key up to the first '=',
		/// dropping spaces. After that, characters go to the value, and a double quote toggles
		/// inQuotes, so commas and quotes inside quotes are kept or removed accordingly. An
		/// unquoted comma ends the pair. For example, a=1,b="x,y" gives the entries a→1 and b→x,y.
		/// Empty text returns an empty tree. Text with no '=' yields one entry whose whole text is
		/// the key and whose value is empty.
		/// </summary>
		public static NameSequence ParseTree(String text)
		{
			NameSequence tree = new NameSequence();
			MelmeTro.core.j2cs.ByteBuffer key = new MelmeTro.core.j2cs.ByteBuffer();
			MelmeTro.core.j2cs.ByteBuffer value = new MelmeTro.core.j2cs.ByteBuffer();
			bool inKey = true;
			bool inQuotes = false;
			bool complete = false;
			for (int index = 0; (index < text.Length); index++)
			{
				char ch = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, index, '\u0013', 125);
				if ((inKey))
				{
					if ((ch == '='))
					{
						inKey = false;
					}
					else
					{
						if ((ch != ' '))
						{
							key.Append(ch);
						}
					}
				}
				else
				{
					// Spaces are stripped only from keys. Values keep spaces both inside and
					// outside quotes, and an '=' after the first one is stored as part of the
					// value.
					if ((inQuotes))
					{
						if ((ch == '"'))
						{
							inQuotes = false;
						}
						else
						{
							value.Append(ch);
						}
					}
					else
					{
						if ((ch == '"'))
						{
							inQuotes = true;
						}
						else
						{
							if ((ch == ','))
							{
								inKey = true;
								complete = true;
							}
							else
							{
								value.Append(ch);
							}
						}
					}
				}

				// The last character forces completion, so a final pair without a trailing comma
				// is still emitted. A trailing comma sets complete in the same pass, so it
				// produces no extra empty entry.
				if ((index == (execmodel.ExistsExecutor.GetLength<string>(text, 'K', '\u007F') - 1)))
				{
					complete = true;
				}

				if ((complete))
				{
					ConverterSequence entry = new ConverterSequence();
					// A key that matches a value in LookupTable is replaced by that value's key.
					// Otherwise the key is kept as it was written.
					String name = ResolveAlias(ObjectHelper.BufferToString<object>(key, 698, 'ʍ'));
					entry.Primary.Title = name;
					entry.Secondary.SetLength(ClassifyToken(name));
					// The value text is stored as ASCII bytes, and its kind code is set just above
					// from the resolved name.
					entry.Secondary.Buffer = ByteConverter.EncodeAsciiBytes(ObjectHelper.BufferToString<object>(value, 37, '\u0012'));
					TableWriter item = new TableWriter();
					item.AddChild(entry);
					tree.AddChild(item);
					complete = false;
					// Fresh buffers are needed here; otherwise the next pair's text would be
					// appended to this one's.
					key = new MelmeTro.core.j2cs.ByteBuffer();
					value = new MelmeTro.core.j2cs.ByteBuffer();
				}

			}

			return tree;
		}

		/// <summary>
		/// Visits every entry of every row in order and appends name and value text for each one to
		/// the starting string.
		/// </summary>
		public static String RenderTree(NameSequence tree)
		{
			String result = ResponseParser.DecodeStringAlternate((int) (1), 333513043, 'w');
			for (int row = 0; (row < tree.GetCount()); row++)
			{
				TableWriter entries = (TableWriter)tree.GetChild(row);
				for (int column = 0; (column < entries.GetCount()); column++)
				{
					ConverterSequence entry = (ConverterSequence)entries.GetChild(column);
					String name = entry.Primary.Title;
					String value = ResponseParser.DecodeStringAlternate((int) (5), 333513047, 'æ');
					// Entries whose Secondary length is 30 are decoded with a named decoding. All
					// others go through DecodeText.
					if (((entry.Secondary.Length) == (30)))
					{
						value = ByteConverter.DecodeWithName(entry.Secondary.Buffer, ResponseParser.DecodeStringFromTable((int) (0), 851941831, '\u0085'));
					}
					else
					{
						value = ByteConverter.DecodeText(entry.Secondary.Buffer);
					}

					// When the value contains a certain substring, ConcatOrReplace combines it
					// with two further strings before it is output.
					if ((IndexEncoder.IndexOfSequence<string, string>(value, nsoftware.IPWorks.ECertMgr.DecodeString( (0), 0, 675265674), 521, 534) >= 0))
					{
						value = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(14L, null, 994163254, 0), value, StringResolver.DecodeString(15L, null, 994163253, 3), 'ĺ', 336);
					}

					// Maps the name forward through LookupTable, the opposite direction of
					// ResolveAlias in ParseTree. Names with no string value in the table are kept
					// as they are.
					Object name23 = LookupValue(name);
					if (null != name23)
					{
						name = ((String) name23);
					}

					// The separator depends on whether result already has text, so the first entry
					// gets a different lead-in from the ones after it. That separator is followed
					// by the name, a joining string and the value.
					result = nsoftware.IPWorksSSH.ESExec.Concat(new string[] {result, ((execmodel.ExistsExecutor.GetLength<string>(result, 'ǰ', 'Ǆ') > 0) ? ResponseParser.DecodeStringAlternate((int) (5), 333517659, 'f') : ResponseParser.DecodeStringAlternate((int) (0), 333513042, '\\')), name, (ResponseParser.DecodeStringAlternate((int) (2), 333513745, '\u000E')), value}, 658, 689);
				}

			}

			return result;
		}

		/// <summary>
		/// A linear scan of every key that returns the first key whose stored value compares equal
		/// to text, in the table's enumeration order. Text with no matching value is returned
		/// unchanged.
		/// </summary>
		static String ResolveAlias(String text) {
			IEnumerator keys = (IEnumerator)NetworkHelper.GetKeyEnumerator(((IDictionary)LookupTable));
			while (keys.MoveNext())
			{
				String key = (String)keys.Current;
				String value = (String)NetworkHelper.GetValue(((IDictionary)LookupTable),((Object)key));
				if ((SmpSessionTable.KeysEqual<string, string>(text, value, 'ř', 'ķ')))
				{
					return key;
				}

			}

			return text;
		}

		/// <summary>
		/// Four specific strings give the kind 22, and any other text, including text that matches
		/// none of them, gives 19.
		/// </summary>
		static int ClassifyToken(String text)
		{
			int kind;
			if ((SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Z', (278923067L)), 'ǀ', 'Ʈ')))
			{
				kind = 22;
			}
			else
			{
				if ((SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079439416, 20, 3, 7L), '\u0380', 'Ϯ')))
				{
					kind = 22;
				}
				else
				{
					if ((SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringFromTable((int) (6), 851920395, '\r'), 'Ʋ', 'ǜ')))
					{
						kind = 22;
					}
					else
					{
						if ((SmpSessionTable.KeysEqual<string, string>(text, nsoftware.IPWorks.ECertMgr.DecodeString( (10), 1, 675233610), '\u0013', '}')))
						{
							kind = 22;
						}
						else
						{
							kind = 19;
						}

					}

				}

			}

			return ((int)kind);
		}

	}

}
