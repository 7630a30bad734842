/*
 * Decides whether two columns refer to the same thing. Their tables must first match under
 * TableMatcher, and then one column's name must equal the other's alias, ignoring case.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess{
    internal sealed class ColumnMatcher : IColumnComparer
    {
        private TableMatcher tableMatcher = new TableMatcher();

        static ColumnMatcher()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public bool ColumnsEqual(SqlColumn column, SqlColumn cmpColumn)
        {
            bool tablesEqual = tableMatcher.TablesEqual(column.GetTable(), cmpColumn.GetTable());
            if (!tablesEqual)
            {
                return false;
            }
            // The test runs both ways, so a column named id matches one aliased id whichever side
            // it is on.
            bool nameMatchesAlias = Utilities.EqualIgnoreCase(column.GetColumnName(), cmpColumn.GetAlias());
            bool aliasMatchesName = Utilities.EqualIgnoreCase(cmpColumn.GetColumnName(), column.GetAlias());
            return nameMatchesAlias || aliasMatchesName;
        }
    }
}
