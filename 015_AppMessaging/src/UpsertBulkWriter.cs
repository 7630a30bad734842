/*
 * Writes rows with a replace command that the connection builds, reusing the base WriteRows loop.
 * PrepareCommand and AddRow are overridden to hand command creation and row caching to the
 * connection, so the command's parameters and the data table's layout come from one source.
 */
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class UpsertBulkWriter : BulkWriter
	{
		public UpsertBulkWriter(BaseDataAccess connection, ILogger logger) : base(connection, logger) { }

		public override ResultTable Transfer(IResultSet rows, SqlTable table, ColumnInfo[] targetColumns, ResultOptions options)
		{
			ResultTable result;
			DbCommand dbCommand = null;
			try
			{
				lock (Connection.GetNativeConnection())
				{
					dbCommand = PrepareCommand(table, rows.GetMetadata(), out var dataTable);
					ResultOptions writeOptions = options.Clone();
					// A negative TransactionSize becomes 0, which means one commit at the end.
					if (writeOptions.TransactionSize < 0)
					{
						writeOptions.TransactionSize = 0;
					}
					result = WriteRows(dbCommand, dataTable, rows, targetColumns, writeOptions);
				}
			}
			finally
			{
				if (dbCommand != null)
				{
					dbCommand.Dispose();
				}
			}
			if (result == null)
			{
				result = new ResultTable();
			}
			return result;
		}

		protected internal override string BuildStatement(SqlTable table, ColumnInfo[] columns)
		{
			// Returns null. The overridden PrepareCommand does not call BuildStatement, so
			// Transfer never uses this value.
			return null;
		}

		protected internal override DbCommand PrepareCommand(SqlTable table, ColumnInfo[] columns, out DataTable dataTable)
		{
			if (Logger != null)
			{
				Logger.Log(4, "", "Preparing upsert statement.");
			}
			return Connection.BuildReplaceCommand(table, columns, out dataTable);
		}

		protected internal override void AddRow(DataTable table, ColumnInfo[] columns, object[] values)
		{
			// In BulkMode each converted row goes through the connection, so it fits the data
			// table that BuildReplaceCommand created.
			Connection.AddRow(table, columns, values);
		}
	}
}
