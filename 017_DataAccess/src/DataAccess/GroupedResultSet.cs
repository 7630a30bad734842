/*
 * Turns the rows of a SchemaResultSet into items grouped by a key column. BuildResultSet reads the
 * source to its end and keeps only rows whose column 5 value matches a decoded constant. It
 * buckets those rows in a hashtable keyed by column 4, closes the source, and then emits one item
 * per stored row, carrying the key, the name and a fixed set of attribute values. JoinStrings and
 * FormatMessage are separate static helpers that build text from decoded fragments and their
 * arguments.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class GroupedResultSet : ResultSetProvider
	{
		/// <summary>
		/// Set once in the constructor and read again on every BuildResultSet call, so each call
		/// re-runs the source query.
		/// </summary>
		private readonly SchemaResultSet source;

		public GroupedResultSet(DataSourceRegistry registry, ColumnInfo[] columns, SchemaResultSet source)
			: base(registry, columns)
		{
			this.source = source;
		}

		public static string JoinStrings(string first, string second)
		{
			// The concatenation is decoded prefix, first, decoded separator, second; because of
			// the `as` cast, a non-string result comes back as null.
			object result = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(StringResolver.DecodeString(14L, null, 994086247, 1), first, ResponseParser.DecodeStringAlternate(3, 333518610, 'Ú'), second, '˰', 'ˬ');
			return result as string;
		}

		public static string FormatMessage(string first, string second, int value)
		{
			// The six slots alternate decoded fragments with the arguments, and the int is stored
			// boxed in the last slot.
			object[] parts = new object[6];
			parts[0] = StringResolver.DecodeString(2L, null, 994086414, 8);
			parts[1] = first;
			parts[2] = ResponseParser.DecodeStringFromTable(5, 851954596, 'd');
			parts[3] = second;
			parts[4] = ResponseParser.DecodeStringFromTable(7, 851954598, '_');
			parts[5] = value;
			object result = ArrayJoiner.JoinValues(parts, 'ɡ', 'ȋ');
			return result as string;
		}

		public override IResultSet BuildResultSet()
		{
			var items = new JavaArrayList<MelmeTro.MIRORELItem>();
			IResultSet rows = source.BuildResultSet();
			// Maps each key to a list of two-element arrays; items for a key come out together,
			// but keys follow hashtable enumeration order, not source order.
			var groups = new JavaHashtable<object, JavaArrayList<object[]>>();
			while (rows.Next())
			{
				object kind = rows.GetValue(5, 16);
				// Rows whose kind value is not equal to the decoded marker are skipped and never
				// grouped.
				if (!CbcCipher.ObjectsEqual<object, object>(ResponseParser.DecodeStringFromTable(4, 851942270, 'Î'), kind, 568, 530))
				{
					continue;
				}
				object key = rows.GetValue(4);
				object name = rows.GetValue(0);
				JavaArrayList<object[]> entries;
				// The first row with a key creates and stores its list, and later rows with that
				// key append to the same list.
				if (!ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(groups, key, 191, 173))
				{
					entries = new JavaArrayList<object[]>();
					groups.Put(key, entries);
				}
				else
				{
					entries = (JavaArrayList<object[]>)groups.Get(key);
				}
				// Column 1 goes in slot 0 and the column 0 name in slot 1; the output loop reads
				// the name back as entry[1].
				entries.Add(new object[] { rows.GetValue(1), name });
			}
			// The source is fully read by this point and every needed value is held in groups, so
			// its cursor can be closed before the output is built.
			rows.Close();
			object keys = groups.Keys();
			while (((JavaEnumeration)keys).HasMoreElements())
			{
				object key = ((JavaEnumeration)keys).NextElement();
				var entries = (JavaArrayList<object[]>)groups.Get(key);
				for (int index = 0; index < entries.Size(); index++)
				{
					var entry = (object[])entries.Get(index);
					// Each item is added to the list first and then filled with attributes.
					var item = (MelmeTro.MIRORELItem)MelmeTro.core.MelmeTroUtil.GetEmptyItem();
					items.Add(item);
					// Only the key and the name vary per item; the remaining attributes are fixed
					// 1 or 0 values, one decoded constant and two literal "0" strings, the same
					// for every item.
					item.SetAttr(ResponseParser.DecodeStringAlternate(0, 333555067, '\u0085'), SubExpressionWrapper.ToText<object>(key, 'þ', 189));
					item.SetAttr(ResponseParser.DecodeStringFromTable(4, 851954566, '½'), SubExpressionWrapper.ToText<object>(entry[1], 'ć', 324));
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(6, 1116063381, 4), SubExpressionWrapper.ToText<object>((object)1, 'ǰ', 435));
					item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.FilePoint), 3, 1094170404), SubExpressionWrapper.ToText<object>((object)1, 'ȁ', 578));
					item.SetAttr(DaemonDataSourceFactory.ResolveName('æ', 6, 1485161812, typeof(MelmeTro.core.TDSGeneralResult)), ResponseParser.DecodeStringFromTable(8, 851927137, 'Z'));
					item.SetAttr(StringResolver.DecodeString(2L, null, 994086461, 0), SubExpressionWrapper.ToText<object>((object)1, 'ͨ', 811));
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(12, 1116063361, 5), SubExpressionWrapper.ToText<object>((object)1, '\u000B', 72));
					item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Å', 278939936), SubExpressionWrapper.ToText<object>((object)0, 'θ', 1019));
					item.SetAttr(ResponseParser.DecodeStringFromTable(2, 851929016, 's'), SubExpressionWrapper.ToText<object>((object)1, 'ɤ', 551));
					item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ISocketWriter), 6, 1094137670), SubExpressionWrapper.ToText<object>((object)0, 'Ȃ', 577));
					item.SetAttr(StringResolver.DecodeString(5L, null, 994086452, 5), SubExpressionWrapper.ToText<object>((object)0, 'ɧ', 548));
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(9, 1116063411, 7), SubExpressionWrapper.ToText<object>((object)0, '¹', 250));
					item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0011', 278939954), SubExpressionWrapper.ToText<object>((object)0, 'ŭ', 302));
					item.SetAttr(ResponseParser.DecodeStringFromTable(0, 851928901, '}'), SubExpressionWrapper.ToText<object>((object)0, 'Ƅ', 455));
					item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.UserInfoBase), 1, 1094137704), SubExpressionWrapper.ToText<object>((object)1, '\u0381', 962));
					item.SetAttr(StringResolver.DecodeString(10L, null, 994086434, 5), SubExpressionWrapper.ToText<object>((object)1, 'Ρ', 994));
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(7, 1116063417, 1), "0");
					item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Z', 278939916), "0");
				}
			}
			// The result uses this provider's own Columns, not the source's, so the column list
			// must match the attributes set above.
			object obj = new MelmeTro.core.DaemonSysResultSet(Columns, items, MelmeTro.core.CoreTypeConverter.Default);
			return (IResultSet)obj;
		}

		public override void CloseResources()
		{
		}

		static GroupedResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
