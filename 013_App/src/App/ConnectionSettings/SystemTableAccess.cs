/*
 * Serves a fixed set of metadata tables, such as sys_catalogs, sys_tables, sys_tablecolumns,
 * sys_keycolumns, sys_connection_props and sys_sqlinfo, by answering SELECT queries from the
 * connection's catalog, table, column, procedure, index, batch and sync information. GetColumns
 * picks a column list for the named table; each list is built once and kept in static fields.
 * ExecuteQuery checks the query against that list, reads filter values from the criteria, stores
 * schema, table, column and procedure patterns in instance fields, and calls one List method that
 * builds rows keyed by column name. The List methods read those pattern fields, so ExecuteQuery
 * must set them first for the current query.
 */
using System;
using EvdeFen.Sql;

namespace App.ConnectionSettings {
  internal class SystemTableAccess : ProxyIDataAccess, IQueryEvaluation {
    /// <summary>
    /// Schema pattern taken from the current query's criteria. ExecuteQuery sets it before any List
    /// call, and ListTables, ListViews, ListTablesAndViews, ListIndexes, ListColumns,
    /// ListProcedures and ListProcedureParameters all read it. Because it is instance state, one
    /// query's value stays in place until the next ExecuteQuery overwrites it.
    /// </summary>
    private string schemaPattern;

    /// <summary>
    /// Table pattern from the current query. ExecuteQuery sets it, and the table, view, index and
    /// column listings read it. When StringHelper.xY accepts it, the exact table name passed to the
    /// connection is null and the pattern is applied to the returned collection instead.
    /// </summary>
    private string tablePattern;

    /// <summary>
    /// Column pattern from the current query. ListColumns applies it to the "ColumnName" column.
    /// ListProcedureParameters also applies it to "ColumnName", which is where that listing stores
    /// parameter names.
    /// </summary>
    private string columnPattern;

    /// <summary>
    /// Procedure pattern. Only the sys_procedures and sys_procedureparameters branches of
    /// ExecuteQuery set it, from the plain ProcedureName criteria value. Other branches leave any
    /// earlier value unchanged.
    /// </summary>
    private string procedurePattern;

    /// <summary>
    /// Connection that answers every metadata request. It is set only when the supplied connection
    /// is a DataConnectionBase, so with any other kind it stays null (constructor) or keeps its
    /// earlier value (SetConnection).
    /// </summary>
    private DataConnectionBase connection;

    /// <summary>
    /// Lock shared by all instances. Every Describe method holds it while it fills its static
    /// column list for the first time, so concurrent first calls build each list only once.
    /// </summary>
    private static object syncRoot = new object();

    private static string foreignKeyNameFormat = "FK_{0}_{1}_REF_{2}_{3}";

    /// <summary>
    /// Cached column definitions, one list per metadata table. Each starts null and is filled on
    /// first use by the matching Describe method under syncRoot. After that it is only read, and
    /// each read wraps it in a new TableDescriptor.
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
    /// Configured extra columns for the table, view, table-column and view-column listings. The
    /// Ensure methods parse each list from its DbOptions setting on first use.
    /// customTablesViewsMappings is the merge of the table and view lists, built by
    /// DescribeTablesViews. They stay null until those methods run.
    /// </summary>
    private static ItemList<ColumnMapping> customTableColumnMappings;

    private static ItemList<ColumnMapping> customViewColumnMappings;

    private static ItemList<ColumnMapping> customTableMappings;

    private static ItemList<ColumnMapping> customViewMappings;

    private static ItemList<ColumnMapping> customTablesViewsMappings;

    /// <summary>
    /// Passes the connection to the base class with a null second argument. It keeps a typed
    /// reference only when the connection is a DataConnectionBase, because the listing code calls
    /// members that exist only on that type.
    /// </summary>
    public SystemTableAccess(IDataConnection dataConnection) : base(dataConnection, null) {
      if (dataConnection is DataConnectionBase) {
        connection = (DataConnectionBase)dataConnection;
      }
    }

    /// <summary>
    /// Replaces the typed connection used for metadata lookups. A connection that is not a
    /// DataConnectionBase is ignored and the previous connection stays in use.
    /// </summary>
    public void SetConnection(IDataConnection dataConnection)
    {
      if (dataConnection is DataConnectionBase) {
        connection = (DataConnectionBase)dataConnection;
      }
    }

    /// <summary>
    /// Returns a Partial evaluation for every query without looking at it.
    /// </summary>
    public IQueryEvaluationResult CanExecute(SQLQuery query)
    {
      IQueryEvaluationResult result = new PartialEvaluationResult(ResultInfo.Partial);
      return result;
    }

    public IDataConnection GetConnection()
    {
      return connection;
    }

    /// <summary>
    /// Maps a metadata table name to its column list by testing it against each known name in turn
    /// with StringHelper.tH. The catalog and schema arguments are not used. sys_connection_props
    /// and sys_connection_properties share one descriptor. Any other name throws an ApiException
    /// saying that the table does not exist. For sys_tables, sys_views, sys_tablesviews,
    /// sys_tablecolumns and sys_viewcolumns the Describe call also loads the configured mapping
    /// lists that the listings later read.
    /// </summary>
    public override ColumnInfo[] GetColumns(string catalog, string schema, string table)
    {
      TableDescriptor descriptor;
      if (StringHelper.tH("sys_catalogs", table)) {
        descriptor = DescribeCatalogs();
      } else if (StringHelper.tH("sys_schemas", table)) {
        descriptor = DescribeSchemas();
      } else if (StringHelper.tH("sys_tables", table)) {
        descriptor = DescribeTables();
      } else if (StringHelper.tH("sys_views", table)) {
        descriptor = DescribeViews();
      } else if (StringHelper.tH("sys_tablesviews", table)) {
        descriptor = DescribeTablesViews();
      } else if (StringHelper.tH("sys_tablecolumns", table)) {
        descriptor = this.DescribeTableColumns();
      } else if (StringHelper.tH("sys_viewcolumns", table)) {
        descriptor = this.DescribeViewColumns();
      } else if (StringHelper.tH("sys_procedures", table)) {
        descriptor = this.DescribeProcedures();
      } else if (StringHelper.tH("sys_procedureparameters", table)) {
        descriptor = DescribeProcedureParameters();
      } else if (StringHelper.tH("sys_keycolumns", table)) {
        descriptor = DescribeKeyColumns();
      } else if (StringHelper.tH("sys_connection_props", table) || StringHelper.tH("sys_connection_properties", table)) {
        descriptor = DescribeConnectionProps();
      } else if (StringHelper.tH("sys_sqlinfo", table)) {
        descriptor = DescribeSqlInfo();
      } else if (StringHelper.tH("sys_querystats", table)) {
        descriptor = DescribeQueryStats();
      } else if (StringHelper.tH("sys_syncstatus", table)) {
        descriptor = DescribeSyncStatus();
      } else if (StringHelper.tH("sys_identity", table)) {
        descriptor = DescribeIdentity();
      } else if (StringHelper.tH("sys_indexes", table)) {
        descriptor = DescribeIndexes();
      } else if (StringHelper.tH("sys_options", table)) {
        descriptor = DescribeOptions();
      } else if (StringHelper.tH("sys_information", table)) {
        descriptor = this.DescribeInformation();
      } else {
        // Builds the "table does not exist" error from a format string and the requested table
        // name, with an empty source.
        string source = "";
        string format = "The table [{0}] does not exist.";
        object[] arguments = new object[1];
        arguments[0] = table;
        throw new ApiException(source, LicenseExceptionFactory.X(format, arguments));
      }
      // The column array comes from the descriptor built on top of the cached static list.
      ColumnInfo[] columns = descriptor.E();
      return columns;
    }

    /// <summary>
    /// Runs a metadata SELECT in stages. It rejects anything that is not a SELECT. If the query
    /// names a table, it resolves columns against that table's description. It returns an empty set
    /// when PagingPolicy.w accepts maxRows. It then reads the filter values, skips listing when the
    /// criteria evaluate to null or false, and otherwise dispatches on the statement's table name.
    /// A name with no branch leaves rows null, which becomes an empty result.
    /// </summary>
    public override IResultSet ExecuteQuery(SQLQuery query, QueryParameterCollection parameters, int maxRows)
    {
      SqlParser parser = query.GetQuery();
      // Non-SELECT statements produce a status-400 error, so inserts, updates or deletes aimed at
      // metadata tables never reach the listing code.
      if (parser.GetSelect() == null) {
        throw ErrorFactory.T(400, LicenseExceptionFactory.X("Only SELECT queries can be executed on metadata tables.", new object[0]));
      }
      SqlQueryStatement statement = parser.GetSelect();
      SqlTable table = statement.GetTable();
      KeyValueMap<string, TableDescriptor> tableColumns = new KeyValueMap<string, TableDescriptor>();
      // Column resolution and the visitor run only when the query names a table. Calling
      // GetColumns here also throws for unknown sys table names, and for the table and view
      // listings it loads the custom mapping lists before their List methods read them.
      if (!(table == null || StringHelper.bw(table.GetName()))) {
        ColumnInfo[] columns = this.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
        // Resolved columns are registered under the lower-cased table name from the statement. If
        // that name is empty, the map stays empty when it is handed to the resolver and visitor.
        if (!StringHelper.bw(statement.GetTableName())) {
          tableColumns.p(statement.GetTableName().ToLower(), new TableDescriptor(columns));
        }
        ColumnResolver resolver = new ColumnResolver(connection);
        resolver.w(parser, tableColumns);
        MetadataVisitor visitor = new MetadataVisitor(connection, resolver, table.GetCatalog(), table.GetSchema(), table.GetName(), tableColumns);
        statement.Accept(visitor);
      }
      // When PagingPolicy.w accepts maxRows, a result with no rows but the statement's shape is
      // returned before any metadata is fetched from the connection.
      if (PagingPolicy.w(maxRows)) {
        IResultSet emptyResult = new MetadataResultSet(new ItemList<IRecord>(), statement, connection, null);
        return emptyResult;
      }
      string columnName = null;
      string tableName = null;
      string schemaName = null;
      // IsPseudoColumn is read as a plain criteria value and passed to StringHelper.tr with a
      // default of false, so an absent filter gives false.
      bool pseudoColumnsOnly = StringHelper.tr(this.GetCriteriaValue(statement, "IsPseudoColumn", parameters), false);
      string catalogName = this.GetCriteriaValue(statement, "CatalogName", parameters);
      // SchemaName, TableName and ColumnName are read in pattern mode, and the results go into the
      // instance pattern fields that the List methods read later.
      schemaPattern = this.GetCriteriaValue(statement, "SchemaName", parameters, true);
      tablePattern = this.GetCriteriaValue(statement, "TableName", parameters, true);
      columnPattern = this.GetCriteriaValue(statement, "ColumnName", parameters, true);
      MessageBuilder patternBuffer = new MessageBuilder();
      // With no pattern, the exact criteria value is used as the name. With a pattern,
      // StringHelper.xY decides: if it accepts the pattern, the name becomes null so the
      // connection is not narrowed, and the pattern is applied later to the collection. Otherwise
      // the text it wrote into patternBuffer becomes the name. Table and column names below follow
      // the same rule.
      if (schemaPattern == null) {
        schemaName = this.GetCriteriaValue(statement, "SchemaName", parameters);
      } else {
        schemaName = StringHelper.xY(schemaPattern, patternBuffer) ? null : patternBuffer.ToString();
      }
      if (tablePattern == null) {
        tableName = this.GetCriteriaValue(statement, "TableName", parameters);
      } else {
        tableName = StringHelper.xY(tablePattern, patternBuffer) ? null : patternBuffer.ToString();
      }
      if (columnPattern == null) {
        columnName = this.GetCriteriaValue(statement, "ColumnName", parameters);
      } else {
        columnName = StringHelper.xY(columnPattern, patternBuffer) ? null : patternBuffer.ToString();
      }
      // The criteria are evaluated once as a whole. If there are criteria and they evaluate to
      // null or to a value equal to false, no listing branch runs and the result has no rows.
      // Without criteria, the listing always runs.
      object criteriaValue = statement.GetCriteria() == null ? null : statement.GetCriteria().Evaluate();
      ItemList<IRecord> rows = null;
      if (!(statement.GetCriteria() != null && (criteriaValue == null || criteriaValue.Equals(false)))) {
        // Dispatch uses the table name stored on the statement, not the SqlTable name used for
        // column resolution above.
        if (StringHelper.tH("sys_catalogs", statement.GetTableName())) {
          rows = ListCatalogs();
        } else if (StringHelper.tH("sys_schemas", statement.GetTableName())) {
          rows = this.ListSchemas(catalogName);
        } else if (StringHelper.tH("sys_tables", statement.GetTableName())) {
          rows = ListTables(catalogName, schemaName, tableName, customTableMappings);
        } else if (StringHelper.tH("sys_views", statement.GetTableName())) {
          rows = ListViews(catalogName, schemaName, tableName, customViewMappings);
        } else if (StringHelper.tH("sys_tablesviews", statement.GetTableName())) {
          rows = ListTablesAndViews(catalogName, schemaName, tableName);
        } else if (StringHelper.tH("sys_tablecolumns", statement.GetTableName())) {
          // An IsKey filter that StringHelper.tr accepts switches to mode 3, which keeps only key
          // columns. Otherwise mode 1 lists all columns. The view-column branch below works the
          // same way but passes the view-column mappings.
          string isKey = this.GetCriteriaValue(statement, "IsKey", parameters);
          bool keysOnly = StringHelper.tr(isKey, false);
          rows = this.ListColumns(catalogName, schemaName, tableName, columnName, keysOnly ? 3 : 1, pseudoColumnsOnly, customTableColumnMappings);
        } else if (StringHelper.tH("sys_viewcolumns", statement.GetTableName())) {
          string isKey = this.GetCriteriaValue(statement, "IsKey", parameters);
          bool keysOnly = StringHelper.tr(isKey, false);
          rows = this.ListColumns(catalogName, schemaName, tableName, columnName, keysOnly ? 3 : 1, pseudoColumnsOnly, customViewColumnMappings);
        } else if (StringHelper.tH("sys_indexes", statement.GetTableName())) {
          rows = ListIndexes(catalogName, schemaName, tableName);
        } else if (StringHelper.tH("sys_procedures", statement.GetTableName())) {
          // Procedure listings read catalog and schema again in plain mode, replacing the values
          // worked out above. The plain ProcedureName value is stored as the procedure pattern and
          // then put through StringHelper.xY in the same way as the other patterns.
          catalogName = this.GetCriteriaValue(statement, "CatalogName", parameters);
          schemaName = this.GetCriteriaValue(statement, "SchemaName", parameters);
          string procedureName = this.GetCriteriaValue(statement, "ProcedureName", parameters);
          procedurePattern = procedureName;
          procedureName = StringHelper.xY(procedurePattern, patternBuffer) ? null : patternBuffer.ToString();
          rows = this.ListProcedures(catalogName, schemaName, procedureName);
        } else if (StringHelper.tH("sys_procedureparameters", statement.GetTableName())) {
          catalogName = this.GetCriteriaValue(statement, "CatalogName", parameters);
          schemaName = this.GetCriteriaValue(statement, "SchemaName", parameters);
          string procedureName = this.GetCriteriaValue(statement, "ProcedureName", parameters);
          procedurePattern = procedureName;
          procedureName = StringHelper.xY(procedurePattern, patternBuffer) ? null : patternBuffer.ToString();
          rows = this.ListProcedureParameters(catalogName, schemaName, procedureName);
        } else if (StringHelper.tH("sys_keycolumns", statement.GetTableName())) {
          // sys_keycolumns uses mode 4, foreign-key rows only, when IsForeignKey is given and
          // accepted. Otherwise it uses mode 2, key columns plus any references. No custom
          // mappings are added to these rows.
          string isForeignKey = this.GetCriteriaValue(statement, "IsForeignKey", parameters);
          bool foreignKeysOnly = StringHelper.tr(isForeignKey, false);
          rows = this.ListColumns(catalogName, schemaName, tableName, columnName, foreignKeysOnly ? 4 : 2, pseudoColumnsOnly, null);
        } else if (StringHelper.tH("sys_connection_props", statement.GetTableName()) || StringHelper.tH("sys_connection_properties", statement.GetTableName())) {
          // Starts from the provider's property catalog and fills Value only for properties the
          // connection itself lists. The three property names in the test below are skipped, so
          // their rows never receive a value.
          PropertyCatalog propertyCatalog = ProviderMetadata.BuildPropertyCatalog();
          ItemList<string> propertyNames = connection.ListConnectionPropertyNames();
          int index;
          for (index = 0; index < propertyCatalog.I(); index++) {
            IRecord property = propertyCatalog.E(index);
            string propertyName = StringHelper.be(property.UJ("PropertyName"));
            if (TextMatcher.X(propertyName, "RTK") || TextMatcher.X(propertyName, "OAuthClientId") || TextMatcher.X(propertyName, "OAuthClientSecret")) {
              continue;
            }
            if (propertyNames.Contains(propertyName)) {
              propertyCatalog.E(index).De("Value", connection.GetConnectionProperty(propertyName));
            }
          }
          // Connection properties whose lower-cased name starts with "_persist_" are appended as
          // extra rows with a fixed description, type, category and a "True" session flag. Names
          // containing any of the three excluded words are skipped. Each row is built as a list of
          // ten values in a fixed order and added through propertyCatalog.f.
          for (index = 0; index < propertyNames.T(); index++) {
            String sessionName = propertyNames.bW(index).ToLower();
            if (sessionName.StartsWith("_persist_")) {
              if (sessionName.Contains("rtk") || sessionName.Contains("oauthclientid") || sessionName.Contains("oauthclientsecret")) {
                continue;
              }
              ItemList<string> sessionProperty = new ItemList<string>();
              sessionProperty.Add(sessionName);
              sessionProperty.Add("This is a session property, used to save information about this connection.");
              sessionProperty.Add("String");
              sessionProperty.Add("");
              sessionProperty.Add("");
              sessionProperty.Add("Session");
              sessionProperty.Add("false");
              sessionProperty.Add(connection.GetConnectionProperty(sessionName));
              sessionProperty.Add("True");
              sessionProperty.Add(sessionName);
              propertyCatalog.f(sessionProperty.f(), PropertyCatalog.k);
            }
          }
          // propertyCatalog.r runs after all session rows are added, and the rows are then taken
          // from propertyCatalog.f.
          propertyCatalog.r();
          rows = propertyCatalog.f();
        } else if (StringHelper.tH("sys_sqlinfo", statement.GetTableName())) {
          // sys_sqlinfo and sys_options pass the raw criteria to their builders, which apply a
          // simple column-operator-value filter themselves instead of using extracted criteria
          // values.
          rows = this.ListSqlInfo(statement.GetCriteria(), connection);
        } else if (StringHelper.tH("sys_querystats", statement.GetTableName())) {
          string id = this.GetCriteriaValue(statement, "Id", parameters);
          string connectionId = this.GetCriteriaValue(statement, "ConnectionId", parameters);
          rows = ListQueryStats(connectionId, id);
        } else if (StringHelper.tH("sys_syncstatus", statement.GetTableName())) {
          string syncQuery = this.GetCriteriaValue(statement, "Query", parameters);
          rows = ListSyncStatus(syncQuery);
        } else if (StringHelper.tH("sys_identity", statement.GetTableName())) {
          rows = ListIdentities();
        } else if (StringHelper.tH("sys_options", statement.GetTableName())) {
          rows = ListOptions(statement.GetCriteria());
        } else if (StringHelper.tH("sys_information", statement.GetTableName())) {
          rows = ListInformation();
        }
      }
      // A null rows list (an unknown table name, or criteria that evaluated false) becomes an
      // empty list, so callers always get a result set.
      MetadataResultSet resultSet = new MetadataResultSet(rows == null ? new ItemList<IRecord>() : rows, statement, connection, null);
      resultSet.H(-1);
      IResultSet result = resultSet;
      return result;
    }

    /// <summary>
    /// Lists catalog names from connection.Y, one row each with only CatalogName. Any exception is
    /// wrapped in an ApiException built with StringHelper.vF. A null array gives an empty list.
    /// </summary>
    private ItemList<IRecord> ListCatalogs()
    {
      string[] catalogs = null;
      try {
        catalogs = connection.Y();
      } catch (Exception e) {
        throw new ApiException("GetSchemas", StringHelper.vF(e));
      }
      ItemList<IRecord> rows = new ItemList<IRecord>();
      if (catalogs != null) {
        foreach (string catalog in catalogs) {
          IRecord row = RowFactory.T();
          row.De("CatalogName", catalog);
          rows.Add(row);
        }
      }
      return rows;
    }

    /// <summary>
    /// Lists schemas for one catalog from connection.n, copying the catalog and schema name of each
    /// entry. Exceptions are wrapped as in ListCatalogs, and a null array gives an empty list.
    /// </summary>
    private ItemList<IRecord> ListSchemas(string catalog)
    {
      EvdeFen.Sql.SchemaInfo[] schemas = null;
      try {
        schemas = connection.n(catalog);
      } catch (Exception e) {
        throw new ApiException("GetCatalogs", StringHelper.vF(e));
      }
      ItemList<IRecord> rows = new ItemList<IRecord>();
      if (schemas != null) {
        foreach (EvdeFen.Sql.SchemaInfo schema in schemas) {
          IRecord row = RowFactory.T();
          row.De("CatalogName", schema.GetCatalogName());
          row.De("SchemaName", schema.GetSchemaName());
          rows.Add(row);
        }
      }
      return rows;
    }

    /// <summary>
    /// Fetches tables from connection.I using the exact names worked out in ExecuteQuery. It then
    /// passes the collection to B for each pattern field that StringHelper.xY accepts. Each table
    /// becomes a row with its names, type and remark, plus one column per mapping, whose value is
    /// the table's extra info under the mapping's key.
    /// </summary>
    private ItemList<IRecord> ListTables(string catalog, string schema, string table, ItemList<ColumnMapping> mappings)
    {
      TableCollection tables = connection.I(catalog, schema, table);
      // The null check runs after the StringHelper.xY call, so xY is also called with a null
      // pattern when no SchemaName pattern was given. This same two-part test is repeated for
      // every pattern in the listings below.
      if (StringHelper.xY(schemaPattern, null) && schemaPattern != null) {
        tables.B(5, schemaPattern, "SchemaName");
      }
      if (StringHelper.xY(tablePattern, null) && tablePattern != null) {
        tables.B(5, tablePattern, "TableName");
      }
      ItemList<IRecord> rows = new ItemList<IRecord>();
      for (int index = 0; index < tables.I(); index++) {
        IRecord row = RowFactory.T();
        TableInfo info = tables.H(index);
        row.De("CatalogName", info.GetCatalogName());
        row.De("SchemaName", info.GetSchemaName());
        row.De("TableName", info.GetTableName());
        row.De("TableType", info.GetTableType());
        row.De("Description", info.GetRemark());
        if (mappings != null) {
          ItemEnumerator<ColumnMapping> enumerator = mappings.S();
          try {
            while (enumerator.MoveNext()) {
              ColumnMapping mapping = enumerator.get_Current();
              row.De(mapping.ColumnName, info.GetExtraInfo(mapping.ExtraInfoKey));
            }
          } finally {
            if (enumerator != null) {
              ((System.IDisposable)enumerator).Dispose();
            }
          }
        }
        rows.Add(row);
      }
      return rows;
    }

    /// <summary>
    /// Describes the connection's last batch from connection.m. Without a batch it returns no rows.
    /// Each row gets an Id, the batch id, an operation word taken from the parsed statement type
    /// ("UNKNOWN" when there is no parser or another type), and an optional message for failed
    /// items. Results come from the batch's in-memory records when present; otherwise they come
    /// from the "LastResultInfo" result of the connection's reader.
    /// </summary>
    private ItemList<IRecord> ListIdentities()
    {
      SyncBatch batch = connection.m();
      ItemList<IRecord> rows = new ItemList<IRecord>();
      if (batch != null) {
        // The Id value is read from the target table's first key column. When none is found,
        // FindPrimaryKeyColumn returns an empty string and the in-memory branch falls back to a
        // field named "Id".
        string keyColumn = FindPrimaryKeyColumn(batch.S(), connection);
        ItemList<IRecord> results = batch.E();
        string batchId = batch.p();
        SqlParser parser = batch.f();
        string operation = "UNKNOWN";
        if (parser != null) {
          if (parser.GetStatementType() == StatementType.INSERT) {
            operation = "INSERTED";
          } else if (parser.GetStatementType() == StatementType.UPDATE) {
            operation = "UPDATED";
          } else if (parser.GetStatementType() == StatementType.DELETE) {
            operation = "DELETED";
          } else if (parser.GetStatementType() == StatementType.UPSERT) {
            operation = "UPSERTED";
          }
        }
        if (results != null) {
          ItemEnumerator<IRecord> enumerator = results.S();
          try {
            while (enumerator.MoveNext()) {
              IRecord result = enumerator.get_Current();
              IRecord row = RowFactory.T();
              row.De("Id", result.UJ(StringHelper.bw(keyColumn) ? "Id" : keyColumn));
              row.De("Batch", batchId);
              row.De("Operation", operation);
              // A record counts as failed unless StringHelper.tr accepts its Success value, with a
              // default of false. A message is written only when the error text is not empty:
              // "FAILED" if the status code is empty, otherwise code and message joined by a
              // colon. For example, code 404 with message "Not found" gives "404:Not found".
              if (!StringHelper.tr(result.UJ("Success"), false)) {
                string errorMessage = result.UJ("ErrorMessage");
                string errorCode = result.UJ("ErrorStatusCode");
                if (!StringHelper.bw(errorMessage)) {
                  string message = StringHelper.bw(errorCode) ? "FAILED" : string.Concat(errorCode, ":", errorMessage);
                  row.De("Message", message);
                }
              }
              rows.Add(row);
            }
          } finally {
            if (enumerator != null) {
              ((System.IDisposable)enumerator).Dispose();
            }
          }
        } else {
          ResultReader reader = connection.T();
          EvdeFen.Sql.IResultSet resultSet;
          TableDescriptor metadata;
          // If the reader cannot return "LastResultInfo" or its metadata, the method returns the
          // empty list instead of failing.
          try {
            resultSet = reader.j("LastResultInfo");
            metadata = new TableDescriptor(resultSet.GetMetadata());
          } catch (Exception) {
            return rows;
          }
          try {
            // Column positions are looked up once by name through metadata.u. With no key column,
            // idIndex is -1 and rows get no Id. Values are read with type codes 16 and 3 and cast
            // to string and bool.
            int successIndex = metadata.u("Success", null);
            int errorCodeIndex = metadata.u("ErrorStatusCode", null);
            int errorMessageIndex = metadata.u("ErrorMessage", null);
            int idIndex = StringHelper.bw(keyColumn) ? -1 : metadata.u(keyColumn, null);
            while (resultSet.Next()) {
              IRecord row = RowFactory.T();
              if (idIndex > -1) {
                row.De("Id", (string)resultSet.GetValue(idIndex, 16));
              }
              row.De("Batch", batchId);
              row.De("Operation", operation);
              if (!(bool)resultSet.GetValue(successIndex, 3)) {
                string errorMessage = (string)resultSet.GetValue(errorMessageIndex, 16);
                string errorCode = (string)resultSet.GetValue(errorCodeIndex, 16);
                if (!StringHelper.bw(errorMessage)) {
                  string message = StringHelper.bw(errorCode) ? "FAILED" : string.Concat(errorCode, ":", errorMessage);
                  row.De("Message", message);
                }
              }
              rows.Add(row);
            }
          } finally {
            // The reader result set is closed whether or not reading fails, and any error from
            // Close is ignored so it cannot replace an earlier exception.
            try {
              resultSet.Close();
            } catch (Exception) {  }
          }
        }
      }
      return rows;
    }

    /// <summary>
    /// Lists index entries from connection.T, narrowed by the schema and table patterns. Each entry
    /// becomes one row. Booleans and numbers are turned into text by string concatenation, and
    /// SortOrder is copied as it is. The Ordinal_Position key has to match the column name in
    /// DescribeIndexes.
    /// </summary>
    private ItemList<IRecord> ListIndexes(string catalog, string schema, string table)
    {
      IndexCollection indexes = null;
      indexes = connection.T(catalog, schema, table);
      if (StringHelper.xY(schemaPattern, null) && schemaPattern != null) {
        indexes.B(5, schemaPattern, "SchemaName");
      }
      if (StringHelper.xY(tablePattern, null) && tablePattern != null) {
        indexes.B(5, tablePattern, "TableName");
      }
      ItemList<IRecord> rows = new ItemList<IRecord>();
      for (int index = 0; index < indexes.I(); index++) {
        IndexInfo info = indexes.w(index);
        IRecord row = RowFactory.T();
        row.De("CatalogName", info.GetCatalogName());
        row.De("SchemaName", info.GetSchemaName());
        row.De("TableName", info.GetTableName());
        row.De("IndexName", info.GetIndexName());
        row.De("ColumnName", info.GetColumnName());
        row.De("IsUnique", "" + info.GetIsUnique());
        row.De("IsPrimary", "" + info.GetIsprimary());
        row.De("Type", "" + info.GetType());
        row.De("SortOrder", info.GetSortOrder());
        row.De("Ordinal_Position", "" + info.GetOrdinal());
        rows.Add(row);
      }
      return rows;
    }

    /// <summary>
    /// Lists views from connection.B with the same pattern handling and mapping columns as
    /// ListTables. It also adds IsUpdateable, worked out with the table type forced to "VIEW", so a
    /// view with no IsUpdateable extra info reports "false".
    /// </summary>
    private ItemList<IRecord> ListViews(string catalog, string schema, string table, ItemList<ColumnMapping> mappings)
    {
      TableCollection views = connection.B(catalog, schema, table);
      if (StringHelper.xY(schemaPattern, null) && schemaPattern != null) {
        views.B(5, schemaPattern, "SchemaName");
      }
      if (StringHelper.xY(tablePattern, null) && tablePattern != null) {
        views.B(5, tablePattern, "TableName");
      }
      ItemList<IRecord> rows = new ItemList<IRecord>();
      for (int index = 0; index < views.I(); index++) {
        IRecord row = RowFactory.T();
        TableInfo info = views.H(index);
        row.De("CatalogName", info.GetCatalogName());
        row.De("SchemaName", info.GetSchemaName());
        row.De("TableName", info.GetTableName());
        row.De("TableType", info.GetTableType());
        row.De("Description", info.GetRemark());
        row.De("IsUpdateable", IsUpdateable(info, "VIEW"));
        if (mappings != null) {
          ItemEnumerator<ColumnMapping> enumerator = mappings.S();
          try {
            while (enumerator.MoveNext()) {
              ColumnMapping mapping = enumerator.get_Current();
              row.De(mapping.ColumnName, info.GetExtraInfo(mapping.ExtraInfoKey));
            }
          } finally {
            if (enumerator != null) {
              ((System.IDisposable)enumerator).Dispose();
            }
          }
        }
        rows.Add(row);
      }
      return rows;
    }

    /// <summary>
    /// Lists tables and views together through the four-argument connection.I call. It sorts them
    /// when the SortTables option is on, which is the default. It skips any TableInfo already in
    /// the seen list, so a duplicate entry gives one row. The extra columns come from the view
    /// mappings when StringHelper.tH accepts "VIEW" against the type, and from the table mappings
    /// otherwise. Either list may still be null if its Ensure method never ran.
    /// </summary>
    private ItemList<IRecord> ListTablesAndViews(string catalog, string schema, string table)
    {
      TableCollection tables = connection.I(catalog, schema, table, false);
      if (StringHelper.xY(schemaPattern, null) && schemaPattern != null) {
        tables.B(5, schemaPattern, "SchemaName");
      }
      if (StringHelper.xY(tablePattern, null) && tablePattern != null) {
        tables.B(5, tablePattern, "TableName");
      }
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SortTables, true)) {
        tables.r();
      }
      ItemList<TableInfo> seen = new ItemList<TableInfo>();
      ItemList<IRecord> rows = new ItemList<IRecord>();
      for (int index = 0; index < tables.I(); index++) {
        IRecord row = RowFactory.T();
        TableInfo info = tables.H(index);
        if (!seen.Contains(info)) {
          row.De("CatalogName", info.GetCatalogName());
          row.De("SchemaName", info.GetSchemaName());
          row.De("TableName", info.GetTableName());
          row.De("TableType", info.GetTableType());
          row.De("Description", info.GetRemark());
          // Passing null makes IsUpdateable use the entry's own type, so tables default to "true"
          // and views to "false" unless the entry's extra info says otherwise.
          row.De("IsUpdateable", IsUpdateable(info, null));
          if (StringHelper.tH("VIEW", info.GetTableType())) {
            if (customViewMappings != null) {
              ItemEnumerator<ColumnMapping> enumerator = customViewMappings.S();
              try {
                while (enumerator.MoveNext()) {
                  ColumnMapping mapping = enumerator.get_Current();
                  row.De(mapping.ColumnName, info.GetExtraInfo(mapping.ExtraInfoKey));
                }
              } finally {
                if (enumerator != null) {
                  ((System.IDisposable)enumerator).Dispose();
                }
              }
            }
          } else {
            if (customTableMappings != null) {
              ItemEnumerator<ColumnMapping> enumerator = customTableMappings.S();
              try {
                while (enumerator.MoveNext()) {
                  ColumnMapping mapping = enumerator.get_Current();
                  row.De(mapping.ColumnName, info.GetExtraInfo(mapping.ExtraInfoKey));
                }
              } finally {
                if (enumerator != null) {
                  ((System.IDisposable)enumerator).Dispose();
                }
              }
            }
          }
          rows.Add(row);
          seen.Add(info);
        }
      }
      return rows;
    }

    /// <summary>
    /// Builds column rows in one of four modes. Modes 1 and 3 read columns through connection.f,
    /// and modes 2 and 4 through connection.k. Mode 3 keeps only columns that ColumnFilter.Gr
    /// accepts, and mode 4 only those that ColumnFilter.H accepts. Modes 2 and 4 expand each
    /// column's reference text into one foreign-key row per referenced column. Mode 2 also emits
    /// key columns themselves, marked as not foreign. Rows in modes 1 and 3 are added once each.
    /// </summary>
    private ItemList<IRecord> ListColumns(string catalog, string schema, string table, string columnName, int mode, bool pseudoColumnsOnly, ItemList<ColumnMapping> mappings)
    {
      TableDescriptor descriptor;
      if (mode < 2) {
        descriptor = connection.f(catalog, schema, table);
      } else {
        descriptor = connection.k(catalog, schema, table);
      }
      if (StringHelper.xY(schemaPattern, null) && schemaPattern != null) {
        descriptor.B(5, schemaPattern, "SchemaName");
      }
      if (StringHelper.xY(tablePattern, null) && tablePattern != null) {
        descriptor.B(5, tablePattern, "TableName");
      }
      if (StringHelper.xY(columnPattern, null) && columnPattern != null) {
        descriptor.B(5, columnPattern, "ColumnName");
      }
      // Pseudo columns are kept only when the pseudoColumnsOnly flag is set, or when they appear
      // in the list that ColumnInfoFactory.X builds from the connection's PseudoColumns property
      // for this table. With the flag set, ordinary columns are dropped.
      string pseudoColumnSetting = connection.GetConnectionProperty("PseudoColumns");
      var pseudoColumns = ColumnInfoFactory.X(pseudoColumnSetting, table);
      ItemList<IRecord> rows = new ItemList<IRecord>();
      for (int index = 0; index < descriptor.I(); index++) {
        IRecord row = RowFactory.T();
        ColumnInfo column = descriptor.T(index);
        bool isPseudoColumn = StringHelper.tr(column.GetExtraInfo("IsPseudoColumn"), false);
        if (pseudoColumnsOnly) {
          if (!isPseudoColumn) {
            continue;
          }
        } else if (isPseudoColumn && !ColumnInfoFactory.u(pseudoColumns, column.GetColumnName())) {
          continue;
        }
        if (mode == 3) {
          if (!((ColumnFilter)descriptor).Gr(index)) {
            continue;
          }
        } else if (mode == 4) {
          if (!((ColumnFilter)descriptor).H(index)) {
            continue;
          }
        }
        // The exact column name is checked against descriptor.I(index) rather than against the
        // ColumnInfo's own name.
        if (columnName != null && !StringHelper.tH(columnName, descriptor.I(index))) {
          continue;
        }
        row.De("CatalogName", column.GetCatalogName());
        row.De("SchemaName", column.GetSchemaName());
        row.De("TableName", column.GetTableName());
        row.De("ColumnName", column.GetColumnName());
        row.De("DataType", "" + column.GetDataType());
        row.De("DataTypeName", TypeNameMapper.c(column.GetDataType()));
        // A size, scale or precision of -1 means the value is absent, so that key is left out of
        // the row instead of being written as "-1".
        if (column.GetColumnSize() > -1) {
          row.De("Length", "" + column.GetColumnSize());
        }
        if (column.GetScale() > -1) {
          row.De("NumericScale", "" + column.GetScale());
        }
        row.De("IsNullable", "" + column.GetIsNullable());
        row.De("Description", column.GetDescription());
        row.De("Ordinal", "" + column.GetOrdinal());
        row.De("IsAutoIncrement", "" + column.GetIsAutoIncrement());
        row.De("IsGeneratedColumn", "" + column.GetIsDbGenerated());
        row.De("IsReadOnly", "" + column.GetIsReadonly());
        row.De("IsKey", "" + column.GetIsKey());
        row.De("IsPseudoColumn", isPseudoColumn ? "true" : "false");
        if (column.GetPrecision() > -1) {
          row.De("NumericPrecision", "" + column.GetPrecision());
        }
        if (mappings != null) {
          ItemEnumerator<ColumnMapping> enumerator = mappings.S();
          try {
            while (enumerator.MoveNext()) {
              ColumnMapping mapping = enumerator.get_Current();
              row.De(mapping.ColumnName, column.GetExtraInfo(mapping.ExtraInfoKey));
            }
          } finally {
            if (enumerator != null) {
              ((System.IDisposable)enumerator).Dispose();
            }
          }
        }
        row.De("IsHidden", "" + column.GetIsHidden());
        // Mode 3 rows pass the key filter, so IsKey is written again as "true" and IsForeignKey as
        // "false", overriding the value copied from the column.
        if (mode == 3) {
          row.De("IsKey", "true");
          row.De("IsForeignKey", "false");
        }
        // In mode 2, a key column is added as a non-foreign row before its reference is looked at,
        // so a key column that also has a reference appears once as a key and once per referenced
        // column. In mode 4, and for non-key columns in mode 2, only the reference rows are added.
        if (mode == 4 || mode == 2) {
          if (mode == 2 && column.GetIsKey()) {
            row.De("IsForeignKey", "false");
            rows.Add(row);
          }
          string reference = column.GetReference();
          if (!StringHelper.bw(reference)) {
            // The reference text is wrapped in parentheses before parsing, so a single item and a
            // comma-separated list both go through NameTokenizer.m. Any parse failure becomes the
            // generic "Reference value is invalid" error.
            reference = "(" + reference + ")";
            SqlExpression referenceExpression = null;
            try {
              SqlTokenizer tokenizer = new SqlTokenizer(reference);
              SqlStatement referenceStatement = new SqlSelectStatement(null);
              referenceExpression = NameTokenizer.m(tokenizer, referenceStatement);
            } catch (Exception) {
              throw new ApiException("ParseReference", LicenseExceptionFactory.X("Reference value is invalid.", new object[0]));
            }
            // A single parsed expression is wrapped in a one-item list so that both shapes are
            // handled by the same loop.
            SqlExpressionList expressions = null;
            if (referenceExpression is SqlExpressionList) {
              expressions = (SqlExpressionList)referenceExpression;
            } else {
              expressions = new SqlExpressionList(new SqlExpression[] { referenceExpression });
            }
            foreach (SqlExpression expression in expressions.GetExprList()) {
              // Each referenced item gets its own row built from the column row by RowFactory.O.
              // The names start as empty strings, so an item that is neither a criteria nor a
              // column still produces a row with empty reference fields.
              IRecord keyRow = RowFactory.O(row);
              string foreignKeyName = "";
              string referencedCatalog = "";
              string referencedSchema = "";
              string referencedTable = "";
              string referencedColumn = "";
              // For a criteria, the left-hand column name becomes the foreign key name and the
              // right-hand column gives the referenced table and column. A right-hand column with
              // no table is rejected.
              if (expression is SqlCriteria) {
                SqlExpression left = ((SqlCriteria)expression).GetLeft();
                if (left is SqlGeneralColumn) {
                  foreignKeyName = ((SqlGeneralColumn)left).GetColumnName();
                }
                SqlExpression right = ((SqlCriteria)expression).GetRight();
                if (right is SqlGeneralColumn) {
                  SqlGeneralColumn rightColumn = (SqlGeneralColumn)right;
                  SqlTable rightTable = rightColumn.GetTable();
                  if (rightTable == null) {
                    throw new ApiException("ParseReference", LicenseExceptionFactory.X("Reference value is invalid.", new object[0]));
                  }
                  referencedCatalog = rightTable.GetCatalog();
                  referencedSchema = rightTable.GetSchema();
                  referencedTable = rightColumn.GetTableName();
                  referencedColumn = rightColumn.GetColumnName();
                }
              } else if (expression is SqlGeneralColumn) {
                SqlGeneralColumn generalColumn = (SqlGeneralColumn)expression;
                SqlTable columnTable = generalColumn.GetTable();
                if (columnTable == null) {
                  throw new ApiException("ParseReference", LicenseExceptionFactory.X("Reference value is invalid.", new object[0]));
                }
                referencedCatalog = columnTable.GetCatalog();
                referencedSchema = columnTable.GetSchema();
                referencedTable = generalColumn.GetTableName();
                referencedColumn = generalColumn.GetColumnName();
              }
              // When no name was given, one is built from the source column and the target. For
              // example, with neither multiple catalogs nor multiple schemas enabled,
              // Orders.CustomerId pointing to Customers.Id becomes
              // "FK_Orders_CustomerId_REF_Customers_Id".
              if (StringHelper.bw(foreignKeyName)) {
                foreignKeyName = BuildForeignKeyName(column, referencedCatalog, referencedSchema, referencedTable, referencedColumn);
              }
              keyRow.De("IsKey", "false");
              keyRow.De("IsForeignKey", "true");
              keyRow.De("PrimaryKeyName", BuildPrimaryKeyName(referencedCatalog, referencedSchema, referencedTable, referencedColumn));
              keyRow.De("ForeignKeyName", foreignKeyName);
              // A null referenced catalog or schema is replaced by the connection's current
              // catalog or schema name. An empty string is kept as it is.
              keyRow.De("ReferencedCatalogName", referencedCatalog != null ? referencedCatalog : connection.GetCatalogName());
              keyRow.De("ReferencedSchemaName", referencedSchema != null ? referencedSchema : connection.GetSchemaName());
              keyRow.De("ReferencedTableName", referencedTable);
              keyRow.De("ReferencedColumnName", referencedColumn);
              rows.Add(keyRow);
            }
          }
        } else {
          rows.Add(row);
        }
      }
      return rows;
    }

    /// <summary>
    /// Lists procedures from connection.s, passing false as the fourth argument. It applies the
    /// schema pattern and the procedure pattern set by ExecuteQuery, and copies names, description
    /// and procedure type into rows.
    /// </summary>
    private ItemList<IRecord> ListProcedures(string catalog, string schema, string procedure)
    {
      ProcedureCollection procedures = connection.s(catalog, schema, procedure, false);
      if (StringHelper.xY(schemaPattern, null) && schemaPattern != null) {
        procedures.B(5, schemaPattern, "SchemaName");
      }
      if (StringHelper.xY(procedurePattern, null) && procedurePattern != null) {
        procedures.B(5, procedurePattern, "ProcedureName");
      }
      ItemList<IRecord> rows = new ItemList<IRecord>();
      for (int index = 0; index < procedures.I(); index++) {
        IRecord row = RowFactory.T();
        SpInfo info = procedures.A(index);
        row.De("CatalogName", info.GetCatalogName());
        row.De("SchemaName", info.GetSchemaName());
        row.De("ProcedureName", info.GetProcedureName());
        row.De("Description", info.GetDescription());
        row.De("ProcedureType", info.GetProcedureType());
        rows.Add(row);
      }
      return rows;
    }

    /// <summary>
    /// Lists procedure parameters from connection.r. Parameter names go into the "ColumnName"
    /// column, which is why the column pattern is applied to that field. Numbers are turned into
    /// text by string concatenation. The row keys have to match the column names in
    /// DescribeProcedureParameters, including NumbericScale.
    /// </summary>
    private ItemList<IRecord> ListProcedureParameters(string catalog, string schema, string procedure)
    {
      ParameterCollection procedureParameters = connection.r(catalog, schema, procedure);
      if (StringHelper.xY(schemaPattern, null) && schemaPattern != null) {
        procedureParameters.B(5, schemaPattern, "SchemaName");
      }
      if (StringHelper.xY(procedurePattern, null) && procedurePattern != null) {
        procedureParameters.B(5, procedurePattern, "ProcedureName");
      }
      if (StringHelper.xY(columnPattern, null) && columnPattern != null) {
        procedureParameters.B(5, columnPattern, "ColumnName");
      }
      ItemList<IRecord> rows = new ItemList<IRecord>();
      for (int index = 0; index < procedureParameters.I(); index++) {
        IRecord row = RowFactory.T();
        SpParameterInfo info = procedureParameters.m(index);
        row.De("CatalogName", info.GetCatalogName());
        row.De("SchemaName", info.GetSchemaName());
        row.De("ProcedureName", info.GetProcedureName());
        row.De("ColumnName", info.GetParameterName());
        row.De("Direction", "" + info.GetParamType());
        row.De("DataType", "" + info.GetDataType());
        row.De("DataTypeName", info.GetDataTypeName());
        row.De("NumericPrecision", "" + info.GetPrecision());
        row.De("Length", "" + info.GetColumnSize());
        row.De("NumbericScale", "" + info.GetScale());
        row.De("IsNullable", "" + info.GetIsNullable());
        row.De("IsRequired", "" + info.GetIsRequired());
        row.De("Description", info.GetDescription());
        row.De("Ordinal", "" + info.GetOrdinal());
        rows.Add(row);
      }
      return rows;
    }

    /// <summary>
    /// Builds one row per statistic returned by CancelToken.k for the given connection id and
    /// statistic id. Either filter may be null when the query does not supply it.
    /// </summary>
    private ItemList<IRecord> ListQueryStats(string connectionId, string id)
    {
      ItemList<IRecord> rows = new ItemList<IRecord>();
      QueryStatistic[] statistics = CancelToken.k(connectionId, id);
      foreach (QueryStatistic statistic in statistics) {
        rows.Add(CreateQueryStatRow(statistic));
      }
      return rows;
    }

    /// <summary>
    /// Creates a sync status store for the connection and connection.PU, loads the entries for the
    /// given query, and steps through them with MoveNext. Timestamps are formatted with a fixed
    /// ISO-style pattern that includes the zone offset. LastModTime, LastRunTime, Info and Status
    /// are left out of a row when they are null.
    /// </summary>
    private ItemList<IRecord> ListSyncStatus(string query)
    {
      ItemList<IRecord> rows = new ItemList<IRecord>();
      SyncStatusStore store = SyncStatusStore.Create(connection, connection.PU());
      store.LoadStatus(query);
      while (store.MoveNext()) {
        IRecord row = RowFactory.T();
        row.De("Query", store.GetQuery());
        row.De("Source", store.GetSource());
        row.De("Destination", store.GetDestination());
        row.De("Other", store.GetOther());
        if (store.GetLastModTime() != null) {
          row.De("LastModTime", store.GetLastModTime().UJ("yyyy-MM-dd'T'HH:mm:ssZ"));
        }
        if (store.GetLastRunTime() != null) {
          row.De("LastRunTime", store.GetLastRunTime().UJ("yyyy-MM-dd'T'HH:mm:ssZ"));
        }
        row.De("AffectedRows", "" + store.GetAffectedRows());
        if (store.GetInfo() != null) {
          row.De("Info", store.GetInfo());
        }
        if (store.GetStatus() != null) {
          row.De("Status", store.GetStatus());
        }
        rows.Add(row);
      }
      return rows;
    }

    /// <summary>
    /// StartTime is written as null when statistic.S is null; otherwise it is formatted as
    /// "yyyy-MM-dd HH:mm:ss" with no zone part. IsRunning is written as the text "true" or "false".
    /// </summary>
    private static IRecord CreateQueryStatRow(QueryStatistic statistic)
    {
      IRecord row = RowFactory.T();
      row.De("Id", statistic.C);
      row.De("ConnectionId", statistic.q);
      row.De("Sql", statistic.k);
      row.De("IsRunning", statistic.N ? "true" : "false");
      row.De("StartTime", statistic.S == null ? null : statistic.S.UJ("yyyy-MM-dd HH:mm:ss"));
      row.De("AffectedRows", "" + statistic.baq);
      return row;
    }

    /// <summary>
    /// Each Describe method follows the same pattern. Under syncRoot it fills its static list once,
    /// numbering ordinals from 0 in the order the columns are added, and then returns a new
    /// TableDescriptor over an array taken from the list. The column names must match the keys the
    /// List methods write into rows.
    /// </summary>
    private TableDescriptor DescribeCatalogs()
    {
      lock (syncRoot) {
        if (catalogsColumns == null) {
          catalogsColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          catalogsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_catalogs", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(catalogsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeSchemas()
    {
      lock (syncRoot) {
        if (schemasColumns == null) {
          schemasColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          schemasColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_schemas", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          schemasColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_schemas", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(schemasColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Besides the fixed columns, this builds the merged table-and-view mapping list and adds one
    /// string column per mapping. Ordinals continue after IsUpdateable, so the custom columns
    /// always come last.
    /// </summary>
    private TableDescriptor DescribeTablesViews()
    {
      lock (syncRoot) {
        if (tablesViewsColumns == null) {
          tablesViewsColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          tablesViewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tablesviews", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesViewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tablesviews", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesViewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tablesviews", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesViewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tablesviews", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesViewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tablesviews", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesViewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tablesviews", "IsUpdateable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          customTablesViewsMappings = MergeTableAndViewMappings();
          if (customTablesViewsMappings != null) {
            ItemEnumerator<ColumnMapping> enumerator = customTablesViewsMappings.S();
            try {
              while (enumerator.MoveNext()) {
                ColumnMapping mapping = enumerator.get_Current();
                tablesViewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tablesviews", mapping.ColumnName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
              }
            } finally {
              if (enumerator != null) {
                ((System.IDisposable)enumerator).Dispose();
              }
            }
          }
        }
      }
      TableDescriptor descriptor = new TableDescriptor(tablesViewsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Calls EnsureTableMappings while the lock is held, so customTableMappings is loaded before
    /// ListTables reads it. The configured extra columns are added after the five fixed ones. The
    /// Description column passes "true" in the argument slot where the other columns pass null.
    /// </summary>
    private TableDescriptor DescribeTables()
    {
      lock (syncRoot) {
        if (tablesColumns == null) {
          tablesColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          tablesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tables", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tables", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tables", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tables", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          tablesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tables", "Description", "512", ordinal++, "string", false, true, "true", "", "", "", false, null, false));
          EnsureTableMappings();
          if (customTableMappings != null) {
            ItemEnumerator<ColumnMapping> enumerator = customTableMappings.S();
            try {
              while (enumerator.MoveNext()) {
                ColumnMapping mapping = enumerator.get_Current();
                tablesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_tables", mapping.ColumnName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
              }
            } finally {
              if (enumerator != null) {
                ((System.IDisposable)enumerator).Dispose();
              }
            }
          }
        }
      }
      TableDescriptor descriptor = new TableDescriptor(tablesColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Loads the view mappings while the lock is held, then adds one string column per configured
    /// mapping after the six fixed view columns, IsUpdateable included.
    /// </summary>
    private TableDescriptor DescribeViews()
    {
      lock (syncRoot) {
        if (viewsColumns == null) {
          viewsColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          viewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_views", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          viewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_views", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          viewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_views", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          viewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_views", "TableType", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          viewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_views", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          viewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_views", "IsUpdateable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          EnsureViewMappings();
          if (customViewMappings != null) {
            ItemEnumerator<ColumnMapping> enumerator = customViewMappings.S();
            try {
              while (enumerator.MoveNext()) {
                ColumnMapping mapping = enumerator.get_Current();
                viewsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_views", mapping.ColumnName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
              }
            } finally {
              if (enumerator != null) {
                ((System.IDisposable)enumerator).Dispose();
              }
            }
          }
        }
      }
      TableDescriptor descriptor = new TableDescriptor(viewsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Ten columns for the single row built by ListInformation. Their names match the setting keys
    /// that ListInformation reads from ProviderMetadata.
    /// </summary>
    private TableDescriptor DescribeInformation()
    {
      lock (syncRoot) {
        if (informationColumns == null) {
          informationColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "Product", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "Version", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "Datasource", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "NodeId", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "HelpURL", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "License", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "Location", "3", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "Environment", "3", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "DataSyncVersion", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          informationColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_information", "DataSyncCategory", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(informationColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Table-column and view-column descriptors share one column layout through
    /// AddColumnDefinitions. Each loads its own mapping list before that list is passed in.
    /// </summary>
    private TableDescriptor DescribeTableColumns()
    {
      lock (syncRoot) {
        if (tableColumnsColumns == null) {
          tableColumnsColumns = new ItemList<ColumnInfo>();
          EnsureTableColumnMappings();
          AddColumnDefinitions(tableColumnsColumns, "EvdeFen", "DrabeDex", "sys_tablecolumns", customTableColumnMappings);
        }
      }
      TableDescriptor descriptor = new TableDescriptor(tableColumnsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeViewColumns()
    {
      lock (syncRoot) {
        if (viewColumnsColumns == null) {
          viewColumnsColumns = new ItemList<ColumnInfo>();
          EnsureViewColumnMappings();
          AddColumnDefinitions(viewColumnsColumns, "EvdeFen", "DrabeDex", "sys_viewcolumns", customViewColumnMappings);
        }
      }
      TableDescriptor descriptor = new TableDescriptor(viewColumnsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Adds the standard column-listing layout, in the order the ListColumns rows use, to the given
    /// list. The IsPseudoColumn column is built with ColumnInfoFactory.M and an option that sets
    /// "IsPseudoColumn" to "true". Each configured mapping then adds one string column, with
    /// ordinals that continue after the fixed ones.
    /// </summary>
    private static void AddColumnDefinitions(ItemList<ColumnInfo> columns, string catalog, string schema, string table, ItemList<ColumnMapping> mappings)
    {
      int ordinal = 0;
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "DataType", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "DataTypeName", "32", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "Length", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "NumericScale", "5", ordinal++, "int", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "IsNullable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "Description", "1024", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "Ordinal", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "IsAutoIncrement", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "IsGeneratedColumn", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "IsReadOnly", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "IsKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "NumericPrecision", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
      columns.Add(ColumnInfoFactory.O(catalog, schema, table, "IsHidden", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
      NodeSelectorOptions pseudoColumnOptions = new NodeSelectorOptions();
      pseudoColumnOptions.H("IsPseudoColumn", "true");
      columns.Add(ColumnInfoFactory.M(catalog, schema, table, "IsPseudoColumn", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false, false, null, pseudoColumnOptions));
      if (mappings != null) {
        ItemEnumerator<ColumnMapping> enumerator = mappings.S();
        try {
          while (enumerator.MoveNext()) {
            ColumnMapping mapping = enumerator.get_Current();
            columns.Add(ColumnInfoFactory.O(catalog, schema, table, mapping.ColumnName, "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          }
        } finally {
          if (enumerator != null) {
            ((System.IDisposable)enumerator).Dispose();
          }
        }
      }
    }

    /// <summary>
    /// Four columns matching the Id, Batch, Operation and Message keys written by ListIdentities.
    /// </summary>
    private TableDescriptor DescribeIdentity()
    {
      lock (syncRoot) {
        if (identityColumns == null) {
          identityColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          identityColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_identity", "Id", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          identityColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_identity", "Batch", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          identityColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_identity", "Operation", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          identityColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_identity", "Message", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(identityColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeIndexes()
    {
      lock (syncRoot) {
        if (indexesColumns == null) {
          indexesColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "IndexName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "ColumnName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "IsUnique", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "IsPrimary", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "Type", "12", ordinal++, "short", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "SortOrder", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          indexesColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_indexes", "Ordinal_Position", "12", ordinal++, "short", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(indexesColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeProcedures()
    {
      lock (syncRoot) {
        if (proceduresColumns == null) {
          proceduresColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          proceduresColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedures", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          proceduresColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedures", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          proceduresColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedures", "ProcedureName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          proceduresColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedures", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          proceduresColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedures", "ProcedureType", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(proceduresColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeProcedureParameters()
    {
      lock (syncRoot) {
        if (procedureParametersColumns == null) {
          procedureParametersColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "ProcedureName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "Direction", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "DataType", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "DataTypeName", "32", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "NumericPrecision", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "Length", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "NumbericScale", "5", ordinal++, "int", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "IsNullable", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "IsRequired", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "Description", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          procedureParametersColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_procedureparameters", "Ordinal", "12", ordinal++, "int", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(procedureParametersColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Column layout for sys_keycolumns. The Referenced and key-name columns are the ones
    /// ListColumns fills on foreign-key rows in modes 2 and 4.
    /// </summary>
    private TableDescriptor DescribeKeyColumns()
    {
      lock (syncRoot) {
        if (keyColumnsColumns == null) {
          keyColumnsColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "CatalogName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "SchemaName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "TableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "ColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "IsKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "IsForeignKey", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "PrimaryKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "ForeignKeyName", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedCatalogName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedSchemaName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedTableName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          keyColumnsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_keycolumns", "ReferencedColumnName", "512", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(keyColumnsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Nine columns for the connection property listing. It also serves the
    /// sys_connection_properties name.
    /// </summary>
    private TableDescriptor DescribeConnectionProps()
    {
      lock (syncRoot) {
        if (connectionPropsColumns == null) {
          connectionPropsColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "Name", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "ShortDescription", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "Type", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "Values", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "Default", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "Category", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "Required", "3", ordinal++, "boolean", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "Value", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          connectionPropsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_connection_props", "IsSessionProperty", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(connectionPropsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeSqlInfo()
    {
      lock (syncRoot) {
        if (sqlInfoColumns == null) {
          sqlInfoColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          sqlInfoColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_sqlinfo", "NAME", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          sqlInfoColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_sqlinfo", "VALUE", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(sqlInfoColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// The Id column passes true in the argument slot where every other column here passes false.
    /// The IsRunning and AffectedRows columns pass false where the others pass true.
    /// </summary>
    private TableDescriptor DescribeQueryStats()
    {
      lock (syncRoot) {
        if (queryStatsColumns == null) {
          queryStatsColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          queryStatsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_querystats", "Id", "255", ordinal++, "string", true, true, null, "", "", "", false, null, false));
          queryStatsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_querystats", "Sql", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          queryStatsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_querystats", "StartTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
          queryStatsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_querystats", "IsRunning", "3", ordinal++, "boolean", false, false, null, "", "", "", false, null, false));
          queryStatsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_querystats", "AffectedRows", "255", ordinal++, "long", false, false, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(queryStatsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeSyncStatus()
    {
      lock (syncRoot) {
        if (syncStatusColumns == null) {
          syncStatusColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "Source", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "Destination", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "Query", "4000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "LastModTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "LastRunTime", "255", ordinal++, "timestamp", false, true, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "Status", "255", ordinal++, "string", false, false, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "Info", "255", ordinal++, "string", false, false, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "AffectedRows", "255", ordinal++, "long", false, false, null, "", "", "", false, null, false));
          syncStatusColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_syncstatus", "Other", "4000", ordinal++, "string", true, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(syncStatusColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    private TableDescriptor DescribeOptions()
    {
      lock (syncRoot) {
        if (optionsColumns == null) {
          optionsColumns = new ItemList<ColumnInfo>();
          int ordinal = 0;
          optionsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_options", "Name", "255", ordinal++, "string", false, true, null, "", "", "", false, null, false));
          optionsColumns.Add(ColumnInfoFactory.O("EvdeFen", "DrabeDex", "sys_options", "Value", "2000", ordinal++, "string", false, true, null, "", "", "", false, null, false));
        }
      }
      TableDescriptor descriptor = new TableDescriptor(optionsColumns.u(typeof(ColumnInfo)));
      return descriptor;
    }

    /// <summary>
    /// Returns the name of the first column that reports GetIsKey, looking up the table's columns
    /// through the given connection. A null table, a table without keys, or any exception during
    /// the lookup gives an empty string, because the exception is swallowed.
    /// </summary>
    public static string FindPrimaryKeyColumn(SqlTable table, IDataConnection dataConnection)
    {
      string keyColumn = "";
      try {
        if (table != null) {
          ColumnInfo[] columns = dataConnection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
          foreach (ColumnInfo column in columns) {
            if (column.GetIsKey()) {
              keyColumn = column.GetColumnName();
              break;
            }
          }
        }
      } catch (Exception) {  }
      return keyColumn;
    }

    /// <summary>
    /// Reads one string-array option and turns each entry into a column-name and extra-info-key
    /// pair. For example, "Owner = ownerKey" gives the column Owner filled from the extra info
    /// under ownerKey. An entry must be exactly name, "=", key: extra tokens raise the
    /// invalid-value error. A missing setting gives an empty list, not null.
    /// </summary>
    private static ItemList<ColumnMapping> ParseColumnMappings(DbOptions option)
    {
      string[] settings = DataAccessFactory.OptionBuilder.GetConfigAsStringArray(option);
      if (settings == null) {
        return new ItemList<ColumnMapping>();
      }
      ItemList<ColumnMapping> mappings = new ItemList<ColumnMapping>();
      foreach (string setting in settings) {
        SqlTokenizer tokenizer = new SqlTokenizer(setting);
        try {
          string columnName = tokenizer.NextToken().Value;
          tokenizer.EnsureNextToken("=");
          string extraInfoKey = tokenizer.NextToken().Value;
          if (!tokenizer.EOF()) {
            throw new ApiException("ParseReference", LicenseExceptionFactory.X("CustomizedSysTableOrViewColumns value is invalid.", new object[0]));
          }
          // Pairs where StringHelper.bw accepts either the column name or the key are dropped
          // instead of failing.
          if (!(StringHelper.bw(columnName) || StringHelper.bw(extraInfoKey))) {
            mappings.Add(new ColumnMapping(columnName, extraInfoKey));
          }
        } catch (Exception e) {
          throw new ApiException("", StringHelper.vF(e));
        }
      }
      return mappings;
    }

    /// <summary>
    /// Keeps rows whose value in the named column is not null and matches. For LIKE, which is
    /// tested through TextMatcher.X, the row value is passed to LikeMatcher.d along with the value
    /// as prepared by StringHelper.bO. For "=", the operator is compared with string.Equals and the
    /// value through TextMatcher.X. Any other operator keeps no rows.
    /// </summary>
    private static ItemList<IRecord> FilterRows(string columnName, string operatorText, string value, ItemList<IRecord> rows)
    {
      ItemList<IRecord> filtered = new ItemList<IRecord>();
      ItemEnumerator<IRecord> enumerator = rows.S();
      try {
        while (enumerator.MoveNext()) {
          IRecord row = enumerator.get_Current();
          string rowValue = row.UJ(columnName);
          if (rowValue != null) {
            bool matches = false;
            if (TextMatcher.X(operatorText, "LIKE")) {
              matches = LikeMatcher.d(rowValue, StringHelper.bO(value));
            } else if (operatorText.Equals("=")) {
              matches = TextMatcher.X(rowValue, value);
            }
            if (matches) {
              filtered.Add(row);
            }
          }
        }
      } finally {
        if (enumerator != null) {
          ((System.IDisposable)enumerator).Dispose();
        }
      }
      return filtered;
    }

    /// <summary>
    /// Builds the full capability list and applies a filter only when the criteria are a single
    /// SqlCriteria with a column on the left, an operator and a right side. Any other criteria
    /// shape returns every row. Errors while evaluating or filtering are rethrown as an
    /// ApiException. ListOptions below works the same way over the option rows.
    /// </summary>
    private ItemList<IRecord> ListSqlInfo(SqlConditionNode criteria, DataConnectionBase dataConnection)
    {
      ItemList<IRecord> rows = this.BuildSqlInfo(dataConnection);
      if (criteria is SqlCriteria) {
        SqlCriteria condition = (SqlCriteria)criteria;
        if (condition.GetLeft() is SqlGeneralColumn && condition.GetOperatorAsString() != null && condition.GetRight() != null) {
          try {
            return FilterRows(condition.GetResolvedLeftName(), condition.GetOperatorAsString(), condition.GetRight().Evaluate().GetValueAsString(null), rows);
          } catch (Exception e) {
            throw new ApiException("", ErrorMessage.X(e));
          }
        }
      }
      return rows;
    }

    private static ItemList<IRecord> ListOptions(SqlConditionNode criteria)
    {
      ItemList<IRecord> rows = BuildOptions();
      if (criteria is SqlCriteria) {
        SqlCriteria condition = (SqlCriteria)criteria;
        if (condition.GetLeft() is SqlGeneralColumn && condition.GetOperatorAsString() != null && condition.GetRight() != null) {
          try {
            return FilterRows(condition.GetResolvedLeftName(), condition.GetOperatorAsString(), condition.GetRight().Evaluate().GetValueAsString(null), rows);
          } catch (Exception e) {
            throw new ApiException("", ErrorMessage.X(e));
          }
        }
      }
      return rows;
    }

    /// <summary>
    /// Produces exactly one row, copying ten provider settings by name into columns of the same
    /// name.
    /// </summary>
    private ItemList<IRecord> ListInformation()
    {
      ItemList<IRecord> rows = new ItemList<IRecord>();
      IRecord row = RowFactory.T();
      row.De("Product", ProviderMetadata.GetSetting("Product"));
      row.De("Version", ProviderMetadata.GetSetting("Version"));
      row.De("Datasource", ProviderMetadata.GetSetting("Datasource"));
      row.De("NodeId", ProviderMetadata.GetSetting("NodeId"));
      row.De("HelpURL", ProviderMetadata.GetSetting("HelpURL"));
      row.De("License", ProviderMetadata.GetSetting("License"));
      row.De("Location", ProviderMetadata.GetSetting("Location"));
      row.De("Environment", ProviderMetadata.GetSetting("Environment"));
      row.De("DataSyncVersion", ProviderMetadata.GetSetting("DataSyncVersion"));
      row.De("DataSyncCategory", ProviderMetadata.GetSetting("DataSyncCategory"));
      rows.Add(row);
      return rows;
    }

    /// <summary>
    /// Builds NAME/VALUE rows describing query support. Each flag comes from IsSupported and
    /// connection.V, and the rest from configuration options and provider metadata. Rows are always
    /// added in the same order. DIALECT is the only row that can be missing. A flag that is off
    /// usually produces "NO" or an empty value instead of leaving the row out.
    /// </summary>
    private ItemList<IRecord> BuildSqlInfo(DataConnectionBase dataConnection)
    {
      ItemList<IRecord> rows = new ItemList<IRecord>();
      string aggregates = "";
      if (this.IsSupported("aggs")) {
        aggregates = "AVG, COUNT, MAX, MIN, SUM, DISTINCT";
      }
      rows.Add(CreateSqlInfoRow("AGGREGATE_FUNCTIONS", aggregates));
      rows.Add(CreateSqlInfoRow("COUNT", this.IsSupported("count") ? "YES" : "NO"));
      rows.Add(CreateSqlInfoRow("IDENTIFIER_QUOTE_OPEN_CHAR", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.IdentifierOpenQuote, "[")));
      rows.Add(CreateSqlInfoRow("IDENTIFIER_QUOTE_CLOSE_CHAR", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.IdentifierCloseQuote, "]")));
      MessageBuilder operators = new MessageBuilder();
      // Operators are joined with ", ". The separator is added only when operators.T() is above
      // zero, so it comes before every operator except the first.
      if (GetComparisonOperators() != null) {
        foreach (string operatorText in GetComparisonOperators()) {
          if (operators.T() > 0) {
            operators.NC(", ");
          }
          operators.NC(operatorText);
        }
      }
      rows.Add(CreateSqlInfoRow("SUPPORTED_OPERATORS", operators.ToString()));
      // For example, with groupby and groupbycollate supported but not groupbynorelation, GROUP_BY
      // is "EQUALS_SELECT, SQL_GB_COLLATE". Without groupby it stays "NO".
      string groupBy = "NO";
      if (this.IsSupported("groupby")) {
        groupBy = "";
        if (this.IsSupported("groupbynorelation")) {
          groupBy = "NO_RELATION";
        } else {
          groupBy = "EQUALS_SELECT";
        }
        if (this.IsSupported("groupbycollate")) {
          groupBy += ", SQL_GB_COLLATE";
        }
      }
      rows.Add(CreateSqlInfoRow("GROUP_BY", groupBy));
      string joins = "";
      // "joins" is checked before "joinsfull", so when both are supported the shorter list is
      // reported. With neither, both join rows report "NO".
      if (this.IsSupported("joins")) {
        joins = "LEFT, RIGHT, FULL, INNER";
      } else if (this.IsSupported("joinsfull")) {
        joins = "NESTED, LEFT, RIGHT, INNER, NOT_ORDERED, ALL_COMPARISON_OPS";
      }
      rows.Add(CreateSqlInfoRow("OJ_CAPABILITIES", this.IsSupported("joins") || this.IsSupported("joinsfull") ? joins : "NO"));
      rows.Add(CreateSqlInfoRow("OUTER_JOINS", this.IsSupported("joins") || this.IsSupported("joinsfull") ? "YES" : "NO"));
      string subqueries = "";
      // The subquery rows follow the same order: "subqueries" is tested before "subqueriesfull",
      // and with neither the value is "NO".
      if (this.IsSupported("subqueries")) {
        subqueries = "COMPARISON, EXISTS, IN";
      } else if (this.IsSupported("subqueriesfull")) {
        subqueries = "COMPARISON, EXISTS, IN, CORRELATED_SUBQUERIES, QUANTIFIED";
      }
      rows.Add(CreateSqlInfoRow("SUBQUERIES", this.IsSupported("subqueries") || this.IsSupported("subqueriesfull") ? subqueries : "NO"));
      rows.Add(CreateSqlInfoRow("STRING_FUNCTIONS", GetStringFunctions()));
      rows.Add(CreateSqlInfoRow("NUMERIC_FUNCTIONS", GetNumericFunctions()));
      rows.Add(CreateSqlInfoRow("TIMEDATE_FUNCTIONS", GetTimeDateFunctions()));
      rows.Add(CreateSqlInfoRow("REPLICATION_SKIP_TABLES", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.ReplicationSkipTables, null)));
      rows.Add(CreateSqlInfoRow("REPLICATION_TIMECHECK_COLUMNS", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.ReplicationTimeCheckColumns, null)));
      rows.Add(CreateSqlInfoRow("IDENTIFIER_PATTERN", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.IdentifierPattern, null)));
      rows.Add(CreateSqlInfoRow("DDL_CAPABILITIES", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.DDLCapabilities, "")));
      rows.Add(CreateSqlInfoRow("DML_CAPABILITIES", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.DMLCapabilities, null)));
      rows.Add(CreateSqlInfoRow("SUPPORT_TRANSACTION", DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportTransaction, false) ? "YES" : "NO"));
      // A DIALECT row is added only when the option is set and is not a Dialect instance. In that
      // case the value is cast to string.
      object dialect = DataAccessFactory.OptionBuilder.GetConfigAsObject(DbOptions.Dialect);
      if (!(dialect == null || dialect is Dialect)) {
        rows.Add(CreateSqlInfoRow("DIALECT", (string)dialect));
      }
      rows.Add(CreateSqlInfoRow("KEY_PROPERTIES", DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.KeyProperties, null)));
      rows.Add(CreateSqlInfoRow("SUPPORTS_MULTIPLE_SCHEMAS", DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) ? "YES" : "NO"));
      rows.Add(CreateSqlInfoRow("SUPPORTS_MULTIPLE_CATALOGS", DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) ? "YES" : "NO"));
      rows.Add(CreateSqlInfoRow("DataSyncVersion".ToUpper(), ProviderMetadata.GetSetting("DataSyncVersion")));
      rows.Add(CreateSqlInfoRow("DataSyncCategory".ToUpper(), ProviderMetadata.GetSetting("DataSyncCategory")));
      rows.Add(CreateSqlInfoRow("SUPPORTSENHANCEDSQL", SupportsEnhancedSql(dataConnection) ? "true" : "false"));
      rows.Add(CreateSqlInfoRow("SUPPORTS_BATCH_OPERATIONS", DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.IsBulkModeSupport, false) ? "YES" : "NO"));
      rows.Add(CreateSqlInfoRow("SQL_CAP", GetSqlCapabilities()));
      return rows;
    }

    /// <summary>
    /// Turns every DbOptions value that has a non-null configured value into a Name/Value row.
    /// String, bool and int values use ToString. A string array is joined with commas, so {"a","b"}
    /// gives "a,b". Values of any other type are skipped.
    /// </summary>
    private static ItemList<IRecord> BuildOptions()
    {
      ItemList<IRecord> rows = new ItemList<IRecord>();
      Array options = Enum.GetValues(typeof(DbOptions));
      if (options != null) {
        for (int index = 0; index < options.Length; index++) {
          DbOptions option = (DbOptions)options.GetValue(index);
          object value = DataAccessFactory.OptionBuilder.GetConfigAsObject(option);
          if (value != null) {
            if (value is string || value is bool || value is int) {
              rows.Add(CreateOptionRow(Enum.GetName(typeof(DbOptions), option), value.ToString()));
            } else if (value is string[]) {
              MessageBuilder joined = new MessageBuilder();
              string[] values = (string[])value;
              for (int valueIndex = 0; valueIndex < values.Length; valueIndex++) {
                if (valueIndex != 0) {
                  joined.NC(",");
                }
                joined.NC(values[valueIndex]);
              }
              rows.Add(CreateOptionRow(Enum.GetName(typeof(DbOptions), option), joined.ToString()));
            }
          }
        }
      }
      return rows;
    }

    /// <summary>
    /// Walks the data-access chain from dataConnection.z through GetNext until it reaches null or
    /// GetNext throws. It reports true if any element in the chain is a WrappedDataAccess.
    /// </summary>
    private static bool SupportsEnhancedSql(DataConnectionBase dataConnection)
    {
      bool enhanced = false;
      IDataAccess access = dataConnection.z();
      while (access != null) {
        if (access is WrappedDataAccess) {
          enhanced = true;
        }
        try {
          access = access.GetNext();
        } catch (Exception) { access = null; }
      }
      return enhanced;
    }

    /// <summary>
    /// Uses the configured StringFunctions option when it is not empty. Each piece returned by
    /// StringHelper.tb is trimmed, upper-cased and joined with commas, so pieces " left" and "right
    /// " give "LEFT,RIGHT". Otherwise it returns the fixed default list. The numeric and time-date
    /// versions below work the same way with their own options and defaults.
    /// </summary>
    private static string GetStringFunctions()
    {
      string configured = DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.StringFunctions);
      if (!StringHelper.bw(configured)) {
        MessageBuilder functions = new MessageBuilder();
        string[] names = StringHelper.tb(configured, ',');
        foreach (string name in names) {
          string trimmed = name.Trim();
          if (functions.T() > 0) {
            functions.NC(",");
          }
          functions.NC(trimmed.ToUpper());
        }
        return functions.ToString();
      }
      return "ASCII,CHAR,CONCAT,LEFT,LTRIM,REPLACE,RIGHT,RTRIM,SOUNDEX,SPACE,SUBSTRING";
    }

    private static string GetNumericFunctions()
    {
      string configured = DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.NumericFunctions);
      if (!StringHelper.bw(configured)) {
        MessageBuilder functions = new MessageBuilder();
        string[] names = StringHelper.tb(configured, ',');
        foreach (string name in names) {
          string trimmed = name.Trim();
          if (functions.T() > 0) {
            functions.NC(",");
          }
          functions.NC(trimmed.ToUpper());
        }
        return functions.ToString();
      }
      return "ABS,ACOS,ASIN,ATAN,CEILING,COS,COT,DEGREES,EXP,FLOOR,LOG,LOG10,PI,POWER,RADIANS,RAND,ROUND,SIGN,SIN,SQRT,TAN";
    }

    private static string GetTimeDateFunctions()
    {
      string configured = DataAccessFactory.OptionBuilder.GetConfigAsString(DbOptions.TimeDateFunctions);
      if (!StringHelper.bw(configured)) {
        MessageBuilder functions = new MessageBuilder();
        string[] names = StringHelper.tb(configured, ',');
        foreach (string name in names) {
          string trimmed = name.Trim();
          if (functions.T() > 0) {
            functions.NC(",");
          }
          functions.NC(trimmed.ToUpper());
        }
        return functions.ToString();
      }
      return "CURRENT_DATE,CURRENT_TIMESTAMP,MONTH,YEAR";
    }

    private static IRecord CreateSqlInfoRow(string name, string value)
    {
      IRecord row = RowFactory.T();
      row.De("NAME", name);
      row.De("VALUE", value);
      return row;
    }

    private static IRecord CreateOptionRow(string name, string value)
    {
      IRecord row = RowFactory.T();
      row.De("Name", name);
      row.De("Value", value);
      return row;
    }

    private bool IsSupported(string capability)
    {
      return connection.V(capability);
    }

    private static string GetSqlCapabilities()
    {
      return ProviderMetadata.GetSupportedCommands();
    }

    /// <summary>
    /// Chooses a default before reading the IsUpdateable extra info. When tableType is empty, the
    /// entry's own type is used. The default is false when StringHelper.tH accepts "VIEW" against
    /// that type, and true otherwise. StringHelper.tr combines the extra info with that default,
    /// and the result is returned as "true" or "false".
    /// </summary>
    private static string IsUpdateable(TableInfo info, string tableType)
    {
      if (StringHelper.bw(tableType)) {
        tableType = info.GetTableType();
      }
      bool defaultValue = !StringHelper.tH("VIEW", tableType);
      string updateable = StringHelper.tr(info.GetExtraInfo("IsUpdateable"), defaultValue) ? "true" : "false";
      return updateable;
    }

    private static string[] GetComparisonOperators()
    {
      return ProviderMetadata.GetComparisonOperators();
    }

    /// <summary>
    /// Builds "FK", then the source table and column, then "_REF", then the target table and
    /// column, all joined with underscores. Catalog names are added only when
    /// SupportsMultipleCatalogs is on and the name is not empty. The source schema depends on
    /// SupportsMultipleSchemas, while the referenced schema is tested against
    /// SupportsMultipleCatalogs.
    /// </summary>
    private static string BuildForeignKeyName(ColumnInfo column, string referencedCatalog, string referencedSchema, string referencedTable, string referencedColumn)
    {
      MessageBuilder name = new MessageBuilder();
      name.NC("FK");
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringHelper.bw(column.GetCatalogName())) {
        name.NC("_").NC(column.GetCatalogName());
      }
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) && !StringHelper.bw(column.GetSchemaName())) {
        name.NC("_").NC(column.GetSchemaName());
      }
      name.NC("_").NC(column.GetTableName());
      name.NC("_").NC(column.GetColumnName());
      name.NC("_REF");
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringHelper.bw(referencedCatalog)) {
        name.NC("_").NC(referencedCatalog);
      }
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringHelper.bw(referencedSchema)) {
        name.NC("_").NC(referencedSchema);
      }
      name.NC("_").NC(referencedTable);
      name.NC("_").NC(referencedColumn);
      return name.ToString();
    }

    /// <summary>
    /// Builds "PK" followed by the table and column joined with underscores. For example, Customers
    /// and Id give "PK_Customers_Id". The catalog and schema are added only when
    /// SupportsMultipleCatalogs is on and they are not empty.
    /// </summary>
    private static string BuildPrimaryKeyName(string catalog, string schema, string table, string column)
    {
      MessageBuilder name = new MessageBuilder();
      name.NC("PK");
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringHelper.bw(catalog)) {
        name.NC("_").NC(catalog);
      }
      if (DataAccessFactory.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringHelper.bw(schema)) {
        name.NC("_").NC(schema);
      }
      name.NC("_").NC(table);
      name.NC("_").NC(column);
      return name.ToString();
    }

    /// <summary>
    /// Copies every table mapping, then adds each view mapping whose column name HasSameName does
    /// not find in the list built so far. For example, table mappings [Owner] and view mappings
    /// [Owner, Definition] give [Owner, Definition], where Owner keeps the table mapping's key. It
    /// loads both lists first, so neither can be null here.
    /// </summary>
    private static ItemList<ColumnMapping> MergeTableAndViewMappings()
    {
      EnsureTableMappings();
      EnsureViewMappings();
      ItemList<ColumnMapping> merged = new ItemList<ColumnMapping>();
      ItemEnumerator<ColumnMapping> tableEnumerator = customTableMappings.S();
      try {
        while (tableEnumerator.MoveNext()) {
          ColumnMapping mapping = tableEnumerator.get_Current();
          merged.Add(mapping);
        }
      } finally {
        if (tableEnumerator != null) {
          ((System.IDisposable)tableEnumerator).Dispose();
        }
      }
      ItemEnumerator<ColumnMapping> viewEnumerator = customViewMappings.S();
      try {
        while (viewEnumerator.MoveNext()) {
          ColumnMapping viewMapping = viewEnumerator.get_Current();
          bool duplicate = false;
          ItemEnumerator<ColumnMapping> mergedEnumerator = merged.S();
          try {
            while (mergedEnumerator.MoveNext()) {
              ColumnMapping existing = mergedEnumerator.get_Current();
              if (existing.HasSameName(viewMapping)) {
                duplicate = true;
                break;
              }
            }
          } finally {
            if (mergedEnumerator != null) {
              ((System.IDisposable)mergedEnumerator).Dispose();
            }
          }
          if (!duplicate) {
            merged.Add(viewMapping);
          }
        }
      } finally {
        if (viewEnumerator != null) {
          ((System.IDisposable)viewEnumerator).Dispose();
        }
      }
      return merged;
    }

    /// <summary>
    /// Each Ensure method parses its option only while its field is still null and keeps the result
    /// afterwards, so later configuration changes are not picked up. They are called from Describe
    /// methods while syncRoot is held.
    /// </summary>
    private static void EnsureTableMappings()
    {
      if (customTableMappings == null) {
        customTableMappings = ParseColumnMappings(DbOptions.CustomizedSysTables);
      }
    }

    private static void EnsureViewMappings()
    {
      if (customViewMappings == null) {
        customViewMappings = ParseColumnMappings(DbOptions.CustomizedSysViews);
      }
    }

    private static void EnsureTableColumnMappings()
    {
      if (customTableColumnMappings == null) {
        customTableColumnMappings = ParseColumnMappings(DbOptions.CustomizedSysTableColumns);
      }
    }

    private static void EnsureViewColumnMappings()
    {
      if (customViewColumnMappings == null) {
        customViewColumnMappings = ParseColumnMappings(DbOptions.CustomizedSysViewColumns);
      }
    }

    /// <summary>
    /// Plain lookup: the criteria value is searched for without pattern mode.
    /// </summary>
    private string GetCriteriaValue(SqlQueryStatement statement, string name, QueryParameterCollection parameters)
    {
      return this.GetCriteriaValue(statement, name, parameters, false);
    }

    /// <summary>
    /// Finds the select-list column whose alias or name TextMatcher.X accepts against the requested
    /// name, and searches the criteria by that column's name. If nothing is found and the alias
    /// differs, it searches by the alias. For example, a column "TableName AS tn" is searched first
    /// as TableName and then as tn.
    /// </summary>
    private string GetCriteriaValue(SqlQueryStatement statement, string name, QueryParameterCollection parameters, bool asPattern)
    {
      string columnName = name;
      string alias = name;
      foreach (SqlColumn column in statement.GetColumns()) {
        if (TextMatcher.X(name, column.GetAlias()) || TextMatcher.X(name, column.GetColumnName())) {
          columnName = column.GetColumnName();
          alias = column.GetAlias();
          break;
        }
      }
      string value = this.FindCriteriaValue(statement, columnName, parameters, asPattern);
      if (value == null && !TextMatcher.X(columnName, alias)) {
        value = this.FindCriteriaValue(statement, alias, parameters, asPattern);
      }
      return value;
    }

    /// <summary>
    /// Takes the criteria expression that SqlHelper.X returns for the name. If NameTokenizer.V
    /// accepts it, the value comes from the parameter collection, and a parameter that is not found
    /// raises a status-400 error. Otherwise the expression is evaluated, and a NULL value type
    /// gives null.
    /// </summary>
    private string FindCriteriaValue(SqlQueryStatement statement, string name, QueryParameterCollection parameters, bool asPattern)
    {
      SqlExpression expression = SqlHelper.X(statement.GetCriteria(), name, asPattern);
      if (expression == null) {
        return null;
      }
      if (NameTokenizer.V(expression)) {
        EvdeFen.Sql.QueryParameter parameter = SqlHelper.Y(parameters, ((SqlValueExpression)expression).GetParameterName());
        if (parameter == null) {
          int statusCode = 400;
          string format = "Parameter {0} was not found in the parameter collection.";
          object[] arguments = new object[1];
          arguments[0] = ((SqlValueExpression)expression).GetParameterName();
          throw ErrorFactory.T(statusCode, LicenseExceptionFactory.X(format, arguments));
        }
        return parameter.GetValueAsString();
      }
      SqlValue value = expression.Evaluate();
      if (value.GetValueType() == SqlValueType.NULL) {
        return null;
      }
      return value.GetValueAsString(null);
    }

    /// <summary>
    /// Pairs a result column name with the extra-info key whose value fills that column in listing
    /// rows. HasSameName compares only the column names, and MergeTableAndViewMappings uses it to
    /// drop duplicates.
    /// </summary>
    private sealed class ColumnMapping {
      public string ColumnName;

      public string ExtraInfoKey;

      public ColumnMapping(string columnName, string extraInfoKey) {
        ColumnName = columnName;
        ExtraInfoKey = extraInfoKey;
      }

      public bool HasSameName(ColumnMapping other) {
        return StringHelper.tH(ColumnName, other.ColumnName);
      }
    }
  }
}
