using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// The connection's temporary tables of bulk rows and the last batch's results (the insert,
	/// update and upsert statements stage rows there): 015's BulkRowsTable under 017's names.
	/// </summary>
	internal class BulkRowsManager : App.Messaging.BulkRowsTable
	{
		internal const string LAST_RESULT_TABLE = ResultInfoTableName;

		public BulkRowsManager(App.Messaging.ConnectionBase connection) : base(connection)
		{
		}

		public bool ExistTable(string tableName)
		{
			return TableExists(tableName);
		}

		public bool ExistTable(SqlTable table)
		{
			return TableExists(table);
		}

		/// <summary>
		/// Adds an item as a row, each attribute a column.
		/// </summary>
		public void InsertRows(SqlTable table, MelmeTro.MIRORELItem item)
		{
			App.Messaging.DataRow2 row = App.Messaging.RecordFactory.CreateEmptyRecord();
			foreach (string name in item.ListAttrs())
				row.SetAttributeValue(name, item.GetAttr(name));
			InsertRow(table, row);
		}

		public IResultSet GetResultSet(string tableName)
		{
			return QueryRows(tableName);
		}

		public void Close()
		{
			Close2();
		}

		/// <summary>A decoder type key.</summary>
		internal class RowBatch { }
	}
}
