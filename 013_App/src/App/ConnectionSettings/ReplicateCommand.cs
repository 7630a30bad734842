/*
 * Copies rows from database tables, or from one SQL statement, into local cache tables, one source
 * at a time, and can step through a detected timestamp column in successive time windows. Setup
 * turns the parsed replicate statement into a list of ReplicateSource objects, resets each one to
 * load its column metadata, and then applies table and column exclusions. Execute locks each
 * source's cache table and calls Replicate. Replicate reads the source's saved status, builds a
 * cache query and an optional deleted-row query for each window, runs them through one shared
 * QueryRequest, and saves a status record after every window. TimeWindow holds the bounds that are
 * bound as @replparam1 and @replparam2, and ReplicateResultReader takes the counts and the last
 * record time from the single row each query returns.
 */
using System;
using EvdeFen.Sql;

namespace App.ConnectionSettings {

    /// <summary>
    /// The command lifecycle runs Initialize, which parses the options; Setup, which builds the
    /// sources, parses the dates, opens the connection and creates the status store; Execute, which
    /// replicates every source; Complete, which logs; and Release. Setup must follow Initialize,
    /// because it rethrows any captured init error and reads ReplicateOptions.
    /// </summary>
    internal sealed class ReplicateCommand : CommandBase {
        /// <summary>
        /// Holds the per-source state. Subclasses supply the select statement, cache table, source
        /// table, time column and metadata. Reset must run before Replicate, because subclasses
        /// build Columns, the statement and the cache table there.
        /// </summary>
        internal abstract class ReplicateSource {
            /// <summary>
            /// Used by FindSource to match this source against excluded table names and column
            /// qualifiers.
            /// </summary>
            public SqlTable Table;
            protected SqlTable SourceTable;
            protected SqlTable CacheTable;
            /// <summary>
            /// Source of the status key. The base constructor takes the owner's replicate
            /// statement, and TableReplicateSource replaces it with one statement per table, so
            /// each table keeps its own status record.
            /// </summary>
            protected SqlReplicateStatement ReplicateStatement;
            protected SqlCollection<SqlColumn> Columns;
            protected ReplicateCommand Owner;
            protected ILogger Logger;
            protected ReplicateOptions Options;
            /// <summary>
            /// Accumulates across all windows of one Replicate call and is read back through
            /// GetAffectedRows by Execute.
            /// </summary>
            protected int affectedRows;
            /// <summary>
            /// Set to zero by Reset and at the start of Replicate; Execute adds it to the command
            /// total.
            /// </summary>
            protected int deletedRows;
            /// <summary>
            /// A null value means no lookup has been done yet. The shared NoTimeColumn instance
            /// means a lookup found no usable column; it is compared by reference.
            /// </summary>
            protected SqlColumn TimeColumn;
            /// <summary>
            /// Filled on the first call to GetStatusKey and reused afterwards.
            /// </summary>
            private string statusKey;

            public abstract void ExcludeColumn(string s);

            public abstract SqlTable GetSourceTable();

            public abstract SqlStatement GetStatement();

            public abstract SqlTable GetCacheTable();

            public abstract SqlColumn GetTimeColumn();

            protected abstract TableDescriptor GetMetadata(SqlTable sqltable);

            /// <summary>
            /// Logger, Options and ReplicateStatement all come from the owner, so the owner must
            /// already be initialized. ReplicateOptions is still null before Initialize.
            /// </summary>
            protected ReplicateSource(ReplicateCommand owner, SqlTable sqltable) {
                Owner = owner;
                Table = sqltable;
                Logger = Owner.K.GetLogger();
                Options = Owner.ReplicateOptions;
                ReplicateStatement = owner.GetQuery().GetReplicate();
            }

            public int GetAffectedRows() {
                return affectedRows;
            }

            public int GetDeletedRows() {
                return deletedRows;
            }

            /// <summary>
            /// Clearing TimeColumn forces GetTimeColumn to search again against the metadata a
            /// subclass has just reloaded. Subclasses call this last, after rebuilding their own
            /// state.
            /// </summary>
            public virtual void Reset() {
                affectedRows = 0;
                deletedRows = 0;
                TimeColumn = null;
            }

            /// <summary>
            /// Returns the sum of the affected-row counts reported by every window. It returns 0
            /// without running anything when the cache tolerance says the last run is recent
            /// enough, or when the statement has no columns.
            /// </summary>
            public int Replicate(string runId, QueryParameterCollection queryparametercollection) {
                // Taken again for every window and saved as that window's run time in the status
                // record.
                var started = DateValue.Y();
                affectedRows = 0;
                deletedRows = 0;
                var key = GetStatusKey();
                var cacheTable = GetCacheTable();
                DateValue lastRunTime = null;
                DateValue lastModTime = null;
                // Saved status is read only when a store exists and neither option x nor option e
                // is set. Otherwise both times stay null, so ShouldReplicate proceeds and the
                // first window starts from the configured or minimum value.
                if (Owner.statusStore != null && !Options.x && !Options.e) {
                    Owner.statusStore.LoadStatus(key);
                    // Only the first status row returned for the key is used.
                    if (Owner.statusStore.MoveNext()) {
                        lastRunTime = Owner.statusStore.GetLastRunTime();
                        lastModTime = Owner.statusStore.GetLastModTime();
                    }
                }
                // Skips the whole source when ShouldReplicate says the last run is within
                // CacheTolerance; the cache table is left untouched.
                if (!Owner.ShouldReplicate(lastRunTime)) {
                    if (Logger != null)
                        Logger.Log(2, "", "LastModifiedTime, '" + ((lastModTime != null) ? lastRunTime.ToString() : "") + "' is within Cache Tolerance. Skipping Replicate command.");
                    return 0;
                }
                // The saved last-modified time becomes the exclusive start of the first window, so
                // the run resumes after the last completed window.
                var window = new TimeWindow(this, lastModTime);
                // One request is reused for every deleted and cache query of this source and is
                // released in the finally block.
                QueryRequest request = Owner.CreateQueryRequest();
                // A null query, which BuildCacheQuery returns when the statement has no columns,
                // skips the loop, and the method returns 0.
                ReplicateQuery query = BuildCacheQuery(window, queryparametercollection);
                var deletedQuery = BuildDeletedQuery(window);
                try {
                    while (query != null) {
                        // The deleted-row query for a window runs before that window's cache
                        // query. Its failures are swallowed when option bcu is set and otherwise
                        // abort the replication.
                        if (deletedQuery != null)
                            try {
                                PrepareDeletedRequest(request, runId, deletedQuery);
                                Owner.RunReplicateQuery(request, deletedQuery);
                            } catch (Exception e) {
                                if (!Options.bcu)
                                    throw e;
                            }
                        PrepareCacheRequest(request, runId, query);
                        // RunReplicateQuery returns the AFFECTED_ROWS value from the result row,
                        // which is 0 when that column is missing.
                        affectedRows += Owner.RunReplicateQuery(request, query);
                        // An error message that fails the bw check is raised as an exception, so
                        // the catch below saves an error status for this window.
                        if (!StringHelper.bw(query.ErrorMessage))
                            throw new Exception(query.ErrorMessage);
                        if (Owner.statusStore != null) {
                            // Saving after each window means an interrupted run can resume from
                            // the end of the last window that completed.
                            Owner.WriteStatus(cacheTable, key, affectedRows, query.AffectedRows, started, query.EndValue, query.LastRecordTime, query.ErrorMessage, TimeColumn);
                        }
                        // Advance returns false once a window has no end value, so an open-ended
                        // or non-interval window is always the last one.
                        if (!window.Advance())
                            break;
                        query = BuildCacheQuery(window, queryparametercollection);
                        deletedQuery = BuildDeletedQuery(window);
                        started = DateValue.Y();
                        // ANDing with -2 clears only the lowest bit of flags o and h (for example
                        // 5 becomes 4). PrepareCacheRequest sets that bit when there is no time
                        // column, so the next window's request starts without it.
                        request.avz.o &= -2;
                        request.avz.h &= -2;
                    }
                } catch (Exception exception) {
                    // The error is stored on the query for the window being processed, then saved
                    // with status "E" before the exception is rethrown.
                    query.ErrorMessage = StringHelper.vF(exception);
                    if (Owner.statusStore != null) {
                        Owner.WriteStatus(cacheTable, key, affectedRows, query.AffectedRows, started, query.EndValue, query.LastRecordTime, query.ErrorMessage, TimeColumn);
                    }
                    throw exception;
                } finally {
                    // Errors from Release are swallowed so that they cannot replace an exception
                    // already propagating from the loop.
                    try {
                        request.Release();
                    } catch (Exception) {
                    }
                }
                return affectedRows;
            }

            /// <summary>
            /// Drops the catalog and schema unless the driver configuration reports support for
            /// multiple catalogs or schemas. With neither supported, a table given as
            /// cat.dbo.Orders becomes plain Orders.
            /// </summary>
            protected SqlTable GetBaseTable(SqlTable sqltable) {
                string catalog = null;
                string schema = null;
                if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
                    catalog = sqltable.GetCatalog();
                if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
                    schema = sqltable.GetSchema();
                return new SqlTable(catalog, schema, sqltable.GetName());
            }

            /// <summary>
            /// The key is the SQL text built from ReplicateStatement with the SQLite build options.
            /// It is null when there is no replicate statement.
            /// </summary>
            private string GetStatusKey() {
                if (statusKey == null && ReplicateStatement != null) {
                    var sqlbuilder = SqlBuilder.CreateBuilder();
                    sqlbuilder.SetBuildOptions(RebuildOptions.SQLite);
                    sqlbuilder.SetStatement(ReplicateStatement);
                    statusKey = sqlbuilder.Build();
                }
                return statusKey;
            }

            /// <summary>
            /// Intervals are refused when option c is set, when there is no time column, or when
            /// the single table's name, compared in lower case, appears in
            /// IgnoreIntervalsOnInitialReplicate.
            /// </summary>
            private bool UseTimeIntervals() {
                if (Options.c)
                    return false;
                var sqlcolumn = GetTimeColumn();
                if (sqlcolumn == NoTimeColumn)
                    return false;
                var sqlstatement = GetStatement();
                // A select over more than one table has no single table name to check against the
                // ignore list, so it always uses intervals once it has a time column.
                if (sqlstatement is SqlSelectStatement && ((SqlSelectStatement) sqlstatement).GetTables().Size() > 1) {
                    return true;
                }
                var sqltable = sqlstatement.GetTable();
                var tableName = sqltable.GetName().ToLower();
                var array = DataAccessFactory.OptionBuilder.GetConfigAsStringArray(DbOptions.IgnoreIntervalsOnInitialReplicate);
                if (array != null) {
                    foreach (string ignored in array) {
                        if (ignored.ToLower().Equals(tableName)) {
                            return false;
                        }
                    }

                }
                return true;
            }

            /// <summary>
            /// Builds a cache statement that targets the cache table and wraps a clone of the
            /// source statement with the window criteria added. Cloning keeps the conditions from
            /// piling up on the source's own statement from one window to the next.
            /// </summary>
            private ReplicateQuery BuildCacheQuery(TimeWindow window, QueryParameterCollection queryparametercollection) {
                if (GetStatement().GetColumns().Size() == 0)
                    return null;
                var sqlcachestatement = new SqlCacheStatement(null);
                sqlcachestatement.SetTable(GetCacheTable());
                var selectStatement = GetStatement().Clone() as SqlStatement;
                var sqlcolumn = GetTimeColumn();
                if (sqlcolumn != NoTimeColumn) {
                    // Rejects a user WHERE clause that already refers to the time column, because
                    // the window conditions are placed on that column.
                    CheckCriteria(GetStatement().GetCriteria(), sqlcolumn.GetColumnName());
                    if (window.StartValue != null) {
                        // For a window (T1, T2] this adds time > @replparam1 and time <=
                        // @replparam2. The first window of a run with no saved status uses >=
                        // instead.
                        selectStatement.AddCondition(new SqlCriteria(sqlcolumn, window.StartComparison, new SqlValueExpression("@replparam1")));
                        // An end bound is only ever added together with a start bound, which
                        // matches how BuildParameters supplies the two parameters.
                        if (window.EndValue != null)
                            selectStatement.AddCondition(new SqlCriteria(sqlcolumn, window.EndComparison, new SqlValueExpression("@replparam2")));
                    }
                }
                sqlcachestatement.SetCacheStatement(selectStatement);
                var sqlbuilder = SqlBuilder.CreateBuilder();
                sqlbuilder.SetStatement(sqlcachestatement);
                // The statement is built to SQL text and parsed again, because the request and
                // ReplicateQuery take a SqlParser.
                var sqlparser = SqlParser.Parse(sqlbuilder.Build());
                // The caller's parameters are kept so that BuildParameters can merge them with the
                // window bounds.
                return new ReplicateQuery(sqlparser, window.StartValue, window.EndValue, queryparametercollection);
            }

            /// <summary>
            /// Returns null unless ReplicationSupportDeleted is enabled, none of options bcx, x or
            /// e is set, a time column exists, there is a single source table, and that table's
            /// SupportGetDeleted extra info passes the tr check.
            /// </summary>
            private ReplicateQuery BuildDeletedQuery(TimeWindow window) {
                if (!DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.ReplicationSupportDeleted, false))
                    return null;
                // Setup sets bcx when the cache statement asks to skip deleted rows.
                if (Options.bcx || Options.x || Options.e)
                    return null;
                var sqlcolumn = GetTimeColumn();
                if (sqlcolumn == NoTimeColumn)
                    return null;
                var sqltable = GetSourceTable();
                // StatementReplicateSource returns null here for a select that joins several
                // tables.
                if (sqltable == null)
                    return null;
                // GetTableInfo throws when neither lookup finds the table.
                var tableinfo = Owner.GetTableInfo(sqltable);
                if (tableinfo != null && !StringHelper.tr(tableinfo.GetExtraInfo("SupportGetDeleted"), true))
                    return null;
                var sqlgetdeletedstatement = new SqlGetDeletedStatement(null);
                sqlgetdeletedstatement.SetTable(sqltable);
                if (window.StartValue != null) {
                    // Uses the same window criteria and parameter names as the cache query, so
                    // both queries cover the same time range.
                    sqlgetdeletedstatement.SetCriteria(new SqlCriteria(sqlcolumn, window.StartComparison, new SqlValueExpression("@replparam1")));
                    if (window.EndValue != null)
                        sqlgetdeletedstatement.AddCondition(new SqlCriteria(sqlcolumn, window.EndComparison, new SqlValueExpression("@replparam2")));
                }
                var sqlcachestatement = new SqlCacheStatement(null);
                sqlcachestatement.SetTable(GetCacheTable());
                sqlcachestatement.SetCacheStatement(sqlgetdeletedstatement);
                var sqlparser = SqlParser.Parse(SqlBuilder.CreateBuilder().Build(sqlcachestatement));
                // The deleted-row query gets only the window parameters and none of the caller's
                // parameters.
                return new ReplicateQuery(sqlparser, window.StartValue, window.EndValue, null);
            }

            /// <summary>
            /// Reinitializes the shared request for this window's cache query, carrying the run id,
            /// the K context and the open data access.
            /// </summary>
            private void PrepareCacheRequest(QueryRequest request, string runId, ReplicateQuery query) {
                if (query == null)
                    return;
                request.k(Owner.K);
                request.S(query.CacheQuery);
                request.p(1);
                request.Initialize();
                request.n(Owner.K.Dv());
                request.E(Owner.dataAccess);
                request.avz.w = runId;
                // Flag d is true only for a window with an end bound, that is, one followed by
                // another window.
                request.avz.d = query.EndValue != null;
                var sqlcolumn = GetTimeColumn();
                // With no time column, the lowest bit of o is set, and the lowest bit of h or of X
                // is set depending on option e. Otherwise the request receives the time column's
                // name.
                if (sqlcolumn == NoTimeColumn) {
                    request.avz.o = request.avz.o | 1;
                    if (Owner.ReplicateOptions.e)
                        request.avz.h |= 1;
                    else
                        request.avz.X |= 1;
                } else {
                    request.avz.bcn = sqlcolumn.GetColumnName();
                }
                // Options x and e both set m to 4, whether or not a time column exists.
                if (Owner.ReplicateOptions.x || Owner.ReplicateOptions.e) {
                    request.avz.m = 4;
                }
            }

            /// <summary>
            /// Sets up the shared request the same way as PrepareCacheRequest, except that d is
            /// always true and none of the time-column flags are set.
            /// </summary>
            private void PrepareDeletedRequest(QueryRequest request, string runId, ReplicateQuery query) {
                if (query == null)
                    return;
                request.k(Owner.K);
                request.S(query.CacheQuery);
                request.p(1);
                request.Initialize();
                request.n(Owner.K.Dv());
                request.E(Owner.dataAccess);
                request.avz.w = runId;
                request.avz.d = true;
            }

            /// <summary>
            /// Walks the criteria tree: a SqlCondition on both sides, a NOT on its inner condition,
            /// and a SqlCriteria on its two operands. Any other expression type is not inspected.
            /// </summary>
            private void CheckCriteria(SqlExpression sqlexpression, string s) {
                if (sqlexpression == null)
                    return;
                if (sqlexpression is SqlCondition) {
                    var sqlcondition = (SqlCondition) sqlexpression;
                    CheckCriteria(sqlcondition.GetLeft(), s);
                    CheckCriteria(sqlcondition.GetRight(), s);
                } else if (sqlexpression is SqlConditionNot) {
                    var sqlconditionnot = (SqlConditionNot) sqlexpression;
                    CheckCriteria(sqlconditionnot.GetCondition(), s);
                } else if (sqlexpression is SqlCriteria) {
                    var sqlcriteria = (SqlCriteria) sqlexpression;
                    CheckCriteriaOperand(sqlcriteria.GetLeft(), s);
                    CheckCriteriaOperand(sqlcriteria.GetRight(), s);
                }
            }

            /// <summary>
            /// Throws a ReplicationException only when an operand is itself a SqlColumn whose name
            /// passes the tH check against the time column. A column wrapped in another expression
            /// is not caught.
            /// </summary>
            private void CheckCriteriaOperand(SqlExpression sqlexpression, string s) {
                if (sqlexpression != null && sqlexpression is SqlColumn && StringHelper.tH(((SqlColumn) sqlexpression).GetColumnName(), s))
                    throw LicenseExceptionFactory.r("ReplicationException",
                        "The column [{0}] is not allowed in the WHERE clause of a replication", new object[] {s});
            }

            /// <summary>
            /// The first window's start is inclusive when it comes from the start date or the
            /// minimum value, and exclusive when it is a saved last-modified time. Later starts are
            /// always exclusive and every end is inclusive. Starting at S with interval n, the
            /// windows run (S, S+n], (S+n, S+2n], and so on, until GetIntervalEnd returns null;
            /// that last window has only a start.
            /// </summary>
            private sealed class TimeWindow {
                private ReplicateSource source;
                public DateValue StartValue;
                public DateValue EndValue;
                public ComparisonType StartComparison;
                public ComparisonType EndComparison;

                public TimeWindow(ReplicateSource replicateSource, DateValue lastModTime) {
                    source = replicateSource;
                    StartComparison = ComparisonType.BIGGER;
                    EndComparison = ComparisonType.SMALLER_EQUAL;
                    // Without intervals both bounds stay null, so the query has no time criteria
                    // and only one pass runs.
                    if (replicateSource.UseTimeIntervals()) {
                        StartValue = lastModTime;
                        if (StartValue == null) {
                            StartComparison = ComparisonType.BIGGER_EQUAL;
                            // When there is no saved time, the ReplicateStartDate option is used
                            // next, and it is used only if a time column exists.
                            StartValue = replicateSource.Owner.GetReplicateStartDate(replicateSource);
                        }
                        if (StartValue == null)
                            StartValue = replicateSource.Owner.GetInitialStartValue(replicateSource);
                        if (StartValue != null)
                            EndValue = replicateSource.Owner.GetIntervalEnd(StartValue, replicateSource.Options.w());
                    }
                }

                /// <summary>
                /// Moves the previous end to the new exclusive start and computes the next end.
                /// Returns false when the current window was already open-ended.
                /// </summary>
                public bool Advance() {
                    if (EndValue == null) {
                        return false;
                    }
                    StartValue = EndValue;
                    if (StartValue != null) {
                        StartComparison = ComparisonType.BIGGER;
                        EndValue = source.Owner.GetIntervalEnd(StartValue, source.Options.w());
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Replicates one named table or view. Its own SqlReplicateStatement gives it a status key
        /// separate from the other tables in a replicate-all run.
        /// </summary>
        internal sealed class TableReplicateSource : ReplicateSource {
            private TableDescriptor metadata;
            private SqlSelectStatement selectStatement;

            public TableReplicateSource(ReplicateCommand owner, SqlTable sqltable) : base(owner, sqltable) {
                ReplicateStatement = new SqlReplicateStatement(null);
                ReplicateStatement.SetTable(sqltable);
            }

            /// <summary>
            /// Loads the table descriptor and selects every column of the base table except those
            /// whose IsPseudoColumn extra info passes the tr check. Columns must exist before
            /// ExcludeColumn is called, which is why CreateSources resets every source before
            /// applying exclusions.
            /// </summary>
            public override void Reset() {
                metadata = Owner.GetTableDescriptor(Table);
                SourceTable = GetBaseTable(Table);
                Columns = new SqlCollection<SqlColumn>();
                var columnInfos = metadata.E();
                foreach (var columnInfo in columnInfos) {
                    var isPseudoColumn = StringHelper.tr(columnInfo.GetExtraInfo("IsPseudoColumn"), false);
                    if (!isPseudoColumn) {
                        Columns.Add(new SqlGeneralColumn(GetBaseTable(Table), columnInfo.GetColumnName()));
                    }
                }
                selectStatement = new SqlSelectStatement(null);
                selectStatement.SetTable(SourceTable);
                selectStatement.SetColumns(Columns);
                // The cache table is named by the bare table name only, so tables with the same
                // name in different schemas map to the same cache table.
                CacheTable = new SqlTable(Table.GetName());
                base.Reset();
            }

            /// <summary>
            /// Removes the first column that FindColumn matches; a name that matches nothing is
            /// ignored.
            /// </summary>
            public override void ExcludeColumn(string s) {
                var sqlcolumn = FindColumn(s);
                if (sqlcolumn != null) {
                    Columns.Remove(sqlcolumn);
                }
            }

            public override SqlTable GetSourceTable() {
                return SourceTable;
            }
 
            public override SqlStatement GetStatement() {
                return selectStatement;
            }

            public override SqlTable GetCacheTable() {
                return CacheTable;
            }

            /// <summary>
            /// Takes the candidate names from SqlHelper.m in order and keeps the first one the
            /// descriptor's B check accepts. NoTimeColumn is stored when none qualifies. The result
            /// is cached until the next Reset.
            /// </summary>
            public override SqlColumn GetTimeColumn() {
                if (TimeColumn == null) {
                    var candidates = SqlHelper.m(Owner.K, Table, Owner.logger);
                    // This subclass returns its single descriptor and ignores the argument.
                    var descriptor = GetMetadata(null);
                    foreach (var candidate in candidates) {
                        if (descriptor.B(candidate)) {
                            TimeColumn = new SqlGeneralColumn(candidate);
                            break;
                        }
                    }

                    if (TimeColumn == null)
                        TimeColumn = NoTimeColumn;
                }
                return TimeColumn;
            }

            protected override TableDescriptor GetMetadata(SqlTable sqltable) {
                return metadata;
            }

            /// <summary>
            /// Returns the first column whose name passes the tH check against the given name, or
            /// null.
            /// </summary>
            private SqlColumn FindColumn(string s) {
                foreach (var column in Columns) {
                    if (!StringHelper.tH(s, column.GetColumnName()))
                        continue;
                    return column;
                }

                return null;
            }
        }

        internal sealed class StatementReplicateSource : ReplicateSource {
            private SqlStatement statement;
            private KeyValueMap<string, TableDescriptor> tableMetadata;

            public StatementReplicateSource(ReplicateCommand owner, string s, SqlStatement sqlstatement) : base(owner,
                new SqlTable(s)) {
                statement = sqlstatement;
            }

            /// <summary>
            /// Loads a descriptor for every source table of the statement and clones its column
            /// list. The statement itself is used unchanged by GetStatement.
            /// </summary>
            public override void Reset() {
                tableMetadata = Owner.GetTableDescriptors(statement);
                Columns = new SqlCollection<SqlColumn>();

                foreach (var column in statement.GetColumns()) {
                    Columns.Add((SqlColumn) column.Clone());
                }

                CacheTable = Owner.I();
                base.Reset();
            }

            /// <summary>
            /// Left empty, so column exclusions have no effect on a statement source.
            /// </summary>
            public override void ExcludeColumn(string s) {
            }

            /// <summary>
            /// Returns null for a select over more than one table, which also turns off the
            /// deleted-row query.
            /// </summary>
            public override SqlTable GetSourceTable() {
                if (statement is SqlSelectStatement) {
                    var sqlcollection = ((SqlSelectStatement) statement).GetTables();
                    if (sqlcollection.Size() > 1)
                        return null;
                }
                return statement.GetTable();
            }

            public override SqlStatement GetStatement() {
                return statement;
            }

            public override SqlTable GetCacheTable() {
                return CacheTable;
            }

            /// <summary>
            /// For each table in turn, stops at the first candidate the descriptor accepts and
            /// derives a column from it. Because the outer loop continues, a later table that
            /// yields a column replaces an earlier one.
            /// </summary>
            public override SqlColumn GetTimeColumn() {
                if (TimeColumn == null) {
                    SqlCollection<SqlTable> sqlcollection;
                    var sqlstatement = GetStatement();
                    if (sqlstatement is SqlSelectStatement) {
                        sqlcollection = ((SqlSelectStatement) sqlstatement).GetTables();
                    } else {
                        sqlcollection = new SqlCollection<SqlTable>();
                        sqlcollection.Add(sqlstatement.GetTable());
                    }
                    foreach (var table in sqlcollection) {
                        var candidates = SqlHelper.m(Owner.K, table, Logger);
                        var descriptor = GetMetadata(table);
                        foreach (var s in candidates) {
                            if (!descriptor.B(s)) continue;
                            var flag = false;
                            try {
                                // An error while reading the IsPseudoColumn info is logged and the
                                // candidate is handled as a non-pseudo column.
                                flag = StringHelper.tr(descriptor.RM(s, "IsPseudoColumn"),
                                    false);
                            } catch (Exception exception) {
                                if (Logger != null)
                                    Logger.Log(2, "", StringHelper.vF(exception));
                            }
                            if (flag) {
                                try {
                                    var s1 = descriptor.u(s);
                                    // The table qualifier is added only when the statement has
                                    // several tables; with one table the column stays unqualified.
                                    TimeColumn = new SqlGeneralColumn(sqlcollection.Size() > 1 ? table : null, s1);
                                } catch (ApiException ex) {
                                    if (Logger != null)
                                        Logger.Log(2, "", StringHelper.vF(ex));
                                }
                            } else {
                                // A non-pseudo candidate must appear in the statement's select
                                // list, resolved through the table alias. Failing that, the
                                // statement must select all columns of that table.
                                var resolvedcolumn = sqlstatement.GetResolvedColumn(table.GetAlias(), s);
                                if (resolvedcolumn != null) {
                                    TimeColumn = (SqlColumn) resolvedcolumn.Clone();
                                } else if (SelectsAllColumnsOf(sqlstatement, table)) {
                                    try {
                                        var s1 = descriptor.u(s);
                                        TimeColumn = new SqlGeneralColumn(sqlcollection.Size() > 1 ? table : null, s1);
                                    } catch (ApiException ex) {
                                        if (Logger != null)
                                            Logger.Log(2, "", StringHelper.vF(ex));
                                    }
                                }
                            }
                            // Only the first accepted candidate of each table is tried, even if no
                            // column could be derived from it.
                            break;
                        }
                    }
                    if (TimeColumn == null)
                        TimeColumn = NoTimeColumn;
                }
                return TimeColumn;
            }

            protected override TableDescriptor GetMetadata(SqlTable sqltable) {
                // The key is the lower-case valid name, matching the keys used by
                // GetTableDescriptors.
                var s = sqltable.GetValidName().ToLower();
                // Returns null for a table that GetTableDescriptors did not load.
                if (tableMetadata.ContainsKey(s)) {
                    return tableMetadata.j(s);
                }
                return null;
            }

            /// <summary>
            /// True for an unqualified wildcard column, or for a qualified one whose resolved table
            /// name passes the tH check against the given table's name.
            /// </summary>
            private bool SelectsAllColumnsOf(SqlStatement sqlstatement, SqlTable sqltable) {
                foreach (var sqlcolumn in sqlstatement.GetColumns()) {
                    if (!(sqlcolumn is SqlWildcardColumn))
                        continue;
                    var sqltable1 = sqlcolumn.GetTable();
                    if (sqltable1 == null)
                        return true;
                    var sqltable2 = sqlstatement.GetResolvedTable(sqltable1.GetName());
                    if (StringHelper.tH(sqltable2.GetName(), sqltable.GetName()))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// One window's cache or deleted-row query. RunReplicateQuery fills the last record time,
        /// affected rows and error message from the result row.
        /// </summary>
        internal sealed class ReplicateQuery {
            public readonly SqlParser CacheQuery;
            public readonly DateValue StartValue;
            public readonly DateValue EndValue;
            public DateValue LastRecordTime;
            public int AffectedRows;
            public string ErrorMessage;
            public QueryParameterCollection Parameters;

            public ReplicateQuery(SqlParser sqlparser, DateValue startValue, DateValue endValue, QueryParameterCollection queryparametercollection) {
                CacheQuery = sqlparser;
                StartValue = startValue;
                EndValue = endValue;
                LastRecordTime = null;
                AffectedRows = 0;
                ErrorMessage = null;
                Parameters = queryparametercollection;
            }

            /// <summary>
            /// Copies the caller's parameters and then adds replparam1 for the start and replparam2
            /// for the end. replparam2 is added only with replparam1, mirroring the criteria built
            /// in BuildCacheQuery.
            /// </summary>
            public QueryParameterCollection BuildParameters() {
                var queryparametercollection = new QueryParameterCollection();
                if (Parameters != null) {
                    foreach (var queryparameter in Parameters)
                        queryparametercollection.Add(queryparameter);
                }
                if (StartValue != null) {
                    queryparametercollection.Add(new QueryParameter("replparam1", 6, StartValue));
                    if (EndValue != null)
                        queryparametercollection.Add(new QueryParameter("replparam2", 6, EndValue));
                }
                return queryparametercollection;
            }
        }

        /// <summary>
        /// Reads only the first row of the result. Columns are found by name, so a missing column
        /// leaves its field at null or 0.
        /// </summary>
        internal sealed class ReplicateResultReader {
            public DateValue LastRecordTime;
            public int AffectedRows;
            public string ErrorMessage;
            private IResultSet resultSet;

            public ReplicateResultReader(IResultSet iresultset) {
                resultSet = iresultset;
            }

            public void Read() {
                if (resultSet.Next()) {
                    var metadata = new TableDescriptor(resultSet.GetMetadata());
                    // An index of -1 or less is treated as the column being absent.
                    int i = metadata.u("LAST_RECORD_MAX_TIME", null);
                    if (i > -1) {
                        var obj = resultSet.GetValue(i, 6);
                        if (obj != null)
                            LastRecordTime = (DateValue) obj;
                    }
                    i = metadata.u("AFFECTED_ROWS", null);
                    if (i > -1)
                    {
                        var obj = resultSet.GetValue(i, 11);
                        if (obj != null)
                            AffectedRows = (int)obj;
                    }
                    i = metadata.u("LAST_ERROR_MESSAGE", null);
                    // Unlike the two values above, the error message is assigned without a null
                    // check, so a null value clears the field.
                    if (i > -1)
                        ErrorMessage = (string) resultSet.GetValue(i, 16);
                }
            }
        }

        /// <summary>
        /// Shared sentinel for "no time column", compared by reference throughout.
        /// </summary>
        private static SqlGeneralColumn NoTimeColumn = new SqlGeneralColumn(null);
        public static string StatusDbFileName = "evdefen_sync_status.db";
        private ILogger logger;
        private ReplicateSource[] sources;
        private DateValue startDate;
        private DateValue endDate;
        /// <summary>
        /// Sums of the per-source counts, reset at the start of Execute and logged by Complete.
        /// </summary>
        private int totalAffected;
        private int totalDeleted;
        /// <summary>
        /// Stays null when option bct is set; with no store, no status is loaded or saved and every
        /// run starts from the initial start value.
        /// </summary>
        private SyncStatusStore statusStore;
        private IDataAccess dataAccess;
        /// <summary>
        /// Filled by Initialize and thrown by Setup, so an option-parsing error surfaces when the
        /// command is set up.
        /// </summary>
        private Exception initError;
        public ReplicateOptions ReplicateOptions;
        /// <summary>
        /// A value of 0, set by Initialize, turns off the tolerance check in ShouldReplicate.
        /// </summary>
        public int CacheTolerance;

        /// <summary>
        /// A failure while parsing the options is captured instead of thrown; ReplicateOptions then
        /// stays unset.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            try {
                ReplicateOptions = ReplicateOptions.X(K.m(false));
                CacheTolerance = 0;
            } catch (Exception exception) {
                initError = exception;
            }
        }

        protected internal override void Prepare() {
        }

        /// <summary>
        /// Source creation comes before the date parsing and the connection, and it already queries
        /// table metadata through K.
        /// </summary>
        protected internal override void Setup() {
            if (initError != null)
                throw initError;
            logger = K.GetLogger();
            sources = CreateSources(s.GetReplicate());
            startDate = null;
            // A start date that fails to parse stops setup with both messages joined, and the
            // parse error is kept as the inner exception.
            if (!StringHelper.bw(ReplicateOptions.bcv)) {
                try {
                    startDate = DateValue.c(ReplicateOptions.bcv);
                } catch (Exception exception) {
                    var s1 = LicenseExceptionFactory.X("Failed to parse ReplicateStartDate.", new object[0]);
                    var detail = LicenseExceptionFactory.X("Error parsing date value [{0}].", new object[] { ReplicateOptions.bcv });
                    throw new Exception(s1 + detail, exception);
                }
            }
            if (!StringHelper.bw(ReplicateOptions.s)) {
                try {
                    endDate = DateValue.c(ReplicateOptions.s);
                } catch (Exception exception) {
                    var s1 = LicenseExceptionFactory.X("Failed to parse ReplicateEndDate.", new object[0]);
                    var detail = LicenseExceptionFactory.X("Error parsing date value [{0}].", new object[] { ReplicateOptions.s });
                    throw new Exception(s1 + detail, exception);
                }
            }
            // When no end date is given, it defaults to DateValue.Y(). GetIntervalEnd uses it to
            // stop creating window ends.
            if (endDate == null) {
                endDate = DateValue.Y();

            }
            // Setting bcx here turns off every deleted-row query for the run.
            if (s.GetCache().IsSkipDeleted()) {
                ReplicateOptions.bcx = true;
            }
            dataAccess = OpenConnection();
            if (!ReplicateOptions.bct) {
                statusStore = SyncStatusStore.Create(K, ReplicateOptions);
            }
        }

        protected internal override void LogExecuting() {
            base.LogExecuting();
            if (logger != null)
                logger.Log(2, "", TextFormat.u("Executing query: [{0}].",
                    new object[] {
                        s.GetOriginal()
                    }));
        }

        /// <summary>
        /// Registers a run id with CancelToken, replicates each source while holding a lock on its
        /// cache table, and returns the total affected count. The run id is passed to CancelToken.X
        /// again in the outer finally, whether the run succeeds or fails.
        /// </summary>
        protected internal override IResultSet Execute() {
            string runId = null;
            totalAffected = 0;
            totalDeleted = 0;
            try {
                try {
                    runId = CancelToken.X(this, DateValue.Y());
                    CancelToken.u(runId, true);
                    foreach (var source in sources) {
                        SyncDbCommand cacheLock = null;
                        try {
                            cacheLock = LockCacheTable(source.GetCacheTable());
                            source.Replicate(runId, GetCommandParameters());
                        } catch (LockedTableException) {
                            if (logger != null)
                                logger.Log(4, "Warning ", TextFormat.u("The [{0}] cache table is locked.",
                                    new object[] {
                                        source.GetCacheTable().GetName()
                                    }));
                            continue;
                        } catch (Exception exception) {
                            if (logger != null)
                                logger.Log(1, "", TextFormat.u("Cache failed: {0}",
                                    new object[] {
                                        StringHelper.vF(exception)
                                    }));
                            // With option V set and more than one source, a failed source is
                            // logged and skipped; otherwise the first failure stops the whole run.
                            if (ReplicateOptions.V && sources.Length > 1)
                                continue;
                            throw exception;
                        } finally {
                            // If LockCacheTable threw, cacheLock is still null, and
                            // UnlockCacheTable ignores null.
                            UnlockCacheTable(cacheLock);
                        }
                        totalAffected += source.GetAffectedRows();
                        totalDeleted += source.GetDeletedRows();
                    }
                    return new AffectedResultSet(totalAffected);
                } catch (Exception exception) {
                    if (logger != null)
                        logger.Log(0, "", "Replication Failed. Error: " + ErrorMessage.X(exception));
                    throw exception;
                }
            } finally {
                CancelToken.X(runId);
            }
        }

        /// <summary>
        /// Logs the deleted and affected totals gathered by Execute and passes the result set
        /// through unchanged.
        /// </summary>
        protected internal override IResultSet Complete(IResultSet iresultset) {
            if (logger != null) {
                var message = TextFormat.u("Executed query: [{0}].  Success: {1} rows deleted {2}  rows inserted/updated ({3} ms).",
                    new object[] {
                        s.GetOriginal(),
                        totalDeleted,
                        totalAffected,
                        Clock.f() - x
                    });
                logger.Log(1, "", message);
            }
            return iresultset;
        }

        /// <summary>
        /// Disconnects only an access whose options allow multiple connections, which is the kind
        /// OpenConnection connects itself.
        /// </summary>
        public override void Release() {
            if (dataAccess != null && dataAccess.GetDbOption().AllowMultipleConnections) {
                dataAccess.Disconnect();
                dataAccess = null;
            }
            base.Release();
        }

        /// <summary>
        /// Calls K.r(true), keeps and connects that access when it allows multiple connections, and
        /// otherwise uses K.r(false) without connecting. The result is cached until Release.
        /// </summary>
        public IDataAccess OpenConnection() {
            if (dataAccess == null) {
                var access = K.r(true);
                if (access.GetDbOption().AllowMultipleConnections) {
                    dataAccess = access;
                    dataAccess.Connect();
                } else {
                    dataAccess = K.r(false);
                }
            }
            return dataAccess;
        }

        protected internal IResultSet Query(QueryRequest request, QueryParameterCollection queryparametercollection) {
            var iresultset = request.oi(queryparametercollection);
            return iresultset;
        }

        /// <summary>
        /// On success the status is "S", and the last-modified time is the window end if there is
        /// one, otherwise the last record time, otherwise the start time. On error the status is
        /// "E" with the error text and no last-modified time.
        /// </summary>
        private void WriteStatus(SqlTable sqltable, string key, int affected, int queryAffected, DateValue started, DateValue endValue, DateValue lastRecordTime, string error, SqlColumn sqlcolumn) {
            DateValue lastModTime = null;
            string result;
            string message;
            if (StringHelper.bw(error)) {
                result = "S";
                message = "Records affected: " + affected;
                if (endValue != null)
                    lastModTime = endValue;
                if (lastModTime == null && lastRecordTime != null)
                    lastModTime = lastRecordTime;
                // For a source with no time column, a window that reported, say, 5 affected rows
                // and no last record time saves its own start time as the last-modified time.
                if (lastModTime == null && sqlcolumn == NoTimeColumn && queryAffected > 0)
                    lastModTime = started;
            } else {
                result = "E";
                message = error;
            }
            statusStore.SaveStatus(key, lastModTime, started, result, message, affected, "");
        }

        /// <summary>
        /// Builds the source list in one of four ways: every entry from K.I and K.B, the explicitly
        /// included tables, one statement source, or the statement's single table. Every source is
        /// reset next, and only then are table and column exclusions applied.
        /// </summary>
        private ReplicateSource[] CreateSources(SqlReplicateStatement sqlreplicatestatement) {
            var sourceList = new ItemList<ReplicateSource>();
            if (sqlreplicatestatement.IsReplicateAllQuery()) {
                var tables = K.I(null, null, null);
                using (var enumeration = tables.f().S()) {
                    while (enumeration.MoveNext()) {
                        var tableinfo = enumeration.Current;
                        var sqltable = new SqlTable(tableinfo.GetCatalogName(), tableinfo.GetSchemaName(), tableinfo.GetTableName());
                        sourceList.Add(new TableReplicateSource(this, sqltable));
                    }
                }
                tables = K.B(null, null, null);
                using (var enumeration = tables.f().S()) {
                    while (enumeration.MoveNext()) {
                        var tableinfo = enumeration.Current;
                        var sqltable = new SqlTable(tableinfo.GetCatalogName(), tableinfo.GetSchemaName(), tableinfo.GetTableName());
                        sourceList.Add(new TableReplicateSource(this, sqltable));
                    }
                }
                // Each ReplicationSkipTables entry is tokenized into catalog, schema and name
                // parts before being excluded from the replicate-all list.
                var skipTables = DataAccessFactory.OptionBuilder.GetConfigAsStringArray(DbOptions.ReplicationSkipTables);
                if (skipTables != null && skipTables.Length > 0) {
                    foreach (var s in skipTables) {
                        var parts = NameTokenizer.k(new SqlTokenizer(s));
                        ExcludeTable(sourceList, new SqlTable(parts[0], parts[1], parts[2]));
                    }
                }
            } else if (sqlreplicatestatement.GetIncludedTables().Size() > 0) {
                foreach (var sqltable in sqlreplicatestatement.GetIncludedTables())
                    sourceList.Add(new TableReplicateSource(this, sqltable));

            } else if (sqlreplicatestatement.GetCacheStatement() != null) {
                sourceList.Add(new StatementReplicateSource(this, sqlreplicatestatement.GetTableName(), sqlreplicatestatement.GetCacheStatement()));

            } else if (sqlreplicatestatement.GetCacheStatement() == null) {
                sourceList.Add(new TableReplicateSource(this, sqlreplicatestatement.GetTable()));
            }

            // Reset runs before the exclusions because ExcludeColumn works on the Columns built by
            // Reset. Metadata is therefore loaded even for tables that are excluded afterwards.
            using (var enumeration = sourceList.S()) {
                while (enumeration.MoveNext())
                    enumeration.Current.Reset();
            }

            if (sqlreplicatestatement.GetExcludedTables().Size() > 0) {
                foreach (var sqltable in sqlreplicatestatement.GetExcludedTables())
                    ExcludeTable(sourceList, sqltable);

            }
            if (sqlreplicatestatement.GetExcludedColumns().Size() > 0) {
                foreach (var sqlcolumn in sqlreplicatestatement.GetExcludedColumns()) {
                    var sqltable = sqlcolumn.GetTable();
                    // An excluded column must name its table. A table name that matches no source
                    // is silently ignored.
                    if (sqltable != null && !StringHelper.bw(sqltable.GetName())) {
                        var source = FindSource(sourceList, sqltable);
                        if (source != null)
                            source.ExcludeColumn(sqlcolumn.GetColumnName());
                    } else {
                        throw LicenseExceptionFactory.r("ReplicateStatement",
                            "The column '{0}' in the include expression must contain a table name, such as Table1.Column1",
                            new object[] {sqlcolumn.GetColumnName()});
                    }
                }

            }
            return sourceList.f();
        }

        private TableDescriptor GetTableDescriptor(SqlTable sqltable) {
            var descriptor = K.H(sqltable.GetCatalog(), sqltable.GetSchema(), sqltable.GetName(), true);
            return descriptor;
        }

        /// <summary>
        /// Keys each descriptor by the lower-case valid name of its source table, which is the
        /// lookup GetMetadata performs.
        /// </summary>
        private KeyValueMap<string, TableDescriptor> GetTableDescriptors(SqlStatement sqlstatement)
        {
            var dictionary = new KeyValueMap<string, TableDescriptor>();
            foreach (var sqltable in SqlUtilities.GetSourceTables(sqlstatement))
                dictionary.p(sqltable.GetValidName().ToLower(),
                    K.H(sqltable.GetCatalog(), sqltable.GetSchema(), sqltable.GetName(), true));

            return dictionary;
        }

        /// <summary>
        /// Looks the table up through K.I first and then through K.B, and returns the first entry
        /// found. Throws when neither lookup finds it.
        /// </summary>
        private TableInfo GetTableInfo(SqlTable sqltable) {
            var tables = K.I(sqltable.GetCatalog(), sqltable.GetSchema(), sqltable.GetName());
            if (tables != null && tables.I() > 0)
                return tables.E(0);
            var views = K.B(sqltable.GetCatalog(), sqltable.GetSchema(), sqltable.GetName());
            if (views != null && views.I() > 0)
                return views.E(0);
            throw LicenseExceptionFactory.r("ListTables", "A table could not be found that matches {0}.",
                new object[] {sqltable.GetFullName()});
        }

        /// <summary>
        /// Removes only the first matching source and logs a warning when nothing matches.
        /// </summary>
        private void ExcludeTable(ItemList<ReplicateSource> sourceList, SqlTable sqltable) {
            var source = FindSource(sourceList, sqltable);
            if (source != null) {
                sourceList.Remove(source);
                if (logger != null)
                    logger.Log(4, "", "Exclude the table '" + sqltable.GetFullName('[', ']') + "'");
                return;
            }
            if (logger != null)
                logger.Log(2, "Warning", "Unable to exclude the table '" + sqltable.GetFullName('[', ']') +
                                    "'. No such table included in the current Replication.");
        }


        /// <summary>
        /// Returns null when there is no time column. Otherwise tries the configured min-date
        /// query, then the configured min function, then ReplicationStartDate, and stops at the
        /// first non-null value.
        /// </summary>
        private DateValue GetInitialStartValue(ReplicateSource source) {
            var sqlcolumn = source.GetTimeColumn();
            if (sqlcolumn == NoTimeColumn)
                return null;
            var value = GetMinValueByQuery(source, sqlcolumn);
            if (value == null)
                value = GetMinValueByFunction(source, sqlcolumn);
            if (value == null)
                value = GetConfiguredStartDate();
            return value;
        }

        /// <summary>
        /// A ReplicationStartDate that fails to parse is logged and gives null, so replication
        /// begins without a lower bound.
        /// </summary>
        private DateValue GetConfiguredStartDate() {
            var s = DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.ReplicationStartDate, null);
            if (StringHelper.bw(s))
                return null;
            DateValue value = null;
            try {
                value = DateValue.c(s);
            } catch (Exception exception) {
                if (logger != null)
                    logger.Log(2, "", StringHelper.vF(exception));
            }
            return value;
        }

        /// <summary>
        /// Selects the configured ReplicationMinFunction applied to the time column's name from the
        /// statement's table and reads the first value. Any error is logged and gives null, and the
        /// result set and query are closed either way.
        /// </summary>
        private DateValue GetMinValueByFunction(ReplicateSource source, SqlColumn sqlcolumn) {
            var s = DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.ReplicationMinFunction, null);
            if (StringHelper.bw(s))
                return null;
            CacheQuery cacheQuery = null;
            IResultSet iresultset = null;
            DateValue value = null;
            try {
                var sqlcollection = new SqlCollection<SqlExpression>();
                sqlcollection.Add(new SqlGeneralColumn(sqlcolumn.GetColumnName()));
                var sqlcollection1 = new SqlCollection<SqlColumn>();
                sqlcollection1.Add(new SqlFormulaColumn(s, "Min", sqlcollection));
                var sqlselectstatement = new SqlSelectStatement(null);
                sqlselectstatement.SetTable(source.GetStatement().GetTable());
                sqlselectstatement.SetColumns(sqlcollection1);
                var sqlbuilder = SqlBuilder.CreateBuilder();
                sqlbuilder.SetStatement(sqlselectstatement);
                cacheQuery = new CacheQuery();
                cacheQuery.k(K);
                cacheQuery.S(SqlParser.Parse(sqlbuilder.Build()));
                cacheQuery.p(1);
                cacheQuery.Initialize();
                iresultset = ExecuteCacheQuery(cacheQuery);
                if (iresultset.Next())
                    value = (DateValue) iresultset.GetValue(0, 6);
            } catch (Exception exception) {
                if (logger != null)
                    logger.Log(2, "", StringHelper.vF(exception));
            } finally {
                if (iresultset != null) {
                    try {
                        iresultset.Close();
                    } catch (Exception) {
                    }
                }
                if (cacheQuery != null) {
                    try {
                        cacheQuery.Release();
                    } catch (Exception) {
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// The ReplicationMinDateQuery template is filled through StringHelper.xs with values for
        /// the keys table and time_check_column. The built query is then run, and its first value
        /// is read. Errors are logged and give null.
        /// </summary>
        private DateValue GetMinValueByQuery(ReplicateSource source, SqlColumn sqlcolumn) {
            var s = DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.ReplicationMinDateQuery, null);
            if (StringHelper.bw(s))
                return null;
            CacheQuery cacheQuery = null;
            IResultSet iresultset = null;
            DateValue value = null;
            try {
                var sqlbuilder = SqlBuilder.CreateBuilder();
                var sqlcollection = new SqlCollection<SqlColumn>();
                sqlcollection.Add(sqlcolumn);
                var values = new NodeSelectorOptions();
                values.H("table", sqlbuilder.BuildTable(source.GetSourceTable()));
                values.H("time_check_column", sqlbuilder.BuildColumns(sqlcollection));
                s = StringHelper.xs(s, values);
                var sqlparser = SqlParser.Parse(s);
                cacheQuery = new CacheQuery();
                cacheQuery.k(K);
                cacheQuery.S(sqlparser);
                cacheQuery.p(1);
                cacheQuery.Initialize();
                iresultset = ExecuteCacheQuery(cacheQuery);
                if (iresultset.Next())
                    value = (DateValue) iresultset.GetValue(0, 6);
            } catch (Exception exception) {
                if (logger != null)
                    logger.Log(2, "", StringHelper.vF(exception));
            } finally {
                if (iresultset != null) {
                    try {
                        iresultset.Close();
                    } catch (Exception) {
                    }
                }
                if (cacheQuery != null) {
                    try {
                        cacheQuery.Release();
                    } catch (Exception) {
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Returns false only when a positive tolerance is set, neither option x nor e is set, a
        /// last run time exists, and the elapsed value is below the tolerance. With a tolerance of
        /// 600 and an elapsed value of 120, the source is skipped. An error while computing the
        /// difference means the replication runs.
        /// </summary>
        private bool ShouldReplicate(DateValue lastRunTime) {
            if (CacheTolerance == 0)
                return true;
            if (ReplicateOptions.x || ReplicateOptions.e)
                return true;
            if (lastRunTime == null)
                return true;
            try {
                var elapsed = DateValue.Y().u(lastRunTime, 3);
                if (elapsed < CacheTolerance)
                    return false;
            } catch (Exception) {
            }
            return true;
        }

        /// <summary>
        /// The parsed ReplicateStartDate applies only to sources that have a time column.
        /// </summary>
        private DateValue GetReplicateStartDate(ReplicateSource source) {
            var sqlcolumn = source.GetTimeColumn();
            if (sqlcolumn == NoTimeColumn) {
                return null;
            }
            return startDate;
        }

        /// <summary>
        /// Copies the start, applies k with the interval, and returns the result only when its Ui
        /// comparison with endDate is negative. An interval of 0 or less, or a null start, also
        /// gives null, which makes the window open-ended.
        /// </summary>
        private DateValue GetIntervalEnd(DateValue start, int i) {
            if (i > 0 && start != null) {
                var end = new DateValue(start.Rq());
                end.k(i);
                if (end.Ui(endDate) < 0)
                    return end;
            }
            return null;
        }

        /// <summary>
        /// Runs a helper query with no parameters, limits a RetryCommand through r(1), and logs the
        /// query text and the elapsed milliseconds. Any error is logged and rethrown.
        /// </summary>
        private IResultSet ExecuteCacheQuery(CommandBase command) {
            try {
                if (logger != null)
                    logger.Log(1, "",
                        TextFormat.u("Executing cache query: [{0}]",
                            new object[] {
                                command.GetQuery().GetOriginal()
                            }));
                var started = Clock.f();
                if (command is RetryCommand)
                    ((RetryCommand) command).r(1);
                var iresultset = command.oi(new QueryParameterCollection());
                if (logger != null)
                    logger.Log(1, "", TextFormat.u("Success: ({0} ms).",
                        new object[] {
                            Clock.f() - started
                        }));
                return iresultset;
            } catch (Exception exception) {
                if (logger != null)
                    logger.Log(1, "",
                        TextFormat.u("Error: {0}",
                            new object[] {
                                StringHelper.vF(exception)
                            }));
                throw exception;
            }
        }

        /// <summary>
        /// Runs the window's request with the merged parameters and copies the result row into the
        /// query. The result set is always closed, and query errors are logged and rethrown.
        /// </summary>
        private int RunReplicateQuery(QueryRequest request, ReplicateQuery query) {
            IResultSet iresultset = null;
            try {
                iresultset = Query(request, query.BuildParameters());
                var reader = new ReplicateResultReader(iresultset);
                reader.Read();
                query.LastRecordTime = reader.LastRecordTime;
                query.AffectedRows = reader.AffectedRows;
                query.ErrorMessage = reader.ErrorMessage;
            } catch (Exception exception) {
                if (logger != null)
                    logger.Log(1, "", StringHelper.vF(exception));
                throw exception;
            } finally {
                if (iresultset != null) {
                    try {
                        iresultset.Close();
                    } catch (Exception) {
                    }
                }
            }
            return query.AffectedRows;
        }

        /// <summary>
        /// Locks by the cache table's full name. The wait passed to Ds comes from the
        /// ReplicateWaitTime connection property, with 1200000 given to tK as its second argument.
        /// </summary>
        private SyncDbCommand LockCacheTable(SqlTable sqltable) {
            String s = sqltable.GetFullName();
            var cacheLock = DbCommandFactory.w(s, CommandFlags.None);
            int i = StringHelper.tK(K.GetConnectionProperty("ReplicateWaitTime"), 1200000);
            cacheLock.Ds(i);
            return cacheLock;
        }

        private void UnlockCacheTable(SyncDbCommand cacheLock) {
            if (cacheLock != null)
                cacheLock.DJ();
        }

        /// <summary>
        /// The new request is attached to the data access only when a connection is already open.
        /// </summary>
        private QueryRequest CreateQueryRequest() {
            var request = new QueryRequest();
            if (dataAccess != null)
                request.E(dataAccess);
            return request;
        }

        /// <summary>
        /// A null catalog or schema in the searched table matches any value, while the name must
        /// always pass the tH check. Excluding plain Orders therefore matches the first source
        /// named Orders in any schema.
        /// </summary>
        private static ReplicateSource FindSource(ItemList<ReplicateSource> sourceList, SqlTable sqltable) {
            using (var enumeration = sourceList.S()) {
                while (enumeration.MoveNext()) {
                    var source = enumeration.Current;
                    var sqltable1 = source.Table;
                    if ((sqltable.GetCatalog() == null || StringHelper.tH(sqltable.GetCatalog(), sqltable1.GetCatalog())) &&
                        (sqltable.GetSchema() == null || StringHelper.tH(sqltable.GetSchema(), sqltable1.GetSchema())) &&
                        StringHelper.tH(sqltable.GetName(), sqltable1.GetName())) {
                        return source;
                    }
                }
            }

            return null;
        }

    }
}
