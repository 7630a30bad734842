/*
 * Simplifies SELECT statements by dropping DISTINCT or GROUP BY when the table's key columns
 * already make rows unique. Key columns come from the metadata passed to the constructor. Nested
 * queries are handled by a new visitor that shares the same metadata: these are queries used as
 * tables, EXISTS subqueries and IN (SELECT) subqueries. Any exception from a nested query or from
 * the metadata lookup is swallowed, so the statement in question is left as it was.
 */
namespace DataAccess {
    internal sealed partial class QueryTableVisitor : EvdeFen.Sql.ISqlQueryVisitor {
        private EvdeFen.Sql.IDataMetadata metadata;
        public QueryTableVisitor(EvdeFen.Sql.IDataMetadata a) {
            metadata = a;
        }
        /// <summary>
        /// Walks a table reference: a nested query gets its own visitor, then the nested join table
        /// and the joined table are visited recursively in turn.
        /// </summary>
        public void Visit(EvdeFen.Sql.SqlTable a) {
            if (a.IsNestedQueryTable()) {
                EvdeFen.Sql.SqlStatement query = a.GetQuery();
                try {
                    (query as EvdeFen.Sql.SqlQueryStatement).Accept(new QueryTableVisitor(metadata));
                } catch (System.Exception) {
                }
            }
            if (a.IsNestedJoinTable()) {
                Visit(a.GetNestedJoin() as EvdeFen.Sql.SqlTable);
            }
            if (a.HasJoin()) {
                Visit((a.GetJoin() as EvdeFen.Sql.SqlJoin).GetTable());
            }
        }
        public void Visit(EvdeFen.Sql.SqlStatement a) {
            EvdeFen.Sql.SqlSelectStatement select = a as EvdeFen.Sql.SqlSelectStatement;
            if (select == null) {
                return;
            }
            // A select with neither DISTINCT nor GROUP BY has nothing to simplify, so it is left
            // untouched.
            if (!select.IsDistinct() && select.GetGroupBy().Size() == 0) {
                return;
            }
            // The statement is also left alone whenever
            // SqlQueryAnalyzer.ContainsNonAggregateColumn reports true for its select list.
            if (SqlQueryAnalyzer.ContainsNonAggregateColumn(select.GetColumns())) {
                return;
            }
            EvdeFen.Sql.SqlTable table = a.GetTable() as EvdeFen.Sql.SqlTable;
            if (!table.IsSourceTable()) {
                return;
            }
            // Starting from an empty array means a failed lookup yields no key columns, and the
            // later size checks then keep both DISTINCT and GROUP BY.
            EvdeFen.Sql.ColumnInfo[] columns = new EvdeFen.Sql.ColumnInfo[0];
            try {
                columns = metadata.GetTableMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
            } catch (System.Exception) {
            }
            MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo> keyColumns = new MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo>();
            for (int t = 0; t < columns.Length; t++) {
                if (columns[t].GetIsKey()) {
                    keyColumns.Add(columns[t]);
                }
            }
            // The comparer matches only general columns whose name is one of the key columns, so
            // matched gathers the selected columns that hit a key.
            ColumnComparer<EvdeFen.Sql.SqlColumn> comparer = new ColumnComparer<EvdeFen.Sql.SqlColumn>(keyColumns);
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> matched = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
            EvdeFen.Sql.SqlUtilities.FetchElement<EvdeFen.Sql.SqlColumn>(a.GetColumns(), matched, comparer);
            // For example, with key (id), "SELECT DISTINCT id, name" matches 1 of 1 keys, so
            // DISTINCT is dropped. The size > 0 guard stops a keyless table (0 == 0) from
            // qualifying.
            if (matched.Size() == keyColumns.Size() && keyColumns.Size() > 0) {
                select.SetDistinct(false);
            }
            // count tallies GROUP BY items that are not plain columns or whose alias appears in
            // the select list; if every item qualifies, DISTINCT is dropped.
            if (select.IsDistinct() && select.GetGroupBy().Size() > 0) {
                int count = 0;
                foreach (EvdeFen.Sql.SqlExpression expression in select.GetGroupBy()) {
                    if (!(expression is EvdeFen.Sql.SqlColumn)) {
                        count++;
                        continue;
                    }
                    bool found = false;
                    EvdeFen.Sql.SqlColumn groupColumn = (EvdeFen.Sql.SqlColumn)expression;
                    foreach (EvdeFen.Sql.SqlColumn column in select.GetColumns()) {
                        // Aliases are compared without regard to case.
                        if (MelmeTro.core.Utilities.EqualIgnoreCase(groupColumn.GetAlias(), column.GetAlias())) {
                            found = true;
                            break;
                        }
                    }
                    if (found) {
                        count++;
                    }
                }
                if (count == select.GetGroupBy().Size()) {
                    select.SetDistinct(false);
                }
            }
            // Builds the general GROUP BY columns, swapping each for the select-list column with
            // the same alias so the comparer sees that column's name. Wildcard and non-general
            // columns are skipped.
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> groupColumns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
            for (int p = 0; p < select.GetGroupBy().Size(); p++) {
                EvdeFen.Sql.SqlExpression expression = select.GetGroupBy().Get(p);
                if (!(expression is EvdeFen.Sql.SqlGeneralColumn)) {
                    continue;
                }
                EvdeFen.Sql.SqlGeneralColumn generalColumn = (EvdeFen.Sql.SqlGeneralColumn)expression;
                foreach (EvdeFen.Sql.SqlColumn column in a.GetColumns()) {
                    if (column is EvdeFen.Sql.SqlWildcardColumn) {
                        continue;
                    }
                    if (!(column is EvdeFen.Sql.SqlGeneralColumn)) {
                        continue;
                    }
                    if (MelmeTro.core.Utilities.EqualIgnoreCase(column.GetAlias(), generalColumn.GetAlias())) {
                        generalColumn = (EvdeFen.Sql.SqlGeneralColumn)column;
                        break;
                    }
                }
                groupColumns.Add(generalColumn);
            }
            // matched still holds the select-list hits, so it is cleared before reuse.
            matched.Clear();
            EvdeFen.Sql.SqlUtilities.FetchElement<EvdeFen.Sql.SqlColumn>(groupColumns, matched, comparer);
            // When the grouped columns cover every key column, each group is a single row, so the
            // GROUP BY list is emptied.
            if (matched.Size() == keyColumns.Size() && keyColumns.Size() > 0) {
                select.GetGroupBy().Clear();
            }
        }
        /// <summary>
        /// Columns hold nothing this visitor rewrites.
        /// </summary>
        public void Visit(EvdeFen.Sql.SqlColumn a) {
        }
        /// <summary>
        /// Only EXISTS and IN (SELECT) conditions carry a subquery; any other node returns
        /// immediately.
        /// </summary>
        public void Visit(EvdeFen.Sql.SqlConditionNode a) {
            EvdeFen.Sql.SqlStatement query = null;
            if (a is EvdeFen.Sql.SqlConditionExists) {
                query = ((EvdeFen.Sql.SqlConditionExists)a).GetSubQuery();
            }
            if (a is EvdeFen.Sql.SqlConditionInSelect) {
                query = ((EvdeFen.Sql.SqlConditionInSelect)a).GetRightQuery();
            }
            if (query == null) {
                return;
            }
            try {
                (query as EvdeFen.Sql.SqlQueryStatement).Accept(new QueryTableVisitor(metadata));
            } catch (System.Exception) {
            }
        }
        /// <summary>
        /// Returns 0 for a general column whose name case-insensitively equals a key column, and -1
        /// for anything else.
        /// </summary>
        internal sealed class ColumnComparer<TColumn> : EvdeFen.Sql.ISqlElementComparable<TColumn> where TColumn : EvdeFen.Sql.SqlColumn {
            private readonly MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo> keyColumns;
            public ColumnComparer(MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo> a) {
                this.keyColumns = a;
            }
            public int CompareTo(TColumn a) {
                if (!(a is EvdeFen.Sql.SqlGeneralColumn)) {
                    return -1;
                }
                EvdeFen.Sql.ColumnInfo info = this.FindColumn(a.GetColumnName());
                if (info == null) {
                    return -1;
                }
                if (!info.GetIsKey()) {
                    return -1;
                }
                return 0;
            }
            /// <summary>
            /// Returns the first key column with a case-insensitively equal name, or null when none
            /// matches.
            /// </summary>
            private EvdeFen.Sql.ColumnInfo FindColumn(string a) {
                foreach (EvdeFen.Sql.ColumnInfo info in this.keyColumns) {
                    if (MelmeTro.core.Utilities.EqualIgnoreCase(a, info.GetColumnName())) {
                        return info;
                    }
                }
                return null;
            }
        }
    }
}
