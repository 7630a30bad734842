/*
 * Provides the shared base for data-access providers: abstract members for connection, transaction
 * and catalog operations, plus concrete helpers that run a parsed query and turn its rows into a
 * result set. ExecuteQueryCore classifies the statement into an operation code. It then builds an
 * IQueryCursor, either one MultiQueryPageProvider over the queries produced by a configured
 * IQueryRewriter or one provider from BuildPagedResult. Finally it hands the cursor to
 * CreateResultSet or BuildResultSet, depending on the UseNewResultSetPolicy setting. Both builders
 * fetch rows, derive column metadata from schema rows, procedure columns, wildcard expansion or a
 * DELETEBY list, and either configure a PagedResultSet or return an affected-rows result. Each
 * instance lazily caches its request executor, script registry and ignored-type list, all derived
 * from ConnectionHandle, while DefaultInfoParameters is one static map shared by every instance.
 */
using System;
using System.Collections;
using EvdeFen.Sql;

using App.Messaging;

namespace App.Messaging
{
    internal abstract partial class DataAccessBase : IDataAccess, IQueryEvaluation
    {
        internal static HybridLock GenerateSchemaFilesOption = new HybridLock(1, "GenerateSchemaFiles");

        /// <summary>
        /// The same text is never added as a column name when BuildProcedureResultColumns builds
        /// procedure result columns.
        /// </summary>
        public const string RowsNextToken = "rows@next";
        /// <summary>
        /// Operation codes 0 to 4. ExecuteQueryCore assigns the same numbers as literals: 1 for
        /// insert or upsert, 2 for update or merge, 3 for delete and 4 for GETDELETED. A command
        /// type of 4 marks a stored procedure call throughout this class.
        /// </summary>
        public const int NoOperation = 0;
        public const int InsertOperation = 1;
        public const int UpdateOperation = 2;
        public const int DeleteOperation = 3;
        public const int StoredProcedureCommand = 4;
        /// <summary>
        /// Matches the affected-row count that CreateResultSet starts from when no count is known.
        /// </summary>
        public const int Unspecified = -1;
        /// <summary>
        /// Each flag is a single bit (1&lt;&lt;4, 1&lt;&lt;8, 1&lt;&lt;12, 1&lt;&lt;16,
        /// 1&lt;&lt;20, 1&lt;&lt;24), four bits apart, so flags combine with each other by OR
        /// without overlapping the operation codes 0 to 4.
        /// </summary>
        public const int BatchFlag = 16;
        public const int CacheFlag = 256;
        public const int PagedFlag = 4096;
        public const int TransactionFlag = 65536;
        public const int ExtendedFlag = 1048576;
        public const int DebugFlag = 16777216;

        /// <summary>
        /// Filled lazily by GetDefaultInfoParameters. Being public, static and mutable, any entry
        /// put into it is seen by every later caller in every instance.
        /// </summary>
        public static PropertyMap DefaultInfoParameters = null;

        private int status = -1;

        /// <summary>
        /// Cached by GetSchemaInstance on first use and never cleared, so later schema changes on
        /// the connection do not reach it.
        /// </summary>
        private ScriptRegistry scriptRegistry = null;
        /// <summary>
        /// Null means the "ignoretypes" connection property has not been read yet; MapColumnType
        /// fills it once and reuses it afterwards.
        /// </summary>
        private ItemList<string> ignoredTypes;

        /// <summary>
        /// Created by GetQueryExecutor on first use and reused for every request this instance
        /// builds.
        /// </summary>
        private RequestContext2 requestContext = null;

        /// <summary>
        /// Next provider in a chain; PrepareQuery forwards to it and GetNext exposes it.
        /// </summary>
        protected internal IDataAccess NextDataAccess = null;

        /// <summary>
        /// Most helpers dereference this without a null check, so it must be set before any query
        /// or metadata call.
        /// </summary>
        protected internal ConnectionBase ConnectionHandle = null;

        /// <summary>
        /// The cast throws InvalidCastException when a non-null connection is not a ConnectionBase;
        /// a null connection is stored as null.
        /// </summary>
        protected internal DataAccessBase(IDataConnection conn, IDataAccess next)
        {
            ConnectionHandle = (ConnectionBase)conn;
            NextDataAccess = next;
        }

        /// <summary>
        /// Only the handle is replaced; the cached executor, script registry and ignored-type list
        /// built from the previous connection are kept.
        /// </summary>
        public virtual void SetConnection(IDataConnection conn)
        {
            ConnectionHandle = (ConnectionBase)conn;
        }

        public abstract bool GetAutoCommit();

        public abstract void SetAutoCommit(bool autoCommit);

        public abstract void BeginTransaction();

        public abstract void CommitTransaction();

        public abstract void RollbackTransaction();

        public abstract int GetIsolationLevel();

        public abstract void SetIsolationLevel(int level);

        public abstract void Reset();

        public abstract string[] GetCatalogs();

        public abstract SchemaInfo[] GetSchemas(string catalogName);

        public abstract TableInfo[] GetTables(string catalogName, string schemaName, string tableNamePattern);

        public abstract TableInfo[] GetViews(string catalogName, string schemaName, string viewNamePattern);

        public abstract ColumnInfo[] GetColumns(string catalogName, string schemaName, string tableNamePattern);

        public abstract IndexInfo[] GetIndexes(string catalogName, string schemaName, string tableNamePattern);

        public abstract SpInfo[] GetProcedures(string catalogName, string schemaName, string spNamePattern);

        public abstract SpParameterInfo[] GetProcedureParameters(string catalogName, string schemaName, string spNamePattern);

        /// <summary>
        /// Delegates to the connection on every call; BuildResultSet reads the
        /// results-include-schema setting from the returned option.
        /// </summary>
        public DbOption GetDbOption()
        {
            return ConnectionHandle.CreateDbOption();
        }

        public abstract IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection qpc, int maxRows);

        public IDataAccess GetNext()
        {
            return NextDataAccess;
        }

        /// <summary>
        /// Forwards preparation down the chain and returns null when this provider is the last
        /// link.
        /// </summary>
        public virtual IResultSet PrepareQuery(SQLQuery query)
        {
           
            if (NextDataAccess != null)
            {
                return NextDataAccess.PrepareQuery(query);
            }
            return null;
        }

        public abstract void TestConnection();

        public abstract void Connect();

        public abstract void Disconnect();

        public ItemList<DataRow2> ReadMetadata(string g, bool n)
        {
            PropertyMap infoParams = new PropertyMap();
            infoParams.Put("@info", "1");
            QueryRequest p = QueryRequest.Create(this.ResolveResourcePath(g, n), infoParams);
            RequestContext2 z = this.GetQueryExecutor();
            RowBatch ae = new RowBatch();
            ResolvedObjectName ag = z.ResolveObjectName((string)p.GetTarget());
            if (ag != null)
            {
                RequestContext3 ak = z.CreateRequest(p, ae);
                z.ApplyObjectName(ak, ag);
            }

            return ae.TakeRows();
        }

        public ItemList<DataRow2> DescribeQuery(string g)
        {
            PropertyMap n = new PropertyMap();
            n.Put("@info", "1");
            return this.ExecuteQueryRows(null, null, 0, g, n, 1, RecordState.Invalid);
        }

        /// <summary>
        /// Evaluation is entirely the connection's query evaluator; overriders can answer without
        /// consulting it.
        /// </summary>
        public virtual IQueryEvaluationResult CanExecute(SQLQuery query)
        {
            return ConnectionHandle.CreateQueryEvaluation().CanExecute(query);
        }

        public IDataConnection GetConnection()
        {
            return ConnectionHandle;
        }

        /// <summary>
        /// A name containing any dot is treated as already carrying its extension. For example,
        /// schema "data/db.rsc" with g "orders" and n true gives "data/orders.rsd", while g
        /// "orders.x" gives "data/orders.x". A null g throws NullReferenceException.
        /// </summary>
        protected internal string ResolveResourcePath(string g, bool n)
        {
            if (g.IndexOf('.') >= 0)
            {
                return CombinePath(ConnectionHandle.GetEffectiveSchema(), g);
            }
            else
            {
                return CombinePath(ConnectionHandle.GetEffectiveSchema(), g) + (n ? ".rsd" : ".mirorel");
            }
        }

        /// <summary>
        /// For command type 4, the callable's procedure name is tried first, then the EXEC target,
        /// then element 2 of the parsed procedure name. An empty string is returned when none is
        /// found. Other command types use the statement's table name, or an empty string when there
        /// is no statement.
        /// </summary>
        protected internal static string GetTableNameFromQuery(SqlParser g, int n)
        {
            if (n == 4)
            {
                if (g.GetCallable() != null)
                {
                    return g.GetCallable().GetSPName();
                }
                else if (g.GetExec() != null)
                {
                    return g.GetExec().GetTableName();
                }
                string[] p = ExpressionParser.ParseProcedureName(new SqlTokenizer(g.GetOriginal()));
                if (p.Length >= 3)
                {
                    return p[2];
                }
                return "";
            }
            else
            {
                if (g.GetStatement() != null)
                {
                    return g.GetStatement().GetTableName();
                }
                return "";
            }
        }

        /// <summary>
        /// Any type listed in the "ignoretypes" property, or every type when "*" is listed, is
        /// reported as "string", and a null type also becomes "string". For example, the property
        /// "INT,Date" is stored as {"int","date"}, so "Date" maps to "string" while "text" is
        /// returned unchanged.
        /// </summary>
        protected internal string MapColumnType(string g)
        {
            string n = g;
            if (ignoredTypes == null)
            { //get the list only for the first time
                ignoredTypes = new ItemList<string>();
                string p = ConnectionHandle.GetConnectionProperty("ignoretypes");
                if (p!=null && !p.Equals(""))
                {
                    // Lowercasing here and lowercasing g before the lookup make the match
                    // case-insensitive.
                    p = p.ToLower();
                    try
                    {
                        string[] z = StringUtil.Split(p, ',');
                        for (int ae = 0; ae < z.Length; ae++)
                        {
                            ignoredTypes.Add(z[ae]);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while splitting is reported as an InvalidConnectionProperty
                        // error that quotes the lowercased value.
                        throw ErrorFactory2.Create("InvalidConnectionProperty", "Incorrect value for the connection property Ignore Types. It must be a comma-separated string of types. The following value was provided: [{0}].", p);
                    }
                }
            }
            if (ignoredTypes.Size() > 0)
            {
                if (ignoredTypes.Contains("*") || (g != null && ignoredTypes.Contains(g.ToLower())))
                {
                    n = "string";
                }
            }
            if (n == null)
            {
                n = "string";
            }
            return n;
        }

        /// <summary>
        /// When multiple schemas are supported, the fixed literal name is always used. Otherwise
        /// the connection's schema name is used, falling back to the same literal when it is null
        /// or empty. The registry is looked up once per instance.
        /// </summary>
        protected internal ScriptRegistry GetSchemaInstance()
        {
            if (scriptRegistry == null)
            {
                string g;
                if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas))
                {
                    g = "DrabeDex";
                }
                else
                {
                    g = ConnectionHandle.GetSchemaName();
                    if (StringUtil.IsNullOrEmpty(g))
                    {
                        g = "DrabeDex";
                    }
                }
                scriptRegistry = ScriptRegistry.ForShop(g);
            }
            return scriptRegistry;
        }

        /// <summary>
        /// The statement is classified only when the command is not a procedure call and the parser
        /// does not flag a stored procedure. Any other statement type, such as SELECT, keeps code
        /// 0.
        /// </summary>
        protected virtual IResultSet ExecuteQueryCore(SQLQuery g, QueryParameterCollection n, int p, string z, PropertyMap ae)
        {
            int ag = 0;
            int au = g.GetCommandType();
            SqlParser ak = g.GetQuery();
            if (au != 4 && ak.IsStoredProcedure() == false)
            {
                if (ak.GetStatementType() == StatementType.UPDATE || ak.GetStatementType() == StatementType.MERGE)
                {
                    ag = 2;
                }
                else if (ak.GetStatementType() == StatementType.INSERT || ak.GetStatementType() == StatementType.UPSERT)
                {
                    ag = 1;
                }
                else if (ak.GetStatementType() == StatementType.DELETE)
                {
                    ag = 3;
                }
                else if (ak.GetStatementType() == StatementType.GETDELETED)
                {
                    ag = 4;
                }
            }
            IQueryCursor al = null;
            try
            {
                // When a rewriter is configured and returns at least one query, a
                // MultiQueryPageProvider runs those queries. A null or empty rewrite falls back to
                // the single paged cursor.
                IQueryRewriter i = (IQueryRewriter)DataAccessRegistry.AppConfig.GetConfigAsObject(DbOptions.QuerySlicer);
                if (i == null)
                {
                    al = this.BuildPagedResult(g, n, p, ag, z, ae);
                }
                else
                {
                    SQLQuery[] Sx = i.Rewrite(ConnectionHandle, g);
                    if (Sx != null && Sx.Length != 0)
                    {
                        al = new MultiQueryPageProvider(this, Sx, n, p, ag, z, ae);
                    }
                    else
                    {
                        al = this.BuildPagedResult(g, n, p, ag, z, ae);
                    }
                }
                // The setting defaults to false, so BuildResultSet is the builder used unless the
                // setting is enabled.
                bool u = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.UseNewResultSetPolicy, false);
                if (u)
                {
                    return this.CreateResultSet(g, p, al);
                }
                else
                {
                    return this.BuildResultSet(g, p, al);
                }
            }
            catch (Exception x)
            {
                // The cursor is non-null only once it has been built, so a failure inside a result
                // builder resets it, while a failure while building the cursor leaves nothing to
                // reset.
                if (al != null)
                {
                    al.Reset();
                }
                throw x;
            }
        }

        /// <summary>
        /// Builds the result set used when the newer result-set policy is off. The target table
        /// comes from the statement, or element 2 of the procedure name for command type 4, or a
        /// "DUMMY" table otherwise. The default affected-row count of 1 applies only to the
        /// non-query path at the end.
        /// </summary>
        protected internal ResultSetBase BuildResultSet(SQLQuery g, int n, IQueryCursor p)
        {
            SqlParser z = g.GetQuery();
            SqlTable ae = null;
            int ag = 1;
            if (z.GetStatement() != null)
            {
                ae = z.GetStatement().GetTable();
            }
            else if (g.GetCommandType() == 4)
            {
                string[] ap = ExpressionParser.ParseProcedureName(new SqlTokenizer(z.GetOriginal()));
                if (ap.Length >= 3)
                {
                    ae = new SqlTable(ap[2]);
                }
            }
            if (ae == null)
            {
                ae = new SqlTable("DUMMY");
            }
            string ak = GetDbOption().GetResultsIncludeSchema();
            ItemList<DataRow2> al;
            try
            {
                al = p.FetchRows();
            }
            catch (InternalException au)
            {
                if (ConnectionHandle.GetBoolProperty("ThrowsKeyNotFound", false))
                {
                    throw au;
                }
                al = new ItemList<DataRow2>();
                ak = "";
                ag = 0;
            }
            bool an = ProviderHelper.IsStoredProcedureCall(ConnectionHandle, g);
            bool ao = ProviderHelper.IsStoredProcedureQuery(g, ConnectionHandle);
            // Row-returning statements get a paged result with column metadata; every other
            // statement falls through to one of the affected-rows branches below.
            if (z.GetSelect() != null || z.GetGetDeleted() != null || z.GetXml() != null || ao || an)
            {
                SqlParser aw;
                ISqlQueryVisitor ax = null;
                ItemList<DataRow2> be = p.GetSchemaRows();
                // Without schema rows, the mode is cleared so metadata is derived from the parsed
                // statement. With schema rows, a procedure call is forced into "FullSchema" mode
                // regardless of the configured option.
                if (!StringUtil.IsNullOrEmpty(ak) || an)
                {
                    if (be == null)
                    {
                        ak = null;
                    }
                    else if (an)
                    {
                        ak = "FullSchema";
                    }
                }
                if (StringUtil.IsNullOrEmpty(ak))
                {
                    KeyValueMap<string, ColumnInfoCollection> bn;
                    if (ao)
                    {
                        // A procedure query that reports no current columns returns an empty
                        // affected-rows result instead of a row set.
                        ColumnInfoCollection bp = p.GetCurrent();
                        if (bp.Count() == 0)
                        {
                            return new AffectedRowsResultSet(0);
                        }
                        bn = new KeyValueMap<string, ColumnInfoCollection>();
                        bn.Put(ae.GetName().ToLower(), bp);
                        aw = SqlMetadataVisitor.CreateParser(bp, ae.GetName(), false);
                    }
                    else
                    {
                        bn = ConnectionHandle.ResolveStatementColumns(z.GetStatement());
                        if (z.GetSelect() != null && z.GetSelect().IsAsteriskQuery())
                        {
                            // A SELECT * is expanded against the resolved column map so the
                            // visitor sees concrete columns.
                            aw = SqlWildcardResolver.ResolveParser(z, bn, null);
                        }
                        else if (z.GetGetDeleted() != null)
                        {
                            // For GETDELETED, the first row's DELETEBY value lists the columns to
                            // expose. For example, "Id,Name" on table Orders yields "SELECT [Id],
                            // [Name] FROM [Orders]". Without that value, every column of the
                            // table, looked up by lowercased name, is used.
                            TextBuilder bu = new TextBuilder();
                            if (al.Size() > 0)
                            {
                                string bx = al.Get(0).GetValue("DELETEBY");
                                if (!StringUtil.IsNullOrEmpty(bx))
                                {
                                    string[] ck = StringUtil.Split(bx, true, ',');
                                    for (int cl = 0; cl < ck.Length; cl++)
                                    {
                                        if (bu.Length > 0)
                                        {
                                            bu.Append(", ");
                                        }
                                        bu.Append("[").Append(ck[cl]).Append("]");
                                    }
                                }
                            }
                            string bw = ae.GetName();
                            if (bu.Length > 0)
                            {
                                aw = SqlParser.Parse("SELECT " + bu.ToString() + " FROM [" + bw + "]");
                            }
                            else
                            {
                                aw = SqlMetadataVisitor.CreateFilteredParser(bn.Get(bw.ToLower()), bw, true, z.GetStatement());
                            }
                        }
                        else
                        {
                            aw = z;
                        }
                    }
                    // The formula factory is built from the original parser z, even when aw is a
                    // rewritten or generated parser.
                    FormulaFactory bo = new FormulaFactory(ConnectionHandle);
                    bo.Build(z, null);
                    ax = new SqlMetadataVisitor(ConnectionHandle, bo, ae.GetCatalog(), ae.GetSchema(), ae.GetName(), bn);
                }
                else if (StringHelper.EqualsIgnoreCase(ak, "FullSchema"))
                {
                    ax = new MetadataVisitor(ConnectionHandle, ae.GetName(), al, be);
                    aw = SqlMetadataVisitor.CreateFilteredParser(((MetadataVisitor)ax).GetMetadata(), ae.GetName(), false, z.GetStatement());
                }
                else
                {
                    throw new MirorelException("", ErrorFactory2.Format("Keyword not supported: '{0}'", ak));
                }
                // The visitor runs only when the chosen parser actually has a SELECT; otherwise
                // metadata is left as the parser built it.
                if (aw.GetSelect() != null)
                {
                    aw.GetSelect().Accept(ax);
                }

                // Include table alias or full column names for join queries according to
                // ADOOpsFullColumnNameForJoins & ADOOpsTableAliasAsPrefix
                bool bg = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ADOOpsFullColumnNameForJoins, false);
                bool bk = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ADOOpsTableAliasAsPrefix, true);
                // Column qualification is switched on only for join queries, so single-table
                // results keep plain column names.
                bool bl = z.GetStatement() != null && z.GetStatement().IsJoinQuery();
                // The cursor becomes the page source so later pages can be fetched on demand. Rows
                // affected is -1 for row-returning results, and pages are cached only when n marks
                // a keyed result. Initialize must run after all the setters.
                PagedResultSet de = new PagedResultSet(aw.GetStatement(), ConnectionHandle, null);
                de.ReplaceRows(al);
                de.SetPageSource(p);
                de.SetRowsAffected(-1);
                de.SetCachePages(ResultFlags.IsKeyed(n));
                de.SetBareNames(bg);
                de.SetTableAliasUse(bk);
                de.SetQualifyColumns(bl);
                de.Initialize();
                return de;
            }
            else if (ProviderHelper.HasSelectSubquery(z.GetStatement()))
            {
                // Counts the rows in the "LastResultInfo" bulk table whose Success value is the
                // boolean true. For example, values true, false and true give 2; non-boolean
                // values are not counted.
                IResultSet bq = ConnectionHandle.GetBulkRowsTable().QueryRows("LastResultInfo");
                int or = new ColumnInfoCollection(bq.GetMetadata()).FindColumnIndex("Success", null);
                int os = 0;
                while (bq.Next())
                {
                    object ot = bq.GetValue(or, 3);
                    if (ot is bool && (bool)ot)
                    {
                        os++;
                    }
                }
                return new AffectedRowsResultSet(null, os);
            }
            else
            {
                // An empty row list is passed as null, so the result carries only the count.
                if (al.Size() <= 0)
                {
                    al = null;
                }
                return new AffectedRowsResultSet(al, ag);
            }
        }

        protected internal IResultSet CreateResultSet(SQLQuery g, int n, IQueryCursor p)
        {
            SqlParser z = g.GetQuery();
            SqlTable ae = this.GetTargetTable(z, g.GetCommandType());
            int ag = -1;
            if (ae == null)
            {
                ae = new SqlTable("DUMMY");
            }
            ItemList<DataRow2> ak = null;
            try
            {
                ak = p.FetchRows();
            }
            catch (InternalException notFound)
            {
                // Without ThrowsKeyNotFound, a not-found error yields no rows. UPDATE, INSERT and
                // DELETE statements then report 0 affected rows, while any other statement keeps
                // -1.
                if (ConnectionHandle.GetBoolProperty("ThrowsKeyNotFound", false))
                {
                    throw notFound;
                }
                else
                {
                    ak = new ItemList<DataRow2>();
                    if (z.GetStatement() != null)
                    {
                        if (z.GetUpdate() != null || z.GetInsert() != null || z.GetDelete() != null)
                        {
                            ag = 0;
                        }
                    }
                }
            }

            // Statements with a SELECT subquery return a count-only result here, before any row
            // processing.
            PagedResultSet al = this.TryBuildBatchResult(z.GetStatement(), ae, g.GetBatchId());
            if (al != null)
            {
                return al; 
            }

            ItemList<DataRow2> an = p.GetSchemaRows();

            // remove the affected rows entry from the result set
            if (ak != null && ak.Size() > 0)
            {
                string n3 = ak.Get(0).GetValue("@affectedrows");
                if (!StringUtil.IsNullOrEmpty(n3))
                {
                    ag = StringUtil.ParseInt(n3, -1);
                    ak.RemoveAt(0);
                }
            }

            ISqlQueryVisitor ap = null;
            SqlQueryStatement ao = null;
            KeyValueMap<string, ColumnInfoCollection> au = null;
            // Schema rows, when present, take precedence over any metadata derived from the parsed
            // statement.
            if (an != null && an.Size() > 0)
            {
                ap = new MetadataVisitor(ConnectionHandle, ae.GetName(), ak, an);
                ao = SqlMetadataVisitor.CreateFilteredParser(((MetadataVisitor)ap).GetMetadata(), ae.GetName(), false, z.GetStatement()).GetSelect();
            }
            else
            {
                if (z.GetSelect() != null)
                {
                    au = ConnectionHandle.ResolveStatementColumns(z.GetStatement());
                    if (z.GetSelect().IsAsteriskQuery())
                    {
                        ao = SqlWildcardResolver.ResolveParser(z, au, null).GetSelect();
                    }
                    else
                    {
                        ao = z.GetSelect();
                    }
                }
                else if (z.GetGetDeleted() != null)
                {
                    // Uses the same DELETEBY rule as BuildResultSet. For example, "Id,Name" on
                    // Orders becomes "SELECT [Id], [Name] FROM [Orders]", and without it the
                    // table's resolved columns are used.
                    au = ConnectionHandle.ResolveStatementColumns(z.GetStatement());
                    TextBuilder bl = new TextBuilder();
                    if (ak.Size() > 0)
                    {
                        string bo = ak.Get(0).GetValue("DELETEBY");
                        if (!StringUtil.IsNullOrEmpty(bo))
                        {
                            string[] bn = StringUtil.Split(bo, true, ',');
                            for (int bu = 0; bu < bn.Length; bu++)
                            {
                                if (bl.Length > 0)
                                {
                                    bl.Append(", ");
                                }
                                bl.Append("[").Append(bn[bu]).Append("]");
                            }
                        }
                    }
                    string bw = ae.GetName();
                    if (bl.Length > 0)
                    {
                        ao = SqlParser.Parse("SELECT " + bl.ToString() + " FROM [" + bw + "]").GetSelect();
                    }
                    else
                    {
                        ao = SqlMetadataVisitor.CreateFilteredParser(au.Get(bw.ToLower()), bw, true, z.GetStatement()).GetSelect();
                    }
                }
                else if (ProviderHelper.IsStoredProcedureQuery(g, ConnectionHandle))
                {
                    // A procedure query with no current columns leaves the statement null, so the
                    // result has no column metadata.
                    ColumnInfoCollection bx = p.GetCurrent();
                    if (bx.Count() > 0)
                    {
                        au = new KeyValueMap<string, ColumnInfoCollection>();
                        au.Put(ae.GetName().ToLower(), bx);
                        ao = SqlMetadataVisitor.CreateParser(bx, ae.GetName(), false).GetSelect();
                    }
                    else
                    {
                        ao = null;
                    }
                    
                }
                else
                {
                    // Non-query statements store their count on the connection's metadata loader
                    // and return neither a statement nor rows.
                    this.RecordLastResult(ae, ak, ag, g.GetBatchId());
                    ao = null;
                    ak = null;
                }
                // A visitor is built only when there is a statement to visit; without one, no
                // column metadata is applied.
                if (ao != null)
                {
                    FormulaFactory bo = new FormulaFactory(ConnectionHandle);
                    bo.Build(z, null);
                    ap = new SqlMetadataVisitor(ConnectionHandle, bo, ae.GetCatalog(), ae.GetSchema(), ae.GetName(), au);
                }
                else
                {
                    ap = null;
                }
            }
            if (ao != null && ap != null)
            {
                ao.Accept(ap);
            }

            // Include table alias or full column names for join queries according to
            // ADOOpsFullColumnNameForJoins & ADOOpsTableAliasAsPrefix
            bool aw = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ADOOpsFullColumnNameForJoins, false);
            bool ax = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ADOOpsTableAliasAsPrefix, true);
            bool be = z.GetStatement() != null && z.GetStatement().IsJoinQuery();
            // A PagedResultSet is returned in every path that gets here, including non-query
            // statements with a null statement and null rows, where it only carries the affected
            // count.
            al = new PagedResultSet(ao, ConnectionHandle, null);
            al.ReplaceRows(ak);
            al.SetPageSource(p);
            al.SetRowsAffected(ag);
            al.SetCachePages(ResultFlags.IsKeyed(n));
            al.SetBareNames(aw);
            al.SetTableAliasUse(ax);
            al.SetQualifyColumns(be);
            al.Initialize();
            return al;
        }

        /// <summary>
        /// Returns null when g has no SELECT subquery, so the caller continues with normal
        /// processing. Otherwise it counts the "LastResultInfo" rows whose Success value is true,
        /// records that count with the batch id and returns a row-less result carrying it.
        /// </summary>
        private PagedResultSet TryBuildBatchResult(SqlStatement g, SqlTable n, string p)
        {
            if (ProviderHelper.HasSelectSubquery(g))
            {
                IResultSet z = ConnectionHandle.GetBulkRowsTable().QueryRows("LastResultInfo");
                int ae = new ColumnInfoCollection(z.GetMetadata()).FindColumnIndex("Success", null);
                int ag = 0;
                while (z.Next())
                {
                    object ak = z.GetValue(ae, 3);
                    if (ak is bool && (bool)ak)
                    {
                        ag++;
                    }
                }
                PagedResultSet al = new PagedResultSet((ItemList<DataRow2>)null, null, null, null);
                al.SetRowsAffected(ag);
                this.RecordLastResult(n, null, ag, p);
                return al;
            }
            return null;
        }

        /// <summary>
        /// Unlike the table logic in BuildResultSet, this method never returns null. A procedure
        /// name with fewer than three parts, or a missing statement, gives the "DUMMY" table.
        /// </summary>
        private SqlTable GetTargetTable(SqlParser g, int n)
        {
            if (n == 4)
            {
                string[] p = ExpressionParser.ParseProcedureName(new SqlTokenizer(g.GetOriginal()));
                if (p.Length >= 3)
                {
                    return new SqlTable(p[2]);
                }
            }
            else if (g.GetStatement() != null)
            {
                return g.GetStatement().GetTable();
            }
            return new SqlTable("DUMMY");
        }

        private void RecordLastResult(SqlTable g, ItemList<DataRow2> n, int p, string z)
        {
            // The loader receives the batch id before the rows, unlike the parameter order of this
            // method.
            ConnectionHandle.GetMetadataLoader().SetResult(g, z, n, p);
        }

        /// <summary>
        /// Builds the request into a RowBatch and gets the row source from the overridable
        /// CreateRowSource. It wraps that source in a RetryingPageSource and flushes it. The first
        /// collected validation error is thrown; otherwise the rows are read from the unwrapped
        /// source.
        /// </summary>
        protected internal ItemList<DataRow2> ExecuteQueryRows(SQLQuery g, QueryParameterCollection n, int p, object z, PropertyMap ae, int ag, RecordState ak)
        {
            RowBatch al = new RowBatch();
            QueryRequest an = new QueryRequest(g, n, p, z, ag, ak, ae);
            RequestContext3 ao = this.GetQueryExecutor().CreateRequest(an, al);
            IFlushable ap = this.CreateRowSource(ao, z, ae);
            RetryingPageSource aw = new RetryingPageSource(ConnectionHandle, ap);
            aw.Flush();
            ItemList<ValidationException> au = aw.GetErrors();
            if (au.Size() > 0)
            {
                throw au.Get(0);
            }
            return ap.FetchRetrying();
        }

        /// <summary>
        /// Looks for a folder of driver assemblies at the connection's location after expanding
        /// environment variables. The location itself is used when it holds any .dll file, and its
        /// "bin" subfolder is used only when that folder exists and holds any .dll. Any failure
        /// while checking paths leaves the folder null, and an engine is still returned.
        /// </summary>
        public static TemplateEngine FindDriverAssembly(ConnectionBase g)
        {
            string mode = null;
            try
            {
                string jdbcUrl = StringUtil.ExpandEnvironmentVariables(g.GetLocation());
                if (!StringUtil.IsNullOrEmpty(jdbcUrl))
                {
                    string path = StringUtil.CombinePath(jdbcUrl, "bin");
                    if (StringUtil.GetFiles(jdbcUrl, "*.dll").Length != 0)
                    {
                        mode = jdbcUrl;
                    }
                    else if (StringUtil.DirectoryExists(path) && StringUtil.GetFiles(path, "*.dll").Length != 0)
                    {
                        mode = path;
                    }
                }
            }
            catch (Exception)
            {
                // Bad URL - suppress the exception.
            }

            return new TemplateEngine(null, mode, GetDriverFactory());
        }

        /// <summary>
        /// Only null triggers the connection's catalog; an empty string is returned as given.
        /// </summary>
        protected internal string GetCatalogOrDefault(string g)
        {
            if (g == null)
            {
                g = ConnectionHandle.GetCatalogName();
            }
            return g;
        }

        /// <summary>
        /// Only null triggers the connection's schema; an empty string is returned as given.
        /// </summary>
        protected internal string GetSchemaOrDefault(string g)
        {
            if (g == null)
            {
                g = ConnectionHandle.GetSchemaName();
            }
            return g;
        }

        /// <summary>
        /// Strips a trailing "db.rsc" and then one trailing slash before joining. For example,
        /// ("data/db.rsc", "orders") gives "data/orders", ("", "orders") gives "orders", and
        /// ("data", "/x") gives "data/x". A null argument throws NullReferenceException.
        /// </summary>
        protected internal static string CombinePath(string g, string n)
        {
            if (g.EndsWith("db.rsc"))
            {
                g = StringHelper.Substring(g, 0, g.Length - "db.rsc".Length);
            }
            if (g.EndsWith("/"))
            {
                g = StringHelper.Substring(g, 0, g.Length - 1);
            }
            if (n.StartsWith("/"))
            {
                return g + n;
            }
            else if (!StringUtil.IsNullOrEmpty(g))
            {
                return g + "/" + n;
            }
            return n;
        }

        /// <summary>
        /// Overriding this changes the row source that ExecuteQueryRows flushes and reads from.
        /// </summary>
        public virtual IFlushable CreateRowSource(RequestContext3 metadata, object outColumns, PropertyMap options)
        {
            return new SimplePageRequest(this.GetQueryExecutor(), metadata, outColumns, options);
        }

        /// <summary>
        /// The map is created on first call and the same instance is returned on every later call.
        /// </summary>
        protected internal static PropertyMap GetDefaultInfoParameters()
        {
            if (DefaultInfoParameters == null)
            {
                DefaultInfoParameters = new PropertyMap();
                DefaultInfoParameters.Put("@info", "1");
            }
            return DefaultInfoParameters;
        }

        /// <summary>
        /// The list stores flat key/value pairs, such as [k0, v0, k1, v1]. A case-insensitive key
        /// match replaces the value that follows it. For example, ["A","1"] upserted with ("a","2")
        /// becomes ["A","2"]. A null or empty key or value is ignored.
        /// </summary>
        protected internal static void UpsertPair(ItemList<string> p, string n, string z)
        {
            if (StringUtil.IsNullOrEmpty(n) || StringUtil.IsNullOrEmpty(z))
            {
                return;
            }
            if (p == null)
            {
                p = new ItemList<string>();
            }
            int ae = IndexOfKey(p, n);
            if (ae > -1)
            {
                p.Set(ae + 1, z);
                return;
            }
            p.Add(n);
            p.Add(z);
        }

        /// <summary>
        /// Only even positions are compared, so values are never mistaken for keys. Returns the
        /// key's index, or -1 when no key matches case-insensitively.
        /// </summary>
        protected internal static int IndexOfKey(ItemList<string> p, string n)
        {
            int count = p.Size();
            for (int i = 0; i < count; i += 2)
            {
                string item = p.Get(i);
                if (n.Equals(item, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The UseNewHttpApi setting, off by default, selects PagedRequest. Otherwise
        /// IteratorPageRequest is used, which also receives the query.
        /// </summary>
        internal virtual IFlushable CreateRowSourceForApi(RequestContext3 p, object n, SQLQuery q, PropertyMap z, IEventTarget ae)
        {
            bool ag = DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.UseNewHttpApi, false);
            if (ag)
            {
                return new PagedRequest(GetQueryExecutor(), p, n, z, ae);
            }
            return new IteratorPageRequest(GetQueryExecutor(), p, n, z, q, ae);
        }

        /// <summary>
        /// QueryRequest takes the target before the operation code, so z and ae swap places here.
        /// The paging mode defaults to the sequential policy. Parallel mode creates its request
        /// without a row batch, while sequential mode collects rows into a RowBatch.
        /// </summary>
        internal IQueryCursor BuildPagedResult(SQLQuery g, QueryParameterCollection n, int p, int z, string ae, PropertyMap ag)
        {
            QueryRequest ak = new QueryRequest(g, n, p, ae, z, RecordState.Deleted, ag);
            ThreadPolicy al = (ThreadPolicy)DataAccessRegistry.AppConfig.GetConfigAsObject(DbOptions.PagingMode, ThreadPolicy.SequentialPolicy);

            if (al.ResolveThreadCount(ConnectionHandle, g) == ThreadPolicy.ParallelMode)
            {
                RequestContext3 an = this.GetQueryExecutor().CreateRequest(ak, null);
                return new ThreadedPageProvider(this, ConnectionHandle, an, ak.GetOptions(), ak.GetQuery(), ae, ak.GetBehavior());
            }
            RowBatch ao = new RowBatch();
            RequestContext3 ap = this.GetQueryExecutor().CreateRequest(ak, ao);
            return new SequentialPageProvider(this, ConnectionHandle, ap, ak.GetOptions(), ak.GetQuery(), ae, ak.GetBehavior());
        }

        private static DriverFactory GetDriverFactory()
        {
            // Every driver engine is built with the factory that PseudoTypeResolver.GetInstance
            // returns.
            return PseudoTypeResolver.GetInstance();
        }

        /// <summary>
        /// Linear, case-insensitive scan; used to avoid adding a procedure result column twice.
        /// </summary>
        private bool ContainsName(ItemList<string> g, string n)
        {
            using (ItemEnumerator2<string> p = g.Iterate())
            {
                while (p.MoveNext())
                {
                    if (StringUtil.EqualsIgnoreCase(p.s, n))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first row is checked. A lookup that throws MirorelException counts as "not a
        /// schema result", as does a null or empty list.
        /// </summary>
        private bool IsSchemaResult(ItemList<DataRow2> g)
        {
            if (g != null && g.Size() > 0)
            {
                DataRow2 n = g.Get(0);
                try
                {
                    if (n.GetValue("@isschema") != null)
                    {
                        return true;
                    }
                }
                catch (MirorelException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// The executor is bound to the connection held when it is first created.
        /// </summary>
        internal RequestContext2 GetQueryExecutor()
        {
            if (requestContext == null)
            {
                requestContext = new RequestContext2(ConnectionHandle, this);
            }
            return requestContext;
        }

        /// <summary>
        /// Output parameters with parameter type 4 become columns first. The columns that follow
        /// are string columns of size 2000, numbered from 0, and come either from the sorted keys
        /// of an indexed first row or from the names in every row. A name appearing several times
        /// in a row adds a "name#" column plus "name#1" to "name#n". For example, Tag appearing
        /// twice adds "Tag#", "Tag#1" and "Tag#2".
        /// </summary>
        private ColumnInfoCollection BuildProcedureResultColumns(string g, string n, string p, ItemList<DataRow2> z)
        {
            ParameterInfoList ae = ConnectionHandle.FindProcedureParameters(g, n, p);
            ItemList<ColumnInfo> ag = new ItemList<ColumnInfo>();
            ItemList<string> addedNames = new ItemList<string>();
            if (ae.Count() > 0)
            {
                for (int au = 0; au < ae.Count(); au++)
                {
                    if (ae.GetParamTypeAt(au) == 4)
                    {
                        string ak = ae.GetParamCatalogAt(au);
                        string al = ae.GetParamSchemaAt(au);
                        string an = ae.GetParamProcedureAt(au);
                        string ao = ae.GetParameterNameAt(au);
                        int ap = ae.GetColumnSizeAt(au);
                        int aw = ae.GetOrdinalAt(au);
                        string ax = SqlMetadataHelper.MapCodeToTypeName(ae.GetDataTypeAt(au));
                        ag.Add(SqlMetadataHelper.CreateColumnInfoFull(ak, al, an, ao, string.Concat(ap), aw, ax, false, true, null, "", "", "", false, null, false));
                        addedNames.Add(ao);
                    }
                }
            }
            string catalog = g;
            if (catalog == null)
            {
                catalog = ConnectionHandle.GetCatalogName();
            }
            string schema = n;
            if (schema == null)
            {
                schema = ConnectionHandle.GetSchemaName();
            }
            int ag2 = 0;

            System.Collections.Hashtable ht = null;
            if (z != null && z.Size() > 0 && ((MirorelItemView)z.Get(0)).IsIndexed())
            {
                ht = ((MirorelItemView)z.Get(0)).GetHashtable();
            }
            if (ht != null)
            {
                // Keys are sorted before their columns are numbered, so column order follows the
                // comparer rather than insertion order.
                KeyOrderComparer bk = new KeyOrderComparer(ht);
                bk.Sort();
                for (int bl = 0; bl < bk.Count(); bl++)
                {
                    ag.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, p, bk.GetItem(bl), "2000", ag2++, "string", false, true, null, "", "", "", false, null, false));
                }
            }
            else
            {
                using (ItemEnumerator2<DataRow2> bn = z.Iterate())
                {
                    while (bn.MoveNext())
                    {
                        DataRow2 bo = bn.s;
                        var coumn = bo.GetNames();
                        foreach (string cm in coumn)
                        {
                            int count = ht == null ? bo.GetCount(cm) : 1;
                            // With tracing on, repeated names are collapsed to a single column.
                            if (ConnectionHandle.IsTraceEnabled())
                            {
                                count = count > 0 ? 1 : 0;
                            }
                            if (count > 1)
                            {
                                string ck = cm + "#";
                                if (!ContainsName(addedNames, ck))
                                {
                                    ag.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, p, ck, "2000", ag2++, "string", false, true, null, "", "", "", false, null, false));
                                    addedNames.Add(ck);
                                }
                            }
                            for (int cn = 0; cn < count; cn++)
                            {
                                string co;
                                if (count > 1)
                                {
                                    co = cm + "#" + StringUtil.IntToString(cn + 1);
                                }
                                else
                                {
                                    co = cm;
                                }
                                // The "rows@next" entry and names already added are not turned
                                // into columns.
                                if (!StringUtil.EqualsIgnoreCase(co, "rows@next") && !ContainsName(addedNames, co))
                                {
                                    ag.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, p, co, "2000", ag2++, "string", false, true, null, "", "", "", false, null, false));
                                    addedNames.Add(co);
                                }
                            }
                        }
                    }
                }
            }
            return new ColumnInfoCollection(ag.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Only SELECT and GETDELETED count as non-modifying; every other statement type, including
        /// any unlisted one, returns true.
        /// </summary>
        private static bool IsModifyingStatement(SQLQuery g)
        {
            switch (g.GetQuery().GetStatementType())
            {
                case StatementType.SELECT:
                case StatementType.GETDELETED:
                    {
                        return false;
                    }
            }
            return true;
        }
    }
}
