using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// What the last statement on a connection returned: the table it ran on, its rows, and the rows
	/// each table's last insert or update gave back (read by later queries on those rows).
	/// </summary>
	public class LastResults
	{
		private string tableCatalog;
		private string tableSchema;
		private string tableName;
		private JavaArrayList<MIRORELItem> lastResult;
		private JavaHashtable<string, JavaArrayList<MIRORELItem>> updatedRows = new JavaHashtable<string, JavaArrayList<MIRORELItem>>();

		private void SetTable(SqlTable table)
		{
			tableCatalog = table == null ? null : table.GetCatalog();
			tableSchema = table == null ? null : table.GetSchema();
			tableName = table == null ? null : table.GetName();
		}

		/// <summary>
		/// Keeps the rows of a query's result (those a QueryResultSet holds).
		/// </summary>
		public void SetQueryResult(SqlTable table, SqlParser query, IResultSet result)
		{
			SetTable(table);
			QueryResultSet rows = result as QueryResultSet;
			lastResult = rows != null ? rows.GetRows() : new JavaArrayList<MIRORELItem>();
		}

		public void SetUpdateResult(SqlTable table, string invokeType, JavaArrayList<MIRORELItem> items, int rowsAffected)
		{
			SetTable(table);
			lastResult = items;
			if (tableName != null)
			{
				updatedRows.Put(tableName.ToUpperInvariant(), items);
			}
		}

		public string GetTableCatalog()
		{
			return tableCatalog;
		}

		public string GetTableSchema()
		{
			return tableSchema;
		}

		public string GetTableName()
		{
			return tableName;
		}

		public JavaArrayList<MIRORELItem> GetLastResult()
		{
			return lastResult;
		}

		/// <summary>
		/// The rows the last inserts and updates of every table gave back.
		/// </summary>
		public JavaArrayList<MIRORELItem> GetUpdatedRows()
		{
			JavaArrayList<MIRORELItem> rows = new JavaArrayList<MIRORELItem>();
			foreach (object key in ((System.Collections.Hashtable)updatedRows).Keys)
			{
				rows.AddAll(updatedRows.Get((string)key));
			}
			return rows;
		}

		public JavaArrayList<MIRORELItem> GetUpdatedRows(string table)
		{
			JavaArrayList<MIRORELItem> rows = updatedRows.Get(table.ToUpperInvariant());
			return rows ?? new JavaArrayList<MIRORELItem>();
		}
	}
}
