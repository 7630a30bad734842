/*
 * Runs one replication pass for a join step. It reads the previous run's record through the
 * owner's replicate writer, stops early when the owner's due check returns true, and otherwise
 * builds and executes cache statements batch by batch until the job reports no more work. Each
 * batch runs an optional table statement and then the main statement, adds the written rows to
 * RowIndex and writes a progress row through the owner. The helper methods rebuild tables and
 * columns, adding catalog and schema qualification or changing identifier case according to
 * provider configuration and options. A private check decides from options, the statement shape
 * and an ignore list whether a partial replicate applies.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed partial class ReplicateStatement : EvdeFenStatement
    {
        internal abstract partial class JoinStep
        {
            /// <summary>
            /// Returns the total rows written across all batches, or 0 when the due check returns
            /// true. RowIndex and BatchCount are reset first, so each call counts from zero.
            /// </summary>
            public int ReplicateRows(string target, QueryParameterCollection parameters)
            {
                // This timestamp is stored with each progress row and is refreshed before every
                // later batch.
                var now = MIRORELDateTime.Now();
                RowIndex = 0;
                BatchCount = 0;

                object lastRun = null;
                object rangeStart = null;
                bool found = false;
                // The previous record is read only when a writer exists and the target is neither
                // dropped nor truncated. Otherwise lastRun and rangeStart stay null and found
                // stays false, so no table statement is ever built.
                if (Owner.replicateWriter != null)
                {
                    if (!(Options.DropExisting || Options.WithTruncate))
                    {
                        Owner.replicateWriter.ExecuteReplicate(ReplicateStatement);
                        if (Owner.replicateWriter.AdvanceRow())
                        {
                            found = true;
                            // The expires-at value goes to the due check. The updated-at value
                            // becomes the range start handed to the ReplicateJob.
                            lastRun = Owner.replicateWriter.GetExpiresAt();
                            rangeStart = Owner.replicateWriter.GetUpdatedAt();
                        }
                    }
                }

                // When IsReplicationDue returns true for lastRun, which is null if no record was
                // read, the method logs at level 2 and returns 0 without building or running any
                // statement.
                if (Owner.IsReplicationDue(lastRun as MIRORELDateTime))
                {
                    if (Logger != null)
                    {
                        Logger.Log(2, "Replicate",
                            ConditionNormalizer2.ConcatOrReplace<string, string, string>("Partial Replicate in Range(",
                                (rangeStart as MIRORELDateTime) == null ? "NULL" : ValueConverter.GetValueOr<object>((MIRORELDateTime)lastRun, 52, '\u0003'),
                                ")", 'ņ', 300));
                    }
                    return 0;
                }

                // This flag is false only for the first batch and is set at the end of each loop
                // pass, so every later batch gets the incremental settings.
                bool incremental = false;
                ReplicateJob job = new ReplicateJob(this, rangeStart as MIRORELDateTime);
                App.Messaging.CacheStatementExecutor cacheStmt = Owner.CreateCacheStatement();
                // The `as` cast gives null when BuildStatement returns another type. In that case
                // the loop never runs and the method returns 0.
                CacheContext context = BuildStatement(job, parameters) as CacheContext;
                CacheContext tableContext = null;
                if (found)
                {
                    tableContext = BuildTableStatement(job) as CacheContext;
                }

                try
                {
                    while (context != null)
                    {
                        // The table statement runs before the main statement in the same batch.
                        // Its failure is swallowed only when ReplicateIgnoreDeletedErrors is set;
                        // otherwise it is rethrown to the outer handler, which records it.
                        if (tableContext != null)
                        {
                            try
                            {
                                ConfigureBulkActions(cacheStmt, target, tableContext);
                                Owner.RunCachedStatement(cacheStmt, tableContext);
                            }
                            catch (Exception)
                            {
                                if (!Options.ReplicateIgnoreDeletedErrors)
                                {
                                    throw;
                                }
                            }
                        }

                        ConfigureIncremental(cacheStmt, target, context);
                        // After ConfigureIncremental sets them, later batches clear bit 0 of
                        // Actions, SchemaPolicy and DataPolicy (`&= -2` keeps every other bit, so
                        // 5 becomes 4) and switch on incremental mode.
                        if (incremental)
                        {
                            ((BulkWriteOptions)cacheStmt.ExecutionSettings).Actions &= -2;
                            ((BulkWriteOptions)cacheStmt.ExecutionSettings).SchemaPolicy &= -2;
                            ((BulkWriteOptions)cacheStmt.ExecutionSettings).DataPolicy &= -2;
                            ((BulkWriteOptions)cacheStmt.ExecutionSettings).IncrementalMode = true;
                        }
                        RowIndex += Owner.RunCachedStatement(cacheStmt, context);

                        // A non-empty error message on the context becomes an exception, so the
                        // outer handler writes the failure row and rethrows.
                        if (!Utilities.IsNullOrEmpty(context.ErrorMessage))
                        {
                            throw new Exception(context.ErrorMessage);
                        }

                        if (Owner.replicateWriter != null)
                        {
                            // After each successful batch, a progress row records the running
                            // RowIndex total together with this batch's count and its start and
                            // end times.
                            Owner.WriteReplicateRow(ReplicateStatement, RowIndex, context.Count, now, context.StartTime, context.EndTime, context.ErrorMessage, KeyColumn);
                        }

                        // The job decides whether another batch follows. The loop also ends when
                        // the next BuildStatement result is not a CacheContext.
                        if (!job.ShouldReplicate())
                        {
                            break;
                        }

                        context = BuildStatement(job, parameters) as CacheContext;
                        if (found)
                        {
                            tableContext = BuildTableStatement(job) as CacheContext;
                        }
                        now = MIRORELDateTime.Now();
                        incremental = true;
                    }
                }
                catch (Exception ex)
                {
                    // The message is stored on the current context before the failure row is
                    // written, and the original exception is then rethrown.
                    context.ErrorMessage = Utilities.GetExceptionMessage(ex);
                    if (Owner.replicateWriter != null)
                    {
                        Owner.WriteReplicateRow(ReplicateStatement, RowIndex, context.Count, now, context.StartTime, context.EndTime, context.ErrorMessage, KeyColumn);
                    }
                    throw;
                }
                finally
                {
                    // Reset runs on every exit path. Its own exceptions are discarded so they
                    // cannot replace the exception in flight or the return value.
                    try
                    {
                        cacheStmt.Reset();
                    }
                    catch (Exception)
                    {
                    }
                }

                return RowIndex;
            }

            /// <summary>
            /// Builds a new table that keeps the catalog only when SupportsMultipleCatalogs is true
            /// and the schema only when SupportsMultipleSchemas is true. Both settings default to
            /// false, so by default only the name remains.
            /// </summary>
            protected SqlTable QualifyTable(SqlTable table)
            {
                object catalog = null, schema = null;
                if (ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
                {
                    catalog = table.GetCatalog();
                }
                if (ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
                {
                    schema = table.GetSchema();
                }

                SqlTable qualified = new SqlTable((string)catalog, schema as string, table.GetName());

                return qualified as SqlTable;
            }

            /// <summary>
            /// Returns the same column when neither case option is set. A general, non-wildcard
            /// column gets its visible name (the alias if there is one, else the column name)
            /// case-formatted and used as the alias of a new column that keeps the original column
            /// name. Formula and constant columns are rebuilt only when they have an alias, and any
            /// other column type is returned unchanged.
            /// </summary>
            protected SqlColumn QualifyColumn(SqlColumn column)
            {
                bool roc_ = Options.StoresUppercaseIdentifiers;
                bool loc_ = Options.StoresLowercaseIdentifiers;

                if (!roc_ && !loc_)
                {
                    return column;
                }

                if (column is SqlGeneralColumn && !(column is SqlWildcardColumn))
                {
                    object cn_ = column.GetColumnName();
                    if (column.HasAlias())
                    {
                        cn_ = column.GetAlias();
                    }
                    cn_ = FormatName(cn_ as string, roc_, loc_);
                    column = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), (string)cn_, column.GetValueExpr(), true);

                    return column;
                }
                else if (column is SqlFormulaColumn)
                {
                    SqlFormulaColumn ifc = column as SqlFormulaColumn;

                    if ((ifc as SqlFormulaColumn).HasAlias())
                    {
                        object cn_ = FormatName(column.GetAlias(), roc_, loc_);
                        column = new SqlFormulaColumn((ifc as SqlFormulaColumn).GetColumnName(), cn_ as string,
                            (ifc as SqlFormulaColumn).GetParameters(), true, (ifc as SqlFormulaColumn).GetOverClause());
                    }

                    return column;
                }
                else if (column is SqlConstantColumn)
                {
                    SqlConstantColumn cc = column as SqlConstantColumn;
                    if ((cc as SqlConstantColumn).HasAlias())
                    {
                        object cn_ = FormatName(column.GetAlias(), roc_, loc_);
                        column = new SqlConstantColumn(cn_ as string, (SqlValueExpression)((cc as SqlConstantColumn).GetExpr()));
                    }

                    return column;
                }

                return column;
            }

            /// <summary>
            /// With either case option set, formats the catalog, schema and name separately through
            /// FormatName and returns a new table. Otherwise it returns the same instance.
            /// </summary>
            protected SqlTable NormalizeTable(SqlTable table)
            {
                bool upper = Options.StoresUppercaseIdentifiers;
                bool lower = Options.StoresLowercaseIdentifiers;
                if (!upper && !lower)
                {
                    return table;
                }
                object cn_ = FormatName(table.GetCatalog(), upper, lower);
                object sn_ = FormatName(table.GetSchema(), upper, lower);
                object tn_ = FormatName(table.GetName(), upper, lower);
                return (new SqlTable(((string)cn_), (((string)sn_) as string), ((string)tn_))) as SqlTable;
            }

            /// <summary>
            /// Returns false when IgnorePartialReplicate is set or when the step's column is the
            /// shared generalColumn instance, compared by reference.
            /// </summary>
            private bool ShouldReplicate(MIRORELDateTime checkTime)
            {
                if (Options.IgnorePartialReplicate)
                {
                    return false;
                }

                var column = GetColumn();
                if (ReferenceEquals(column, DataAccess.ReplicateStatement.generalColumn))
                {
                    return false;
                }

                object statement = GetStatement();
                if (statement is SqlSelectStatement)
                {
                    // A select over more than one table returns true here, before the ignore list
                    // is checked. The ignore list therefore only affects single-table or
                    // non-select statements.
                    if (((SqlSelectStatement)statement).GetTables().Size() > 1)
                    {
                        return true;
                    }
                }

                // The ignore list is consulted only when no check time is given. A match on the
                // unquoted table name returns false.
                if (checkTime == null)
                {
                    var tableName = StringCleaner.Unquote<string>(((statement as SqlStatement).GetTable() as SqlTable).GetName(), '˲', '˨');
                    var ignored = ProviderOptions.Configurations.GetConfigAsStringArray(DbOptions.IgnoreIntervalsOnInitialReplicate);
                    // A missing config array means no table is ignored, so the method falls
                    // through and returns true.
                    if (ignored != null)
                    {
                        foreach (string entry in ignored)
                        {
                            if (SmpSessionTable.KeysEqual<string, string>(StringCleaner.Unquote<string>(entry, 'ú', 'à'), tableName, '̒', 'ͼ'))
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
        }
    }
}
