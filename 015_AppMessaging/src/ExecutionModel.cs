/*
 * Sits in an IDataAccess chain in front of a wrapped source (next) and decides, query by query,
 * whether to forward a query or evaluate it here with a plan. ExecuteQuery honours a passthrough
 * flag, forwards non-select statements and those the next QueryContext takes, and rewrites UPDATE
 * with FROM into a select plus one UPDATE per row. Otherwise it asks an IQueryEvaluation source
 * how much it can run, then hands the query to next whole, lets the analyzer push it, or runs the
 * plan through QueryResultSet. ExecuteSelect parks a value cache in a field that the next
 * ExecuteQuery takes and clears. Metadata and transaction calls go through overridable Core
 * methods that forward to next by default. Static helpers print nested trace contexts to the
 * console.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class ExecutionModel : QueryContext, IDataAccess
    {
        /// <summary>
        /// The wrapped source that most calls forward to. It is null only after the protected
        /// constructor, and then the Core guards fail unless the Core methods are overridden.
        /// </summary>
        private IDataAccess next;
        private IDataConnection connection;
        /// <summary>
        /// Fixed at construction. When next is a QueryContext, join sources and non-union
        /// statements are handed to it (see DelegatesToNext).
        /// </summary>
        private bool nextIsContext;
        /// <summary>
        /// Set by ExecuteSelect for the length of its call. ExecuteQuery takes it and clears it, so
        /// only the first ExecuteQuery reached during that call gets the cache.
        /// </summary>
        private SqlValueCache valueCache;
        /// <summary>
        /// Counts instances so that each one gets the instanceId used in its trace names.
        /// </summary>
        private static int instanceCount = 0;
        public static bool TracingEnabled = false;
        /// <summary>
        /// Number of the trace context whose result rows ExitTraceContext prints. Contexts are
        /// numbered from 1, so the default 0 prints no rows.
        /// </summary>
        public static int traceTargetContext = 0;
        /// <summary>
        /// Set from TracingEnabled when the type is initialised; later changes to TracingEnabled do
        /// not change it.
        /// </summary>
        public static bool traceUnsupportedElements = TracingEnabled;
        /// <summary>
        /// Stack of open trace contexts, each held as an array of its name and number.
        /// </summary>
        private static ItemList<object[]> traceContexts = new ItemList<object[]>();
        private static int contextCount = 0;
        /// <summary>
        /// Number of the last context exited. It lets a second exit for the same top context be
        /// ignored.
        /// </summary>
        private static int lastExitedContext = 0;

        private int instanceId = instanceCount++;

        /// <summary>
        /// The guards reject a null source, and reject a chain that points at itself, where
        /// forwarding would call back into this instance.
        /// </summary>
        public ExecutionModel(IDataAccess dataAccess)
        {
            next = dataAccess;
            Guard.Check(next != null, "You should pass data source instance to ExecModel c-tor");
            Guard.Check(!ReferenceEquals(next, this), "When class is inherited, you cannot use 'this' instance as argument value in c-tor. You should override ExecModel methods instead.");
            nextIsContext = next is QueryContext;
        }

        /// <summary>
        /// Unlike the single-argument constructor, this one keeps the connection and registers the
        /// aggregate functions on it.
        /// </summary>
        public ExecutionModel(IDataConnection dataConnection, IDataAccess dataAccess)
        {
            connection = dataConnection;
            next = dataAccess;
            Guard.Check(next != null, "You should pass data source instance to ExecModel c-tor");
            Guard.Check(!ReferenceEquals(next, this), "When class is inherited, you cannot use 'this' instance as argument value in c-tor. You should override ExecModel methods instead.");
            nextIsContext = next is QueryContext;
            RegisterFunctions();
        }

        /// <summary>
        /// For subclasses that supply data access by overriding the Core methods. next stays null,
        /// nextIsContext stays false and no functions are registered.
        /// </summary>
        protected ExecutionModel(IDataConnection dataConnection)
        {
            connection = dataConnection;
            next = null;
        }

        public IDataConnection GetConnection()
        {
            return connection;
        }

        /// <summary>
        /// Casts the connection to ConnectionBase and asks it for its data access; the cast throws
        /// for any other connection type.
        /// </summary>
        public virtual IDataAccess GetDataAccess()
        {
            return ((ConnectionBase)GetConnection()).GetDataAccess();
        }

        /// <summary>
        /// Join-source creation goes to next only when next is a QueryContext and the statement is
        /// not a union; otherwise a local source is built over next.
        /// </summary>
        public virtual IJoinSource CreateSource(SqlStatement statement, SqlTable table, JoinType joinType)
        {
            if (!DelegatesToNext(statement))
            {
                return CreateDefaultSource(statement, table, joinType);
            }
            else
            {
                return ((QueryContext)next).CreateSource(statement, table, joinType);
            }
        }

        public virtual void LogExecutingQuery(string query)
        {
            ((ConnectionBase)GetConnection()).WriteLog(ResourceMessages.Format("Executing query: [{0}].", new object[] { query }), 3);
        }

        /// <summary>
        /// A union gets a UnionResultSet; any other statement loads the table through
        /// ResultSetLoader. Both read from next and use this model as their context.
        /// </summary>
        private IJoinSource CreateDefaultSource(SqlStatement statement, SqlTable table, JoinType joinType)
        {
            if (statement is SqlSelectUnionStatement)
            {
                SqlSelectUnionStatement union = (SqlSelectUnionStatement)statement;
                return new UnionResultSet(next, this, union, joinType);
            }
            else
            {
                return new ResultSetLoader(next, this, table, joinType);
            }
        }

        /// <summary>
        /// Does nothing unless TracingEnabled. It numbers contexts from 1 in order of entry and
        /// pushes them so that ExitTraceContext can pair each exit with the top one.
        /// </summary>
        public static void EnterTraceContext(string name)
        {
            if (!TracingEnabled)
            {
                return;
            }

            contextCount++;
            System.Console.Out.WriteLine(string.Format("<< Entering context #{0} [{1}] >>", contextCount, name));
            traceContexts.Add(new object[] { name, contextCount });
        }

        /// <summary>
        /// Pops the top context and prints either the error or a result line. Only for the context
        /// numbered traceTargetContext does it also print the metadata and every row.
        /// </summary>
        public static void ExitTraceContext(System.Exception error, IResultSet result)
        {
            if (!TracingEnabled)
            {
                return;
            }

            // An exit with no open context is ignored, and so is a repeated exit of the same top
            // context.
            if (traceContexts.Size() == 0)
            {
                return;
            }

            object[] context = traceContexts.Get(traceContexts.Size() - 1);
            if (lastExitedContext == (int)context[1])
            {
                return;
            }

            lastExitedContext = (int)context[1];
            traceContexts.RemoveAt(traceContexts.Size() - 1);
            if (error != null)
            {
                System.Console.Out.WriteLine(string.Format("<< Exception while getting context #{0} [{1}] result ({2})>>", context[1], context[0], error));
                return;
            }
            else
            {
                System.Console.Out.WriteLine(string.Format("<< Getting context #{0} [{1}] result >>", context[1], context[0]));
                if (context == null || (int)context[1] != traceTargetContext)
                {
                    return;
                }

                ColumnInfo[] columns = result.GetMetadata();
                // The header line carries number 00000 followed by the column names; data rows are
                // numbered from 00001.
                string line = string.Format("#{0:d5} ", 0);
                for (int index = 0; index < columns.Length; index++)
                {
                    line = string.Format("{0}| {1} ", line, columns[index].GetColumnName());
                }

                System.Console.Out.WriteLine(line);
                // Printing reads the result to its end with Next, so the caller gets back a result
                // already moved past its rows.
                try
                {
                    int rowNumber = 0;
                    while (result.Next())
                    {
                        line = string.Format("#{0:d5} ", rowNumber = rowNumber + 1);
                        for (int column = 0; column < columns.Length; column++)
                        {
                            object value = result.GetValue(column);
                            line = string.Format("{0}|{1}", line, value == null ? "<NULL>" : value);
                        }

                        System.Console.Out.WriteLine(line);
                    }
                }
                catch (System.Exception ex)
                {
                    // Rethrows with the message only, so the original exception type and stack
                    // trace are not carried on.
                    throw new System.Exception("[Tracing info] Getting resultset has been interrupted by exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs the plan through a new QueryResultSet inside a trace context. The error is recorded
        /// before the rethrow so that ExitTraceContext reports it instead of printing rows.
        /// </summary>
        private IResultSet ExecuteWithPlan(SqlQueryStatement statement, QueryParameterCollection parameters, int maxRows, QueryCapabilityAnalyzer analyzer, SqlValueCache cache, string traceName)
        {
            QueryResultSet result = new QueryResultSet(connection, this);
            System.Exception error = null;
            try
            {
                EnterTraceContext(traceName);
                result.Execute(statement, parameters, maxRows, analyzer, cache);
            }
            catch (System.Exception ex)
            {
                error = ex;
                throw;
            }
            finally
            {
                ExitTraceContext(error, result);
            }

            return result;
        }

        private IResultSet ExecuteUpdateWithFrom(SqlUpdateStatement update, QueryParameterCollection parameters, int maxRows)
        {
            SqlTable table = update.GetTable();
            SqlCollection<SqlTable> fromClause = update.GetFromClause();
            SqlCollection<SqlColumn> columns = update.GetColumns();
            SqlCollection<SqlColumn> selectColumns = new SqlCollection<SqlColumn>();
            foreach (SqlColumn column in columns)
            {
                SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
                arguments.Add(column.GetValueExpr());
                // Each SET value becomes a ValueFuncNode.ValueMarker formula column, so the select
                // computes it for each joined row.
                SqlColumn formula = new SqlFormulaColumn(ValueFuncNode.ValueMarker, arguments);
                selectColumns.Add(formula);
            }

            selectColumns.Add(new SqlWildcardColumn(table));
            SqlSelectStatement select = new SqlSelectStatement(selectColumns, null, update.GetCriteria(), null, null, false, fromClause, update.GetParameterList(), false, null, null, true, update.GetDialectProcessor());
            IResultSet rows = ExecuteWithPlan(select, parameters, 0, new QueryCapabilityAnalyzer(update), null, "select for update");
            TextBuilder updateSql = new TextBuilder("UPDATE ");
            SqlBuilder builder = SqlBuilder.CreateBuilder();
            updateSql.Append(builder.BuildTable(table)).Append(" SET ");
            QueryParameterCollection updateParameters = new QueryParameterCollection();
            ColumnInfo[] metadata = rows.GetMetadata();
            for (int index = 0; index < metadata.Length; index++)
            {
                // Parameters are named 1, 2, ... by select column position, with one for every
                // column. Only the first columns.Size() of them appear in SET; the rest serve the
                // WHERE clause.
                string parameterName = (index + 1).ToString();
                QueryParameter parameter = new QueryParameter(parameterName, metadata[index].GetDataType(), null);
                updateParameters.Add(parameter);
                if (index < columns.Size())
                {
                    if (index > 0)
                    {
                        updateSql.Append(", ");
                    }

                    updateSql.Append("[").Append(columns.Get(index).GetColumnName()).Append("]");
                    updateSql.Append("=@").Append(parameterName);
                }
            }

            int affected = 0;
            IDataAccess dataAccess = GetDataAccess();
            while (rows.Next())
            {
                TextBuilder sql = new TextBuilder().Append(updateSql).Append(" WHERE ");
                for (int column = 0; column < metadata.Length; column++)
                {
                    QueryParameter parameter = updateParameters.Get(column);
                    object value = rows.GetValue(column);
                    // Every parameter gets the row's value, including one whose null old value the
                    // WHERE clause tests with IS NULL instead of the parameter.
                    parameter.SetValue(value);
                    if (column >= columns.Size())
                    {
                        if (column > columns.Size())
                        {
                            sql.Append(" AND ");
                        }

                        sql.Append("[").Append(metadata[column].GetColumnName()).Append("]");
                        if (value == null)
                        {
                            sql.Append(" IS NULL");
                        }
                        else
                        {
                            sql.Append("=@").Append(parameter.GetName());
                        }
                    }
                }

                LogExecutingQuery(sql.ToString());
                // The built text is parsed again and run through the connection's data access. The
                // affected counts are summed into the returned result.
                IResultSet result = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(sql.ToString()), 1), updateParameters, maxRows);
                affected += result.GetRowsAffected();
            }

            return new AffectedRowsResultSet(affected);
        }

        /// <summary>
        /// Accepts only select and union statements. The cache is parked for the ExecuteQuery that
        /// the data access chain reaches, and it is cleared in finally even if that call throws or
        /// never reads it.
        /// </summary>
        public virtual IResultSet ExecuteSelect(SqlQueryStatement statement, QueryParameterCollection parameters, int maxRows, SqlValueCache cache)
        {
            if (!StatementTypeChecks.IsSelectStatement(statement))
            {
                throw new System.Exception("Provider doesn't support query: " + SqlBuilder.CreateBuilder().Build(statement));
            }

            IDataAccess dataAccess = GetDataAccess();
            valueCache = cache;
            try
            {
                if (TracingEnabled)
                {
                    System.Console.Out.WriteLine("*** Executing via IDataAccess chain top entry *** " + statement);
                }

                LogExecutingQuery(statement.ToString());
                // Unnamed select items get names, as SelectExecutor gives them to the outer query.
                ColumnRewriter.NameUnnamedColumns(statement.GetColumns());
                SqlParser parser = new SqlParser(statement);
                IResultSet result = QueryRewriter.CreateSingleColumnResult(parser);
                if (result != null)
                {
                    return result;
                }

                return dataAccess.ExecuteQuery(new SQLQuery(parser, 1), parameters, maxRows);
            }
            finally
            {
                valueCache = null;
            }
        }

        public virtual void Connect()
        {
            next.Connect();
            ParameterContext.Initialize(connection);
        }

        public virtual void Disconnect()
        {
            next.Disconnect();
        }

        public virtual IDataAccess GetNext()
        {
            return next;
        }

        /// <summary>
        /// Passthrough comes from the ConnectionBase transport flag, or else from the connection
        /// property parsed as a bool with false as the default. When it is set, the query goes to
        /// next untouched, and any parked cache is left in the field.
        /// </summary>
        public IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int maxRows)
        {
            bool passthrough;
            if (connection is ConnectionBase)
            {
                passthrough = ((ConnectionBase)connection).GetTransportFlag();
            }
            else
            {
                passthrough = connection != null && StringUtil.ParseBool(connection.GetConnectionProperty(ConnectionKeys.DefaultQueryPassthroughName), false);
            }

            if (passthrough)
            {
                return next.ExecuteQuery(query, parameters, maxRows);
            }

            // Takes the parked cache and clears the field, so later calls do not reuse it.
            SqlValueCache cache = valueCache;
            valueCache = null;
            string traceName;
            SqlQueryStatement select;
            QueryCapabilityAnalyzer analyzer;
            // Non-select queries are not planned here, and neither are non-union statements when
            // next is a QueryContext. An UPDATE with a non-empty FROM is expanded locally;
            // everything else goes to next.
            if (!StatementTypeChecks.IsSelectQuery(query) || DelegatesToNext(query.GetQuery().GetStatement()))
            {
                if (next == null)
                {
                    throw new System.Exception("Provider doesn't support query: " + query.GetQuery().GetOriginal());
                }
                else
                {
                    SqlStatement statement = query.GetQuery().GetStatement();
                    if (statement is SqlUpdateStatement)
                    {
                        SqlUpdateStatement update = (SqlUpdateStatement)statement;
                        SqlCollection<SqlTable> fromClause = update.GetFromClause();
                        if (fromClause != null && fromClause.Size() > 0)
                        {
                            return ExecuteUpdateWithFrom(update, parameters, maxRows);
                        }
                    }

                    return next.ExecuteQuery(query, parameters, maxRows);
                }
            }

            traceName = null;
            if (TracingEnabled)
            {
                traceName = "Execmodel(" + instanceId + " instance).executeQuery()";
                System.Console.Out.WriteLine(traceName + " -> " + query.GetQuery().GetStatement());
            }

            select = query.GetQuery().GetSelect();
            analyzer = new QueryCapabilityAnalyzer(select);
            // Capability evaluation is skipped when a value cache was supplied or when next cannot
            // evaluate queries; the plan then runs entirely here.
            if (cache == null && next is IQueryEvaluation)
            {
                long startTime = Clock.CurrentTimeMillis();
                IQueryEvaluationResult evaluation = ((IQueryEvaluation)next).CanExecute(query);
                ResultInfo resultInfo = evaluation.GetResultInfo();
                if (TracingEnabled)
                {
                    string elapsed = string.Format(" (evaluated in {0} msec)", Clock.CurrentTimeMillis() - startTime);
                    System.Console.Out.WriteLine("Evaluation result -> " + resultInfo + elapsed);
                }

                // With Complete, next runs the whole query. With Partial, the analyzer records the
                // evaluation with false, and with any other result it does so with true.
                switch (resultInfo)
                {
                    case ResultInfo.Complete:
                        IResultSet result = null;
                        System.Exception error = null;
                        try
                        {
                            EnterTraceContext("Execmodel bypassed");
                            result = next.ExecuteQuery(query, parameters, maxRows);
                        }
                        catch (System.Exception ex)
                        {
                            error = ex;
                            throw;
                        }
                        finally
                        {
                            ExitTraceContext(error, result);
                        }

                        return result;
                    case ResultInfo.Partial:
                        analyzer.Analyze(evaluation, false);
                        break;
                    default:
                        analyzer.Analyze(evaluation, true);
                        break;
                }

                if (traceUnsupportedElements)
                {
                    PrintUnsupportedElements(evaluation.GetUnsupportedElements());
                }

                // The analyzer may push the query to next itself; a null result means the local
                // planned execution below runs instead.
                IResultSet pushed = analyzer.Execute(select, parameters, maxRows, next, connection);
                if (pushed != null)
                {
                    return pushed;
                }
            }

            return ExecuteWithPlan(select, parameters, maxRows, analyzer, cache, traceName);
        }

        /// <summary>
        /// Prints one line per element: the prefix is followed by the operator, column name or
        /// table name, or by a WHERE note for the where marker, depending on the element's type.
        /// </summary>
        private void PrintUnsupportedElements(ItemList<object> elements)
        {
            if (elements == null)
            {
                return;
            }

            using (ItemEnumerator2<object> enumerator = elements.Iterate())
            {
                while (enumerator.MoveNext())
                {
                    object element = enumerator.s;
                    string message = "not supported: ";
                    if (element is SqlCriteria)
                    {
                        message += " operator " + ((SqlCriteria)element).GetOperatorAsString();
                    }
                    else if (element is SqlColumn)
                    {
                        message += ((SqlColumn)element).GetColumnName();
                    }
                    else if (element is SqlTable)
                    {
                        message += ((SqlTable)element).GetName();
                    }
                    else if (element == WhereSentinel.WhereMarker)
                    {
                        message += " WHERE (partial only)";
                    }
                    else
                    {
                        message += element;
                    }

                    System.Console.Out.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Unions always stay local; other statements are delegated only when next is a
        /// QueryContext.
        /// </summary>
        private bool DelegatesToNext(SqlStatement statement)
        {
            return nextIsContext && !(statement is SqlSelectUnionStatement);
        }

        /// <summary>
        /// Registers eleven aggregate functions on the connection, and does nothing when there is
        /// no connection.
        /// </summary>
        private void RegisterFunctions()
        {
            if (connection is null)
            {
                return;
            }

            connection.RegisterFunction(new NumericAggregateFunction());
            connection.RegisterFunction(new StdevFunction());
            connection.RegisterFunction(new StdevPFunction());
            connection.RegisterFunction(new VarFunction());
            connection.RegisterFunction(new VarPFunction());
            connection.RegisterFunction(new MedianFunction());
            connection.RegisterFunction(new SumFunction3());
            connection.RegisterFunction(new MaxFunction2());
            connection.RegisterFunction(new MinFunction3());
            connection.RegisterFunction(new CountFunction2());
            connection.RegisterFunction(new CountBigFunction2());
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public IResultSet PrepareQuery(SQLQuery query)
        {
            return null;
        }

        /// <summary>
        /// Each public IDataAccess member from here on forwards to its Core method, so subclasses
        /// change behaviour by overriding the Core method.
        /// </summary>
        public DbOption GetDbOption()
        {
            return GetDbOptionCore();
        }

        public TableInfo[] GetViews(string catalog, string schema, string name)
        {
            return GetViewsCore(catalog, schema, name);
        }

        public string[] GetCatalogs()
        {
            return GetCatalogsCore();
        }

        public SchemaInfo[] GetSchemas(string catalog)
        {
            return GetSchemasCore(catalog);
        }

        public void TestConnection()
        {
            TestConnectionCore();
        }

        public bool GetAutoCommit()
        {
            return GetAutoCommitCore();
        }

        public void SetAutoCommit(bool autoCommit)
        {
            SetAutoCommitCore(autoCommit);
        }

        public void BeginTransaction()
        {
            BeginTransactionCore();
        }

        public void CommitTransaction()
        {
            CommitTransactionCore();
        }

        public void RollbackTransaction()
        {
            RollbackTransactionCore();
        }

        public int GetIsolationLevel()
        {
            return GetIsolationLevelCore();
        }

        public void SetIsolationLevel(int level)
        {
            SetIsolationLevelCore(level);
        }

        public void Reset()
        {
        }

        public TableInfo[] GetTables(string catalog, string schema, string name)
        {
            return GetTablesCore(catalog, schema, name);
        }

        public ColumnInfo[] GetColumns(string catalog, string schema, string name)
        {
            return GetColumnsCore(catalog, schema, name);
        }

        public IndexInfo[] GetIndexes(string catalog, string schema, string name)
        {
            return GetIndexesCore(catalog, schema, name);
        }

        public SpInfo[] GetProcedures(string catalog, string schema, string name)
        {
            return GetProceduresCore(catalog, schema, name);
        }

        public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string name)
        {
            return GetProcedureParametersCore(catalog, schema, name);
        }

        /// <summary>
        /// When next is null, the guard fails with a message naming the method to override;
        /// otherwise the call is forwarded.
        /// </summary>
        protected virtual DbOption GetDbOptionCore()
        {
            Guard.Check(next != null, "You should override the method: onGetDbOption");
            return next.GetDbOption();
        }

        protected virtual bool GetAutoCommitCore()
        {
            Guard.Check(next != null, "You should override the method: onGetAutoCommit");
            return next.GetAutoCommit();
        }

        protected virtual void SetAutoCommitCore(bool autoCommit)
        {
            Guard.Check(next != null, "You should override the method: onSetAutoCommit");
            next.SetAutoCommit(autoCommit);
        }

        protected virtual void BeginTransactionCore()
        {
            Guard.Check(next != null, "You should override the method: onBeginTransaction");
            next.BeginTransaction();
        }

        protected virtual void CommitTransactionCore()
        {
            Guard.Check(next != null, "You should override the method: onCommitTransaction");
            next.CommitTransaction();
        }

        protected virtual void RollbackTransactionCore()
        {
            Guard.Check(next != null, "You should override the method: onRollbackTransaction");
            next.RollbackTransaction();
        }

        protected virtual int GetIsolationLevelCore()
        {
            Guard.Check(next != null, "You should override the method: onGetIsolationLevel");
            return next.GetIsolationLevel();
        }

        protected virtual void SetIsolationLevelCore(int level)
        {
            Guard.Check(next != null, "You should override the method: onSetIsolationLevel");
            next.SetIsolationLevel(level);
        }

        protected virtual TableInfo[] GetTablesCore(string catalog, string schema, string name)
        {
            Guard.Check(next != null, "You should override the method: onGetTables");
            return next.GetTables(catalog, schema, name);
        }

        protected virtual ColumnInfo[] GetColumnsCore(string catalog, string schema, string name)
        {
            Guard.Check(next != null, "You should override the method: onGetColumns");
            return next.GetColumns(catalog, schema, name);
        }

        protected IndexInfo[] GetIndexesCore(string catalog, string schema, string name)
        {
            Guard.Check(next != null, "You should override the method: onGetIndexes");
            return next.GetIndexes(catalog, schema, name);
        }

        protected virtual SpInfo[] GetProceduresCore(string catalog, string schema, string name)
        {
            Guard.Check(next != null, "You should override the method: onGetProcedures");
            return next.GetProcedures(catalog, schema, name);
        }

        protected virtual SpParameterInfo[] GetProcedureParametersCore(string catalog, string schema, string name)
        {
            Guard.Check(next != null, "You should override the method: onGetProcedureParameters");
            return next.GetProcedureParameters(catalog, schema, name);
        }

        public virtual TableInfo[] GetViewsCore(string catalog, string schema, string name)
        {
            Guard.Check(next != null, "You should override the method: onGetViews");
            return next.GetViews(catalog, schema, name);
        }

        public virtual string[] GetCatalogsCore()
        {
            return next.GetCatalogs();
        }

        public virtual SchemaInfo[] GetSchemasCore(string catalog)
        {
            return next.GetSchemas(catalog);
        }

        public virtual void TestConnectionCore()
        {
            next.TestConnection();
        }

        /// <summary>
        /// IsSelectQuery tests the parsed statement type; IsSelectStatement accepts select and
        /// union statement objects.
        /// </summary>
        private sealed class StatementTypeChecks
        {
            public static bool IsSelectQuery(SQLQuery query)
            {
                return query.GetQuery().GetStatementType().CompareTo(StatementType.SELECT) == 0;
            }

            public static bool IsSelectStatement(SqlStatement statement)
            {
                return statement is SqlSelectStatement || statement is SqlSelectUnionStatement;
            }
        }
    }
}
