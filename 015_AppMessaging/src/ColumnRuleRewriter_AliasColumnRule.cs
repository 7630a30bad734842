/*
 * Adds an alias equal to the column's own name to select-list columns that have none. The catalog,
 * schema, table and column given to the constructor filter which columns qualify.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal sealed partial class ColumnRuleRewriter {

        internal sealed class AliasColumnRule : ColumnRule {
            private string catalog;
            private string schema;
            private string table;
            private string column;

            public AliasColumnRule(string catalog, string schema, string table, string column) {
                this.catalog = catalog;
                this.schema = schema;
                this.table = table;
                this.column = column;
            }

            protected internal override SqlColumn Rewrite(SqlColumn column) {
                // Wildcards and columns that already carry an alias come back unchanged, so
                // applying this rule twice adds nothing more.
                bool flag = column is SqlGeneralColumn && !(column is SqlWildcardColumn) && !column.HasAlias();
                if(flag) {
                    // The column name is passed as both name and alias, so for example an
                    // unaliased t.price is rebuilt as price aliased price, keeping its table and
                    // value expression.
                    column = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), column.GetColumnName(), column.GetValueExpr());
                }
                return column;
            }

            protected internal override bool Matches(int kind, string catalog, string schema, string table, string column) {
                // The rule matches only kind 1, the select list. A stored part that is null
                // accepts any value, and each non-null part must match case-insensitively.
                bool flag = kind != 1 || ((this.catalog != null && !StringUtil.EqualsIgnoreCase(catalog, this.catalog)) || (this.schema != null && !StringUtil.EqualsIgnoreCase(schema, this.schema)) || (this.table != null && !StringUtil.EqualsIgnoreCase(table, this.table)) || (this.column != null && !StringUtil.EqualsIgnoreCase(column, this.column)));
                return !flag;
            }
        }
    }
}
