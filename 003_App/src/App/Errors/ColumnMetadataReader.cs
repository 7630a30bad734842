/*
 * Reads column metadata from Oracle's ALL_TAB_COLS view, turns each row into a ColumnInfo, then
 * adds key and foreign-key details taken from ALL_CONSTRAINTS. The constructor hands
 * OracleReaderBase a query filtered by the given owner and table. ReadColumns walks the rows of
 * that query and groups the columns by schema.table. It then passes each group through
 * ApplyConstraints, which runs a second query for that one table, and joins the groups into one
 * array. ResolveDataLength, QualifyName and EscapeLiteral are static helpers that
 * ProcedureArgumentReader also calls.
 */
using System;
using System.Data;

namespace App.Errors {
    internal sealed class ColumnMetadataReader : OracleReaderBase {
        /// <summary>
        /// The order of columns here fixes the indices ReadColumns reads with pl: 0 owner, 1 table,
        /// 2 column, 3 data type, 4 char length, 5 precision, 6 scale, 7 nullable, 8 hidden.
        /// COLUMN_ID is selected but not read by index. Reordering or inserting columns means
        /// updating those indices.
        /// </summary>
        private static string ColumnsQuery = "SELECT OWNER, TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHAR_LENGTH, DATA_PRECISION, DATA_SCALE, NULLABLE, HIDDEN_COLUMN, COLUMN_ID FROM ALL_TAB_COLS";
        /// <summary>
        /// {0} is the table and {1} the owner. The first branch returns the table's enabled R, P
        /// and U constraints with their columns. The second branch returns, for each constraint of
        /// the table, the constraint it references, with that constraint's columns, table and
        /// referenced owner. ORDER BY 7 sorts on column position, so the n-th column of a foreign
        /// key and the n-th column of the key it references come out in matching order, which
        /// ApplyConstraints relies on when it pairs them by index.
        /// </summary>
        private static string ConstraintsQuery = "SELECT cons.constraint_type contype, cons.constraint_name conname, cols.column_name colname, cols.table_name tblname, cons.r_constraint_name rconname, cons.owner schema, cols.position pos\nFROM all_constraints cons JOIN all_cons_columns cols ON\ncons.owner = cols.owner AND cons.constraint_name = cols.constraint_name\nWHERE cons.status = 'ENABLED'\nAND cons.constraint_type in ('R','P','U') AND cons.table_name ='{0}' AND cons.owner='{1}'\nUNION\nSELECT rcons.constraint_type, rcons.constraint_name, cols.column_name, cols.table_name, rcons.r_constraint_name, cons.r_owner, cols.position\nFROM all_constraints cons \nJOIN all_constraints rcons ON cons.r_constraint_name = rcons.constraint_name\nJOIN all_cons_columns cols ON cons.r_constraint_name = cols.constraint_name\nWHERE cons.table_name ='{0}' AND cons.owner='{1}'\nORDER BY 7";

        public ColumnMetadataReader(String owner, String table, TypeMapper types, ConnectionContext context) : base(BuildQuery(owner, table), types, context) {
        }

        /// <summary>
        /// Doubles every single quote, the SQL way to write a quote inside a '...' literal, so
        /// O'NEIL becomes O''NEIL; null is returned as null.
        /// </summary>
        internal static String EscapeLiteral(String value) {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Adds a WHERE clause to ColumnsQuery for whichever of owner and table wU does not flag,
        /// joins the two with AND when both are present, and always ends with the ORDER BY. With
        /// owner HR and table EMP the tail reads WHERE OWNER = 'HR' AND TABLE_NAME ='EMP'  ORDER BY
        /// OWNER,TABLE_NAME,COLUMN_ID. With neither, no WHERE is added and the whole view is
        /// queried.
        /// </summary>
        private static String BuildQuery(String owner, String table) {
            Boolean hasOwner = !RequestHelpers.wU(owner);
            Boolean hasTable = !RequestHelpers.wU(table);
            SqlBuilder query = new SqlBuilder(ColumnsQuery);
            if (hasOwner || hasTable) {
                query.rT(" WHERE");
            }

            if (hasOwner) {
                query.rT(RequestHelpers.tA(" OWNER = '{0}'", new String[]{ EscapeLiteral(owner) }));
                if (hasTable) {
                    query.rT(" AND");
                }
            }

            if (hasTable) {
                query.rT(RequestHelpers.tA(" TABLE_NAME ='{0}'", new String[]{ EscapeLiteral(table) }));
            }

            query.rT("  ORDER BY OWNER,TABLE_NAME,COLUMN_ID");
            String result = query.ToString();
            return result;
        }

        /// <summary>
        /// The result is what callers pass on as the data type code: ReadColumns gives it to
        /// ColumnInfo as dataType. A name starting with "PL/SQL " (7 characters) is first replaced
        /// by TextUtil.S(name, 7). A name matching FLOAT, or a scale equal to TypeMapper.b, gives
        /// 15 when precision is at most TypeMapper.a and 8 otherwise. Any other name is looked up
        /// with TypeMapper.t.
        /// </summary>
        public static Int32 ResolveDataLength(String typeName, Int32 scale, Int32 precision, ConnectionContext context) {
            String name = typeName;
            Int32 result;
            if (!RequestHelpers.wU(name) && name.StartsWith("PL/SQL ")) {
                name = TextUtil.S(name, 7);
            }

            if (scale == TypeMapper.b || RequestHelpers.vF("FLOAT", name)) {
                result = (precision <= TypeMapper.a ? 15 : 8);
            } else {
                result = TypeMapper.t(name);
            }

            return result;
        }

        /// <summary>
        /// Marks the columns of this table's P and U constraints as keys and attaches foreign-key
        /// text to columns. It returns the same list it was given, with changed entries replaced in
        /// place. No query runs when wU flags the table.
        /// </summary>
        private ResultList<ColumnInfo> ApplyConstraints(String catalog, String schema, String table, ResultList<ColumnInfo> columns) {
            ResultList<ColumnInfo> result;
            if (RequestHelpers.wU(table)) {
                result = columns;
            } else {
                String query = RequestHelpers.tA(ConstraintsQuery, new String[]{ EscapeLiteral(table), EscapeLiteral(schema) });
                QueryResult rows = e().S(query);
                // keys holds the column rows of each non-R constraint and foreignKeys those of R
                // constraints, grouped by constraint name as [column, table, owner]. references
                // maps a foreign key name to the constraint it points at. keyColumns collects the
                // column names that belong to a key of this very table.
                LookupMap<String,ResultList<String[]>> keys = new LookupMap<String,ResultList<String[]>>();
                LookupMap<String,ResultList<String[]>> foreignKeys = new LookupMap<String,ResultList<String[]>>();
                LookupMap<String,String> references = new LookupMap<String,String>();
                LookupMap<String,Object> keyColumns = new LookupMap<String,Object>();
                while (rows.YO()) {
                    String constraintType = (String) rows.pl(0, DbType.String);
                    String constraintName = (String) rows.pl(1, DbType.String);
                    String columnName = (String) rows.pl(2, DbType.String);
                    String tableName = (String) rows.pl(3, DbType.String);
                    String owner = (String) rows.pl(5, DbType.String);
                    Boolean isForeign = RequestHelpers.vF(constraintType, "R");
                    LookupMap<String,ResultList<String[]>> target = (isForeign ? foreignKeys : keys);
                    ResultList<String[]> entries;
                    if (target.ContainsKey(constraintName)) {
                        entries = target.y(constraintName);
                    } else {
                        entries = new ResultList<String[]>();
                        target.j(constraintName, entries);
                    }

                    entries.Add(new String[]{ columnName, tableName, owner });
                    if (isForeign) {
                        String referencedName = (String) rows.pl(4, DbType.String);
                        references.j(constraintName, referencedName);
                    } else if (RequestHelpers.vF(table, tableName)) {
                        keyColumns.j(columnName, columnName);
                    }
                }

                // For each foreign key, builds a prefix from the constraint name and its local
                // columns, then one entry per local column that points at the referenced column at
                // the same index. For constraint FK_ORD on CUST_ID, REGION, referencing key
                // columns ID, REG of SALES.CUSTOMERS in catalog C, the prefix is [FK_ORD_CUST_ID_
                // REGION]. CUST_ID then gets [FK_ORD_CUST_ID_
                // REGION]=[C].[SALES].[CUSTOMERS].[ID].
                LookupMap<String,SqlBuilder> foreignKeyText = new LookupMap<String,SqlBuilder>();
                foreach (String constraintName in references.a()) {
                    String referencedName = references.y(constraintName);
                    ResultList<String[]> referencedColumns = keys.y(referencedName);
                    ResultList<String[]> localColumns = foreignKeys.y(constraintName);
                    SqlBuilder prefix = new SqlBuilder("[").rT(constraintName);
                    for (Int32 index = 0; index < localColumns.m(); index++) {
                        if (index > 0) {
                            prefix.rT("_ ").rT(localColumns.XC(index) [0]);
                        } else {
                            prefix.rT("_").rT(localColumns.XC(index) [0]);
                        }
                    }

                    prefix.rT("]");
                    for (Int32 index = 0; index < localColumns.m(); index++) {
                        // A fresh builder per column, since the prefix text is shared by all
                        // columns of the constraint.
                        SqlBuilder entry = new SqlBuilder(prefix.ToString());
                        String[] referencedColumn = referencedColumns.XC(index);
                        entry.rT("=[").rT(catalog).rT("].[").rT(referencedColumn[2]).rT("].[").rT(referencedColumn[1]).rT("].[").rT(referencedColumn[0])
                            .rT("]");
                        String columnName = localColumns.XC(index) [0];
                        // A column that belongs to several foreign keys gets their entries joined
                        // with commas, in the order the constraints are visited.
                        if (foreignKeyText.ContainsKey(columnName)) {
                            foreignKeyText.y(columnName).rT(",").rT(entry);
                        } else {
                            foreignKeyText.j(columnName, entry);
                        }
                    }
                }

                // With no key column and no foreign key text, the list is returned untouched.
                if (keyColumns.j() == 0 && foreignKeyText.j() == 0) {
                    result = columns;
                } else {
                    for (Int32 index = 0; index < columns.m(); index++) {
                        ColumnInfo column = columns.XC(index);
                        String columnName = column.d();
                        Boolean isKey = keyColumns.ContainsKey(columnName);
                        Boolean hasForeignKey = foreignKeyText.ContainsKey(columnName);
                        // Only columns named in either map are rebuilt through ColumnInfo.u. The
                        // column's existing values go into the other arguments, along with the key
                        // flag and the foreign key text (null when the column has none). The new
                        // object replaces the old one at the same index, so order and count stay
                        // the same.
                        if (isKey || hasForeignKey) {
                            column = ColumnInfo.u(column,column.R(),column.S(),column.N(),column.k(),column.XI(),column.d(),column.XJ(),
                                column.y(),column.f(),column.V(),column.m(),column.j(),column.L(),column.H(),column.t(),
                                column.e(),column.q(),isKey,column.Z(),column.RI(),hasForeignKey ? foreignKeyText.y(columnName).ToString() : null);
                            columns.H(index, column);
                        }
                    }

                    result = columns;
                }
            }

            return result;
        }

        /// <summary>
        /// Joins schema and name with a dot, so HR and EMP give HR.EMP. Both readers use it as the
        /// grouping key, so same-named tables or objects in different schemas stay apart.
        /// </summary>
        public static String QualifyName(String schema, String name) {
            SqlBuilder builder = new SqlBuilder();
            builder.rT(schema).rT(".").rT(name);
            String result = builder.ToString();
            return result;
        }

        /// <summary>
        /// Builds a ColumnInfo for each row of the column query and groups them per schema.table.
        /// It then runs ApplyConstraints once per group, one constraint query per table, and
        /// flattens the groups into one array. Ordinals number the columns across all tables in
        /// read order, not per table.
        /// </summary>
        public ColumnInfo[] ReadColumns(String catalog) {
            R();
            LookupMap<String,Object[]> tables = new LookupMap<String,Object[]>();
            Int32 ordinal = 0;
            while (YO()) {
                String schema = (String) pl(0, DbType.String);
                String table = (String) pl(1, DbType.String);
                String column = (String) pl(2, DbType.String);
                Int32 length = 0;
                Int32 scale = 0;
                Int32 precision = 0;
                Object value = null;
                // Length, precision and scale start at 0, and a null reads as 0. If one of these
                // reads throws, the exception is dropped and the values not yet read stay 0, so
                // the row is still added.
                try {
                    value = pl(4, DbType.Int32);
                    length = (value == null ? 0 : (Int32) value);
                    value = pl(5, DbType.Int32);
                    precision = (value == null ? 0 : (Int32) value);
                    value = pl(6, DbType.Int32);
                    scale = (value == null ? 0 : (Int32) value);
                } catch(System.Exception) {
                }
                String typeName = (String) pl(3, DbType.String);
                // The raw scale goes to ResolveDataLength before TypeMapper.k replaces it, so the
                // type decision sees the value from the view.
                Int32 dataType = ResolveDataLength(typeName, scale, precision, e());
                scale = TypeMapper.k(scale);
                String nullable = (String) pl(7, DbType.String);
                // Any value that vF does not match to N counts as nullable; only a match to YES
                // marks a column hidden.
                Boolean isNullable = !RequestHelpers.vF(nullable, "N");
                String hidden = (String) pl(8, DbType.String);
                Boolean isHidden = RequestHelpers.vF(hidden, "YES");
                // ROWID and UROWID columns are flagged as row id, key and unique. Every other
                // column starts with neither flag and can gain key status in ApplyConstraints.
                Boolean isRowId = RequestHelpers.vF("ROWID", typeName) || RequestHelpers.vF("UROWID", typeName);
                Boolean isKey = isRowId;
                Boolean isUnique = isRowId;
                Boolean isSearchable = true;
                Boolean isAutoIncrement = false;
                String defaultValue = null;
                String remarks = null;
                String baseColumn = column;
                String baseTable = table;
                ExtraProperties extraProperties = new ExtraProperties();
                extraProperties.i(typeName, typeName);
                ColumnInfo info = new ColumnInfo(ordinal++, catalog, schema, table, baseTable, column, baseColumn, dataType, length, precision, scale, isRowId, isSearchable, isHidden, isNullable, isUnique,
                    isAutoIncrement, isKey, defaultValue, remarks, extraProperties);
                String key = QualifyName(schema, table);
                ResultList<ColumnInfo> tableColumns;
                // Each group is an array of schema, table and column list, so the later loop gets
                // the schema and table without splitting the key.
                if (!tables.ContainsKey(key)) {
                    tableColumns = new ResultList<ColumnInfo>();
                    tables.j(key, new Object[]{ schema, table, tableColumns });
                } else {
                    tableColumns = (ResultList<ColumnInfo>) tables.y(key) [2];
                }

                tableColumns.Add(info);
            }

            ResultList<ColumnInfo> allColumns = new ResultList<ColumnInfo>();
            foreach (Object[] entry in tables.Values) {
                String schema = (String) entry[0];
                String table = (String) entry[1];
                ResultList<ColumnInfo> tableColumns = (ResultList<ColumnInfo>) entry[2];
                tableColumns = ApplyConstraints(catalog, schema, table, tableColumns);
                using (ItemEnumerator<ColumnInfo> enumerator = tableColumns.d()) {
                    while (enumerator.MoveNext()) {
                        allColumns.Add(enumerator.Current);
                    }
                }
            }

            ColumnInfo[] result = allColumns.d(typeof (ColumnInfo));
            return result;
        }
    }
}
