/*
 * Adapts a driver-backed connection to the schema and table-maintenance contract of
 * BaseSchemaAdapter. It reads metadata from the driver's sys_* system tables and from
 * DbConnection.GetSchema. Initialize fills capability flags, key properties and the table and view
 * type names. The type names then decide how GetTables filters sys_tables and sys_views rows, and
 * ResetCache clears them. Table listings flow through QueryTables into ReadTables, temp-table
 * creation and merging fetch the source columns with GetColumns before calling TableMerger, and
 * CreateUpsertCommand with AddRow prepares a parameterized UPSERT plus a matching DataTable for
 * batch writes.
 */
namespace App.Errors {
    using System;
    using System.Data;
    using System.Data.Common;
    
    
    internal class DriverSchemaAdapter : BaseSchemaAdapter, ILogger {
        
        /// <summary>
        /// Names of sys_tabletypes entries whose TYPE matched TABLE. It is null after construction
        /// and after ResetCache, and only LoadTableTypes assigns it. While it is null, GetTables
        /// reads sys_tables and sys_views without filtering rows by type.
        /// </summary>
        private string[] tableTypeNames = null;
        
        /// <summary>
        /// View type names, assigned in the same step as tableTypeNames. It is therefore non-null
        /// whenever that field is, but it can be an empty array when the driver listed only table
        /// types.
        /// </summary>
        private string[] viewTypeNames = null;
        
        public DriverSchemaAdapter(ConnectionSettings settings) : 
                base(settings) {
        }

        /// <summary>
        /// Base initialization runs first, then capabilities, connection settings and table types
        /// are loaded in that order. Each of the three loaders logs its own query failures instead
        /// of throwing, so a driver lacking SYS_SQLINFO or sys_tabletypes still finishes with
        /// default values.
        /// </summary>
        protected internal override void Initialize(bool reload) {
            base.Initialize(reload);
            this.ara = this.LoadCapabilities(this.z());
            this.arb = this.ConfigureSettings(this.pr());
            this.LoadTableTypes();
        }
        
        /// <summary>
        /// LoadTableTypes is the only place that refills the two arrays, and it is called from
        /// Initialize. After a reset, GetTables stays unfiltered until Initialize runs again.
        /// </summary>
        public override void ResetCache() {
            base.ResetCache();
            this.viewTypeNames = null;
            this.tableTypeNames = null;
        }

        /// <summary>
        /// Specifying the catalog list of database tables.
        /// </summary>
        public override CatalogInfo[] GetCatalogs() {
            this.m();
            // The alias exposes the driver's CatalogName column under the TABLE_CATALOG name.
            CatalogInfo[] catalogs = this.q(this.c("SELECT CatalogName as TABLE_CATALOG FROM sys_catalogs", null));
            return catalogs;
        }
        
        /// <summary>
        /// Specifying the schema list of database tables.
        /// </summary>
        /// <param name="catalog">
        /// The catalog name.
        /// </param>
        public override SchemaInfo[] GetSchemas(string catalog) {
            this.m();
            // The SQL has no WHERE clause, so every schema row is fetched; the catalog argument is
            // handed to b together with the rows instead.
            SchemaInfo[] schemas = this.b(this.c("SELECT SchemaName as TABLE_SCHEMA, CatalogName as TABLE_CATALOG FROM sys_schemas", null), catalog);
            return schemas;
        }
        
        /// <summary>
        /// Specifying the column list that belongs to the specified table.
        /// </summary>
        /// <param name="catalog">
        /// The catalog name.
        /// </param>
        /// <param name="schema">
        /// The schema name.
        /// </param>
        /// <param name="table">
        /// The table name of which the column is a member.
        /// </param>
        public override ColumnInfo[] GetColumns(string catalog, string schema, string table) {
            this.m();
            string message = "Invoking getColumns({0}, {1}, {2})";
            SchemaRowReader reader;
            ColumnInfo[] columns;
            string[] args = new string[3];
            args[0] = catalog;
            args[1] = schema;
            args[2] = table;
            this.W(RequestHelpers.tA(message, args), BaseSchemaAdapter.aqx);
            DbConnection connection = this.ary;
            string collection = "Columns";
            // A second array carries the same three values as positional restrictions for the
            // Columns schema collection, in catalog, schema, table order.
            args = new string[3];
            args[0] = catalog;
            args[1] = schema;
            args[2] = table;
            // The rows are wrapped in a SchemaRowReader and passed to s with an empty string list
            // and the original three names.
            reader = new SchemaRowReader(connection.GetSchema(collection, args));
            columns = this.s(reader, new ResultList<string>(), catalog, schema, table);
            return columns;
        }

        protected internal override TableInfo[] GetTables(string catalog, string schema, bool isTable) {
            string message = "Invoking getTables({0}, {1}, {2})";
            SqlBuilder filter;
            TableInfo[] found;
            TableInfo[] result;
            string[] args = new string[3];
            args[0] = catalog;
            args[1] = schema;
            args[2] = isTable.ToString();
            this.W(RequestHelpers.tA(message, args), BaseSchemaAdapter.aqx);
            // The filter text is built once and appended to whichever query runs below. Single
            // quotes in names are doubled to stay inside the literal, so O'Hara is written as
            // 'O''Hara'.
            filter = new SqlBuilder();
            if (!RequestHelpers.wU(catalog)) {
                filter.rT(" WHERE CatalogName=\'").rT(catalog.Replace("'", "''")).rT("\'");
            }
            // The branch on filter.V() decides whether the schema condition continues with AND or
            // opens the clause with WHERE. Catalog "c" with schema "s" gives " WHERE
            // CatalogName='c' AND SchemaName='s'".
            if (!RequestHelpers.wU(schema)) {
                if (filter.V() > 0) {
                    filter.rT(" AND ");
                }
                else {
                    filter.rT(" WHERE ");
                }
                filter.rT("SchemaName=\'").rT(schema.Replace("'", "''")).rT("\'");
            }
            // With no loaded type names, tables come from sys_tables and views from sys_views, and
            // ReadTables receives null, so it keeps every row.
            if (this.tableTypeNames == null) {
                if (isTable) {
                    result = this.QueryTables(("SELECT * FROM sys_tables" + filter), null);
                }
                else {
                    result = this.QueryTables(("SELECT * FROM sys_views" + filter), null);
                }
            }
            else {
                if (isTable) {
                    result = this.QueryTables(("SELECT * FROM sys_tables " + filter), this.tableTypeNames);
                }
                else {
                    // With type names loaded, views are first sought among sys_tables rows whose
                    // TableType is a view type name. sys_views is queried only when that search
                    // finds nothing.
                    found = this.QueryTables(("SELECT * FROM sys_tables " + filter), this.viewTypeNames);
                    if (found != null && found.Length > 0) {
                        result = found;
                    }
                    else {
                        // An empty view-name array is turned into null because ReadTables drops
                        // every row for an empty list but keeps every row for null.
                        found = this.QueryTables(("SELECT * FROM sys_views" + filter), ((this.viewTypeNames.Length > 0) ? this.viewTypeNames : null));
                        result = found;
                    }
                }
            }
            return result;
        }

        protected internal override string GetProviderName() {
            // A non-empty providername property overrides the built-in default. A null arc or an
            // empty property falls back to the default.
            if (this.arc != null) {
                string name = this.arc.nu("providername");
                if (!RequestHelpers.wU(name)) {
                    return name;
                }
            }
            return "EvdeFenDriver";
        }

        protected internal override string GetDefaultCatalog(LookupMap<string, string> properties) {
            string catalog = null;
            return catalog;
        }

        protected internal override ConnectionBuilder CreateEntity(string text, string name, LookupMap<string, string> properties) {
            // Only the text argument reaches ConnectionBuilder.H; the name and properties are not
            // read here.
            ConnectionBuilder builder = ConnectionBuilder.H(text);
            return builder;
        }

        protected internal override ColumnInfo BuildColumnInfo(SchemaRowReader row, ResultList<string> extra, string catalog, string schema, string table) {
            // The first three names come from the row, with the method's catalog, schema and table
            // arguments given as fallbacks.
            string catalogName = row.x("table_catalog", catalog);
            string schemaName = row.x("table_schema", schema);
            string tableName = row.x("table_name", table);
            string columnName = row.x("column_name");
            int dataType = this.nT(row.x("data_type"));
            bool isIdentity = (row.e("is_identity", 0) > 0);
            // The nested calls feed each read into the next as its second argument:
            // datetime_precision wraps numeric_precision, which wraps character_maximum_length,
            // whose fallback is the literal 2000.
            int size = row.e("datetime_precision", row.e("numeric_precision", row.e("character_maximum_length", 2000)));
            string systemType = this.pO(-99, row.x("data_type"));
            // Entries are added in alternating name and value order, the same pair layout that
            // ReadTables uses for extra table columns.
            ResultList<string> properties = new ResultList<string>();
            properties.Add("SystemDataType");
            properties.Add(BaseSchemaAdapter.tW(dataType));
            properties.Add("isSearchable");
            properties.Add(systemType);
            ColumnInfo column;
            // For data type code 3, the size read above is replaced with 1 before DataTypeMapper.b
            // and the ColumnInfo constructor see it.
            if (dataType == 3) {
                size = 1;
            }
            // Nullability comes from is_nullable with false as the fallback argument. The ordinal
            // position and numeric scale are read from the same row.
            column = new ColumnInfo(row.e("ordinal_position"), catalogName, schemaName, tableName, columnName, dataType, 0, size, DataTypeMapper.b(dataType, size), row.e("numeric_scale"), false, true, false, RequestHelpers.vd(row.x("is_nullable"), false), row.W("IS_READONLY"), row.W("IS_KEY"), isIdentity, null, null, properties);
            return column;
        }

        protected internal override RowValues CreateEmptyRow() {
            RowValues row = null;
            return row;
        }

        protected internal override object ConvertValue(object value, int sourceType, int targetType) {
            // Only a DateValue is replaced, by the result of K().vi(). Any other value, null
            // included, is returned as passed.
            if (value is DateValue) {
                value = ((DateValue)value).K().vi();
            }
            return value;
        }

        public override WMA PrepareAlterTable(QueryResult source, ProjectionList table, ConversionContext context) {
            // Every adjustment below is made on the object returned by context.x(), and that
            // object is what reaches the base call. context itself is only read again for w.
            ConversionContext options = context.x();
            WMA result;
            if (options.d(1)) {
                if (options.f(1)) {
                    // A non-zero k is reset to 0 when a(6) does not hold, and a warning is logged.
                    // The warning text ties this to missing drop-table and rename-table
                    // capabilities.
                    if (options.k != 0 && !this.a(6)) {
                        options.k = 0;
                        this.i(BaseSchemaAdapter.aqw, "", "The \'RENAME BACKUP MANAGER\' is disabled, because it requires drop table and rename table capabilities.", new string[0]);
                    }
                }
                if (options.f(32)) {
                    // -33 is ~32 in two's complement, so this clears the bit worth 32 and keeps
                    // all others. For example, V = 33 becomes 1.
                    options.V &= -33;
                    this.i(BaseSchemaAdapter.aqw, "", "The column data type alteration is disabled.", new string[0]);
                }
            }
            // This second group is evaluated only when l is greater than 1.
            if (options.l > 1) {
                if (options.d(2)) {
                    if (options.e(1)) {
                        // Same pattern as the first group, but gated by a(7); the warning names
                        // create, drop and rename table capabilities.
                        if (options.k != 0 && !this.a(7)) {
                            options.k = 0;
                            this.i(BaseSchemaAdapter.aqw, "", "The \'ROWS BACKUP MANAGER\' is disabled, because it requires create table, drop table and rename table capabilities.", new string[0]);
                        }
                    }
                }
                // O is the CapabilityInfo flag that LoadCapabilities sets from the
                // support_transaction row. When O is off, w is forced to 0 rather than copied from
                // the caller's context.
                if (this.z().O) {
                    options.w = context.w;
                }
                else {
                    options.w = 0;
                }
            }
            result = base.PrepareAlterTable(source, table, options);
            return result;
        }

        public override ProjectionList CreateTempTable(ProjectionList source, ProjectionList temp, bool dropExisting) {
            // The temp names are rebuilt from temp, each part passed through W. This rebuilt
            // object, not temp, is what gets dropped, created and returned.
            ProjectionList tempTable = new ProjectionList(this.W(temp.i()), this.W(temp.H()), this.W(temp.R()));
            string tableName;
            string sql;
            CommandDefinition command;
            ColumnInfo[] columns;
            // A failed drop is only logged, and creation still goes ahead.
            if (dropExisting) {
                tableName = tempTable.j();
                sql = RequestHelpers.tW("DROP TABLE IF EXISTS {0}", tableName);
                command = new CommandDefinition(sql, null, CommandKind.DropTable);
                try {
                    this.d(new CommandRequest(command, 1), null, 0);
                }
                catch (System.Exception ex) {
                    int level = BaseSchemaAdapter.aqw;
                    string message = "Unable to drop the temp table[{0}], error: {1}";
                    string[] args = new string[2];
                    args[0] = tableName;
                    args[1] = RequestHelpers.Ah(ex);
                    this.f(level, message, args);
                }
            }
            try {
                // The name check runs inside the try. Its exception, like a column lookup or
                // TableMerger.G failure, is rethrown through ErrorFactory.L with the provider name
                // and the temp table name.
                bool valid = ((((source != null) 
                            && !RequestHelpers.wU(source.R())) 
                            && (tempTable != null)) 
                            && !RequestHelpers.wU(tempTable.R()));
                if (!valid) {
                    throw new System.Exception("Lack of the original table name or temp table name.");
                }
                // The temp table is created from the source table's current column list, which
                // must contain at least one column.
                columns = this.GetColumns(source.i(), source.H(), source.R());
                if (columns == null || columns.Length < 1) {
                    throw new System.Exception("Lack of the column information.");
                }
                TableMerger.G(this, tempTable, columns);
            }
            catch (System.Exception ex) {
                string providerName = this.GetProviderName();
                string message = "Failed to create the temp table \'{0}\'. Error message: [{1}].";
                object[] args = new object[2];
                args[0] = ((tempTable == null) 
                            ? "" : tempTable.j());
                args[1] = RequestHelpers.Ah(ex);
                throw ErrorFactory.L(providerName, message, args);
            }
            return tempTable;
        }

        public override void MergeTempTable(ProjectionList source, ProjectionList temp) {
            ColumnInfo[] columns;
            System.Exception error;
            ProjectionList tempTable;
            string reason;
            // Name validation happens before anything else. Because no names can be trusted at
            // this point, the error reports both tables as UNKNOWN.
            bool valid = ((((source != null) 
                        && !RequestHelpers.wU(source.R())) 
                        && (temp != null)) 
                        && !RequestHelpers.wU(temp.R()));
            object[] args;
            if (!valid) {
                string providerName = this.GetProviderName();
                string message = "Failed to merge temp table \'{0}\' to table \'{1}\'. Error message: [{2}].";
                args = new object[3];
                args[0] = "UNKNOWN";
                args[1] = "UNKNOWN";
                args[2] = "Both the source table name and the temp table name are required.";
                throw ErrorFactory.L(providerName, message, args);
            }
            columns = null;
            error = null;
            tempTable = new ProjectionList(this.W(temp.i()), this.W(temp.H()), this.W(temp.R()));
            // The inner catch keeps any GetColumns exception so that the finally block can report
            // it. A null or empty column list raises the merge error either way, and the caught
            // exception's text takes precedence over the generic reason.
            try {
                try {
                    columns = this.GetColumns(source.i(), source.H(), source.R());
                }
                catch (System.Exception ex) {
                    error = ex;
                }
            }
            finally {
                if (columns == null || columns.Length == 0) {
                    reason = "Failed to retrieve the source table schema";
                    string providerName = this.GetProviderName();
                    string message = "Failed to merge temp table \'{0}\' to table \'{1}\'. Error message: [{2}].";
                    args = new object[3];
                    args[0] = source.j();
                    args[1] = this.nh(tempTable);
                    args[2] = ((error != null) 
                                ? RequestHelpers.Ah(error) : reason);
                    throw ErrorFactory.L(providerName, message, args);
                }
            }
            try {
                // TableMerger.v runs only once columns are known. Its failures are wrapped with
                // the source and temp names in the same message pattern.
                TableMerger.v(this, source, columns, tempTable);
            }
            catch (System.Exception ex) {
                string providerName = this.GetProviderName();
                string message = "Failed to merge temp table \'{0}\' to table \'{1}\'. Error message: [{2}].";
                args = new object[3];
                args[0] = source.j();
                args[1] = this.nh(tempTable);
                args[2] = RequestHelpers.Ah(ex);
                throw ErrorFactory.L(providerName, message, args);
            }
        }

        /// <summary>
        /// Makes an insert statement and schema data table for batch processing.
        /// </summary>
        /// <param name="table">
        /// The table name.
        /// </param>
        /// <param name="columns">
        /// The table columns.
        /// </param>
        /// <param name="schemaTable">
        /// The schema data table.
        /// </param>
        public override DbCommand CreateUpsertCommand(ProjectionList table, ColumnInfo[] columns, out DataTable schemaTable) {
            // Each column name is passed through dialect.k into the column list, and a placeholder
            // built from "@p" plus its 1-based position goes into the value list. Columns A and B
            // give "UPSERT INTO t (A,B) VALUES (...)" with placeholders from @p1 and @p2.
            SqlDialect dialect = this.arw;
            SqlBuilder columnList = new SqlBuilder();
            SqlBuilder valueList = new SqlBuilder();
            for (int index = 0; index < columns.Length; index++) {
                ColumnInfo column = columns[index];
                if (columnList.V() > 0) {
                    columnList.rT(",");
                    valueList.rT(",");
                }
                columnList.rT(dialect.k(column.XJ()));
                valueList.rT(new SqlParameter(("@p" + (index + 1))).k(dialect));
            }
            string tableName = this.nh(table);
            string sql = "UPSERT INTO " + tableName + " (" + columnList + ") VALUES (" + valueList + ")";
            this.pQ();
            DbCommand command = this.L().CreateCommand();
            command.CommandText = sql;
            // UpdateRowSource.None means no output parameters or returned rows are copied back
            // into the source DataRow after each execution.
            command.UpdatedRowSource = UpdateRowSource.None;
            schemaTable = new DataTable();
            // The parameters are named p1, p2 and so on, without the @ prefix, and are bound by
            // SourceColumn to the column of the same name. schemaTable receives one object-typed
            // column per parameter in the same order, so parameter i and DataTable column i
            // describe the same table column.
            for (int index = 0; index < columns.Length; index++) {
                ColumnInfo column = columns[index];
                DbParameter parameter = command.CreateParameter();
                parameter.SourceColumn = column.XJ();
                parameter.ParameterName = ("p" + (index + 1));
                command.Parameters.Add(parameter);
                schemaTable.Columns.Add(new DataColumn(column.XJ(), typeof(object)));
            }
            return command;
        }
        
        /// <summary>
        /// Adds a row on datatable that is created by createInsert.
        /// </summary>
        /// <param name="targetStructure">
        /// The schema data table.
        /// </param>
        /// <param name="values">
        /// The row values.
        /// </param>
        public override void AddRow(DataTable targetStructure, object[] values) {
            // The values array must follow the column order of the DataTable built by
            // CreateUpsertCommand. DataRowCollection.Add throws ArgumentException when the array
            // has more items than the table has columns.
            targetStructure.Rows.Add(values);
        }

        protected internal override ILogger CreateLogger() {
            // The Verbosity property can override the default level aqv. A ServiceException thrown
            // by vR is swallowed, which leaves the default level in place.
            string verbosity = this.arc.nu("Verbosity");
            int level = BaseSchemaAdapter.aqv;
            ILogger logger;
            if (!RequestHelpers.wU(verbosity)) {
                try {
                    level = RequestHelpers.vR(verbosity, level);
                }
                catch (ServiceException) {
                }
            }
            logger = new hY(((BaseSchemaAdapter)(this)), this.arc.YT(), level, this.GetLogMode());
            return logger;
        }

        /// <summary>
        /// sys_tabletypes rows are split by TYPE: names typed TABLE go to the table list, names
        /// typed VIEW go to the view list, and all other types are ignored.
        /// </summary>
        private void LoadTableTypes() {
            QueryResult result = null;
            CommandRequest request;
            ColumnIndexMap indexes;
            int nameIndex;
            int typeIndex;
            DataRow2 tableTypes;
            DataRow2 viewTypes;
            string name;
            string type;
            try {
                request = new CommandRequest(CommandDefinition.L("SELECT * FROM sys_tabletypes"), 1);
                result = this.J(request, new CommandParameters(), 0);
                indexes = new ColumnIndexMap(result.YX());
                nameIndex = indexes.e("NAME", null);
                typeIndex = indexes.e("TYPE", null);
                // If either the NAME or TYPE column is missing, no row is read and both fields
                // keep their previous values.
                if (nameIndex > -1 && typeIndex > -1) {
                    tableTypes = new DataRow2();
                    viewTypes = new DataRow2();
                    while (result.YO()) {
                        name = ((string)(result.pl(nameIndex, 16)));
                        type = ((string)(result.pl(typeIndex, 16)));
                        if (RequestHelpers.vF("TABLE", type)) {
                            tableTypes.Add(name);
                        }
                        else if (RequestHelpers.vF("VIEW", type)) {
                            viewTypes.Add(name);
                        }
                    }
                    // Both arrays are assigned together, and only when at least one name was
                    // found. An empty result therefore leaves GetTables unfiltered.
                    if (tableTypes.L() > 0 || viewTypes.L() > 0) {
                        this.tableTypeNames = ((string[])(tableTypes.ToArray(typeof(string))));
                        this.viewTypeNames = ((string[])(viewTypes.ToArray(typeof(string))));
                    }
                }
            }
            catch (System.Exception ex) {
                int level = BaseSchemaAdapter.aqw;
                string message = "Unable to get the tabletypes from the evdefen driver. Error: {0}";
                string[] args = new string[1];
                args[0] = ex.Message;
                this.f(level, message, args);
            }
            finally {
                // Exceptions from Yw are discarded so that they cannot replace the outcome of the
                // query.
                try {
                    if (result != null) {
                        result.Yw();
                    }
                }
                catch (System.Exception) {
                }
            }
        }
        
        private int GetLogMode() {
            // Flag 16 is tested before flag 8. With both set the mode is 1, with only 8 it is 2,
            // and with neither it stays 3.
            int mode = 3;
            if (this.R(16)) {
                mode = 1;
            }
            else if (this.R(8)) {
                mode = 2;
            }
            return mode;
        }
        
        /// <summary>
        /// Reads name and value pairs from SYS_SQLINFO and updates the passed object in place; the
        /// same object is returned. Rows with a null value, and names other than the two recognized
        /// ones, change nothing.
        /// </summary>
        private CapabilityInfo LoadCapabilities(CapabilityInfo capabilities) {
            QueryResult result = null;
            CommandRequest request;
            ColumnIndexMap indexes;
            int nameIndex;
            int valueIndex;
            string name;
            string value;
            try {
                request = new CommandRequest(CommandDefinition.L("SELECT * FROM SYS_SQLINFO"), 1);
                result = this.J(request, new CommandParameters(), 0);
                indexes = new ColumnIndexMap(result.YX());
                nameIndex = indexes.e("NAME", null);
                valueIndex = indexes.e("VALUE", null);
                if (nameIndex > -1 && valueIndex > -1) {
                    while (result.YO()) {
                        name = ((string)(result.pl(nameIndex, 16)));
                        value = ((string)(result.pl(valueIndex, 16)));
                        if (value != null) {
                            if (RequestHelpers.vF("support_transaction", name)) {
                                // O becomes true only when the value matches YES; any other text
                                // sets it to false.
                                capabilities.O = RequestHelpers.vF(value, "YES");
                            }
                            else if (RequestHelpers.vF("sql_cap", name)) {
                                // The sql_cap value is passed to hf with a comma separator, and
                                // the result is stored in y.
                                capabilities.y = RequestHelpers.hh(value, true, ',');
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                int level = BaseSchemaAdapter.aqw;
                string message = "Unable to get the capabilities from the evdefen driver. Error: {0}";
                string[] args = new string[1];
                args[0] = ex.Message;
                this.f(level, message, args);
            }
            finally {
                try {
                    if (result != null) {
                        result.Yw();
                    }
                }
                catch (System.Exception) {
                }
            }
            // After a failure, the object comes back with whatever fields were set before the
            // error.
            return capabilities;
        }
        
        private ConnectionSettings2 ConfigureSettings(ConnectionSettings2 settings) {
            // q and o are set to true. V receives the KEY_PROPERTIES list, which GetKeyProperties
            // returns as an empty array rather than null when the query fails or yields nothing.
            settings.q = true;
            settings.V = this.GetKeyProperties(this);
            settings.o = true;
            return settings;
        }
        
        private string[] GetKeyProperties(DriverConnection connection) {
            QueryResult result = null;
            string value = null;
            string[] properties;
            try {
                // Only the first returned row is used, and its text comes from ns(1).
                result = connection.J(new CommandRequest(CommandDefinition.L("SELECT Name, Value FROM sys_sqlinfo WHERE Name = \'KEY_PROPERTIES\'"), 1), new CommandParameters(), 0);
                if (result.YO()) {
                    value = ((string)(result.ns(1)));
                }
            }
            catch (System.Exception ex) {
                int level = 2;
                string source = "";
                string message = "Executing \"SELECT * FROM sys_sqlinfo WHERE Name = \'KEY_PROPERTIES\'\" query is failed. Error: {0}";
                string[] args = new string[1];
                args[0] = RequestHelpers.Ah(ex);
                // The failure is logged at level 2 and answered with an empty array; the finally
                // block still runs.
                this.i(level, source, message, args);
                return new string[0];
            }
            finally {
                if (result != null) {
                    try {
                        result.Yw();
                    }
                    catch (System.Exception) {
                    }
                }
            }
            // The raw value is passed through wo and then split by hf on commas. A null or empty
            // outcome is normalized to an empty array.
            properties = RequestHelpers.hf(RequestHelpers.wo(value), true, ",");
            if (properties == null || properties.Length == 0) {
                return new string[0];
            }
            return properties;
        }
        
        /// <summary>
        /// Unlike the startup loaders, this method lets query exceptions propagate to the GetTables
        /// caller. The finally block only calls Yw on a result it obtained.
        /// </summary>
        private TableInfo[] QueryTables(string sql, string[] tableTypes) {
            QueryResult result = null;
            try {
                result = this.J(new CommandRequest(new CommandDefinition(sql, null, CommandKind.Select), 1), new CommandParameters(), 0);
                TableInfo[] tables = this.ReadTables(result, tableTypes);
                this.W(("Success getTables. tableCount:" + tables.Length.ToString()), BaseSchemaAdapter.aqx);
                return tables;
            }
            finally {
                if (result != null) {
                    result.Yw();
                }
            }
        }
        
        private TableInfo[] ReadTables(QueryResult result, string[] tableTypes) {
            // Result columns are located by name. Any column that is not one of the five known
            // names is kept as an extra property, and a known column that is absent yields "" in
            // every row.
            ResultList<TableInfo> tables = new ResultList<TableInfo>();
            if (result != null) {
                ColumnInfo[] columns = result.YX();
                int catalogIndex = -1;
                int schemaIndex = -1;
                int nameIndex = -1;
                int typeIndex = -1;
                int descriptionIndex = -1;
                ResultList<string> extraNames = new ResultList<string>();
                ResultList<int> extraIndexes = new ResultList<int>();
                if (columns != null) {
                    for (int index = 0; index < columns.Length; index++) {
                        ColumnInfo column = columns[index];
                        if (RequestHelpers.vF("CatalogName", column.d())) {
                            catalogIndex = index;
                        }
                        else if (RequestHelpers.vF("SchemaName", column.d())) {
                            schemaIndex = index;
                        }
                        else if (RequestHelpers.vF("TableName", column.d())) {
                            nameIndex = index;
                        }
                        else if (RequestHelpers.vF("TableType", column.d())) {
                            typeIndex = index;
                        }
                        else if (RequestHelpers.vF("Description", column.d())) {
                            descriptionIndex = index;
                        }
                        else {
                            extraNames.Add(column.d());
                            extraIndexes.Add(index);
                        }
                    }
                }
                while (result.YO()) {
                    string catalog = ((catalogIndex != -1) 
                                ? ((string)(result.pl(catalogIndex, 16))) : "");
                    string schema = ((schemaIndex != -1) 
                                ? ((string)(result.pl(schemaIndex, 16))) : "");
                    string name = ((nameIndex != -1) 
                                ? ((string)(result.pl(nameIndex, 16))) : "");
                    string type = ((typeIndex != -1) 
                                ? ((string)(result.pl(typeIndex, 16))) : "");
                    string description = ((descriptionIndex != -1) 
                                ? ((string)(result.pl(descriptionIndex, 16))) : "");
                    // A null list keeps every row and an empty list drops every row. Otherwise a
                    // row is kept when its TableType matches any listed name.
                    if (tableTypes != null) {
                        bool matched = false;
                        for (int index = 0; index < tableTypes.Length; index++) {
                            if (RequestHelpers.vF(type, tableTypes[index])) {
                                matched = true;
                                break;
                            }
                        }
                        if (!matched) {
                            continue;
                        }
                    }
                    ResultList<string> properties = null;
                    // Extra columns are stored as name and value pairs. For example, Owner at
                    // index 5 and Created at index 6 give [Owner, value5, Created, value6]. With
                    // no extra columns, properties stays null.
                    if (extraNames.m() > 0) {
                        properties = new ResultList<string>();
                        for (int index = 0; index < extraNames.m(); index++) {
                            properties.Add(extraNames.XC(index));
                            properties.Add(((string)(result.pl(extraIndexes.XC(index), 16))));
                        }
                    }
                    tables.Add(new TableInfo(catalog, schema, name, type, null, description, false, properties));
                }
            }
            TableInfo[] list = tables.d(typeof(TableInfo));
            return list;
        }
    }
}
