using App.Messaging;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Column list keyed by column name, in ordinal order. Order, key, field values and filter
	/// rules are those of App.Messaging.ColumnInfoCollection.
	/// </summary>
	internal class ColumnCollection : ItemCollectionBase<ColumnInfo>
	{
		private static readonly ColumnInfoCollection rules = new ColumnInfoCollection();

		public ColumnCollection()
		{
		}

		public ColumnCollection(ColumnInfo[] columns) : base(columns)
		{
		}

		public override int Compare(ColumnInfo first, ColumnInfo second)
		{
			return rules.CompareItems(first, second);
		}

		protected internal override string GetPrimaryKeyValue(ColumnInfo column)
		{
			return rules.GetKey(column);
		}

		protected internal override string GetValueByName(ColumnInfo column, string name)
		{
			return rules.GetValueByName(column, name);
		}

		protected internal override bool MatchesRule(ColumnInfo column, int rule, string pattern, string field)
		{
			return rules.MatchesRule(column, rule, pattern, field);
		}

		/// <summary>
		/// The index of the first column of the name (and alias, when the column has one), or -1.
		/// </summary>
		public int IndexOf(string name, string alias)
		{
			return new ColumnInfoCollection(ToArray()).FindColumnIndex(name, alias);
		}

		public ColumnInfo GetColumnInfo(int index)
		{
			return GetItem(index);
		}

		public ColumnInfo GetColumnInfo(string name)
		{
			return GetItem(name);
		}

		public ColumnInfo GetColumnInfo(string name, string alias)
		{
			return new ColumnInfoCollection(ToArray()).FindColumnByName(name, alias);
		}

		public string GetColumnName(int index)
		{
			return GetItem(index).GetColumnName();
		}

		public string GetCatalogName(int index)
		{
			return GetItem(index).GetCatalogName();
		}

		public string GetSchemaName(int index)
		{
			return GetItem(index).GetSchemaName();
		}

		public string GetTableName(int index)
		{
			return GetItem(index).GetTableName();
		}

		public int GetDataType(int index)
		{
			return GetItem(index).GetDataType();
		}

		public int GetDataType(string name)
		{
			return GetItem(name).GetDataType();
		}

		public int GetOrdinal(int index)
		{
			return GetItem(index).GetOrdinal();
		}

		public bool GetIsKey(int index)
		{
			return GetItem(index).GetIsKey();
		}

		public bool GetIsKey(string name)
		{
			return GetItem(name).GetIsKey();
		}

		public bool GetIsNullable(int index)
		{
			return GetItem(index).GetIsNullable();
		}

		public bool GetIsReadonly(int index)
		{
			return GetItem(index).GetIsReadonly();
		}

		public bool GetIsDbGenerated(int index)
		{
			return GetItem(index).GetIsDbGenerated();
		}

		public bool GetIsOwnedByDB(int index)
		{
			return GetItem(index).GetIsOwnedByDB();
		}

		/// <summary>
		/// The visible columns of the table, and the hidden ones the pseudo-column setting names
		/// for it (015's ColumnInfoCollection.FilterColumns).
		/// </summary>
		public ColumnCollection Filter(string tableName, bool includeHidden, string pseudoColumns)
		{
			return new ColumnCollection(new ColumnInfoCollection(ToArray()).FilterColumns(tableName, includeHidden, pseudoColumns).ToArray());
		}
	}
}
