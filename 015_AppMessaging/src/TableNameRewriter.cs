/*
 * Rewrites table references in the TABLE clause: it fills in a missing catalog or schema from
 * configured defaults and shortens over-long names. When the catalog or schema flag is off, that
 * part is dropped. A table is rebuilt only when a part differs case-insensitively. Subquery
 * columns are modified recursively on a cloned statement.
 */
using EvdeFen.Sql;

namespace App.Messaging {
	internal sealed class TableNameRewriter : SqlModifier {
		/// <summary>
		/// The default of -1, like 0, turns truncation off, because only positive values are acted
		/// on.
		/// </summary>
		private int maxLength;
		/// <summary>
		/// This is a bit mask of the constants below, and its default of 7 enables name, schema and
		/// catalog.
		/// </summary>
		private int flags;
		private string defaultCatalog;
		private string defaultSchema;
		public const int NameFlag = 1;
		public const int SchemaFlag = 2;
		public const int CatalogFlag = 4;
		public const int AllFlags = 7;

        public TableNameRewriter() {
            this.maxLength = -1;
            this.flags = 7;
            this.defaultCatalog = null;
            this.defaultSchema = null;
        }

        public void SetMaxLength(int length) {
            this.maxLength = length;
        }
        public void SetFlags(int value) {
            this.flags = value;
        }
        public void SetCatalog(string value) {
            this.defaultCatalog = value;
        }
        public void SetSchema(string value) {
            this.defaultSchema = value;
        }
        protected override SqlTable Visit(SqlTable table) {
            bool flag = base._clause == SqlModifier.CLAUSE_TYPE.TABLE;
            if(flag) {
                string text = null;
                string catalog = table.GetCatalog();
                // With the flag set, an existing catalog is kept and only a null one takes
                // defaultCatalog. With the flag cleared, the catalog stays null and is removed
                // from the reference.
                bool flag2 = (this.flags & 4) > 0;
                if(flag2) {
                    text = catalog;
                    bool flag3 = text == null;
                    if(flag3) {
                        text = this.defaultCatalog;
                    }
                }
                string text2 = null;
                string schema = table.GetSchema();
                bool flag4 = (this.flags & 2) > 0;
                if(flag4) {
                    text2 = schema;
                    bool flag5 = text2 == null;
                    if(flag5) {
                        text2 = this.defaultSchema;
                    }
                }
                string name = table.GetName();
                string text3 = name;
                // For example, with maxLength 8 the name CustomerOrders becomes Customer. Names at
                // or under the limit pass through.
                bool flag6 = this.maxLength > 0 && text3 != null && text3.Length > this.maxLength;
                if(flag6) {
                    text3 = StringHelper.Substring(text3, 0, this.maxLength);
                }
                // The comparison ignores case, so a part that changed only in letter case does not
                // cause a rebuild.
                bool flag7 = !StringUtil.EqualsIgnoreCase(catalog, text)
                                || !StringUtil.EqualsIgnoreCase(schema, text2)
                                || !StringUtil.EqualsIgnoreCase(name, text3);
                if(flag7) {
                    // The original name becomes the alias when none exists, so columns qualified
                    // by the old table name still refer to this table after the rename.
                    table = new SqlTable(text, text2, text3, table.HasAlias() ? table.GetAlias() : name, table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());
                }
            }
            return base.Visit(table);
        }
        protected override SqlColumn Visit(SqlColumn column) {
            bool flag = column is SqlSubQueryColumn;
            if(flag) {
                // The subquery is modified on the result of Clone rather than on the query the
                // column holds. A new column, keeping the old alias, is built only when Modify
                // reports a change.
                SqlQueryStatement sqlQueryStatement = (SqlQueryStatement)((SqlSubQueryExpression)column.GetExpr()).GetQuery().Clone();
                bool flag2 = base.Modify(new SqlParser(sqlQueryStatement));
                if(flag2) {
                    column = new SqlSubQueryColumn(column.GetAlias(), new SqlSubQueryExpression(sqlQueryStatement));
                }
            }
            return base.Visit(column);
        }
	}
}
