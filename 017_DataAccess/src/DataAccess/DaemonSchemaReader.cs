/*
 * Serves a fixed catalog of column type descriptions as a result set. The static constructor
 * builds one fifteen-slot template array per type through CreateTemplate, each instance captures
 * twenty-two of those templates in its constructor, and BuildResultSet turns each captured
 * template into a result item once, until CloseResources empties the list. SelectSchemaRow and
 * SelectSchemaRowBySize map a data-type code, plus a size for code 16, to one of the same shared
 * templates, so callers can find the entry that matches a given column.
 */
namespace DataAccess
{
	internal sealed class DaemonSchemaReader : ResultSetProvider
	{
		/// <summary>
		/// Each template is a fifteen-slot row built by CreateTemplate in the static constructor
		/// and shared by all instances and both selector methods; because the fields are public and
		/// writable, assigning a new array after an instance is built does not reach that
		/// instance's schemaRows, while changing a slot of an existing array does.
		/// </summary>
		public static object[] ColumnTemplate01;
		public static object[] ColumnTemplate02;
		public static object[] ColumnTemplate03;
		public static object[] ColumnTemplate04;
		public static object[] ColumnTemplate05;
		public static object[] ColumnTemplate06;
		public static object[] ColumnTemplate07;
		public static object[] ColumnTemplate08;
		public static object[] ColumnTemplate09;
		public static object[] ColumnTemplate10;
		public static object[] ColumnTemplate11;
		public static object[] ColumnTemplate12;
		public static object[] ColumnTemplate13;
		public static object[] ColumnTemplate14;
		public static object[] ColumnTemplate15;
		public static object[] ColumnTemplate16;
		public static object[] ColumnTemplate17;
		public static object[] ColumnTemplate18;
		public static object[] ColumnTemplate19;
		public static object[] ColumnTemplate20;
		public static object[] ColumnTemplate21;
		public static object[] ColumnTemplate22;
		public static object[] ColumnTemplate23;
		public static object[] ColumnTemplate24;
		public static object[] ColumnTemplate25;
		public static object[] ColumnTemplate26;
		public static object[] ColumnTemplate27;
		public static object[] ColumnTemplate28;
		public static object[] ColumnTemplate29;
		public static object[] ColumnTemplate30;
		public static object[] ColumnTemplate31;
		public static object[] ColumnTemplate32;
		public static object[] ColumnTemplate33;
		public static object[] ColumnTemplate34;

		/// <summary>
		/// Holds references to the shared template arrays in output order, not copies of them.
		/// </summary>
		private object[][] schemaRows;
		/// <summary>
		/// Cached output items: empty means BuildResultSet must rebuild them, non-empty means they
		/// are handed out again unchanged.
		/// </summary>
		private MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> resultItems;

		public DaemonSchemaReader(DataSourceRegistry registry, EvdeFen.Sql.ColumnInfo[] columns) : base(registry, columns)
		{
			// The static constructor finishes before any instance constructor runs, so every field
			// read here already holds its template. Only twenty-two of the thirty-four templates
			// are listed; 03, 07, 11, 13, 16, 20, 21, 23, 24, 25, 33 and 34 are reachable only
			// through their public fields, while every template either selector can return is in
			// this list.
			schemaRows = new object[][]
			{
				ColumnTemplate01,
				ColumnTemplate02,
				ColumnTemplate04,
				ColumnTemplate05,
				ColumnTemplate06,
				ColumnTemplate08,
				ColumnTemplate09,
				ColumnTemplate10,
				ColumnTemplate12,
				ColumnTemplate14,
				ColumnTemplate15,
				ColumnTemplate17,
				ColumnTemplate18,
				ColumnTemplate19,
				ColumnTemplate22,
				ColumnTemplate26,
				ColumnTemplate27,
				ColumnTemplate28,
				ColumnTemplate29,
				ColumnTemplate30,
				ColumnTemplate31,
				ColumnTemplate32
			};
			resultItems = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>();
		}

		public override EvdeFen.Sql.IResultSet BuildResultSet()
		{
			// Items are built only when the list is empty, so a second call without CloseResources
			// wraps the same items again, and a template slot changed after the first build is not
			// reflected until the list is cleared.
			if (resultItems.Size() <= 0)
			{
				for (int index = 0; index < schemaRows.Length; index++)
				{
					// The item is added before its attributes are set; the as-cast requires a
					// reference type, so the list holds the same object the SetAttr calls below
					// fill in.
					MelmeTro.MIRORELItem item = MelmeTro.core.MelmeTroUtil.GetEmptyItem() as MelmeTro.MIRORELItem;
					resultItems.Add(item);
					object[] row = schemaRows[index];
					// Slot 0 is cast directly, so a template name must be a string or null; slots
					// 1 to 3 and 5 to 13 go through ToText, and slot 4 is skipped.
					item.SetAttr(ResponseParser.DecodeStringFromTable(0, 851954562, 'Ï'), (string)row[0]);
					item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323381, 9, 1, 8L), SubExpressionWrapper.ToText<object>(row[1], '\u0090', 211));
					item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323367, 14, 2, 3L), SubExpressionWrapper.ToText<object>(row[2], ':', 121));
					item.SetAttr(StringResolver.DecodeString(12L, null, 994086422, 4), SubExpressionWrapper.ToText<object>(row[3], 'c', 32));
					item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323409, 28, 5, 1L), SubExpressionWrapper.ToText<object>(row[5], '\u021B', 600));
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(4, 1116027522, 2), SubExpressionWrapper.ToText<object>(row[6], '\u02E2', 673));
					item.SetAttr(StringResolver.DecodeString(15L, null, 994152168, 1), SubExpressionWrapper.ToText<object>(row[7], '\u0345', 774));
					// Slot 8 is set only when present, so templates built with a null extra
					// argument yield items that lack this attribute entirely; those built with one
					// are 02, 17, 27, 29, 31, 32 and 34.
					if (row[8] != null)
					{
						item.SetAttr(ResponseParser.DecodeStringFromTable(7, 851929004, '¨'), SubExpressionWrapper.ToText<object>(row[8], '\u01BF', 508));
					}
					item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 6, ',', 278969654), SubExpressionWrapper.ToText<object>(row[9], 'Þ', 157));
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(5, 1116063330, 1), SubExpressionWrapper.ToText<object>(row[10], '\u02F5', 694));
					item.SetAttr(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675242367), SubExpressionWrapper.ToText<object>(row[11], '\u0397', 980));
					item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxCallback), 0, 1094137692), SubExpressionWrapper.ToText<object>(row[12], '{', 56));
					item.SetAttr(ResponseParser.DecodeStringAlternate(4, 333554963, '\n'), SubExpressionWrapper.ToText<object>(row[13], '\u0248', 523));
					// string.Concat on a single object yields the empty string for null and
					// ToString otherwise; CreateTemplate always stores 0 in slot 14, so this
					// attribute is "0".
					item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'È', 278939851), string.Concat(row[14]));
				}
			}
			// Columns is inherited from ResultSetProvider, and the cached item list is passed as
			// it stands rather than copied here.
			return new MelmeTro.core.DaemonSysResultSet(Columns, resultItems, MelmeTro.core.CoreTypeConverter.Default);
		}

		public override void CloseResources()
		{
			// Emptying the list makes the next BuildResultSet rebuild every item from the
			// templates.
			resultItems.Clear();
		}

		public static object[] SelectSchemaRow(EvdeFen.Sql.ColumnInfo column)
		{
			// Tests the data-type code one case at a time and returns the first match, with the
			// same mapping as SelectSchemaRowBySize; the column size is read only for code 16.
			// Example: code 16 with size 8000 gives ColumnTemplate31, size 8001 gives
			// ColumnTemplate02, and an unlisted code such as 4 falls through to ColumnTemplate04,
			// the same entry as code 5. The column must be non-null, since GetDataType is called
			// on it directly.
			if (column.GetDataType() == 16)
			{
				return column.GetColumnSize() <= 8000 ? ColumnTemplate31 : ColumnTemplate02;
			}
			if (column.GetDataType() == 1)
			{
				return ColumnTemplate26;
			}
			if (column.GetDataType() == 3)
			{
				return ColumnTemplate18;
			}
			if (column.GetDataType() == 5)
			{
				return ColumnTemplate04;
			}
			if (column.GetDataType() == 6)
			{
				return ColumnTemplate30;
			}
			if (column.GetDataType() == 7)
			{
				return ColumnTemplate19;
			}
			if (column.GetDataType() == 8)
			{
				return ColumnTemplate12;
			}
			if (column.GetDataType() == 2)
			{
				return ColumnTemplate08;
			}
			if (column.GetDataType() == 10)
			{
				return ColumnTemplate09;
			}
			if (column.GetDataType() == 11)
			{
				return ColumnTemplate10;
			}
			if (column.GetDataType() == 12)
			{
				return ColumnTemplate22;
			}
			if (column.GetDataType() == 15)
			{
				return ColumnTemplate15;
			}
			if (column.GetDataType() == 17)
			{
				return ColumnTemplate05;
			}
			return ColumnTemplate04;
		}

		public static object[] SelectSchemaRowBySize(int dataType, int columnSize)
		{
			// Gives the same mapping as SelectSchemaRow to callers holding only the raw code and
			// size; columnSize matters only for code 16, where 8000 still selects ColumnTemplate31
			// because the test is less-than-or-equal.
			switch (dataType)
			{
				case 16:
					return columnSize <= 8000 ? ColumnTemplate31 : ColumnTemplate02;
				case 1:
					return ColumnTemplate26;
				case 3:
					return ColumnTemplate18;
				case 5:
					return ColumnTemplate04;
				case 6:
					return ColumnTemplate30;
				case 7:
					return ColumnTemplate19;
				case 8:
					return ColumnTemplate12;
				case 2:
					return ColumnTemplate08;
				case 10:
					return ColumnTemplate09;
				case 11:
					return ColumnTemplate10;
				case 12:
					return ColumnTemplate22;
				case 15:
					return ColumnTemplate15;
				case 17:
					return ColumnTemplate05;
				default:
					return ColumnTemplate04;
			}
		}

		static DaemonSchemaReader()
		{
			// The static constructor runs once, before the first instance or static member use,
			// and this call precedes every template, so whatever it registers is in place when the
			// name helpers below are called.
			QueryNormalizer2.RegisterResourceResolver();
			// After the name come the type id, user type id, length, precision, scale and an
			// optional extra value. The two ids match in most entries, but 23 to 25 share type id
			// 240 with user ids 128, 129 and 130, and 34 pairs 231 with 256; length is -1 in 24,
			// 25 and 33.
			ColumnTemplate01 = CreateTemplate(ResponseParser.DecodeStringAlternate(4, 333521715, 'Ì'), 34, 34, 16, 0, 0, null);
			ColumnTemplate02 = CreateTemplate(MelmeTro.Formatters.toitalic.Ⴃ(991544976, '\u0081', 0), 35, 35, 16, 0, 0, DaemonDataSourceFactory.ResolveName('\u001C', 1, 1485160644, typeof(EvdeFen.Sql.IProviderOptionsExtension)));
			ColumnTemplate03 = CreateTemplate(DaemonDataSourceFactory.ResolveName('6', 1, 1485129229, typeof(QueryPreparationStatement.DefaultScaleFunction)), 36, 36, 16, 0, 0, null);
			ColumnTemplate04 = CreateTemplate(MelmeTro.core.ConnectionOption.DecodeString(7, 1116023046, 7), 40, 40, 3, 10, 0, null);
			ColumnTemplate05 = CreateTemplate(MelmeTro.core.ConnectionOption.DecodeString(13, 1116023045, 4), 41, 41, 5, 16, 7, null);
			ColumnTemplate06 = CreateTemplate(MelmeTro.core.ConnectionOption.DecodeString(1, 1116023041, 0), 42, 42, 8, 27, 7, null);
			ColumnTemplate07 = CreateTemplate(ResponseParser.DecodeStringAlternate(4, 333522824, 'ù'), 43, 43, 10, 34, 7, null);
			ColumnTemplate08 = CreateTemplate(StringResolver.DecodeString(1L, null, 994149546, 2), 48, 48, 1, 3, 0, null);
			ColumnTemplate09 = CreateTemplate(ResponseParser.DecodeStringAlternate(2, 333521685, 'ï'), 52, 52, 2, 5, 0, null);
			ColumnTemplate10 = CreateTemplate(ResponseParser.DecodeStringFromTable(8, 851954503, ']'), 56, 56, 4, 10, 0, null);
			ColumnTemplate11 = CreateTemplate(ResponseParser.DecodeStringFromTable(7, 851954504, '}'), 58, 58, 4, 16, 0, null);
			ColumnTemplate12 = CreateTemplate(DaemonDataSourceFactory.ResolveName('k', 3, 1485129238, typeof(MelmeTro.Formatters.urlencode)), 59, 59, 4, 24, 0, null);
			ColumnTemplate13 = CreateTemplate(ReturnValueCommand.DecodeTableEntry(1079446488, 0, 7, 3L), 60, 60, 8, 19, 4, null);
			ColumnTemplate14 = CreateTemplate(ReturnValueCommand.DecodeTableEntry(1079457949, 0, 4, 2L), 61, 61, 8, 23, 3, null);
			ColumnTemplate15 = CreateTemplate(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0014', 278969844), 62, 62, 8, 53, 0, null);
			ColumnTemplate16 = CreateTemplate(TDS.Core.TDS_Token.DecodeCachedString(typeof(TransformedResultSet), 7, 1094137500), 98, 98, 8016, 0, 0, null);
			ColumnTemplate17 = CreateTemplate(StringResolver.DecodeString(13L, null, 994150398, 0), 99, 99, 16, 0, 0, DaemonDataSourceFactory.ResolveName('r', 6, 1485160643, typeof(JoinClauseParser)));
			ColumnTemplate18 = CreateTemplate(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 3, 675252233), 104, 104, 1, 1, 0, null);
			ColumnTemplate19 = CreateTemplate(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 7, 675252554), 106, 106, 17, 38, 38, null);
			ColumnTemplate20 = CreateTemplate(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 6, 675252342), 108, 108, 17, 38, 38, null);
			ColumnTemplate21 = CreateTemplate(DaemonDataSourceFactory.ResolveName('z', 7, 1485129255, typeof(NativeEntry)), 122, 122, 4, 10, 4, null);
			ColumnTemplate22 = CreateTemplate(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u008D', 278967378), 127, 127, 8, 19, 0, null);
			ColumnTemplate23 = CreateTemplate(ResponseParser.DecodeStringAlternate(5, 333522856, 'ä'), 240, 128, 892, 0, 0, null);
			ColumnTemplate24 = CreateTemplate(TDS.Core.TDS_Token.DecodeCachedString(typeof(ISettingsValidator), 5, 1094137488), 240, 129, -1, 0, 0, null);
			ColumnTemplate25 = CreateTemplate(ResponseParser.DecodeStringFromTable(6, 851967697, '²'), 240, 130, -1, 0, 0, null);
			ColumnTemplate26 = CreateTemplate(ResponseParser.DecodeStringAlternate(6, 333521677, '¤'), 165, 165, 8000, 0, 0, null);
			ColumnTemplate27 = CreateTemplate(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0015', 278969503), 167, 167, 8000, 0, 0, DaemonDataSourceFactory.ResolveName('í', 5, 1485160640, typeof(StringStack)));
			ColumnTemplate28 = CreateTemplate(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0006', 278969580), 173, 173, 8000, 0, 0, null);
			ColumnTemplate29 = CreateTemplate(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 0, 675250405), 175, 175, 8000, 0, 0, DaemonDataSourceFactory.ResolveName('@', 8, 1485160653, typeof(execmodel.BaseValue.NegatedFloatEqualityOperation)));
			ColumnTemplate30 = CreateTemplate(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '}', 278967389), 189, 189, 8, 0, 0, null);
			ColumnTemplate31 = CreateTemplate(MelmeTro.core.ConnectionOption.DecodeString(0, 1116026299, 2), 231, 231, 8000, 0, 0, DaemonDataSourceFactory.ResolveName('\u009F', 0, 1485160645, typeof(MelmeTro.Formatters.trim)));
			ColumnTemplate32 = CreateTemplate(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0088', 278963233), 239, 239, 8000, 0, 0, DaemonDataSourceFactory.ResolveName('\u0087', 0, 1485160645, typeof(MelmeTro.Formatters.getrootpath)));
			ColumnTemplate33 = CreateTemplate(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'w', 278958192), 241, 241, -1, 0, 0, null);
			ColumnTemplate34 = CreateTemplate(DaemonDataSourceFactory.ResolveName('1', 4, 1485160997, typeof(Community.CsharpSqlite.Sqlite3.sqlite3._u1)), 231, 256, 256, 0, 0, DaemonDataSourceFactory.ResolveName('W', 0, 1485160645, typeof(AuthSettings)));
		}

		private static object[] CreateTemplate(object name, int typeId, int userTypeId, int length, int precision, int scale, object extra)
		{
			// Builds the row layout BuildResultSet reads: 0 name, 1 type id, 2 user type id, 3
			// always 1, 5 to 7 length, precision and scale, 8 extra value, 9 always 1, and 10 to
			// 14 always 0, with slot 4 left null. Each call returns a new array, so no two
			// templates share storage.
			object[] template = new object[15];
			template[0] = name;
			template[1] = typeId;
			template[2] = userTypeId;
			template[3] = 1;
			template[5] = length;
			template[6] = precision;
			template[7] = scale;
			template[8] = extra;
			template[9] = 1;
			template[10] = 0;
			template[11] = 0;
			template[12] = 0;
			template[13] = 0;
			template[14] = 0;
			return template;
		}
	}
}
