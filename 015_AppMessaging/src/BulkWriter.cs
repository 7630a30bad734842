using System;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Base for writers that push rows from an IResultSet through one prepared DbCommand.
	/// Subclasses supply the SQL statement and the Transfer strategy.
	/// </summary>
	internal abstract class BulkWriter
	{
		/// <summary>
		/// When true, the adapter's UpdateBatchSize is set to options.BatchSize so cached rows go to the
		/// server in groups. When false, the adapter keeps its default.
		/// </summary>
		protected bool BatchUpdates;

		protected internal BaseDataAccess Connection;

		protected internal ILogger Logger;

		protected internal TableSynchronizer Schema;

		public abstract ResultTable Transfer(IResultSet rows, SqlTable table, ColumnInfo[] targetColumns, ResultOptions options);
		protected internal abstract string BuildStatement(SqlTable table, ColumnInfo[] columns);
		protected internal BulkWriter(BaseDataAccess connection, ILogger logger)
		{
			Connection = connection;
			Logger = logger;
			BatchUpdates = true;
		}

		public void SetSchema(TableSynchronizer schema)
		{
			Schema = schema;
		}

		public void SetBatchUpdates(bool batchUpdates)
		{
			BatchUpdates = batchUpdates;
		}

		/// <summary>
		/// Writes every row of rows. With options.BulkMode set, rows are cached in table and flushed
		/// through a DbDataAdapter every options.BatchSize rows; otherwise each row runs command directly.
		/// Returns the affected counts and, when a timestamp column is named, the latest timestamp
		/// seen. table and the adapter are disposed on every path; command stays with the caller.
		/// </summary>
		protected internal ResultTable WriteRows(DbCommand command, DataTable table, IResultSet rows, ColumnInfo[] targetColumns, ResultOptions options)
		{
			ResultTable result = new ResultTable();
			int num = options.BatchSize;
			int num2 = options.TransactionSize;
			// The commit interval options.TransactionSize is raised to at least the batch size, so a commit
			// never falls inside a pending batch. For example, BatchSize=500 and TransactionSize=200 gives a commit
			// every 500 rows. Zero or less means a single commit at the end.
			if (num2 > 0 && num2 < num)
			{
				num2 = num;
			}
			ColumnInfo[] metadata = rows.GetMetadata();
			int timestampIndex = ResolveTimestampColumn(metadata, options.TimeCheckColumn, options.CaseSensitive);
			// The length check runs only under HasAction(2), with target columns known, and when the query
			// processor says so (SQLite, which keeps text of any length, does not).
			bool checkSize = options.HasAction(2) && targetColumns != null && targetColumns.Length != 0 && Connection.GetQueryProcessor().SupportsBatchInsert();
			DbTransaction dbTransaction = null;
			DbDataAdapter dbDataAdapter = null;
			string text = Connection.GetQueryProcessor().GetProviderName();
			if (dbDataAdapter == null)
			{
				// The adapter comes from the provider factory of that name, so it matches the
				// provider of the native connection.
				dbDataAdapter = ProviderFactoryLoader.LoadProviderFactory(text).CreateDataAdapter();
			}
			dbDataAdapter.InsertCommand = command;
			Connection.SetCommandTimeout(dbDataAdapter.InsertCommand, options.CommandTimeout);
			if (BatchUpdates)
			{
				dbDataAdapter.UpdateBatchSize = num;
			}
			// These arrays are reused for every row. array2 caches, per source column, its index
			// in targetColumns (-1 when absent) so the lookup runs once. array3 makes each
			// column's truncation warning appear only once.
			object[] array = new object[metadata.Length];
			int?[] array2 = new int?[metadata.Length];
			bool[] array3 = null;
			int num3 = 0;
			try
			{
				while (rows.Next())
				{
					num3++;
					if (num3 % 100 > 0 && options.QueryID != null && !StatementRegistry.IsPinned(options.QueryID))
					{
						throw new Exception("Operation interrupted.");
					}
					if (options.EnableTransaction)
					{
						// The transaction is opened on the first row, and again on the first row
						// after each interval commit, so an empty result set never opens one.
						if (dbTransaction == null)
						{
							dbTransaction = BeginTransaction2();
							if (dbDataAdapter.InsertCommand != null)
							{
								dbDataAdapter.InsertCommand.Transaction = dbTransaction;
							}
							if (Logger != null)
							{
								Logger.Log(BaseDataAccess.LogLevel, "", ErrorMessages6.FormatMessage("Started transaction"));
							}
						}
					}
					else if (dbDataAdapter.InsertCommand.Transaction == null)
					{
						// Without its own transactions, the command joins whatever transaction the
						// connection already holds.
						dbDataAdapter.InsertCommand.Transaction = Connection.GetTransaction();
					}
					TextBuilder parameterText = null;
					for (int i = 0; i < metadata.Length; i++)
					{
						ColumnInfo columnInfo = metadata[i];
						object value = rows.GetValue(i);
						try
						{
							value = ConvertValue(value, columnInfo, options);
						}
						catch (Exception)
						{
							if (Logger != null)
							{
								Logger.Log(BaseDataAccess.PrimaryStatus, "", ErrorMessages6.FormatMessage("The value [{0}] for column [{1}] is not suitable for type: [{2}].", (value != null) ? ("" + value) : "<NULL>", columnInfo.GetColumnName(), columnInfo.GetDataTypeName()));
							}
							// A value that cannot be converted is logged and written as DBNull
							// instead of failing the row.
							value = DBNull.Value;
						}
						// Only non-key columns of data type 16 are checked, by comparing their
						// string length against the target column size.
						if (checkSize && value != null && value != DBNull.Value && columnInfo.GetDataType() == 16 && !columnInfo.GetIsKey())
						{
							if (!array2[i].HasValue)
							{
								array2[i] = SqlStatementHelper.FindColumnIndex(targetColumns, columnInfo.GetColumnAlias(), options.CaseSensitive);
							}
							if (array2[i].Value > -1)
							{
								ColumnInfo columnInfo2 = targetColumns[array2[i].Value];
								string text2 = "" + value;
								if (text2.Length > columnInfo2.GetColumnSize())
								{
									bool flag;
									// Under HasDataPolicy(2) the text is cut to the column size; otherwise it
									// is sent at full length and the database decides.
									if (options.HasDataPolicy(2))
									{
										value = StringHelper.Substring(text2, 0, columnInfo2.GetColumnSize());
										flag = true;
									}
									else
									{
										flag = false;
									}
									if (Logger != null)
									{
										if (array3 == null)
										{
											array3 = new bool[metadata.Length];
										}
										if (!array3[i])
										{
											array3[i] = true;
											Logger.Log(BaseDataAccess.TertiaryStatus, "", "Warning: The size of data for the column '" + columnInfo2.GetColumnName() + "' with size '" + text2.Length + "' is too large and " + (flag ? "is" : "may be") + " truncated to '" + columnInfo2.GetColumnSize() + "'.");
										}
									}
								}
							}
						}
						if (Logger != null)
						{
							if (parameterText == null)
							{
								parameterText = new TextBuilder();
							}
							else
							{
								parameterText.Append(", ");
							}
							parameterText.Append(ErrorMessages6.FormatMessage("[Parameter Column:{0}, DataType:{1}, Value:{2}]", columnInfo.GetColumnAlias(), columnInfo.GetDataType(), value));
						}
						array[i] = value;
					}
					if (options.BulkMode)
					{
						AddRow(table, metadata, array);
					}
					else
					{
						result.Merge(ExecuteBatch(command, metadata, array));
					}
					// The timestamp is taken from the raw result-set value, not the converted
					// parameter value.
					if (timestampIndex > -1)
					{
						object value2 = null;
						try
						{
							value2 = rows.GetValue(timestampIndex);
						}
						catch (Exception ex)
						{
							if (Logger != null)
							{
								Logger.Log(BaseDataAccess.LogLevel, "", StringUtil.GetExceptionMessage(ex));
							}
						}
						DateValue dateValue = null;
						if (value2 is DateValue)
						{
							dateValue = (DateValue)value2;
						}
						else if (value2 is DateTime)
						{
							dateValue = new DateValue((DateTime)value2);
						}
						if (dateValue == null && Logger != null)
						{
							Logger.Log(BaseDataAccess.LogLevel, "", "Can not collect the max time value from the invalid time check column.");
						}
						// A null LastRecordMaxTime is replaced by whatever the current row holds; after that, only
						// a later DateValue replaces it.
						if (result.LastRecordMaxTime == null)
						{
							result.LastRecordMaxTime = dateValue;
						}
						else if (dateValue != null && dateValue.CompareTo(result.LastRecordMaxTime) > 0)
						{
							result.LastRecordMaxTime = dateValue;
						}
					}
					if (options.QueryID != null)
					{
						StatementRegistry.AddUsage(options.QueryID, 1L);
					}
					if (Logger != null)
					{
						Logger.Log(BaseDataAccess.LogLevel, "", ErrorMessages6.FormatMessage("Prepared Parameters: {0}.", parameterText.ToString()));
					}
					// Flushes every BatchSize cached rows. For example, BatchSize=100 flushes after rows 100,
					// 200 and so on; the remainder is flushed after the loop.
					if (options.BulkMode && num > 0 && num3 % num == 0)
					{
						result.Merge(this.FlushBatch(dbDataAdapter, table));
					}
					// Commits every TransactionSize rows. The next row then opens a fresh transaction.
					if (options.EnableTransaction && num2 > 0 && num3 % num2 == 0)
					{
						if (options.BulkMode)
						{
							result.Merge(this.FlushBatch(dbDataAdapter, table));
						}
						CommitTransaction(ref dbTransaction);
						if (Logger != null)
						{
							Logger.Log(BaseDataAccess.LogLevel, "", ErrorMessages6.FormatMessage("Ended transaction"));
						}
					}
				}
				// The last partial batch is flushed before the final commit, so it lands inside
				// the transaction.
				if (options.BulkMode)
				{
					result.Merge(this.FlushBatch(dbDataAdapter, table));
				}
				if (options.EnableTransaction)
				{
					CommitTransaction(ref dbTransaction);
				}
			}
			catch (Exception ex2)
			{
				TextBuilder errorText = new TextBuilder();
				errorText.Append("Failed to cache row [").Append(num3).Append("] ")
					.Append(StringUtil.GetExceptionMessage(ex2))
					.Append(Environment.NewLine);
				// The message carries the count of rows read so far, which includes the failing
				// row.
				result.Error = new Exception(errorText.ToString(), ex2);
				if (options.EnableTransaction)
				{
					try
					{
						RollbackTransaction(ref dbTransaction);
					}
					catch (Exception ex3)
					{
						errorText.Append("Failed to rollback transaction ").Append(StringUtil.GetExceptionMessage(ex3))
							.Append(Environment.NewLine);
					}
				}
				if (Logger != null)
				{
					Logger.Log(0, "", errorText.ToString());
				}
				// Rethrown after rollback. A rollback failure is only appended to the logged text.
				throw result.Error;
			}
			finally
			{
				table.Dispose();
				dbDataAdapter.Dispose();
			}
			return result;
		}

		protected internal virtual DbCommand PrepareCommand(SqlTable table, ColumnInfo[] columns, out DataTable dataTable)
		{
			string text = BuildStatement(table, columns);
			if (Logger != null)
			{
				Logger.Log(4, "", "Preparing statement: [" + text + "].");
			}
			RebuildOptions rebuildOptions = Connection.CreateRebuildSettings();
			DbCommand dbCommand = Connection.GetNativeConnection().CreateCommand();
			dbCommand.CommandText = text;
			// Nothing is read back from the command into the DataTable.
			dbCommand.UpdatedRowSource = UpdateRowSource.None;
			dataTable = new DataTable();
			for (int i = 0; i < columns.Length; i++)
			{
				ColumnInfo columnInfo = columns[i];
				DbParameter dbParameter = dbCommand.CreateParameter();
				dbParameter.SourceColumn = columnInfo.GetColumnAlias();
				dbParameter.ParameterName = new SqlValueExpression("@p" + (i + 1)).GetValueAsNamedParameter(rebuildOptions);
				dbCommand.Parameters.Add(dbParameter);
				dataTable.Columns.Add(new DataColumn(columnInfo.GetColumnAlias(), typeof(object)));
			}
			return dbCommand;
		}

		protected internal virtual void AddRow(DataTable table, ColumnInfo[] columns, object[] values)
		{
			table.Rows.Add(values);
		}

		/// <summary>
		/// Rows are cleared even when Update throws, so the next batch never resends them.
		/// </summary>
		protected internal ResultTable FlushBatch(DbDataAdapter adapter, DataTable table)
		{
			ResultTable result = new ResultTable();
			try
			{
				result.RowCount = adapter.Update(table);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				table.Rows.Clear();
			}
			return result;
		}

		protected internal DbTransaction BeginTransaction2()
		{
			return Connection.GetNativeConnection().BeginTransaction();
		}

		/// <summary>
		/// Taking the transaction by ref nulls the caller's variable, so the next row starts a new
		/// transaction.
		/// </summary>
		protected internal void CommitTransaction(ref DbTransaction transaction)
		{
			if (transaction != null)
			{
				transaction.Commit();
				transaction.Dispose();
			}
			transaction = null;
		}

		protected internal void RollbackTransaction(ref DbTransaction transaction)
		{
			if (transaction != null)
			{
				transaction.Rollback();
				transaction.Dispose();
			}
			transaction = null;
		}

		/// <summary>
		/// Returns the column index, or -1 when the name is null, the column is not found, or its
		/// data type is neither 5 nor 6.
		/// </summary>
		protected internal int ResolveTimestampColumn(ColumnInfo[] columns, string columnName, bool ignoreCase)
		{
			int num = -1;
			if (columnName != null)
			{
				num = SqlStatementHelper.FindColumnIndex(columns, columnName, ignoreCase);
				if (num > -1)
				{
					int dataType = columns[num].GetDataType();
					if (dataType != 6 && dataType != 5)
					{
						if (Logger != null)
						{
							Logger.Log(BaseDataAccess.TertiaryStatus, "", "Unable to check timestamp value of the '" + columnName + "' column. It is not a valid datetime field.");
						}
						num = -1;
					}
				}
			}
			return num;
		}

		/// <summary>
		/// HasDataPolicy(4) passes BaseDataAccess.NullDateValue to the conversion; otherwise 0 is passed.
		/// </summary>
		protected internal object ConvertValue(object value, ColumnInfo column, ResultOptions options)
		{
			int num = 0;
			if (options.HasDataPolicy(4))
			{
				num = BaseDataAccess.NullDateValue;
			}
			return Connection.ConvertParameterValue(value, column.GetDataType(), num);
		}

		/// <summary>
		/// Parameters are set by position, so columns must be in the same order PrepareCommand
		/// used.
		/// </summary>
		protected internal ResultTable ExecuteBatch(DbCommand command, ColumnInfo[] columns, object[] values)
		{
			for (int i = 0; i < columns.Length; i++)
			{
				command.Parameters[i].Value = values[i];
			}
			ResultTable result = new ResultTable();
			result.RowCount = command.ExecuteNonQuery();
			return result;
		}
	}
}
