using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	internal partial class MetadataQueryContext
	{
		/// <summary>
		/// The extra info of a table that says whether its database objects are listed, and the
		/// table type such a table is shown under: names the hidden string tables hold, unfilled.
		/// </summary>
		private static readonly string FK_EXTRAINFO;

		private static readonly string ROW_ITEM;

		private JavaHashtable tableTypeColumns;

		/// <summary>
		/// The table-type rows' column positions by lower-cased name (the layout GetTableColumns
		/// builds), as MemoryTable keeps its items' columns; built once.
		/// </summary>
		private JavaHashtable columnMap
		{
			get
			{
				if (tableTypeColumns == null)
				{
					ColumnCollection columns = GetTableColumns();
					JavaHashtable map = new JavaHashtable();
					for (int i = 0; i < columns.GetCount(); i++)
						map.Put(columns.GetColumnName(i).ToLower(), i);
					tableTypeColumns = map;
				}
				return tableTypeColumns;
			}
		}

		/// <summary>
		/// The items whose attribute field matches the filter: LIKE as a wildcard pattern, = as the
		/// text, both ignoring case; an item without the attribute never matches (015's
		/// MetadataDataAccess.FilterRows).
		/// </summary>
		private static JavaArrayList<MIRORELItem> FilterItems(string field, string matchType, string filter, JavaArrayList<MIRORELItem> items)
		{
			JavaArrayList<MIRORELItem> filtered = new JavaArrayList<MIRORELItem>();
			foreach (MIRORELItem item in items)
			{
				string value = item.GetAttr(field);
				if (value == null)
					continue;
				if (Utilities.EqualIgnoreCase(matchType, "LIKE") ? App.Messaging.WildcardMatcher.MatchIgnoreCase(value, App.Messaging.StringUtil.LikeToWildcard(filter))
					: matchType.Equals("=") && Utilities.EqualIgnoreCase(value, filter))
					filtered.Add(item);
			}
			return filtered;
		}
	}
}
