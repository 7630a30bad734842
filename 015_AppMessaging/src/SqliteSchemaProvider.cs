/*
 * Adapts the BaseDataAccess layer to SQLite. Metadata calls report one fixed catalog, "EvdeFen",
 * and one schema named by GetProviderName(); tables, views and columns are read from the native
 * connection's ADO.NET GetSchema collections, and stored procedures are reported as none. Writes
 * use a REPLACE INTO command whose parameters @p1..@pN are bound through SourceColumn to a
 * DataTable that has one object column per ColumnInfo, and AddRow fills that table.
 * BuildTypeInfoList maps type codes to SQLite storage names, while MapDbType,
 * ConvertParameterValue and ToTypeCode translate values and names to match that list.
 */
using System;
using System.Text;

using EvdeFen.Sql;
using StatementType = EvdeFen.Sql.StatementType;

using System.Data;
using System.Data.Common;

namespace App.Messaging
{
  internal class SqliteSchemaProvider : BaseDataAccess
  {
    private const string SqliteAssemblyName = "System.Data.SQLite";

    public SqliteSchemaProvider(IDataConnection connection) : base(connection)
    {

    }

    /// <summary>
    /// Builds the option object on the first call only; every later call returns that same
    /// instance, with multiple connections disabled and both capability sets left null.
    /// </summary>
    public override DbOption GetDbOption()
    {
      if (this.DbOptions == null)
      {
        this.DbOptions = new DbOption(new DbOptionBuilder());
        this.DbOptions.AllowMultipleConnections = false;
        this.DbOptions.DDLCapabilities = null;
        this.DbOptions.DMLCapabilities = null;
      }
      return this.DbOptions;
    }

    /// <summary>
    /// The result does not depend on the database's contents: it is always the one-element array
    /// {"EvdeFen"}.
    /// </summary>
    public override string[] GetCatalogs()
    {
      EnsureOpen();
      Log("Invoking getCatalogs()", BaseDataAccess.LogLevel);
      Log("Single Catalog:EvdeFen", BaseDataAccess.LogLevel);
      return new string[] { "EvdeFen" };
    }

    public override SchemaInfo[] GetSchemas(string catalog)
    {
      EnsureOpen();
      Log(StringUtil.Format("Invoking getSchemas({0})", new string[] { catalog }), BaseDataAccess.LogLevel);

      // A null catalog matches, and the comparison ignores case, so "evdefen" returns the schema
      // and any other name returns an empty array.
      if (catalog != null && !StringUtil.EqualsIgnoreCase(catalog, "EvdeFen"))
      {
        return new SchemaInfo[0];
      }

      Log(StringUtil.Format("Single Schema. Catalog:{0}, Schema:{1}", new string[] { "EvdeFen", GetProviderName() }), BaseDataAccess.LogLevel);
      // The schema name is GetProviderName(), "SQLite", so renaming the provider also renames the
      // schema that callers see.
      return new SchemaInfo[] { new SchemaInfo("EvdeFen", GetProviderName(), (PropertyMap)null) };
    }

    public override ResultTable Transform(IResultSet resultSet, SqlTable table, ResultOptions options)
    {
      // Flags are cleared on the value returned by Clone() before it is handed on, so later code sees
      // the narrowed options.
      ResultOptions effectiveOptions = options.Clone();
      if (effectiveOptions.HasAction(1))
      {
        if (effectiveOptions.HasSchemaPolicy(32))
        {
          // In two's complement -33 is ~32, so this clears only that bit: a policy of 48 becomes
          // 16 here and then 0 after the next step.
          effectiveOptions.SchemaPolicy &= -33;
          this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column data type alteration is disabled.", null);
        }
        if (effectiveOptions.HasSchemaPolicy(16))
        {
          // -17 is ~16 and clears just that bit. Both steps run only when action 1 is set, and
          // each one logs which alteration was switched off.
          effectiveOptions.SchemaPolicy &= -17;
          this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column size alteration is disabled.", null);
        }
      }
      return base.Transform(resultSet, table, effectiveOptions);
    }

    /// <summary>
    /// Builds the command text and its parameters in one pass order. For columns a and b the text
    /// is REPLACE INTO &lt;table&gt; (a,b) VALUES (p1,p2), with names quoted by RebuildSettings and
    /// placeholders rendered by GetValueAsNamedParameter.
    /// </summary>
    public override DbCommand BuildReplaceCommand(SqlTable table, ColumnInfo[] columns, out DataTable rowTable)
    {
      RebuildOptions rebuildOptions = this.RebuildSettings;
      TextBuilder columnList = new TextBuilder();
      TextBuilder valueList = new TextBuilder();
      for (int index = 0; index < columns.Length; index++)
      {
        ColumnInfo column = columns[index];
        // A comma goes before every item after the first, decided by columnList, so the column
        // list and the value list stay the same length.
        if (columnList.Length > 0)
        {
          columnList.Append(",");
          valueList.Append(",");
        }
        columnList.Append(rebuildOptions.QuoteIdentifierWithDot(column.GetColumnAlias()));
        // The index + 1 makes placeholders 1-based. The parameter loop below uses the same
        // numbering, which is what ties each parameter to its placeholder.
        valueList.Append(new SqlValueExpression("@p" + (index + 1)).GetValueAsNamedParameter(rebuildOptions));
      }
      string tableName = BuildTableName(table);
      string commandText = "REPLACE INTO " + tableName + " (" + columnList.ToString() + ") VALUES (" + valueList.ToString() + ")";

      // Parameter names are rendered with a new CreateRebuildSettings object, not the
      // RebuildSettings used for the command text.
      RebuildOptions parameterOptions = CreateRebuildSettings();
      DbCommand command = GetNativeConnection().CreateCommand();
      command.CommandText = commandText;
      // None means no output values or returned row are written back into the source DataRow after
      // execution.
      command.UpdatedRowSource = UpdateRowSource.None;

      // The out table gets one untyped column per ColumnInfo, named by the alias and kept in
      // parameter order. Each parameter's SourceColumn points at that column by the same alias.
      rowTable = new DataTable();
      for (int index = 0; index < columns.Length; index++)
      {
        ColumnInfo column = columns[index];
        DbParameter parameter = command.CreateParameter();
        parameter.SourceColumn = column.GetColumnAlias();
        parameter.ParameterName = new SqlValueExpression("@p" + (index + 1)).GetValueAsNamedParameter(parameterOptions);
        command.Parameters.Add(parameter);
        rowTable.Columns.Add(new DataColumn(column.GetColumnAlias(), typeof(object)));
      }
      return command;
    }

    public override void AddRow(DataTable table, ColumnInfo[] columns, object[] values)
    {
      // The columns argument is ignored. The values must follow the order of the columns given to
      // BuildReplaceCommand, and DataRowCollection.Add throws if there are more values than table
      // columns.
      table.Rows.Add(values);
    }

    public override SqlTable CreateTempTable(SqlTable source, SqlTable target, bool dropExisting)
    {
      // Only the target's names are normalized. The source table name is built from its parts as
      // given.
      SqlTable tempTable = new SqlTable(NormalizeIdentifier(target.GetCatalog()), NormalizeIdentifier(target.GetSchema()), NormalizeIdentifier(target.GetName()));
      string tempTableName = BuildTableName(tempTable);
      string sourceTableName = BuildTableName(source);
      if (dropExisting)
      {
        string dropSql = StringUtil.Format("DROP TABLE IF EXISTS {0};\n", new string[] { tempTableName });
        // IF EXISTS keeps the drop from failing when no such table exists. The drop has to run
        // before the create, which fails in SQLite if the table is already there.
        ExecuteAndClose(new SQLQuery(new SqlParser(dropSql, null, StatementType.UNKNOWN), 1), null, 0);
      }
      // In SQLite, CREATE TABLE ... AS SELECT copies column names and rows but no primary key or
      // other constraints.
      string createSql = StringUtil.Format("CREATE TABLE {0} AS SELECT * FROM {1};", new string[] { tempTableName, sourceTableName });
      ExecuteAndClose(new SQLQuery(new SqlParser(createSql, null, StatementType.UNKNOWN), 1), null, 0);
      return tempTable;
    }

    protected internal override TableInfo[] GetTables(string catalog, string schema, bool tables)
    {
      EnsureOpen();
      Log(StringUtil.Format("Invoking getTables({0}, {1})", new string[] { catalog, schema }), BaseDataAccess.LogLevel);
      RowReader reader;
      // Tables are filtered by the fourth restriction, "TABLE"; views use three null restrictions.
      // In neither case are catalog and schema passed to GetSchema; they go only to GetTableList.
      if (tables)
      {
        reader = new RowReader(NativeConnection.GetSchema("Tables", new string[] { null, null, null, "TABLE" }));
      }
      else
      {
        reader = new RowReader(NativeConnection.GetSchema("Views", new string[3]));
      }
      return GetTableList(reader, catalog, schema, tables);
    }

    public override ColumnInfo[] GetColumns(string catalog, string schema, string table)
    {
      EnsureOpen();
      Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new string[] { catalog, schema, table }), BaseDataAccess.LogLevel);

      // Only the third restriction, the table name, filters the Columns collection. GetColumnList
      // starts from an empty list and receives catalog and schema as passed.
      RowReader reader = new RowReader(NativeConnection.GetSchema("Columns", new string[] { null, null, table }));
      return GetColumnList(reader, new ItemList<string>(), catalog, schema, table);
    }

    public override SpInfo[] GetProcedures(string catalog, string schema, string procedure)
    {
      EnsureOpen();
      Log(StringUtil.Format("Invoking getProcedures({0}, {1})", new string[] { catalog, schema }), BaseDataAccess.LogLevel);

      // Logs the call and returns an empty array; the procedure argument is not used.
      return new SpInfo[0];
    }

    public override SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
    {
      EnsureOpen();
      Log(StringUtil.Format("Invoking getProcedureParameters({0}, {1}, {2})", new string[] { catalog, schema, procedure }), BaseDataAccess.LogLevel);

      // Always empty, which matches GetProcedures reporting no procedures.
      return new SpParameterInfo[0];
    }

    protected internal override string GetProviderName()
    {
      return "SQLite";
    }

    protected internal override ProviderBase CreateQueryProcessor(string catalog, string schema, KeyValueMap<string, string> properties)
    {
      // The provider is created from the fixed invariant name. Catalog, schema and properties are
      // ignored.
      return ProviderBase.CreateProvider("System.Data.SQLite");
    }

    protected internal override DdlTypeModifier CreateSqlModifier()
    {
      return new DdlTypeModifier(this, false, false);
    }

    protected internal override string GetCatalogName2(RowReader reader)
    {
      // The reader is ignored, so every row gets the same catalog that GetCatalogs reports.
      return "EvdeFen";
    }

    protected internal override string GetSchemaName2(RowReader reader)
    {
      return GetProviderName();
    }

    protected internal override string BuildConnectionString(KeyValueMap<string, string> properties)
    {
      // "database" wins over "datasource", and an empty value is rejected just like a missing one.
      string database = properties.Get("database");
      if (database == null)
      {
        database = properties.Get("datasource");
      }
      if (database == null || database.Length <= 0)
      {
        throw new MirorelException("SQLite", "You must provide a value for the database to connect to.");
      }
      // The database must exist before a connection string is built: if the CommandDetector made
      // from the value reports Exists() false, a MirorelException is thrown.
      CommandDetector file = new CommandDetector(database);
      if (!file.Exists())
      {
        throw new MirorelException("SQLite", "The specified database could not be found: " + database + ".");
      }
      TextBuilder builder = new TextBuilder();
      // Only the data source goes into the result, so {datasource: "app.db"} with no database key
      // gives "Data Source=app.db".
      builder.Append("Data Source=").Append(database);
      return builder.ToString();
    }

    protected internal override ColumnInfo GetColumnInfo(RowReader reader, ItemList<string> list, string catalog, string schema, string table)
    {
      // Catalog, schema and table fall back to the arguments when the row lacks them.
      string catalogName = reader.GetStringOrDefault("table_catalog", catalog);
      string schemaName = reader.GetStringOrDefault("table_schema", schema);
      string tableName = reader.GetStringOrDefault("table_name", table);
      string columnName = reader.GetString("column_name");
      int typeCode = ToTypeCode(reader.GetString("data_type"));
      // Takes the first size present, in this order: datetime_precision, numeric_precision,
      // character_maximum_length, then 2000. A text column with only a length of 255 gives 255; a
      // column with none of the three gives 2000.
      int size = reader.GetIntOrDefault("datetime_precision", reader.GetIntOrDefault("numeric_precision", reader.GetIntOrDefault("character_maximum_length", 2000)));
      string searchable = GetBooleanLiteral(-99, reader.GetString("data_type"));

      // The extended properties form a flat list of name/value pairs: "SystemDataType" with the
      // type name for the code, then "isSearchable" with the literal.
      ItemList<string> extendedProperties = new ItemList<string>();
      extendedProperties.Add("SystemDataType");
      extendedProperties.Add(BaseDataAccess.GetTypeNameForCode(typeCode));
      extendedProperties.Add("isSearchable");
      extendedProperties.Add(searchable);

      // Ordinal, scale, nullability, read-only, primary key and autoincrement are read without
      // defaults, so the row must carry these columns.
      return new ColumnInfo(reader.GetInt("ordinal_position"), catalogName, schemaName, tableName, columnName, typeCode, 0, size, SchemaSupport.GetAdjustedLength(typeCode, size), reader.GetInt("numeric_scale"), false, true, false, reader.GetBool("isnullable"), reader.GetBool("ISREADONLY"), reader.GetBool("PRIMARY_KEY"), reader.GetBool("AUTOINCREMENT"), null, null, extendedProperties);
    }

    protected internal override string GetIdentityValueSql(string column, string catalog, string schema, string table)
    {
      // The column name is used unquoted as both the MAX argument and its alias. The result is the
      // table's largest value in that column, which is not necessarily the row this connection
      // just inserted.
      return StringUtil.Format("SELECT MAX({0}) AS {1} FROM {2}", new string[] { column, column, BuildTableName(new SqlTable(catalog, schema, table)) });
    }

    protected internal override System.Data.DbType MapDbType(System.Data.DbType dbType)
    {
      if (dbType == System.Data.DbType.Boolean)
      {
        // Booleans become Int32 because the type list stores BIT as INT.
        return System.Data.DbType.Int32;
      }
      return dbType;
    }

    protected internal override object ConvertParameterValue(object value, int typeCode, int size)
    {
      if (value == null)
      {
        return null;
      }
      if (value is DateValue)
      {
        // DateValue is turned into DateTime first, honoring StoreGmtDateTime, so the string branch
        // below sees a DateTime.
        value = BaseDataAccess.ConvertToDateTime((DateValue)value, this.StoreGmtDateTime);
      }
      // Code 17 is the TIME entry stored as DATETIME in the type list. Its value is sent as
      // ToString() text, which for a DateTime follows the current culture.
      if (typeCode == 17)
      {
        return value.ToString();
      }
      // Code 3 is the BIT entry stored as INT: true becomes 1 and false becomes 0, and non-bool
      // values pass through unchanged.
      if (typeCode == 3 && value is bool)
      {
        value = (bool)value ? 1 : 0;
      }
      return value;
    }

    protected internal override IRowTransformer CreateProcessorFactory()
    {
      TableSynchronizer synchronizer = new TableSynchronizer(this, this.Connection.GetLogger(), 2);
      // The synchronizer is told not to keep the connection open.
      synchronizer.SetKeepOpen(false);
      return synchronizer;
    }

    protected internal override ObjectList3 BuildTypeInfoList()
    {
      // Twelve entries, all fixed and without scale. Several codes share one SQLite storage name:
      // INT for BIT, BIGINT, INTEGER and SMALLINT; REAL for FLOAT, DOUBLE and DECIMAL; DATETIME
      // for TIME and TIMESTAMP.
      ObjectList3 typeList = new ObjectList3();

      ProviderSettings text = new ProviderSettings { TypeName = "TEXT", DataType = 16, MaxSize = int.MaxValue, CreateFormat = "TEXT", CreateParams = null, StandardTypeName = "VARCHAR", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(text);

      // Code 3 here is the code that ConvertParameterValue turns from bool into 1 or 0.
      ProviderSettings bit = new ProviderSettings { TypeName = "INT", DataType = 3, MaxSize = 10, CreateFormat = "INT", CreateParams = null, StandardTypeName = "BIT", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(bit);

      ProviderSettings binary = new ProviderSettings { TypeName = "BLOB", DataType = 1, MaxSize = int.MaxValue, CreateFormat = "BLOB", CreateParams = null, StandardTypeName = "BINARY", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(binary);

      ProviderSettings bigInt = new ProviderSettings { TypeName = "INT", DataType = 12, MaxSize = 10, CreateFormat = "INT", CreateParams = null, StandardTypeName = "BIGINT", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(bigInt);

      ProviderSettings integer = new ProviderSettings { TypeName = "INT", DataType = 11, MaxSize = 10, CreateFormat = "INT", CreateParams = null, StandardTypeName = "INTEGER", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(integer);

      ProviderSettings smallInt = new ProviderSettings { TypeName = "INT", DataType = 10, MaxSize = 10, CreateFormat = "INT", CreateParams = null, StandardTypeName = "SMALLINT", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(smallInt);

      ProviderSettings floatType = new ProviderSettings { TypeName = "REAL", DataType = 15, MaxSize = 53, CreateFormat = "REAL", CreateParams = null, StandardTypeName = "FLOAT", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(floatType);

      ProviderSettings doubleType = new ProviderSettings { TypeName = "REAL", DataType = 8, MaxSize = 53, CreateFormat = "REAL", CreateParams = null, StandardTypeName = "DOUBLE", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(doubleType);

      ProviderSettings decimalType = new ProviderSettings { TypeName = "REAL", DataType = 7, MaxSize = 53, CreateFormat = "REAL", CreateParams = null, StandardTypeName = "DECIMAL", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(decimalType);

      ProviderSettings date = new ProviderSettings { TypeName = "DATE", DataType = 5, MaxSize = 3, CreateFormat = "DATE", CreateParams = null, StandardTypeName = "DATE", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(date);

      // Code 17 here is the code whose values ConvertParameterValue sends as strings.
      ProviderSettings time = new ProviderSettings { TypeName = "DATETIME", DataType = 17, MaxSize = 5, CreateFormat = "DATETIME", CreateParams = null, StandardTypeName = "TIME", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(time);

      ProviderSettings timestamp = new ProviderSettings { TypeName = "DATETIME", DataType = 6, MaxSize = 8, CreateFormat = "DATETIME", CreateParams = null, StandardTypeName = "TIMESTAMP", IsFixed = true, NoScale = true, DefaultPrecision = null, DefaultScale = null };
      typeList.Add(timestamp);

      return typeList;
    }

    protected internal override int ToTypeCode(string typeName)
    {
      // Any type name matched as blob by EqualsIgnoreCase maps to code 1, the same code as BINARY in the type
      // list; other names go to the base mapping.
      if (StringUtil.EqualsIgnoreCase(typeName, "blob"))
      {
        return 1;
      }
      return base.ToTypeCode(typeName);
    }

    public static bool QuoteIdentifierWithDot(string name)
    {
      // Returns true only for a non-empty name equal, ignoring case, to "sqlite" or
      // "System.Data.SQLite". So "SQLITE" is true, and "sqlite3", null and "" are false.
      return !StringUtil.IsNullOrEmpty(name) && (StringUtil.EqualsIgnoreCase(name, "sqlite") || StringUtil.EqualsIgnoreCase(name, "System.Data.SQLite"));
    }
  }
}
