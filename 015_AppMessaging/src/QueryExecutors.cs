/*
 * Runs SELECT-style statements: QueryExecutorBase decides whether a query needs real execution,
 * and SelectExecutor prepares, rewrites and executes it against the connection's data access
 * chain. ExecuteCore returns an empty PagedResultSet carrying only resolved column metadata for
 * strict or force-refresh runs, answers table-less selects locally, and otherwise calls the
 * subclass's CreateResultSet. ResolveStatementFor expands wildcards and attaches column metadata
 * through a FormulaFactory and a SqlMetadataVisitor. Most rewriting and coercion steps are
 * bypassed when the connection's transport flag is set.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Implement a superclass of the query results.
    /// </summary>
    internal abstract class QueryExecutorBase : StatementBase
    {
        /// <summary>Indicates an undefined value.
        /// </summary>
        public const int ModeDefault = 0;

        /// <summary>Indicates an query.
        /// </summary>
        public const int ModeForwardOnly = 1;

        /// <summary>Indicates an update.
        /// </summary>
        public const int ModeEmptyResult = 2;

        /// <summary>Stores the current runtime mode.
        /// </summary>
        protected internal int Behavior2;

        /// <summary>Creates the result set of the query.
        /// </summary>
        /// <returns>The result set.</returns>
        protected internal abstract IResultSet CreateResultSet();

        /// <summary>Sets the current runtime mode.
        /// </summary>
        /// <param name="e">Current runtime mode.</param>
        public void SetBehavior2(int e)
        {
            this.Behavior2 = e;
        }

        /// <summary>Ensures that an open connection is available when the execution mode requires it.
        /// </summary>
        protected internal override void OnPreExecute()
        {
            // The connection checks apply only when bit 2 of the execution mode is set; a null
            // connection and a closed connection raise different errors.
            if ((this.GetExecutionMode() & 2) > 0)
            {
                if (this.Connection == null)
                {
                    throw ErrorMessages3.CreateException(240);
                }
                if (!this.Connection.IsOpen())
                {
                    throw ErrorMessages3.CreateException(201);
                }
            }
        }

        /// <summary>Performs predefined processing before querying or updating.
        /// </summary>
        protected internal override void ApplyDefaults()
        {
            // Unnamed select columns are named even under the transport flag, before and
            // independently of the base defaults.
            if (base.Query.GetSelect() != null && base.Query.GetSelect().GetColumns() != null)
            {
                ColumnRewriter.NameUnnamedColumns(base.Query.GetSelect().GetColumns());
            }
            if (!this.Connection.GetTransportFlag())
            {
                base.ApplyDefaults();
            }
        }

        /// <summary>Executes the query and returns the result set.
        /// </summary>
        /// <returns>The result set.</returns>
        protected internal override IResultSet ExecuteCore()
        {
            // For strict behavior, unless schema-only queries are supported, nothing is executed:
            // the result is an empty row list paired with the statement whose column metadata has
            // been resolved, so callers still get column information.
            if (ResultFlags.IsStrict(this.Behavior) && !DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportSchemaOnlyQuery, false))
            {
                SqlParser sqlParser = this.Prepare();
                return new PagedResultSet(new ItemList<DataRow2>(), sqlParser.GetStatement(), this.Connection, this);
            }
            // A forced refresh takes the same metadata-only path.
            if (this.ForceRefresh)
            {
                SqlParser sqlParser2 = this.Prepare();
                return new PagedResultSet(new ItemList<DataRow2>(), sqlParser2.GetStatement(), this.Connection, this);
            }
            // A SELECT with an empty table name is answered locally by DelegatingDataAccess
            // instead of the data source, unless the transport flag or the SupportNoTableQuery
            // setting is on.
            if (!this.Connection.GetTransportFlag() && !DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportNoTableQuery, false) && base.Query.GetSelect() != null)
            {
                string tableName = base.Query.GetSelect().GetTableName();
                if (tableName.Equals(""))
                {
                    return new DelegatingDataAccess(this.Connection, null).CreateNoTableResult(base.Query);
                }
            }
            IResultSet result;
            // Every remaining case goes through the subclass's CreateResultSet.
            return result = this.CreateResultSet();
        }

        /// <summary>Normalizes the query.
        /// </summary>
        /// <param name="e">The query.</param>
        public override void NormalizeQuery(SqlParser e)
        {
            base.NormalizeQuery(e);
        }

        /// <summary>Returns the query with the column metadata resolved.
        /// </summary>
        /// <returns>The resolved query.</returns>
        protected internal SqlParser Prepare()
        {
            // A null resolver mode is passed to the FormulaFactory.
            return this.ResolveStatementFor(null);
        }

        /// <summary>Returns the query with the column metadata resolved.
        /// </summary>
        /// <param name="e">The resolver mode.</param>
        /// <returns>The resolved query.</returns>
        protected internal SqlParser ResolveStatementFor(string e)
        {
            // The return value is discarded; the call is made ahead of the ColumnInfoMap reads
            // below.
            this.GetColumnMap();
            SqlParser parser = base.Query;
            // The column list comes from the original query, so the metadata check below looks at
            // the unexpanded columns even when the wildcard is resolved.
            SqlCollection<SqlColumn> columns = base.Query.GetStatement().GetColumns();
            if (base.Query.GetSelect() != null && base.Query.GetSelect().IsAsteriskQuery())
            {
                // A SELECT * is replaced by a copy with its columns expanded from the schema, and
                // that copy is what is returned.
                parser = SqlWildcardResolver.ResolveWithSchema(base.Query, this);
            }
            // Metadata is attached only when the first column has none; the formula factory is
            // built from base.Query, while the visitor walks the statement of the possibly
            // expanded parser.
            if (columns.Size() > 0 && columns.Get(0).GetMetadata() == null)
            {
                SqlTable sqlTable = this.Table;
                if (sqlTable == null)
                {
                    // Without a resolved table an empty-named table is used, so table-less queries
                    // still go through the visitor.
                    sqlTable = new SqlTable("");
                }
                if (sqlTable != null && sqlTable.GetName() != null)
                {
                    FormulaFactory png = new FormulaFactory(this.Connection);
                    png.SetResolverMode(e);
                    png.Build(base.Query, this.ColumnInfoMap);
                    SqlMetadataVisitor pWj = new SqlMetadataVisitor(this.Connection, (IFormulaFactory)png, sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName(), this.ColumnInfoMap);
                    parser.GetStatement().Accept(pWj);
                }
            }
            return parser;
        }
    }

    /// <summary>Implement the functions of a dedicated query result.
    /// </summary>
    internal class SelectExecutor : QueryExecutorBase
    {
        /// <summary>Performs predefined processing before querying or updating.
        /// </summary>
        protected internal override void ApplyDefaults()
        {
            // The base defaults run first, so columns are already named when coercion starts.
            base.ApplyDefaults();
            if (this.Connection.GetTransportFlag())
            {
                return;
            }
            if (base.Query.GetSelect() != null || base.Query.GetInsert() != null || base.Query.GetUpdate() != null
                || base.Query.GetDelete() != null || base.Query.GetUpsert() != null || base.Query.GetGetDeleted() != null)
            {
                // Column values are coerced for every statement kind listed above, but not for
                // other statements.
                new ColumnValueCoercer(this.Connection).Modify(base.Query);
                IDataAccess next = this.Connection.GetDataAccess();
                ColumnInfo[] array = null;
                // The data access chain is walked through GetNext until a SchemaCacheConnection is
                // found; its table columns are loaded, errors leave the column array null, and the
                // walk stops at the first match.
                while (next != null)
                {
                    if (next is SchemaCacheConnection)
                    {
                        try
                        {
                            SchemaCacheConnection pKO = new SchemaCacheConnection(this.Connection, null);
                            SqlTable table = base.Query.GetStatement().GetTable();
                            if (table != null)
                            {
                                array = pKO.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                    next = next.GetNext();
                }
                // The pseudo-column modifier runs whether or not schema columns were found,
                // receiving null in the latter case.
                new PseudoColumnModifier(array).Modify(base.Query);
            }
        }

        /// <summary>Converts the bulk processing result.
        /// </summary>
        /// <param name="e">Processing result.</param>
        /// <returns>Converted result.</returns>
        protected internal override IResultSet ProcessResult(IResultSet e)
        {
            e = base.ProcessResult(e);
            // The metadata loader records the table, query and result set before the result is
            // returned.
            this.Connection.GetMetadataLoader().SetStatement(this.Table, base.Query, e);
            return e;
        }

        protected internal override IResultSet CreateResultSet()
        {
            int behavior = this.GetBehavior();
            IDataAccess dataAccess = this.Connection.GetDataAccess();
            IResultSet result;
            // A prepared query is reused only when its original text is the same object as the
            // current query's original; otherwise a fresh query with the current command type and
            // no label is run.
            if (this.PreparedQuery != null && this.PreparedQuery.GetQuery().GetOriginal() == base.Query.GetOriginal())
            {
                result = dataAccess.ExecuteQuery(this.PreparedQuery, this.Parameters, behavior);
            }
            else
            {
                SQLQuery query = new SQLQuery(base.Query, this.GetCommandType(), (string)null, (string)null);
                result = dataAccess.ExecuteQuery(query, this.Parameters, behavior);
            }
            return result;
        }

        /// <summary>
        /// Rewrites the query before it is executed.
        /// </summary>
        /// <returns>true if the query was rewritten.
        /// </returns>
        public override bool RewriteQuery()
        {
            // The flag becomes true whenever the query is replaced or the base rewrite reports a
            // change.
            bool flag = false;
            if (base.Query.GetSelect() != null)
            {
                SqlUtilities.CheckQuerySemantic(base.Query.GetSelect());
            }
            // The statement is captured before normalization so that a replacement made by any
            // later step can be detected by reference below.
            SqlStatement statement = base.Query.GetStatement();
            this.NormalizeQuery(base.Query);
            // For SELECT * with ORDER BY, the ORDER BY positions are resolved against the expanded
            // columns, but the query itself is not replaced here.
            if (!this.Connection.GetTransportFlag() && base.Query.GetSelect() != null && base.Query.GetSelect().IsAsteriskQuery() && base.Query.GetSelect().GetOrderBy().Size() > 0)
            {
                ExpressionParser.ResolveOrderPositions(base.Query.GetSelect(), SqlWildcardResolver.ResolveWithSchema(base.Query, this).GetSelect().GetColumns());
            }
            if (!this.Connection.GetTransportFlag() && DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ExpandAsteriskColumn, false) && this.Table != null && !StringUtil.IsNullOrEmpty(this.Table.GetName()))
            {
                SqlParser sqlParser = SqlWildcardResolver.ResolveWithSchema(base.Query, this);
                if (!sqlParser.Equals(base.Query))
                {
                    flag = true;
                    this.ReplaceQuery(sqlParser);
                }
            }
            // A WHERE clause that can be evaluated in advance is settled here: a false boolean
            // sets Behavior to 2 and keeps the query, while a value equal to true causes the
            // select to be rebuilt and parsed again without criteria.
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.AllowEvaluateCriteria, true) && base.Query.GetSelect() != null && base.Query.GetSelect().GetCriteria() != null && base.Query.GetSelect().GetCriteria().IsEvaluatable())
            {
                SqlValue sqlValue = base.Query.GetSelect().GetCriteria().Evaluate();
                if (sqlValue.GetValueType() == SqlValueType.BOOLEAN && !sqlValue.GetValueAsBool(true))
                {
                    this.Behavior = 2;
                }
                else
                {
                    if (sqlValue.Equals(true))
                    {
                        SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
                        sqlBuilder.SetStatement(base.Query.GetSelect());
                        sqlBuilder.SetCriteria(null);
                        this.ReplaceQuery(SqlParser.Parse(sqlBuilder.Build()));
                        flag = true;
                    }
                }
            }
            // A changed statement means a replacement took place, so the date format is applied to
            // the new statement.
            if (statement != base.Query.GetStatement())
            {
                flag = true;
                this.ApplyDateFormat();
            }
            // The base rewrite always runs, and its result is combined with the local flag.
            return flag |= base.RewriteQuery();
        }
    }
}
