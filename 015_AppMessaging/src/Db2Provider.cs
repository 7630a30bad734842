/*
 * Adapts the shared data-access base to DB2. It reports exactly one catalog, the database name
 * captured in Connect, so Connect must run before GetCatalogs or GetSchemas. Schemas, tables and
 * primary keys come from the driver's GetSchema collections, while columns come from a
 * parameterised query on SYSCAT.COLUMNS that GetColumnInfo turns into ColumnInfo objects using the
 * codes from GetDataTypeCode. CreateTempTable and MergeTempTable work as a pair: the first copies
 * a table's structure, optionally dropping an old copy first, and the second runs a MERGE from
 * that copy into the target, matching rows on the target's key columns. BuildTypeInfoList
 * describes the column types this provider offers, with their sizes and create formats.
 */
using System;
namespace App.Messaging {
    /// DB2 connector
    internal class Db2Provider : BaseDataAccess {
        /// IBM.Data.DB2 dll name
        private const string Db2AssemblyName = "IBM.Data.DB2";
        /// the database name
        private string databaseName;
        /// Construct a new DB2 Connection
        public Db2Provider(EvdeFen.Sql.IDataConnection connection) : base(connection) {
        }
        /// Gets DbOption
        public override  EvdeFen.Sql.DbOption GetDbOption() {
            // The options are built once and cached in DbOptions, so SqlCap is set only on the
            // first call. It replaces whatever the base put there with the single entry
            // "bulkinsert".
            if (DbOptions == null) {
                DbOptions = base.GetDbOption();
                DbOptions.SqlCap = new string[] {"bulkinsert"};
            }
            return DbOptions;
        }
        /// connect to DB2
        public override  void Connect() {
            // base.Connect must run first so that NativeConnection is open before its Database
            // name is read.
            base.Connect();
            databaseName = NativeConnection.Database;
        }
        /// Gets all catalog names in a string array.
        public override  string[] GetCatalogs() {
            EnsureOpen();
            Log("Invoking getCatalogs()", BaseDataAccess.LogLevel);
            Log("Single Catalog:" + databaseName, BaseDataAccess.LogLevel);
            // There is always exactly one catalog, the database of the current connection.
            return new string[] {databaseName};
        }
        /// Gets all schema names in the catalog 'catalog' in a SchemaInfo array.
        public override  EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog) {
            EnsureOpen();
            Log(StringUtil.Format("Invoking getSchemas({0})", new string[] {catalog}), BaseDataAccess.LogLevel);
            // A null catalog means any catalog and falls through. A name other than the connected
            // database gives an empty array rather than an error.
            if (catalog != null && ! StringUtil.AreEqual(catalog,databaseName)) {
                return new EvdeFen.Sql.SchemaInfo[0];
            }
            // Each row of the driver's "Schemas" collection becomes one SchemaInfo under
            // databaseName, in the order the collection returns them.
            System.Data.DataTable schemaTable = NativeConnection.GetSchema("Schemas");
            EvdeFen.Sql.SchemaInfo[] schemas = new EvdeFen.Sql.SchemaInfo[schemaTable.Rows.Count];
            for (int  i = 0; i < schemaTable.Rows.Count; i++) {
                System.Data.DataRow row = schemaTable.Rows[i];
                // The "as string" cast gives a null schema name if the TABLE_SCHEMA value is not a
                // string.
                schemas[i] = new EvdeFen.Sql.SchemaInfo(databaseName,row["TABLE_SCHEMA"] as string, null);
                Log(StringUtil.Format("SchemaInfo Catalog:{0}, Schema:{1}", new string[] {schemas[i].GetCatalogName(), schemas[i].GetSchemaName()}), BaseDataAccess.LogLevel);
            }
            Log("Success getSchemas. SchemaCount:" + schemas.Length, BaseDataAccess.LogLevel);
            return schemas;
        }
        /// Retrieves the primary key column names of the specified table.
        public override  ItemList<string> GetColumnNames(string catalog, string schema, string table) {
            // Despite the method name, this reads the "PrimaryKeys" collection, restricted by
            // catalog, schema and table, so the list holds key columns. The table is quoted first
            // when QuoteIfMixedCase changes it.
            return GetPrimaryKeyList(new RowReader(NativeConnection.GetSchema("PrimaryKeys",new string[] {catalog,schema,QuoteIfMixedCase(table)})),catalog,schema,table);
        }
        /// Retrieves the tables or views in the specified schema.
        protected internal override  EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, bool tables) {
            // The restrictions are catalog, schema, any table name (null), and the type "TABLE"
            // when tables is true or "VIEW" otherwise.
            RowReader reader = new RowReader(NativeConnection.GetSchema("Tables",new string[] {catalog,schema,null, tables ? "TABLE":"VIEW" }));
            return GetTableList(reader,catalog,schema,tables);
        }
        /// Retrieves a list of the names of the columns in the specified schema and in the specified catalog.
        public override  EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table) {
            EnsureOpen();
            Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new string[] {catalog, schema, table}), BaseDataAccess.LogLevel);
            // Values go in as named parameters rather than being pasted into the SQL text.
            EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
            TextBuilder sql = new TextBuilder("SELECT TABSCHEMA AS ");
            sql.Append("TABLE_SCHEMA");
            sql.Append(", TABNAME, COLNAME, TYPENAME, KEYSEQ, LENGTH, COLNO, SCALE, NULLS, IDENTITY FROM SYSCAT.COLUMNS WHERE ");
            // The schema filter is added only for a non-empty schema. Without it, same-named
            // tables from every schema match.
            if (! StringUtil.IsNullOrEmpty(schema)) {
                parameters.Add(new EvdeFen.Sql.QueryParameter("TABLE_SCHEMA", schema));
                sql.Append("TABSCHEMA=").Append("@TABLE_SCHEMA").Append(" AND ");
            }
            // The table filter is always added, so a null table is still bound as @TABLE_NAME.
            parameters.Add(new EvdeFen.Sql.QueryParameter("TABLE_NAME", table));
            // With schema "APP" the finished text reads "... FROM SYSCAT.COLUMNS WHERE
            // TABSCHEMA=@TABLE_SCHEMA AND TABNAME=@TABLE_NAME ORDER BY COLNO". The ordering keeps
            // columns in their table positions, which MergeTempTable relies on for its key
            // indexes.
            sql.Append("TABNAME=").Append("@TABLE_NAME").Append( " ORDER BY COLNO");
            RowReader reader = OpenReader(sql.ToString(), parameters);
            // The catalog does not take part in the query; it is only passed on to GetColumnList,
            // with a null names list.
            return GetColumnList(reader, null, catalog, schema, table);
        }
        public override  string BuildStatementSql(EvdeFen.Sql.SqlStatement statement) {
            // Only an ALTER TABLE whose action is a rename gets DB2 text here. Every other
            // statement, including null, goes to the base builder.
            if (statement != null && statement is EvdeFen.Sql.SqlAlterTableStatement) {
                EvdeFen.Sql.SqlAlterTableStatement alterStatement = (EvdeFen.Sql.SqlAlterTableStatement) statement;
                if (alterStatement.GetAlterTableAction() is EvdeFen.Sql.ReNameTableAction) {
                    EvdeFen.Sql.ReNameTableAction renameAction = (EvdeFen.Sql.ReNameTableAction) alterStatement.GetAlterTableAction();
                    // Both names pass through BuildTableName, giving "RENAME TABLE <old> TO
                    // <new>".
                    return StringUtil.Format("RENAME TABLE {0} TO {1}", new string[] {BuildTableName(alterStatement.GetTable()), BuildTableName(renameAction.GetNameToTable())});
                }
            }
            return base.BuildStatementSql(statement);
        }
        public override  ResultTable Transform(EvdeFen.Sql.IResultSet resultSet, EvdeFen.Sql.SqlTable table, ResultOptions options) {
            // The options are cloned so that clearing the flag below does not change the caller's
            // object.
            ResultOptions effectiveOptions = options.Clone();
            if (effectiveOptions.HasAction(1) && effectiveOptions.HasSchemaPolicy(32)) {
                // -33 is the two's-complement inverse of 32, so only bit 32 is cleared. For
                // example, a SchemaPolicy of 33 becomes 1.
                effectiveOptions.SchemaPolicy &= -33;
                this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column data type alteration is disabled.", null);
            }
            return base.Transform(resultSet, table, effectiveOptions);
        }
        public override  void MergeTempTable(EvdeFen.Sql.SqlTable source, EvdeFen.Sql.SqlTable target) {
            // An incompatible server version stops the merge with a DialectException before any
            // SQL is built or run.
            if (! this.IsServerVersionCompatible()) {
                throw new DialectException(ErrorMessages6.FormatMessage("The merge operation is not supported in {0} data base.", new object[] {GetProviderName()}));
            }
            // The target names are normalised before the SYSCAT lookup and the MERGE text; the
            // source name is used as given.
            EvdeFen.Sql.SqlTable targetTable = new EvdeFen.Sql.SqlTable(NormalizeIdentifier(target.GetCatalog()), NormalizeIdentifier(target.GetSchema()), NormalizeIdentifier(target.GetName()));
            EvdeFen.Sql.ColumnInfo[] columns = GetColumns(targetTable.GetCatalog(), targetTable.GetSchema(), targetTable.GetName());
            ItemList<string> columnNames = new ItemList<string>();
            ItemList<int> keyIndexes = new ItemList<int>();
            // Collects every column name in COLNO order, plus the positions of the key columns.
            // For example, columns ID (key), NAME and QTY give the names [ID, NAME, QTY] and the
            // keys [0].
            for (int i = 0, count = columns.Length; i < count; i++) {
                EvdeFen.Sql.ColumnInfo column = columns[i];
                columnNames.Add(column.GetColumnName());
                if (column.GetIsKey()) {
                    keyIndexes.Add(i);
                }
            }
            // The key positions are copied into a plain int array, which is the form BuildMergeSql
            // takes.
            int[] keys = new int[keyIndexes.Size()];
            for (int k = 0; k < keys.Length; k++) {
                keys[k] = keyIndexes.Get(k);
            }
            string mergeSql = this.BuildMergeSql(BuildTableName(targetTable), BuildTableName(source), columnNames, keys);
            // The MERGE text is parsed with StatementType.UNKNOWN and run once through
            // ExecuteAndClose without parameters.
            EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(mergeSql, null, EvdeFen.Sql.StatementType.UNKNOWN), 1);
            this.ExecuteAndClose(query, null, 0);
        }
        public override  EvdeFen.Sql.SqlTable CreateTempTable(EvdeFen.Sql.SqlTable source, EvdeFen.Sql.SqlTable target, bool dropExisting) {
            // The new table takes its normalised name from target, while source only supplies the
            // structure. The returned table is the one to pass on to MergeTempTable as its source.
            EvdeFen.Sql.SqlTable tempTable = new EvdeFen.Sql.SqlTable(NormalizeIdentifier(target.GetCatalog()), NormalizeIdentifier(target.GetSchema()), NormalizeIdentifier(target.GetName()));
            // DropTableIfExists ignores a missing table, so the CREATE below can always follow it.
            if (dropExisting) {
                DropTableIfExists(tempTable);
            }
            // LIKE copies the source's column definitions, and INCLUDING IDENTITY COLUMN
            // ATTRIBUTES carries the identity settings over as well.
            string template = "CREATE TABLE {0} LIKE {1} INCLUDING IDENTITY COLUMN ATTRIBUTES";
            EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(StringUtil.Format(template, new string[] {BuildTableName(tempTable), BuildTableName(source)}), null, EvdeFen.Sql.StatementType.UNKNOWN), 1);
            this.ExecuteAndClose(query, null, 0);
            return tempTable;
        }
        /// Gets the database platform name.
        protected internal override  string GetProviderName() {
            return "DB2";
        }
        /// Gets the provider that processes the queries.
        protected internal override  ProviderBase CreateQueryProcessor(string name, string version, KeyValueMap<string,string> properties) {
            // name, version and properties are ignored; the query processor is always created from
            // IBM.Data.DB2.
            return ProviderBase.CreateProvider(Db2AssemblyName);
        }
        /// Gets the modifier for DDL column types.
        protected internal override  DdlTypeModifier CreateSqlModifier() {
            return new DdlTypeModifier(this, true, true);
        }
        /// Builds the connection string.
        protected internal override  string BuildConnectionString(KeyValueMap<string,string> properties) {
            // For example, server "db1", port "50000", database "SAMPLE" and user "u" with no
            // password give "Server=db1:50000;Database=SAMPLE;UID=u;".
            TextBuilder builder = new TextBuilder();
            string server = properties.Get("server");
            // Server and port are required and fail with an MirorelException; database, user and
            // password are optional and left out when empty.
            if (server == null || server.Length <= 0) {
                throw new MirorelException("DB2", "You must provide a server to connect.");
            }
            builder.Append("Server=").Append(server).Append(":");
            string port = properties.Get("port");
            if (port == null || port.Length <= 0) {
                throw new MirorelException("DB2", "To connect please provide a value for port.");
            }
            builder.Append( port).Append(";");
            string database = properties.Get("database");
            if (database != null && database.Length > 0) {
                builder.Append("Database=").Append(database).Append(";");
            }
            string user = properties.Get("user");
            if (user != null && user.Length > 0) {
                builder.Append( "UID=").Append(user).Append(";");
            }
            string password = properties.Get("password");
            if (password != null && password.Length > 0) {
                builder.Append("PWD=").Append(password).Append(";");
            }
            return builder.ToString();
        }
        protected internal override  EvdeFen.Sql.ColumnInfo GetColumnInfo(RowReader reader, ItemList<string> names, string catalog, string schema, string table) {
            // The schema and table fall back to the passed arguments when the row has no value for
            // them.
            string schemaName = reader.GetStringOrDefault("tabschema", schema);
            string tableName = reader.GetStringOrDefault("tabname", table);
            string columnName = reader.GetString("colname");
            string typeName = reader.GetString("typename");
            // The searchable literal is computed from the type name and is only stored in
            // extraInfo.
            string searchable = GetBooleanLiteral(-99, typeName);
            // extraInfo holds alternating key and value entries: "isSearchable" with its literal,
            // then "SystemDataType" with the raw DB2 type name.
            ItemList<string> extraInfo = new ItemList<string>();
            extraInfo.Add("isSearchable");
            extraInfo.Add(searchable);
            extraInfo.Add("SystemDataType");
            extraInfo.Add(typeName);
            int dataType = GetDataTypeCode(typeName);
            // The identity and nulls columns default to false when StringUtil.ToBoolean cannot
            // read them. Any KEYSEQ above 0, meaning any part of the primary key, marks the column
            // as a key.
            bool isIdentity = StringUtil.ToBoolean(reader.GetString("identity"),false);
            bool isKey = reader.GetIntOrDefault("keyseq", 0) > 0;
            // A missing length defaults to 2000 and is then adjusted per data type through
            // SchemaSupport.GetAdjustedLength.
            int length = reader.GetIntOrDefault("length", 2000);
            return new EvdeFen.Sql.ColumnInfo(reader.GetInt("COLNO"),null, schemaName, tableName, columnName, dataType, 0,length, SchemaSupport.GetAdjustedLength(dataType, length), reader.GetInt("scale"), false, true, false, StringUtil.ToBoolean(reader.GetString("nulls"),false), false, isKey, isIdentity, null, null, extraInfo);
        }
        /// Converts the supplied value to a DBMS data value.
        protected internal override  object ConvertParameterValue(object value, int dataType, int size) {
            // Date values become DateTime under the StoreGmtDateTime setting. A bool bound to data
            // type 3 becomes 1 or 0, which matches the SMALLINT entry with DataType 3 in
            // BuildTypeInfoList.
            if (value is DateValue) {
                return BaseDataAccess.ConvertToDateTime((DateValue) value, StoreGmtDateTime);
            }
            if (dataType == 3 && value is bool) {
                return ((bool) value) ? 1 : 0;
            }
            return value;
        }
        /// Reads the value of the designated column.
        protected internal override  object ReadValue(System.Data.IDataReader reader, int index, int dataType) {
            // Data type 6, which GetDataTypeCode gives for TIMESTAMP, is read through ReadValueUtc
            // with the same StoreGmtDateTime setting used when values are written.
            if (dataType == 6) {
                return BaseDataAccess.ReadValueUtc(reader, index, StoreGmtDateTime);
            }
            return base.ReadValue(reader, index, dataType);
        }
        /// <summary>
        /// Matches type names from SYSCAT.COLUMNS ignoring case. INT and INTEGER both give 11, and
        /// REAL, FLOAT and DECFLOAT share 15. Any name not listed, such as "XML", falls through to
        /// 16, the same code as the character types. Procedure parameters use ToTypeCode instead.
        /// </summary>
        protected internal int GetDataTypeCode(string typeName) {
            if (StringUtil.EqualsIgnoreCase(typeName, "SMALLINT")) {
                return 10;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "INT") || StringUtil.EqualsIgnoreCase(typeName, "INTEGER")) {
                return 11;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "BIGINT")) {
                return 12;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "DECIMAL") || StringUtil.EqualsIgnoreCase(typeName, "NUMERIC")) {
                return 7;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "DOUBLE")) {
                return 8;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "REAL") || StringUtil.EqualsIgnoreCase(typeName, "FLOAT") || StringUtil.EqualsIgnoreCase(typeName, "DECFLOAT")) {
                return 15;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "DATE")) {
                return 5;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "TIME")) {
                return 17;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "TIMESTAMP")) {
                return 6;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "CHARACTER") || StringUtil.EqualsIgnoreCase(typeName, "VARCHAR") || StringUtil.EqualsIgnoreCase(typeName, "LONG VARCHAR") || StringUtil.EqualsIgnoreCase(typeName, "CLOB")) {
                return 16;
            }
            if (StringUtil.EqualsIgnoreCase(typeName, "BLOB")) {
                return 1;
            }
            return 16;
        }
        protected internal override  EvdeFen.Sql.SpInfo GetProcedureInfo(RowReader reader, string catalog, string schema) {
            // The catalog and schema fall back to the arguments when the row has no value for
            // them.
            return new EvdeFen.Sql.SpInfo(reader.GetStringOrDefault("procedure_catalog", catalog), reader.GetStringOrDefault("procedure_schema", schema), reader.GetString("procedure_name"), reader.GetString("procedure_type_name"), null, null);
        }
        protected internal override  EvdeFen.Sql.SpParameterInfo GetProcedureParameterInfo(RowReader reader, string catalog, string schema, string procedure) {
            string catalogName = reader.GetStringOrDefault("procedure_catalog", catalog);
            string schemaName = reader.GetStringOrDefault("procedure_schema", schema);
            string procedureName = reader.GetStringOrDefault("procedure_name", procedure);
            string columnName = reader.GetString("column_name");
            string typeName = reader.GetString("sql_type_name");
            // Parameter types are resolved with ToTypeCode, not GetDataTypeCode. The size defaults
            // to 2000 and the column type to 0.
            int dataType = ToTypeCode(typeName);
            int size = reader.GetIntOrDefault("column_size", 2000);
            int columnType = reader.GetIntOrDefault("column_type", 0);
            // Catalog "DB", schema "APP", procedure "P" and parameter "X" give the qualified name
            // "[DB].[APP].[P].[@X]".
            return new EvdeFen.Sql.SpParameterInfo(reader.GetInt("ordinal_position"), StringUtil.Format("[{0}].[{1}].[{2}].[@{3}]", new string[] {catalogName, schemaName, procedureName, columnName}), catalogName, schemaName, procedureName, columnName, columnType, dataType, size, SchemaSupport.GetAdjustedLength(dataType, size), reader.GetInt("numeric_scale"), false, false, GetTypeNameForCode(dataType), null, null);
        }
        private string QuoteIfMixedCase(string name) {
            // Quotes a non-empty name that does not already start with a quote and that changes
            // when upper-cased. "Orders" and "orders" become "\"Orders\"" and "\"orders\"", while
            // "ORDERS" and "\"Mixed\"" pass through unchanged.
            if ( ! StringUtil.IsNullOrEmpty(name) && ! name.StartsWith("\"") && ! name.ToUpper().Equals(name)) {
                name = "\"" + name + "\"";
            }
            return name;
        }
        /// Queries for the Maximum Max value in a specific column.
        protected internal override  string GetIdentityValueSql(string column, string catalog, string schema, string table) {
            // The MAX is aliased with the column's own name. For example, column ID gives "SELECT
            // MAX(ID) AS ID FROM <table>".
            return StringUtil.Format("SELECT MAX({0}) AS {1} FROM {2}", new string[] {column, column, BuildTableName(new EvdeFen.Sql.SqlTable(catalog, schema, table))});
        }
        protected internal override  ObjectList3 BuildTypeInfoList() {
            // Thirteen entries are added. VARCHAR (max 4000) and CLOB (max int.MaxValue) both
            // carry DataType 16. SMALLINT appears twice: once as DataType 3 with the standard name
            // BIT, and once as DataType 10.
            ObjectList3 types = new ObjectList3();
            ProviderSettings varcharType = new ProviderSettings();
            varcharType.TypeName = "VARCHAR";
            varcharType.DataType = 16;
            varcharType.MaxSize = 4000;
            // The {0} in CreateFormat is filled from the "length" named in CreateParams.
            varcharType.CreateFormat = "VARCHAR({0})";
            varcharType.CreateParams = "length";
            varcharType.StandardTypeName = "VARCHAR";
            varcharType.IsFixed = false;
            varcharType.NoScale = true;
            varcharType.DefaultPrecision = null;
            varcharType.DefaultScale = null;
            types.Add(varcharType);
            ProviderSettings clobType = new ProviderSettings();
            clobType.TypeName = "CLOB";
            clobType.DataType = 16;
            clobType.MaxSize = int.MaxValue;
            clobType.CreateFormat = "CLOB";
            clobType.CreateParams = null;
            clobType.StandardTypeName = "VARCHAR";
            clobType.IsFixed = true;
            clobType.NoScale = true;
            clobType.DefaultPrecision = null;
            clobType.DefaultScale = null;
            types.Add(clobType);
            ProviderSettings bitType = new ProviderSettings();
            bitType.TypeName = "SMALLINT";
            bitType.DataType = 3;
            bitType.MaxSize = 5;
            bitType.CreateFormat = "SMALLINT";
            bitType.CreateParams = null;
            bitType.StandardTypeName = "BIT";
            bitType.IsFixed = true;
            bitType.NoScale = true;
            bitType.DefaultPrecision = null;
            bitType.DefaultScale = null;
            types.Add(bitType);
            ProviderSettings blobType = new ProviderSettings();
            blobType.TypeName = "BLOB";
            blobType.DataType = 1;
            blobType.MaxSize = int.MaxValue;
            blobType.CreateFormat = "BLOB";
            blobType.CreateParams = null;
            blobType.StandardTypeName = "BINARY";
            blobType.IsFixed = true;
            blobType.NoScale = true;
            blobType.DefaultPrecision = null;
            blobType.DefaultScale = null;
            types.Add(blobType);
            ProviderSettings bigintType = new ProviderSettings();
            bigintType.TypeName = "BIGINT";
            bigintType.DataType = 12;
            bigintType.MaxSize = 20;
            bigintType.CreateFormat = "BIGINT";
            bigintType.CreateParams = null;
            bigintType.StandardTypeName = "BIGINT";
            bigintType.IsFixed = true;
            bigintType.NoScale = true;
            bigintType.DefaultPrecision = null;
            bigintType.DefaultScale = null;
            types.Add(bigintType);
            ProviderSettings intType = new ProviderSettings();
            intType.TypeName = "INT";
            intType.DataType = 11;
            intType.MaxSize = 10;
            intType.CreateFormat = "INT";
            intType.CreateParams = null;
            intType.StandardTypeName = "INTEGER";
            intType.IsFixed = true;
            intType.NoScale = true;
            intType.DefaultPrecision = null;
            intType.DefaultScale = null;
            types.Add(intType);
            ProviderSettings smallintType = new ProviderSettings();
            smallintType.TypeName = "SMALLINT";
            smallintType.DataType = 10;
            smallintType.MaxSize = 5;
            smallintType.CreateFormat = "SMALLINT";
            smallintType.CreateParams = null;
            smallintType.StandardTypeName = "SMALLINT";
            smallintType.IsFixed = true;
            smallintType.NoScale = true;
            smallintType.DefaultPrecision = null;
            smallintType.DefaultScale = null;
            types.Add(smallintType);
            ProviderSettings realType = new ProviderSettings();
            realType.TypeName = "REAL";
            realType.DataType = 15;
            realType.MaxSize = 24;
            realType.CreateFormat = "REAL";
            realType.CreateParams = null;
            realType.StandardTypeName = "FLOAT";
            realType.IsFixed = true;
            realType.NoScale = true;
            realType.DefaultPrecision = null;
            realType.DefaultScale = null;
            types.Add(realType);
            ProviderSettings doubleType = new ProviderSettings();
            doubleType.TypeName = "DOUBLE";
            doubleType.DataType = 8;
            doubleType.MaxSize = 53;
            doubleType.CreateFormat = "DOUBLE";
            doubleType.CreateParams = null;
            doubleType.StandardTypeName = "DOUBLE";
            doubleType.IsFixed = true;
            doubleType.NoScale = true;
            doubleType.DefaultPrecision = null;
            doubleType.DefaultScale = null;
            types.Add(doubleType);
            ProviderSettings decimalType = new ProviderSettings();
            decimalType.TypeName = "DECIMAL";
            decimalType.DataType = 7;
            decimalType.MaxSize = 31;
            // The two placeholders take precision and then scale, in the order given by
            // CreateParams.
            decimalType.CreateFormat = "DECIMAL({0}, {1})";
            decimalType.CreateParams = "precision, scale";
            decimalType.StandardTypeName = "DECIMAL";
            decimalType.IsFixed = true;
            decimalType.NoScale = false;
            // Concatenating with "" turns the defaults into the strings "31" and "0".
            decimalType.DefaultPrecision = "" + 31;
            decimalType.DefaultScale = "" + 0;
            types.Add(decimalType);
            ProviderSettings dateType = new ProviderSettings();
            dateType.TypeName = "DATE";
            dateType.DataType = 5;
            dateType.MaxSize = 10;
            dateType.CreateFormat = "DATE";
            dateType.CreateParams = null;
            dateType.StandardTypeName = "DATE";
            dateType.IsFixed = true;
            dateType.NoScale = true;
            dateType.DefaultPrecision = null;
            dateType.DefaultScale = null;
            types.Add(dateType);
            ProviderSettings timeType = new ProviderSettings();
            timeType.TypeName = "TIME";
            timeType.DataType = 17;
            timeType.MaxSize = 8;
            timeType.CreateFormat = "TIME";
            timeType.CreateParams = null;
            timeType.StandardTypeName = "TIME";
            timeType.IsFixed = true;
            timeType.NoScale = true;
            timeType.DefaultPrecision = null;
            timeType.DefaultScale = null;
            types.Add(timeType);
            ProviderSettings timestampType = new ProviderSettings();
            timestampType.TypeName = "TIMESTAMP";
            timestampType.DataType = 6;
            timestampType.MaxSize = 32;
            timestampType.CreateFormat = "TIMESTAMP";
            timestampType.CreateParams = null;
            timestampType.StandardTypeName = "TIMESTAMP";
            timestampType.IsFixed = true;
            timestampType.NoScale = true;
            timestampType.DefaultPrecision = null;
            timestampType.DefaultScale = null;
            types.Add(timestampType);
            return types;
        }
        /// <summary>
        /// The DROP runs inside a compound block. Its empty CONTINUE HANDLER lets execution go on
        /// when SQLSTATE 42704 is raised, while any other error still propagates.
        /// </summary>
        private void DropTableIfExists(EvdeFen.Sql.SqlTable table) {
            TextBuilder script = new TextBuilder();
            script.Append("BEGIN\n");
            script.Append("  DECLARE CONTINUE HANDLER FOR SQLSTATE '42704'\n");
            script.Append("  BEGIN END;\n");
            // The {0} placeholder survives the appends and is filled with the built table name by
            // StringUtil.Format below, inside the single-quoted EXECUTE IMMEDIATE string.
            script.Append("  EXECUTE IMMEDIATE '" + "DROP TABLE {0}" + "';\n");
            script.Append("END\n");
            EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(StringUtil.Format(script.ToString(), new string[] {BuildTableName(table)}), null, EvdeFen.Sql.StatementType.UNKNOWN), 1);
            this.ExecuteAndClose(query, new EvdeFen.Sql.QueryParameterCollection(), 0);
        }
        /// <summary>
        /// Builds one MERGE statement with target alias A and source alias B. Key columns are
        /// joined with AND in the ON clause, non-key columns go into UPDATE SET, and every column
        /// is inserted. For example, names [ID, NAME] with keys [0] give "... ON (A.ID=B.ID) WHEN
        /// MATCHED THEN UPDATE SET A.NAME=B.NAME WHEN NOT MATCHED THEN INSERT (ID,NAME) VALUES
        /// (B.ID,B.NAME)".
        /// </summary>
        private string BuildMergeSql(string target, string source, ItemList<string> columnNames, int[] keyIndexes) {
            TextBuilder onClause = new TextBuilder();
            TextBuilder updateClause = new TextBuilder();
            TextBuilder insertColumns = new TextBuilder();
            TextBuilder insertValues = new TextBuilder();
            for (int i = 0; i < columnNames.Size(); i++) {
                string name = columnNames.Get(i);
                if (insertColumns.Length > 0) {
                    insertColumns.Append(",");
                }
                insertColumns.Append(QuoteIdentifierWithDot(name));
                bool isKey = false;
                // Scans the key positions once for each column and stops at the first match.
                for (int k = 0; k < keyIndexes.Length; k++) {
                    if (keyIndexes[k] == i) {
                        isKey = true;
                        if (onClause.Length > 0) {
                            onClause.Append(" AND ");
                        }
                        onClause.Append("A.").Append(QuoteIdentifierWithDot(name)).Append("=B.").Append(QuoteIdentifierWithDot(name));
                        break;
                    }
                }
                if (! isKey) {
                    if (updateClause.Length > 0) {
                        updateClause.Append(",");
                    }
                    updateClause.Append("A.").Append(QuoteIdentifierWithDot(name)).Append("=B.").Append(QuoteIdentifierWithDot(name));
                }
                if (insertValues.Length > 0) {
                    insertValues.Append(",");
                }
                insertValues.Append("B.").Append(QuoteIdentifierWithDot(name));
            }
            // When every column is a key, the update clause is empty and the WHEN MATCHED branch
            // is left out.
            return "MERGE INTO " + target + " A USING " + source + " B ON (" + onClause.ToString() + ")" + (updateClause.Length > 0 ? " WHEN MATCHED THEN UPDATE SET " + updateClause.ToString() : "") + " WHEN NOT MATCHED THEN INSERT (" + insertColumns.ToString() + ") VALUES (" + insertValues.ToString() + ")";
        }
        /// returns <tt>true</tt> if it is DB2 Driver
        public static bool GetConnectionProperty(string name) {
            // True for "db2" or "IBM.Data.DB2" in any letter case. False for null or empty names.
            return ! StringUtil.IsNullOrEmpty(name) && (StringUtil.EqualsIgnoreCase(name, "db2") || StringUtil.EqualsIgnoreCase(name, Db2AssemblyName));
        }
    }
}
