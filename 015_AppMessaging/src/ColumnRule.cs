/*
 * Base for rules that decide from a clause kind and a column's catalog, schema, table and name
 * whether they apply, then return a rewritten column; the constants number those clause kinds.
 */
using EvdeFen.Sql;

namespace App.Messaging {
	internal abstract class ColumnRule {
        protected internal abstract SqlColumn Rewrite(SqlColumn column);
        protected internal abstract bool Matches(int kind, string catalog, string schema, string table, string column);

        protected internal const int None = 0;

		protected internal const int Columns = 1;

		protected internal const int From = 2;

		protected internal const int Criteria = 3;

		protected internal const int GroupBy = 4;

		protected internal const int Having = 5;

		protected internal const int OrderBy = 6;

        protected ColumnRule() {
        }
    }
}
