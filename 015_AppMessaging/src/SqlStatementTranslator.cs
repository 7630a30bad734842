/*
 * Translates parsed SQL statements into request settings and filters, and adjusts queries before
 * they run. Delete handlers either pull rows for a DELETE with a select or build a delete
 * statement, then call the responder with themselves receiving rows. SqlStatementTranslator walks
 * a statement's columns and WHERE tree into a filter map keyed by lower-case column name, with
 * BuildQuery and the limit, offset and sorting hooks left to subclasses. FilteredDataAccess scans
 * each SELECT's WHERE clause for equality and IN filters and adds a required condition for any
 * table whose key column is not filtered. QueryEvaluatorBase prepares a translator per query and
 * uses its CollectCriteria to decide whether an expression can be evaluated.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Execute configures the request, then either passes rows selected from the bulk table to
    /// OnDeleteRows or calls BuildDeleteStatement. Finally it runs the responder with this handler
    /// receiving its rows.
    /// </summary>
    abstract class DeleteHandlerBase : MakeShopOAuthConnection, IDeleteHandler, EventSource, CachedQuery
    {
        /// <summary>
        /// Set only on the DELETE-with-select path. Its presence later decides both how AddRow
        /// treats rows and how results are written.
        /// </summary>
        protected BulkRowsTable deleteSchema;
        protected string tableName2;
        protected EvdeFen.Sql.ColumnInfo[] columns;
        /// <summary>
        /// This class only passes the list to WriteResultInfo and never adds to it.
        /// </summary>
        protected ItemList2<DataRow2> pendingRecords = new ItemList2<DataRow2>();

        public abstract void BuildDeleteStatement();

        public virtual void Execute(RequestContext3 context)
        {
            Configure2(context);
            ExecuteDelete();
        }

        /// <summary>
        /// Runs the shared Configure first, then forces request type delete and the root repeat
        /// path, replacing any values set during configuration.
        /// </summary>
        public virtual void Configure2(RequestContext3 context)
        {
            Configure(context);
            requestType = "delete";
            repeatElementXPath = "/";
        }

        public virtual void ExecuteDelete()
        {
            if (query.GetDelete().GetSelect() != null)
            {
                tableName2 = query.GetDelete().GetSelect().GetTableName();
                deleteSchema = connection.GetBulkRowsTable();
                DataRow2[] rows;
                try
                {
                    // An empty select table name yields null rows instead of a lookup. Any lookup
                    // failure is rethrown as a new exception carrying the failure's message.
                    rows = StringUtil.IsNullOrEmpty(tableName2) ? null : deleteSchema.SelectRows(tableName2);
                }
                catch (Exception ex)
                {
                    throw new WrappedException2(MailException.GetMessage(ex));
                }
                // The base OnDeleteRows throws, so this path needs a subclass override.
                OnDeleteRows(rows);
            }
            else
            {
                BuildDeleteStatement();
            }

            // The url, repeat path and request type are copied into the properties right before
            // the call, so values set in OnDeleteRows or BuildDeleteStatement are the ones sent.
            properties.SetAttributeValue("url", url);
            properties.SetAttributeValue("repeatelementxpath", repeatElementXPath);
            properties.SetAttributeValue("requesttype", requestType);
            request.CallWithCallback((CachedQuery)responder, properties, this);

            // On the select path the result info replaces the affected-rows output entirely.
            if (deleteSchema != null)
            {
                ProviderHelper.WriteResultInfo(this.columns, deleteSchema, pendingRecords, request, tableName2);
                return;
            }

            // Otherwise any rows gathered in resultRecords are written with their count; with
            // none, nothing is pushed here.
            if (resultRecords.Size() > 0)
            {
                AffectedRowsHandler.WriteAffectedRows(request, resultRecords.Size());
                AffectedRowsHandler.WriteRecords(request, resultRecords);
            }
        }

        /// <summary>
        /// Both hooks throw until overridden. OnDeleteRow is reached through AddRow only on the
        /// select path.
        /// </summary>
        public virtual void OnDeleteRows(DataRow2[] rows)
        {
            throw new MirorelException("Generic Delete", "You must override this method.");
        }

        public virtual void OnDeleteRow(DataRow2 row)
        {
            throw new MirorelException("Generic Delete", "You must override this method.");
        }

        /// <summary>
        /// Called for each responder row: a per-row delete on the select path, otherwise a plain
        /// push of the current result.
        /// </summary>
        public virtual void AddRow(DataRow2 row)
        {
            if (deleteSchema != null)
            {
                OnDeleteRow(row);
                return;
            }
            FinishRecord(row);
        }

        public virtual void FinishRecord(DataRow2 row)
        {
            request.PushResults();
        }

        public string GetDescription()
        {
            return null;
        }

        protected DeleteHandlerBase() { }
    }

    /// <summary>
    /// Execute configures the request, sends a close-connections command with the request
    /// properties, then clears the connection cache.
    /// </summary>
    abstract class DefaultHandlerBase : MakeShopOAuthConnection, CachedQuery
    {
        public virtual void Execute(RequestContext3 context)
        {
            Configure(context);
            WriteDefaultResponse();
            ProviderHelper.ClearConnectionCache(context, new KeyValueMap<string, IScriptEnumerator>(), new object(), true);
        }

        public override void OnInitialize()
        {
        }

        public virtual void WriteDefaultResponse()
        {
            request.CallWithItem((CachedQuery)new CloseConnectionsCommand(), properties);
        }

        public string GetDescription()
        {
            return "";
        }

        protected DefaultHandlerBase() { }
    }

    /// <summary>
    /// Holds one statement and its schema and turns them into a generated query string and a filter
    /// map. The base BuildQuery throws, so Translate needs a subclass that supplies it.
    /// </summary>
    class SqlStatementTranslator
    {
        protected ColumnInfoCollection schema;
        protected EvdeFen.Sql.SqlStatement statement;
        protected EvdeFen.Sql.StatementType statementType;
        protected EvdeFen.Sql.TableInfo table;
        protected string tableName;
        /// <summary>
        /// Read by CollectCriteria to allow OR branches. This class never sets it, so it stays
        /// false unless a subclass does.
        /// </summary>
        protected bool isLimited;
        protected string generatedQuery;
        protected string alias;
        /// <summary>
        /// Keyed by lower-cased column name, filled by CollectFilter and CollectValues, and
        /// returned by GetCriteria.
        /// </summary>
        protected KeyValueMap<string, FilterCriterion> filters = new KeyValueMap<string, FilterCriterion>();

        public SqlStatementTranslator() { }

        /// <summary>
        /// Dispatches on the type set by SetStatementType; any other type leaves generatedQuery as
        /// it was.
        /// </summary>
        public virtual void Translate()
        {
            if (statementType == EvdeFen.Sql.StatementType.SELECT)
            {
                TranslateSelect(statement);
                return;
            }
            if (statementType == EvdeFen.Sql.StatementType.INSERT)
            {
                TranslateInsert();
                return;
            }
            if (statementType == EvdeFen.Sql.StatementType.UPDATE)
            {
                TranslateUpdate();
                return;
            }
            if (statementType == EvdeFen.Sql.StatementType.DELETE)
            {
                TranslateDelete();
            }
        }

        public virtual void TranslateDelete()
        {
            if (statement.GetCriteria() != null)
            {
                ItemList<FilterCriterion> criteria = new ItemList<FilterCriterion>();
                // The criteria list is local; accepted conditions reach the filter map through
                // CollectFilter, not through this list.
                CollectCriteria((EvdeFen.Sql.SqlExpression)statement.GetCriteria(), criteria, false);
            }
            generatedQuery = BuildQuery();
        }

        public virtual void TranslateUpdate()
        {
            if (statement.GetCriteria() != null)
            {
                ItemList<FilterCriterion> criteria = new ItemList<FilterCriterion>();
                CollectCriteria((EvdeFen.Sql.SqlExpression)statement.GetCriteria(), criteria, false);
            }
            // Criteria are collected first, then values; both write into filters under lower-case
            // column keys.
            CollectValues();
            generatedQuery = BuildQuery();
        }

        public virtual void TranslateInsert()
        {
            CollectValues();
            generatedQuery = BuildQuery();
        }

        public virtual void CollectValues()
        {
            // ApplyValueMetadata stores the literal value in descriptor.ColumnName; a column
            // without one is skipped.
            foreach (EvdeFen.Sql.SqlColumn column in statement.GetColumns())
            {
                ColumnDescriptor descriptor = new ColumnDescriptor();
                ProviderHelper.ApplyValueMetadata((EvdeFen.Sql.SqlValueExpression)column.GetValueExpr(), descriptor);
                if (descriptor.ColumnName != null)
                {
                    FilterCriterion criterion = new FilterCriterion();
                    // The stored name and info come from the schema entry, not from the statement
                    // text.
                    EvdeFen.Sql.ColumnInfo info = schema.ColumnByName(column.GetColumnName());
                    criterion.SetColumnName(info.GetColumnName());
                    criterion.SetColumnInfo(info);
                    // For data type codes 5 and 6, the value is reparsed as a local date and
                    // reformatted with the yyyy-MM-dd'T'HH:mm:ssZ pattern before it is stored.
                    if (info.GetDataType() == 5 || info.GetDataType() == 6)
                    {
                        descriptor.ColumnName = DateValue.ParseLocalized(descriptor.ColumnName, false, true).Format("yyyy-MM-dd'T'HH:mm:ssZ");
                    }
                    criterion.SetValue(descriptor.ColumnName);
                    // AddValue sees the criterion before it is stored in filters.
                    AddValue(criterion);
                    filters.Put(criterion.GetColumnName().ToLower(), criterion);
                }
            }
        }

        public virtual void AddValue(FilterCriterion criterion)
        {
        }

        /// <summary>
        /// Steps run as columns, criteria, limit, offset, sorting, then BuildQuery, which can read
        /// what the earlier hooks stored.
        /// </summary>
        public virtual void TranslateSelect(EvdeFen.Sql.SqlStatement select)
        {
            CollectColumns(select.GetColumns());
            if (select.GetCriteria() != null)
            {
                ItemList<FilterCriterion> criteria = new ItemList<FilterCriterion>();
                CollectCriteria((EvdeFen.Sql.SqlExpression)select.GetCriteria(), criteria, false);
            }
            // The cast requires the statement passed in to be a query statement.
            EvdeFen.Sql.SqlQueryStatement queryStatement = (EvdeFen.Sql.SqlQueryStatement)select;
            if (queryStatement.GetLimitExpr() != null)
            {
                ApplyLimit(queryStatement.GetLimitExpr());
            }
            if (queryStatement.GetOffsetExpr() != null)
            {
                ApplyOffset(queryStatement.GetOffsetExpr());
            }
            ApplySorting();
            generatedQuery = BuildQuery();
        }

        public virtual string BuildQuery()
        {
            throw new MirorelException("Generic Core", "You must override this method.");
        }

        public virtual void CollectColumns(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns)
        {
        }

        /// <summary>
        /// Walks the WHERE tree: AND visits both sides, and NOT passes the negated flag down. A
        /// leaf is mapped against the schema and handed to CollectFilter. Returns true only if
        /// every visited leaf was accepted; e.g. a = 1 AND b = 2 with only a filterable returns
        /// false but still records a.
        /// </summary>
        public virtual bool CollectCriteria(EvdeFen.Sql.SqlExpression expression, ItemList<FilterCriterion> criteria, bool negated)
        {
            if (expression is EvdeFen.Sql.SqlCondition)
            {
                EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition)expression;
                EvdeFen.Sql.SqlLogicalOperator logicOp = condition.GetLogicOp();
                ItemList<FilterCriterion> leftCriteria = new ItemList<FilterCriterion>();
                // An OR collects nothing unless isLimited is set, so no input of its left side is sent.
                bool leftValid = (logicOp == EvdeFen.Sql.SqlLogicalOperator.And || isLimited) && CollectCriteria(condition.GetLeft(), leftCriteria, negated);
                bool rightValid = false;
                // The right side is visited for AND, or for OR only when isLimited is set and the
                // left side succeeded.
                if (logicOp == EvdeFen.Sql.SqlLogicalOperator.And || leftValid && isLimited)
                {
                    rightValid = CollectCriteria(condition.GetRight(), criteria, negated);
                }
                return rightValid & leftValid;
            }
            if (expression is EvdeFen.Sql.SqlConditionNot)
            {
                // NOT sets negated to true for its whole subtree, so a double NOT still counts as
                // negated.
                return CollectCriteria(((EvdeFen.Sql.SqlConditionNot)expression).GetCondition(), criteria, true);
            }
            // Any other expression type fails this cast with an exception.
            EvdeFen.Sql.SqlCriteria sqlCriteria = (EvdeFen.Sql.SqlCriteria)expression;
            EvdeFen.Sql.ComparisonType comparison = sqlCriteria.GetOperator();
            ColumnDescriptor left = new ColumnDescriptor();
            ColumnDescriptor right = new ColumnDescriptor();
            // The metadata step can change comparison through ref, and CollectFilter receives the
            // updated operator; the internal-name attribute key is passed to it.
            return ProviderHelper.ApplyCriteriaMetadata(sqlCriteria, left, right, schema, ref comparison, "other:internalname")
                && CollectFilter(comparison, left, right, negated);
        }

        /// <summary>
        /// Only columns marked "other:filterable" true are recorded, and never a negated condition.
        /// A missing or unparsable flag rejects the filter.
        /// </summary>
        public virtual bool CollectFilter(EvdeFen.Sql.ComparisonType comparison, ColumnDescriptor left, ColumnDescriptor right, bool negated)
        {
            bool valid = true;
            if (negated || !StringUtil.ParseBool(left.ColumnInfo.GetExtraInfo("other:filterable"), false))
            {
                valid = false;
            }
            else
            {
                // Stored under the lower-cased schema column name, with left.ColumnName as the
                // filter's column and right.ColumnName as its value.
                filters.Put(left.ColumnInfo.GetColumnName().ToLower(),
                    new FilterCriterion(left.ColumnName, right.ColumnName, comparison, left.ColumnInfo));
            }
            return valid;
        }

        /// <summary>
        /// The sorting, limit and offset hooks do nothing here and report success.
        /// </summary>
        public virtual bool ApplySorting()
        {
            return true;
        }

        public virtual bool ApplyLimit(EvdeFen.Sql.SqlExpression limit)
        {
            return true;
        }

        public virtual bool ApplyOffset(EvdeFen.Sql.SqlExpression offset)
        {
            return true;
        }

        /// <summary>
        /// Example: criteria id=5 and name=x give ?id=5&amp;name=x with each value URL-encoded; no
        /// criteria give an empty string.
        /// </summary>
        public virtual string BuildQueryString(ItemList<FilterCriterion> criteria)
        {
            TextBuilder builder = new TextBuilder();
            int count = criteria.Size();
            if (count > 0)
            {
                builder.Append("?");
            }
            for (int i = 0; i < count; i++)
            {
                string pair = criteria.Get(i).GetColumnName() + "=" + StringUtil.UrlEncode(criteria.Get(i).GetValue());
                builder.Append(i == count - 1 ? pair : pair + "&");
            }
            return builder.ToString();
        }

        public void SetStatement(EvdeFen.Sql.SqlStatement statement)
        {
            this.statement = statement;
        }

        public void SetSchema(ColumnInfoCollection schema)
        {
            this.schema = schema;
        }

        public void SetTable(EvdeFen.Sql.TableInfo table)
        {
            this.table = table;
        }

        public void SetTableName(string tableName)
        {
            this.tableName = tableName;
        }

        public void ResolveTableStatement(string query)
        {
            generatedQuery = query;
        }

        public void SetStatementType(EvdeFen.Sql.StatementType statementType)
        {
            this.statementType = statementType;
        }

        public void SetAlias(string alias)
        {
            // A null or empty alias keeps the earlier alias.
            if (!StringUtil.IsNullOrEmpty(alias))
            {
                this.alias = alias;
            }
        }

        /// <summary>
        /// Returns the generated query, whether built by Translate or set by ResolveTableStatement.
        /// </summary>
        public string GetUrl()
        {
            return generatedQuery;
        }

        public KeyValueMap<string, FilterCriterion> GetCriteria()
        {
            return filters;
        }

        public string GetTableName()
        {
            return tableName;
        }

        public ColumnInfoCollection GetSchema()
        {
            return schema;
        }
    }

    /// <summary>
    /// One condition or value: column, value, comparison and schema info, plus optional logical
    /// operators. It can also carry extra info, used as the output path by SerializeValues, and a
    /// source table, matched against aliases by FilteredDataAccess.
    /// </summary>
    class FilterCriterion
    {
        private EvdeFen.Sql.SqlLogicalOperator logicalOperator;
        private EvdeFen.Sql.SqlLogicalOperator rightLogicalOperator;
        private EvdeFen.Sql.ColumnInfo columnInfo;
        private string columnName;
        private EvdeFen.Sql.ComparisonType comparison;
        private string value;
        private string extraInfo;
        private EvdeFen.Sql.SqlTable table;

        public FilterCriterion() { }

        public FilterCriterion(string columnName, string value, EvdeFen.Sql.ComparisonType comparison, EvdeFen.Sql.ColumnInfo columnInfo)
        {
            this.columnName = columnName;
            this.comparison = comparison;
            this.value = value;
            this.columnInfo = columnInfo;
        }

        public FilterCriterion(string columnName, string value, EvdeFen.Sql.ComparisonType comparison, EvdeFen.Sql.ColumnInfo columnInfo, string extraInfo)
        {
            this.columnName = columnName;
            this.comparison = comparison;
            this.value = value;
            this.columnInfo = columnInfo;
            this.extraInfo = extraInfo;
        }

        public FilterCriterion(string columnName, string value, EvdeFen.Sql.ComparisonType comparison, EvdeFen.Sql.ColumnInfo columnInfo, EvdeFen.Sql.SqlLogicalOperator logicalOperator, EvdeFen.Sql.SqlLogicalOperator rightLogicalOperator)
        {
            this.columnName = columnName;
            this.comparison = comparison;
            this.value = value;
            this.columnInfo = columnInfo;
            this.logicalOperator = logicalOperator;
            this.rightLogicalOperator = rightLogicalOperator;
        }

        public EvdeFen.Sql.SqlLogicalOperator GetLogicalOperator()
        {
            return logicalOperator;
        }

        public void SetLogicalOperator(EvdeFen.Sql.SqlLogicalOperator logicalOperator)
        {
            this.logicalOperator = logicalOperator;
        }

        public EvdeFen.Sql.SqlLogicalOperator GetRightLogicalOperator()
        {
            return rightLogicalOperator;
        }

        public void SetRightLogicalOperator(EvdeFen.Sql.SqlLogicalOperator rightLogicalOperator)
        {
            this.rightLogicalOperator = rightLogicalOperator;
        }

        public EvdeFen.Sql.ColumnInfo GetColumnInfo()
        {
            return columnInfo;
        }

        public void SetColumnInfo(EvdeFen.Sql.ColumnInfo columnInfo)
        {
            this.columnInfo = columnInfo;
        }

        public string GetColumnName()
        {
            return columnName;
        }

        public void SetColumnName(string columnName)
        {
            this.columnName = columnName;
        }

        public EvdeFen.Sql.ComparisonType GetComparison()
        {
            return comparison;
        }

        public void SetComparison(EvdeFen.Sql.ComparisonType comparison)
        {
            this.comparison = comparison;
        }

        public string GetValue()
        {
            return this.value;
        }

        public void SetValue(string value)
        {
            this.value = value;
        }

        public string GetExtraInfo()
        {
            return extraInfo;
        }

        public void SetExtraInfo(string extraInfo)
        {
            this.extraInfo = extraInfo;
        }

        public EvdeFen.Sql.SqlTable GetTable()
        {
            return table;
        }

        public void SetTable(EvdeFen.Sql.SqlTable table)
        {
            this.table = table;
        }
    }

    /// <summary>
    /// Wraps data access so that each SELECT, unless the transport flag is set, gets the conditions
    /// required by GetJoinRequirements before the inner access runs it.
    /// </summary>
    class FilteredDataAccess : EvdeFen.Sql.ProxyIDataAccess
    {
        protected ConnectionBase connection;
        /// <summary>
        /// Filters found in the current query's WHERE clause, replaced with a new map after each
        /// ApplyQueryFilters.
        /// </summary>
        protected KeyValueMap<string, FilterCriterion> filters = new KeyValueMap<string, FilterCriterion>();

        public FilteredDataAccess(EvdeFen.Sql.IDataConnection connection, EvdeFen.Sql.IDataAccess access) : base(connection, access)
        {
            this.connection = (ConnectionBase)connection;
        }

        public override EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.SQLQuery query, EvdeFen.Sql.QueryParameterCollection parameters, int behavior)
        {
            // With the transport flag set, the query passes through unchanged.
            if (connection.GetTransportFlag())
            {
                return base.ExecuteQuery(query, parameters, behavior);
            }
            ApplyQueryFilters(query);
            return base.ExecuteQuery(query, parameters, behavior);
        }

        public virtual void ApplyQueryFilters(EvdeFen.Sql.SQLQuery query)
        {
            EvdeFen.Sql.SqlQueryStatement select = query.GetQuery().GetSelect();
            // A select without a table (SELECT 'x' as a UNION branch) names nothing to filter.
            if (query.GetQuery().GetStatementType() == EvdeFen.Sql.StatementType.SELECT && select.GetTable() != null)
            {
                // The main table and each joined table are checked in turn against the same WHERE
                // clause.
                AddJoinConditions(query, select.GetTableName(), select.GetTable().GetAlias());
                foreach (EvdeFen.Sql.SqlJoin join in select.GetJoins())
                {
                    AddJoinConditions(query, join.GetTableName(), join.GetTable().GetAlias());
                }
            }
            // A fresh map is created after each query so that filters from one query do not carry
            // into the next.
            filters = new KeyValueMap<string, FilterCriterion>();
        }

        public virtual void AddJoinConditions(EvdeFen.Sql.SQLQuery query, string tableName, string alias)
        {
            // The whole WHERE clause is scanned again for every table, adding to the same map.
            EvdeFen.Sql.SqlExpression criteria = query.GetQuery().GetSelect().GetCriteria();
            if (criteria != null)
            {
                CollectFilters(criteria, alias);
            }
            // Without requirements (the base returns null) nothing is added for this table.
            ItemList<JoinRequirement> requirements = GetJoinRequirements(tableName);
            if (requirements != null && requirements.Size() > 0)
            {
                bool found = false;
                using (ItemEnumerator2<JoinRequirement> enumerator = requirements.Iterate())
                {
                    while (enumerator.MoveNext())
                    {
                        JoinRequirement requirement = enumerator.Current;
                        // Any one requirement column already filtered on this alias satisfies the
                        // table.
                        found = HasFilter(alias, requirement.ColumnName);
                        if (found)
                        {
                            break;
                        }
                    }
                }
                if (!found)
                {
                    // Only the first requirement is used to build the added condition.
                    JoinRequirement first = requirements.Get(0);
                    // By default the key must appear in a sub-select of the source table, e.g.
                    // "a.id IN (SELECT s.id FROM s ...)" with the suffix appended. A NULL key, the row an
                    // outer join fills with NULLs, passes too.
                    string sql = "Select * From Dummy WHERE ({0}.{1} IN (SELECT {2}.{3} FROM {2} {4}) OR {0}.{1} IS NULL)";
                    if (!StringUtil.IsNullOrEmpty(first.PropertyName))
                    {
                        string value = connection.GetConnectionProperty(first.PropertyName);
                        if (!StringUtil.IsNullOrEmpty(value))
                        {
                            // A non-empty connection property named by the requirement replaces
                            // the sub-select with an IN list of that single value, with single
                            // quotes doubled, so a'b becomes 'a''b'.
                            sql = "Select * From Dummy WHERE {0}.{1} IN ('" + value.Replace("'", "''") + "')";
                        }
                    }
                    // The placeholders take the alias, column, source table, source column and
                    // suffix in that order. Example: alias o, column cid and source c.id give
                    // o.cid IN (SELECT c.id FROM c ) OR o.cid IS NULL.
                    sql = StringUtil.Format(sql, new string[] { alias, first.ColumnName, first.SourceTable, first.SourceColumn, StringUtil.Coalesce(first.Suffix, "") });
                    // The text is parsed as a throwaway select only to extract its WHERE
                    // condition, which is then added to the real statement.
                    EvdeFen.Sql.SqlParser parser = EvdeFen.Sql.SqlParser.Parse(sql);
                    query.GetQuery().GetStatement().AddCondition(parser.GetSelect().GetCriteria());
                }
            }
        }

        /// <summary>
        /// Only AND chains are descended, so an OR subtree is skipped entirely. The method returns
        /// false on every path; its results go into filters.
        /// </summary>
        public bool CollectFilters(EvdeFen.Sql.SqlExpression expression, string alias)
        {
            if (expression is EvdeFen.Sql.SqlCondition)
            {
                EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition)expression;
                if (condition.GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.And)
                {
                    CollectFilters(condition.GetLeft(), alias);
                    CollectFilters(condition.GetRight(), alias);
                }
            }
            else
            {
                if (expression is EvdeFen.Sql.SqlConditionNot)
                {
                    // A negated condition does not filter the column, so it is not collected.
                    return false;
                }
                // EXISTS and other non-criteria conditions name no filter column.
                EvdeFen.Sql.SqlCriteria criterion = expression as EvdeFen.Sql.SqlCriteria;
                EvdeFen.Sql.ComparisonType comparison = criterion == null ? EvdeFen.Sql.ComparisonType.NONE : criterion.GetOperator();
                // With the base IsFilterOperator, a non-criteria expression maps to NONE and is
                // skipped here.
                if (IsFilterOperator(comparison))
                {
                    EvdeFen.Sql.SqlGeneralColumn column = null;
                    EvdeFen.Sql.SqlExpression value = null;
                    // The column may be on either side, so id = 5 and 5 = id both record id with
                    // value 5.
                    if (criterion.GetLeft() is EvdeFen.Sql.SqlGeneralColumn)
                    {
                        column = (EvdeFen.Sql.SqlGeneralColumn)criterion.GetLeft();
                        value = criterion.GetRight();
                    }
                    else if (criterion.GetRight() is EvdeFen.Sql.SqlGeneralColumn)
                    {
                        column = (EvdeFen.Sql.SqlGeneralColumn)criterion.GetRight();
                        value = criterion.GetLeft();
                    }
                    if (column != null && value != null)
                    {
                        FilterCriterion filter = new FilterCriterion();
                        filter.SetColumnName(column.GetColumnName());
                        // The value expression is evaluated and stored as a string.
                        filter.SetValue(value.Evaluate().GetValueAsString((string)null));
                        filter.SetTable(column.GetTable());
                        filter.SetComparison(comparison);
                        filters.Put(filter.GetColumnName().ToLower(), filter);
                    }
                }
            }
            return false;
        }

        public virtual bool IsFilterOperator(EvdeFen.Sql.ComparisonType comparison)
        {
            return comparison == EvdeFen.Sql.ComparisonType.EQUAL || comparison == EvdeFen.Sql.ComparisonType.IN;
        }

        private bool HasFilter(string alias, string columnName)
        {
            FilterCriterion filter = filters.Get(columnName.ToLower());
            if (filter == null)
            {
                return false;
            }
            // A filter without a table qualifier matches any alias; otherwise the aliases must be
            // equal.
            return filter.GetTable() == null || StringUtil.AreEqual(filter.GetTable().GetAlias(), alias);
        }

        public virtual ItemList<JoinRequirement> GetJoinRequirements(string tableName)
        {
            return null;
        }

        /// <summary>
        /// One required condition: ColumnName on the filtered table must come from SourceColumn of
        /// SourceTable, with Suffix appended inside the sub-select. When PropertyName names a set
        /// connection property, ColumnName must equal that value instead.
        /// </summary>
        public sealed class JoinRequirement
        {
            public string ColumnName;
            public string SourceTable;
            public string SourceColumn;
            public string PropertyName;
            public string Suffix;

            public JoinRequirement(string columnName, string sourceTable, string sourceColumn, string suffix)
                : this(columnName, sourceTable, sourceColumn, null, suffix)
            {
            }

            public JoinRequirement(string columnName, string sourceTable, string sourceColumn)
                : this(columnName, sourceTable, sourceColumn, null, null)
            {
            }

            public JoinRequirement(string columnName, string sourceTable, string sourceColumn, string propertyName, string suffix)
            {
                ColumnName = columnName;
                SourceTable = sourceTable;
                SourceColumn = sourceColumn;
                PropertyName = propertyName;
                Suffix = suffix;
            }
        }
    }

    /// <summary>
    /// Prepares a translator for each evaluated query, so that EvaluateExpression can ask whether a
    /// WHERE expression maps fully to filters.
    /// </summary>
    abstract class QueryEvaluatorBase : QueryEvaluator
    {
        protected SqlStatementTranslator translator;
        protected ColumnInfoCollection schema;

        public abstract void OnInitializeTranslator();

        protected internal override EvdeFen.Sql.IQueryEvaluationResult EvaluateQuery(EvdeFen.Sql.SqlQueryStatement statement)
        {
            // Setup errors are discarded and evaluation continues. If no translator was set,
            // EvaluateExpression answers false.
            try
            {
                this.schema = ProviderHelper.GetColumnSetFromConnection(connection, statement.GetTableName());
                this.OnInitializeTranslator();
                translator.SetSchema(this.schema);
                translator.SetStatementType(EvdeFen.Sql.StatementType.SELECT);
                translator.SetTableName(statement.GetTableName());
                translator.SetStatement(statement);
            }
            catch (Exception)
            {
            }
            return base.EvaluateQuery(statement);
        }

        protected internal override bool EvaluateExpression(EvdeFen.Sql.SqlExpression expression)
        {
            if (translator == null)
            {
                return false;
            }
            try
            {
                // A null list is passed, which the base CollectCriteria only forwards; accepted
                // filters still land in the translator's filter map. Any exception, such as an
                // unsupported expression type, yields false.
                return translator.CollectCriteria(expression, null, false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected QueryEvaluatorBase() { }
    }
}
