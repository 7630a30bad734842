/*
 * Implements a data-access layer whose transactions, metadata lookups, DDL and queries are carried
 * out by running named .rsd scripts found either as files under the connection's location or as
 * resources of the schema instance, falling back to the next layer in the chain when a script is
 * absent. Every script call goes through ExecuteQueryRows with a PropertyMap of inputs such as
 * Verb, CatalogName, SchemaName or TableName, and the returned rows are turned into TableInfo,
 * ColumnInfo, IndexInfo or procedure records. Some methods merge their rows with those from the
 * next layer, while others use it only as a fallback. GetColumns and Connect can also generate
 * per-table schema files when the GenerateSchemaFiles connection property asks for it. The
 * generatingSchema flag stops one generation run from starting another on the same instance.
 */
using EvdeFen.Sql;
using System;
using System.Collections;

namespace App.Messaging {
    /// <summary>
    /// Chain-of-responsibility layer: most overrides first look for their own script and otherwise
    /// forward the call to NextDataAccess, so layer order decides which source wins.
    /// </summary>
    internal class ScriptConnection : DataAccessBase {
        /// <summary>
        /// Values of the GenerateSchemaFiles connection property, which GetColumns and Connect
        /// compare without regard to case; any other value, including a missing one, generates
        /// nothing.
        /// </summary>
        public const string GenerateNever = "Never";
        public const string GenerateOnUse = "OnUse";
        public const string GenerateOnStart = "OnStart";
        /// <summary>
        /// Column attribute names passed to GetExtraInfo by BuildColumnInfos; filled once by
        /// EnsureKnownColumnAttributes and shared by all instances.
        /// </summary>
        private static string[] knownColumnAttributes;
        /// <summary>
        /// Re-entrancy guard for schema generation: set before GetColumns or Connect starts
        /// generating files and cleared in a finally block, so a nested call on this instance skips
        /// generation instead of recursing.
        /// </summary>
        private bool generatingSchema;

        public ScriptConnection(EvdeFen.Sql.IDataConnection connection, EvdeFen.Sql.IDataAccess next) : base(connection, next) {
        }

        /// <summary>
        /// Asks sys_transaction.rsd with Verb GETAUTOCOMMIT and reads the "autocommit" value of the
        /// first returned row; with no rows, an unparseable value, or no script and no next layer,
        /// the result is true.
        /// </summary>
        public override bool GetAutoCommit() {
            string script = "sys_transaction.rsd";
            // The script counts as present if it exists as a file under the connection location or
            // as a resource of the schema instance; the same two-way test is used by every
            // script-driven method below.
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                PropertyMap input = new PropertyMap();
                input.Set("Verb", "GETAUTOCOMMIT");
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                ItemList<DataRow2> rows = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
                if (rows != null && rows.Size() > 0) {
                    return StringUtil.ToBoolean(rows.Get(0).GetValue("autocommit"), true);
                }
            } else if (NextDataAccess != null) {
                return NextDataAccess.GetAutoCommit();
            }
            return true;
        }

        /// <summary>
        /// Sends SETAUTOCOMMIT with the flag written as the text "true" or "false"; with no script
        /// and no next layer the call does nothing.
        /// </summary>
        public override void SetAutoCommit(bool autoCommit) {
            string script = "sys_transaction.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                PropertyMap input = new PropertyMap();
                input.Set("Verb", "SETAUTOCOMMIT");
                input.Set("AutoCommit", autoCommit ? "true" : "false");
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
            } else if (NextDataAccess != null) {
                NextDataAccess.SetAutoCommit(autoCommit);
            }
        }

        /// <summary>
        /// Begins a transaction through the BEGIN verb of sys_transaction.rsd; the script takes
        /// precedence over the next layer, which is only called when the script is missing.
        /// </summary>
        public override void BeginTransaction() {
            string script = "sys_transaction.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                PropertyMap input = new PropertyMap();
                input.Set("Verb", "BEGIN");
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
            } else if (NextDataAccess != null) {
                NextDataAccess.BeginTransaction();
            }
        }

        /// <summary>
        /// Commits through the COMMIT verb of the same script, or forwards to the next layer when
        /// the script is missing; silently does nothing if neither exists.
        /// </summary>
        public override void CommitTransaction() {
            string script = "sys_transaction.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                PropertyMap input = new PropertyMap();
                input.Set("Verb", "COMMIT");
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
            } else if (NextDataAccess != null) {
                NextDataAccess.CommitTransaction();
            }
        }

        /// <summary>
        /// Rolls back through the ROLLBACK verb, following the same script-then-next-layer rule as
        /// the other transaction methods.
        /// </summary>
        public override void RollbackTransaction() {
            string script = "sys_transaction.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                PropertyMap input = new PropertyMap();
                input.Set("Verb", "ROLLBACK");
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
            } else if (NextDataAccess != null) {
                NextDataAccess.RollbackTransaction();
            }
        }

        /// <summary>
        /// Unlike the setter, reading the isolation level never uses a script: it always asks the
        /// next layer and returns -1 when there is none.
        /// </summary>
        public override int GetIsolationLevel() {
            if (NextDataAccess != null) {
                return NextDataAccess.GetIsolationLevel();
            }
            return -1;
        }

        /// <summary>
        /// Translates the numeric level into the text the script expects and sends it with Verb
        /// SETISOLATIONLEVEL; without the script the number is passed unchanged to the next layer.
        /// </summary>
        public override void SetIsolationLevel(int level) {
            string script = "sys_transaction.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                PropertyMap input = new PropertyMap();
                input.Set("Verb", "SETISOLATIONLEVEL");
                switch (level) {
                    case 256: {
                        input.Set("IsolationLevel", "READ UNCOMMITTED");
                        break;
                    }
                    // -1 shares the REPEATABLE READ branch with 65536, so a level of -1 as
                    // returned by GetIsolationLevel with no next layer is sent as REPEATABLE READ.
                    case -1:
                    case 65536: {
                        input.Set("IsolationLevel", "REPEATABLE READ");
                        break;
                    }
                    case 4096: {
                        input.Set("IsolationLevel", "READ COMMITTED");
                        break;
                    }
                    case 1048576: {
                        input.Set("IsolationLevel", "SERIALIZABLE");
                        break;
                    }
                    // Any level outside the five listed values fails here, but only when the
                    // script exists; without the script an unknown value reaches the next layer
                    // unchecked.
                    default: {
                        throw new MirorelException("ConnectionException", ErrorFactory2.Format("Feature is not supported."));
                    }
                }
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
            } else if (NextDataAccess != null) {
                NextDataAccess.SetIsolationLevel(level);
            }
        }

        public override void Reset() {
        }

        /// <summary>
        /// Collects catalog names from the next layer first and appends one name per
        /// sys_catalogs.rsd row, so duplicates between the two sources are kept.
        /// </summary>
        public override string[] GetCatalogs() {
            ItemList<string> catalogs = new ItemList<string>();
            if (NextDataAccess != null) {
                string[] nextCatalogs = NextDataAccess.GetCatalogs();
                if (nextCatalogs != null) {
                    foreach (string catalog in nextCatalogs) {
                        catalogs.Add(catalog);
                    }
                }
            }
            string script = "sys_catalogs.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                ItemList<DataRow2> rows = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, (PropertyMap)null, 0, RecordState.Detached);
                if (rows != null) {
                    using (ItemEnumerator2<DataRow2> enumerator = rows.Enumerate()) {
                        while (enumerator.MoveNext()) {
                            DataRow2 row = enumerator.Current;
                            catalogs.Add(row.GetValue("BaseCatalogName"));
                        }
                    }
                }
            } else {
                // A missing sys_catalogs.rsd throws even when the next layer already returned
                // catalogs, so the script is required for this call to succeed.
                throw ErrorFactory2.Create("ConnectionException", "Invalid object name '{0}'.", script);
            }
            return catalogs.ToArray(typeof(string));
        }

        /// <summary>
        /// Like GetCatalogs, concatenates the next layer's schemas with one SchemaInfo per
        /// sys_schemas.rsd row and throws if that script is missing.
        /// </summary>
        public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog) {
            ItemList<EvdeFen.Sql.SchemaInfo> schemas = new ItemList<EvdeFen.Sql.SchemaInfo>();
            if (NextDataAccess != null) {
                EvdeFen.Sql.SchemaInfo[] nextSchemas = NextDataAccess.GetSchemas(catalog);
                if (nextSchemas != null) {
                    foreach (EvdeFen.Sql.SchemaInfo schema in nextSchemas) {
                        schemas.Add(schema);
                    }
                }
            }
            string script = "sys_schemas.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                PropertyMap input = new PropertyMap();
                // The catalog filter is passed to the script only when given; a null catalog
                // leaves CatalogName unset and filtering is up to the script.
                if (catalog != null) {
                    input.Set("CatalogName", catalog);
                }
                ItemList<DataRow2> rows = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Detached);
                if (rows != null) {
                    using (ItemEnumerator2<DataRow2> enumerator = rows.Enumerate()) {
                        while (enumerator.MoveNext()) {
                            DataRow2 row = enumerator.Current;
                            // Every non-null attribute of the row travels with the schema as extra
                            // properties, including the catalog and schema names themselves.
                            PropertyMap extra = ToPropertyMap(row);
                            schemas.Add(new EvdeFen.Sql.SchemaInfo(row.GetValue("BaseCatalogName"), row.GetValue("BaseSchemaName"), extra));
                        }
                    }
                }
            } else {
                throw ErrorFactory2.Create("ConnectionException", "Invalid object name '{0}'.", script);
            }
            return schemas.ToArray(typeof(EvdeFen.Sql.SchemaInfo));
        }

        /// <summary>
        /// The script result wins whenever sys_tables.rsd exists, even if it is empty; the next
        /// layer is asked only when the script is missing, and an empty array is returned when
        /// neither exists.
        /// </summary>
        public override EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, string table) {
            // GetTablesFromScript uses the SortOrder2 value only as a selector: Descending picks
            // the tables script and table type TABLE.
            EvdeFen.Sql.TableInfo[] tables = GetTablesFromScript(catalog, schema, table, SortOrder2.Descending);
            if (tables != null) {
                return tables;
            }
            if (NextDataAccess != null) {
                return NextDataAccess.GetTables(catalog, schema, table);
            }
            return new EvdeFen.Sql.TableInfo[0];
        }

        /// <summary>
        /// Same lookup order as GetTables, but Unsorted selects sys_views.rsd and table type VIEW.
        /// </summary>
        public override EvdeFen.Sql.TableInfo[] GetViews(string catalog, string schema, string table) {
            EvdeFen.Sql.TableInfo[] views = GetTablesFromScript(catalog, schema, table, SortOrder2.Unsorted);
            if (views != null) {
                return views;
            }
            if (NextDataAccess != null) {
                return NextDataAccess.GetViews(catalog, schema, table);
            }
            return new EvdeFen.Sql.TableInfo[0];
        }

        /// <summary>
        /// Takes columns from sys_tablecolumns.rsd, or from the next layer if that script is
        /// missing, then may generate schema files for the tables involved before returning; a null
        /// result becomes an empty array.
        /// </summary>
        public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table) {
            EvdeFen.Sql.ColumnInfo[] columns = GetColumnsFromScript(catalog, schema, table);
            if (columns == null && NextDataAccess != null) {
                columns = NextDataAccess.GetColumns(catalog, schema, table);
            }
            if (!this.generatingSchema) {
                try {
                    this.generatingSchema = true;
                    string generateOption = ConnectionHandle.GetConnectionProperty("GenerateSchemaFiles");
                    // The internal _ignore_generateschemafiles property switches generation off
                    // even when GenerateSchemaFiles is OnUse.
                    bool ignoreGenerate = ConnectionHandle.GetBoolProperty("_ignore_generateschemafiles", false);
                    if (StringUtil.EqualsIgnoreCase("OnUse", generateOption) && !ignoreGenerate) {
                        // With no table filter, one schema file is generated per run of
                        // consecutive columns sharing catalog, schema and table; for columns
                        // ordered T1.a, T1.b, T2.a this makes two calls, but a table whose columns
                        // reappear after another table's would be generated again.
                        if (table == null) {
                            string lastCatalog = null;
                            string lastSchema = null;
                            string lastTable = null;
                            // Columns may be null here when neither the script nor a next layer
                            // produced any, so an empty array stands in to keep the loop valid.
                            foreach (EvdeFen.Sql.ColumnInfo column in columns ?? new EvdeFen.Sql.ColumnInfo[0]) {
                                if (!StringUtil.AreEqual(lastTable, column.GetTableName()) || !StringUtil.AreEqual(lastSchema, column.GetSchemaName()) || !StringUtil.AreEqual(lastCatalog, column.GetCatalogName())) {
                                    GenerateSchemaFile(column.GetCatalogName(), column.GetSchemaName(), column.GetTableName());
                                    lastCatalog = column.GetCatalogName();
                                    lastSchema = column.GetSchemaName();
                                    lastTable = column.GetTableName();
                                }
                            }
                        } else {
                            // With a table filter, only that table's file is generated, using the
                            // caller's catalog and schema even if the returned columns name
                            // others.
                            GenerateSchemaFile(catalog, schema, table);
                        }
                    }
                } finally {
                    this.generatingSchema = false;
                }
            }
            if (columns != null) {
                return columns;
            }
            return new EvdeFen.Sql.ColumnInfo[0];
        }

        /// <summary>
        /// Builds IndexInfo entries from sys_indexes.rsd rows, one per indexed column, and throws
        /// DialectException if the script is missing; the next layer is never consulted.
        /// </summary>
        public override EvdeFen.Sql.IndexInfo[] GetIndexes(string catalog, string schema, string table) {
            ItemList<EvdeFen.Sql.IndexInfo> indexes = new ItemList<EvdeFen.Sql.IndexInfo>();
            string script = "sys_indexes.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                PropertyMap input = new PropertyMap();
                if (catalog != null) {
                    input.Set("CatalogName", catalog);
                }
                if (schema != null) {
                    input.Set("SchemaName", schema);
                }
                if (table != null) {
                    input.Set("TableName", table);
                }
                ItemList<DataRow2> rows = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
                // Catalog and schema come from the connection unless the provider supports
                // multiple catalogs or schemas, in which case non-null values in the row override
                // them; the schema override further requires multiple-schema support.
                bool multipleSchemas = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleSchemas);
                bool multipleCatalogs = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs);
                KeyValueMap<string, int> positions = new KeyValueMap<string, int>();
                int position = 0;
                using (ItemEnumerator2<DataRow2> enumerator = rows.Enumerate()) {
                    while (enumerator.MoveNext()) {
                        DataRow2 row = enumerator.Current;
                        string rowCatalog = ConnectionHandle.GetCatalogName();
                        string rowSchema = ConnectionHandle.GetSchemaName();
                        if (multipleSchemas | multipleCatalogs) {
                            if (row.GetValue("BaseCatalogName") != null) {
                                rowCatalog = row.GetValue("BaseCatalogName");
                            }
                            if (multipleSchemas && row.GetValue("BaseSchemaName") != null) {
                                rowSchema = row.GetValue("BaseSchemaName");
                            }
                        }
                        // The table parameter is overwritten by each row that names a table, so a
                        // later row without TableName inherits the previous row's table rather
                        // than the caller's filter.
                        if (row.GetValue("TableName") != null) {
                            table = row.GetValue("TableName");
                        }
                        string columnName = row.GetValue("ColumnName");
                        string indexName = row.GetValue("IndexName");
                        // IndexType falls back to 3 and IsKey and IsUnique to false when the row
                        // gives no parseable value.
                        int indexType = StringUtil.ToInt(row.GetValue("IndexType"), 3);
                        bool isKey = StringUtil.ToBoolean(row.GetValue("IsKey"), false);
                        bool isUnique = StringUtil.ToBoolean(row.GetValue("IsUnique"), false);
                        // A row without an index name is treated as a single-column index named
                        // after its column, e.g. column "Id" gives index "Id_Index".
                        if (StringUtil.IsNullOrEmpty(indexName)) {
                            indexName = columnName + "_Index";
                        }
                        // Positions are counted per index name starting at 1: rows for index IX
                        // with columns A then B give A position 1 and B position 2, and a later
                        // unrelated index starts again at 1.
                        if (positions.Contains(indexName)) {
                            position = positions.Get(indexName) + 1;
                        } else {
                            position = 1;
                        }
                        positions.Set(indexName, position);
                        PropertyMap extra = new PropertyMap();
                        indexes.Add(new EvdeFen.Sql.IndexInfo(GetCatalogOrDefault(rowCatalog), GetSchemaOrDefault(rowSchema), table, indexName, columnName, isUnique, isKey, indexType, "A", position, extra));
                    }
                }
                return indexes.ToArray(typeof(EvdeFen.Sql.IndexInfo));
            }
            throw new DialectException("Get_indexes is not supported.");
        }

        /// <summary>
        /// Returns procedures from sys_sps.rsd followed by those of the next layer; unlike
        /// GetCatalogs, a missing script is not an error and only the next layer's procedures are
        /// returned.
        /// </summary>
        public override EvdeFen.Sql.SpInfo[] GetProcedures(string catalog, string schema, string procedure) {
            ItemList<EvdeFen.Sql.SpInfo> procedures = new ItemList<EvdeFen.Sql.SpInfo>();
            string script = "sys_sps.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                PropertyMap input = new PropertyMap();
                if (catalog != null) {
                    input.Set("CatalogName", catalog);
                }
                if (schema != null) {
                    input.Set("SchemaName", schema);
                }
                if (procedure != null) {
                    input.Set("ProcedureName", procedure);
                }
                using (ItemEnumerator2<DataRow2> enumerator = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified).Enumerate()) {
                    while (enumerator.MoveNext()) {
                        DataRow2 row = enumerator.Current;
                        string rowCatalog = row.GetValue("BaseCatalogName");
                        string rowSchema = row.GetValue("BaseSchemaName");
                        string name = row.GetValue("ProcedureName");
                        string type = row.GetValue("ProcedureType");
                        // An empty procedure type defaults to "PROCEDURE".
                        if (StringUtil.IsNullOrEmpty(type)) {
                            type = "PROCEDURE";
                        }
                        string description = row.GetValue("Description");
                        // A row passes a filter when the filter is null, the row leaves that value
                        // null, or the two match ignoring case; a procedure with no catalog or
                        // schema therefore matches every filter.
                        bool catalogMatches = (catalog == null || rowCatalog == null || StringHelper.EqualsIgnoreCase(catalog, rowCatalog));
                        bool schemaMatches = (schema == null || rowSchema == null || StringHelper.EqualsIgnoreCase(schema, rowSchema));
                        if (catalogMatches && schemaMatches) {
                            ItemList<string> extra = GetExtraInfo(row, null);
                            procedures.Add(new EvdeFen.Sql.SpInfo(GetCatalogOrDefault(rowCatalog), this.GetSchemaOrDefault(rowSchema), name, type, description, extra));
                        }
                    }
                }
            }
            if (NextDataAccess != null) {
                EvdeFen.Sql.SpInfo[] nextProcedures = NextDataAccess.GetProcedures(catalog, schema, procedure);
                if (nextProcedures != null) {
                    foreach (EvdeFen.Sql.SpInfo info in nextProcedures) {
                        procedures.Add(info);
                    }
                }
            }
            return procedures.ToArray(typeof(EvdeFen.Sql.SpInfo));
        }

        /// <summary>
        /// Reads parameter rows for one procedure from sys_spparams.rsd; without the script the
        /// next layer answers, and with neither an empty array is returned.
        /// </summary>
        public override EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) {
            string script = "sys_spparams.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                PropertyMap input = new PropertyMap();
                RecordFactory.CreateEmptyRecord().SetAttributeValue("description", "Stored procedure listing from sys script.");
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                // ProcedureName is always set, even to null, while the catalog and schema filters
                // are added only when given.
                input.Set("ProcedureName", procedure);
                if (catalog != null) {
                    input.Set("CatalogName", catalog);
                }
                if (schema != null) {
                    input.Set("SchemaName", schema);
                }
                ItemList<DataRow2> rows = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
                int position = 0;
                ItemList<EvdeFen.Sql.SpParameterInfo> parameters = new ItemList<EvdeFen.Sql.SpParameterInfo>();
                using (ItemEnumerator2<DataRow2> enumerator = rows.Enumerate()) {
                    while (enumerator.MoveNext()) {
                        DataRow2 row = enumerator.Current;
                        string rowCatalog = row.GetValue("BaseCatalogName");
                        string rowSchema = row.GetValue("BaseSchemaName");
                        string name = row.GetValue("ProcedureName");
                        // Rows without a procedure name are skipped and do not consume a position,
                        // so positions stay consecutive from 0 over the kept rows.
                        if (!StringUtil.IsNullOrEmpty(name)) {
                            string parameterName = row.GetValue("ParameterName");
                            string direction = row.GetValue("Direction");
                            string dataType = row.GetValue("SystemDataType");
                            string columnSize = row.GetValue("ColumnSize");
                            // A missing column size is sent to the parameter factory as "2000".
                            if (StringUtil.IsNullOrEmpty(columnSize)) {
                                columnSize = "2000";
                            }
                            string numericScale = row.GetValue("NumericScale");
                            string description = row.GetValue("Description");
                            bool isRequired = StringUtil.ToBoolean(row.GetValue("IsRequired"), false);
                            ItemList<string> extra = GetExtraInfo(row, null);
                            parameters.Add(SqlMetadataHelper.CreateSpParameterInfo(GetCatalogOrDefault(rowCatalog), GetSchemaOrDefault(rowSchema), name, parameterName, direction, isRequired, dataType, columnSize, numericScale, description, position++, extra));
                        }
                    }
                }
                return parameters.ToArray(typeof(EvdeFen.Sql.SpParameterInfo));
            }
            if (NextDataAccess != null) {
                return NextDataAccess.GetProcedureParameters(catalog, schema, procedure);
            }
            return new EvdeFen.Sql.SpParameterInfo[0];
        }

        /// <summary>
        /// Routes a parsed statement: CREATE, DROP and ALTER TABLE go to the DDL helpers,
        /// everything else runs through a data or call script with inputs built from the query; a
        /// null result from any path is retried on the next layer.
        /// </summary>
        public override EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.SQLQuery query, EvdeFen.Sql.QueryParameterCollection parameters, int flags) {
            EvdeFen.Sql.IResultSet result = null;
            EvdeFen.Sql.SqlParser parser = query.GetQuery();
            // In strict mode the parameters are not bound into the parsed statement here;
            // otherwise they are bound using the configured date-time string format.
            if (!ResultFlags.IsStrict(flags)) {
                ProviderHelper.BindStatementParameters(parser, parameters, DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.SourceDatetimeStringFormat, EvdeFen.Sql.SqlValue.DEFAULTDATETIMEFORMAT));
            }
            if (parser.GetCreateTable() != null) {
                result = ExecuteCreateTable(query);
            } else if (parser.GetDrop() != null) {
                result = ExecuteDropTable(query);
            } else if (parser.GetAlterTable() != null) {
                result = ExecuteAlterTable(query);
            } else {
                int commandType = query.GetCommandType();
                string tableName = DataAccessBase.GetTableNameFromQuery(parser, commandType);
                // A table name recognised as a deleted-table name has its suffix removed, so the
                // script receives the base table name.
                if (EvdeFen.Sql.SqlUtilities.IsDeletedTable(tableName)) {
                    tableName = SqlMetadataHelper.StripTableSuffix(tableName);
                }
                string scriptPath;
                // Command type 1 that is not a stored procedure uses sys_data.rsd; all other
                // commands, including stored procedures, go to sys_call.rsd.
                if (commandType == 1 && !parser.IsStoredProcedure()) {
                    scriptPath = StringUtil.CombinePath(ConnectionHandle.GetLocation(), "sys_data.rsd");
                } else {
                    scriptPath = StringUtil.CombinePath(ConnectionHandle.GetLocation(), "sys_call.rsd");
                }
                PropertyMap input;
                // Stored procedure calls start from an empty input map; other queries get inputs
                // built from the query and its parameters by QueryParameterBuilder.
                if (ProviderHelper.IsStoredProcedureCall(ConnectionHandle, query)) {
                    input = new PropertyMap();
                } else {
                    input = new QueryParameterBuilder(ConnectionHandle).Build(query, parameters);
                }
                // The builder may return null, in which case no Table input is added and null is
                // passed on as the input.
                if (input != null) {
                    input.Set("Table", tableName);
                }
                result = base.ExecuteQueryCore(query, parameters, flags, scriptPath, input);
            }
            if (result == null && NextDataAccess != null) {
                result = NextDataAccess.ExecuteQuery(query, parameters, flags);
            }
            return result;
        }

        /// <summary>
        /// Tests the next layer first, so its failure propagates before the script runs; afterwards
        /// sys_connect.rsd must exist or error 600 is thrown, even if the next layer passed.
        /// </summary>
        public override void TestConnection() {
            if (NextDataAccess != null) {
                NextDataAccess.TestConnection();
            }
            string script = "sys_connect.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, (PropertyMap)null, 0, RecordState.Detached);
                return;
            }
            throw ErrorFactory2.Create("600", "This provider does not support testing connections.");
        }

        /// <summary>
        /// Connects the next layer first, runs sys_connect.rsd only when connection pooling is
        /// enabled in the configuration, and with GenerateSchemaFiles set to OnStart generates
        /// files for all tables and views.
        /// </summary>
        public override void Connect() {
            if (NextDataAccess != null) {
                NextDataAccess.Connect();
            }
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.UseConnectionPooling)) {
                string script = "sys_connect.rsd";
                // A missing connect script is not an error here, unlike in TestConnection.
                if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                    string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                    this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, (PropertyMap)null, 0, RecordState.Detached);
                }
            }
            // The same guard as in GetColumns; generating files calls GetTables and GetViews
            // through the connection handle, and the flag keeps any nested Connect on this
            // instance from starting another run.
            if (!this.generatingSchema) {
                try {
                    this.generatingSchema = true;
                    string generateOption = ConnectionHandle.GetConnectionProperty("GenerateSchemaFiles");
                    bool ignoreGenerate = ConnectionHandle.GetBoolProperty("_ignore_generateschemafiles", false);
                    if (StringUtil.EqualsIgnoreCase("OnStart", generateOption) && !ignoreGenerate) {
                        GenerateSchemaFiles(null, null);
                    }
                } finally {
                    this.generatingSchema = false;
                }
            }
        }

        /// <summary>
        /// Disconnects the next layer first, outside the try block, so its exceptions still
        /// propagate; failures of sys_disconnect.rsd are only logged.
        /// </summary>
        public override void Disconnect() {
            if (NextDataAccess != null) {
                NextDataAccess.Disconnect();
            }
            try {
                string script = "sys_disconnect.rsd";
                if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                    string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                    PropertyMap input = new PropertyMap();
                    this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Unchanged);
                }
            } catch (Exception ex) {
                ConnectionHandle.Log(MailException.GetMessage(ex), 0);
            }
        }

        /// <summary>
        /// Adds no behaviour of its own; it passes every argument unchanged to the base
        /// implementation.
        /// </summary>
        protected override EvdeFen.Sql.IResultSet ExecuteQueryCore(EvdeFen.Sql.SQLQuery query, EvdeFen.Sql.QueryParameterCollection parameters, int flags, string scriptPath, PropertyMap input) {
            return base.ExecuteQueryCore(query, parameters, flags, scriptPath, input);
        }

        /// <summary>
        /// Converts script rows into ColumnInfo records: visible columns are numbered from 0 in row
        /// order and hidden ones are appended after them, or dropped when includeHidden is false.
        /// </summary>
        internal EvdeFen.Sql.ColumnInfo[] BuildColumnInfos(string tableName, ItemList<DataRow2> rows, bool includeHidden) {
            ItemList<EvdeFen.Sql.ColumnInfo> columns = new ItemList<EvdeFen.Sql.ColumnInfo>();
            ItemList<EvdeFen.Sql.ColumnInfo> hiddenColumns = new ItemList<EvdeFen.Sql.ColumnInfo>();
            int ordinal = 0;
            bool multipleSchemas = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleSchemas);
            bool multipleCatalogs = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs);
            // Normalizeschema lets rows mark columns as not normalized, which then hides them.
            bool normalizeSchema = ConnectionHandle.GetBoolProperty("Normalizeschema", false);
            string catalog = ConnectionHandle.GetCatalogName();
            string schema = ConnectionHandle.GetSchemaName();
            for (int i = 0; i < rows.Size(); i++) {
                DataRow2 row = rows.Get(i);
                string dataTypeName = row.GetValue("DataTypeName");
                // DataTypeName takes precedence; SystemDataType is used only when it is empty, and
                // the chosen name then goes through MapColumnType.
                string dataType = StringUtil.IsNullOrEmpty(dataTypeName) ? row.GetValue("SystemDataType") : dataTypeName;
                dataType = MapColumnType(dataType);
                string references = row.GetValue("References");
                bool hasReference = !StringUtil.IsNullOrEmpty(references);
                bool isKey = StringUtil.ToBoolean(row.GetValue("IsKey"), false);
                bool isReadOnly = StringUtil.ToBoolean(row.GetValue("IsReadOnly"), false);
                bool isDbGenerated = StringUtil.ToBoolean(row.GetValue("IsDBGenerated"), false);
                bool isAutoIncrement = StringUtil.ToBoolean(row.GetValue("IsAutoIncrement"), false);
                string scale = row.GetValue("NumericScale");
                if (scale == null) {
                    scale = row.GetValue("NumericScale");
                }
                if (scale == null) {
                    scale = row.GetValue("decimal_digits");
                }
                if (scale == null) {
                    scale = row.GetValue("scale");
                }
                int typeCode = SqlMetadataHelper.MapTypeNameToCode(dataType);
                // Sizes are computed from the type code, the row's ColumnSize and the scale found
                // above; the last argument is true for key columns and columns with a References
                // value, and the result holds size, precision and scale in that order.
                int[] sizes = SqlMetadataHelper.ComputeColumnSizes(ConnectionHandle, typeCode, row.GetValue("ColumnSize"), scale, isKey | hasReference);
                int columnSize = sizes[0];
                int precision = sizes[1];
                int numericScale = sizes[2];
                string nullable = row.GetValue("IsNullable");
                if (nullable == null) {
                    nullable = row.GetValue("is_nullable");
                }
                // Without a nullability value, key columns default to not nullable and all others
                // to nullable.
                bool isNullable = StringUtil.ToBoolean(nullable, !isKey);
                string rowTableName;
                // Only with multiple catalog or schema support can a row name its own table;
                // otherwise every column gets the tableName argument.
                if (multipleSchemas | multipleCatalogs) {
                    rowTableName = row.GetValue("TableName");
                    if (StringUtil.IsNullOrEmpty(rowTableName)) {
                        rowTableName = tableName;
                    }
                } else {
                    rowTableName = tableName;
                }
                // IsOwnedByDB defaults to true only for columns that are both keys and read-only.
                bool isOwnedByDb = StringUtil.ToBoolean(row.GetValue("IsOwnedByDB"), isKey & isReadOnly);
                bool isHidden = StringUtil.ToBoolean(row.GetValue("IsHidden"), false);
                if (!isHidden & normalizeSchema) {
                    string normalized = row.GetValue("Normalized");
                    // A column is hidden by normalization only when Normalized is non-empty and
                    // parses as false; an unparseable value counts as true and leaves it visible.
                    if (!StringUtil.IsNullOrEmpty(normalized) && !StringUtil.ToBoolean(normalized, true)) {
                        isHidden = true;
                    }
                }
                // The row is kept unless it is hidden and hidden columns were not requested.
                if (!(!includeHidden & isHidden)) {
                    string columnName = row.GetValue("ColumnName");
                    // Upper-casing is applied to the column name and the row's table name, but not
                    // to catalog or schema.
                    if (ConnectionHandle.UseUppercaseNames()) {
                        if (columnName != null) {
                            columnName = columnName.ToUpper();
                        }
                        if (rowTableName != null) {
                            rowTableName = rowTableName.ToUpper();
                        }
                    }
                    // Catalog and schema are held across iterations, so once one row supplies
                    // BaseCatalogName or BaseSchemaName, later rows without them reuse that value
                    // instead of the connection's.
                    if (multipleSchemas | multipleCatalogs) {
                        if (row.GetValue("BaseCatalogName") != null) {
                            catalog = row.GetValue("BaseCatalogName");
                        }
                        if (multipleSchemas && row.GetValue("BaseSchemaName") != null) {
                            schema = row.GetValue("BaseSchemaName");
                        }
                    }
                    // tableName is replaced by each row naming a table, which changes the fallback
                    // used for rowTableName on the rows that follow.
                    if ((multipleSchemas | multipleCatalogs) && row.GetValue("TableName") != null) {
                        tableName = row.GetValue("TableName");
                    }
                    int position;
                    // Only visible columns advance the ordinal; hidden ones get a placeholder
                    // position of 0 and are renumbered after the loop.
                    if (!isHidden) {
                        position = ordinal;
                        ordinal = (position + 1);
                    } else {
                        position = 0;
                    }
                    int binaryType = SqlMetadataHelper.GetBinaryTypeCode(dataType);
                    string description = row.GetValue("Description");
                    EnsureKnownColumnAttributes();
                    ItemList<string> extra = GetExtraInfo(row, knownColumnAttributes);
                    if (!isHidden) {
                        EvdeFen.Sql.ColumnInfo column = new EvdeFen.Sql.ColumnInfo(position++, catalog, schema, rowTableName, columnName, typeCode, binaryType, columnSize, precision, numericScale, isDbGenerated, isOwnedByDb, isHidden, isNullable, isReadOnly, isKey, isAutoIncrement, description, references, extra);
                        columns.Add(column);
                    } else {
                        EvdeFen.Sql.ColumnInfo hiddenColumn = new EvdeFen.Sql.ColumnInfo(0, catalog, schema, rowTableName, columnName, typeCode, binaryType, columnSize, precision, numericScale, isDbGenerated, isOwnedByDb, isHidden, isNullable, isReadOnly, isKey, isAutoIncrement, description, references, extra);
                        hiddenColumns.Add(hiddenColumn);
                    }
                }
            }
            // Hidden columns are appended after all visible ones with ordinals continuing from the
            // last visible one: visible A, hidden H, visible B give A 0, B 1 and H 2.
            using (ItemEnumerator2<EvdeFen.Sql.ColumnInfo> enumerator = hiddenColumns.Enumerate()) {
                while (enumerator.MoveNext()) {
                    EvdeFen.Sql.ColumnInfo hidden = enumerator.Current;
                    EvdeFen.Sql.ColumnInfo renumbered = EvdeFen.Sql.ColumnInfo.CreateFrom(hidden, ordinal++, hidden.GetCatalogName(), hidden.GetSchemaName(), hidden.GetTableName(), hidden.GetTableAlias(), hidden.GetColumnName(), hidden.GetColumnAlias(), hidden.GetDataType(), hidden.GetBinaryDataType(), hidden.GetColumnSize(), hidden.GetPrecision(), hidden.GetScale(), hidden.GetIsDbGenerated(), hidden.GetIsOwnedByDB(), hidden.GetIsHidden(), hidden.GetIsNullable(), hidden.GetIsReadonly(), hidden.GetIsKey(), hidden.GetIsAutoIncrement(), hidden.GetDescription(), hidden.GetReference());
                    columns.Add(renumbered);
                }
            }
            return columns.ToArray(typeof(EvdeFen.Sql.ColumnInfo));
        }

        /// <summary>
        /// Runs sys_tablecolumns.rsd with whichever filters are given and builds columns with
        /// hidden ones included; returns null when the script is missing so GetColumns can fall
        /// back to the next layer.
        /// </summary>
        private EvdeFen.Sql.ColumnInfo[] GetColumnsFromScript(string catalog, string schema, string table) {
            ItemList<DataRow2> rows = new ItemList<DataRow2>();
            string script = "sys_tablecolumns.rsd";
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                PropertyMap input = new PropertyMap();
                if (table != null) {
                    input.Set("TableName", table);
                }
                if (catalog != null) {
                    input.Set("CatalogName", catalog);
                }
                if (schema != null) {
                    input.Set("SchemaName", schema);
                }
                // In offline mode the script is not executed and the empty row list produces an
                // empty, non-null column array, which stops the fallback to the next layer.
                if (rows.Size() == 0 && !ConnectionHandle.IsOfflineMode()) {
                    rows = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
                }
                return BuildColumnInfos(table, rows, true);
            }
            return null;
        }

        /// <summary>
        /// Shared by GetTables and GetViews: runs the tables or views script with the optional
        /// filters, keeps rows matching the catalog and schema filters, and returns null when the
        /// script is missing so the caller can fall back.
        /// </summary>
        private EvdeFen.Sql.TableInfo[] GetTablesFromScript(string catalog, string schema, string table, SortOrder2 kind) {
            string script;
            string tableType;
            if (kind == SortOrder2.Unsorted) {
                script = "sys_views.rsd";
                tableType = "VIEW";
            } else {
                script = "sys_tables.rsd";
                tableType = "TABLE";
            }
            if (StringUtil.FileExists(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)) || GetSchemaInstance().HasResource(script)) {
                string path = StringUtil.CombinePath(ConnectionHandle.GetLocation(), script);
                PropertyMap input = new PropertyMap();
                if (catalog != null) {
                    input.Set("CatalogName", catalog);
                }
                if (schema != null) {
                    input.Set("SchemaName", schema);
                }
                if (table != null) {
                    input.Set("TableName", table);
                }
                ItemList<DataRow2> rows = null;
                ItemList<EvdeFen.Sql.TableInfo> tables = new ItemList<EvdeFen.Sql.TableInfo>();
                if (rows == null || rows.Size() < 1) {
                    rows = this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)path, input, 0, RecordState.Modified);
                }
                // Names listed in the ReplicationSkipGetDeleted option are stored lower-cased, so
                // the lookup below ignores case.
                PropertyMap skipGetDeleted = new PropertyMap();
                foreach (string skipped in DataAccessRegistry.AppConfig.GetConfigAsStringArray(EvdeFen.Sql.DbOptions.ReplicationSkipGetDeleted)) {
                    skipGetDeleted.Set(skipped.ToLower(), true);
                }
                using (ItemEnumerator2<DataRow2> enumerator = rows.Enumerate()) {
                    while (enumerator.MoveNext()) {
                        DataRow2 row = enumerator.Current;
                        string rowCatalog = row.GetValue("BaseCatalogName");
                        string rowSchema = row.GetValue("BaseSchemaName");
                        string name = row.GetValue("TableName");
                        string description = row.GetValue("Description");
                        bool isHidden = StringUtil.ToBoolean(row.GetValue("IsHidden"), false);
                        // The filters follow the same rule as in GetProcedures: a null filter or a
                        // null value in the row matches anything, otherwise names compare without
                        // case.
                        bool catalogMatches = (catalog == null || rowCatalog == null || StringHelper.EqualsIgnoreCase(catalog, rowCatalog));
                        bool schemaMatches = (schema == null || rowSchema == null || StringHelper.EqualsIgnoreCase(schema, rowSchema));
                        if (catalogMatches && schemaMatches) {
                            // SupportGetDeleted defaults to true and is forced to false for
                            // skipped tables; the final value is written back into the row so it
                            // is carried in the extra info as "true" or "false".
                            bool supportGetDeleted = StringUtil.ToBoolean(row.GetValue("SupportGetDeleted"), true);
                            if (supportGetDeleted) {
                                string lowerName = StringUtil.ToLowerCase(name);
                                if (skipGetDeleted.ContainsKey(lowerName)) {
                                    supportGetDeleted = false;
                                }
                            }
                            row.SetAttributeValue("SupportGetDeleted", supportGetDeleted ? "true" : "false");
                            ItemList<string> extra = GetExtraInfo(row, null);
                            tables.Add(new EvdeFen.Sql.TableInfo(GetCatalogOrDefault(rowCatalog), GetSchemaOrDefault(rowSchema), name, tableType, null, description, isHidden, extra));
                        }
                    }
                }
                return tables.ToArray(typeof(EvdeFen.Sql.TableInfo));
            }
            return null;
        }

        /// <summary>
        /// Runs CREATE TABLE through sys_tables.rsd; returns null when the script is absent so
        /// ExecuteQuery falls back to the next layer, and returns an affected-rows result of 0 on
        /// success.
        /// </summary>
        private ResultSetBase ExecuteCreateTable(EvdeFen.Sql.SQLQuery query) {
            EvdeFen.Sql.SqlParser parser = query.GetQuery();
            string script = "sys_tables.rsd";
            if (!new CommandDetector(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)).Exists() && !GetSchemaInstance().HasResource(script)) {
                return null;
            }
            EvdeFen.Sql.SqlCreateTableStatement statement = parser.GetCreateTable();
            PropertyMap input = new PropertyMap();
            input.Set("table", statement.GetTableName());
            input.Set("query", parser.GetOriginal());
            // Column definitions are passed as parallel lists under fixed input names, in
            // declaration order.
            AddColumnDefinitions(input, statement.GetColumnDefinitions(), false);
            bool supported = false;
            // CREATE is allowed outright when the DDLCapabilities option lists it after trimming
            // or when the option yields null; the comparison uses StringUtil.AreEqual.
            string[] capabilities = DataAccessRegistry.AppConfig.GetConfigAsStringArray(EvdeFen.Sql.DbOptions.DDLCapabilities, new string[0]);
            if (capabilities == null) {
                supported = true;
            } else {
                foreach (string capability in capabilities) {
                    string trimmed = capability.Trim();
                    if (StringUtil.AreEqual("CREATE", trimmed)) {
                        supported = true;
                        break;
                    }
                }
            }
            // Without that capability, the script's info:methods metadata must mention post,
            // compared in lower case, and the table must not already exist; IF NOT EXISTS turns an
            // existing table into an empty result instead of an error.
            if (!supported) {
                string methods = this.ReadMetadata(script, true).Get(0).GetValue("info:methods");
                if (methods == null || !methods.ToLower().Contains("post")) {
                    throw ErrorFactory2.Create("ExecuteException", "The query cannot be executed: [CREATE TABLE] is not supported.");
                }
                if (ConnectionHandle.FindTables(null, null, statement.GetTableName()).Count() > 0) {
                    if (statement.GetCreateIfNotExists()) {
                        return new EmptyResultCursor();
                    }
                    throw ErrorFactory2.Create("ExecuteException", "The table [{0}] already exists.", statement.GetTableName());
                }
            }
            this.ExecuteQueryRows(new EvdeFen.Sql.SQLQuery(parser, 1, null, null), null, 0, script, input, 1, RecordState.Deleted);
            return new AffectedRowsResultSet(0);
        }

        /// <summary>
        /// Runs DROP TABLE through sys_tables.rsd with the same script, capability and fallback
        /// rules as CREATE TABLE, checking for the DROP capability.
        /// </summary>
        private ResultSetBase ExecuteDropTable(EvdeFen.Sql.SQLQuery query) {
            EvdeFen.Sql.SqlParser parser = query.GetQuery();
            string script = "sys_tables.rsd";
            if (!new CommandDetector(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)).Exists() && !GetSchemaInstance().HasResource(script)) {
                return null;
            }
            EvdeFen.Sql.SqlDropStatement statement = parser.GetDrop();
            PropertyMap input = new PropertyMap();
            input.Set("table", statement.GetTableName());
            input.Set("query", parser.GetOriginal());
            bool supported = false;
            string[] capabilities = DataAccessRegistry.AppConfig.GetConfigAsStringArray(EvdeFen.Sql.DbOptions.DDLCapabilities, new string[0]);
            if (capabilities == null) {
                supported = true;
            } else {
                foreach (string capability in capabilities) {
                    string trimmed = capability.Trim();
                    if (StringUtil.AreEqual("DROP", trimmed)) {
                        supported = true;
                        break;
                    }
                }
            }
            // The fallback path needs delete in info:methods and an existing table; when it is
            // missing, IF EXISTS returns an empty result and otherwise an error is thrown.
            if (!supported) {
                string methods = this.ReadMetadata(script, true).Get(0).GetValue("info:methods");
                if (methods == null || !methods.ToLower().Contains("delete")) {
                    throw ErrorFactory2.Create("ExecuteException", "The query cannot be executed: [DROP TABLE] is not supported.");
                }
                EvdeFen.Sql.SqlTable table = statement.GetTable();
                if (ConnectionHandle.FindTables(table.GetCatalog(), table.GetSchema(), table.GetName()).Count() <= 0) {
                    if (statement.GetDropIfExist()) {
                        return new EmptyResultCursor();
                    }
                    throw ErrorFactory2.Create("ExecuteException", "The table [{0}] does not exist.", statement.GetTableName());
                }
            }
            this.ExecuteQueryRows(new EvdeFen.Sql.SQLQuery(parser, 1, null, null), null, 0, script, input, 3, RecordState.Deleted);
            return new AffectedRowsResultSet(0);
        }

        /// <summary>
        /// Runs ALTER TABLE through sys_tables.rsd, passing the alter option and the affected
        /// column definitions, with capability and existence checks like the other DDL helpers.
        /// </summary>
        private ResultSetBase ExecuteAlterTable(EvdeFen.Sql.SQLQuery query) {
            EvdeFen.Sql.SqlParser parser = query.GetQuery();
            string script = "sys_tables.rsd";
            if (!new CommandDetector(StringUtil.CombinePath(ConnectionHandle.GetLocation(), script)).Exists() && !GetSchemaInstance().HasResource(script)) {
                return null;
            }
            EvdeFen.Sql.SqlAlterTableStatement statement = parser.GetAlterTable();
            PropertyMap input = new PropertyMap();
            input.Set("table", statement.GetTableName());
            input.Set("query", parser.GetOriginal());
            EvdeFen.Sql.AlterTableAction action = statement.GetAlterTableAction();
            // Only ADD, ALTER and DROP COLUMN set alteroption; any other option leaves it unset
            // and continues with the remaining inputs.
            switch (action.GetAlterOption()) {
                case EvdeFen.Sql.SqlAlterOptions.ADD_COLUMN: {
                    input.Set("alteroption", "ADD COLUMN");
                    break;
                }
                case EvdeFen.Sql.SqlAlterOptions.ALTER_COLUMN: {
                    input.Set("alteroption", "ALTER COLUMN");
                    break;
                }
                case EvdeFen.Sql.SqlAlterOptions.DROP_COLUMN: {
                    input.Set("alteroption", "DROP COLUMN");
                    break;
                }
            }
            AddColumnDefinitions(input, action.GetColumnDefinitions(), action.GetAlterOption() == EvdeFen.Sql.SqlAlterOptions.DROP_COLUMN);
            bool supported = false;
            string[] capabilities = DataAccessRegistry.AppConfig.GetConfigAsStringArray(EvdeFen.Sql.DbOptions.DDLCapabilities, new string[0]);
            if (capabilities == null) {
                supported = true;
            } else {
                foreach (string capability in capabilities) {
                    string trimmed = capability.Trim();
                    if (StringUtil.AreEqual("ALTER", trimmed)) {
                        supported = true;
                        break;
                    }
                }
            }
            // The fallback path needs merge in info:methods and an existing table, with IF EXISTS
            // returning an empty result when the table is missing.
            if (!supported) {
                string methods = this.ReadMetadata(script, true).Get(0).GetValue("info:methods");
                if (methods == null || !methods.ToLower().Contains("merge")) {
                    throw ErrorFactory2.Create("ExecuteException", "The query cannot be executed: [ALTER TABLE] is not supported.");
                }
                EvdeFen.Sql.SqlTable table = statement.GetTable();
                if (ConnectionHandle.FindTables(table.GetCatalog(), table.GetSchema(), table.GetName()).Count() <= 0) {
                    if (statement.HasIfExists()) {
                        return new EmptyResultCursor();
                    }
                    throw ErrorFactory2.Create("ExecuteException", "The table [{0}] does not exist.", statement.GetTableName());
                }
            }
            this.ExecuteQueryRows(new EvdeFen.Sql.SQLQuery(parser, 1, null, null), null, 0, script, input, 2, RecordState.Deleted);
            return new AffectedRowsResultSet(0);
        }

        /// <summary>
        /// Flattens column definitions into nine parallel lists so that index i of every list
        /// describes the same column, e.g. columnname[1] and datatype[1] belong to the second
        /// column; booleans are written as "true" or "false", and null definitions add nothing.
        /// </summary>
        private static void AddColumnDefinitions(PropertyMap input, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition> definitions, bool dropColumns) {
            if (definitions != null) {
                ItemList<string> columnNames = new ItemList<string>();
                ItemList<string> dataTypes = new ItemList<string>();
                ItemList<string> providerDataTypes = new ItemList<string>();
                ItemList<string> keys = new ItemList<string>();
                ItemList<string> columnSizes = new ItemList<string>();
                ItemList<string> scales = new ItemList<string>();
                ItemList<string> nullables = new ItemList<string>();
                ItemList<string> defaults = new ItemList<string>();
                ItemList<string> autoIncrements = new ItemList<string>();
                foreach (EvdeFen.Sql.SqlColumnDefinition definition in definitions) {
                    columnNames.Add(definition.ColumnName);
                    dataTypes.Add(definition.DataType);
                    providerDataTypes.Add(definition.ProviderDataType);
                    keys.Add(definition.IsKey ? "true" : "false");
                    columnSizes.Add(definition.ColumnSize);
                    scales.Add(definition.Scale);
                    nullables.Add(definition.IsNullable ? "true" : "false");
                    defaults.Add(definition.DefaultValue);
                    autoIncrements.Add(definition.AutoIncrement);
                }
                input.Set("columnname", columnNames);
                input.Set("datatype", dataTypes);
                input.Set("rsbdatatype", providerDataTypes);
                input.Set("iskey", keys);
                input.Set("columnsize", columnSizes);
                input.Set("scale", scales);
                input.Set("isnullable", nullables);
                input.Set("columndefault", defaults);
                input.Set("autoincrement", autoIncrements);
            }
        }

        /// <summary>
        /// Copies the first value of each named attribute into a new map, leaving out attributes
        /// whose first value is null.
        /// </summary>
        private static PropertyMap ToPropertyMap(DataRow2 row) {
            PropertyMap map = new PropertyMap();
            foreach (string name in row.GetNames()) {
                if (row.GetValueAt(name, 0) != null) {
                    map.Set(name, row.GetValueAt(name, 0));
                }
            }
            return map;
        }

        /// <summary>
        /// Flattens a row into an alternating name/value list, e.g. IsKey "true" and Description
        /// null give ["IsKey", "true"]; null values are dropped, and null is returned when the row
        /// has no attributes at all.
        /// </summary>
        private static ItemList<string> GetExtraInfo(DataRow2 row, string[] knownNames) {
            // Indexed rows are read through their hashtable keys, others through GetNames; in both
            // cases only the first value of each attribute is used.
            if (row.IsIndexed()) {
                Hashtable table = row.GetHashtable();
                if (table.Count > 0) {
                    ItemList<string> extra = new ItemList<string>(table.Count * 2);
                    foreach (object key in table.Keys) {
                        if (knownNames != null) {
                            for (int i = 0; i < knownNames.Length; i++) {
                                StringUtil.AreEqual(knownNames[i], (string)key);
                            }
                        }
                        string value = row.GetValueAt((string)key, 0);
                        if (value != null) {
                            extra.Add((string)key);
                            extra.Add(value);
                        }
                    }
                    return extra;
                }
            } else {
                string[] names = row.GetNames();
                if (names.Length > 0) {
                    ItemList<string> extra = new ItemList<string>(names.Length * 2);
                    foreach (string name in names) {
                        if (knownNames != null) {
                            for (int i = 0; i < knownNames.Length; i++) {
                                StringUtil.AreEqual(knownNames[i], name);
                            }
                        }
                        string value = row.GetValueAt(name, 0);
                        if (value != null) {
                            extra.Add(name);
                            extra.Add(value);
                        }
                    }
                    return extra;
                }
            }
            return null;
        }

        private static SortOrder2 ParseMethods(string methods) {
            ObjectList3 list = new ObjectList3();
            if (methods == null || methods == "") {
                return SortOrder2.Unsorted;
            }
            if (!methods.Contains(",")) {
                if (StringHelper.EqualsIgnoreCase(methods, "GET")) {
                    return SortOrder2.Unsorted;
                }
                throw ErrorFactory2.Create("ConnectionException", "Invalid method {0} found in the script.", methods);
            }
            foreach (string method in StringUtil.Split(methods, true, ", ")) {
                list.Add(method.ToUpper());
            }
            if (list.Contains("GET")) {
                if (list.Size() > 1) {
                    return SortOrder2.Descending;
                }
                return SortOrder2.Unsorted;
            }
            throw ErrorFactory2.Create("ConnectionException", "Invalid method {0} found in the script.", methods);
        }

        private static string GetExtension(string fileName) {
            if (fileName == null) {
                return null;
            }
            int index = fileName.LastIndexOf('.');
            if (index == -1) {
                return "";
            }
            return StringHelper.Substring(fileName, index, fileName.Length);
        }

        private static string GetExtensionLower(string fileName) {
            string extension = null;
            extension = GetExtension(fileName);
            if (extension == null) {
                return extension;
            }
            return extension.ToLower();
        }

        /// <summary>
        /// Builds the column attribute list on first use and keeps it for later calls.
        /// </summary>
        private static void EnsureKnownColumnAttributes() {
            if (knownColumnAttributes == null) {
                knownColumnAttributes = new string[] { "IsKey", "IsReadOnly", "IsDBGenerated", "IsAutoIncrement", "NumericScale", "ColumnSize", "IsNullable", "TableName", "IsOwnedByDB", "IsHidden", "ColumnName", "BaseCatalogName", "BaseSchemaName", "Description", "References", "DataTypeName", "decimal_digits", "scale" };
            }
        }

        /// <summary>
        /// Generates the schema file for one table by running the CreateSchema.mirorel script with
        /// the target file name under the connection location; nothing happens when the table's
        /// metadata source resolves to LockMode.Exclusive.
        /// </summary>
        private void GenerateSchemaFile(string catalog, string schema, string table) {
            string createScript = "CreateSchema";
            string fileName = table + ".rsd";
            try {
                if (SqlMetadataHelper.ResolveMetadataSource(ConnectionHandle.GetLocation(), GetSchemaInstance(), table) == LockMode.Exclusive) {
                    return;
                }
            } catch (Exception) {
            }
            PropertyMap input = new PropertyMap();
            string fileNameKey = "FileName";
            input.Set("TableName", table);
            input.Set(fileNameKey, StringUtil.CombinePath(ConnectionHandle.GetLocation(), fileName));
            // Schema and catalog inputs are sent only when the provider supports them, falling
            // back to the connection's schema or catalog property when the caller passed none.
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleSchemas)) {
                if (StringUtil.IsNullOrEmpty(schema)) {
                    schema = ConnectionHandle.GetConnectionProperty("schema");
                }
                input.Set("SchemaName", schema);
            }
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs)) {
                if (StringUtil.IsNullOrEmpty(catalog)) {
                    catalog = ConnectionHandle.GetConnectionProperty("catalog");
                }
                input.Set("CatalogName", catalog);
            }
            // Enter and Exit bracket the script run, with Exit in finally so it runs even when the
            // script fails; script errors are logged rather than thrown.
            try {
                DataAccessBase.GenerateSchemaFilesOption.Enter();
                this.ExecuteQueryRows((EvdeFen.Sql.SQLQuery)null, (EvdeFen.Sql.QueryParameterCollection)null, 0, (object)(createScript + ".mirorel"), input, 1, RecordState.Deleted);
            } catch (Exception ex) {
                ConnectionHandle.Log(StringUtil.GetErrorMessage(ex), 0);
            } finally {
                DataAccessBase.GenerateSchemaFilesOption.Exit();
            }
        }

        /// <summary>
        /// Lists tables and views through the connection handle and generates a file for each entry
        /// whose type is TABLE or VIEW respectively; a failed listing is logged and treated as
        /// empty so the other list is still processed.
        /// </summary>
        private void GenerateSchemaFiles(string catalog, string schema) {
            EvdeFen.Sql.TableInfo[] tables = new EvdeFen.Sql.TableInfo[0];
            EvdeFen.Sql.TableInfo[] views = new EvdeFen.Sql.TableInfo[0];
            try {
                tables = ConnectionHandle.GetTables(catalog, schema, null);
            } catch (Exception ex) {
                ConnectionHandle.Log(StringUtil.GetErrorMessage(ex), 0);
            }
            try {
                views = ConnectionHandle.GetViews(catalog, schema, null);
            } catch (Exception ex) {
                ConnectionHandle.Log(StringUtil.GetErrorMessage(ex), 0);
            }
            for (int i = 0; i < tables.Length; i++) {
                EvdeFen.Sql.TableInfo table = tables[i];
                // Entries reported with another table type are skipped, so only TABLE entries from
                // the tables list and VIEW entries from the views list get files.
                if (StringUtil.EqualsIgnoreCase("TABLE", table.GetTableType())) {
                    GenerateSchemaFile(table.GetCatalogName(), table.GetSchemaName(), table.GetTableName());
                }
            }
            for (int i = 0; i < views.Length; i++) {
                EvdeFen.Sql.TableInfo view = views[i];
                if (StringUtil.EqualsIgnoreCase("VIEW", view.GetTableType())) {
                    GenerateSchemaFile(view.GetCatalogName(), view.GetSchemaName(), view.GetTableName());
                }
            }
        }
    }
}
