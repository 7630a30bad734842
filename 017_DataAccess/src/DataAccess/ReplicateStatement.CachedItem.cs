/*
 * Builds the cached-table join step of a replicating statement, plus a per-run context that turns
 * a time window into query parameters and a small holder that pairs a result set with a timestamp,
 * revision and label. Reset rebuilds the step from the owner's column cache and the statement's
 * columns. GetColumns2 reads the columnCache that Reset fills, so Reset has to run before
 * GetColumn. GetColumn uses GetColumns2 and MatchesTable to choose the key column for replication
 * checks, and it stores that column in KeyColumn so later calls skip the search.
 */
using System;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed partial class ReplicateStatement : MelmeTro.core.EvdeFenStatement
    {
        internal sealed partial class CachedTableReplicateItem : JoinStep
        {
            /// <summary>
            /// Rebuilds the cached columns, the qualified column list and the target table from the
            /// current Statement, then runs the base reset last, after these fields are in place.
            /// </summary>
            public override void Reset()
            {
                columnCache = Owner.GetColumnCollections(Statement);
                ColumnList = new SqlCollection<SqlColumn>();

                SqlCollectionEnum<SqlColumn> columnEnumerator = Statement.GetColumns().GetEnumerator();
                try
                {
                    while (columnEnumerator.MoveNext())
                    {
                        SqlExpression column = columnEnumerator.Current;
                        // Each statement column is cast to SqlColumn, cloned and qualified before
                        // it is added, in the statement's own order.
                        ColumnList.Add(QualifyColumn((SqlColumn)(column as SqlColumn).Clone()));
                    }
                }
                finally
                {
                    if (columnEnumerator != null)
                    {
                        columnEnumerator.Dispose();
                    }
                }

                Table = NormalizeTable(ReplicateStatement.GetTable());

                base.Reset();
            }

            public override void ApplyName(String name)
            {
            }

            /// <summary>
            /// Returns a table only when the statement is a select over exactly one table; for a
            /// non-select, or for a select over two or more tables, the result is null.
            /// </summary>
            public override SqlTable GetTable3()
            {
                if (!(Statement is SqlSelectStatement))
                    return null;

                Object table;
                if (((SqlSelectStatement) Statement).GetTables().Size() > 1)
                {
                    table = null;
                }
                else
                {
                    table = Statement.GetTable();
                }

                // The as-cast gives null when the statement's table is not a SqlTable.
                return table as SqlTable;
            }

            public override SqlStatement GetStatement()
            {
                Object statement = Statement;
                return (SqlStatement) statement;
            }

            public override SqlTable GetTargetTable()
            {
                Object table = Table;
                return table as SqlTable;
            }

            /// <summary>
            /// Searches once for the key column. After the first call that sets KeyColumn, later
            /// calls return it without searching again.
            /// </summary>
            public override SqlColumn GetColumn()
            {
                if (KeyColumn == null)
                {
                    SqlStatement statement = GetStatement();

                    SqlCollection<SqlTable> tables = null;
                    // A select gives all of its tables. Any other statement gives a one-item list
                    // holding its single table, so the loop below treats both cases the same way.
                    if (statement is SqlSelectStatement)
                    {
                        tables = ((SqlSelectStatement) statement).GetTables();
                    } else
                    {
                        tables = new SqlCollection<SqlTable>();
                        tables.Add(statement.GetTable());
                    }

                    var tableEnumerator = tables.GetEnumerator();
                    try
                    {
                        while (tableEnumerator.MoveNext())
                        {
                            SqlTable table = tableEnumerator.Current;
                            // The provider supplies the candidate check-column names for each
                            // table. They are tried in the order it returns them.
                            String[] timeCheckColumns = App.Messaging.ProviderHelper.GetReplicationCheckColumns((IDataConnection) Owner._dataConnection, table, Logger);
                            ColumnCollection columns = GetColumns2(table);
                            // Tables that have no cached columns are skipped.
                            if (columns == null)
                                continue;
                            foreach (String timeCheckColumn in timeCheckColumns)
                            {
                                if (columns.Exists(timeCheckColumn))
                                {
                                    bool isFlagged = false;
                                    try
                                    {
                                        // A missing or unreadable extra-info value counts as not
                                        // flagged. A read failure is logged and the search goes on
                                        // as if the column were unflagged.
                                        isFlagged = Utilities.GetValueAsBool(columns.GetExtraInfo(timeCheckColumn, JsonConstants.ExtraInfoKey), false);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (Logger != null)
                                        {
                                            Logger.Log(2, "SelectStatement.GetResultColumn: ", Utilities.GetExceptionMessage(ex));
                                        }
                                    }

                                    // A flagged column wins at once, even if the statement does
                                    // not select it.
                                    if (isFlagged)
                                    {
                                        try
                                        {
                                            String columnName = columns.GetColumnInfo(timeCheckColumn).GetColumnName();
                                            // The new column is qualified by its table only when
                                            // the statement has more than one table. With one
                                            // table the column is unqualified, and with tables A
                                            // and B a flag on B gives a column bound to B.
                                            KeyColumn = new SqlGeneralColumn(tables.Size() > 1 ? table : null, columnName);
                                        }
                                        catch (MIRORELException ex)
                                        {
                                            if (Logger != null)
                                            {
                                                Logger.Log(2, "No source column found for: ", Utilities.GetExceptionMessage(ex));
                                            }
                                        }

                                        // This break leaves only the loop over this table's check
                                        // columns. Later tables are still examined and can replace
                                        // KeyColumn.
                                        break;
                                    }
                                    else
                                    {
                                        // For an unflagged column, the statement is first asked to
                                        // resolve the column through the table's alias. A column
                                        // the statement resolves is used by its resolved name,
                                        // with no table.
                                        SqlColumn resolvedColumn = statement.GetResolvedColumn(table.GetAlias(), timeCheckColumn) as SqlColumn;

                                        if (resolvedColumn != null)
                                        {
                                            KeyColumn = new SqlGeneralColumn(resolvedColumn.GetColumnName());
                                            break;
                                        }

                                        // If the statement does not name the column but a wildcard
                                        // covers this table, the cached source column name is used
                                        // instead.
                                        if (MatchesTable(statement, table))
                                        {
                                            try
                                            {
                                                String columnName = columns.GetColumnInfo(timeCheckColumn).GetColumnName();

                                                KeyColumn = new SqlGeneralColumn(tables.Size() > 1 ? table : null, columnName);
                                            }
                                            catch (MIRORELException ex)
                                            {
                                                if (Logger != null)
                                                {
                                                    Logger.Log(2, "No source column found for: ", Utilities.GetExceptionMessage(ex));
                                                }
                                            }

                                            break;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    finally
                    {
                        if (tableEnumerator != null)
                        {
                            tableEnumerator.Dispose();
                        }
                    }

                    // When no table yields a key column, the step falls back to generalColumn.
                    if (KeyColumn == null)
                    {
                        KeyColumn = generalColumn;
                    }
                }

                return (SqlColumn) KeyColumn;
            }

            protected override ColumnCollection GetColumns2(SqlTable table)
            {
                // Cache keys are the table name passed through StringCleaner.ToLower, so the
                // lookup ignores the case of the name.
                var key = StringCleaner.ToLower(table.GetName(), 'ȹ', 'ȣ');
                // Returns null when the table has no cached columns; GetColumn then skips that
                // table.
                return ShellChannel.ContainsKeyOf(columnCache, (string) key, 270, 284) ? columnCache.Get((string) key) : null;
            }

            /// <summary>
            /// True when the statement selects a wildcard that covers the given table. Columns that
            /// are not wildcards are ignored.
            /// </summary>
            private bool MatchesTable(SqlStatement statement, SqlTable table)
            {
                SqlCollectionEnum<SqlColumn> columnEnumerator = statement.GetColumns().GetEnumerator();
                try
                {
                    while (columnEnumerator.MoveNext())
                    {
                        Object column = columnEnumerator.Current;
                        if (!(column is SqlWildcardColumn))
                            continue;

                        var columnTable = ((SqlColumn) column).GetTable();
                        // An unqualified wildcard covers every table, so it matches at once.
                        if (columnTable as SqlTable == null)
                            return true;

                        // The wildcard's table name is resolved through the statement, for example
                        // from an alias to the real table, and is then compared with the table's
                        // name without regard to case.
                        if (MelmeTro.core.Utilities.EqualIgnoreCase(((SqlTable) statement.GetResolvedTable(((SqlTable) columnTable).GetName())).GetName(), table.GetName()))
                        {
                            return true;
                        }
                    }
                }
                finally
                {
                    if (columnEnumerator != null)
                    {
                        columnEnumerator.Dispose();
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Carries one run's parser, its fixed start and end times, and the values the run updates
        /// as it goes: the last time, a count, a name, an error message and the next query.
        /// </summary>
        internal sealed class CacheContext
        {
            public readonly SqlParser Parser;
            public readonly MelmeTro.core.MIRORELDateTime StartTime;
            public readonly MelmeTro.core.MIRORELDateTime EndTime;
            public MelmeTro.core.MIRORELDateTime LastTime;
            public int Count;
            public string Name;
            public string ErrorMessage;
            public SqlParser NextQuery;
            public EvdeFen.Sql.QueryParameterCollection Parameters;
            public CacheContext(EvdeFen.Sql.SqlParser parser, MelmeTro.core.MIRORELDateTime startTime, MelmeTro.core.MIRORELDateTime endTime, EvdeFen.Sql.QueryParameterCollection parameters)
            {
                Parser = parser;
                StartTime = startTime;
                EndTime = endTime;
                LastTime = null;
                Count = 0;
                this.Name = null;
                Parameters = parameters;
            }

            /// <summary>
            /// Builds a new collection on each call, so the added time parameters never go into the
            /// stored Parameters. For example, two stored parameters with StartTime set and EndTime
            /// null give three parameters.
            /// </summary>
            public EvdeFen.Sql.QueryParameterCollection BuildParameters()
            {
                var result = new EvdeFen.Sql.QueryParameterCollection();
                // With no stored parameters, the result holds only the time parameters, or nothing
                // at all.
                if (Parameters != null)
                {
                    var parameterEnumerator = Parameters.GetEnumerator();
                    try
                    {
                        while (parameterEnumerator.MoveNext())
                        {
                            var parameter = parameterEnumerator.Current;
                            result.Add(parameter);
                        }
                    }
                    finally
                    {
                        if (parameterEnumerator != null)
                        {
                            parameterEnumerator.Dispose();
                        }
                    }

                }

                if (StartTime != null)
                {
                    result.Add(new EvdeFen.Sql.QueryParameter("_dp_start_time_", 6, StartTime));

                    // The end time is added only when there is also a start time. An end time
                    // alone adds nothing.
                    if (EndTime != null)
                    {
                        result.Add(new EvdeFen.Sql.QueryParameter("_dp_end_time_", 6, EndTime));
                    }
                }

                return result as EvdeFen.Sql.QueryParameterCollection;
            }
        }

        internal sealed partial class ResultWrapper
        {
            public MelmeTro.core.MIRORELDateTime Timestamp;
            public int Revision;
            public string Label;
            private EvdeFen.Sql.IResultSet resultSet;
            /// <summary>
            /// Keeps the given result set. Timestamp, Revision and Label stay at their defaults
            /// until a caller sets them.
            /// </summary>
            public ResultWrapper(EvdeFen.Sql.IResultSet results)
            {
                resultSet = results;
            }
        }
    }
}
