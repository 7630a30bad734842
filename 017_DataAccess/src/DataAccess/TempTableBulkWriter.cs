/*
 * Bulk-loads rows from a result set into a table in two stages: the rows are first written into a
 * staging table built from the target table, and are then merged into the target. Execute does
 * this while holding a lock on the connection object. The insert command comes from the base
 * class's CreateCommand, and BuildCommandText overrides the base to list only the mapped columns.
 * The finally block drops the staging table and disposes the command whether or not the load
 * succeeded. MergeTransfer can wrap the merge in its own transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;
using prirolor;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class TempTableBulkWriter : BulkWriterBase2
	{
		public TempTableBulkWriter(RealDbDataAccess that, EvdeFen.Sql.ILogger logger, int verbosity) : base(that, logger, verbosity)
		{
		}

		public override BulkTransferResult Execute(IResultSet fromReader, SqlTable toTable, ColumnInfo[] targetColumns, int[] ordinals, BulkWriteOptions options)
		{
			if (this.Logger != null)
			{
				this.Logger.Log(RealDbDataAccess.VERBOSITY_INFO, ConnectionOption.DecodeString(4, 1116020759, 1), DaemonDataSourceFactory.ResolveName('D', 2, 1485131662, typeof(AlternateDbFactory2)), new string[]
				{
					toTable.GetFullName('[', ']')
				});
			}
			BulkTransferResult bulkTransferResult = null;
			SqlTable sqlTable = null;
			DbCommand dbCommand = null;
			try
			{
				// Any other code that locks the same connection object waits until staging,
				// loading and merging are all done.
				lock (this.DataAccess.GetDbConnection())
				{
					string tempTableSuffix = options.TempTableSuffix;
					// The staging name is the target's name, then a decoded separator, then either
					// the caller's suffix or a fixed decoded string. It keeps the target's catalog
					// and schema.
					if (!Utilities.IsNullOrEmpty(tempTableSuffix))
					{
						sqlTable = new SqlTable(toTable.GetCatalog(), toTable.GetSchema(), toTable.GetName() + ResponseParser.DecodeStringAlternate(7, 333518614, 'Õ') + tempTableSuffix);
					}
					else
					{
						string text = TDS_Token.DecodeCachedString(typeof(PairNode), 1, 1094171404);
						sqlTable = new SqlTable(toTable.GetCatalog(), toTable.GetSchema(), toTable.GetName() + ResponseParser.DecodeStringAlternate(7, 333518614, 'Õ') + text);
					}
					// The returned table replaces the computed name, so the finally block drops
					// the table that was really created. If this call throws, sqlTable still holds
					// the computed name, and the finally block tries to drop that.
					sqlTable = this.DataAccess.CreateTemporaryTable(toTable, sqlTable, true);
					if (this.Logger != null)
					{
						EvdeFen.Sql.ILogger ilogger = this.Logger;
						int verbosity = RealDbDataAccess.VERBOSITY_INFO;
						string format = ConnectionOption.DecodeString(8, 1116020753, 7);
						string message = nsoftware.IPWorks.ECertMgr.DecodeString(12, 8, 675254216);
						string[] array = new string[1];
						array[0] = sqlTable.GetFullName('[', ']');
						ilogger.Log(verbosity, format, message, array);
					}
					DataTable dataTable;
					dbCommand = this.CreateCommand(sqlTable, targetColumns, ordinals, out dataTable);
					// The clone absorbs the default below, so the caller's options object is left
					// as it was.
					BulkWriteOptions writeOptions = (BulkWriteOptions)options.Clone();
					if (writeOptions.TransactionSize < 0)
					{
						// A negative TransactionSize means no size was given. It becomes 500
						// batches' worth, so a BatchSize of 100 gives 50000.
						writeOptions.TransactionSize = writeOptions.BatchSize * 500;
					}
					try
					{
						// PreWrite and PostWrite bracket the load. Because PostWrite sits in a
						// finally block, it runs even when ExecuteBulkWrite throws.
						this.DataAccess.PreWrite(sqlTable);
						bulkTransferResult = this.ExecuteBulkWrite(dbCommand, dataTable, fromReader, targetColumns, ordinals, writeOptions);
					}
					finally
					{
						this.DataAccess.PostWrite(sqlTable);
					}
					if (this.Logger != null)
					{
						EvdeFen.Sql.ILogger ilogger2 = this.Logger;
						int verbosity2 = RealDbDataAccess.VERBOSITY_INFO;
						string format2 = ConnectionOption.DecodeString(7, 1116020753, 7);
						string message2 = ResponseParser.DecodeStringFromTable(8, 851954864, 'à');
						string[] array2 = new string[2];
						// A null result logs a fixed decoded placeholder instead of a row count.
						array2[0] = (bulkTransferResult == null) ? ConnectionOption.DecodeString(14, 1116023736, 8) : bulkTransferResult.AffectedRows.ToString();
						array2[1] = sqlTable.GetFullName('[', ']');
						ilogger2.Log(verbosity2, format2, message2, array2);
					}
					// The merge reads EnableTransaction from the caller's original options, not
					// from the clone.
					this.MergeTransfer(sqlTable, toTable, options.EnableTransaction);
					if (this.Logger != null)
					{
						EvdeFen.Sql.ILogger ilogger3 = this.Logger;
						int verbosity3 = RealDbDataAccess.VERBOSITY_INFO;
						string format3 = ConnectionOption.DecodeString(3, 1116020756, 2);
						string message3 = StringResolver.DecodeString(1L, null, 994151345, 7);
						string[] array3 = new string[2];
						array3[0] = sqlTable.GetFullName('[', ']');
						array3[1] = toTable.GetFullName('[', ']');
						ilogger3.Log(verbosity3, format3, message3, array3);
					}
				}
				// This message is logged after the lock has been released.
				if (this.Logger != null)
				{
					EvdeFen.Sql.ILogger ilogger4 = this.Logger;
					int verbosity4 = RealDbDataAccess.VERBOSITY_INFO;
					string format4 = ConnectionOption.DecodeString(1, 1116020756, 2);
					string message4 = nsoftware.IPWorks.ECertMgr.DecodeString(1, 7, 675254255);
					string[] array4 = new string[2];
					array4[0] = (bulkTransferResult == null) ? ConnectionOption.DecodeString(0, 1116023728, 0) : bulkTransferResult.AffectedRows.ToString();
					array4[1] = toTable.GetFullName('[', ']');
					ilogger4.Log(verbosity4, format4, message4, array4);
				}
			}
			catch (Exception ex)
			{
				if (this.Logger != null)
				{
					this.Logger.Log(RealDbDataAccess.VERBOSITY_INFO, ConnectionOption.DecodeString(9, 1116020766, 8), StringResolver.DecodeString(11L, null, 994151170, 5) + Utilities.GetExceptionMessage(ex));
				}
				// The exception is logged and then rethrown unchanged, so the finally cleanup
				// below still runs.
				throw;
			}
			finally
			{
				if (sqlTable != null)
				{
					// A failed drop is logged as a warning and swallowed. It therefore never
					// replaces an exception that is already propagating or a result that is
					// already built.
					try
					{
						TableOperations.DropTable(this.DataAccess, sqlTable);
						if (this.Logger != null)
						{
							this.Logger.Log(RealDbDataAccess.VERBOSITY_INFO, ConnectionOption.DecodeString(7, 1116020757, 3), MelmeTro.Formatters.toitalic.DecodeString(991554914, 'æ', 7), new string[]
							{
								sqlTable.GetFullName('[', ']')
							});
						}
					}
					catch (Exception e)
					{
						if (this.Logger != null)
						{
							this.Logger.Log(RealDbDataAccess.VERBOSITY_WARNING, ConnectionOption.DecodeString(5, 1116020755, 5), ResponseParser.DecodeStringAlternate(4, 333520853, '\u00AD'), new string[]
							{
								sqlTable.GetFullName('[', ']'),
								Utilities.GetExceptionMessage(e)
							});
						}
					}
				}
				if (dbCommand != null)
				{
					dbCommand.Dispose();
				}
			}
			// Callers never receive null. An empty BulkTransferResult stands in when no result was
			// produced.
			if (bulkTransferResult == null)
			{
				bulkTransferResult = new BulkTransferResult();
			}
			return bulkTransferResult;
		}

		/// <summary>
		/// The loop skips any entry whose ordinal is -1. The column name is taken from
		/// targetColumns at ordinals[i], not at i. Its value expression is a decoded prefix
		/// followed by the one-based position i + 1, so the entry at i = 2 gets the suffix 3.
		/// </summary>
		protected internal override string BuildCommandText(SqlTable toTable, ColumnInfo[] targetColumns, int[] ordinals)
		{
			SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
			for (int i = 0; i < targetColumns.Length; i++)
			{
				if (ordinals[i] != -1)
				{
					sqlCollection.Add(new SqlGeneralColumn(targetColumns[ordinals[i]].GetColumnName(), new SqlValueExpression(ResponseParser.DecodeStringAlternate(5, 333518378, '\u001A') + (i + 1))));
				}
			}
			SqlInsertStatement sqlInsertStatement = new SqlInsertStatement((Dialect)null);
			sqlInsertStatement.SetTable(toTable);
			sqlInsertStatement.SetColumns(sqlCollection);
			return this.DataAccess.BuildNativeSQL(sqlInsertStatement);
		}

		/// <summary>
		/// Transaction calls happen only when enableTransaction is true. Otherwise MergeTableRows
		/// runs under whatever transaction state the connection already has.
		/// </summary>
		private void MergeTransfer(SqlTable tableFrom, SqlTable tableTo, bool enableTransaction)
		{
			if (enableTransaction)
			{
				this.DataAccess.BeginTransaction();
			}
			try
			{
				this.DataAccess.MergeTableRows(tableFrom, tableTo);
				if (enableTransaction)
				{
					this.DataAccess.CommitTransaction();
				}
			}
			catch (Exception)
			{
				if (enableTransaction)
				{
					// If the rollback fails, that failure is logged at error level and swallowed.
					// The merge exception is then rethrown, so the caller sees the original cause.
					try
					{
						this.DataAccess.RollbackTransaction();
					}
					catch (Exception e2)
					{
						if (this.Logger != null)
						{
							this.Logger.Log(RealDbDataAccess.VERBOSITY_ERROR, ResponseParser.DecodeStringAlternate(4, 333513046, '8'), MelmeTro.Formatters.toitalic.DecodeString(991552290, 'Ø', 0) + Utilities.GetExceptionMessage(e2));
						}
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Runs once, before the first use of the type, so the resolver is registered before any
		/// decoded strings are needed.
		/// </summary>
		static TempTableBulkWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
