/*
 * Runs single-table SQL queries through result-set providers and answers catalog and transaction
 * calls with fixed values. Callers set the info context and source name, then call Connect, which
 * builds two provider factories from that context and the registry given to the constructor.
 * ExecuteQuery picks one factory by the table's schema, asks it for a provider by table name,
 * builds the result set and logs the SQL, row count and elapsed time. Queries with no single table
 * go to a FailingResultSet on the connection instead, and Disconnect closes both factories.
 */
using System;
using System.Data;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
using MelmeTro.core;
using Remote.Common;
using System.IO;

namespace DataAccess {
    sealed class DataAccessSession : IDataAccess, IQueryEvaluation
    {

        private IDataConnection connection;
        /// <summary>
        /// Static, so one instance is shared by every session; the static constructor creates it,
        /// and both CanExecute methods return it for any query.
        /// </summary>
        private static QueryEvaluationResult evaluationResult;
        
        /// <summary>
        /// Stays null until Connect assigns the writer factory; ExecuteQuery uses it for every
        /// schema except the one matched below.
        /// </summary>
        private ResultSetBase2 tableFactory;
        
        /// <summary>
        /// Set once in the constructor; every provider receives it, and each log entry from
        /// ExecuteQuery uses it.
        /// </summary>
        private readonly string commandText;
        private DbOption dbOption;

        /// <summary>
        /// Collects the registry, logger, info context, source path and reader factory, which the
        /// constructor, SetInfoContext, SetSourceName and Connect fill in turn.
        /// </summary>
        private QuarterBoundsRange.RequestState state = new QuarterBoundsRange.RequestState();

        /// <summary>
        /// The registry is not used here; Connect later passes it to both factories. Each session
        /// gets its own new DbOption.
        /// </summary>
        public DataAccessSession(DataSourceRegistry registry, IDaemonLogger logger, IDataConnection dataConnection, string text)
        {
            this.state.TraceSettings = registry;
            this.state.Logger = logger as IDaemonLogger;
            this.connection = dataConnection;
            commandText = text;
            this.dbOption = new DbOption(new DbOptionBuilder());
        }
        public void SetInfoContext(MelmeTro.core.MIRORELInfoContext ank)
        {
            this.state.InfoContext = ank as MelmeTro.core.MIRORELInfoContext;
        }
        public void SetSourceName(String value)
        {
            this.state.Path = (String) value;
        }
        public DbOption GetDbOption()
        {
            return dbOption as DbOption;
        }

        /// <summary>
        /// Ignores the query: the shared result always reports ResultInfo.Partial, with no
        /// executable query.
        /// </summary>
        public IQueryEvaluationResult CanExecute(SQLQuery query)
        {
            return evaluationResult as IQueryEvaluationResult;
        }

        public IQueryEvaluationResult CanExecuteCUD(SQLQuery query)
        {
            return evaluationResult as IQueryEvaluationResult;
        }

        public IDataConnection GetConnection()
        {
            return connection as IDataConnection;
        }

        public void SetConnection(IDataConnection con)
        {
            this.connection = con;
        }

        /// <summary>
        /// Auto-commit always reads false, and the setter and transaction methods below keep no
        /// state, so these calls do not change the session.
        /// </summary>
        public bool GetAutoCommit()
        {
            return false;
        }

        public void SetAutoCommit(bool autocommit)
        {
                       
        }

        public void BeginTransaction()
        {
            
        }

        public void CommitTransaction()
        {
            
        }

        public void RollbackTransaction()
        {
        }

        /// <summary>
        /// Always returns 0, whatever SetIsolationLevel was given.
        /// </summary>
        public int GetIsolationLevel()
        {
            int res = 0;
                     
            return res;
        }

        public void SetIsolationLevel(int isolationLevel)
        {
            
        }

        public void Reset()
        {
            
        }

        /// <summary>
        /// The metadata methods return a new empty array on each call, never null, so callers find
        /// no catalogs, schemas, tables or procedures.
        /// </summary>
        public string[] GetCatalogs()
        {
            return new string[0];
        }

        public SchemaInfo[] GetSchemas(String catalog)
        {
            return new SchemaInfo[0];
        }

        public TableInfo[] GetTables(String catalog, String schema, String tableNamePattern)
        {
            return new TableInfo[0];
        }

        public TableInfo[] GetViews(String catalog, String schema, String viewNamePattern)
        {
            return new TableInfo[0] as TableInfo[];
        }

        public ColumnInfo[] GetColumns(String catalog, String schema, String tableName)
        {
            return new ColumnInfo[0] as ColumnInfo[];
        }

        public IndexInfo[] GetIndexes(String catalog, String schema, String tableName)
        {
            return new IndexInfo[0] as IndexInfo[];
        }

        public SpInfo[] GetProcedures(String catalog, String schema, String procedureNamePattern)
        {
            SpInfo[] a = new SpInfo[0] as SpInfo[];

            return a as SpInfo[];
        }

        public SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedureName)
        {
            return new SpParameterInfo[0];
        }

        public IResultSet PrepareQuery(SQLQuery query)
        {
            return null as IResultSet;
        }

        /// <summary>
        /// Builds a result set for a query on one table. Connect must have run first, because the
        /// factory chosen below is null until then.
        /// </summary>
        public IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int maxRows)
        {
            object res = null;
            string sql = null;
            SqlStatement statement = (SqlStatement)query.GetQuery().GetStatement();
            EvdeFen.Sql.SqlTable table = statement.GetTable() as EvdeFen.Sql.SqlTable;

            // A statement without a single table, for example a join or a table-less select, is
            // passed to FailingResultSet on the underlying connection. The cast requires the
            // connection to be a EvdeFenConnection.
            if (table == null)
            {
                FailingResultSet failing = new FailingResultSet();
                failing.SetDataConnection((EvdeFenConnection)this.connection);
                failing.SetQuery(query.GetQuery());
                failing.SetCommandType(1);
                failing.Initialize();
                res = failing.Execute(parameters);
                return res as IResultSet;
            }

            // The original SQL text is used as it is when present; otherwise the text is rebuilt
            // from the parsed select. This text is only logged or reported, never executed here.
            if (query.GetQuery().GetOriginal() != null)
                sql = query.GetQuery().GetOriginal();
            else
                sql = SqlBuilder.CreateBuilder().Build(query.GetQuery().GetSelect());

            sql = SqlBatchPacketHandler.NormalizeSqlText(sql as string);

            // Compares the table's schema with a fixed name, ignoring case. A match selects the
            // reader from Connect, and any other schema selects the writer.
            bool user = MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(table.GetSchema(), MelmeTro.Formatters.toitalic.Ⴃ(991551602, '\u008A', 5));
            ResultSetBase2 factory;
            if (user)
                factory = state.ConnectionSettings;
            else
                factory = tableFactory;

            // The source path from SetSourceName is applied before CreateTable, so the provider is
            // resolved under that name.
            factory.ApplyName(state.Path);
            // Because of the as-cast, a null result and an object that is not a ResultSetProvider
            // are treated alike and both end in the unsupported-SQL exception below.
            ResultSetProvider provider = factory.CreateTable(table.GetName()) as ResultSetProvider;

            // The timer starts before the provider check, so the logged elapsed time covers
            // configuring and building the provider.
            long start = TimeHelper.GetUnixTimeMilliseconds();
            if (provider == null)
                throw new TDS.Core.TDSProtocolException(0, TDS.Core.TDSErrors.GetErrNotSupportSQL(sql as string));

            // The provider must receive the parser, logger and command text before BuildResultSet,
            // which reads them.
            provider.SetParser(query.GetQuery());
            provider.SetLogger(state.Logger);
            provider.SetCommandText(commandText);
            try
            {
                IResultSet result = provider.BuildResultSet();
                // Writes a level-2 entry with the normalized SQL, the rows affected and the
                // elapsed milliseconds.
                this.state.Logger.Log(2, commandText, Remote.Common.RemoteExceptions.LocalizedMessage(
                    DaemonDataSourceFactory.ResolveName('T', 0, 1485163815, typeof(Community.CsharpSqlite.Sqlite3.WhereLevel._u)),
                    new object[]
                    {
                        ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.iftrue), 5, 1094136330), sql, StringResolver.DecodeString(1L, null, 994157577, 4), '0', 90),
                        result.GetRowsAffected(),
                        TimeHelper.GetUnixTimeMilliseconds() - start
                    }));
                res = result;
            }
            catch (Exception Ex)
            {
                // Writes a level-0 entry with the SQL and the exception's message and stack trace,
                // then rethrows, so the caller still sees the failure.
                this.state.Logger.Log(0, commandText, Remote.Common.RemoteExceptions.LocalizedMessage(
                    ResponseParser.DecodeStringFromTable(8, 851933209, 'A'),
                    new object[]
                    {
                        ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock838), 4, 1094136331), sql, StringResolver.DecodeString(12L, null, 994157583, 2), 'C', 41),
                        ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.Utilities.GetExceptionMessage(Ex), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.getfilectime), 2, 1094136380), MelmeTro.core.Utilities.GetStackTrace(Ex), 'Ȉ', 610)
                    }));

                throw Ex;
            }
            return (IResultSet)res;
        }

        public void TestConnection()
        {
        }

        public void Connect()
        {
            // Both factories are built from the same info context and registry, so SetInfoContext
            // must come first. A second Connect replaces them without closing the old ones.
            this.state.ConnectionSettings = new TypedColumnReader(state.InfoContext, state.TraceSettings);
            tableFactory = new TypedColumnWriter(state.InfoContext, state.TraceSettings);
        }

        public void Disconnect()
        {
            // The null checks let Disconnect run before Connect. The factories are closed but not
            // cleared, so a later ExecuteQuery still reaches them.
            if (state.ConnectionSettings != null)
                state.ConnectionSettings.CloseAll();
            if (tableFactory != null)
                tableFactory.CloseAll();
        }

        public IDataAccess GetNext() { return null; }
        public void CancelQuery() { }
        /// <summary>
        /// Runs once for the type, before first use. It registers the resource resolver and then
        /// creates the shared evaluation result.
        /// </summary>
        static DataAccessSession() 
        {
            QueryNormalizer2.RegisterResourceResolver();
            evaluationResult = new QueryEvaluationResult();
        }

    }

    /// <summary>
    /// Describes any query as partly supported: it gives no executable query, an empty list of
    /// unsupported elements, and null for the unsupported operations and the execution tips.
    /// </summary>
    sealed class QueryEvaluationResult : IQueryEvaluationResult
    {
        public ResultInfo GetResultInfo()
        {
            return ResultInfo.Partial;
        }
        public SQLQuery GetExecutableQuery() { return null as SQLQuery; }
        public App.Messaging.ItemList<object> GetUnsupportedElements()
        {
            // Builds a new empty list on each call, so callers may add to it without touching
            // other results.
            return new MelmeTro.core.j2cs.JavaArrayList<Object>() as JavaArrayList<Object>;
        }
        public App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>> GetUnsupportedOperations()
        {
            return null as App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>>;
        }
        public QueryEvaluationResult()
        {
        }
        static QueryEvaluationResult()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        public JavaHashtable<Object, Object> GetExecutionTips() { return null as JavaHashtable<Object, Object>; }

        /// <summary>
        /// Loads the values into the table only when key XOR salt equals 45 and returns null
        /// otherwise. For example, key 0 with salt '-' (45) gives 45 - 45 = 0, so the row is
        /// loaded.
        /// </summary>
        internal static DataRow LoadRow<T0>(T0 table, object[] values, bool acceptChanges, short key, char salt) where T0 : DataTable
        {
            if ((key ^ salt) - 45 == 0)
                return table.LoadDataRow(values, acceptChanges);
            return null;
        }
    }

}
