namespace App.Messaging {
using System;

/// <summary>Represents a cdata sqlite connector.
/// </summary>
internal class SqliteProvider : BaseDataAccess {
  /// <summary>
  /// Sqlite fully qualified connection type.
  /// </summary>
  private const string SqliteConnectionType = "Community.CsharpSqlite.SQLiteClient.SqliteConnection";

  /// <summary>Initializes a new instance of the <see cref="SqliteProvider" /> class.</summary>
  /// <param name="connection">
  /// The connection.
  /// </param>
  public SqliteProvider(EvdeFen.Sql.IDataConnection connection) : base(connection) {}

  private string parameterPrefix;

  /// <inheritdoc />
  /// <summary>Gets the database option.</summary>
  /// <returns>The <see cref="T:CData.Sql.DbOption" />.</returns>
  public override EvdeFen.Sql.DbOption GetDbOption() {
    if (DbOptions == null) {
      // The options are built once and cached; the SQLite file takes a single connection and has
      // no capability lists.
      DbOptions = new EvdeFen.Sql.DbOption(new EvdeFen.Sql.DbOptionBuilder());
      DbOptions.AllowMultipleConnections = false;
      DbOptions.DDLCapabilities = null;
      DbOptions.DMLCapabilities = null;
    }

    return DbOptions;
  }

  /// <inheritdoc />
  /// <summary>Connects this instance.</summary>
  public override void Connect() {
    base.Connect();
    ExecuteAndClose(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser("PRAGMA journal_mode = OFF;", null, EvdeFen.Sql.StatementType.UNKNOWN), QueryType.UnKnown), new EvdeFen.Sql.QueryParameterCollection(), 0);
    ExecuteAndClose(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser("PRAGMA synchronous = OFF;", null, EvdeFen.Sql.StatementType.UNKNOWN), QueryType.UnKnown), new EvdeFen.Sql.QueryParameterCollection(), 0);
    ExecuteAndClose(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser("PRAGMA auto_vacuum = 1;", null, EvdeFen.Sql.StatementType.UNKNOWN), QueryType.UnKnown), new EvdeFen.Sql.QueryParameterCollection(), 0);
    ExecuteAndClose(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser("PRAGMA count_changes = 0;", null, EvdeFen.Sql.StatementType.UNKNOWN), QueryType.UnKnown), new EvdeFen.Sql.QueryParameterCollection(), 0);
  }

  /// <inheritdoc />
  /// <summary>Gets the catalog.</summary>
  public override string[] GetCatalogs() {
    EnsureOpen();
    Log("Invoking getCatalogs()", BaseDataAccess.LogLevel);
    Log("Single Catalog:CData", BaseDataAccess.LogLevel);
    // A SQLite file has one fixed catalog, CData, and one schema named after the provider.
    return new string[]{"CData"};
  }

  public override System.Data.Common.DbCommand BuildReplaceCommand(EvdeFen.Sql.SqlTable table, EvdeFen.Sql.ColumnInfo[] columns, out System.Data.DataTable dataTable) {
    EvdeFen.Sql.RebuildOptions options = RebuildSettings;
    TextBuilder columnNames = new TextBuilder();
    TextBuilder parameterNames = new TextBuilder();
    for (int h = 0; h < columns.Length; h++) {
      EvdeFen.Sql.ColumnInfo column = columns[h];
      if (columnNames.Length > 0) {
        columnNames.Append(",");
        parameterNames.Append(",");
      }

      columnNames.Append(options.QuoteIdentifierWithDot(column.GetColumnAlias()));
      parameterNames.Append(new EvdeFen.Sql.SqlValueExpression("@p" + (h + 1)).GetValueAsNamedParameter(options));
    }

    string tableName = BuildTableName(table);
    // REPLACE deletes any row with a clashing key and inserts the new one, so columns not listed
    // here are reset to their defaults.
    string sql = "REPLACE INTO " + tableName + " (" + columnNames.ToString() + ") VALUES (" + parameterNames.ToString() + ")";
    EvdeFen.Sql.RebuildOptions parameterOptions = CreateRebuildSettings();
    System.Data.Common.DbCommand command = GetNativeConnection().CreateCommand();
    command.CommandText = sql;
    command.UpdatedRowSource = System.Data.UpdateRowSource.None;
    dataTable = new System.Data.DataTable();
    for (int w = 0; w < columns.Length; w++) {
      EvdeFen.Sql.ColumnInfo column = columns[w];
      System.Data.Common.DbParameter parameter = command.CreateParameter();
      parameter.SourceColumn = column.GetColumnAlias();
      parameter.ParameterName = new EvdeFen.Sql.SqlValueExpression("@p" + (w + 1)).GetValueAsNamedParameter(parameterOptions);
      command.Parameters.Add(parameter);
      dataTable.Columns.Add(new System.Data.DataColumn(column.GetColumnAlias(), typeof (object)));
    }

    return command;
  }

  public override void AddRow(System.Data.DataTable table, EvdeFen.Sql.ColumnInfo[] columns, object[] values) {
    table.Rows.Add(values);
  }

  /// <inheritdoc />
  /// <summary>Gets the schema.</summary>
  /// <param name="catalog">The catalog.</param>
  public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog) {
    EnsureOpen();
    Log(StringUtil.Format("Invoking getSchemas({0})", new string[]{catalog}), BaseDataAccess.LogLevel);
    // A null catalog is treated as CData; any other name returns no schemas.
    if (catalog != null && !StringUtil.EqualsIgnoreCase(catalog, "CData")) {
      return new EvdeFen.Sql.SchemaInfo[0];
    }

    Log(StringUtil.Format("Single Schema. Catalog:{0}, Schema:{1}", new string[]{"CData", GetProviderName()}), BaseDataAccess.LogLevel);
    return new EvdeFen.Sql.SchemaInfo[]{new EvdeFen.Sql.SchemaInfo("CData", GetProviderName(), (PropertyMap) null)};
  }

  /// <summary>Gets the tables.</summary>
  /// <param name="catalog">The catalog.</param>
  /// <param name="schema">The schema.</param>
  /// <param name="isTable">Whether the object is a table.</param>
  protected internal override EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, bool isTable) {
    EnsureOpen();
    Log(StringUtil.Format("Invoking getTables({0}, {1})", new string[]{catalog, schema}), BaseDataAccess.LogLevel);
    // The restrictions hold one null entry, so every table or view is returned and the list is
    // filtered afterwards.
    RowReader reader = new RowReader(NativeConnection.GetSchema(isTable ? "Tables" : "Views", new string[1]));
    return GetTableList(reader, catalog, schema, isTable);
  }

  /// <inheritdoc />
  /// <summary>Gets the columns.</summary>
  /// <param name="catalog">The catalog.</param>
  /// <param name="schema">The schema.</param>
  /// <param name="table">The table name.</param>
  public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table) {
    EnsureOpen();
    Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new string[]{catalog, schema, table}), BaseDataAccess.LogLevel);
    // Only the table name is passed; SQLite has no catalog or schema to restrict on.
    RowReader reader = new RowReader(NativeConnection.GetSchema("Columns", new string[]{table}));
    return ReadColumnInfos(reader, new ItemList<string>(), catalog, schema, table);
  }

  /// <inheritdoc />
  /// <summary>Gets the procedures.</summary>
  /// <param name="catalog">The catalog.</param>
  /// <param name="schema">The schema.</param>
  /// <param name="procedure">The procedure name.</param>
  public override EvdeFen.Sql.SpInfo[] GetProcedures(string catalog, string schema, string procedure) {
    EnsureOpen();
    Log(StringUtil.Format("Invoking getProcedures({0}, {1})", new string[]{catalog, schema}), BaseDataAccess.LogLevel);
    return new EvdeFen.Sql.SpInfo[0];
  }

  /// <inheritdoc />
  /// <summary>Gets the procedure parameters.</summary>
  /// <param name="catalog">The catalog.</param>
  /// <param name="schema">The schema.</param>
  /// <param name="procedure">The procedure name.</param>
  public override EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) {
    EnsureOpen();
    Log(StringUtil.Format("Invoking getProcedureParameters({0}, {1}, {2})", new string[]{catalog, schema, procedure}), BaseDataAccess.LogLevel);
    return new EvdeFen.Sql.SpParameterInfo[0];
  }

  public override ResultTable Transform(EvdeFen.Sql.IResultSet resultSet, EvdeFen.Sql.SqlTable table, ResultOptions options) {
    ResultOptions settings = options.Clone();
    if (settings.HasAction(1)) {
      if (settings.HasSchemaPolicy(32)) {
        //Sqlite cannot modify data types, disable it
        settings.SchemaPolicy &= -33;
        this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column data type alteration is disabled.", null);
      }

      if (settings.HasSchemaPolicy(16)) {
        //Sqlite cannot modify column size, disable it
        settings.SchemaPolicy &= -17;
        this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column size alteration is disabled.", null);
      }
    }

    return base.Transform(resultSet, table, settings);
  }

  /// <summary>Gets the database name.</summary>
  protected internal override string GetProviderName() {
    return "SQLite";
  }

  /// <summary>Gets the provider.</summary>
  /// <param name="providerName">The provider name.</param>
  /// <param name="connectionString">The connection string.</param>
  /// <param name="properties">The connection properties.</param>
  protected internal override ProviderBase CreateQueryProcessor(string providerName, string connectionString, KeyValueMap<string,string> properties) {
    return ProviderBase.CreateProvider(SqliteConnectionType);
  }

  /// <summary>Gets the SQL type modifier.</summary>
  protected internal override DdlTypeModifier CreateSqlModifier() {
    return new DdlTypeModifier(this, false, false);
  }

  /// <summary>Gets the catalog name in the resultset.</summary>
  /// <param name="reader">The resultset.</param>
  protected internal override string GetCatalogName2(RowReader reader) {
    return "CData";
  }

  /// <summary>Gets the schema name in the resultset.</summary>
  /// <param name="reader">The resultset.</param>
  protected internal override string GetSchemaName2(RowReader reader) {
    return GetProviderName();
  }

  /// <summary>Gets the connection string.</summary>
  /// <param name="properties">The connection properties.</param>
  protected internal override string BuildConnectionString(KeyValueMap<string, string> properties) {
    // The database key takes precedence over datasource, and an empty value is rejected like a
    // missing one.
    string database = properties.Get("database");
    if (database == null) {
      database = properties.Get("datasource");
    }

    if (database == null || database.Length <= 0) {
      throw new MirorelException("SQLite", "You must provide a value for the database to connect to.");
    }

    CommandDetector file = new CommandDetector(database);
    if (!file.Exists()) {
      throw new MirorelException("SQLite", "The specified database could not be found: " + database + ".");
    }

    TextBuilder builder = new TextBuilder();
    builder.Append("Data Source=").Append(database);
    return builder.ToString();
  }

  /// <summary>Gets the column info.</summary>
  /// <param name="reader">The metadata resultset.</param>
  /// <param name="fieldNames">The help field names.</param>
  /// <param name="catalog">The catalog.</param>
  /// <param name="schema">The schema.</param>
  /// <param name="table">The table.</param>
  protected internal EvdeFen.Sql.ColumnInfo[] ReadColumnInfos(RowReader reader, ItemList<string> fieldNames, string catalog, string schema, string table) {
    ItemList<EvdeFen.Sql.ColumnInfo> columns = new ItemList<EvdeFen.Sql.ColumnInfo>();
    if (reader != null) {
      while (reader.MoveNext()) {
        string catalogName = GetCatalogName2(reader);
        string schemaName = GetSchemaName2(reader);
        string name = reader.GetString("name");
        // Every column is reported as type 16 with size 4000, whatever type the column declares;
        // only the name, cid, notnull and pk fields are read.
        int dataType = 16;
        int size = 4000;
        ItemList<string> extraInfo = new ItemList<string>();
        extraInfo.Add("SystemDataType");
        extraInfo.Add(GetTypeNameForCode(dataType));
        EvdeFen.Sql.ColumnInfo column = new EvdeFen.Sql.ColumnInfo(reader.GetInt("cid"), catalogName, schemaName, table, name, dataType, 0, size, 0, 0, false, true, false, !reader.GetBool("notnull"), false, reader.GetBool("pk"), false, null, null, extraInfo);
        if (column != null) {
          Log(StringUtil.Format("GetColumnInfosFromResultSet Name:{0}, Type:{1}, TypeCode:{2}", new string[]{column.GetColumnName(), column.GetDataTypeName(), "" + column.GetDataType()}), BaseDataAccess.LogLevel);
          columns.Add(column);
        }
      }

      // The reader is closed only after a normal pass; an exception during reading leaves it open.
      reader.Close();
    }

    Log("Success getColumns. columnCount:" + columns.Size(), BaseDataAccess.LogLevel);
    return columns.ToArray(typeof (EvdeFen.Sql.ColumnInfo));
  }

  /// <summary>Gets the supported database type.</summary>
  /// <param name="type">The original database type.</param>
  protected internal override System.Data.DbType MapDbType(System.Data.DbType type) {
    if (type == System.Data.DbType.Boolean) {
      // Booleans are bound as Int32 values.
      return System.Data.DbType.Int32;
    }

    return type;
  }

  /// <summary>Casts the database or provider specific value to the ADO.NET value.</summary>
  /// <param name="value">The value.</param>
  /// <param name="dataType">The database type.</param>
  /// <param name="clrType">The clr type to convert.</param>
  protected internal override object ConvertParameterValue(object value, int dataType, int clrType) {
    if (value == null) {
      return null;
    }

    if (value is DateValue) {
      return ConvertToDateTime((DateValue) value, StoreGmtDateTime);
    }

    // Values of type code 17 are bound as their ToString text, and booleans of type code 3 as 1 or
    // 0.
    if (dataType == 17) {
      return value.ToString();
    }

    if (dataType == 3 && value is bool) {
      return (bool) value ? 1 : 0;
    }

    return value;
  }

  /// <summary>Gets the value from the <see cref="T:System.Data.IDataReader" />.</summary>
  /// <returns>The value.</returns>
  /// <param name="reader">The <see cref="T:System.Data.IDataReader" />.</param>
  /// <param name="index">The column index.</param>
  /// <param name="type">The type.</param>
  protected internal override object ReadValue(System.Data.IDataReader reader, int index, int type) {
    // Non-null values of type code 6 are read through ReadValueUtc using the StoreGmtDateTime
    // setting.
    if (type == 6 && !reader.IsDBNull(index)) {
      return ReadValueUtc(reader, index, StoreGmtDateTime);
    }

    return base.ReadValue(reader, index, type);
  }

  /// <summary>Gets the 'SELECT MAX' SQL.</summary>
  /// <returns>The SQL.</returns>
  /// <param name="column">The result alias.</param>
  /// <param name="catalog">The catalog.</param>
  /// <param name="schema">The schema.</param>
  /// <param name="table">The table.</param>
  protected internal override string GetIdentityValueSql(string column, string catalog, string schema, string table) {
    // The column name is used as its own alias and is not quoted here.
    return StringUtil.Format("SELECT MAX({0}) AS {1} FROM {2}", new string[]{column, column, BuildTableName(new EvdeFen.Sql.SqlTable(catalog, schema, table))});
  }

  protected internal override IRowTransformer CreateProcessorFactory() {
    TableSynchronizer synchronizer = new TableSynchronizer(this, Connection.GetLogger(), 2);
    // The synchronizer is set not to keep the connection open, and it uses mode 2.
    synchronizer.SetKeepOpen(false);
    return synchronizer;
  }

  /// <summary>Prefixes the name with the provider's parameter marker.</summary>
  /// <returns>The parameter name.</returns>
  /// <param name="name">The name.</param>
  protected internal override string NormalizeParameterName(string name) {
    // The first character of the driver's parameter format is cached on first use; an empty format
    // means no prefix.
    if (parameterPrefix == null) {
      string format = QueryProcessor.GetParameterFormat();
      if (!StringUtil.IsNullOrEmpty(format)) {
        parameterPrefix = format.Substring(0, 1);
      } else {
        parameterPrefix = "";
      }
    }

    return parameterPrefix + name;
  }

  /// <summary>Gets the Sqlite meta info.</summary>
  /// <returns>The meta info.</returns>
  /// <param name="reader">The data reader.</param>
  /// <param name="index">The column index.</param>
  /// <param name="table">Specifies the sql table if the resultset doesn't contain the table information.</param>
  protected internal override EvdeFen.Sql.MetaInfo GetMetaInfo(System.Data.IDataReader reader, int index, EvdeFen.Sql.SqlTable table) {
    System.Data.DataTable schemaTable = reader.GetSchemaTable();
    System.Data.DataRow row = schemaTable.Rows[index];
    System.Type type = (System.Type) row["DataType"];
    string catalogName = row["BaseCatalogName"] as string;
    string schemaName = row["BaseSchemaName"] as string;
    string tableName = null;
    if (table == null) {
      tableName = row["TableName"] as string;
    } else {
      tableName = table.GetName();
    }

    string columnName = row["ColumnName"] as string;
    bool isKey = false;
    // A column is treated as a key only when the schema table has an IsKey column; when it has no
    // IsNullable column, key columns count as not nullable.
    isKey = schemaTable.Columns.IndexOf("IsKey") > -1 ? BaseDataAccess.ToBoolOrDefault(row["IsKey"], false) : false;
    int dataType = ToTypeCode(type);
    string typeName = SqlMetadataHelper.MapCodeToTypeName(dataType);
    ItemList<string> extraInfo = new ItemList<string>();
    extraInfo.Add("SystemDataType");
    extraInfo.Add(typeName);
    return new EvdeFen.Sql.MetaInfo(schemaTable.Columns.IndexOf("Ordinal") > -1 ? BaseDataAccess.ToIntOrDefault(row["Ordinal"], index) : index, catalogName, schemaName, tableName, tableName, columnName, columnName, dataType, 0, schemaTable.Columns.IndexOf("ColumnSize") > -1 ? BaseDataAccess.ToIntOrDefault(row["ColumnSize"], 0) : 0, schemaTable.Columns.IndexOf("NumericPrecision") > -1 ? BaseDataAccess.ToIntOrDefault(row["NumericPrecision"], 0) : 0, schemaTable.Columns.IndexOf("NumericScale") > -1 ? BaseDataAccess.ToIntOrDefault(row["NumericScale"], 0) : 0, false, false, false, schemaTable.Columns.IndexOf("IsNullable") > -1 ? BaseDataAccess.ToBoolOrDefault(row["IsNullable"], !isKey) : !isKey, schemaTable.Columns.IndexOf("IsReadOnly") > -1 ? BaseDataAccess.ToBoolOrDefault(row["IsReadOnly"], false) : false, isKey, schemaTable.Columns.IndexOf("IsAutoIncrement") > -1 ? BaseDataAccess.ToBoolOrDefault(row["IsAutoIncrement"], false) : false, null, null, extraInfo);
  }

  /// <summary>Determines whether the connection type names a SQLite connection.</summary>
  /// <param name="typeName">The connection type name.</param>
  public static new bool QuoteIdentifierWithDot(string typeName) {
    // Despite its name, this only checks whether the type name contains "sqlite" or names the
    // SQLite connection type.
    return !StringUtil.IsNullOrEmpty(typeName) && (StringUtil.EqualsIgnoreCase(typeName, "sqlite") || StringUtil.EqualsIgnoreCase(typeName, SqliteConnectionType));
  }
}
}
