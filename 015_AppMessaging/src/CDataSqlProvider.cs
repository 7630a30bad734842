/*
 * Adapts the shared data-access base to a driver that exposes its metadata through sys_catalogs,
 * sys_schemas, SYS_SQLINFO and the ADO.NET "Columns" schema collection. EnsureConnection connects
 * first and then fills DbOptions with the capabilities the driver reports. Transform and
 * CreateProcessorFactory later read those capabilities through SupportsDdl, SupportsDml and
 * GetDbOption to turn off options the driver cannot honour. CreateTempTable and MergeTempTable
 * stage rows in a temporary table copied from a real table's columns, then merge them into the
 * target through SqlStatementHelper. BuildReplaceCommand and AddRow prepare a parameterised UPSERT
 * command and a DataTable whose rows feed it.
 */
namespace App.Messaging {
using EvdeFen.Sql;
using System.Data.Common;
using System;

/// <summary>Represents a cdata generic connector for the generic merge manager.
/// </summary>
internal class CDataSqlProvider : BaseDataAccess, IRowTransformer {
  /// <summary>Initializes a new instance of the <see cref="CDataSqlProvider" /> class.</summary>
  /// <param name="connection">
  /// The connection.
  /// </param>
  public CDataSqlProvider(IDataConnection connection) : base(connection) {}

  /// <summary>Connects and loads the driver capabilities.</summary>
  protected internal override void EnsureConnection(bool option) {
    //Connect to cdata driver
    base.EnsureConnection(option);
    // This runs after base.EnsureConnection because LoadCapabilities queries the open driver; the
    // capabilities read there are written onto the option object that GetDbOption returns.
    DbOptions = LoadCapabilities(GetDbOption());
    // EnableFlag sets IsFlagged on the holder from Create() and returns that same holder, so the
    // flagged object is what SqlCache stores.
    SqlCache = EnableFlag(Create());
  }

  /// <inheritdoc />
  /// <summary>Gets the catalogs.</summary>
  public override string[] GetCatalogs() {
    EnsureOpen();
    //Get catlogs, key:TABLE_CATALOG
    return GetCatalogNames(OpenReader("SELECT CatalogName as TABLE_CATALOG FROM sys_catalogs", null));
  }

  /// <inheritdoc />
  /// <summary>Gets the schemas.</summary>
  /// <param name="catalog">
  /// The catalog.
  /// </param>
  public override SchemaInfo[] GetSchemas(string catalog) {
    // The SQL selects every schema with no catalog filter; the catalog argument goes only to
    // GetSchemas2.
    EnsureOpen();
    //Use given catlog to get schemas, key:TABLE_CATALOG, TABLE_SCHEMA
    return GetSchemas2(OpenReader("SELECT SchemaName as TABLE_SCHEMA, CatalogName as TABLE_CATALOG FROM sys_schemas", null), catalog);
  }

  /// <inheritdoc />
  /// <summary>Gets the columns.</summary>
  /// <param name="catalog">
  /// The catalog.
  /// </param>
  /// <param name="schema">
  /// The schema.
  /// </param>
  /// <param name="table">
  /// The table.
  /// </param>
  public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table) {
    EnsureOpen();
    Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new string[]{catalog, schema, table}), BaseDataAccess.LogLevel);
    // The three names go to ADO.NET GetSchema as restriction values in catalog, schema, table
    // order.
    RowReader dataTable = new RowReader(NativeConnection.GetSchema("Columns", new string[]{catalog, schema, table}));
    // An empty field-name list is passed, and the caller's catalog, schema and table are passed
    // along as fallbacks.
    return GetColumnList(dataTable, new ItemList<string>(), catalog, schema, table);
  }

  private const string DdlCapabilitiesKey = "ddl_capabilities";

  private const string DmlCapabilitiesKey = "dml_capabilities";

  private const string SupportTransactionKey = "support_transaction";

  private const string SqlCapKey = "sql_cap";

  /// <summary>Gets the capabilities.</summary>
  /// <param name="option">The db option for the connection.</param>
  /// <returns>The parsed capabilities.</returns>
  private DbOption LoadCapabilities(DbOption option) {
    // This starts as null so the finally block can tell whether a result set was opened before it
    // tries to close it.
    EvdeFen.Sql.IResultSet resultSet = null;
    try {
      SQLQuery query = new SQLQuery(SqlParser.Parse("SELECT * FROM SYS_SQLINFO"), QueryType.Select);
      resultSet = ExecuteQuery(query, new QueryParameterCollection(), 0);
      ColumnInfoCollection metadata = new ColumnInfoCollection(resultSet.GetMetadata());
      // Columns are looked up by name; if either NAME or VALUE is absent (index -1), no rows are
      // read and the option comes back unchanged.
      int nameIndex = metadata.FindColumnIndex("NAME", null), valueIndex = metadata.FindColumnIndex("VALUE", null);
      if (nameIndex > -1 && valueIndex > -1) {
        while (resultSet.Next()) {
          // The value is cast to string, so a non-string value throws InvalidCastException, which
          // the catch below logs.
          string name = (string) resultSet.GetValue(nameIndex, 16);
          string value = (string) resultSet.GetValue(valueIndex, 16);
          // Rows with a null value are skipped and keep the option's earlier setting. Names are
          // matched case-insensitively, unknown names are ignored, and if a name repeats, the last
          // row wins.
          if (value != null) {
            if (StringUtil.EqualsIgnoreCase("ddl_capabilities", name)) {
              //Split capabilities from string, use , as split separator
              option.DDLCapabilities = StringUtil.Split(value, true, ',');
            } else if (StringUtil.EqualsIgnoreCase("dml_capabilities", name)) {
              //Split capabilities from string, use , as split separator
              option.DMLCapabilities = StringUtil.Split(value, true, ',');
            } else if (StringUtil.EqualsIgnoreCase("support_transaction", name)) {
              //Transactions are supported when the value is YES.
              option.SupportTransaction = StringUtil.EqualsIgnoreCase(value, "YES");
            } else if (StringUtil.EqualsIgnoreCase("sql_cap", name)) {
              //Split capabilities from string, use , as split separator
              option.SqlCap = StringUtil.Split(value, true, ',');
            }
          }
        }
      }
    } catch (System.Exception ex) {
      // Failures are logged and not rethrown. Settings applied before the failure stay; for
      // example, if dml_capabilities was read and the next row throws, DMLCapabilities keeps its
      // new value.
      LogWithProvider(BaseDataAccess.TertiaryStatus, "Unable to get the capabilities from the cdata driver. Error: {0}", new string[]{ex.Message});
    } finally {
      //Close
      try {
        // A failure while closing is swallowed, so it cannot replace the option being returned or
        // hide the logged error.
        if (resultSet != null) {
          resultSet.Close();
        }
      } catch (System.Exception) {}
    }
    return option;
  }

  /// <summary>Gets the provider name.</summary>
  protected internal override string GetProviderName() {
    // A non-empty "providername" connection property takes precedence. For example, a value of
    // "MyDriver" is returned as is, and a null or empty value falls through to the fixed name.
    if (Connection != null) {
      //Get name from provider name
      string providerName = Connection.GetConnectionProperty("providername");
      if (!StringUtil.IsNullOrEmpty(providerName)) {
        return providerName;
      }
    }

    return "CDataDriver";
  }

  /// <summary>Gets the connection string.</summary>
  /// <param name="properties">The connection properties.</param>
  protected internal override string BuildConnectionString(KeyValueMap<string, string> properties) {
    // No connection string is built here; null is returned whatever the properties hold.
    return null;
  }

  /// <summary>Gets the provider.</summary>
  /// <param name="providerName">The provider name.</param>
  /// <param name="connectionString">The connection string.</param>
  /// <param name="properties">The connection properties.</param>
  protected internal override ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string,string> properties) {
    // Only the provider name is used; the connection string and properties are ignored.
    return ProviderBase.CreateProvider(providerName);
  }

  /// <summary>Gets the column info.</summary>
  /// <param name="reader">The metadata resultset.</param>
  /// <param name="fieldNames">The help field names.</param>
  /// <param name="catalog">The catalog.</param>
  /// <param name="schema">The schema.</param>
  /// <param name="table">The table.</param>
  protected internal override ColumnInfo GetColumnInfo(RowReader reader, ItemList<string> fieldNames, string catalog, string schema, string table) {
    // When the row has no value, the catalog, schema and table passed in by the caller are used
    // instead.
    string catalogName = reader.GetStringOrDefault("table_catalog", catalog);
    string schemaName = reader.GetStringOrDefault("table_schema", schema);
    string tableName = reader.GetStringOrDefault("table_name", table);
    string columnName = reader.GetString("column_name");
    // The driver's data_type text is turned into the internal type code that the rest of this
    // method uses.
    int dataType = ToTypeCode(reader.GetString("data_type"));
    // A missing is_identity counts as 0, so only a positive value marks the column as identity.
    bool isIdentity = reader.GetIntOrDefault("is_identity", 0) > 0;
    // Precision is taken from the first value present in this order: datetime_precision,
    // numeric_precision, character_maximum_length, and otherwise 2000. For example, a text column
    // with only character_maximum_length 50 gets 50, and a row with none of the three gets 2000.
    int precision = reader.GetIntOrDefault("datetime_precision", reader.GetIntOrDefault("numeric_precision", reader.GetIntOrDefault("character_maximum_length", 2000)));
    string searchable = GetBooleanLiteral(-99, reader.GetString("data_type"));
    // The extra info holds alternating keys and values: "SystemDataType", then the type name, then
    // "isSearchable", then the literal from the previous line.
    ItemList<string> extraInfo = new ItemList<string>();
    extraInfo.Add("SystemDataType");
    extraInfo.Add(GetTypeNameForCode(dataType));
    extraInfo.Add("isSearchable");
    extraInfo.Add(searchable);
    // For type code 3 the precision is forced to 1 after the lookup above, so the adjusted length
    // computed below also starts from 1.
    if (dataType == 3) {
      precision = 1;
    }
    // The length comes from SchemaSupport.GetAdjustedLength over the type code and precision.
    // Nullability is parsed from the is_nullable text and defaults to false, while IS_READONLY and
    // IS_KEY are read as booleans.
    return new ColumnInfo(reader.GetInt("ordinal_position"), catalogName, schemaName, tableName, columnName, dataType, 0, precision, SchemaSupport.GetAdjustedLength(dataType, precision), reader.GetInt("numeric_scale"), false, true, false, StringUtil.ParseBool(reader.GetString("is_nullable"), false), reader.GetBool("IS_READONLY"), reader.GetBool("IS_KEY"), isIdentity, null, null, extraInfo);
  }

  /// <summary>Gets the SQL type modifier.</summary>
  protected internal override DdlTypeModifier CreateSqlModifier() {
    return null;
  }

  /// <summary>Converts a date value to its UTC date and time.</summary>
  /// <param name="value">The value.</param>
  /// <param name="dataType">The database type.</param>
  /// <param name="clrType">The clr type to convert.</param>
  protected internal override object ConvertParameterValue(object value, int dataType, int clrType) {
    // Only DateValue instances change, to a UTC DateTime; every other value, null included, is
    // returned as given, and dataType and clrType are not consulted.
    if (value is DateValue) {
      value = ((DateValue) value).ToUtc().GetDateTime();
    }
    return value;
  }

  /// <inheritdoc />
  /// <summary>Adjusts the options to the driver capabilities and transfers the rows.</summary>
  /// <param name="resultSet">
  /// The result set.
  /// </param>
  /// <param name="table">
  /// The table.
  /// </param>
  /// <param name="options">
  /// The options.
  /// </param>
  public override ResultTable Transform(IResultSet resultSet, SqlTable table, ResultOptions options) {
    // Works on the copy returned by options.Clone(), so the caller's options object is never modified.
    ResultOptions settings = options.Clone();
    if (settings.HasAction(1)) {
      // All three conditions must hold before BackupPolicy is reset to 0: schema policy 1 is set,
      // a backup policy is set, and DDL capability 6 is not reported.
      if (settings.HasSchemaPolicy(1) && settings.BackupPolicy != 0 && !SupportsDdl(6)) {
        settings.BackupPolicy = 0;
        this.LogMessage(BaseDataAccess.LogLevel, "", "The 'RENAME BACKUP MANAGER' is disabled, because it requires drop table and rename table capabilities.", new string[0]);
      }

      // This flag is cleared whenever it is set, whatever the driver reports. Since -33 is ~32 in
      // two's complement, SchemaPolicy 48 becomes 16.
      if (settings.HasSchemaPolicy(32)) {
        //Disable the column data type alteration
        settings.SchemaPolicy &= -33;
        this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column data type alteration is disabled.", null);
      }
    }

    // This is a numeric comparison, not a flag test: Actions equal to 1 skips the block, and any
    // larger value enters it.
    if (settings.Actions > 1) {
      if (settings.HasAction(2)) {
        if (settings.HasDataPolicy(1) && settings.BackupPolicy != 0 && !SupportsDdl(7)) {
          settings.BackupPolicy = 0;
          this.LogMessage(BaseDataAccess.LogLevel, "", "The 'ROWS BACKUP MANAGER' is disabled, because it requires create table, drop table and rename table capabilities.", new string[0]);
        }

        // Any non-zero WriteMode is reset to 0 unless GetProviderName matches the single provider
        // name in this comparison, ignoring case.
        if (settings.WriteMode != 0 && !StringUtil.EqualsIgnoreCase("System.Data.CData.Snowflake", GetProviderName())) {
          this.LogMessage(BaseDataAccess.LogLevel, "", "The write mode [{0}] is disabled and changed to default write mode because the {1} provider only supports 'INSERT' mode.", new string[]{"" + settings.WriteMode, GetProviderName()});
          settings.WriteMode = 0;
        }
      }

      // The value in TransactionSize is taken from the original options only when the driver reported
      // transaction support, and is 0 otherwise.
      if (GetDbOption().SupportTransaction) {
        settings.TransactionSize = options.TransactionSize;
      } else {
        settings.TransactionSize = 0;
      }
    }

    // The base class receives the adjusted copy.
    return base.Transform(resultSet, table, settings);
  }

  public override SqlTable CreateTempTable(SqlTable originalTable, SqlTable tempTable, bool createTable) {
    SqlTable temporaryTable = null;
    // All three parts of the temporary table's name are normalised. The returned table is this new
    // object, not the one passed in.
    temporaryTable = new EvdeFen.Sql.SqlTable(NormalizeIdentifier(tempTable.GetCatalog()), NormalizeIdentifier(tempTable.GetSchema()), NormalizeIdentifier(tempTable.GetName()));
    // When createTable is set, any existing table with the same name is dropped first. A failure
    // to drop is only logged, and creation is still attempted.
    if (createTable) {
      // Drop the temp table
      string tempTableFullName = temporaryTable.GetFullName();
      EvdeFen.Sql.SqlParser dropTableParser = new EvdeFen.Sql.SqlParser(StringUtil.Format("DROP TABLE IF EXISTS {0}", tempTableFullName), null, EvdeFen.Sql.StatementType.UNKNOWN);
      try {
        ExecuteAndClose(new EvdeFen.Sql.SQLQuery(dropTableParser, QueryType.UnKnown), null, 0);
      } catch (Exception x) {
        LogWithProvider(BaseDataAccess.TertiaryStatus, "Unable to drop the temp table[{0}], error: {1}", new string[]{tempTableFullName, StringUtil.GetExceptionMessage(x)});
      }
    }

    try {
      // This check sits inside the try, so its exception is wrapped by the catch below like any
      // other failure.
      if (originalTable == null || StringUtil.IsNullOrEmpty(originalTable.GetName()) || temporaryTable == null || StringUtil.IsNullOrEmpty(temporaryTable.GetName())) {
        throw new System.Exception("Lack of the original table name or temp table name.");
      }

      // The temporary table copies its column layout from the original table, so creation fails if
      // that table reports no columns.
      EvdeFen.Sql.ColumnInfo[] oriColumns = GetColumns(originalTable.GetCatalog(), originalTable.GetSchema(), originalTable.GetName());
      if (oriColumns == null || oriColumns.Length < 1) {
        throw new Exception("Lack of the column information.");
      }

      SqlStatementHelper.CreateTempTable(this, temporaryTable, oriColumns);
    } catch (System.Exception x) {
      // Every failure is rethrown with the provider name and the temp table's full name, and the
      // underlying message is kept in the text.
      throw ErrorMessages6.CreateException(GetProviderName(), "Failed to create the temp table '{0}'. Error message: [{1}].", new object[]{temporaryTable == null ? "" : temporaryTable.GetFullName(), StringUtil.GetExceptionMessage(x)});
    }

    // When createTable is false, no DDL runs, and only the normalised table object is returned.
    return temporaryTable;
  }

  public override void MergeTempTable(SqlTable tempTable, SqlTable table) {
    // Both names are checked before any query runs, and the error uses UNKNOWN in place of both
    // table names.
    if (tempTable == null || StringUtil.IsNullOrEmpty(tempTable.GetName()) || table == null || StringUtil.IsNullOrEmpty(table.GetName())) {
      throw ErrorMessages6.CreateException(GetProviderName(), "Failed to merge temp table '{0}' to table '{1}'. Error message: [{2}].", new object[]{"UNKNOWN", "UNKNOWN", "Both the source table name and the temp table name are required."});
    }

    EvdeFen.Sql.ColumnInfo[] oriColumns = null;
    Exception getOriColumnsException = null;
    // Only the target's name is normalised; the temporary table is used exactly as passed in.
    SqlTable targetTable = new SqlTable(NormalizeIdentifier(table.GetCatalog()), NormalizeIdentifier(table.GetSchema()), NormalizeIdentifier(table.GetName()));
    try {
      // The merge takes its column list from the temporary table, not from the target.
      oriColumns = GetColumns(tempTable.GetCatalog(), tempTable.GetSchema(), tempTable.GetName());
    } catch (System.Exception x) {
      getOriColumnsException = x;
    } finally {
      // The finally block runs after the catch, so both a caught exception and an empty result end
      // in one wrapped error. The caught exception's message is used when there is one, otherwise
      // the fixed hint.
      if (oriColumns == null || oriColumns.Length == 0) {
        string errHint = "Failed to retrieve the source table schema";
        throw ErrorMessages6.CreateException(GetProviderName(), "Failed to merge temp table '{0}' to table '{1}'. Error message: [{2}].", new object[]{tempTable.GetFullName(), BuildTableName(targetTable), getOriColumnsException != null ? StringUtil.GetExceptionMessage(getOriColumnsException) : errHint});
      }
    }

    try {
      SqlStatementHelper.MergeIntoTable(this, tempTable, oriColumns, targetTable);
    } catch (System.Exception x) {
      throw ErrorMessages6.CreateException(GetProviderName(), "Failed to merge temp table '{0}' to table '{1}'. Error message: [{2}].", new object[]{tempTable.GetFullName(), BuildTableName(targetTable), StringUtil.GetExceptionMessage(x)});
    }
  }

  public override DbCommand BuildReplaceCommand(EvdeFen.Sql.SqlTable table, EvdeFen.Sql.ColumnInfo[] columns, out System.Data.DataTable dataTable) {
    RebuildOptions options = RebuildSettings;
    TextBuilder columnNames = new TextBuilder();
    TextBuilder parameterNames = new TextBuilder();
    for (int i = 0; i < columns.Length; i++) {
      EvdeFen.Sql.ColumnInfo column = columns[i];
      // Both builders get their comma together, so the length of columnNames alone decides for
      // both.
      if (columnNames.Length > 0) {
        columnNames.Append(",");
        parameterNames.Append(",");
      }

      columnNames.Append(options.QuoteIdentifierWithDot(column.GetColumnAlias()));
      parameterNames.Append(new EvdeFen.Sql.SqlValueExpression("@p" + (i + 1)).GetValueAsNamedParameter(options));
    }

    string tableName = BuildTableName(table);
    string sql = "UPSERT INTO " + tableName + " (" + columnNames.ToString() + ") VALUES (" + parameterNames.ToString() + ")";
    // Parameter names on the command objects are formatted with a new settings object from
    // CreateRebuildSettings, separately from the SQL text.
    RebuildOptions parameterOptions = CreateRebuildSettings();
    System.Data.Common.DbCommand command = GetNativeConnection().CreateCommand();
    command.CommandText = sql;
    command.UpdatedRowSource = System.Data.UpdateRowSource.None;
    dataTable = new System.Data.DataTable();
    // Each parameter's SourceColumn names a DataTable column of the same alias and position, which
    // is how DataTable rows are bound to the UPSERT parameters.
    for (int r = 0; r < columns.Length; r++) {
      EvdeFen.Sql.ColumnInfo column = columns[r];
      System.Data.Common.DbParameter parameter = command.CreateParameter();
      parameter.SourceColumn = column.GetColumnAlias();
      parameter.ParameterName = new EvdeFen.Sql.SqlValueExpression("@p" + (r + 1)).GetValueAsNamedParameter(parameterOptions);
      command.Parameters.Add(parameter);
      dataTable.Columns.Add(new System.Data.DataColumn(column.GetColumnAlias(), typeof (object)));
    }

    return command;
  }

  public override void AddRow(System.Data.DataTable table, EvdeFen.Sql.ColumnInfo[] columns, object[] values) {
    // Values are added by position only; the columns argument is not used, so the array must
    // follow the DataTable's column order.
    table.Rows.Add(values);
  }

  protected internal override IRowTransformer CreateProcessorFactory() {
    // The first capability that matches wins: DML capability 16 gives mode 1, otherwise capability
    // 8 gives mode 2, and otherwise the mode stays 3.
    int mode = 3;
    if (SupportsDml(16)) {
      mode = 1;
    } else if (SupportsDml(8)) {
      mode = 2;
    }

    return new TableSynchronizer(this, Connection.GetLogger(), mode);
  }

  /// <summary>Sets the flag on the given holder.</summary>
  /// <param name="holder">The holder.</param>
  /// <returns>The same holder.</returns>
  private FlagHolder EnableFlag(FlagHolder holder) {
    holder.IsFlagged = true;
    return holder;
  }
}
}
