/*
 * Answers SELECT queries against virtual sys_* tables by asking the wrapped connection and
 * configuration for metadata and turning the answers into rows. GetColumns maps a sys_* table name
 * to a column list that is built once per process under syncRoot and shared by every instance.
 * ExecuteQuery rejects anything but SELECT, resolves that schema, lets a visitor walk the parsed
 * statement, pulls filter values out of the WHERE clause and passes them to one of the List*Rows
 * builders. Wildcard patterns travel from ExecuteQuery to the builders through instance fields, so
 * the builders only see correct filters when ExecuteQuery has set them for the current query.
 * Extra user-defined columns come from string-array options, parsed once into static lists that
 * both the schema builders and the row builders read.
 */
using EvdeFen.Sql;
using System;
using System.Text;

namespace App.Messaging {
    /// <summary>
    /// Serves the sys_* metadata tables.
    /// </summary>
    internal partial class MetadataDataAccess : ProxyIDataAccess, IQueryEvaluation {
        /// <summary>
        /// The one lock used by every Get*Columns method, so that checking a cached list for null
        /// and filling it happen as a single step; without it two threads could both see null and
        /// fill the same shared list, or one could read a list while another is still adding to it.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Each cached schema list below stays null until its Get*Columns method first runs. From
        /// then on it holds that table's column definitions for the life of the process and is
        /// shared by all instances. Callers never get the list itself: each call wraps ToArray of
        /// it in a new ColumnInfoCollection.
        /// </summary>
        private static ItemList<ColumnInfo> catalogsColumns;
        private static ItemList<ColumnInfo> schemasColumns;
        private static ItemList<ColumnInfo> tablesViewsColumns;
        private static ItemList<ColumnInfo> tablesColumns;
        private static ItemList<ColumnInfo> viewsColumns;
        private static ItemList<ColumnInfo> tableColumnsColumns;
        private static ItemList<ColumnInfo> viewColumnsColumns;
        private static ItemList<ColumnInfo> proceduresColumns;
        private static ItemList<ColumnInfo> procedureParametersColumns;
        private static ItemList<ColumnInfo> keyColumnsColumns;
        private static ItemList<ColumnInfo> connectionPropsColumns;
        private static ItemList<ColumnInfo> sqlInfoColumns;
        private static ItemList<ColumnInfo> queryStatsColumns;
        private static ItemList<ColumnInfo> syncStatusColumns;
        private static ItemList<ColumnInfo> identityColumns;
        private static ItemList<ColumnInfo> indexesColumns;
        private static ItemList<ColumnInfo> optionsColumns;
        private static ItemList<ColumnInfo> informationColumns;
        /// <summary>
        /// Custom column lists parsed from configuration by the Ensure* methods. Null means not
        /// parsed yet; an empty list means the option is unset, because ParseCustomColumns returns
        /// an empty list for a null array. The row builders read these fields directly, so they
        /// depend on a Get*Columns call having filled them first.
        /// </summary>
        private static ItemList<MetadataDataAccess.CustomColumn> customSysTablesColumns;
        private static ItemList<MetadataDataAccess.CustomColumn> customSysViewsColumns;
        private static ItemList<MetadataDataAccess.CustomColumn> customTableColumnColumns;
        private static ItemList<MetadataDataAccess.CustomColumn> customViewColumnColumns;
        /// <summary>
        /// Union of the custom table and custom view columns, used only to add schema columns to
        /// sys_tablesviews. Rows for that table take values from the separate table and view lists
        /// instead, picked by each entry's table type.
        /// </summary>
        private static ItemList<MetadataDataAccess.CustomColumn> customTablesViewsColumns;
        /// <summary>
        /// Raw filter values from the current query's WHERE clause, written by ExecuteQuery and
        /// read by the List*Rows builders. A builder reapplies one with FilterByRule only when it
        /// holds wildcards, because the connection lookup was then given null instead of a name.
        /// Each query overwrites the values left by the one before.
        /// </summary>
        private string schemaPattern;
        private string tablePattern;
        private string columnPattern;
        /// <summary>
        /// Written only in the sys_procedures and sys_procedureparameters branches of ExecuteQuery,
        /// and read by the two procedure builders.
        /// </summary>
        private string procedurePattern;
        /// <summary>
        /// Set only when the supplied connection is a ConnectionBase; otherwise it stays null. Most
        /// builders call methods on it without a check.
        /// </summary>
        private ConnectionBase connection;

        /// <summary>Creates the metadata data access for the connection.</summary>
        public MetadataDataAccess(IDataConnection db) : base(db, null) {
            if (db is ConnectionBase) {
                this.connection = (ConnectionBase)db;
            }
        }

        /// <summary>
        /// Sets the data connection.
        /// </summary>
        /// <param name="db"></param>
        public void SetConnection(IDataConnection db) {
            // Follows the same rule as the constructor. A connection that is not a ConnectionBase
            // is ignored and leaves the previous one in place rather than clearing it.
            if (db is ConnectionBase) {
                this.connection = (ConnectionBase)db;
            }
        }

        /// <summary>
        /// Returns ResultInfo.Partial for every query without looking at it.
        /// </summary>
        public IQueryEvaluationResult CanExecute(SQLQuery query) {
            return new QueryEvaluationResult(ResultInfo.Partial);
        }

        public IDataConnection GetConnection() {
            return connection;
        }

        /// <summary>
        /// Chooses the schema by a case-insensitive match on tableName alone; catalog and schema
        /// are ignored. For example "SYS_Tables" resolves to GetTablesColumns. Calling a builder
        /// here also fills the static custom column lists that the row builders read later.
        /// </summary>
        public override ColumnInfo[] GetColumns(string catalog, string schema, string tableName) {
            ColumnInfoCollection tableColumns;

            if (StringUtil.EqualsIgnoreCase("sys_catalogs", tableName)) {
                tableColumns = GetCatalogsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_schemas", tableName)) {
                tableColumns = GetSchemasColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_tables", tableName)) {
                tableColumns = GetTablesColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_views", tableName)) {
                tableColumns = this.GetViewsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_tablesviews", tableName)) {
                tableColumns = this.GetTablesViewsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_tablecolumns", tableName)) {
                tableColumns = GetTableColumnsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_viewcolumns", tableName)) {
                tableColumns = this.GetViewColumnsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_procedures", tableName)) {
                tableColumns = GetProceduresColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_procedureparameters", tableName)) {
                tableColumns = GetProcedureParametersColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_keycolumns", tableName)) {
                tableColumns = GetKeyColumnsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_connection_props", tableName)
                || StringUtil.EqualsIgnoreCase("sys_connection_properties", tableName)) {
                tableColumns = GetConnectionPropsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_sqlinfo", tableName)) {
                tableColumns = GetSqlInfoColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_querystats", tableName)) {
                tableColumns = GetQueryStatsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_syncstatus", tableName)) {
                tableColumns = GetSyncStatusColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_identity", tableName)) {
                tableColumns = this.GetIdentityColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_indexes", tableName)) {
                tableColumns = this.GetIndexesColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_options", tableName)) {
                tableColumns = GetOptionsColumns();
            }
            else if (StringUtil.EqualsIgnoreCase("sys_information", tableName)) {
                tableColumns = this.GetInformationColumns();
            }
            else {
                // Any name outside the list throws, and ExecuteQuery lets the exception pass up,
                // so a query on an unknown sys_* table fails before any metadata is read.
                throw new MirorelException("", ErrorFactory2.Format("The table [{0}] does not exist.", new object[]{ tableName }));
            }

            return tableColumns.ToArray();
        }

        /// <summary>
        /// Steps run in a fixed order: reject non-SELECT statements, resolve the schema and run the
        /// visitor, return early for strict requests, read filter values from the criteria,
        /// evaluate the whole criteria once, build rows for the named table, and wrap them in a
        /// PagedResultSet. The queue value is read only by ResultFlags.IsStrict.
        /// </summary>
        public override IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int queue) {
            SqlParser sqlQuery = query.GetQuery();
            // Any statement without a SELECT part, such as an INSERT, is rejected with status 400
            // before anything else runs.
            if (sqlQuery.GetSelect() == null) {
                throw ErrorMessages3.CreateExceptionWithDetail(400, ErrorFactory2.Format("Only SELECT queries can be executed on metadata tables.", new object[]{ }));
            }

            SqlQueryStatement select = sqlQuery.GetSelect();

            SqlTable table = select.GetTable();
            KeyValueMap<string, ColumnInfoCollection> tableColumns = new KeyValueMap<string, ColumnInfoCollection>();
            // Schema resolution and the visitor are skipped when the statement names no table. Row
            // building below is chosen by select.GetTableName() alone.
            if (table != null && !StringUtil.IsNullOrEmpty(table.GetName())) {
                // Throws for an unknown sys_* name, and as a side effect builds the cached schema
                // and the custom column lists before the branches below hand those lists to the
                // builders.
                ColumnInfo[] columns = GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
                if (!StringUtil.IsNullOrEmpty(select.GetTableName())) {
                    // The map is keyed by the lower-cased name from select.GetTableName(). It is
                    // left empty when that name is empty, even though the columns were resolved.
                    tableColumns.Put(select.GetTableName().ToLower(), new ColumnInfoCollection(columns));
                }

                // The formula factory is built from the parsed query and the column map, and the
                // built factory is handed to the visitor, which then walks the SELECT through
                // Accept.
                FormulaFactory sqlInterpreter = new FormulaFactory(connection);
                sqlInterpreter.Build(sqlQuery, tableColumns);
                SqlMetadataVisitor visitor = new SqlMetadataVisitor(connection, (IFormulaFactory)sqlInterpreter, table.GetCatalog(), table.GetSchema(), table.GetName(), tableColumns);
                select.Accept(visitor);
            }

            // Strict requests get an empty result shaped by the select, without any metadata
            // lookup on the connection.
            if (ResultFlags.IsStrict(queue)) {
                return new PagedResultSet(new ItemList<DataRow2>(), (SqlStatement)select, connection, null);
            }

            string catalog = null;
            string schema = null;
            string table1 = null;
            string columnName = null;
            bool psuedoall = false;
            // A missing or unreadable IsPseudoColumn value counts as false; true switches
            // ListColumnRows to return only pseudo columns.
            psuedoall = StringUtil.ToBoolean(GetCriteriaValue(select, "IsPseudoColumn", parameters), false);
            catalog = GetCriteriaValue(select, "CatalogName", parameters);
            // These three lookups pass true as the last argument, and their results are kept as
            // patterns for the builders. When one is null, the lines below look the name up again
            // with the default false.
            schemaPattern = GetCriteriaValue(select, "SchemaName", parameters, true);
            tablePattern = GetCriteriaValue(select, "TableName", parameters, true);
            columnPattern = GetCriteriaValue(select, "ColumnName", parameters, true);
            // One builder is reused for schema, table and column. When HasWildcards finds no
            // wildcard, its text is the exact name given to the connection. When it finds one,
            // null is given instead, and the builder applies the pattern afterwards with
            // FilterByRule.
            TextBuilder patternBuilder = new TextBuilder();
            if (schemaPattern == null) {
                schema = GetCriteriaValue(select, "SchemaName", parameters);
            } else {
                schema = StringUtil.HasWildcards(schemaPattern, patternBuilder) ? null : patternBuilder.ToString();
            }
            if (tablePattern == null) {
                table1 = GetCriteriaValue(select, "TableName", parameters);
            } else {
                table1 = StringUtil.HasWildcards(tablePattern, patternBuilder) ? null : patternBuilder.ToString();
            }
            if (columnPattern == null) {
                columnName = GetCriteriaValue(select, "ColumnName", parameters);
            } else {
                columnName = StringUtil.HasWildcards(columnPattern, patternBuilder) ? null : patternBuilder.ToString();
            }

            // The criteria is evaluated once for the whole query. Rows are built only when there
            // is no WHERE clause or the result is neither null nor false. Otherwise rows stays
            // null and an empty result set comes back.
            object obj = select.GetCriteria() == null ? null : select.GetCriteria().Evaluate();

            ItemList<DataRow2> rows = null;

            if (select.GetCriteria() == null || (obj != null && !obj.Equals(false))) {
                // Chooses the builder by a case-insensitive match on the statement's table name. A
                // name that matches no branch leaves rows null, which becomes an empty result.
                if (StringUtil.EqualsIgnoreCase("sys_catalogs", select.GetTableName())) {
                    rows = this.ListCatalogRows();
                } else if (StringUtil.EqualsIgnoreCase("sys_schemas", select.GetTableName())) {
                    rows = ListSchemaRows(catalog);
                } else if (StringUtil.EqualsIgnoreCase("sys_tables", select.GetTableName())) {
                    // The static custom lists passed here were filled when GetColumns ran above,
                    // so each row receives the same extra columns the schema declares.
                    rows = this.ListTableRows(catalog, schema, table1, customSysTablesColumns);
                } else if (StringUtil.EqualsIgnoreCase("sys_views", select.GetTableName())) {
                    rows = this.ListViewRows(catalog, schema, table1, customSysViewsColumns);
                } else if (StringUtil.EqualsIgnoreCase("sys_tablesviews", select.GetTableName())) {
                    rows = ListTablesAndViewsRows(catalog, schema, table1);
                } else if (StringUtil.EqualsIgnoreCase("sys_tablecolumns", select.GetTableName())) {
                    // IsKey chooses the mode for ListColumnRows: 3 keeps only the key columns from
                    // the key-aware lookup, and 1 lists every column from FindColumns.
                    bool isKey = StringUtil.ToBoolean(GetCriteriaValue(select, "IsKey", parameters), false);
                    rows = ListColumnRows(catalog, schema, table1, columnName, isKey ? 3 : 1, psuedoall, customTableColumnColumns);
                } else if (StringUtil.EqualsIgnoreCase("sys_viewcolumns", select.GetTableName())) {
                    bool isKey = StringUtil.ToBoolean(GetCriteriaValue(select, "IsKey", parameters), false);
                    rows = ListColumnRows(catalog, schema, table1, columnName, isKey ? 3 : 1, psuedoall, customViewColumnColumns);
                } else if (StringUtil.EqualsIgnoreCase("sys_indexes", select.GetTableName())) {
                    rows = this.ListIndexRows(catalog, schema, table1);
                } else if (StringUtil.EqualsIgnoreCase("sys_procedures", select.GetTableName())) {
                    // Catalog and schema are read again with the default lookup. The procedure
                    // name is kept in procedurePattern and is given to the connection only when it
                    // has no wildcards.
                    catalog = GetCriteriaValue(select, "CatalogName", parameters);
                    schema = GetCriteriaValue(select, "SchemaName", parameters);
                    string procName = GetCriteriaValue(select, "ProcedureName", parameters);
                    procedurePattern = procName;
                    procName = StringUtil.HasWildcards(procedurePattern, patternBuilder) ? null : patternBuilder.ToString();
                    rows = ListProcedureRows(catalog, schema, procName);
                } else if (StringUtil.EqualsIgnoreCase("sys_procedureparameters", select.GetTableName())) {
                    catalog = GetCriteriaValue(select, "CatalogName", parameters);
                    schema = GetCriteriaValue(select, "SchemaName", parameters);
                    string procName = GetCriteriaValue(select, "ProcedureName", parameters);
                    procedurePattern = procName;
                    procName = StringUtil.HasWildcards(procedurePattern, patternBuilder) ? null : patternBuilder.ToString();
                    rows = ListProcedureParameterRows(catalog, schema, procName);
                } else if (StringUtil.EqualsIgnoreCase("sys_keycolumns", select.GetTableName())) {
                    // IsForeignKey chooses mode 4, which returns only foreign key rows, instead of
                    // mode 2, which returns key columns plus their references. No custom columns
                    // are added to sys_keycolumns rows.
                    bool isForeignKey = StringUtil.ToBoolean(GetCriteriaValue(select, "IsForeignKey", parameters), false);
                    rows = ListColumnRows(catalog, schema, table1, columnName, isForeignKey ? 4 : 2, psuedoall, null);
                } else if (StringUtil.EqualsIgnoreCase("sys_connection_props", select.GetTableName()) || StringUtil.EqualsIgnoreCase("sys_connection_properties", select.GetTableName())) {
                    // Starts from the provider's list of connection settings and fills in Value
                    // for each setting the connection reports as available, leaving out the three
                    // names listed in the check.
                    ConnectionPropertyList properties = ProviderConfig.GetConnectionSettings();
                    var availablePropertyNames = connection.ListConnectionPropertyNames();
                    for (int propertyIndex = 0; propertyIndex < properties.Count(); propertyIndex++) {
                        string val = StringUtil.NullToEmpty(properties.GetItem(propertyIndex).GetValue("PropertyName"));
                        if (!StringHelper.EqualsIgnoreCase(val, "RTK") && !StringHelper.EqualsIgnoreCase(val, "OAuthClientId") && !StringHelper.EqualsIgnoreCase(val, "OAuthClientSecret")
                            && availablePropertyNames.Contains(val)) {
                            properties.GetItem(propertyIndex).SetAttributeValue("Value", connection.GetConnectionProperty(val));
                        }
                    }

                    for (int nameIndex = 0; nameIndex < availablePropertyNames.Size(); nameIndex++)
                    {
                        // Every available property name is lower-cased and then used both as the
                        // row's name and as the key for reading its value.
                        string val = availablePropertyNames.GetAt(nameIndex).ToLower();
                        // Only names that start with "_persist_" are added as session properties,
                        // and any name that contains one of the three excluded words is skipped.
                        // For example "_persist_token" is listed, while "_persist_oauthclientid_x"
                        // is not.
                        if (val.StartsWith("_persist_") && !val.Contains("rtk") && !val.Contains("oauthclientid") && !val.Contains("oauthclientsecret"))
                        {
                            // The ten values follow the sys_connection_props columns in order:
                            // Name, ShortDescription, Type, Values, Default, Category, Required,
                            // Value and IsSessionProperty, with the name repeated last. They are
                            // loaded together with ConnectionPropertyList.PropertyNames, so their
                            // order must follow that list.
                            ItemList<string> values = new ItemList<string>();
                            values.Add(val);
                            values.Add("This is a session property, used to save information about this connection.");
                            values.Add("String");
                            values.Add("");
                            values.Add("");
                            values.Add("Session");
                            values.Add("false");
                            values.Add(connection.GetConnectionProperty(val));
                            values.Add("True");
                            values.Add(val);
                            properties.Load(values.ToArray(), ConnectionPropertyList.PropertyNames);
                        }
                    }
                    // Sorting comes after the session properties are appended, so they are mixed
                    // in with the provider settings rather than left at the end.
                    properties.Sort();
                    rows = properties.GetList();
                } else if (StringUtil.EqualsIgnoreCase("sys_sqlinfo", select.GetTableName())) {
                    // The raw criteria is handed over so that ListSqlInfoRows can apply a simple
                    // comparison itself.
                    rows = ListSqlInfoRows(select.GetCriteria(), connection);
                } else if (StringUtil.EqualsIgnoreCase("sys_querystats", select.GetTableName())) {
                    // Both filters may be null, and both are passed to
                    // StatementRegistry.FindEntries as they are.
                    string querystatsId = GetCriteriaValue(select, "Id", parameters);
                    string querystatsConnId = GetCriteriaValue(select, "ConnectionId", parameters);
                    rows = ListQueryStatsRows(querystatsConnId, querystatsId);
                } else if (StringUtil.EqualsIgnoreCase("sys_syncstatus", select.GetTableName())) {
                    string syncQuery = GetCriteriaValue(select, "Query", parameters);
                    rows = this.ListSyncStatusRows(syncQuery);
                } else if (StringUtil.EqualsIgnoreCase("sys_identity", select.GetTableName())) {
                    rows = ListIdentityRows();
                } else if (StringUtil.EqualsIgnoreCase("sys_options", select.GetTableName())) {
                    rows = ListOptionRows(select.GetCriteria());
                } else if (StringUtil.EqualsIgnoreCase("sys_information", select.GetTableName())) {
                    rows = ListInformationRows();
                }
            }
            // Builders that were not reached leave rows null; an empty list takes its place so
            // that the result set always has a list.
            ItemList<DataRow2> rowArrayList = rows == null ? new ItemList<DataRow2>() : rows;

            PagedResultSet resultSet = new PagedResultSet(rowArrayList, select, connection, null);
            resultSet.SetTrialLimit(-1);
            return resultSet;
        }

        /// <summary>
        /// Builds one row per catalog with only CatalogName set. Any failure of the connection call
        /// is rethrown as a MirorelException carrying the original message, and a null array gives
        /// an empty list.
        /// </summary>
        private ItemList<DataRow2> ListCatalogRows() {
            string[] catalogs = null;

            try {
                catalogs = connection.ListCatalogs();
            }
            catch (Exception e) {
                throw new MirorelException("GetSchemas", StringUtil.GetMessage(e));
            }

            ItemList<DataRow2> ret = new ItemList<DataRow2>();
            if (catalogs != null) {
                foreach (string catalog in catalogs) {
                    DataRow2 row = RecordFactory.CreateEmptyRecord();
                    row.SetAttributeValue("CatalogName", catalog);
                    ret.Add(row);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds one row per schema of the given catalog, which may be null when the query names
        /// none. Connection failures are rewrapped in the same way as in ListCatalogRows.
        /// </summary>
        private ItemList<DataRow2> ListSchemaRows(string catalog) {
            SchemaInfo[] schemas = null;

            try {
                schemas = connection.ListSchemas(catalog);
            }
            catch (Exception e) {
                throw new MirorelException("GetCatalogs", StringUtil.GetMessage(e));
            }

            ItemList<DataRow2> ret = new ItemList<DataRow2>();
            if (schemas != null) {
                foreach (SchemaInfo schema in schemas) {
                    DataRow2 row = RecordFactory.CreateEmptyRecord();
                    row.SetAttributeValue("CatalogName", schema.GetCatalogName());
                    row.SetAttributeValue("SchemaName", schema.GetSchemaName());
                    ret.Add(row);
                }
            }

            return ret;
        }

        /// <summary>
        /// FindTables receives exact names only, or null where the query used a wildcard. Each
        /// pattern in a wildcard form is then applied to the returned list with rule 5 on the
        /// matching field, so a query for TableName LIKE 'Ord%' fetches all tables and keeps the
        /// matches.
        /// </summary>
        private ItemList<DataRow2> ListTableRows(string catalog, string schema, string tableName, ItemList<MetadataDataAccess.CustomColumn> customizedSysTablesColumns) {
            TableInfoList rs = connection.FindTables(catalog, schema, tableName);
            // A filter runs only for a pattern that is non-null and contains wildcards. An exact
            // name has already narrowed the lookup.
            if (StringUtil.HasWildcards(schemaPattern, null) && schemaPattern != null) {
                rs.FilterByRule(5, schemaPattern, "SchemaName");
            }
            if (StringUtil.HasWildcards(tablePattern, null) && tablePattern != null) {
                rs.FilterByRule(5, tablePattern, "TableName");
            }

            ItemList<DataRow2> ret = new ItemList<DataRow2>();
            for (int i = 0; i < rs.Count(); i++) {
                DataRow2 row = RecordFactory.CreateEmptyRecord();
                TableInfo ti = rs.GetTableAt(i);
                row.SetAttributeValue("CatalogName", ti.GetCatalogName());
                row.SetAttributeValue("SchemaName", ti.GetSchemaName());
                row.SetAttributeValue("TableName", ti.GetTableName());
                row.SetAttributeValue("TableType", ti.GetTableType());
                row.SetAttributeValue("Description", ti.GetRemark());

                // Each custom entry copies one extra-info value of the table into a row field. For
                // example the entry "Owner=OwnerId" puts ti.GetExtraInfo("OwnerId") into the row's
                // Owner field.
                if (customizedSysTablesColumns != null) {
                    using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customizedSysTablesColumns.GetItemEnumerator()) {
                        while (entryIterator.MoveNext()) {
                            CustomColumn item = (CustomColumn)entryIterator.CurrentItem;
                            row.SetAttributeValue(item.OutputName, ti.GetExtraInfo(item.SourceKey));
                        }
                    }
                }
                ret.Add(row);
            }
            return ret;
        }

        /// <summary>
        /// Reports per-row results of the operation held by the connection's metadata loader. It
        /// uses the loader's own result rows when there are any, and otherwise falls back to the
        /// bulk rows table. With no loader it returns an empty list.
        /// </summary>
        private ItemList<DataRow2> ListIdentityRows() {
            QueryState iD = connection.GetMetadataLoader();

            ItemList<DataRow2> retRows = new ItemList<DataRow2>();

            if (iD != null) {
                // Name of the first key column of the operation's table, or an empty string. The
                // Id value of each result row is read from that column.
                string idName = MetadataDataAccess.GetPrimaryKeyName(iD.GetTable(), connection);

                ItemList<DataRow2> results = iD.GetResults();

                string batch = iD.GetQueryName();
                SqlParser q = iD.GetParser();

                // Operation stays "UNKNOWN" when there is no parser or the statement type is none
                // of the four checked.
                string operation = "UNKNOWN";
                if (q != null) {
                    if (q.GetStatementType() == StatementType.INSERT) {
                        operation = "INSERTED";
                    } else if (q.GetStatementType() == StatementType.UPDATE) {
                        operation = "UPDATED";
                    } else if (q.GetStatementType() == StatementType.DELETE) {
                        operation = "DELETED";
                    } else if (q.GetStatementType() == StatementType.UPSERT) {
                        operation = "UPSERTED";
                    }
                }

                if (results != null) {
                    using (ItemEnumerator2<DataRow2> iter = results.GetItemEnumerator()) {
                        while (iter.MoveNext()) {
                            DataRow2 row = iter.CurrentItem;
                            DataRow2 identityRow = RecordFactory.CreateEmptyRecord();
                            // Without a key column name the result row's "Id" field is used.
                            identityRow.SetAttributeValue("Id", row.GetValue(StringUtil.IsNullOrEmpty(idName) ? "Id" : idName));
                            identityRow.SetAttributeValue("Batch", batch);
                            identityRow.SetAttributeValue("Operation", operation);
                            // A row whose Success value is missing or unreadable counts as failed.
                            // A message is written only when ErrorMessage is not empty. With code
                            // "404" and message "Not found" the text is "404:Not found"; with no
                            // code it is just "FAILED", and the message itself is dropped.
                            if (!StringUtil.ToBoolean(row.GetValue("Success"), false)) {
                                string message = row.GetValue("ErrorMessage");
                                string code = row.GetValue("ErrorStatusCode");
                                if (!StringUtil.IsNullOrEmpty(message)) {
                                    string completeMessage = StringUtil.IsNullOrEmpty(code) ? "FAILED" : code + ":" + message;
                                    identityRow.SetAttributeValue("Message", completeMessage);
                                }
                            }
                            
                            retRows.Add(identityRow);
                        }
                    }
                }
                else {
                    // Fallback path: the "LastResultInfo" rows are read from the connection's bulk
                    // rows table.
                    BulkRowsTable bulkTable = connection.GetBulkRowsTable();
                    IResultSet rs1 ;
                    ColumnInfoCollection rowMeta ;

                    try {
                        rs1 = bulkTable.QueryRows("LastResultInfo");
                        rowMeta = new ColumnInfoCollection(rs1.GetMetadata());
                    }
                    catch (Exception) {
                        // If the rows or their metadata cannot be obtained, the rows gathered so
                        // far, which here means none, are returned with no error.
                        return retRows;
                    }

                    try {
                        int ind2 = rowMeta.FindColumnIndex("Success", null);
                        int ind3 = rowMeta.FindColumnIndex("ErrorStatusCode", null);
                        int ind4 = rowMeta.FindColumnIndex("ErrorMessage", null);
                        // An index of -1 means there is no key column, and Id is left unset for
                        // every row below.
                        int ind1 = StringUtil.IsNullOrEmpty(idName) ? -1 : rowMeta.FindColumnIndex(idName, null);
                        while (rs1.Next()) {
                            DataRow2 identityRow = RecordFactory.CreateEmptyRecord();
                            if (ind1 > -1) {
                                // Values are fetched with type code 16 for text and 3 for Success,
                                // and then cast to string and bool.
                                identityRow.SetAttributeValue("Id", (string)rs1.GetValue(ind1, 16));
                            }

                            identityRow.SetAttributeValue("Batch", batch);
                            identityRow.SetAttributeValue("Operation", operation);
                            if (!(bool)rs1.GetValue(ind2, 3)) {
                                string message = (string)rs1.GetValue(ind4, 16);
                                string code = (string)rs1.GetValue(ind3, 16);
                                if (!StringUtil.IsNullOrEmpty(message)) {
                                    string completeMessage = StringUtil.IsNullOrEmpty(code) ? "FAILED" : code + ":" + message;
                                    identityRow.SetAttributeValue("Message", completeMessage);
                                }
                            }
                            retRows.Add(identityRow);
                        }
                    }
                    finally {
                        try {
                            // Closing runs even when the read loop throws, and any error from
                            // Close is dropped so that it cannot hide the earlier one.
                            rs1.Close();
                        }
                        catch (Exception) {
                        }
                    }
                }
            }
            return retRows;
        }

        /// <summary>
        /// Uses the same exact-name lookup followed by a pattern filter as ListTableRows, producing
        /// one row per entry returned by FindIndexes. Numeric and boolean fields are turned into
        /// strings by concatenating them with "".
        /// </summary>
        private ItemList<DataRow2> ListIndexRows(string catalog, string schema, string tableName) {
            IndexInfoList ib = null;

            ib = connection.FindIndexes(catalog, schema, tableName);
            if (StringUtil.HasWildcards(schemaPattern, null) && schemaPattern != null) {
                ib.FilterByRule(5, schemaPattern, "SchemaName");
            }
            if (StringUtil.HasWildcards(tablePattern, null) && tablePattern != null) {
                ib.FilterByRule(5, tablePattern, "TableName");
            }

            ItemList<DataRow2> ret = new ItemList<DataRow2>();
            for (int i = 0; i < ib.Count(); i++) {
                IndexInfo ii = ib.GetItem(i);
                DataRow2 row = RecordFactory.CreateEmptyRecord();

                row.SetAttributeValue("CatalogName", ii.GetCatalogName());
                row.SetAttributeValue("SchemaName", ii.GetSchemaName());
                row.SetAttributeValue("TableName", ii.GetTableName());
                row.SetAttributeValue("IndexName", ii.GetIndexName());
                row.SetAttributeValue("ColumnName", ii.GetColumnName());
                row.SetAttributeValue("IsUnique", "" + ii.GetIsUnique());
                row.SetAttributeValue("IsPrimary", "" + ii.GetIsprimary());
                row.SetAttributeValue("Type", "" + ii.GetType());
                row.SetAttributeValue("SortOrder", ii.GetSortOrder());
                row.SetAttributeValue("Ordinal_Position", "" + ii.GetOrdinal());

                ret.Add(row);
            }
            return ret;
        }

        /// <summary>
        /// Works like ListTableRows over FindViews, and also adds IsUpdateable, computed with
        /// "VIEW" as the type, so its default is false unless the view's extra info says otherwise.
        /// </summary>
        private ItemList<DataRow2> ListViewRows(string catalog, string schema, string tableName, ItemList<MetadataDataAccess.CustomColumn> customizedSysViewsColumns) {
            TableInfoList tablesAndViewsRs = connection.FindViews(catalog, schema, tableName);
            if (StringUtil.HasWildcards(schemaPattern, null) && schemaPattern != null) {
                tablesAndViewsRs.FilterByRule(5, schemaPattern, "SchemaName");
            }
            if (StringUtil.HasWildcards(tablePattern, null) && tablePattern != null) {
                tablesAndViewsRs.FilterByRule(5, tablePattern, "TableName");
            }

            ItemList<DataRow2> ret = new ItemList<DataRow2>();
            for (int i = 0; i < tablesAndViewsRs.Count(); i++) {
                DataRow2 row = RecordFactory.CreateEmptyRecord();
                TableInfo ti = tablesAndViewsRs.GetTableAt(i);
                row.SetAttributeValue("CatalogName", ti.GetCatalogName());
                row.SetAttributeValue("SchemaName", ti.GetSchemaName());
                row.SetAttributeValue("TableName", ti.GetTableName());
                row.SetAttributeValue("TableType", ti.GetTableType());
                row.SetAttributeValue("Description", ti.GetRemark());
                row.SetAttributeValue("IsUpdateable", IsUpdateable(ti, "VIEW"));
                if (customizedSysViewsColumns != null) {
                    using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customizedSysViewsColumns.GetItemEnumerator()) {
                        while (entryIterator.MoveNext()) {
                            CustomColumn item = (CustomColumn)entryIterator.CurrentItem;
                            row.SetAttributeValue(item.OutputName, ti.GetExtraInfo(item.SourceKey));
                        }
                    }
                }

                ret.Add(row);
            }
            return ret;
        }

        /// <summary>
        /// Lists tables and views together. The list is sorted unless the SortTables option turns
        /// sorting off, since its default is true. Entries equal to one already kept are skipped,
        /// and each entry is checked against all earlier kept entries.
        /// </summary>
        private ItemList<DataRow2> ListTablesAndViewsRows(string catalog, string schema, string table) {
            TableInfoList tablesAndViewsRs = connection.FindTablesAndViews(catalog, schema, table, false);
            if (StringUtil.HasWildcards(schemaPattern, null) && schemaPattern != null) {
                tablesAndViewsRs.FilterByRule(5, schemaPattern, "SchemaName");
            }
            if (StringUtil.HasWildcards(tablePattern, null) && tablePattern != null) {
                tablesAndViewsRs.FilterByRule(5, tablePattern, "TableName");
            }

            // Both static lists are read once here, and each row then takes its custom values from
            // one of them, chosen by its table type.
            ItemList<MetadataDataAccess.CustomColumn> customizedSysTables = customSysTablesColumns;
            ItemList<MetadataDataAccess.CustomColumn> customizedSysViews = customSysViewsColumns;

            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SortTables, true)) {
                tablesAndViewsRs.Sort();
            }
            ItemList<TableInfo> set = new ItemList<TableInfo>();
            ItemList<DataRow2> retRows = new ItemList<DataRow2>();
            for (int i = 0; i < tablesAndViewsRs.Count(); i++) {
                DataRow2 row = RecordFactory.CreateEmptyRecord();
                TableInfo ti = tablesAndViewsRs.GetTableAt(i);

                if (!set.Contains(ti)) {
                    row.SetAttributeValue("CatalogName", ti.GetCatalogName());
                    row.SetAttributeValue("SchemaName", ti.GetSchemaName());
                    row.SetAttributeValue("TableName", ti.GetTableName());
                    row.SetAttributeValue("TableType", ti.GetTableType());
                    row.SetAttributeValue("Description", ti.GetRemark());
                    // A null type override lets the entry's own table type decide the updateable
                    // default.
                    row.SetAttributeValue("IsUpdateable", IsUpdateable(ti, null));
                    // Only a type equal to "VIEW", in any case, uses the view customs; every other
                    // type, such as "TABLE" or "SYSTEM TABLE", uses the table customs.
                    if (StringUtil.EqualsIgnoreCase("VIEW", ti.GetTableType())) {
                        if (customizedSysViews != null) {
                            using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customizedSysViews.GetItemEnumerator()) {
                                while (entryIterator.MoveNext()) {
                                    CustomColumn item = (CustomColumn)entryIterator.CurrentItem;
                                    row.SetAttributeValue(item.OutputName, ti.GetExtraInfo(item.SourceKey));
                                }
                            }
                        }
                    } else {
                        if (customizedSysTables != null) {
                            using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customizedSysTables.GetItemEnumerator()) {
                                while (entryIterator.MoveNext()) {
                                    CustomColumn item = (CustomColumn)entryIterator.CurrentItem;
                                    row.SetAttributeValue(item.OutputName, ti.GetExtraInfo(item.SourceKey));
                                }
                            }
                        }
                    }
                    retRows.Add(row);
                    set.Add(ti);
                }
            }
            return retRows;
        }

        /// <summary>
        /// Builds column rows in one of four modes. Mode 1 lists every column from FindColumns.
        /// Modes 2 to 4 use GetPrimaryAndReferenceColumns: 3 keeps key columns only, 2 adds key
        /// columns plus foreign key rows, and 4 returns foreign key rows only. Modes 3 and 4 cast
        /// the collection to ReferenceColumnSet, so the key-aware lookup must return that type.
        /// </summary>
        private ItemList<DataRow2> ListColumnRows(string catalog, string schema, string tableName, string columnName, int mode, bool psuedoall, ItemList<MetadataDataAccess.CustomColumn> customizedSysTableOrViewColumns) {
            ColumnInfoCollection cms;
            if (mode >= 2) {
                cms = connection.GetPrimaryAndReferenceColumns(catalog, schema, tableName);
            } else {
                cms = connection.FindColumns(catalog, schema, tableName);
            }
            // Up to three pattern filters narrow the fetched columns, each applied only when its
            // pattern holds wildcards.
            if (StringUtil.HasWildcards(schemaPattern, null) && schemaPattern != null) {
                cms.FilterByRule(5, schemaPattern, "SchemaName");
            }
            if (StringUtil.HasWildcards(tablePattern, null) && tablePattern != null) {
                cms.FilterByRule(5, tablePattern, "TableName");
            }
            if (StringUtil.HasWildcards(columnPattern, null) && columnPattern != null) {
                cms.FilterByRule(5, columnPattern, "ColumnName");
            }

            // The connection's PseudoColumns setting, narrowed to this table, decides which pseudo
            // columns appear when the query does not ask for pseudo columns only.
            ItemList<PseudoColumnOption> pseudoColumns = SqlMetadataHelper.FilterPseudoColumns(connection.GetConnectionProperty("PseudoColumns"), tableName);
            ItemList<DataRow2> retRows = new ItemList<DataRow2>();
            for (int row = 0; row < cms.Count(); row++) {
                DataRow2 tableMap = RecordFactory.CreateEmptyRecord();
                ColumnInfo column = cms.ColumnAt(row);
                bool psuedo = StringUtil.ToBoolean(column.GetExtraInfo("IsPseudoColumn"), false);
                // With the IsPseudoColumn filter true only pseudo columns pass. Otherwise a pseudo
                // column passes only when the PseudoColumns setting makes it visible, and ordinary
                // columns always pass.
                if (psuedoall) {
                    if (!psuedo) {
                        continue;
                    }
                } else {
                    if (psuedo && !SqlMetadataHelper.IsPseudoColumnVisible(pseudoColumns, column.GetColumnName())) {
                        continue;
                    }
                }

                if (mode == 3) {
                    // Mode 3 drops every row that IsKeyAt reports as not a key.
                    if (!((ReferenceColumnSet)cms).IsKeyAt(row)) {
                        continue;
                    }
                } else if (mode == 4) {
                    // Mode 4 keeps only the rows for which SchemaNameAt returns true.
                    if (!((ReferenceColumnSet)cms).SchemaNameAt(row)) {
                        continue;
                    }
                }

                // A null columnName, meaning no criterion or a wildcard pattern, keeps every
                // column that passed the checks above. Otherwise only a case-insensitive exact
                // match remains.
                if (columnName == null || StringUtil.EqualsIgnoreCase(columnName, cms.ColumnNameAt(row))) {
                    tableMap.SetAttributeValue("CatalogName", column.GetCatalogName());
                    tableMap.SetAttributeValue("SchemaName", column.GetSchemaName());
                    tableMap.SetAttributeValue("TableName", column.GetTableName());
                    tableMap.SetAttributeValue("ColumnName", column.GetColumnName());
                    tableMap.SetAttributeValue("DataType", "" + column.GetDataType());
                    tableMap.SetAttributeValue("DataTypeName", SchemaSupport.GetTypeName(column.GetDataType()));
                    // A value of -1 for size, scale or precision leaves that field out of the row
                    // instead of writing "-1".
                    if (column.GetColumnSize() > -1) {
                        tableMap.SetAttributeValue("Length", "" + column.GetColumnSize());
                    }
                    if (column.GetScale() > -1) {
                        tableMap.SetAttributeValue("NumericScale", "" + column.GetScale());
                    }
                    tableMap.SetAttributeValue("IsNullable", "" + column.GetIsNullable());
                    tableMap.SetAttributeValue("Description", column.GetDescription());
                    tableMap.SetAttributeValue("Ordinal", "" + column.GetOrdinal());
                    tableMap.SetAttributeValue("IsAutoIncrement", "" + column.GetIsAutoIncrement());
                    tableMap.SetAttributeValue("IsGeneratedColumn", "" + column.GetIsDbGenerated());
                    tableMap.SetAttributeValue("IsReadOnly", "" + column.GetIsReadonly());
                    tableMap.SetAttributeValue("IsKey", "" + column.GetIsKey());

                    tableMap.SetAttributeValue("IsPseudoColumn", psuedo ? "true" : "false");
                    if (column.GetPrecision() > -1) {
                        tableMap.SetAttributeValue("NumericPrecision", "" + column.GetPrecision());
                    }

                    // Custom entries copy extra-info values of the column into fields named by
                    // each entry's OutputName.
                    if (customizedSysTableOrViewColumns != null) {
                        using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customizedSysTableOrViewColumns.GetItemEnumerator()) {
                            while (entryIterator.MoveNext()) {
                                CustomColumn item = (CustomColumn)entryIterator.CurrentItem;
                                tableMap.SetAttributeValue(item.OutputName, column.GetExtraInfo(item.SourceKey));
                            }
                        }
                    }
                    tableMap.SetAttributeValue("IsHidden", "" + column.GetIsHidden());
                    
                    // Key-only mode writes IsKey as true and IsForeignKey as false on every row,
                    // whatever the column's own flags say.
                    if (mode == 3) {
                        tableMap.SetAttributeValue("IsKey", "true");
                        tableMap.SetAttributeValue("IsForeignKey", "false");
                    }
                    // In mode 2 a key column is first added as its own row. Then, in both mode 2
                    // and mode 4, every column with a reference adds one cloned row per referenced
                    // target. A column that is neither a key nor a reference adds nothing in these
                    // modes.
                    if (mode == 4 || mode == 2) {
                        if (mode == 2 && column.GetIsKey()) {
                            tableMap.SetAttributeValue("IsForeignKey", "false");
                            retRows.Add(tableMap);
                        }

                        string reference = column.GetReference();
                        
                        if (!StringUtil.IsNullOrEmpty(reference)) {
                            // The reference is wrapped in parentheses so that one target or a
                            // comma list parses as a single expression. Any parse failure becomes
                            // the "Reference value is invalid." error.
                            reference = "(" + reference + ")";
                            SqlExpression expr;
                            try
                            {
                                SqlTokenizer tokenizer = new SqlTokenizer(reference);
                                SqlStatement statement = new SqlSelectStatement((Dialect)null);
                                expr = ExpressionParser.ParseExpression(tokenizer, statement);
                            }
                            catch (Exception)
                            {
                                throw new MirorelException("ParseReference", ErrorFactory2.Format("Reference value is invalid.", new object[] { }));
                            }

                            SqlExpressionList fkRefList = null;
                            // A single parsed expression is wrapped in a list so that one loop
                            // handles both forms.
                            if (expr is SqlExpressionList) {
                                fkRefList = (SqlExpressionList)expr;
                            }
                            else {
                                fkRefList = new SqlExpressionList(new SqlExpression[] { expr });
                            }

                            // Each target gets its own clone of the column row, so that several
                            // references do not overwrite one another's fields.
                            foreach (SqlExpression fkRefExpr in fkRefList.GetExprList()) {
                                DataRow2 fkRow = RecordFactory.CloneRecord(tableMap);
                                string left = "";
                                string right_catalog = "";
                                string right_schema = "";
                                string right_table = "";
                                string right_column = "";

                                // Two forms are accepted: "name = Table.Column", where the left
                                // side names the foreign key, and plain "Table.Column". Either way
                                // the referenced column must carry a table, or the reference is
                                // rejected.
                                if (fkRefExpr is SqlCriteria) {
                                    SqlExpression l = ((SqlCriteria)fkRefExpr).GetLeft();
                                    if (l is SqlGeneralColumn) {
                                        left = ((SqlGeneralColumn)l).GetColumnName();
                                    }

                                    SqlExpression r = ((SqlCriteria)fkRefExpr).GetRight();
                                    if (r is SqlGeneralColumn) {
                                        SqlGeneralColumn referencedColumnExpression = (SqlGeneralColumn)r;
                                        SqlTable rTable = referencedColumnExpression.GetTable();
                                        if (rTable == null) {
                                            throw new MirorelException("ParseReference", ErrorFactory2.Format("Reference value is invalid.", new object[] { }));
                                        }
                                        right_catalog = rTable.GetCatalog();
                                        right_schema = rTable.GetSchema();
                                        right_table = referencedColumnExpression.GetTableName();
                                        right_column = referencedColumnExpression.GetColumnName();
                                    }
                                }
                                else if (fkRefExpr is SqlGeneralColumn) {
                                    SqlTable rTable = ((SqlGeneralColumn)fkRefExpr).GetTable();
                                    if (rTable == null) {
                                        throw new MirorelException("ParseReference", ErrorFactory2.Format("Reference value is invalid.", new object[] { }));
                                    }
                                    right_catalog = rTable.GetCatalog();
                                    right_schema = rTable.GetSchema();
                                    right_table = ((SqlGeneralColumn)fkRefExpr).GetTableName();
                                    right_column = ((SqlGeneralColumn)fkRefExpr).GetColumnName();
                                }

                                // Without an explicit left-hand name, the foreign key name is
                                // built from both ends, for example
                                // "FK_Orders_CustomerId_REF_Customers_Id" when neither the
                                // multiple catalogs nor the multiple schemas option is set.
                                if (StringUtil.IsNullOrEmpty(left)) {
                                    left = BuildForeignKeyName(column, right_catalog, right_schema, right_table, right_column);
                                }
                                fkRow.SetAttributeValue("IsKey", "false");
                                fkRow.SetAttributeValue("IsForeignKey", "true");
                                fkRow.SetAttributeValue("PrimaryKeyName", BuildPrimaryKeyName(right_catalog, right_schema, right_table, right_column));
                                fkRow.SetAttributeValue("ForeignKeyName", left);
                                // Only a null referenced catalog or schema falls back to the
                                // connection's own. An expression of neither form leaves these as
                                // empty strings, which are written unchanged.
                                fkRow.SetAttributeValue("ReferencedCatalogName", right_catalog != null ? right_catalog : connection.GetCatalogName());
                                fkRow.SetAttributeValue("ReferencedSchemaName", right_schema != null ? right_schema : connection.GetSchemaName());
                                fkRow.SetAttributeValue("ReferencedTableName", right_table);
                                fkRow.SetAttributeValue("ReferencedColumnName", right_column);
                                retRows.Add(fkRow);
                            }
                        }
                    } else {
                        retRows.Add(tableMap);
                    }
                }
            }
            return retRows;
        }

        /// <summary>
        /// Lists procedures from FindProceduresDetailed, given an exact name or null. The schema
        /// and procedure patterns are then applied afterwards when they hold wildcards.
        /// </summary>
        private ItemList<DataRow2> ListProcedureRows(string catalog, string schema, string procName) {
            ProcedureInfoList spIndexRs = connection.FindProceduresDetailed(catalog, schema, procName, false);
            if (StringUtil.HasWildcards(schemaPattern, null) && schemaPattern != null) {
                spIndexRs.FilterByRule(5, schemaPattern, "SchemaName");
            }
            if (StringUtil.HasWildcards(procedurePattern, null) && procedurePattern != null) {
                spIndexRs.FilterByRule(5, procedurePattern, "ProcedureName");
            }

            ItemList<DataRow2> retRows = new ItemList<DataRow2>();
            for (int i = 0; i < spIndexRs.Count(); i++) {
                DataRow2 row = RecordFactory.CreateEmptyRecord();
                SpInfo proc = spIndexRs.GetProcedureAt(i);
                row.SetAttributeValue("CatalogName", proc.GetCatalogName());
                row.SetAttributeValue("SchemaName", proc.GetSchemaName());
                row.SetAttributeValue("ProcedureName", proc.GetProcedureName());
                row.SetAttributeValue("Description", proc.GetDescription());
                row.SetAttributeValue("ProcedureType", proc.GetProcedureType());
                retRows.Add(row);
            }
            return retRows;
        }

        /// <summary>
        /// Lists the parameters of matching procedures. Besides the schema and procedure patterns,
        /// columnPattern, taken from the query's ColumnName criterion, filters on ColumnName, which
        /// holds the parameter name.
        /// </summary>
        private ItemList<DataRow2> ListProcedureParameterRows(string catalog, string schema, string procName) {
            ParameterInfoList spRs = connection.FindProcedureParameters(catalog, schema, procName);
            if (StringUtil.HasWildcards(schemaPattern, null) && schemaPattern != null) {
                spRs.FilterByRule(5, schemaPattern, "SchemaName");
            }
            if (StringUtil.HasWildcards(procedurePattern, null) && procedurePattern != null) {
                spRs.FilterByRule(5, procedurePattern, "ProcedureName");
            }
            if (StringUtil.HasWildcards(columnPattern, null) && columnPattern != null) {
                spRs.FilterByRule(5, columnPattern, "ColumnName");
            }

            ItemList<DataRow2> retRows = new ItemList<DataRow2>();
            for (int i = 0; i < spRs.Count(); i++) {
                DataRow2 row = RecordFactory.CreateEmptyRecord();
                SpParameterInfo param = spRs.GetParameterAt(i);
                row.SetAttributeValue("CatalogName", param.GetCatalogName());
                row.SetAttributeValue("SchemaName", param.GetSchemaName());
                row.SetAttributeValue("ProcedureName", param.GetProcedureName());
                row.SetAttributeValue("ColumnName", param.GetParameterName());
                row.SetAttributeValue("Direction", "" + param.GetParamType());
                row.SetAttributeValue("DataType", "" + param.GetDataType());
                row.SetAttributeValue("DataTypeName", param.GetDataTypeName());
                row.SetAttributeValue("NumericPrecision", "" + param.GetPrecision());
                row.SetAttributeValue("Length", "" + param.GetColumnSize());
                // The field name must keep this exact spelling, because the
                // sys_procedureparameters schema declares its column with the same spelling.
                row.SetAttributeValue("NumbericScale", "" + param.GetScale());
                row.SetAttributeValue("IsNullable", "" + param.GetIsNullable());
                row.SetAttributeValue("IsRequired", "" + param.GetIsRequired());
                row.SetAttributeValue("Description", param.GetDescription());
                row.SetAttributeValue("Ordinal", "" + param.GetOrdinal());

                retRows.Add(row);
            }
            return retRows;
        }

        /// <summary>
        /// Produces one row per registry entry that StatementRegistry.FindEntries returns for the
        /// connection and id filters.
        /// </summary>
        private ItemList<DataRow2> ListQueryStatsRows(string connectionId, string id) {
            ItemList<DataRow2> ret = new ItemList<DataRow2>();

            foreach (RegistryEntry runQuery in StatementRegistry.FindEntries(connectionId, id)) {
                ret.Add(ToQueryStatsRow(runQuery));
            }

            return ret;
        }

        private ItemList<DataRow2> ListSyncStatusRows(string syncQuery) {
            ItemList<DataRow2> retRows = new ItemList<DataRow2>();
            return retRows;
        }

        /// <summary>
        /// Maps registry entry fields to row fields: Signature becomes ConnectionId, Pinned becomes
        /// IsRunning, Owner formatted as "yyyy-MM-dd HH:mm:ss" becomes StartTime, and UsageCount
        /// becomes AffectedRows. A null Owner leaves StartTime null.
        /// </summary>
        private static DataRow2 ToQueryStatsRow(RegistryEntry entry) {
            DataRow2 ret = RecordFactory.CreateEmptyRecord();

            ret.SetAttributeValue("Id", entry.Id);
            ret.SetAttributeValue("ConnectionId", entry.Signature);
            ret.SetAttributeValue("Sql", entry.OriginalQuery);
            ret.SetAttributeValue("IsRunning", entry.Pinned ? "true" : "false");
            ret.SetAttributeValue("StartTime", entry.Owner == null ? null : entry.Owner.Format("yyyy-MM-dd HH:mm:ss"));
            ret.SetAttributeValue("AffectedRows", "" + entry.UsageCount);

            return ret;
        }

        /// <summary>
        /// Every Get*Columns method follows one pattern: inside the lock, fill the static list once
        /// with ordinals counting up from 0, then, outside the lock, wrap the list's array in a new
        /// collection. All of them use the same fixed catalog and schema name.
        /// </summary>
        private ColumnInfoCollection GetCatalogsColumns() {
            lock (syncRoot) {
                if (catalogsColumns == null) {
                    catalogsColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    catalogsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_catalogs", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(catalogsColumns.ToArray(typeof(ColumnInfo)));
        }

        private ColumnInfoCollection GetSchemasColumns() {
            lock (syncRoot) {
                if (schemasColumns == null) {
                    schemasColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    schemasColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_schemas", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    schemasColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_schemas", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(schemasColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// After its six fixed columns, sys_tablesviews gets one 255-length string column for each
        /// custom table column and each custom view column whose name does not repeat a table one.
        /// The union is stored in customTablesViewsColumns while the lock is held.
        /// </summary>
        private ColumnInfoCollection GetTablesViewsColumns() {
            lock (syncRoot) {
                if (tablesViewsColumns == null) {
                    tablesViewsColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    tablesViewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tablesviews", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesViewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tablesviews", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesViewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tablesviews", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesViewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tablesviews", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesViewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tablesviews", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesViewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tablesviews", "IsUpdateable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    // Add custom columns
                    customTablesViewsColumns = GetCustomTablesAndViewsColumns();
                    if (customTablesViewsColumns != null) {
                        using (ItemEnumerator2<CustomColumn> entryIterator = customTablesViewsColumns.GetItemEnumerator()) {
                            while (entryIterator.MoveNext()) {
                                CustomColumn item = entryIterator.CurrentItem;
                                tablesViewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tablesviews", item.OutputName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                            }
                        }
                    }
                }
            }
            return new ColumnInfoCollection(tablesViewsColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Unlike the other columns, Description passes "true" in the position where the others
        /// pass null. EnsureCustomSysTables runs here, inside the lock, and also fills the list
        /// that ListTableRows reads for the extra fields.
        /// </summary>
        private ColumnInfoCollection GetTablesColumns() {
            lock (syncRoot) {
                if (tablesColumns == null) {
                    tablesColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    tablesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tables", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tables", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tables", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tables", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    tablesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tables", "Description", "512", ordinal++, "string", false, true, "true", "", "", "", false, null, false));

                    EnsureCustomSysTables();
                    // Add custom columns
                    if (customSysTablesColumns != null) {
                        using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customSysTablesColumns.GetItemEnumerator()) {
                            while (entryIterator.MoveNext()) {
                                MetadataDataAccess.CustomColumn item = entryIterator.CurrentItem;
                                tablesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_tables", item.OutputName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                            }
                        }
                    }
                }
            }
            return new ColumnInfoCollection(tablesColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Same six columns as sys_tablesviews, followed by the custom view columns parsed by
        /// EnsureCustomSysViews.
        /// </summary>
        private ColumnInfoCollection GetViewsColumns() {
            lock (syncRoot) {
                if (viewsColumns == null) {
                    viewsColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    viewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_views", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    viewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_views", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    viewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_views", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    viewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_views", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    viewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_views", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    viewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_views", "IsUpdateable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));

                    EnsureCustomSysViews();
                    // Add custom columns
                    if (customSysViewsColumns != null) {
                        using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customSysViewsColumns.GetItemEnumerator()) {
                            while (entryIterator.MoveNext()) {
                                MetadataDataAccess.CustomColumn item = entryIterator.CurrentItem;
                                viewsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_views", item.OutputName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                            }
                        }
                    }
                }
            }
            return new ColumnInfoCollection(viewsColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// The ten columns here correspond to the ten metadata keys that ListInformationRows writes
        /// into its single row.
        /// </summary>
        private ColumnInfoCollection GetInformationColumns() {
            lock (syncRoot) {
                if (informationColumns == null) {
                    informationColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "Product", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "Version", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "Datasource", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "NodeId", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "HelpURL", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "License", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "Location", "3", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "Environment", "3", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "DataSyncVersion", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    informationColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_information", "DataSyncCategory", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }
            return new ColumnInfoCollection(informationColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// The custom table columns must be parsed before AddColumnDefinitions runs, because it
        /// appends them after the fixed columns.
        /// </summary>
        private ColumnInfoCollection GetTableColumnsColumns() {
            lock (syncRoot) {
                if (tableColumnsColumns == null) {
                    tableColumnsColumns = new ItemList<ColumnInfo>();

                    EnsureCustomTableColumns();
                    AddColumnDefinitions(tableColumnsColumns, "EvdeFen", "DrabeDex", "sys_tablecolumns", customTableColumnColumns);
                }
            }

            return new ColumnInfoCollection(tableColumnsColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Same layout as sys_tablecolumns, except that the custom view column entries are
        /// appended.
        /// </summary>
        private ColumnInfoCollection GetViewColumnsColumns() {
            lock (syncRoot) {
                if (viewColumnsColumns == null) {
                    viewColumnsColumns = new ItemList<ColumnInfo>();

                    EnsureCustomViewColumns();
                    AddColumnDefinitions(viewColumnsColumns, "EvdeFen", "DrabeDex", "sys_viewcolumns", customViewColumnColumns);
                }
            }

            return new ColumnInfoCollection(viewColumnsColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Adds eighteen fixed columns with ordinals 0 to 17, so the custom columns start at
        /// ordinal 18. The field names written by ListColumnRows must match these names.
        /// </summary>
        private static void AddColumnDefinitions(ItemList<ColumnInfo> columns, String catalog, String schema, String tableName, ItemList<MetadataDataAccess.CustomColumn> customizedSysTableOrViewColumns) {
            int ind = 0;
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "CatalogName", "255", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "SchemaName", "255", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "TableName", "512", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "ColumnName", "512", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "DataType", "12", ind++, "int", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "DataTypeName", "32", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "Length", "12", ind++, "int", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "NumericScale", "5", ind++, "int", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "IsNullable", "3", ind++, "boolean", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "Description", "1024", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "Ordinal", "12", ind++, "int", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "IsAutoIncrement", "255", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "IsGeneratedColumn", "255", ind++, "string", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "IsReadOnly", "3", ind++, "boolean", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "IsKey", "3", ind++, "boolean", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "NumericPrecision", "12", ind++, "int", false, true, null, "", "", "", false, null, false));
            columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, "IsHidden", "3", ind++, "boolean", false, true, null, "", "", "", false, null, false));
            // Only IsPseudoColumn is built with BuildColumnInfo and an attribute map setting
            // IsPseudoColumn to "true", the same key name that ListColumnRows reads from column
            // extra info.
            PropertyMap attributes = new PropertyMap();
            attributes.Set("IsPseudoColumn", "true");
            columns.Add(SqlMetadataHelper.BuildColumnInfo(catalog, schema, tableName, "IsPseudoColumn", "3", ind++, "boolean", false, true, (string)null, "", "", "", false, (string)null, false, false, (string)null, attributes));

            // Check for customized columns
            if (customizedSysTableOrViewColumns != null) {
                using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customizedSysTableOrViewColumns.GetItemEnumerator()) {
                    while (entryIterator.MoveNext()) {
                        MetadataDataAccess.CustomColumn item = entryIterator.CurrentItem;
                        columns.Add(SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, tableName, item.OutputName, "255", ind++, "string", false, true, null, "", "", "", false, null, false));
                    }
                }
            }
        }

        /// <summary>
        /// Four string columns that match the fields ListIdentityRows sets: Id, Batch, Operation
        /// and Message.
        /// </summary>
        private ColumnInfoCollection GetIdentityColumns() {
            lock (syncRoot) {
                if (identityColumns == null) {
                    identityColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    identityColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_identity", "Id", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    identityColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_identity", "Batch", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    identityColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_identity", "Operation", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    identityColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_identity", "Message", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(identityColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Type and Ordinal_Position are declared as short, while ListIndexRows writes them as
        /// strings.
        /// </summary>
        private ColumnInfoCollection GetIndexesColumns() {
            lock (syncRoot) {
                if (indexesColumns == null) {
                    indexesColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "IndexName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "ColumnName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "IsUnique", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "IsPrimary", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "Type", "12", ordinal++, "short", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "SortOrder", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    indexesColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_indexes", "Ordinal_Position", "12", ordinal++, "short", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(indexesColumns.ToArray(typeof(ColumnInfo)));
        }

        private ColumnInfoCollection GetProceduresColumns() {
            lock (syncRoot) {
                if (proceduresColumns == null) {
                    proceduresColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    proceduresColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedures", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    proceduresColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedures", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    proceduresColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedures", "ProcedureName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    proceduresColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedures", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    proceduresColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedures", "ProcedureType", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(proceduresColumns.ToArray(typeof(ColumnInfo)));
        }

        private ColumnInfoCollection GetProcedureParametersColumns() {
            lock (syncRoot) {
                if (procedureParametersColumns == null) {
                    procedureParametersColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "ProcedureName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "Direction", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "DataType", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "DataTypeName", "32", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "NumericPrecision", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "Length", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "NumbericScale", "5", ordinal++, "int", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "IsNullable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "IsRequired", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    procedureParametersColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_procedureparameters", "Ordinal", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(procedureParametersColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// This schema has no custom columns, which matches the null custom list that ExecuteQuery
        /// passes for sys_keycolumns rows.
        /// </summary>
        private ColumnInfoCollection GetKeyColumnsColumns() {
            lock (syncRoot) {
                if (keyColumnsColumns == null) {
                    keyColumnsColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "IsKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "IsForeignKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "PrimaryKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "ForeignKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedCatalogName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedSchemaName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedTableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    keyColumnsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(keyColumnsColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Nine columns whose order matches the values ExecuteQuery loads for each session
        /// property.
        /// </summary>
        private ColumnInfoCollection GetConnectionPropsColumns() {
            lock (syncRoot) {
                if (connectionPropsColumns == null) {
                    connectionPropsColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "Name", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "ShortDescription", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "Type", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "Values", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "Default", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "Category", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "Required", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "Value", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    connectionPropsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_connection_props", "IsSessionProperty", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(connectionPropsColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Upper-case NAME and VALUE, matching the keys set by CreateSqlInfoRow.
        /// </summary>
        private ColumnInfoCollection GetSqlInfoColumns() {
            lock (syncRoot) {
                if (sqlInfoColumns == null) {
                    sqlInfoColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    sqlInfoColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_sqlinfo", "NAME", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    sqlInfoColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_sqlinfo", "VALUE", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(sqlInfoColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Id passes true in the first flag position, and IsRunning and AffectedRows pass false in
        /// the second, unlike most columns elsewhere.
        /// </summary>
        private ColumnInfoCollection GetQueryStatsColumns() {
            lock (syncRoot) {
                if (queryStatsColumns == null) {
                    queryStatsColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    queryStatsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_querystats", "Id", "255", ordinal++, "string", true, true, null, "", "", "", false, null, false));
                    queryStatsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_querystats", "Sql", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    queryStatsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_querystats", "StartTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
                    queryStatsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_querystats", "IsRunning", "3", ordinal++, "boolean", false, false, null, "", "", "", false, null, false));
                    queryStatsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_querystats", "AffectedRows", "255", ordinal++, "long", false, false, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(queryStatsColumns.ToArray(typeof(ColumnInfo)));
        }

        private ColumnInfoCollection GetSyncStatusColumns() {
            lock (syncRoot) {
                if (syncStatusColumns == null) {
                    syncStatusColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "Source", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "Destination", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "Query", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "LastModTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "LastRunTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "Status", "255", ordinal++, "string", false, false, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "Info", "255", ordinal++, "string", false, false, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "AffectedRows", "255", ordinal++, "long", false, false, null, "", "", "", false, null, false));
                    syncStatusColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_syncstatus", "Other", "4000", ordinal++, "string", true, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(syncStatusColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Name and Value columns match the keys set by CreateOptionRow.
        /// </summary>
        private ColumnInfoCollection GetOptionsColumns() {
            lock (syncRoot) {
                if (optionsColumns == null) {
                    optionsColumns = new ItemList<ColumnInfo>();
                    int ordinal = 0;
                    optionsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_options", "Name", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                    optionsColumns.Add(SqlMetadataHelper.CreateColumnInfoFull("EvdeFen", "DrabeDex", "sys_options", "Value", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
                }
            }

            return new ColumnInfoCollection(optionsColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Returns the name of the first column flagged as a key, so for a composite key only the
        /// first one found is given. A null table, a table with no key, or any exception from the
        /// lookup gives an empty string.
        /// </summary>
        public static string GetPrimaryKeyName(SqlTable l, IDataConnection s) {
            string ret = "";
            try {
                if (l != null) {
                    ColumnInfo[] cols = s.GetColumns(l.GetCatalog(), l.GetSchema(), l.GetName());
                    foreach (ColumnInfo column in cols) {
                        if (column.GetIsKey()) {
                            ret = column.GetColumnName();
                            break;
                        }
                    }
                }
            } catch (Exception) {

            }

            return ret;
        }

        /// <summary>
        /// Builds a collection of all customized system table/view columns.
        /// </summary>
        /// <param name="options">The option that holds the customized column definitions.</param>
        /// <returns>A collection of all user defined system table/view columns.</returns>
        private static ItemList<MetadataDataAccess.CustomColumn> ParseCustomColumns(EvdeFen.Sql.DbOptions options) {
            return ParseCustomColumns(DataAccessRegistry.AppConfig.GetConfigAsStringArray(options));
        }

        /// <summary>
        /// Each entry has the form "OutputName = SourceKey", for example "Owner=OwnerId", which
        /// gives CustomColumn("Owner", "OwnerId"). Extra tokens after the key raise an error,
        /// entries with an empty part are skipped, and a null array gives an empty list.
        /// </summary>
        internal static ItemList<MetadataDataAccess.CustomColumn> ParseCustomColumns(string[] fmts) {
            if (fmts == null) {
                return new ItemList<MetadataDataAccess.CustomColumn>();
            }

            ItemList<MetadataDataAccess.CustomColumn> customizedSysTables = new ItemList<MetadataDataAccess.CustomColumn>();

            foreach (string tbldef in fmts) {
                SqlTokenizer tmParser = new SqlTokenizer(tbldef);
                try {
                    string columnName = tmParser.NextToken().Value;
                    tmParser.EnsureNextToken("=");
                    string sysTable = tmParser.NextToken().Value;
                    if (!tmParser.EOF()) {
                        throw new MirorelException("ParseReference", ErrorFactory2.Format("CustomizedSysTableOrViewColumns value is invalid.", new object[] { }));
                    }

                    if (!StringUtil.IsNullOrEmpty(columnName) && !StringUtil.IsNullOrEmpty(sysTable)) {
                        customizedSysTables.Add(new MetadataDataAccess.CustomColumn(columnName, sysTable));
                    }
                } catch (Exception e) {
                    // Every parse error, including the one raised just above, is rethrown as a
                    // MirorelException that keeps only the message text.
                    throw new MirorelException("", StringUtil.GetMessage(e));
                }
            }

            return customizedSysTables;
        }

        /// <summary>
        /// Filters the specified rows for elements whose field value matches the filter,
        /// either as a "LIKE" pattern or by "=" comparison.
        /// </summary>
        /// <param name="field">the field to test for a value.</param>
        /// <param name="filter">the plaintext representation of the filter.</param>
        /// <param name="matchType">the type of filter to test.</param>
        private static ItemList<DataRow2> FilterRows(string field, string matchType, string filter, ItemList<DataRow2> rows) {
            // Rows whose field is null are dropped. "LIKE" turns the filter into a wildcard
            // pattern and matches it case-insensitively, and "=" compares case-insensitively; for
            // example NAME = 'count' keeps the COUNT row. Any other operator lets no row pass.
            ItemList<DataRow2> filteredRows = new ItemList<DataRow2>();
            using (ItemEnumerator2<DataRow2> iter = rows.GetItemEnumerator()) {
                while (iter.MoveNext()) {
                    DataRow2 row = iter.CurrentItem;
                    string value = row.GetValue(field);
                    if (value != null) {
                        bool pass = false;
                        if (StringHelper.EqualsIgnoreCase(matchType, "LIKE")) {
                            pass = WildcardMatcher.MatchIgnoreCase(value, StringUtil.LikeToWildcard(filter));
                        } else if (matchType.Equals("=")) {
                            pass = StringHelper.EqualsIgnoreCase(value, filter);
                        }
                        if (pass) {
                            filteredRows.Add(row);
                        }
                    }
                }
            }

            return filteredRows;
        }

        /// <summary>
        /// Applies only a single comparison whose left side is a column, such as NAME = 'GROUP_BY'.
        /// A compound or different condition returns every row, and ExecuteQuery has already
        /// evaluated the whole criteria once. The connection parameter hides the field of the same
        /// name.
        /// </summary>
        private ItemList<DataRow2> ListSqlInfoRows(SqlConditionNode condition, ConnectionBase connection) {
            ItemList<DataRow2> rows = this.BuildSqlInfoRows(connection);
            if (condition is SqlCriteria) {
                SqlCriteria c = (SqlCriteria)condition;
                if (c.GetLeft() is SqlGeneralColumn && c.GetOperatorAsString() != null && c.GetRight() != null) {
                    try {
                        return FilterRows(c.GetResolvedLeftName(), c.GetOperatorAsString(), c.GetRight().Evaluate().GetValueAsString((string)null), rows);
                    } catch (Exception e) {
                        throw new MirorelException("", MailException.GetMessage(e));
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Follows the same single-comparison rule as ListSqlInfoRows, applied to the option rows.
        /// </summary>
        private static ItemList<DataRow2> ListOptionRows(SqlConditionNode condition) {
            ItemList<DataRow2> rows = BuildOptionRows();
            if (condition is SqlCriteria) {
                SqlCriteria c = (SqlCriteria)condition;
                if (c.GetLeft() is SqlGeneralColumn && c.GetOperatorAsString() != null && c.GetRight() != null) {
                    try {
                        return FilterRows(c.GetResolvedLeftName(), c.GetOperatorAsString(), c.GetRight().Evaluate().GetValueAsString((string)null), rows);
                    } catch (Exception e) {
                        throw new MirorelException("", MailException.GetMessage(e));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Always returns exactly one row, filled from provider metadata values under the same ten
        /// keys as the sys_information columns.
        /// </summary>
        private ItemList<DataRow2> ListInformationRows() {
            ItemList<DataRow2> rows = new ItemList<DataRow2>();
            DataRow2 row = RecordFactory.CreateEmptyRecord();

            row.SetAttributeValue("Product", ProviderConfig.GetMetaDataValue("Product"));
            row.SetAttributeValue("Version", ProviderConfig.GetMetaDataValue("Version"));
            row.SetAttributeValue("Datasource", ProviderConfig.GetMetaDataValue("Datasource"));
            row.SetAttributeValue("NodeId", ProviderConfig.GetMetaDataValue("NodeId"));
            row.SetAttributeValue("HelpURL", ProviderConfig.GetMetaDataValue("HelpURL"));
            row.SetAttributeValue("License", ProviderConfig.GetMetaDataValue("License"));
            row.SetAttributeValue("Location", ProviderConfig.GetMetaDataValue("Location"));
            row.SetAttributeValue("Environment", ProviderConfig.GetMetaDataValue("Environment"));
            row.SetAttributeValue("DataSyncVersion", ProviderConfig.GetMetaDataValue("DataSyncVersion"));
            row.SetAttributeValue("DataSyncCategory", ProviderConfig.GetMetaDataValue("DataSyncCategory"));

            rows.Add(row);

            return rows;
        }

        /// <summary>
        /// Builds fixed NAME/VALUE pairs from two sources: capability flags, read through
        /// connection.IsCachedProperty, and configuration options. The order of the adds is the
        /// order of the rows.
        /// </summary>
        private ItemList<DataRow2> BuildSqlInfoRows(ConnectionBase l) {
            ItemList<DataRow2> sql_info = new ItemList<DataRow2>();

            string aggregates = "";
            if (IsCapabilitySupported("aggs")) {
                aggregates = "AVG, COUNT, MAX, MIN, SUM, DISTINCT";
            }
            sql_info.Add(CreateSqlInfoRow("AGGREGATE_FUNCTIONS", aggregates));

            sql_info.Add(CreateSqlInfoRow("COUNT", IsCapabilitySupported("count") ? "YES" : "NO"));
            sql_info.Add(CreateSqlInfoRow("IDENTIFIER_QUOTE_OPEN_CHAR", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.IdentifierOpenQuote, "[")));
            sql_info.Add(CreateSqlInfoRow("IDENTIFIER_QUOTE_CLOSE_CHAR", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.IdentifierCloseQuote, "]")));

            // Supported operators are joined with ", "; a null list gives an empty value.
            StringBuilder sb = new StringBuilder();
            if (GetSupportedOperators() != null) {
                foreach (string str in GetSupportedOperators()) {
                    if (sb.Length > 0) {
                        sb.Append(", ");
                    }

                    sb.Append(str);
                }
            }
            sql_info.Add(CreateSqlInfoRow("SUPPORTED_OPERATORS", sb.ToString()));

            // "NO" without groupby support. With it, the value starts as "NO_RELATION" or
            // "EQUALS_SELECT" and may get ", SQL_GB_COLLATE" appended; for example groupby plus
            // groupbycollate without groupbynorelation gives "EQUALS_SELECT, SQL_GB_COLLATE".
            string groupBy = "NO";
            if (IsCapabilitySupported("groupby")) {
                groupBy = "";

                if (IsCapabilitySupported("groupbynorelation")) {
                    groupBy = "NO_RELATION";
                } else {
                    groupBy = "EQUALS_SELECT";
                }

                if (IsCapabilitySupported("groupbycollate")) {
                    groupBy += ", SQL_GB_COLLATE";
                }
            }
            sql_info.Add(CreateSqlInfoRow("GROUP_BY", groupBy));

            string joins = "";
            // "joins" is checked first, so when both flags are cached the shorter list is
            // reported. The same precedence applies to the two subquery flags below.
            if (IsCapabilitySupported("joins")) {
                joins = "LEFT, RIGHT, FULL, INNER";
            } else if (IsCapabilitySupported("joinsfull")) {
                joins = "NESTED, LEFT, RIGHT, INNER, NOT_ORDERED, ALL_COMPARISON_OPS";
            }
            sql_info.Add(CreateSqlInfoRow("OJ_CAPABILITIES", (IsCapabilitySupported("joins") || IsCapabilitySupported("joinsfull")) ? joins : "NO"));

            sql_info.Add(CreateSqlInfoRow("OUTER_JOINS", (IsCapabilitySupported("joins") || IsCapabilitySupported("joinsfull")) ? "YES" : "NO"));

            string subqueries = "";
            if (IsCapabilitySupported("subqueries")) {
                subqueries = "COMPARISON, EXISTS, IN";
            } else if (IsCapabilitySupported("subqueriesfull")) {
                subqueries = "COMPARISON, EXISTS, IN, CORRELATED_SUBQUERIES, QUANTIFIED";
            }
            sql_info.Add(CreateSqlInfoRow("SUBQUERIES", (IsCapabilitySupported("subqueries") || IsCapabilitySupported("subqueriesfull")) ? subqueries : "NO"));

            sql_info.Add(CreateSqlInfoRow("STRING_FUNCTIONS", GetStringFunctions()));
            sql_info.Add(CreateSqlInfoRow("NUMERIC_FUNCTIONS", GetNumericFunctions()));
            sql_info.Add(CreateSqlInfoRow("TIMEDATE_FUNCTIONS", GetTimeDateFunctions()));
            sql_info.Add(CreateSqlInfoRow("REPLICATION_SKIP_TABLES", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.ReplicationSkipTables, (string)null)));
            sql_info.Add(CreateSqlInfoRow("REPLICATION_TIMECHECK_COLUMNS", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.ReplicationTimeCheckColumns, (string)null)));
            sql_info.Add(CreateSqlInfoRow("IDENTIFIER_PATTERN", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.IdentifierPattern, (string)null)));
            sql_info.Add(CreateSqlInfoRow("DDL_CAPABILITIES", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.DDLCapabilities, "")));
            sql_info.Add(CreateSqlInfoRow("DML_CAPABILITIES", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.DMLCapabilities, (string)null)));
            sql_info.Add(CreateSqlInfoRow("SUPPORT_TRANSACTION", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportTransaction, false) ? "YES" : "NO"));

            // A dialect row is added only when the option is set to something that is not a
            // Dialect object, and that value is then used as a string.
            var dialect = DataAccessRegistry.AppConfig.GetConfigAsObject(EvdeFen.Sql.DbOptions.Dialect);
            if (dialect != null && !(dialect is Dialect)) {
                sql_info.Add(CreateSqlInfoRow("DIALECT", (string)dialect));
            }
            sql_info.Add(CreateSqlInfoRow("KEY_PROPERTIES", DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.KeyProperties, (string)null)));
            sql_info.Add(CreateSqlInfoRow("SUPPORTS_MULTIPLE_SCHEMAS", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleSchemas, false) ? "YES" : "NO"));
            sql_info.Add(CreateSqlInfoRow("SUPPORTS_MULTIPLE_CATALOGS", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs, false) ? "YES" : "NO"));
            sql_info.Add(CreateSqlInfoRow("DataSyncVersion".ToUpper(), ProviderConfig.GetMetaDataValue("DataSyncVersion")));
            sql_info.Add(CreateSqlInfoRow("DataSyncCategory".ToUpper(), ProviderConfig.GetMetaDataValue("DataSyncCategory")));
            sql_info.Add(CreateSqlInfoRow("SUPPORTSENHANCEDSQL", SupportsEnhancedSql(l) ? "true" : "false"));

            sql_info.Add(CreateSqlInfoRow("SUPPORTS_BATCH_OPERATIONS", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.IsBulkModeSupport, false) ? "YES" : "NO"));

            sql_info.Add(CreateSqlInfoRow("SQL_CAP", GetSqlCapabilities()));
            return sql_info;
        }

        /// <summary>
        /// Produces one Name/Value row for each DbOptions member that has a configured value.
        /// Strings, bools and ints use ToString, so a bool appears as "True" or "False". String
        /// arrays are joined with "," and no space, for example "a,b". Values of any other type,
        /// and null values, are skipped.
        /// </summary>
        private static ItemList<DataRow2> BuildOptionRows() {
            ItemList<DataRow2> options = new ItemList<DataRow2>();
            Array values = Enum.GetValues(typeof(EvdeFen.Sql.DbOptions));
            if (values != null) {
                for (int i = 0; i < values.Length; i++) {
                    EvdeFen.Sql.DbOptions value = (EvdeFen.Sql.DbOptions)values.GetValue(i);
                    object o = DataAccessRegistry.AppConfig.GetConfigAsObject(value);
                    if (o != null) {
                        if (o is string || o is bool || o is int) {
                            options.Add(CreateOptionRow(Enum.GetName(typeof(EvdeFen.Sql.DbOptions), value), o.ToString()));
                        } else if (o is String[]) {
                            TextBuilder strb = new TextBuilder();
                            String[] ss = (String[])o;
                            for (int i2 = 0; i2 < ss.Length; i2++) {
                                if (i2 > 0) {
                                    strb.Append(",");
                                }
                                strb.Append(ss[i2]);
                            }
                            options.Add(CreateOptionRow(Enum.GetName(typeof(EvdeFen.Sql.DbOptions), value), strb.ToString()));
                        }
                    }

                }
            }
            return options;
        }

        /// <summary>
        /// Walks the chain of data access layers through GetNext and reports true if any layer is
        /// an ExecutionModel. The walk ends when GetNext returns something that is not an
        /// IDataAccess, or throws.
        /// </summary>
        private static bool SupportsEnhancedSql(ConnectionBase l) {
            bool enhanced = false;
            IDataAccess db = l.GetDataAccess();

            while (db is IDataAccess) {
                if (db is ExecutionModel) {
                    enhanced = true;
                }

                try {
                    db = db.GetNext();
                } catch (Exception) {
                    // A null reference never passes the is test, so setting null ends the loop.
                    db = null;
                }
            }

            return enhanced;
        }

        /// <summary>
        /// A configured list is normalized by splitting on commas, trimming and upper-casing, then
        /// joining with bare commas, so " left , concat" becomes "LEFT,CONCAT". A null or empty
        /// option gives the built-in list.
        /// </summary>
        private static string GetStringFunctions() {
            string functions = DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.StringFunctions);
            if (!StringUtil.IsNullOrEmpty(functions)) {
                TextBuilder sb = new TextBuilder();
                string[] tokens = StringUtil.Split(functions, ',');
                foreach (string token in tokens) {
                    string trimmed = token.Trim();
                    if (sb.Length > 0) {
                        sb.Append(",");
                    }

                    sb.Append(trimmed.ToUpper());
                }
                return sb.ToString();
            }
            return "ASCII,CHAR,CONCAT,LEFT,LTRIM,REPLACE,RIGHT,RTRIM,SOUNDEX,SPACE,SUBSTRING";
        }

        /// <summary>
        /// Normalizes a configured list in the same way as GetStringFunctions, with a numeric
        /// default list.
        /// </summary>
        private static string GetNumericFunctions() {
            string functions = DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.NumericFunctions);
            if (!StringUtil.IsNullOrEmpty(functions)) {
                TextBuilder sb = new TextBuilder();
                string[] tokens = StringUtil.Split(functions, ',');
                foreach (string token in tokens) {
                    string trimmed = token.Trim();
                    if (sb.Length > 0) {
                        sb.Append(",");
                    }

                    sb.Append(trimmed.ToUpper());
                }
                return sb.ToString();
            }
            return "ABS,ACOS,ASIN,ATAN,CEILING,COS,COT,DEGREES,EXP,FLOOR,LOG,LOG10,PI,POWER,RADIANS,RAND,ROUND,SIGN,SIN,SQRT,TAN";
        }

        /// <summary>
        /// Normalizes a configured list in the same way, with a short date and time default.
        /// </summary>
        private static string GetTimeDateFunctions() {
            string functions = DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.TimeDateFunctions);
            if (!StringUtil.IsNullOrEmpty(functions)) {
                TextBuilder sb = new TextBuilder();
                string[] tokens = StringUtil.Split(functions, ',');
                foreach (string token in tokens) {
                    string trimmed = token.Trim();
                    if (sb.Length > 0) {
                        sb.Append(",");
                    }

                    sb.Append(trimmed.ToUpper());
                }
                return sb.ToString();
            }
            return "CURRENT_DATE,CURRENT_TIMESTAMP,MONTH,YEAR";
        }

        private static DataRow2 CreateSqlInfoRow(string a, string b) {
            DataRow2 row = RecordFactory.CreateEmptyRecord();
            row.SetAttributeValue("NAME", a);
            row.SetAttributeValue("VALUE", b);
            return row;
        }

        private static DataRow2 CreateOptionRow(string a, string b) {
            DataRow2 row = RecordFactory.CreateEmptyRecord();
            row.SetAttributeValue("Name", a);
            row.SetAttributeValue("Value", b);
            return row;
        }

        /// <summary>
        /// Looks the capability key up through the connection's IsCachedProperty, so a null
        /// connection fails here.
        /// </summary>
        private bool IsCapabilitySupported(string l) {
            return connection.IsCachedProperty(l);
        }

        private static string GetSqlCapabilities() {
            return ProviderConfig.GetSupportedStatements();
        }

        /// <summary>
        /// The type override n wins when it is not empty, and otherwise the entry's own type
        /// decides. The default is false for "VIEW" and true for any other type, and an
        /// IsUpdateable extra-info value can change it. For example a view whose extra info says
        /// "true" reports "true".
        /// </summary>
        private static string IsUpdateable(TableInfo l, string n) {
            if (StringUtil.IsNullOrEmpty(n)) {
                n = l.GetTableType();
            }
            bool v;
            if (StringUtil.EqualsIgnoreCase("VIEW", n)) {
                v = false;
            } else {
                v = true;
            }
            if (!StringUtil.ToBoolean(l.GetExtraInfo("IsUpdateable"), v)) {
                return "false";
            }
            return "true";
        }

        private static string[] GetSupportedOperators() {
            return ProviderConfig.GetSupportedOperators();
        }

        /// <summary>
        /// l is the referencing column; n, r, z and ae are the referenced catalog, schema, table
        /// and column, as ListColumnRows passes them. Catalog and schema parts appear only when
        /// their multiple-catalogs or multiple-schemas option is on and the part is not empty; the
        /// table and column parts are always appended.
        /// </summary>
        private static string BuildForeignKeyName(ColumnInfo l, string n, string r, string z, string ae) {
            TextBuilder sb = new TextBuilder();
            sb.Append("FK");

            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringUtil.IsNullOrEmpty(l.GetCatalogName())) {
                sb.Append("_").Append(l.GetCatalogName());
            }
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) && !StringUtil.IsNullOrEmpty(l.GetSchemaName())) {
                sb.Append("_").Append(l.GetSchemaName());
            }

            sb.Append("_").Append(l.GetTableName());
            sb.Append("_").Append(l.GetColumnName());

            sb.Append("_REF");

            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringUtil.IsNullOrEmpty(n)) {
                sb.Append("_").Append(n);
            }

            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) && !StringUtil.IsNullOrEmpty(r)) {
                sb.Append("_").Append(r);
            }
            sb.Append("_").Append(z);
            sb.Append("_").Append(ae);
            return sb.ToString();
        }

        /// <summary>
        /// The parameters are the referenced catalog, schema, table and column, with the same rules
        /// for the catalog and schema parts; for example "Customers" and "Id" give
        /// "PK_Customers_Id".
        /// </summary>
        private static string BuildPrimaryKeyName(string l, string n, string r, string z) {
            TextBuilder sb = new TextBuilder();
            sb.Append("PK");

            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringUtil.IsNullOrEmpty(l)) {
                sb.Append("_").Append(l);
            }
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) && !StringUtil.IsNullOrEmpty(n)) {
                sb.Append("_").Append(n);
            }

            sb.Append("_").Append(r);
            sb.Append("_").Append(z);
            return sb.ToString();
        }

        /// <summary>
        /// Lists the custom table columns first, then adds each custom view column whose OutputName
        /// matches none already present, ignoring case. Tables [Owner] and views [owner, Created]
        /// give [Owner, Created].
        /// </summary>
        private static ItemList<MetadataDataAccess.CustomColumn> GetCustomTablesAndViewsColumns() {
            EnsureCustomSysTables();
            EnsureCustomSysViews();

            ItemList<MetadataDataAccess.CustomColumn> customSysTablesAndViews = new ItemList<MetadataDataAccess.CustomColumn>();
            using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customSysTablesColumns.GetItemEnumerator()) {
                while (entryIterator.MoveNext()) {
                    MetadataDataAccess.CustomColumn item = entryIterator.CurrentItem;
                    customSysTablesAndViews.Add(item);
                }
            }

            using (ItemEnumerator2<MetadataDataAccess.CustomColumn> entryIterator = customSysViewsColumns.GetItemEnumerator()) {
                while (entryIterator.MoveNext()) {
                    MetadataDataAccess.CustomColumn item = entryIterator.CurrentItem;
                    bool exists = false;
                    using (ItemEnumerator2<MetadataDataAccess.CustomColumn> i = customSysTablesAndViews.GetItemEnumerator()) {
                        while (i.MoveNext()) {
                            if (i.CurrentItem.MatchesName(item)) {
                                exists = true;
                            }
                        }
                    }
                    if (!exists) {
                        customSysTablesAndViews.Add(item);
                    }
                }
            }

            return customSysTablesAndViews;
        }

        /// <summary>
        /// These Ensure methods take no lock of their own; every caller shown runs them while
        /// holding syncRoot, through Get*Columns or GetCustomTablesAndViewsColumns.
        /// </summary>
        private static void EnsureCustomSysTables() {
            if (customSysTablesColumns == null) {
                customSysTablesColumns = ParseCustomColumns(DbOptions.CustomizedSysTables);
            }
        }

        private static void EnsureCustomSysViews() {
            if (customSysViewsColumns == null) {
                customSysViewsColumns = ParseCustomColumns(DbOptions.CustomizedSysViews);
            }
        }

        private static void EnsureCustomTableColumns() {
            if (customTableColumnColumns == null) {
                customTableColumnColumns = ParseCustomColumns(DbOptions.CustomizedSysTableColumns);
            }
        }

        private static void EnsureCustomViewColumns() {
            if (customViewColumnColumns == null) {
                customViewColumnColumns = ParseCustomColumns(DbOptions.CustomizedSysViewColumns);
            }
        }

        private string GetCriteriaValue(SqlQueryStatement l, string n, QueryParameterCollection r) {
            return this.GetCriteriaValue(l, n, r, false);
        }

        /// <summary>
        /// Finds the select-list column whose alias or name equals n, ignoring case, with the first
        /// match winning. It then looks the criteria up by that column's name, and if nothing is
        /// found and the alias differs, looks up by the alias. For SELECT TableName AS t ... WHERE
        /// t = 'X', asking for "TableName" finds 'X' through "t".
        /// </summary>
        private string GetCriteriaValue(SqlQueryStatement l, string n, QueryParameterCollection r, bool z) {
            string columnName = n;
            string alias = n;

            foreach (SqlColumn column in l.GetColumns()) {
                if (StringHelper.EqualsIgnoreCase(n, column.GetAlias()) || StringHelper.EqualsIgnoreCase(n, column.GetColumnName())) {
                    columnName = column.GetColumnName();
                    alias = column.GetAlias();
                    break;
                }
            }

            string value = FindCriteriaValue(l, columnName, r, z);

            if (value == null && !StringHelper.EqualsIgnoreCase(columnName, alias)) {
                return FindCriteriaValue(l, alias, r, z);
            }

            return value;
        }

        /// <summary>
        /// A parameter placeholder is resolved from the parameter collection, and a missing
        /// parameter raises a 400 error. Any other expression is evaluated, with SQL NULL returned
        /// as null and every other value as its string form.
        /// </summary>
        private string FindCriteriaValue(SqlQueryStatement l, string n, QueryParameterCollection r, bool z) {
            SqlExpression expression = ProviderHelper.FindCriteriaValue(l.GetCriteria(), n, z);

            if (expression == null) {
                return null;
            }

            if (ExpressionParser.IsParameter(expression)) {
                QueryParameter param = ProviderHelper.FindParameterByName(r, ((SqlValueExpression)expression).GetParameterName());
                if (param == null) {
                    throw ErrorMessages3.CreateExceptionWithDetail(400, ErrorFactory2.Format("Parameter {0} was not found in the parameter collection.", new object[] { ((SqlValueExpression)expression).GetParameterName() }));
                }

                return param.GetValueAsString();
            } else {
                SqlValue evaluated = expression.Evaluate();
                if (evaluated.GetValueType() == SqlValueType.NULL) {
                    return null;
                }

                return evaluated.GetValueAsString((string)null);
            }
        }

        /// <summary>
        /// One configured extra column: OutputName is the row field to write, the left side of "=",
        /// and SourceKey is the extra-info key to read, the right side.
        /// </summary>
        internal sealed class CustomColumn {
            public string OutputName;
            public string SourceKey;

            public CustomColumn(String columnName, String sysTable) {
                this.OutputName = columnName;
                this.SourceKey = sysTable;
            }

            /// <summary>
            /// Compares OutputName alone, ignoring case; two entries with the same output name but
            /// different source keys count as matching.
            /// </summary>
            public bool MatchesName(MetadataDataAccess.CustomColumn other) {
                if (StringUtil.EqualsIgnoreCase(this.OutputName, other.OutputName)) {
                    return true;
                }
                return false;
            }
        }
    }
}
