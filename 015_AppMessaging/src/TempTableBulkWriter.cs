/*
 * Writes rows into the target by staging them. It creates a temporary table from the target's
 * definition through the connection, writes the incoming rows into it with parameterised INSERTs,
 * then has the connection merge the staging rows into the target. The staging table is dropped in
 * the finally block on every path, and the whole sequence holds a lock on the native connection.
 * Transaction handling is split in two: WriteRows manages the insert transactions, and MergeRows
 * wraps the merge in a connection-level transaction.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class TempTableBulkWriter : BulkWriter
	{
		public TempTableBulkWriter(BaseDataAccess connection, ILogger logger) : base(connection, logger) { }

		public override ResultTable Transfer(IResultSet rows, SqlTable table, ColumnInfo[] targetColumns, ResultOptions options)
		{
			ResultTable result = null;
			DbCommand dbCommand = null;
			SqlTable sqlTable = null;
			// This outer lock spans the try, catch and finally, so the staging drop also runs
			// under it. The inner lock on the same object below re-enters without blocking, since
			// monitors are reentrant for the owning thread.
			lock (Connection.GetNativeConnection())
			try
			{
				if (Logger != null)
				{
					Logger.Log(BaseDataAccess.LogLevel, "[Temporary Table Mode] ", "Begin to transfer rows into the table {0}.", new string[1] { table.GetFullName('['
						, ']') });
				}
				lock (Connection.GetNativeConnection())
				{
					// sqlTable is set before CreateTempTable runs, so if creation throws, the
					// finally block still tries to drop that name and only logs a failure.
					sqlTable = new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName() + "(evdefen_temporary_table)");
					// The returned table replaces the computed name and is the one that rows are
					// written to, merged from and dropped.
					sqlTable = Connection.CreateTempTable(table, sqlTable, true);
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Temporary Table Mode] ", "The temporary table {0} was created. ", new string[1] { sqlTable.GetFullName(
							'[', ']') });
					}
					dbCommand = PrepareCommand(sqlTable, rows.GetMetadata(), out var dataTable);
					ResultOptions writeOptions = options.Clone();
					// A negative TransactionSize defaults to 500 batches per commit. For example, BatchSize=200
					// commits every 100000 rows.
					if (writeOptions.TransactionSize < 0)
					{
						writeOptions.TransactionSize = writeOptions.BatchSize * 500;
					}
					result = WriteRows(dbCommand, dataTable, rows, targetColumns, writeOptions);
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Temporary Table Mode] ", "{0} row(s) is inserted into the temporary table {1}", new string[2]
						{
							(result == null) ? "0" : ("" + result.RowCount),
							sqlTable.GetFullName('[', ']')
						});
					}
					// The merge runs in its own connection-level transaction when EnableTransaction is set,
					// after WriteRows has committed its own.
					MergeRows(sqlTable, table, options.EnableTransaction);
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Temporary Table Mode] ", "Merge rows from table {0} to {1}", new string[2]
						{
							sqlTable.GetFullName('['
							, ']'),
							table.GetFullName('['
							, ']')
						});
					}
				}
				if (Logger != null)
				{
					// The reported count is the number of rows written to staging, not a count
					// from the merge.
					Logger.Log(BaseDataAccess.LogLevel, "[Temporary Table Mode] ", "{0} row(s) is inserted/updated into the table {1}.", new string[2]
					{
						(result == null) ? "0" : ("" + result.RowCount),
						table.GetFullName('['
						, ']')
					});
				}
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(BaseDataAccess.LogLevel, "[Temporary Table Mode] ", "Unable to transfer rows. " + StringUtil.GetExceptionMessage(ex));
				}
				throw ex;
			}
			finally
			{
				if (sqlTable != null)
				{
					try
					{
						// Dropping here rather than after the merge means a failed write or merge
						// also removes the staging table.
						SqlStatementHelper.DropTable(Connection, sqlTable);
						if (Logger != null)
						{
							Logger.Log(BaseDataAccess.LogLevel, "[Temporary Table Mode] ", "The temporary table {0} is deleted.", new string[1] { sqlTable.GetFullName('['
								, ']') });
						}
					}
					catch (Exception ex2)
					{
						if (Logger != null)
						{
							Logger.Log(BaseDataAccess.TertiaryStatus, "[Temporary Table Mode] ", "Unable to delete the temporary table: {0}. Error: {1}", new string[2]
							{
								sqlTable.GetFullName('['
								, ']'),
								StringUtil.GetExceptionMessage(ex2)
							});
						}
					}
				}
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
				sqlCollection.Add(new SqlGeneralColumn(columns[i].GetColumnAlias(), new SqlValueExpression("@p" + (i + 1))));
			}
			SqlInsertStatement sqlInsertStatement = new SqlInsertStatement((Dialect)null);
			sqlInsertStatement.SetTable(table);
			sqlInsertStatement.SetColumns(sqlCollection);
			return Connection.BuildStatementSql(sqlInsertStatement);
		}

		private void MergeRows(SqlTable tempTable, SqlTable table, bool useTransaction)
		{
			// The connection-level transaction is opened only when requested; without it, the
			// merge runs in whatever transaction state the connection holds.
			if (useTransaction)
			{
				Connection.BeginTransaction();
			}
			try
			{
				Connection.MergeTempTable(tempTable, table);
				if (useTransaction)
				{
					Connection.CommitTransaction();
				}
			}
			catch (Exception ex)
			{
				if (useTransaction)
				{
					try
					{
						// A rollback failure is only logged, so the merge error, not the rollback
						// error, is what propagates.
						Connection.RollbackTransaction();
					}
					catch (Exception ex2)
					{
						if (Logger != null)
						{
							Logger.Log(BaseDataAccess.PrimaryStatus, "", "Unable to rollback transaction. Error: " + StringUtil.GetExceptionMessage(ex2));
						}
					}
				}
				throw ex;
			}
		}
	}
}
