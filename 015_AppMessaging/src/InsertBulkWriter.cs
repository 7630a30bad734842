/*
 * Inserts each incoming row into the target table with one parameterised INSERT whose columns are
 * the source columns in order. Transfer prepares the command and runs WriteRows under a lock on
 * the native connection. It works on a clone of the options so the caller's copy is unchanged, and
 * it disposes the command on every path.
 */
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class InsertBulkWriter : BulkWriter
	{
		public InsertBulkWriter(BaseDataAccess connection, ILogger logger) : base(connection, logger) { }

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
			SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
			for (int i = 0; i < columns.Length; i++)
			{
				// Parameter @pN binds column N-1, which matches the names and SourceColumn values
				// that PrepareCommand gives each parameter.
				sqlCollection.Add(new SqlGeneralColumn(columns[i].GetColumnAlias(), new SqlValueExpression("@p" + (i + 1))));
			}
			SqlInsertStatement sqlInsertStatement = new SqlInsertStatement((Dialect)null);
			sqlInsertStatement.SetTable(table);
			sqlInsertStatement.SetColumns(sqlCollection);
			return Connection.BuildStatementSql(sqlInsertStatement);
		}
	}
}
