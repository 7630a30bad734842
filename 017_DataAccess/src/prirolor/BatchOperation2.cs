/*
 * Collects rows for one parameterized SQL statement in an in-memory DataTable and sends them to
 * the database with a single DataAdapter update. The first AddBatch call prepares the table and
 * adapter through BuildInsertCommand and remembers the statement's original text. Later calls must
 * carry the same text, ignoring case. ExecuteBatch runs the update and records 1 or 0 per row from
 * each row's error flag, which GetBatchAffectedRows and GetBatchError then read. ClearBatch
 * disposes the table and adapter and resets every shared field so a new batch can start.
 */
using System;
using System.Data;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;

namespace prirolor
{
    public abstract partial class RealDbDataAccess : IDataAccess, IBulkTransfer, IRealDbDataAccess, IBatchOperationMgr
    {
        internal sealed partial class BatchOperation2 : IBatchOperationMgr
        {
            /// <summary>
            /// Disposes the adapter and the table in separate try blocks, so a failure in one still
            /// lets the other be disposed and the fields below be reset.
            /// </summary>
            public void ClearBatch()
            {
                if ((logger != null))
                {
                    logger.Log(VERBOSITY_INFO, "RealDbDataAccess", "ClearBatch called");
                }
                try
                {
                    if ((dataAdapter != null))
                    {
                        dataAdapter.Dispose();
                    }
                }
                catch (Exception exception)
                {
                }
                try
                {
                    if ((batch.Table != null))
                    {
                        batch.Table.Dispose();
                    }
                }
                catch (Exception exception1)
                {
                }
                // With Table null again, the next AddBatch takes the first-call path and builds a
                // fresh insert command for whatever statement it receives.
                batch.Table = null;
                dataAdapter = null;
                originalQuery = null;
                batch.AffectedRows = null;
                batch.Count = 0;
            }

            /// <summary>
            /// Converts one statement's parameters into a new DataRow and appends it to the batch;
            /// nothing reaches the database until ExecuteBatch.
            /// </summary>
            public void AddBatch(SqlParser sqlParser, QueryParameterCollection queryparameterCollection)
            {
                if ((logger != null))
                {
                    logger.Log(VERBOSITY_INFO, "RealDbDataAccess", "AddBatch:" + sqlParser.GetOriginal());
                }
                // First call of a batch: the original text becomes the reference for later calls,
                // and the dialect's native SQL is handed to BuildInsertCommand.
                if ((batch.Table == null))
                {
                    originalQuery = sqlParser.GetOriginal();
                    object nativeSql = batch.Dialect.BuildNativeSQL(sqlParser.GetStatement());
                    BuildInsertCommand(nativeSql as string, queryparameterCollection);
                }
                else if (!(Utilities.EqualIgnoreCase(originalQuery, sqlParser.GetOriginal())))
                {
                    // Reached when a batch is already open and the new statement's original text
                    // differs from the stored one by more than letter case; a batch holds a single
                    // statement shape, so the call is logged and rejected without adding a row.
                    if ((logger != null))
                    {
                        logger.Log(VERBOSITY_ERROR, "RealDbDataAccess", "Get the batch not supported exception:" + sqlParser.GetOriginal() + " and orginal:" + originalQuery);
                    }
                    throw (new Exception("Can not support updates with different format,now:" + sqlParser.GetOriginal() + " and orginal:" + originalQuery));
                }
                DataRow row = null;

                object target1;
                if (batch.Table == null) {
                    target1 = null;
                } else {
                    target1 = batch.Table.NewRow();
                }

                row = (target1 as System.Data.DataRow);

                // Each parameter name must match a column of the table. An unknown name throws
                // before Rows.Add, so the partly filled row is dropped and Count stays unchanged.
                foreach (EvdeFen.Sql.QueryParameter param in queryparameterCollection) {
                    if (batch.Table.Columns[param.GetName()] == null) {
                        if (logger != null) {
                            logger.Log(
                                VERBOSITY_ERROR,
                                "RealDbDataAccess",
                                Utilities.FormatString(
                                    "Not Column:{0}",
                                    param.GetName()
                                )
                            );
                        }
                        throw new Exception(
                            Utilities.FormatString(
                                "Not Column:{0}",
                                param.GetName()
                            )
                        );
                    }

                    // The dialect converts the value using the parameter's declared data type
                    // before it is stored in the column.
                    row[param.GetName()] = batch.Dialect.GetParameterValue(
                        param,
                        param.GetDataType()
                    );
                }
                batch.Table.Rows.Add(row);
                batch.Count++;
            }

            /// <summary>
            /// Runs one adapter update over every queued row and returns a per-row array of 1 for
            /// success or 0 for failure; without a table it returns an empty array.
            /// </summary>
            public int[] ExecuteBatch()
            {
                int rowsaffected = 0;
                int[] affectedrows = new int[0];
                Exception error = null;
                if ((logger != null))
                {
                    logger.Log(VERBOSITY_INFO, "RealDbDataAccess", "ExecuteBatch");
                }
                if (batch.Table != null)
                {
                    affectedrows = new int[batch.Table.Rows.Count];
                    // An update failure is held rather than thrown at once, so per-row results are
                    // still recorded before it is rethrown.
                    try
                    {
                        dataAdapter.Update(batch.Table);
                    }
                    catch (Exception incoming)
                    {
                        error = incoming;
                        if (logger != null)
                        {
                            logger.Log(
                                VERBOSITY_ERROR,
                                "RealDbDataAccess",
                                Utilities.FormatString(
                                    "DbDataProviderAdapter Error:{0}",
                                    Utilities.GetExceptionMessage(error)
                                )
                            );
                        }
                    }
                    // A row counts as affected only if it carries no error. For example, three
                    // rows with only the second flagged give [1, 0, 1] and a logged total of 2.
                    for (int j = 0; j < batch.Table.Rows.Count; j++)
                    {
                        DataRow dataRow = batch.Table.Rows[j];
                        if (dataRow.HasErrors)
                        {
                            affectedrows[j] = 0;
                        }
                        else
                        {
                            affectedrows[j] = 1;
                            rowsaffected++;
                        }
                    }
                }
                // Stored before any rethrow, so callers can still query per-row results after a
                // failed update.
                batch.AffectedRows = affectedrows;
                if (error != null)
                {
                    throw (error);
                }
                if (logger != null)
                {
                    logger.Log(VERBOSITY_INFO, "RealDbDataAccess", Utilities.FormatString("RealDbDataAccess Update:{0}", rowsaffected.ToString()));
                }
                return batch.AffectedRows;
            }

            /// <summary>
            /// Returns 0 rather than throwing when no batch has been executed or the index is out
            /// of range; after a three-row batch, index 3 gives 0.
            /// </summary>
            public int GetBatchAffectedRows(int index)
            {
                int affectedrows=0;
                if (batch.AffectedRows == null) return 0;
                if (index < 0 || index >= batch.AffectedRows.Length) return 0;
                affectedrows = batch.AffectedRows[index];
                return affectedrows;
            }

            /// <summary>
            /// Wraps the row's RowError text in a new Exception, or returns null for a row without
            /// errors. Unlike GetBatchAffectedRows, the index is not range-checked, so it must fall
            /// within the table's rows.
            /// </summary>
            public System.Exception GetBatchError(int index)
            {
                Exception ret = null;
                if (batch.Table == null) return null;
                if (batch.Table.Rows[index].HasErrors)
                {
                    ret = new Exception(batch.Table.Rows[index].RowError);
                }
                return ret;
            }
            /// <summary>
            /// Rows added since the last ClearBatch; a rejected AddBatch does not increase it.
            /// </summary>
            public int GetBatchCount()
            {
                return batch.Count;
            }
        }
    }
}
