/*
 * Base for statements run on a ConnectionBase. Execute logs the query and its parameters at
 * verbosity 2 or higher. Unless Prepare already stored a prepared query, it then runs the
 * OnPrepare and OnPreExecute hooks and ApplyDefaults, which binds parameters with the configured
 * datetime format and rewrites the query. After that it starts telemetry, calls the subclass's
 * ExecuteCore and passes the result through ProcessResult. Query, Parameters, Table and the cached
 * column map are shared state that rewriting can replace, so the table is re-resolved whenever a
 * rewrite reports a change.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal abstract class StatementBase : IDataStatement
    {
        /// <summary>
        /// The behavior values are powers of two; RewriteQuery adds a row limit only when Behavior
        /// is exactly 0.
        /// </summary>
        public const int BehaviorNone = 0;

        public const int BehaviorSingleRow = 1;

        public const int BehaviorKeyInfo = 2;

        public const int BehaviorSchemaOnly = 4;

        protected internal ConnectionBase Connection;

        protected internal ILogger Logger;

        protected internal int Behavior;

        protected internal SqlParser Query;

        protected internal int CommandType;

        protected internal bool ForceRefresh;

        /// <summary>
        /// The last result returned by Execute; Reset closes it.
        /// </summary>
        protected internal IResultSet Result;

        protected internal SqlTable Table;

        /// <summary>
        /// Filled lazily by GetColumnMap and kept until it is replaced.
        /// </summary>
        protected internal KeyValueMap<string, ColumnInfoCollection> ColumnInfoMap;

        /// <summary>
        /// Set by a successful Prepare; while it is non-null, Execute skips the prepare hooks and
        /// ApplyDefaults.
        /// </summary>
        protected internal SQLQuery PreparedQuery;

        /// <summary>
        /// Starts as an empty collection; Execute and SetParameters replace it with whatever the
        /// caller passes, including null.
        /// </summary>
        protected internal QueryParameterCollection Parameters = new QueryParameterCollection();

        protected internal int ExecutionMode = 6;

        /// <summary>
        /// True only inside Prepare, where it stops ApplyDateFormat from binding parameters.
        /// </summary>
        private bool preparing;

		private IValueResolver binaryHandler;

		private KeyValueMap<string, object> contextValues;

        private string label;

        /// <summary>
        /// Holds milliseconds from Clock.CurrentTimeMillis, set by InitTelemetry just before
        /// ExecuteCore.
        /// </summary>
        public long StartTicks;

        protected internal abstract IResultSet ExecuteCore();

        protected internal StatementBase()
        {
            Behavior = 0;
        }

        public virtual IResultSet Execute(QueryParameterCollection parameters)
        {
            Logger = Connection.GetLogger();
            Parameters = parameters;
            long num = 0L;
            // num stays 0 unless verbose logging is on; it is the start time passed to
            // LogQueryExecuted.
            if (Connection.GetVerbosity() >= 2)
            {
                num = Clock.CurrentTimeMillis();
                Connection.WriteLog(ResourceMessages.Format("Executing query: [{0}].", Query.GetOriginal()), 2);
                if (Parameters != null && Parameters.Size() > 0)
                {
                    TextBuilder builder = new TextBuilder();
                    for (int i = 0; i < Parameters.Size(); i++)
                    {
                        QueryParameter queryParameter = Parameters.Get(i);
                        if (i != 0)
                        {
                            builder.Append(", ");
                        }
                        // Unnamed parameters are logged by position and null values as "null",
                        // giving for example p1 = a, 1 = null.
                        builder.Append(queryParameter.GetName() == null ? i.ToString() : queryParameter.GetName());
                        builder.Append(" = ");
                        builder.Append(queryParameter.GetOriginalValue() == null ? "null" : queryParameter.GetOriginalValue());
                    }
                    Connection.WriteLog(ResourceMessages.Format("Parameter: {0}", builder.ToString()), 2);
                }
            }
            try
            {
                // A prepared query has already been through these three steps in Prepare, so they
                // run here only for unprepared statements.
                if (PreparedQuery == null)
                {
                    OnPrepare();
                    OnPreExecute();
                    ApplyDefaults();
                }
                this.InitTelemetry();
                IResultSet iResultSet = ExecuteCore();
                if (iResultSet == null)
                {
                    // A null from ExecuteCore ends in this throw, which the catch below logs like
                    // any other failure.
                    throw ErrorFactory2.Create("ExecuteException", "The query cannot be executed: {0} is not supported.", Query.GetStatementType());
                }
				try
				{
					Result = ProcessResult(iResultSet);
				}
				catch (Exception ex2)
				{
					// The raw result is closed before rethrowing, so a failing ProcessResult
					// doesn't leave it open.
					if (iResultSet != null)
					{
						try
						{
							iResultSet.Close();
						}
						catch (Exception)
						{
						}
					}
					throw ex2;
				}
                // The summary log line is written here only for results that lack active paging
                // support.
                if (!(iResultSet is IPageResult) || !((IPageResult)iResultSet).IsPagingSupport())
                {
                    if (Connection.GetVerbosity() >= 2)
                    {
                        ProviderHelper.LogQueryExecuted(Connection, Query, Behavior, -1L, num);
                    }
                }
                return Result;
            }
            catch (Exception ex)
            {
                // Every failure is logged at level 0 and surfaces as an MirorelException.
                string text = ((Query == null) ? "<NULL>" : Query.GetOriginal());
                Connection.WriteLog("Query Failed: [" + text + "]. Error: " + MailException.GetMessage(ex), 0);
                // MirorelExceptions pass through unchanged; any other exception is wrapped with
                // only its message.
                if (ex is MirorelException)
                {
                    throw ex;
                }
                throw new MirorelException("EvdeFenStatement", MailException.GetMessage(ex));
            }
        }

        public IResultSet Prepare()
        {
            // Cleared in finally, so an exception from any hook still leaves the flag false.
            preparing = true;
            try
            {
                IDataAccess dataAccess = Connection.GetDataAccess();
                IResultSet iResultSet = null;
                // Cleared first, so when AllowPreparedStatement is off or the provider returns
                // null, Execute runs the hooks itself.
                PreparedQuery = null;
                if (StringUtil.ParseBool(Connection.GetConnectionProperty("AllowPreparedStatement"), false))
                {
                    OnPrepare();
                    OnPreExecute();
                    ApplyDefaults();
                    SQLQuery sQLQuery = new SQLQuery(Query, CommandType);
                    iResultSet = dataAccess.PrepareQuery(sQLQuery);
                    if (iResultSet != null)
                    {
                        PreparedQuery = sQLQuery;
                        PreparedQuery.SetPrepared(iResultSet);
                    }
                }
                return iResultSet;
            }
            finally
            {
                preparing = false;
            }
        }

        public ConnectionBase GetConnection()
        {
            return Connection;
        }

        public void SetConnection(ConnectionBase connection)
        {
            Connection = connection;
        }

        public SqlParser GetQuery()
        {
            return Query;
        }

        public void SetQuery(SqlParser parser)
        {
            Query = parser;
        }

        public int GetCommandType()
        {
            return CommandType;
        }

        public void SetCommandType(int commandType)
        {
            CommandType = commandType;
        }

        public int GetBehavior()
        {
            return Behavior;
        }

        public void SetBehavior(int behavior)
        {
            Behavior = behavior;
        }

        public void SetForceRefresh(bool forceRefresh)
        {
            ForceRefresh = forceRefresh;
        }

        public QueryParameterCollection GetCommandParameters()
        {
            return Parameters;
        }

        public void SetParameters(QueryParameterCollection parameters)
        {
            if (parameters != null)
            {
                foreach (QueryParameter queryParameter in parameters)
                {
                    // Only data types 6 and 5 holding a DateTime are converted; all other
                    // parameters are kept as given.
                    if (queryParameter.GetDataType() == 6 || queryParameter.GetDataType() == 5)
                    {
                        object originalValue = queryParameter.GetOriginalValue();
                        if (originalValue is DateTime)
                        {
                            try
                            {
                                DateTime dateTime = (DateTime)originalValue;
                                string value = "";
                                // UTC values are moved to local time before being formatted with
                                // the current culture; for example, 12:00 UTC on a UTC+2 machine
                                // becomes 14:00.
                                if (dateTime.Kind == DateTimeKind.Utc)
                                {
                                    value = dateTime.ToLocalTime().ToString();
                                }
                                else
                                {
                                    value = dateTime.ToString();
                                }
                                queryParameter.SetValue(value);
                            }
                            catch (Exception)
                            {
                                throw new MirorelException("Error", ErrorFactory2.Format("Error parsing date value in parameter [{0]}]", queryParameter.GetName()));
                            }
                        }
                    }
                }
            }
            Parameters = parameters;
        }

        public virtual void Reset()
        {
            if (Result != null)
            {
                // Errors from Result.Close propagate, while errors from closing the prepared
                // result below are swallowed.
                Result.Close();
                Result = null;
            }
            if (PreparedQuery != null)
            {
                IResultSet preparedResult = PreparedQuery.GetPreparedResult();
                if (preparedResult != null)
                {
                    try
                    {
                        preparedResult.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            PreparedQuery = null;
            if (contextValues != null)
            {
                contextValues = null;
            }
        }

        public virtual void LoadTable()
        {
            Table = GetResolvedTable();
        }

        public void Init(ConnectionBase connection, SqlParser parser, int commandType)
        {
            Connection = connection;
            Query = parser;
            CommandType = commandType;
            // LoadTable resolves the table from Connection, Query and CommandType, so it must
            // follow the three assignments.
            LoadTable();
        }

        public void SetContextValue(string name, object value)
        {
            if (StringUtil.IsNullOrEmpty(name))
            {
                return;
            }
            if (contextValues == null)
            {
                contextValues = new KeyValueMap<string, object>();
            }
            string key = name.ToLower();
            // A null value removes an existing key, but for a new key null is stored;
            // GetContextValue returns null either way.
            if (contextValues.ContainsKey(key))
            {
                if (value == null)
                {
                    contextValues.RemoveKey(key);
                }
                else
                {
                    contextValues.Put(key, value);
                }
            }
            else
            {
                contextValues.Put(key, value);
            }
        }

        public object GetContextValue(string name)
        {
            if (!StringUtil.IsNullOrEmpty(name) && contextValues != null)
            {
                string key = name.ToLower();
                if (contextValues.ContainsKey(key))
                {
                    return contextValues.Get(key);
                }
            }
            return null;
        }

        public virtual int GetExecutionMode()
        {
            return this.ExecutionMode;
        }

        public void SetExecutionMode(int mode)
        {
            this.ExecutionMode = mode;
        }

        public SQLQuery GetPreparedQuery()
        {
            return PreparedQuery;
        }

        public void SetLabel(string value)
        {
            label = value;
        }

        public string GetLabel()
        {
            return label;
        }

        internal IValueResolver CreateBinaryHandler()
        {
            // Created once from the configured Type and cached. If no type is configured, null is
            // returned and the lookup repeats on the next call.
            if (binaryHandler == null)
            {
                object configAsObject = DataAccessRegistry.OptionBuilder.GetConfigAsObject(EvdeFen.Sql.DbOptions.BinaryDataOperation);
                if (configAsObject != null)
                {
                    binaryHandler = (IValueResolver)Activator.CreateInstance((Type)configAsObject);
                }
            }
            return binaryHandler;
        }

        public static SqlTable ResolveTable(ConnectionBase connection, SqlParser parser, int commandType)
        {
            // Checks run in this order: no statement gives an empty table, and the transport flag
            // returns the statement's table unresolved. Command type 1 or an EXEC resolves the
            // table, a callable returns it unresolved, and anything else gives an empty table.
            if (parser.GetStatement() == null)
            {
                return new SqlTable("");
            }
            if (connection.GetTransportFlag())
            {
                if (parser.GetStatement() != null)
                {
                    return parser.GetStatement().GetTable();
                }
                return new SqlTable("");
            }
            if (commandType == 1 || parser.GetExec() != null)
            {
                SqlTable sqlTable = parser.GetStatement().GetTable();
                if (sqlTable != null)
                {
                    sqlTable = sqlTable.Resolve();
                }
                return sqlTable;
            }
            if (parser.GetCallable() != null)
            {
                return parser.GetStatement().GetTable();
            }
            return new SqlTable("");
        }

        protected internal static SqlBuilder CreateBuilder()
        {
            try
            {
                object configAsObject = DataAccessRegistry.OptionBuilder.GetConfigAsObject(EvdeFen.Sql.DbOptions.Dialect);
                // Without a configured dialect the builder falls back to Sqlite. Otherwise the
                // option may hold a Dialect or a dialect name, and any failure is wrapped in a
                // MirorelException.
                if (configAsObject == null)
                {
                    return SqlBuilder.CreateBuilder("Sqlite");
                }
                if (configAsObject is Dialect)
                {
                    return SqlBuilder.CreateBuilder((Dialect)configAsObject);
                }
                return SqlBuilder.CreateBuilder((string)configAsObject);
            }
            catch (Exception ex)
            {
                throw new MirorelException("", MailException.GetMessage(ex));
            }
        }

        protected internal virtual void InitTelemetry()
        {
            this.StartTicks = Clock.CurrentTimeMillis();
            // The license version check runs unless the connection's DisableTelemetry property is
            // true.
            if (!Connection.GetBoolProperty("DisableTelemetry", false))
            {
                ProviderConfig.GetLicense().CheckVersion(Connection);
            }
        }

        protected internal virtual IResultSet ProcessResult(IResultSet resultSet)
        {
            return resultSet;
        }

        protected internal virtual void ApplyDefaults()
        {
            ApplyDateFormat();
            // The table is re-resolved only when a rewrite reported a change, because rewriting
            // may replace the statement.
            if (RewriteQuery())
            {
                Table = GetResolvedTable();
            }
        }

        protected internal virtual void OnPreExecute()
        {
        }

        protected internal virtual void OnPrepare()
        {
        }

        public virtual bool RewriteQuery()
        {
            bool result = false;
            // All rewriting here is skipped on transport connections or when there is no parsed
            // statement; each modifier's change flag is ORed into result.
            if (!Connection.GetTransportFlag() && Query.GetStatement() != null)
            {
                FunctionFilter filter = FunctionFilter.CopyOf((FunctionFilter)DataAccessRegistry.OptionBuilder.GetConfigAsObject(EvdeFen.Sql.DbOptions.CustomizedProviderFunctionFilter));
                // Falls back to a default FunctionFilter when none is configured.
                if (filter == null)
                {
                    filter = new FunctionFilter();
                }
                filter.SetConnection(Connection);
                result |= filter.Modify(Query);
                // NULLIF, COALESCE, IIF and @@ system variables become the CASE and
                // SYSTEM_VARIABLE forms the local functions evaluate.
                result |= new CompositeColumnRewriter().Modify(Query);
                result |= new OperationLifter().Modify(Query);
                if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.CriteriaDateFilter, false))
                {
                    DateBoundaryRewriter rewriter = new DateBoundaryRewriter(Connection);
                    result |= rewriter.Modify(Query);
                }
                if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.AllowNormalizeSQL, false))
                {
                    // Normalization regenerates the SQL with the dialect builder and reparses it,
                    // so it always counts as a change.
                    string text = CreateBuilder().Build(Query.GetStatement());
                    ReplaceQuery(SqlParser.Parse(text));
                    result = true;
                }
                if (Query.GetStatement() != null)
                {
                    result |= EvaluatePreConditions();
                }
            }
            int maxRows = StringUtil.ParseInt(Connection.GetConnectionProperty("MaxRows"), -1);
            // A MaxRows limit is added only when Behavior is 0, the query is a SELECT that is not
            // a stored procedure, and there is no cached limit property or transport flag. MaxRows
            // must also be set, and the query must have no limit of its own. Example: MaxRows 100
            // on SELECT * FROM t sets a limit of 100. A missing MaxRows parses as -1 and skips
            // this step, while 0 passes and sets a limit of 0.
            if (Behavior == 0 && !Query.IsStoredProcedure() && !Connection.IsCachedProperty("limit") && !Connection.GetTransportFlag() && Query.GetStatementType() == StatementType.SELECT && maxRows >= 0 && Query.GetSelect().GetLimit() <= 0)
            {
                CacheTableDetector detector = new CacheTableDetector();
                detector.Modify(Query);
                // The limit is set only when CacheTableDetector reports that the query can be
                // modified.
                if (detector.IsSafeToModify())
                {
                    Query.GetSelect().SetLimitExpr(new SqlValueExpression(SqlValueType.NUMBER, maxRows.ToString()));
                    result = true;
                }
            }
            return result;
        }

        public virtual void NormalizeQuery(SqlParser parser)
        {
            SqlParser.Normalize(parser, Connection);
        }

        public void ApplyDateFormat()
        {
            // Binding is skipped during Prepare and for strict behaviors; otherwise parameters are
            // bound with the SourceDatetimeStringFormat option or the SqlValue default.
            if (!preparing && !ResultFlags.IsStrict(Behavior))
            {
                ProviderHelper.BindStatementParameters(Query, Parameters, DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, (string)SqlValue.DEFAULTDATETIMEFORMAT));
            }
        }

        protected internal SqlTable GetResolvedTable()
        {
            return ResolveTable(Connection, Query, CommandType);
        }

        protected internal virtual KeyValueMap<string, ColumnInfoCollection> GetColumnMap()
        {
            // Resolved once and cached; it returns null while Table is null and nothing is cached.
            if (ColumnInfoMap == null && Table != null)
            {
                if(Query.GetSelect() != null)
                {
                    Query.GetSelect().GetJoins();
                    if (Query.GetSelect() is SqlSelectStatement)
                    {
                        ((SqlSelectStatement)Query.GetSelect()).GetTables();
                    }
                }
				ColumnInfoMap = Connection.ResolveStatementColumns(Query.GetStatement());
			}
            return ColumnInfoMap;
        }

        protected internal void ReplaceQuery(SqlParser parser)
        {
            Query = parser;
            // Rebinding keeps the parameters applied to the new parser.
            ApplyDateFormat();
        }

        protected internal static void CheckReadOnlyColumn(ConnectionBase connection, SqlColumn column, ColumnInfoCollection columns)
        {
            bool flag = connection.GetBoolProperty("allowreadonlycolumnsinupdate", false);
            // Throws only when the column is known, marked read-only, and
            // allowreadonlycolumnsinupdate is false; unknown columns pass.
            if (columns.ContainsColumn(column.GetColumnName()) && columns.IsReadonlyByName(column.GetColumnName()) && !flag)
            {
                throw ErrorFactory2.Create("ReadOnlyException", "Column [{0}] could not be updated. This column is read-only.", column.GetColumnName());
            }
        }

        /// <summary>
        /// Any failure while evaluating formulas is wrapped as a preEvaluate MirorelException.
        /// </summary>
        protected internal bool EvaluatePreConditions()
        {
            // Returns whether the formulas changed the query, which RewriteQuery folds into its
            // result.
            FormulaEvaluatingModifier modifier = new FormulaEvaluatingModifier(GetConnection());
            try
            {
                return modifier.Modify(Query);
            }
            catch (Exception ex)
            {
                throw new MirorelException("preEvaluate", StringUtil.GetExceptionMessage(ex));
            }
        }
    }
}
