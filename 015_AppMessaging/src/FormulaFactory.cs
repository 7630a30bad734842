/*
 * Builds the per-query formula evaluators for computed select columns, and wraps an inner data
 * access layer so that query results carry them. FormulaFactory walks a statement's columns,
 * recursing into nested formula arguments and subqueries. It stores a FormulaEvaluator or a
 * constant value under each column's upper-cased alias. DelegatingDataAccess passes transaction,
 * metadata and connection calls to the inner IDataAccess when there is one; otherwise these calls
 * do nothing or return empty values. Its ExecuteQuery rewrites the select, runs it on the inner
 * layer, groups the result metadata by table, builds a FormulaFactory and runs SqlMetadataVisitor
 * before wrapping the result. Selects without a table and union selects take their own paths.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class FormulaFactory : IFormulaFactory
    {
        private ConnectionBase connection;
        private string resolverMode;
        /// <summary>
        /// Both maps are keyed by the upper-cased alias, and the lookups upper-case the requested
        /// name the same way, so "total" and "TOTAL" find the same entry.
        /// </summary>
        private KeyValueMap<string, IFormula> formulas = new KeyValueMap<string, IFormula>();
        private KeyValueMap<string, SqlValue> values = new KeyValueMap<string, SqlValue>();

        public FormulaFactory(ConnectionBase connection)
        {
            this.connection = connection;
            resolverMode = null;
        }

        /// <summary>
        /// No evaluator is built here. The method returns what the last Initialize collected, or
        /// null for an unknown name.
        /// </summary>
        public IFormula CreateFormula(string name)
        {
            string key = name.ToUpper();

            if (formulas.ContainsKey(key))
            {
                return formulas.Get(key);
            }

            return null;
        }

        /// <summary>
        /// Returns the constant value collected for the alias, or null when there is none.
        /// </summary>
        public SqlValue CreateValue(string name)
        {
            string key = name.ToUpper();

            if (values.ContainsKey(key))
            {
                return values.Get(key);
            }

            return null;
        }

        /// <summary>
        /// Must be called before Build to take effect. A non-null mode overrides the
        /// SourceResolvesFunctions option for every evaluator built afterwards.
        /// </summary>
        public void SetResolverMode(string mode)
        {
            resolverMode = mode;
        }

        public void Build(SqlParser parser, KeyValueMap<string, ColumnInfoCollection> tableColumns)
        {
            this.Initialize(parser.GetStatement(), tableColumns);
        }

        /// <summary>
        /// Clears earlier results, so each Build replaces the factory's contents. A null table map
        /// becomes an empty one. A caller's map is filled in place as CollectFormulas fetches table
        /// columns.
        /// </summary>
        public void Initialize(SqlStatement statement, KeyValueMap<string, ColumnInfoCollection> tableColumns)
        {
            if (tableColumns == null)
            {
                tableColumns = new KeyValueMap<string, ColumnInfoCollection>();
            }

            formulas.Clear();
            values.Clear();
            CollectFormulas(statement, tableColumns);
        }

        /// <summary>
        /// Only select statements, and cache statements that wrap a query, contribute columns; any
        /// other statement kind adds nothing.
        /// </summary>
        private void CollectFormulas(SqlStatement statement, KeyValueMap<string, ColumnInfoCollection> tableColumns)
        {
            SqlCollection<SqlColumn> columns = null;
            SqlTable table = null;

            if (statement is SqlSelectStatement)
            {
                columns = statement.GetColumns();
                table = statement.GetTable();
            }
            else
            if (statement is SqlCacheStatement && ((SqlCacheStatement)(object)statement).GetCacheStatement() != null)
            {
                columns = ((SqlCacheStatement)(object)statement).GetCacheStatement().GetColumns();
                table = ((SqlCacheStatement)(object)statement).GetCacheStatement().GetTable();
            }

            if (columns != null)
            {
                string catalog = null;
                string schema = null;
                // Without a table, tableName stays empty and the evaluators get no table metadata.
                string tableName = "";

                if (table != null)
                {
                    catalog = table.GetCatalog();
                    schema = table.GetSchema();
                    tableName = table.GetValidName();
                }

                for (int index = 0; columns != null && index < columns.Size(); index++)
                {
                    SqlColumn column = columns.Get(index);
                    ColumnInfoCollection metadata = null;

                    if (column is SqlFormulaColumn || column is SqlOperationColumn)
                    {
                        SqlFormulaColumn formula;
                        string functionMode;

                        // Table columns are looked up under the lower-cased table name. They are
                        // fetched from the connection once and stored in the shared map, so later
                        // columns and recursive calls reuse them.
                        if (!StringUtil.IsNullOrEmpty(tableName))
                        {
                            string key = tableName.ToLower();

                            if (tableColumns.ContainsKey(key))
                            {
                                metadata = tableColumns.Get(key);
                            }
                            else
                            {
                                metadata = connection.FindColumns(catalog, schema, tableName);
                                tableColumns.Put(key, metadata);
                            }
                        }

                        if (column is SqlFormulaColumn)
                        {
                            formula = (SqlFormulaColumn)(object)column;

                            for (int parameterIndex = 0; parameterIndex < formula.GetParameters().Size(); parameterIndex++)
                            {
                                SqlExpression parameter = formula.GetParameters().Get(parameterIndex);

                                // Each nested formula argument other than DISTINCT is wrapped in a
                                // one-column select over the outer statement's table and collected
                                // recursively, so it gets its own entry under its own alias.
                                if ((object)parameter is SqlFormulaColumn && !StringUtil.EqualsIgnoreCase(((SqlFormulaColumn)(object)parameter).GetColumnName(), "DISTINCT"))
                                {
                                    SqlSelectStatement nested = new SqlSelectStatement((Dialect)null);
                                    SqlCollection<SqlColumn> nestedColumns = new SqlCollection<SqlColumn>();

                                    nestedColumns.Add((SqlColumn)(object)parameter);
                                    nested.SetColumns(nestedColumns);
                                    nested.SetTable(statement.GetTable());
                                    CollectFormulas((SqlStatement)nested, tableColumns);
                                }
                            }
                        }
                        else
                        if (column is SqlOperationColumn)
                        {
                            // An operation column becomes a formula named "EXPR" whose single
                            // parameter is the column's expression, keeping the alias when there
                            // is a non-empty one.
                            SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();

                            parameters.Add(column.GetExpr());
                            string alias = null;

                            if (column.HasAlias())
                            {
                                alias = column.GetAlias();
                            }

                            if (!StringUtil.IsNullOrEmpty(alias))
                            {
                                formula = new SqlFormulaColumn("EXPR", alias, parameters);
                            }
                            else
                            {
                                formula = new SqlFormulaColumn("EXPR", parameters);
                            }
                        }
                        else
                        {
                            throw ErrorFactory2.Create("Invalid column name '{0}'.", column.GetColumnName(), System.Array.Empty<object>());
                        }

                        // A mode set with SetResolverMode wins; otherwise the
                        // SourceResolvesFunctions option is used, defaulting to an empty string.
                        if (resolverMode == null)
                        {
                            functionMode = DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.SourceResolvesFunctions, "");
                        }
                        else
                        {
                            functionMode = resolverMode;
                        }

                        // Outer formulas are built with the given statement, while nested ones get
                        // the one-column select built above. Create validates the function, so an
                        // unknown function or a wrong argument count throws here and stops the
                        // whole collection.
                        formulas.Put(column.GetAlias().ToUpper(), FormulaEvaluator.Create(connection, statement, formula, tableName, metadata, functionMode));
                    }
                    else
                    if (column is SqlConstantColumn)
                    {
                        // Constant columns are evaluated once here and stored as values, not as
                        // evaluators.
                        values.Put(column.GetAlias().ToUpper(), column.Evaluate());
                    }
                    else
                    if (column is SqlSubQueryColumn)
                    {
                        // A subquery column is collected from its inner query, so formulas inside
                        // it are stored alongside the outer ones.
                        SqlSubQueryExpression subQuery = (SqlSubQueryExpression)(object)((SqlSubQueryColumn)(object)column).GetExpr();

                        if (subQuery != null)
                        {
                            CollectFormulas(subQuery.GetQuery(), tableColumns);
                        }
                    }
                }
            }
        }
    }

    internal class DelegatingDataAccess : IDataAccess
    {
        protected internal IDataAccess inner;
        protected internal ConnectionBase connection;

        public DelegatingDataAccess(IDataConnection dataConnection, IDataAccess next)
        {
            // The connection must be a ConnectionBase; any other IDataConnection makes this cast
            // throw.
            connection = (ConnectionBase)dataConnection;
            inner = next;
        }

        public DbOption GetDbOption()
        {
            return connection.CreateDbOption();
        }

        /// <summary>
        /// With no inner layer, auto-commit reports true.
        /// </summary>
        public bool GetAutoCommit()
        {
            return inner == null || inner.GetAutoCommit();
        }

        public void SetAutoCommit(bool autoCommit)
        {
            if (inner != null)
            {
                inner.SetAutoCommit(autoCommit);
            }
        }

        public void BeginTransaction()
        {
            if (inner != null)
            {
                inner.BeginTransaction();
            }
        }

        public void CommitTransaction()
        {
            if (inner != null)
            {
                inner.CommitTransaction();
            }
        }

        public void RollbackTransaction()
        {
            if (inner != null)
            {
                inner.RollbackTransaction();
            }
        }

        public int GetIsolationLevel()
        {
            if (inner != null)
            {
                return inner.GetIsolationLevel();
            }

            // With no inner layer, the isolation level reports 0.
            return 0;
        }

        public void SetIsolationLevel(int level)
        {
            if (inner != null)
            {
                inner.SetIsolationLevel(level);
            }
        }

        public void Reset()
        {
        }

        public string[] GetCatalogs()
        {
            if (inner != null)
            {
                return inner.GetCatalogs();
            }

            return new string[0];
        }

        public SchemaInfo[] GetSchemas(string catalog)
        {
            if (inner != null)
            {
                return inner.GetSchemas(catalog);
            }

            return new SchemaInfo[0];
        }

        public TableInfo[] GetTables(string catalog, string schema, string table)
        {
            if (inner != null)
            {
                return inner.GetTables(catalog, schema, table);
            }

            return new TableInfo[0];
        }

        public TableInfo[] GetViews(string catalog, string schema, string view)
        {
            if (inner != null)
            {
                return inner.GetViews(catalog, schema, view);
            }

            return new TableInfo[0];
        }

        public ColumnInfo[] GetColumns(string catalog, string schema, string table)
        {
            if (inner != null)
            {
                return inner.GetColumns(catalog, schema, table);
            }

            return new ColumnInfo[0];
        }

        public IndexInfo[] GetIndexes(string catalog, string schema, string table)
        {
            if (inner != null)
            {
                return inner.GetIndexes(catalog, schema, table);
            }

            return new IndexInfo[0];
        }

        public SpInfo[] GetProcedures(string catalog, string schema, string procedure)
        {
            if (inner != null)
            {
                return inner.GetProcedures(catalog, schema, procedure);
            }

            return new SpInfo[0];
        }

        public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
        {
            if (inner != null)
            {
                return inner.GetProcedureParameters(catalog, schema, procedure);
            }

            return new SpParameterInfo[0];
        }

        public IResultSet PrepareQuery(SQLQuery query)
        {
            if (inner != null)
            {
                return inner.PrepareQuery(query);
            }

            return null;
        }

        /// <summary>
        /// Stored procedure calls skip all rewriting when there is an inner layer.
        /// </summary>
        public IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int behavior)
        {
            if (ProviderHelper.IsStoredProcedureCall(connection, query) && inner != null)
            {
                return inner.ExecuteQuery(query, parameters, behavior);
            }

            SqlParser parser = query.GetQuery();

            // A select whose table name is empty is answered locally, unless the connection's
            // transport flag or the SupportNoTableQuery option (default false) is set.
            if (!connection.GetTransportFlag() && !DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportNoTableQuery, false) && parser.GetSelect() != null && parser.GetSelect().GetTableName().Equals(""))
            {
                return CreateNoTableResult(parser);
            }

            if (parser.GetSelect() is SqlSelectUnionStatement)
            {
                return ExecuteUnionQuery(query, parameters, behavior);
            }

            SqlParser modified = parser;

            if (parser.GetSelect() != null)
            {
                // The select is rewritten on a clone. Parameters are bound into it unless the
                // behavior flags are strict. The rebuilt SQLQuery keeps the original command type,
                // query id and batch id.
                modified = ApplyAliasContext(parser);

                if (!ResultFlags.IsStrict(behavior))
                {
                    ProviderHelper.BindStatementParameters(modified, parameters, DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT));
                }

                query = new SQLQuery(modified, query.GetCommandType(), query.GetQueryId(), query.GetBatchId());
            }

            IResultSet result = null;

            if (inner != null)
            {
                result = inner.ExecuteQuery(query, parameters, behavior);
            }
            else
            {
                // Without an inner layer nothing can run, so null is returned.
                return null;
            }

            try
            {
                // The metadata pass below works on the parser as received, not on the rewritten
                // copy sent to the inner layer.
                SqlStatement statement = parser.GetStatement();
                SqlTable table = null;

                if (statement != null)
                {
                    table = statement.GetTable();
                }

                // A table with an empty name is used when the statement has none, so the
                // GetValidName, GetCatalog and GetSchema calls below always have an object.
                if (table == null)
                {
                    table = new SqlTable("");
                }

                if (parser.GetSelect() != null)
                {
                    KeyValueMap<string, ColumnInfoCollection> tableColumns = new KeyValueMap<string, ColumnInfoCollection>();

                    // Result columns are grouped by the lower-cased valid name of their table. A
                    // column without a table alias goes to the statement's table, and an alias the
                    // statement resolves is replaced by that table's name; for example, alias "o"
                    // resolving to table "Orders" gives key "orders".
                    foreach (ColumnInfo info in result.GetMetadata())
                    {
                        string tableAlias = info.GetTableAlias();
                        string key;
                        ColumnInfoCollection columns;

                        if (StringUtil.IsNullOrEmpty(tableAlias))
                        {
                            tableAlias = table.GetValidName();
                        }
                        else
                        {
                            SqlTable resolved = statement.GetResolvedTable(tableAlias);

                            if (resolved != null)
                            {
                                tableAlias = resolved.GetValidName();
                            }
                        }

                        key = tableAlias.ToLower();

                        if (tableColumns.ContainsKey(key))
                        {
                            columns = tableColumns.Get(key);
                        }
                        else
                        {
                            columns = new ColumnInfoCollection();
                            tableColumns.Put(key, columns);
                            // When a table first appears, its collection is also stored under the
                            // lower-cased InternalTableName extra info of that first column, if it
                            // has one.
                            string internalName = info.GetExtraInfo("InternalTableName");

                            if (!StringUtil.IsNullOrEmpty(internalName))
                            {
                                string internalKey = internalName.ToLower();
                                tableColumns.Put(internalKey, columns);
                            }
                        }

                        columns.Add(info);
                    }

                    // Asterisk selects are expanded against the actual result columns before any
                    // formulas are built, so the factory and the visitor see concrete columns.
                    if (modified.GetSelect() != null && modified.GetSelect().IsAsteriskQuery() || parser.GetSelect() != null && parser.GetSelect().IsAsteriskQuery())
                    {
                        SqlParser expanded = SqlWildcardResolver.ExpandWildcards(parser, result);

                        if (!expanded.Equals(parser))
                        {
                            parser = expanded;
                        }
                    }

                    // Subquery columns are replaced by plain columns named by their alias, so the
                    // factory treats them as result columns and does not recurse into their
                    // queries.
                    if (parser.GetStatement() is SqlQueryStatement)
                    {
                        SqlCollection<SqlColumn> statementColumns = parser.GetStatement().GetColumns();

                        for (int index = 0; index < statementColumns.Size(); index++)
                        {
                            SqlColumn column = statementColumns.Get(index);

                            if (column is SqlSubQueryColumn)
                            {
                                statementColumns.Set(index, new SqlGeneralColumn(column.GetAlias()));
                            }
                        }
                    }

                    FormulaFactory factory = new FormulaFactory(connection);
                    factory.Build(parser, tableColumns);
                    SqlMetadataVisitor visitor = new SqlMetadataVisitor(connection, factory, table.GetCatalog(), table.GetSchema(), table.GetValidName(), tableColumns);
                    parser.GetStatement().Accept(visitor);

                    // The SourceResolvesAliases option (default false) is passed on to the
                    // wrapper.
                    return new PagedResultWrapper(result, parser.GetStatement(), connection, DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SourceResolvesAliases, false));
                }

                return result;
            }
            catch (System.Exception ex)
            {
                // On any failure the inner result is closed, ignoring close errors, and the
                // exception is thrown again.
                if (result != null)
                {
                    try
                    {
                        result.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }

                throw ex;
            }
        }

        public void TestConnection()
        {
            if (inner != null)
            {
                inner.TestConnection();
            }
        }

        public void Connect()
        {
            if (inner != null)
            {
                inner.Connect();
            }
        }

        public void Disconnect()
        {
            if (inner != null)
            {
                inner.Disconnect();
            }
        }

        public IDataAccess GetNext()
        {
            return inner;
        }

        /// <summary>
        /// Runs the alias, pushdown and key-column modifiers on a clone, in that order. If any of
        /// them reports a change, the clone is normalized with unique aliases fixed and then
        /// returned; otherwise the original parser is returned. Any failure is rethrown as
        /// MirorelException tagged FuncAliasContext.
        /// </summary>
        public SqlParser ApplyAliasContext(SqlParser parser)
        {
            SqlParser copy = (SqlParser)parser.Clone();
            IFunctionResolver resolver = connection.GetFunctionResolver(copy == null ? null : copy.GetStatement());
            AliasResolvingModifier aliasModifier = new AliasResolvingModifier(copy, GetDbOption());
            FormulaPushdownModifier pushdownModifier = new FormulaPushdownModifier(resolver, copy);
            KeyColumnFallbackModifier keyModifier = new KeyColumnFallbackModifier(copy, GetDbOption(), connection);

            try
            {
                bool aliasChanged = aliasModifier.Modify(copy);
                bool pushdownChanged = pushdownModifier.Modify(copy);
                bool keyChanged = keyModifier.Modify(copy);

                if (aliasChanged | pushdownChanged | keyChanged)
                {
                    NormalizationOptionBuilder builder = new NormalizationOptionBuilder();
                    builder.Config(NormalizationOptions.FixUniqueAlias, true);
                    copy.Normalize(builder.Build(), null);

                    return copy;
                }

                return parser;
            }
            catch (System.Exception ex)
            {
                throw new MirorelException("FuncAliasContext", StringUtil.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Every select column must be computable without a table, or the method throws. The result
        /// is a single row whose one attribute "X" holds "X". Formulas are built with function
        /// resolution set to "Disable" and no table metadata. Returns null when there is no
        /// statement or column list.
        /// </summary>
        public PagedResultWrapper CreateNoTableResult(SqlParser parser)
        {
            if (parser != null && parser.GetStatement() != null && parser.GetStatement().GetColumns() != null)
            {
                foreach (SqlColumn column in parser.GetStatement().GetColumns())
                {
                    if (!IsTableIndependent(column))
                    {
                        throw ErrorFactory2.Create("Core", ErrorFactory2.Format("The table name is not specified.", System.Array.Empty<object>()), System.Array.Empty<object>());
                    }
                }

                ItemList<DataRow2> rows = new ItemList<DataRow2>();
                DataRow2 row = RecordFactory.CreateEmptyRecord();
                row.SetAttributeValue("X", "X");
                rows.Add(row);
                FormulaFactory factory = new FormulaFactory(connection);
                factory.SetResolverMode("Disable");
                factory.Build(parser, null);
                SqlMetadataVisitor visitor = new SqlMetadataVisitor(connection, factory, null, null, null, null);
                parser.GetStatement().Accept(visitor);

                return new PagedResultWrapper(new PagedResultSet(rows, parser.GetStatement(), connection, null), parser.GetStatement(), connection);
            }

            return null;
        }

        /// <summary>
        /// Runs the union unchanged and describes its result with a select built from the result
        /// metadata. It has one plain column per result column, carrying catalog, schema, table
        /// alias, name, alias and metadata. No formulas are built for unions.
        /// </summary>
        private IResultSet ExecuteUnionQuery(SQLQuery query, QueryParameterCollection parameters, int behavior)
        {
            IResultSet result = null;
            SqlParser parser = query.GetQuery();

            if (inner != null)
            {
                result = inner.ExecuteQuery(query, parameters, behavior);
            }

            SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();

            foreach (ColumnInfo info in result.GetMetadata())
            {
                SqlColumn column = new SqlGeneralColumn(new SqlTable(info.GetCatalogName(), info.GetSchemaName(), info.GetTableAlias()), info.GetColumnName(), info.GetColumnAlias());
                column.SetMetadata(new SqlColumnMeta(info));
                columns.Add(column);
            }

            SqlStatement statement = new SqlSelectStatement((Dialect)null);
            statement.SetColumns(columns);
            SqlTable sourceTable = parser.GetStatement().GetTable();
            // Only the name and alias of the parsed statement's table are copied; catalog and
            // schema are left out.
            SqlTable table = new SqlTable(sourceTable.GetName(), sourceTable.GetAlias());
            statement.SetTable(table);

            return new PagedResultWrapper(result, statement, connection, true);
        }

        /// <summary>
        /// Constants qualify. A formula qualifies when none of its column parameters depend on a
        /// table, checked recursively; any other column kind does not. Parameters that are not
        /// columns are not checked, so a formula over a constant passes, while one over a plain
        /// column fails.
        /// </summary>
        private bool IsTableIndependent(SqlColumn column)
        {
            if (column is SqlConstantColumn)
            {
                return true;
            }

            if (column is SqlFormulaColumn)
            {
                foreach (SqlExpression parameter in ((SqlFormulaColumn)(object)column).GetParameters())
                {
                    if (parameter is SqlColumn && !IsTableIndependent((SqlColumn)(object)parameter))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
