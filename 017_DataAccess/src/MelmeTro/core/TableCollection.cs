using App.Messaging;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Table list keyed by table name, sorted by catalog, schema and name. Order, key, field values
	/// and filter rules are those of App.Messaging.TableInfoList.
	/// </summary>
	internal class TableCollection : ItemCollectionBase<TableInfo>
	{
		private static readonly TableInfoList rules = new TableInfoList();

		public TableCollection()
		{
		}

		public TableCollection(TableInfo[] tables) : base(tables)
		{
		}

		public override int Compare(TableInfo first, TableInfo second)
		{
			return rules.CompareItems(first, second);
		}

		protected internal override string GetPrimaryKeyValue(TableInfo table)
		{
			return rules.GetKey(table);
		}

		protected internal override string GetValueByName(TableInfo table, string name)
		{
			return rules.GetValueByName(table, name);
		}

		protected internal override bool MatchesRule(TableInfo table, int rule, string pattern, string field)
		{
			return rules.MatchesRule(table, rule, pattern, field);
		}

		/// <summary>
		/// The position of the table of these names, or -1.
		/// </summary>
		public int IndexOf(string catalog, string schema, string name)
		{
			return new TableInfoList(ToArray()).IndexOfTable(catalog, schema, name);
		}

		public TableInfo GetTableInfo(int index)
		{
			return GetItem(index);
		}

		public string GetTableName(int index)
		{
			return GetItem(index).GetTableName();
		}

		public string GetCatalogName(int index)
		{
			return GetItem(index).GetCatalogName();
		}

		public string GetSchemaName(int index)
		{
			return GetItem(index).GetSchemaName();
		}
	}
}
