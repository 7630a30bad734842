/*
 * Replaces a matched column's name with a new one in every clause kind, keeping the column's
 * table, value expression and any alias. Catalog, schema and table act as optional filters, while
 * the column name is always required to match.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal sealed partial class ColumnRuleRewriter {

        internal sealed class RenameColumnRule : ColumnRule {
            private string catalog;
            private string schema;
            private string table;
            private string column;
            private string newName;
            public RenameColumnRule(string catalog, string schema, string table, string column, string newName) {
                this.catalog = catalog;
                this.schema = schema;
                this.table = table;
                this.column = column;
                this.newName = newName;
            }

            protected internal override bool Matches(int kind, string catalog, string schema, string table, string column) {
                // kind is ignored, so the rule applies in the select list, criteria, grouping,
                // HAVING and ordering alike. Null catalog, schema or table accept anything, but
                // the column name is always compared, even when the stored name is null.
                bool flag = (this.catalog != null && !StringUtil.EqualsIgnoreCase(catalog, this.catalog)) || (this.schema != null && !StringUtil.EqualsIgnoreCase(schema, this.schema)) || (this.table != null && !StringUtil.EqualsIgnoreCase(table, this.table)) || !StringUtil.EqualsIgnoreCase(column, this.column);
                return !flag;
            }

            protected internal override SqlColumn Rewrite(SqlColumn column) {
                bool flag = column is SqlGeneralColumn && !(column is SqlWildcardColumn);
                if(flag) {
                    bool flag2 = column.HasAlias();
                    // An existing alias is carried over, so the result set keeps its old column
                    // label after the rename.
                    if(flag2) {
                        column = new SqlGeneralColumn(column.GetTable(), this.newName, column.GetAlias(), column.GetValueExpr());
                    } else {
                        // Without an alias the three-argument constructor is used, and the output
                        // label follows the new name.
                        column = new SqlGeneralColumn(column.GetTable(), this.newName, column.GetValueExpr());
                    }
                }
                return column;
            }
        }
    }
}
