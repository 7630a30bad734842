/*
 * Sets up the builder's static lookup data, loads the columns that take part in keys or references
 * for a table, and splits a name into a position code plus a trimmed text. The static constructor
 * first registers a resource resolver, then fills many string fields through decode helpers, then
 * sets small integer codes and ordinals, and last builds the ColumnDescriptors table from those
 * codes. ColumnCollectionFactory reads a table's columns from a DaemonDataSource and keeps key
 * columns and columns whose reference holds a dot. NameParts.Parse sorts text into a position from
 * 0 to 4 by testing it against decoded entries in a fixed order.
 */
namespace DataAccess {
	using System;
	using EvdeFen.Sql;
	using MelmeTro.core;
	using MelmeTro.core.j2cs;
	using TDS.Core;
	using execmodel;
	internal sealed partial class MetadataBuilder {
		/// <summary>
		/// Runs once, before the class is first used, so every field set here is ready before any
		/// other member of MetadataBuilder reads it.
		/// </summary>
		static MetadataBuilder() {
			// Comes before any decode call below, so whatever this registers is in place when
			// those calls run.
			QueryNormalizer2.RegisterResourceResolver();
			// Each string field takes the result of one decode call; some calls share a middle and
			// last argument and differ only in the first, as ConfigText13 and ConfigText22 do with
			// 1116064610 and 6.
			ConfigText01 = ConnectionOption.DecodeString(4, 1116064428, 0);
			CatalogFilter = ConnectionOption.DecodeString(10, 1116064463, 0);
			ConfigText03 = ConnectionOption.DecodeString(11, 1116064503, 4);
			CatalogKey = ConnectionOption.DecodeString(8, 1116064492, 2);
			ConfigText05 = ConnectionOption.DecodeString(15, 1116064536, 8);
			CatalogName2 = ConnectionOption.DecodeString(15, 1116064519, 7);
			ColumnFilter = ConnectionOption.DecodeString(3, 1116064565, 7);
			CatalogKey3 = ConnectionOption.DecodeString(11, 1116064548, 5);
			CatalogName = ConnectionOption.DecodeString(4, 1116064596, 7);
			ConfigText10 = ConnectionOption.DecodeString(9, 1116064530, 2);
			ConfigText11 = ConnectionOption.DecodeString(13, 1116064517, 5);
			ConfigText12 = ConnectionOption.DecodeString(5, 1116064591, 0);
			ConfigText13 = ConnectionOption.DecodeString(8, 1116064610, 6);
			ConfigText14 = ConnectionOption.DecodeString(10, 1116064663, 2);
			ConfigText15 = ConnectionOption.DecodeString(5, 1116064647, 7);
			ConfigText16 = ConnectionOption.DecodeString(7, 1116064700, 7);
			ConfigText17 = ConnectionOption.DecodeString(5, 1116064727, 7);
			ConfigText18 = ConnectionOption.DecodeString(0, 1116064754, 4);
			ConfigText19 = ConnectionOption.DecodeString(3, 1116064751, 3);
			ConfigText20 = ConnectionOption.DecodeString(12, 1116064643, 3);
			CatalogKey2 = ConnectionOption.DecodeString(0, 1116064703, 4);
			ConfigText22 = ConnectionOption.DecodeString(2, 1116064610, 6);
			ConfigText23 = ConnectionOption.DecodeString(9, 1116064657, 4);
			ColumnKey = ConnectionOption.DecodeString(9, 1116063749, 6);
			ConfigText25 = ConnectionOption.DecodeString(6, 1116063802, 5);
			ConfigText26 = ConnectionOption.DecodeString(14, 1116063829, 0);
			ConfigText27 = ConnectionOption.DecodeString(15, 1116064703, 4);
			ConfigText28 = ConnectionOption.DecodeString(3, 1116064727, 7);
			ConfigText29 = ConnectionOption.DecodeString(12, 1116064663, 2);
			ConfigText30 = ConnectionOption.DecodeString(0, 1116063755, 8);
			ColumnNameKeyA = ConnectionOption.DecodeString(10, 1116063820, 4);
			ConfigText32 = ConnectionOption.DecodeString(9, 1116063847, 5);
			ConfigText33 = ConnectionOption.DecodeString(5, 1116063902, 1);
			ConfigText34 = ConnectionOption.DecodeString(8, 1116063923, 1);
			ConfigText35 = ConnectionOption.DecodeString(8, 1116064488, 6);
			ConfigText36 = ConnectionOption.DecodeString(10, 1116064530, 2);
			CatalogParamName = ConnectionOption.DecodeString(7, 1116064520, 8);
			ConfigText38 = ConnectionOption.DecodeString(10, 1116063956, 0);
			ConfigText39 = ConnectionOption.DecodeString(13, 1116063949, 1);
			ColumnParamErrorName = ConnectionOption.DecodeString(1, 1116063970, 7);
			ConfigText41 = ConnectionOption.DecodeString(10, 1116064489, 7);
			ConfigText42 = ConnectionOption.DecodeString(7, 1116064536, 8);
			ColumnNameKeyB = ConnectionOption.DecodeString(14, 1116064031, 2);
			ConfigText44 = ConnectionOption.DecodeString(13, 1116064012, 0);
			ConfigText45 = ConnectionOption.DecodeString(4, 1116064033, 4);
			ConfigText46 = ConnectionOption.DecodeString(10, 1116064064, 7);
			ConfigText47 = ConnectionOption.DecodeString(5, 1116064100, 2);
			ConfigText48 = ConnectionOption.DecodeString(13, 1116064105, 2);
			ColumnNameKeyC = ConnectionOption.DecodeString(1, 1116064158, 3);
			ConfigText50 = ConnectionOption.DecodeString(2, 1116064494, 0);
			ConfigText51 = ConnectionOption.DecodeString(3, 1116064531, 3);
			ColumnKeyPrefix = ConnectionOption.DecodeString(2, 1116064187, 7);
			ConfigText53 = ConnectionOption.DecodeString(7, 1116064171, 0);
			ColumnNameSuffix = ConnectionOption.DecodeString(15, 1116064196, 0);
			ConfigText55 = ConnectionOption.DecodeString(2, 1116064249, 7);
			CatalogNameKey = ConnectionOption.DecodeString(6, 1116064237, 0);
			// These three fields come from other helpers rather than
			// ConnectionOption.DecodeString, each with its own argument layout.
			ConfigText57 = MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u00D4', 278969987);
			ConfigText58 = DaemonDataSourceFactory.ResolveName('\u00D8', 1, 1485128703, typeof(RecordEntry));
			ConfigText59 = MelmeTro.Formatters.toitalic.Ⴃ(991494196, 'Q', 1);
			// The integer codes must be assigned before ColumnDescriptors is built, because the
			// rows read them; built earlier, every row would hold the fields' default of 0.
			CodeSlotOne = 130;
			CodeSlotTwo = 3;
			CodeSlotThree = 20;
			CodeSlotFour = 11;
			CodeSlotFive = 4;
			CodeSlotSix = 5;
			CodeSlotSeven = 131;
			CodeSlotEight = 135;
			ColumnOrdinal09 = 10;
			ColumnOrdinal10 = 19;
			ColumnOrdinal11 = 3;
			// Twelve descriptor rows in a fixed order; rows 7 and 8 share CodeSlotSeven and rows 9
			// to 12 share CodeSlotEight, so the code alone does not tell rows apart.
			ColumnDescriptors = new ResultRow[] {
				new ResultRow(ConnectionOption.DecodeString(5, 1116026299, 2), CodeSlotOne, 4000, DaemonDataSourceFactory.ResolveName('\u000E', 2, 1485161158, typeof(Community.CsharpSqlite.Sqlite3.dxInit)), StringResolver.DecodeString(11L, null, 994161534, 6), MelmeTro.Formatters.toitalic.Ⴃ(991553384, '\u008B', 3), 1, 0, 4, -1, 0, 0, ConnectionOption.DecodeString(4, 1116026296, 1), -1, -1, null, null, null, 0, 1, 0),
				new ResultRow(ResponseParser.DecodeStringFromTable(2, 851954509, '\n'), CodeSlotTwo, 10, null, null, null, 1, 0, 3, 0, 1, 1, ResponseParser.DecodeStringFromTable(7, 851954504, '\u00A4'), -1, -1, null, null, null, 0, 1, 1),
				new ResultRow(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0099', 278967379), CodeSlotThree, 19, null, null, null, 1, 0, 3, 0, 1, 1, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u00DA', 278967379), -1, -1, null, null, null, 0, 1, 1),
				new ResultRow(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 3, 675252233), CodeSlotFour, 1, null, null, null, 1, 0, 3, -1, 0, 0, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 8, 675252226), -1, -1, null, null, null, 0, 1, 1),
				new ResultRow(DaemonDataSourceFactory.ResolveName('U', 0, 1485129237, typeof(MelmeTro.core.CacheOptions)), CodeSlotFive, 7, null, null, null, 1, 0, 3, 0, 0, 0, DaemonDataSourceFactory.ResolveName('\u00A8', 3, 1485129238, typeof(MelmeTro.Formatters.filemtime)), -1, -1, null, null, null, 0, 1, 1),
				new ResultRow(MelmeTro.core.MIMEPart.Ⴃ(null, 1, 's', 278969845), CodeSlotSix, 15, null, null, null, 1, 0, 3, 0, 0, 0, DaemonDataSourceFactory.ResolveName('\u001E', 1, 1485129236, typeof(KeyExchange)), -1, -1, null, null, null, 0, 1, 1),
				new ResultRow(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675252555), CodeSlotSeven, 38, null, null, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 0, 675242295), 1, 0, 3, 0, 1, 1, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675252553), 0, 38, null, null, null, 0, 0, 1),
				new ResultRow(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 3, 675252339), CodeSlotSeven, 38, null, null, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675242291), 1, 0, 3, 0, 1, 1, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 5, 675252341), 0, 38, null, null, null, 0, 1, 1),
				new ResultRow(ConnectionOption.DecodeString(8, 1116023041, 0), CodeSlotEight, 10, StringResolver.DecodeString(2L, null, 994161530, 2), StringResolver.DecodeString(1L, null, 994161533, 5), null, 1, 0, 4, -1, 0, 0, ConnectionOption.DecodeString(13, 1116023046, 7), -1, -1, null, null, null, 0, 0, 1),
				new ResultRow(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxCommitCallback), 4, 1094137407), CodeSlotEight, 16, StringResolver.DecodeString(5L, null, 994161530, 2), StringResolver.DecodeString(2L, null, 994161534, 6), null, 1, 0, 4, -1, 0, 0, TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DbFactory), 2, 1094137401), -1, -1, null, null, null, 0, 0, 1),
				new ResultRow(ResponseParser.DecodeStringFromTable(8, 851967803, 'h'), CodeSlotEight, 27, StringResolver.DecodeString(1L, null, 994161534, 6), StringResolver.DecodeString(3L, null, 994161529, 1), StringResolver.DecodeString(13L, null, 994152169, 0), 1, 0, 4, -1, 0, 0, ResponseParser.DecodeStringFromTable(5, 851967798, 'u'), 0, 7, null, null, null, 0, 1, 1),
				new ResultRow(ReturnValueCommand.DecodeTableEntry(1079457947, 13, 2, 15L), CodeSlotEight, 23, StringResolver.DecodeString(6L, null, 994161534, 6), StringResolver.DecodeString(7L, null, 994161529, 1), null, 1, 0, 4, -1, 0, 0, ReturnValueCommand.DecodeTableEntry(1079457949, 6, 4, 14L), -1, -1, null, null, null, 0, 0, 1)
			};
		}
		private static class ColumnCollectionFactory {
			/// <summary>
			/// Registers the resolver again for this nested type, since its own static constructor
			/// can run apart from the outer one.
			/// </summary>
			static ColumnCollectionFactory() {
				QueryNormalizer2.RegisterResourceResolver();
			}
			/// <summary>
			/// Builds the collection by one pass over all of the table's columns, keeping them in
			/// their original order; if none qualify, the result wraps an empty array.
			/// </summary>
			public static KeyColumnCollection LoadKeyColumns(DaemonDataSource dataSource, string tableName) {
				// Only the table name is passed to GetColumns; the first two arguments stay null.
				MelmeTro.core.ColumnCollection columns = new MelmeTro.core.ColumnCollection(dataSource.GetColumns(null, null, tableName));
				JavaArrayList<ColumnInfo> keyColumns = new JavaArrayList<ColumnInfo>();
				for (int index = 0; index < columns.GetCount(); index++) {
					ColumnInfo column = columns.GetColumnInfo(index);
					// Key columns skip every check and are always kept.
					if (!column.GetIsKey()) {
						// A reference that is not a string becomes null through the as cast and is
						// then handled like an empty one.
						string reference = column.GetReference() as string;
						bool hasReference = !MelmeTro.core.Utilities.IsNullOrEmpty(reference);
						// A non-key column with no reference is dropped without error.
						if (!hasReference) {
							continue;
						}
						// A non-key column whose reference gets -1 back from the dot lookup stops
						// the whole load with an exception that carries that reference, so a
						// column such as one referencing "Orders" fails while "Orders.Id" is kept.
						if (Sha256Variant.IndexOfChar<string>(reference, '.', 515, 629) == -1) {
							throw CoreProviderExceptions.Exception(ConnectionOption.DecodeString(12, 1116021667, 2), StringResolver.DecodeString(12L, null, 994155651, 2), new object[] {
								reference
							});
						}
					}
					// Reached by key columns and by non-key columns whose reference passed the dot
					// check.
					keyColumns.Add(column);
				}
				// ToArray is given the element type so the result is a ColumnInfo array for
				// KeyColumnCollection.
				return new KeyColumnCollection(keyColumns.ToArray(typeof(ColumnInfo)));
			}
		}
	}
	/// <summary>
	/// Immutable pair of a position code and a text, made only through Parse because the
	/// constructor is private.
	/// </summary>
	internal sealed class NameParts {
		public readonly int Position;
		public readonly string Text;
		static NameParts() {
			QueryNormalizer2.RegisterResourceResolver();
		}
		private NameParts(int position, string text) {
			Position = position;
			Text = text;
		}
		/// <summary>
		/// Checks run in order and the first match wins, so a text that meets the two-match test
		/// gets 4 even if it would also meet a later single test.
		/// </summary>
		public static NameParts Parse(string text) {
			int position;
			// Null gets position 0 and keeps a null Text rather than throwing.
			if (text == null) {
				position = 0;
			} else if (SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453437, 29, 8, 2L), '\u02C3', '\u02AD')) {
				position = 0;
			} else if (StringMatcher3.Matches<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453427, 13, 6, 8L), '\u0270', '\u0210')
				&& StringMatcher3.Matches<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453424, 24, 5, 2L), '\u0146', '\u0127')) {
				// Both matches must hold; the text keeps the part from index 1 up to the value
				// ParseOrLength returns less one.
				position = 4;
				text = Converter.GetSubstring(text, 1, ExistsExecutor.ParseOrLength<string>(text, '\u0013', '\'') - 1);
			} else if (StringMatcher3.Matches<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453424, 21, 5, 13L), '\u02D0', '\u02B1')) {
				// Like case 4 but starting from index 0, so the first character is kept.
				position = 2;
				text = Converter.GetSubstring(text, 0, ExistsExecutor.ParseOrLength<string>(text, '\u0241', '\u0275') - 1);
			} else if (StringMatcher3.Matches<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079453426, 24, 7, 11L), '\u00EB', '\u008B')) {
				// Only the first character is removed, with the rest kept whole.
				position = 3;
				text = Converter.GetSubstring(text, 1);
			} else {
				// Text that passes no test keeps its full value with position 1.
				position = 1;
			}
			return new NameParts(position, text);
		}
		/// <summary>
		/// Compares only when the two guard values fit together; a or b that is not a string makes
		/// the cast throw InvalidCastException.
		/// </summary>
		internal static int CompareOrdinalChecked<T0, T1>(T0 a, T1 b, short c, char d) where T0 : class where T1 : class {
			// The guard holds when d XOR c equals 120, for example c = 0 and d = 'x' (120) gives
			// 120 - 120 = 0, while c = 1 and d = 'x' gives 121 - 120 = 1 and skips the comparison.
			if (((d ^ c) - 120) == 0) {
				// string.CompareOrdinal sorts null before any non-null string and returns a
				// negative, zero or positive result.
				return string.CompareOrdinal((string) (object) a, (string) (object) b);
			}
			// A failed guard yields the fixed value 15, which callers cannot tell apart from a
			// positive comparison result.
			return 15;
		}
	}
}
