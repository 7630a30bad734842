using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// A table held in memory by the batch layer: its name, its columns and its rows. Columns
	/// named by inserted rows that the table does not have yet are added as text columns.
	/// </summary>
	internal sealed class ResultTable2
	{
		private readonly SqlTable table;
		private readonly ItemList<ColumnInfo> columns;
		private readonly ItemList<DataRow2> rows;

		public ResultTable2(SqlTable sqlTable, ItemList<ColumnInfo> tableColumns, ItemList<DataRow2> tableRows)
		{
			table = sqlTable;
			columns = tableColumns ?? new ItemList<ColumnInfo>();
			rows = tableRows ?? new ItemList<DataRow2>();
		}

		public SqlTable GetTable()
		{
			return table;
		}

		public ColumnInfo[] GetColumns()
		{
			return columns.ToArray();
		}

		public ItemList<DataRow2> GetRows()
		{
			return rows;
		}

		public void AddColumns(ItemList<string> names)
		{
			foreach (string name in names)
			{
				bool known = false;
				foreach (ColumnInfo column in columns)
				{
					if (StringUtil.EqualsIgnoreCase(column.GetColumnName(), name))
					{
						known = true;
						break;
					}
				}
				if (!known)
					columns.Add(SqlMetadataHelper.CreateColumnInfoFull(table.GetCatalog(), table.GetSchema(), table.GetName(), name, "2000", columns.Count(), "string", false, false, "true", "", "", "", false, "false", false));
			}
		}

		public void AddRow(DataRow2 row)
		{
			rows.Add(row);
		}
	}
}
