/*
 * Rebuilds and searches connection-option text for the partial ConfigTables class. SplitFields
 * reads name/value pairs from a token stream, renames and sorts them, and joins them into a new
 * string. On any parse mismatch or exception it returns its input instead. ContainsItem tests
 * whether an item, or the first unquoted comma-delimited field of it, occurs in a list.
 * ResolveAlias2 maps four fixed keys to fixed results and passes all other input to ResolveSource.
 */
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class ConfigTables
	{
		/// <summary>
		/// Returns the input unchanged if the token stream does not match the expected shape or
		/// anything throws, so callers always get a string back.
		/// </summary>
		public static string SplitFields(string charsetString)
		{
			// Accumulator for the rebuilt output; the catch block replaces it with the input.
			string text = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0098');
			try
			{
				JavaVector javaVector = new JavaVector();
				JavaVector javaVector2 = new JavaVector();
				CharSource charSource = new CharSource();
				charSource.SetText(charsetString);
				// Each pass reads name, a middle token, value and a separator from the one
				// CharSource, so the order of the ParseConnectionTokens calls matters.
				while (true)
				{
					string name = ParseConnectionTokens(charSource);
					// The middle token is consumed here; when TryMatch is true for it the whole
					// input is returned as is.
					bool flag = LineDecodingStream.TryMatch<string, string>(ParseConnectionTokens(charSource), ResponseParser.DecodeStringAlternate(7, 333513748, '\u000E'), 323, 363);
					if (flag)
					{
						return charsetString;
					}
					string value = ParseConnectionTokens(charSource);
					// A name goes through LookupValue only when the Contains test passes and
					// LookupTable also holds the name as a key.
					if (EvdeFen.Functions.ACOS.Contains<string, string>(name, TDS_Token.DecodeCachedString(typeof(MelmeTro.core.WinCharsetMap), 7, 1094158633), '\u0087', 243) && EvdeFen.Functions.ABS.ContainsKey<object, Hashtable>(LookupTable, name, 926, 935))
					{
						name = LookupValue(name);
					}
					// javaVector holds names and javaVector2 holds values at matching indices;
					// every later step keeps the two in step.
					ValueResultSet.AddElement<object, ArrayList>(javaVector, InfoConsts.ToUpperText<string>(name, 22, '/'), 693, 644);
					ValueResultSet.AddElement<object, ArrayList>(javaVector2, value, 133, 180);
					string separator = ParseConnectionTokens(charSource);
					// Ends parsing without error when the input runs out right after a value.
					if (separator == null && charSource.CountTokens() == 0)
					{
						break;
					}
					// A separator that fails TryMatch stops parsing and returns the input.
					bool flag2 = LineDecodingStream.TryMatch<string, string>(separator, nsoftware.IPWorks.ECertMgr.DecodeString(7, 6, 675265676), 898, 938);
					if (!flag2)
					{
						return charsetString;
					}
					if (charSource.CountTokens() <= 0)
					{
						break;
					}
				}
				// Names equal to one of four fixed keys get fixed replacements before sorting, so
				// the sort orders the replaced names.
				for (int i = 0; i < javaVector.Size(); i++)
				{
					bool flag4 = SmpSessionTable.KeysEqual<string, string>((string)javaVector.Get(i), ConnectionOption.DecodeString(2, 1116021746, 2), '̰', '͞');
					if (flag4)
					{
						javaVector.SetElementAt(ReturnValueCommand.DecodeTableEntry(1079439921, 8, 7, 1L), i);
					}
					bool flag5 = SmpSessionTable.KeysEqual<string, string>((string)javaVector.Get(i), nsoftware.IPWorks.ECertMgr.DecodeString(8, 3, 675233707), 'ʀ', 'ˮ');
					if (flag5)
					{
						javaVector.SetElementAt(MIMEPart.DecodeString(null, 7, '¥', 278964002), i);
					}
					bool flag6 = SmpSessionTable.KeysEqual<string, string>((string)javaVector.Get(i), DaemonDataSourceFactory.ResolveName('\u009F', 4, 1485169043, typeof(MelmeTro.MIRORELEventService)), 'ͱ', '̟');
					if (flag6)
					{
						javaVector.SetElementAt(MIMEPart.DecodeString(null, 0, '÷', 278964005), i);
					}
					bool flag12 = SmpSessionTable.KeysEqual<string, string>((string)javaVector.Get(i), ResponseParser.DecodeStringAlternate(2, 333547649, '\u0004'), 'ɯ', 'ȁ');
					if (flag12)
					{
						javaVector.SetElementAt(ReturnValueCommand.DecodeTableEntry(1079457968, 20, 7, 8L), i);
					}
				}
				// Bubble sort of the pairs, by name and then by value when names compare equal.
				// Example: names B,A with values 1,2 become A,B with values 2,1.
				for (int i = 0; i < javaVector.Size(); i++)
				{
					int j = javaVector.Size() - 1;
					while (j > i)
					{
						string text2 = javaVector.Get(j - 1) as string;
						string text3 = javaVector.Get(j) as string;
						string text4 = javaVector2.Get(j - 1) as string;
						string text5 = javaVector2.Get(j) as string;
						bool flag7 = AttributedResultSet.CompareStrings<string, string>(text2, text3, 224, '©') > 0;
						if (flag7)
						{
							// Both vectors are swapped together so each value stays with its name.
							javaVector.SetElementAt(text3, j - 1);
							javaVector2.SetElementAt(text5, j - 1);
							javaVector.SetElementAt(text2, j);
							javaVector2.SetElementAt(text4, j);
						}
						else
						{
							bool flag8 = AttributedResultSet.CompareStrings<string, string>(text2, text3, 500, 'ƽ') == 0;
							bool flag9;
							if (flag8)
							{
								flag9 = (AttributedResultSet.CompareStrings<string, string>(text4, text5, 303, 'Ŧ') > 0);
							}
							else
							{
								flag9 = false;
							}
							bool flag10 = flag9;
							if (flag10)
							{
								javaVector2.SetElementAt(text5, j - 1);
								javaVector.SetElementAt(text3, j - 1);
								javaVector2.SetElementAt(text4, j);
								javaVector.SetElementAt(text2, j);
							}
						}
						j--;
					}
				}
				for (int i = 0; i < javaVector.Size(); i++)
				{
					// The separator goes in front of a pair only once text already has content.
					bool flag11 = execmodel.ExistsExecutor.GetLength<string>(text, 'ƫ', 'Ɵ') > 0;
					if (flag11)
					{
						text = QueryPreparationStatement.ConcatenateValues<string, string>(text, nsoftware.IPWorks.ECertMgr.DecodeString(3, 8, 675265666), 167, 177);
					}
					// Each pair is appended as name, a fixed joiner, then value.
					text = string.Concat(new object[]
					{
						text,
						javaVector.Get(i),
						ResponseParser.DecodeStringAlternate(2, 333513745, '\u0090'),
						javaVector2.Get(i)
					});
				}
			}
			catch (Exception)
			{
				text = charsetString;
			}
			return text;
		}

		public static bool ContainsItem(string item, string list)
		{
			bool found = IndexEncoder.IndexOfSequence<string, string>(list, item, 209, 206) >= 0;
			if (found)
			{
				return true;
			}
			// Fallback step that builds the first field of item. It drops leading spaces and stops
			// at the first comma outside double quotes. Commas inside quotes are kept and the
			// quote marks are removed. Example: ` "a,b",c` gives a,b.
			ByteBuffer byteBuffer = new ByteBuffer();
			int num = 0;
			bool flag = false;
			for (int i = 0; i < execmodel.ExistsExecutor.GetLength<string>(item, 'ι', '\u038D'); i++)
			{
				char c = EvdeFen.Sql.SqlMergeUpdateSpec.GetCharAt<string>(item, i, 'ʻ', 725);
				// Spaces are skipped only before the first copied character; later spaces are
				// kept.
				bool flag2 = num == 0 && c == ' ';
				if (!flag2)
				{
					bool flag3 = !flag && c == ',';
					if (flag3)
					{
						break;
					}
					bool flag4 = c == '"';
					if (flag4)
					{
						flag = !flag;
					}
					else
					{
						// num is both the write position and the count of copied characters.
						byteBuffer.Insert(num++, SubExpressionWrapper.ToText<object>(c, '˿', 700));
					}
				}
			}
			// A fixed prefix goes in front of the extracted field before the second search of
			// list.
			byteBuffer.Insert(0, ResponseParser.DecodeStringAlternate(0, 333517662, 'h'));
			return list.IndexOf(byteBuffer.ToString()) >= 0;
		}

		public static string ResolveAlias2(string str)
		{
			// Keys are checked in order and the first match wins; input matching none of them is
			// resolved by ResolveSource.
			bool flag = SmpSessionTable.KeysEqual<string, string>(str, ReturnValueCommand.DecodeTableEntry(1079439738, 17, 1, 1L), 'Ϛ', 'δ');
			string text;
			if (flag)
			{
				text = nsoftware.IPWorks.ECertMgr.DecodeString(1, 2, 675233746);
			}
			else
			{
				bool flag2 = SmpSessionTable.KeysEqual<string, string>(str, TDS_Token.DecodeCachedString(typeof(KeyedHashVariantD), 4, 1094134339), 'ξ', 'ϐ');
				if (flag2)
				{
					text = ResponseParser.DecodeStringFromTable(2, 851920374, '÷');
				}
				else
				{
					bool flag3 = SmpSessionTable.KeysEqual<string, string>(str, nsoftware.IPWorks.ECertMgr.DecodeString(7, 3, 675233643), 'ϐ', 'ξ');
					if (flag3)
					{
						text = ReturnValueCommand.DecodeTableEntry(1079439928, 17, 3, 5L);
					}
					else
					{
						bool flag4 = SmpSessionTable.KeysEqual<string, string>(str, TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.DropConstraintAction), 8, 1094134358), 'ì', '\u0082');
						if (flag4)
						{
							text = TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlJoin), 5, 1094134331);
						}
						else
						{
							text = ResolveSource(str);
						}
					}
				}
			}
			return text;
		}
	}
}
