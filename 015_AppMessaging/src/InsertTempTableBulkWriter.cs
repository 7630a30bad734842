/*
 * Loads incoming rows into a staging table built from the source columns, then moves them into the
 * target, either by copying or by renaming the staging table into its place, and finally drops the
 * staging table. Schema must be set through SetSchema before Transfer, since the staging table is
 * created through it. All steps run under a lock on the native connection. If any step throws, the
 * staging table stays behind until the next run for the same target drops it before recreating it.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class InsertTempTableBulkWriter : BulkWriter
	{
		public InsertTempTableBulkWriter(BaseDataAccess connection, ILogger logger) : base(connection, logger) { }

		public override ResultTable Transfer(IResultSet rows, SqlTable table, ColumnInfo[] targetColumns, ResultOptions options)
		{
			ResultTable result;
			DbCommand dbCommand = null;
			// The staging name is the target name plus a fixed suffix, so every run for one target
			// reuses the same name.
			SqlTable sqlTable = new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName() + "_evdefen_temporary_table");
			try
			{
				if (Logger != null)
				{
					Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "Begin to transfer rows into the table {0}.", new string[1] { table.GetFullName('['
						, ']') });
				}
				lock (Connection.GetNativeConnection())
				{
					// Passing true drops any staging table left by an earlier run before a new one
					// is created.
					sqlTable = RecreateTempTable(sqlTable, rows.GetMetadata(), true);
					dbCommand = PrepareCommand(sqlTable, rows.GetMetadata(), out var dataTable);
					ResultOptions writeOptions = options.Clone();
					if (writeOptions.TransactionSize < 0)
					{
						writeOptions.TransactionSize = 0;
					}
					// With EnableTransaction set, WriteRows commits its own transactions before
					// MoveToTargetTable opens the connection-level one.
					result = WriteRows(dbCommand, dataTable, rows, targetColumns, writeOptions);
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "{0} row(s) is inserted into the temporary table {1}", new string[2]
						{
							(result == null) ? "0" : ("" + result.RowCount),
							sqlTable.GetFullName('[', ']')
						});
					}
					// The original options are passed here; the clone differs only in
					// TransactionSize, which the move does not read.
					MoveToTargetTable(sqlTable, table, rows.GetMetadata(), options);
					// The count logged for the target is the staging count, not one measured after
					// the move.
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "{0} row(s) is inserted into the table {1}.", new string[2]
						{
							(result == null) ? "0" : ("" + result.RowCount),
							table.GetFullName('['
							, ']')
						});
					}
					if (sqlTable != null)
					{
						// A failed drop is only logged, so the transfer still returns its result.
						try
						{
							SqlStatementHelper.DropTable(Connection, sqlTable);
							if (Logger != null)
							{
								Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "The temporary table {0} is deleted.", new string[1] { sqlTable.GetFullName(
									'['
								, ']') });
							}
						}
						catch (Exception ex)
						{
							if (Logger != null)
							{
								Logger.Log(BaseDataAccess.TertiaryStatus, "[Insert Temporary Table Mode] ", "Unable to delete the temporary table: {0}. Error: {1}", new string[2]
								{
									sqlTable.GetFullName('['
									, ']'),
									StringUtil.GetExceptionMessage(ex)
								});
							}
						}
					}
				}
			}
			catch (Exception ex2)
			{
				if (Logger != null)
				{
					Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "Unable to transfer rows. " + StringUtil.GetExceptionMessage(ex2));
				}
				throw ex2;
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
				sqlCollection.Add(new SqlGeneralColumn(columns[i].GetColumnAlias(), new SqlValueExpression("@p" + (i + 1))));
			}
			SqlInsertStatement sqlInsertStatement = new SqlInsertStatement((Dialect)null);
			sqlInsertStatement.SetTable(table);
			sqlInsertStatement.SetColumns(sqlCollection);
			return Connection.BuildStatementSql(sqlInsertStatement);
		}

		/// <summary>
		/// Drop failures are logged and ignored, since on a first run the table does not exist. A
		/// failure in CreateTable propagates.
		/// </summary>
		private SqlTable RecreateTempTable(SqlTable tempTable, ColumnInfo[] columns, bool dropExisting)
		{
			if (dropExisting)
			{
				try
				{
					SqlStatementHelper.DropTable(Connection, tempTable);
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "The temporary table {0} was dropped.", new string[1] { tempTable.GetFullName('['
							, ']') });
					}
				}
				catch (Exception)
				{
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.TertiaryStatus, "[Insert Temporary Table Mode] ", "Unable to drop the temporary table {0}.", new string[1] { tempTable.GetFullName('['
							, ']') });
					}
				}
			}
			Schema.CreateTable(tempTable, columns);
			if (Logger != null)
			{
				Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "The temporary table {0} was created.", new string[1] { tempTable.GetFullName('['
					, ']') });
			}
			return tempTable;
		}

		/// <summary>
		/// Chooses between copying into the existing target and renaming staging into its place,
		/// under one connection transaction when EnableTransaction is set.
		/// </summary>
		private void MoveToTargetTable(SqlTable tempTable, SqlTable table, ColumnInfo[] columns, ResultOptions options)
		{
			if (options.EnableTransaction)
			{
				Connection.BeginTransaction();
			}
			ColumnInfo[] array;
			try
			{
				// A failed column lookup is treated like a missing target, which leads to the
				// rename path.
				array = Connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
			}
			catch (Exception)
			{
				array = null;
			}
			try
			{
				// flag is true while the target exists with columns and will receive rows by copy.
				// False means the staging table is renamed to the target's name.
				bool flag = array != null && array.Length != 0;
				if (flag)
				{
					// HasAction(1) with HasSchemaPolicy(1) drops the target so staging is renamed in its place. HasAction(2)
					// with HasDataPolicy(1) empties it and keeps its schema.
					if (options.HasAction(1) && options.HasSchemaPolicy(1))
					{
						SqlStatementHelper.DropTable(Connection, table);
						// After the drop the target no longer exists, so the rename path below
						// takes over.
						flag = false;
						if (Logger != null)
						{
							Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "Drop table {0}", new string[1] { table.GetFullName('['
								, ']') });
						}
					}
					else if (options.HasAction(2) && options.HasDataPolicy(1))
					{
						SqlStatementHelper.DeleteAllRows(Connection, table);
						if (Logger != null)
						{
							Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "Truncate table {0}", new string[1] { table.GetFullName('['
								, ']') });
						}
					}
				}
				// For example, an existing target under HasAction(2) and HasDataPolicy(1) is
				// truncated, skips the sync and gets the staging rows copied in. With neither pair
				// of flags set, the rows are appended to what the target already holds.
				if (flag)
				{
					if (options.HasAction(1))
					{
						// Under HasAction(1), the target schema is synced against the existing columns
						// before the copy.
						Schema.SyncSchema(table, columns, array, options);
					}
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "Ensure the schema for the table {0}", new string[1] { table.GetFullName('['
							, ']') });
					}
					SqlStatementHelper.CopyTableRows(Connection, tempTable, table);
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "Copy table rows from table {0} to {1}", new string[2]
						{
							tempTable.GetFullName('['
							, ']'),
							table.GetFullName('['
							, ']')
						});
					}
				}
				else
				{
					// Renaming moves the staging table itself, so the drop in Transfer then
					// targets a name that no longer exists; any failure there is only logged.
					SqlStatementHelper.RenameTable(Connection, tempTable, table);
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "[Insert Temporary Table Mode] ", "Rename table {0} to {1}", new string[2]
						{
							tempTable.GetFullName('['
							, ']'),
							table.GetFullName('['
							, ']')
						});
					}
				}
				if (options.EnableTransaction)
				{
					Connection.CommitTransaction();
				}
			}
			catch (Exception ex)
			{
				// Rollback runs only when this method opened a transaction, and the original
				// exception is rethrown either way.
				if (options.EnableTransaction)
				{
					Connection.RollbackTransaction();
				}
				throw ex;
			}
		}
	}
}
