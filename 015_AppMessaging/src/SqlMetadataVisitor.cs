/*
 * Attaches column metadata to parsed SQL statements and builds helper parsers from column schemas.
 * A visitor first receives Visit(SqlStatement), which stores the statement that later
 * Visit(SqlColumn) calls look columns up in. Each column is matched against the schemas map, keyed
 * by lower-cased table name, and given a SqlColumnMeta by the Resolve method for its kind.
 * ApplyColumnOptions then settles the name used at the source and the formula and constant flags.
 * The static helpers build select-statement parsers from a schema or data row and prepare function
 * arguments for formula columns.
 */
namespace App.Messaging {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using EvdeFen.Sql;

    [SuppressMessage("ReSharper", "RedundantUsingDirective")]
    [SuppressMessage("ReSharper", "PartialTypeWithSinglePart")]
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    class SqlMetadataVisitor : ISqlQueryVisitor {
        /// <summary>
        /// May be null; a null connection turns off the internal-name lookup in ApplyColumnOptions,
        /// and it is passed to ComputeColumnSizes for formula columns.
        /// </summary>
        private readonly IDataConnection connection;

        /// <summary>
        /// Source of formulas and constant values keyed by column alias; when null, formula and
        /// constant columns get no metadata from their Resolve methods, and Visit then raises its
        /// unrecognized-column error.
        /// </summary>
        private readonly IFormulaFactory formulaFactory;

        private readonly string schemaName;

        private readonly string catalogName;

        /// <summary>
        /// Fallback table alias for columns that name no table; the single-schema constructor sets
        /// it to the schema's first table name or "dummy".
        /// </summary>
        private readonly string tableName;

        /// <summary>
        /// Keys must be lower-case to be found, because Visit and ResolveJoinColumn lower-case the
        /// resolved table name before looking it up.
        /// </summary>
        private readonly KeyValueMap<string, ColumnInfoCollection> schemas;

        /// <summary>
        /// Must be set by Visit(SqlStatement) before any Visit(SqlColumn), which calls GetColumns
        /// and GetResolvedTable on it without a null check.
        /// </summary>
        private SqlStatement statement;

        /// <summary>
        /// Maps a lower-cased column alias to the name ApplyColumnOptions should use for it; a
        /// match overrides the name taken from the column's metadata.
        /// </summary>
        private readonly KeyValueMap<string, string> aliasMap = new KeyValueMap<string, string>();

        /// <summary>
        /// Keeps the caller's schema store itself rather than a copy, so entries the caller adds
        /// later are seen by this visitor.
        /// </summary>
        public SqlMetadataVisitor(IDataConnection connection, IFormulaFactory impl, string schemaName, string catalogName, string tableName, KeyValueMap<string, ColumnInfoCollection> schemaStore) {
            this.connection = connection;
            this.formulaFactory = impl;
            this.schemaName = schemaName;
            this.catalogName = catalogName;
            this.tableName = tableName;
            this.schemas = schemaStore;
        }

        /// <summary>
        /// Builds a one-entry schema store for a single collection, keyed by the first column's
        /// table name, or "dummy" when the collection is empty or that name is null or empty.
        /// </summary>
        public SqlMetadataVisitor(IDataConnection connection, IFormulaFactory impl, ColumnInfoCollection schema) {
            this.connection = connection;
            this.formulaFactory = impl;
            this.schemaName = null;
            this.catalogName = null;
            this.tableName = "dummy";
            
            // An MirorelException from TableNameAt is swallowed so the schema is still registered
            // under "dummy".
            if (schema.Count() > 0) {
                try {
                    String tableName = schema.TableNameAt(0);
                    if (!StringUtil.IsNullOrEmpty(tableName))
                    {
                        this.tableName = tableName;
                    }
                } catch (MirorelException) {
                }
            }

            this.schemas = new KeyValueMap<string, ColumnInfoCollection>();
            // Lower-casing matches the lookup in Visit, so a schema whose first table is "Orders"
            // is stored under "orders".
            this.schemas.Add(this.tableName.ToLower(), schema);
        }

        /// <summary>
        /// Builds a SELECT of every name in the row from the given table, renders it to SQL text
        /// with SqlBuilder and parses that text back, so the returned parser holds the statement in
        /// parsed form. A null row, or any failure while building or parsing, becomes a
        /// MetadataSchemaMgr error.
        /// </summary>
        public static SqlParser CreateColumnListParser(DataRow2 row, SqlTable table) {
            SqlCollection<SqlColumn> columns;
            SqlSelectStatement statement;
            SqlParser p;
            
            if (row == null) {
                throw ErrorFactory2.CreateError("MetadataSchemaMgr","Unable to get schema.");
            }
            
            columns = new SqlCollection<SqlColumn>();
            foreach (String columnName in row.GetNames()) {
                columns.Add(new SqlGeneralColumn(columnName));
            }
            
            // The cast selects the constructor overload taking a Dialect, passing no dialect.
            statement = new SqlSelectStatement((Dialect)null);
            statement.SetTable(table);
            statement.SetColumns(columns);
            
            try {
                SqlBuilder builder = SqlBuilder.CreateBuilder();
                builder.SetStatement(statement);
                p = SqlParser.Parse(builder.Build());
            } catch (System.Exception ex) {
                throw ErrorFactory2.CreateError("MetadataSchemaMgr", "Unable to get schema. Error:{0}", StringUtil.GetExceptionMessage(ex));
            }

            return p;
        }

        /// <summary>
        /// Same as CreateFilteredParser without a statement, so no column gets a table qualifier.
        /// </summary>
        public static SqlParser CreateParser(ColumnInfoCollection schema, String tableName, bool pseudoColumnsOnly) {
            return SqlMetadataVisitor.CreateFilteredParser(schema, tableName, pseudoColumnsOnly, null);
        }

        /// <summary>
        /// Builds a parser for a SELECT of the schema's columns from tableName; with
        /// pseudoColumnsOnly set, only columns whose IsKeyAt is true are kept. Example: a schema of
        /// id (key) and name with pseudoColumnsOnly true gives a select of id only. An empty schema
        /// raises a MetadataSchemaMgr error.
        /// </summary>
        public static SqlParser CreateFilteredParser(ColumnInfoCollection schema, String tableName, bool pseudoColumnsOnly, SqlStatement statement)
        {
            if (!schema.IsEmpty()) {
                SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
                for (int i = 0; i < schema.Count(); i++) {
                    if (pseudoColumnsOnly == false || (pseudoColumnsOnly && schema.IsKeyAt(i))) {
                        SqlTable t = null;
                        // A column qualifier is added only when a statement is given and resolves
                        // the column's table name; otherwise t stays null and the column is
                        // unqualified.
                        if (statement != null && !StringUtil.IsNullOrEmpty(schema.TableNameAt(i))) {
                            // The qualifier uses the resolved table's alias, not the schema's
                            // table name.
                            SqlTable table = statement.GetResolvedTable(schema.TableNameAt(i));
                            
                            if (table != null) {
                                t = new SqlTable(table.GetAlias());
                            }
                        }

                        String columnName = schema.ColumnNameAt(i);
                        SqlGeneralColumn column2 = new SqlGeneralColumn(t, columnName);

                        columns.Add(column2);
                    }
                }
                
                // Only the column list and the table are filled in; the remaining constructor
                // arguments are null or false.
                return new SqlParser(new SqlSelectStatement(columns, null, null, null, null, false, new SqlTable(tableName), null, false, null, null, false, (Dialect)null));
            }
            throw ErrorFactory2.CreateError("MetadataSchemaMgr", "Unable to get schema.");
        }

        /// <summary>
        /// Turns each parameter of a formula column into a FunctionArgument at the same position
        /// and passes the array to function.Prepare, returning its result. Plain columns become
        /// dynamic bindings from the schema, nested formulas are prepared recursively through the
        /// factory, constants and value expressions become static values, and operations get a
        /// synthetic MetaInfo named after the function.
        /// </summary>
        public static IFunctionArg PrepareFunctionArgs(IFunction function, SqlFormulaColumn column, IFormulaFactory impl, ColumnInfoCollection schema)
        {
            SqlCollection<SqlExpression> parameters = column.GetParameters();
            IFunctionArg[] args;
            IFunctionArg f;
            args = new FunctionArgument[parameters.Size()];
            for (int i = 0; i < parameters.Size(); i++) {
                SqlExpression expr = parameters.Get(i);
                if (expr is SqlGeneralColumn) {
                    SqlGeneralColumn c = (SqlGeneralColumn)expr;
                    MetaInfo i3 = null;
                    // A null schema, or a column missing from it, still yields an argument, with
                    // null metadata.
                    if (schema != null && schema.ContainsKey(c.GetColumnName())) {
                        ColumnInfo info = schema.ColumnByName(c.GetColumnName());
                        i3 = MetaInfo.CreateFrom(-1, info.GetTableName(), info.GetTableName(), info.GetColumnName(), info.GetColumnName(), info);
                    }

                    args[i] = new FunctionArgument(i3, null);
                }
                else if (expr is SqlFormulaColumn) {
                    SqlFormulaColumn c2 = (SqlFormulaColumn)expr;
                    // The nested formula is found by the inner column's alias; with no factory or
                    // no formula for that alias, the argument gets a null dynamic binding.
                    IFormula formula = impl == null ? null : impl.CreateFormula(c2.GetAlias());
                    ColumnInfo column2 = null;
                    if (formula != null)
                    {
                        // The nested formula's own parameters are prepared first and only the
                        // resulting dynamic binding is kept, so for f(g(x)) the argument to f
                        // carries the binding that g's Prepare derived from x.
                        column2 = SqlMetadataVisitor.PrepareFunctionArgs(formula.GetFunction(), c2, impl, schema).GetDynamicBinding();
                    }

                    args[i] = new FunctionArgument(column2, null);
                }
                else if (expr is SqlOperationExpression) {
                    int type;
                    // Operator 0 gets type code 16 and any other operator 8, the same choice
                    // ResolveOperationColumn makes for top-level operation columns.
                    if ((((SqlOperationExpression)expr).GetOperator() == 0)) {
                        type = 16;
                    } else {
                        type = 8;
                    }

                    args[i] = new FunctionArgument(new MetaInfo(-1, "", "", "", "", function.GetName(), function.GetName(), type, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null), null);
                }
                else if (expr is SqlConstantColumn) {
                    // Constants are evaluated here and passed as static values without metadata.
                    SqlValue value = ((SqlConstantColumn)expr).GetExpr().Evaluate();
                    args[i] = new FunctionArgument(null, value);
                }
                else if (expr is SqlValueExpression) {
                    SqlValue value2 = ((SqlValueExpression)expr).Evaluate();
                    args[i] = new FunctionArgument(null, value2);
                }
                else if (expr is SqlSubQueryExpression) {
                    // A sub-query is computed by the next layer; its argument has no metadata here.
                    args[i] = new FunctionArgument(null, null);
                }
            }
            // Any failure in Prepare is rethrown as MirorelException so callers see a single exception
            // type.
            f = null;
            try {
                f = function.Prepare(args);
            } catch (System.Exception ex) {
                throw new MirorelException("", MailException.GetMessage(ex));
            }

            return f;
        }

        /// <summary>
        /// Uses the placeholder table name DUMMY and includes every column.
        /// </summary>
        public static SqlParser CreateDefaultParser(ColumnInfoCollection schema) {
            return SqlMetadataVisitor.CreateParser(schema, "DUMMY", false);
        }

        /// <summary>
        /// Tables get no metadata of their own; columns reach their tables through the stored
        /// statement.
        /// </summary>
        public void Visit(SqlTable sqlTable) {
        }

        /// <summary>
        /// Only records the statement; Visit(SqlColumn) reads it, so this must run before that
        /// statement's columns are visited.
        /// </summary>
        public void Visit(SqlStatement sqlStatement) {
            this.statement = sqlStatement;
        }

        /// <summary>
        /// Finds the column's table alias, or the visitor's table name when it has none, maps it
        /// through the statement to a schema key and fetches that schema if present. The column
        /// kind then selects a Resolve method; any column still without metadata afterwards raises
        /// an error, and ApplyColumnOptions finishes the rest.
        /// </summary>
        public void Visit(SqlColumn c) {
            string tableAlias = c.GetTable() != null ? c.GetTable().GetAlias() : null;
            
            if (StringUtil.IsNullOrEmpty(tableAlias)) {
                tableAlias = this.tableName;
            }

            // The column's position in the statement's column list is used as its ordinal by the
            // Resolve methods.
            int numCol = this.statement.GetColumns().IndexOf(c);
            ColumnInfoCollection schema = null;
            
            if (!StringUtil.IsNullOrEmpty(tableAlias)) {
                SqlTable s = this.statement.GetResolvedTable(tableAlias);
                
                if (s != null) {
                    // A resolved table replaces the alias with its GetValidName before
                    // lower-casing; an alias the statement cannot resolve is used as the key
                    // itself.
                    tableAlias = s.GetValidName();
                }

                String tableKey = tableAlias.ToLower();
                if (this.schemas != null && this.schemas.ContainsKey(tableKey)) {
                    schema = this.schemas.Get(tableKey);
                }
            }

            if (c is SqlGeneralColumn) {
                // Only general columns require a schema here; the formula, constant, operation and
                // subquery branches accept a null schema.
                if (schema == null) {
                    throw ErrorFactory2.CreateError("MetadataSchemaMgr", "Unable to retrieve columns for table [{0}].", tableAlias);
                }

                SqlSelectStatement j = this.statement as SqlSelectStatement;
                // A select with no joins resolves against the one schema found above; a join, or
                // any statement that is not a SqlSelectStatement, searches the whole schema map by
                // the column's own table.
                if (j != null && (j.GetJoins() == null || j.GetJoins().Size() < 1)) {
                    this.ResolveSimpleColumn(numCol, c, schema);
                }
                else {
                    this.ResolveJoinColumn(numCol, c, this.schemas);
                }
            }
            else if (c is SqlFormulaColumn) {
                this.ResolveFormulaColumn(numCol, c, schema);
            }
            else if (c is SqlConstantColumn) {
                this.ResolveConstantColumn(numCol, c);
            }
            else if (c is SqlOperationColumn) {
                this.ResolveOperationColumn(numCol, c);
            }
            else if (c is SqlSubQueryColumn) {
                SqlSubQueryExpression e = (SqlSubQueryExpression)((SqlSubQueryColumn)c).GetExpr();
                if (e != null) {
                    SqlStatement outerStatement = this.statement;
                    try {
                        // The subquery is visited with this same visitor, so this.statement is
                        // restored to the outer statement afterwards.
                        e.GetQuery().Accept(this);
                    } catch (System.Exception ex) {
                        throw new MirorelException("", MailException.GetMessage(ex));
                    } finally {
                        this.statement = outerStatement;
                    }
                }

                // Subquery columns get a fixed MetaInfo with type code -99 and 2000 in the first
                // size slot at the column's ordinal, whatever the inner query returns.
                MetaInfo y = new MetaInfo(numCol, "", "", "", "", c.GetColumnName(), c.GetAlias(), -99, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
                c.SetMetadata(new SqlColumnMeta(y));
            }

            // Reached without metadata when the factory has no formula or value for a formula or
            // constant column, or when a join column's table is missing from the schema map.
            if (c.GetMetadata() == null) {
                throw ErrorFactory2.CreateError("MetadataSchemaMgr", "Unrecognized column [{0}] in query for table [{1}].", c.GetColumnName(), tableAlias);
            }

            this.ApplyColumnOptions(c, schema);
        }


        public void Visit(SqlConditionNode node) {
        }

        /// <summary>
        /// Settles the name the column is addressed by at the source; each later step overwrites
        /// the earlier one: the metadata's column name, an aliasMap entry, the schema's internal
        /// column name, the alias when a formula exists, and the alias when SourceResolvesAliases
        /// is on. It also sets the formula and constant fields and their evaluate flags from the
        /// factory.
        /// </summary>
        private void ApplyColumnOptions(SqlColumn column, ColumnInfoCollection schema) {
            SqlColumnMeta meta = column.GetMetadata();
            meta.OriginalName = meta.GetInfo().GetColumnName();
            string colAlias = column.GetAlias();
            
            if (StringUtil.IsNullOrEmpty(meta.OriginalName)) {
                meta.OriginalName = "";
            }

            if (StringUtil.IsNullOrEmpty(colAlias)) {
                colAlias = "";
            }

            // A column with no alias is looked up under the empty string.
            colAlias = colAlias.ToLower();
            if (this.aliasMap.Count > 0 && this.aliasMap.ContainsKey(colAlias)) {
                meta.OriginalName = this.aliasMap.Get(colAlias);
            }

            string tableName = meta.GetInfo().GetTableName();
            if (StringUtil.IsNullOrEmpty(tableName))
            {
                // When the metadata carries no table name, the statement's table name is used for
                // the checks below.
                tableName = this.statement.GetTableName();
            }

            // The internal name is looked up only with a connection, a non-empty table name,
            // UseInternalName on, a table not starting with sys_ in any letter case, and the
            // current name present in the schema; an empty extra-info value leaves the name
            // unchanged.
            if (this.connection != null && !StringUtil.IsNullOrEmpty(tableName) && DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.UseInternalName) && !tableName.ToLower().StartsWith("sys_") && schema != null && schema.ContainsKey(meta.OriginalName)) {
                string internalColumnName = schema.GetExtraInfo2(meta.OriginalName, "internalcolumnname");
                
                if (!StringUtil.IsNullOrEmpty(internalColumnName)) {
                    meta.OriginalName = internalColumnName;
                }
            }

            // Without a factory the formula and constant fields keep whatever the metadata already
            // held.
            if (this.formulaFactory != null) {
                meta.Formula = this.formulaFactory.CreateFormula(colAlias);
                
                if (meta.Formula != null) {
                    meta.EvaluateFormula = true;
                    IFunction function = meta.Formula.GetFunction();
                    // A server-side function is left for the source to evaluate, so
                    // EvaluateFormula is cleared even though a formula exists.
                    if (function != null && function.IsServerSideFunction()) {
                        meta.EvaluateFormula = false;
                    }
                }
                else {
                    meta.EvaluateFormula = false;
                }
                
                meta.SqlConstant = this.formulaFactory.CreateValue(colAlias);
                if (meta.SqlConstant != null) {
                    meta.EvaluateConstant = true;
                }
                else {
                    meta.EvaluateConstant = false;
                }

                // A formula column is addressed by its alias, replacing any internal name chosen
                // above.
                if (meta.Formula != null) {
                    meta.OriginalName = colAlias;
                }
            }

            // The option defaults to false when not configured; statements on a system table by
            // exact name, and columns without an alias, keep the earlier name.
            if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SourceResolvesAliases, false) && this.statement != null && !SqlMetadataHelper.IsSystemTableNameExact(this.statement.GetTableName()) && column.HasAlias()) {
                meta.OriginalName = colAlias;
            }
        }

        /// <summary>
        /// Looks the column name up in the single schema. A hit copies that ColumnInfo into
        /// metadata at the column's ordinal, with the column's own table alias and alias; a miss
        /// gives a placeholder with ordinal -1 and type code 16 under the column's name, so unknown
        /// columns never fail here.
        /// </summary>
        private void ResolveSimpleColumn(int number, SqlColumn column, ColumnInfoCollection schema) {
            string columnNameToStandardize = column.GetColumnName();
            string tableAlias = null;
            SqlTable t = column.GetTable();
            
            if (t != null) {
                tableAlias = t.GetAlias();
            }

            if (schema != null && schema.ContainsKey(columnNameToStandardize)) {
                ColumnInfo info = schema.ColumnByName(columnNameToStandardize);
                column.SetMetadata(new SqlColumnMeta(MetaInfo.CreateFrom(number, info.GetTableName(), tableAlias, info.GetColumnName(), column.GetAlias(), info)));
                return;
            }
            
            column.SetMetadata(new SqlColumnMeta(new MetaInfo(-1, "", "", "", "", columnNameToStandardize, column.GetAlias(), 16, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null)));
        }

        /// <summary>
        /// Repeats Visit's table lookup against the whole schema map, so each column of a join
        /// finds the schema of its own table. A table missing from the map leaves the column
        /// without metadata, which Visit then reports; a column missing from a found schema gets
        /// the same placeholder as in ResolveSimpleColumn.
        /// </summary>
        private void ResolveJoinColumn(int number, SqlColumn column, KeyValueMap<String, ColumnInfoCollection> schemaMap) {
            string tableAlias = column.GetTable() != null ? column.GetTable().GetAlias() : null;
            if (StringUtil.IsNullOrEmpty(tableAlias)) {
                tableAlias = this.tableName;
            }
            SqlTable s = this.statement.GetResolvedTable(tableAlias);
            
            if (s != null) {
                tableAlias = s.GetValidName();
            }

            // A column with no table falls back to the visitor's own table name, as in Visit.
            String tableName = tableAlias.ToLower();
            string resolvedTableAlias = null;
            SqlTable c2 = column.GetTable();
            
            if (c2 != null) {
                resolvedTableAlias = c2.GetAlias();
            }

            if (schemaMap.ContainsKey(tableName)) {
                ColumnInfoCollection schema = schemaMap.Get(tableName);
                string columnNameToStandardize = column.GetColumnName();
                if (schema != null && schema.ContainsKey(columnNameToStandardize)) {
                    ColumnInfo info = schema.ColumnByName(columnNameToStandardize);

                    MetaInfo parent;

                    // In a join query the MetaInfo is rebuilt field by field with the ColumnInfo's
                    // own ordinal and cloned extra info; otherwise the statement position is the
                    // ordinal. Either way the alias recorded is the column's original table alias,
                    // null when it named no table.
                    if (this.statement != null && this.statement.IsJoinQuery()) {
                        parent = new MetaInfo(info.GetOrdinal(), info.GetCatalogName(), info.GetSchemaName(), info.GetTableName(), resolvedTableAlias, info.GetColumnName(), column.GetAlias(), info.GetDataType(), 0, info.GetColumnSize(), info.GetPrecision(), info.GetScale(), info.GetIsDbGenerated(), info.GetIsOwnedByDB(), info.GetIsHidden(), true, info.GetIsReadonly(), info.GetIsKey(), info.GetIsAutoIncrement(), info.GetDescription(), info.GetReference(), InfoUtilities.CloneExtraInfo(info));
                    }
                    else {
                        parent = MetaInfo.CreateFrom(number, info.GetTableName(), resolvedTableAlias, info.GetColumnName(), column.GetAlias(), info);
                    }

                    column.SetMetadata(new SqlColumnMeta(parent));
                    return;
                }
                column.SetMetadata(new SqlColumnMeta(new MetaInfo(-1, "", "", "", "", columnNameToStandardize, column.GetAlias(), 16, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null)));
            }
        }

        /// <summary>
        /// Needs a formula registered under the column alias, else no metadata is set. A schema
        /// column with that alias that is already a MetaInfo is reused as is; otherwise the
        /// function's arguments are prepared and the dynamic binding, or failing that the static
        /// binding, supplies the type, with -99 when neither exists. The key flag comes only from
        /// the dynamic binding.
        /// </summary>
        private void ResolveFormulaColumn(int number, SqlColumn column, ColumnInfoCollection schema) {
            IFormula formula = this.formulaFactory == null ? null : this.formulaFactory.CreateFormula(column.GetAlias());

            if (formula != null) {
                IFunction functionSpecific = formula.GetFunction();

                if (schema != null && schema.ContainsColumn(null, column.GetAlias())) {
                    ColumnInfo info = schema.FindColumnByName(null, column.GetAlias());
                
                    if (info is MetaInfo) {
                        column.SetMetadata(new SqlColumnMeta((MetaInfo)info));
                        return;
                    }
                }
                
                ItemList<String> description = new ItemList<String>();
                int dataType = -99;
                bool isKey = false;

                IFunctionArg prepare = SqlMetadataVisitor.PrepareFunctionArgs(functionSpecific, (SqlFormulaColumn)column, this.formulaFactory, schema);
                ColumnInfo dynamicBinding = prepare.GetDynamicBinding();
                if (dynamicBinding != null) {
                    isKey = dynamicBinding.GetIsKey();
                    dataType = dynamicBinding.GetDataType();
                }
                else if (prepare.GetStaticBinding() != null) {
                    dataType = prepare.GetStaticBinding().GetDataType();
                }
                // The three size slots of the metadata are filled from sizes computed for the
                // chosen type through the connection.
                int[] array = SqlMetadataHelper.ComputeColumnSizes(this.connection, dataType, null, null, false);
                MetaInfo parent = new MetaInfo(number, "", "", null, null, column.GetColumnName(), column.GetAlias(), dataType, 0, array[0], array[1], array[2], false, false, false, true, true, isKey, false, null, null, description);
                column.SetMetadata(new SqlColumnMeta(parent));
            }
        }

        /// <summary>
        /// Types a constant from the factory's value for the alias: a number whose string
        /// ParseIntOrThrow accepts gets type code 11, a number it throws on gets 8, a boolean 3 and
        /// anything else 16. No value means no metadata, so Visit raises its unrecognized-column
        /// error.
        /// </summary>
        private void ResolveConstantColumn(int number, SqlColumn column) {
            SqlValue value = this.formulaFactory == null ? null : this.formulaFactory.CreateValue(column.GetAlias());
            if (value != null) {
                int type = 16;
                if (value.GetValueType() == SqlValueType.NUMBER) {
                    try {
                        ProviderHelper.ParseIntOrThrow(value.GetValueAsString(null));
                        type = 11;
                    } catch (System.Exception) {
                        type = 8;
                    }
                }
                else if (value.GetValueType() == SqlValueType.BOOLEAN) {
                    type = 3;
                }

                int[] array = SchemaSupport.GetSizes(type, null, null);
                // The alias serves as both column name and alias, since a constant has no source
                // column.
                MetaInfo parent = new MetaInfo(number, "", "", "", "", column.GetAlias(), column.GetAlias(), type, 0, array[0], array[1], array[2], false, false,false, false, true, false, false, "This column ia automatically generated and maps to a constant.", null, null);
                column.SetMetadata(new SqlColumnMeta(parent));
            }
        }

        /// <summary>
        /// Operator 0 gives type code 16 and any other operator 8; the alias serves as both name
        /// and alias, and sizes come from SchemaSupport for that type.
        /// </summary>
        private void ResolveOperationColumn(int number, SqlColumn column) {
            int type;
            if (((SqlOperationExpression)((SqlOperationColumn)column).GetExpr()).GetOperator() == 0) {
                type = 16;
            } else {
                type = 8;
            }
            int[] array = SchemaSupport.GetSizes(type, null, null);
            MetaInfo parent = new MetaInfo(number, "", "", "", "", column.GetAlias(), column.GetAlias(), type, 0, array[0], array[1], array[2], false, false, false, false, true, false, false, "This column ia automatically generated and maps to a operation column.", null, null);
            column.SetMetadata(new SqlColumnMeta(parent));
        }
    }
}
