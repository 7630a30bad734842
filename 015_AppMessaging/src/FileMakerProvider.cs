/*
 * Connects to FileMaker through the ODBC query processor on the same base. No catalogs or schemas
 * are reported, and columns are read from the FileMaker_Fields table. For SELECT statements this
 * class appends OFFSET and FETCH FIRST to the built SQL itself, while CreateRebuildSettings turns
 * off the builder's own limit and offset use. Most values are read and bound unchanged, except
 * binary columns, which are read in fixed-size chunks. FlagHolder is a small mutable box for one
 * bool that starts out false.
 */
using System;
namespace App.Messaging {
    /// <summary>
    /// Holds one bool that starts false, so that code holding the same instance can set and read
    /// it.
    /// </summary>
    internal class FlagHolder {
        public bool IsFlagged;
        public FlagHolder() {
            IsFlagged = false;
        }
    }
    /// Connector of FileMaker
    internal class FileMakerProvider : BaseDataAccess {
        public FileMakerProvider(EvdeFen.Sql.IDataConnection connection) : base(connection) {
        }
        /// Gets all catalog names in a string array.
        public override string[] GetCatalogs() {
            return new string[] {};
        }
        /// Gets all schema names in the catalog 'catalog' in a SchemaInfo array.
        public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog) {
            return new EvdeFen.Sql.SchemaInfo[] {};
        }
        /// Retrieves a description of the given table's columns.
        public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table) {
            // ISREADONLY is 1 for Summary and Calculated fields and 0 for all others. The catalog
            // and schema are not part of the query.
            string sql = "SELECT ROWID, TableName as TABLE_NAME, FieldName as COLUMN_NAME, FieldType as DATA_TYPE, CASE FieldClass WHEN 'Summary' THEN 1 WHEN 'Calculated' THEN 1 ELSE 0 END AS ISREADONLY FROM FileMaker_Fields";
            if (table != null) {
                // The table name goes into the SQL as a literal with its single quotes doubled, so
                // O'Neil becomes 'O''Neil'. A null table lists the fields of every table.
                sql = sql + " WHERE TableName = '" + table.Replace("'", "''") + "'";
            }
            RowReader reader = OpenReader(sql, new EvdeFen.Sql.QueryParameterCollection());
            return GetColumnList(reader, new ItemList<string>(), catalog, schema, table);
        }
        public override string BuildStatementSql(EvdeFen.Sql.SqlStatement statement) {
            /*
			 * limit offset SELECT ... FETCH FIRST ...
			 */
            if (statement is EvdeFen.Sql.SqlSelectStatement) {
                EvdeFen.Sql.SqlSelectStatement select = (EvdeFen.Sql.SqlSelectStatement) statement;
                EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder(QueryProcessor.GetDialect());
                builder.SetBuildOptions(RebuildSettings);
                builder.SetStatement(select);
                string sql = builder.Build();
                // Limit 10 and offset 20 give "<sql> OFFSET 20 ROWS FETCH FIRST 10 ROWS ONLY". A
                // SELECT with neither, and any other statement, goes to the base builder.
                if (select.GetLimitExpr() != null && select.GetOffsetExpr() != null) {
                    return StringUtil.Format("{0} OFFSET {1} ROWS FETCH FIRST {2} ROWS ONLY", new string[] {sql, select.GetOffset().ToString(), select.GetLimit().ToString()});
                } else if (select.GetLimitExpr() != null) {
                    return StringUtil.Format("{0} FETCH FIRST {1} ROWS ONLY", new string[] {sql, select.GetLimit().ToString()});
                } else if (select.GetOffsetExpr() != null) {
                    return StringUtil.Format("{0} OFFSET {1} ROWS", new string[] {sql, select.GetOffset().ToString()});
                }
            }
            return base.BuildStatementSql(statement);
        }
        public override ResultTable Transform(EvdeFen.Sql.IResultSet resultSet, EvdeFen.Sql.SqlTable table, ResultOptions options) {
            ResultOptions effectiveOptions = options.Clone();
            // As for DB2, the options are cloned and only bit 32 of SchemaPolicy is cleared, since
            // -33 is the inverse of 32.
            if (effectiveOptions.HasAction(1) && effectiveOptions.HasSchemaPolicy(32)) {
                //Turns off alter support for column types.
                effectiveOptions.SchemaPolicy &= -33;
                this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column data type alteration is disabled.", null);
            }
            return base.Transform(resultSet, table, effectiveOptions);
        }
        protected internal override EvdeFen.Sql.MetaInfo GetMetaInfo(System.Data.IDataReader reader, int index, EvdeFen.Sql.SqlTable table) {
            string tableName = null;
            string tableAlias = null;
            if (table != null) {
                table.GetCatalog();
                table.GetSchema();
                // The table name also serves as the alias. The catalog and schema passed to
                // MetaInfo are empty strings.
                tableName = table.GetName();
                tableAlias = tableName;
            }
            string columnName = reader.GetName(index);
            int dataType;
            try {
                // The type code comes from the reader's CLR field type. Any exception while
                // mapping it falls back to 1, and the length is always 2000.
                dataType = (int) ProviderHelper.ToDbType(reader.GetFieldType(index));
            } catch (System.Exception) {
                dataType = 1;
            }
            return new EvdeFen.Sql.MetaInfo(-1, "", "", tableName, tableAlias, columnName, columnName, dataType, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
        }
        protected internal override int ToTypeCode(string typeName) {
            // Only "varchar" is matched as a prefix ignoring case; the other names must match
            // exactly. "decimal" maps to 8, and unknown names map to 16.
            if (StringUtil.StartsWith(typeName, "varchar", true)) {
                return 16;
            } else if (StringUtil.AreEqual("decimal", typeName)) {
                return 8;
            } else if (StringUtil.AreEqual("date", typeName)) {
                return 5;
            } else if (StringUtil.AreEqual("time", typeName)) {
                return 17;
            } else if (StringUtil.AreEqual("timestamp", typeName)) {
                return 6;
            } else if (StringUtil.AreEqual("binary", typeName) || StringUtil.AreEqual("container", typeName)) {
                return 1;
            }
            return 16;
        }
        /// Gets the database platform name.
        protected internal override string GetProviderName() {
            return "FileMaker";
        }
        protected internal override ProviderBase CreateQueryProcessor(string name, string version, KeyValueMap<string,string> properties) {
            // name, version and properties are ignored; the ODBC provider is always used.
            return ProviderBase.CreateProvider(BaseDataAccess.OdbcProviderName);
        }
        protected internal override DdlTypeModifier CreateSqlModifier() {
            return new DdlTypeModifier(this, false, false);
        }
        protected internal override object ReadValue(System.Data.IDataReader reader, int index, int dataType) {
            // Data type 1 is read in 4096-byte chunks, with the offset advancing by each read's
            // count until a read returns 0. For example, 10000 bytes arrive as 4096, 4096 and
            // 1808. If reading throws and the column is DBNull, the result is null; otherwise the
            // base ReadValue is used.
            if (dataType == 1) {
                try {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream();
                    byte[] buffer = new byte[4096];
                    long offset = 0;
                    long read = 0;
                    read = reader.GetBytes(index, offset, buffer, 0, 4096);
                    while (read > 0) {
                        stream.Write(buffer, 0, (int) read);
                        offset = offset + read;
                        read = reader.GetBytes(index, offset, buffer, 0, 4096);
                    }
                    return stream.ToArray();
                } catch (Exception) {
                    if (reader.IsDBNull(index)) {
                        return null;
                    }
                }
            }
            return base.ReadValue(reader, index, dataType);
        }
        /// Builds the connection string.
        protected internal override string BuildConnectionString(KeyValueMap<string,string> properties) {
            return null;
        }
        protected internal override object ConvertParameterValue(object value, int dataType, int size) {
            return value;
        }
        protected internal override EvdeFen.Sql.RebuildOptions CreateRebuildSettings() {
            EvdeFen.Sql.RebuildOptions options = base.CreateRebuildSettings();
            // Parameters are written as "?". Limit and offset are turned off here because
            // BuildStatementSql appends OFFSET and FETCH FIRST itself.
            options.SetParaNamePattern("?");
            options.SetUseLimit(false);
            options.SetUseOffset(false);
            return options;
        }
    }
}
