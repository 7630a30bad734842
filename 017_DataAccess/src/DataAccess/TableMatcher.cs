/*
 * Compares two tables by matching each one's name against the other's alias, ignoring case, in
 * either direction.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess{
    internal sealed class TableMatcher : ITableComparer
    {
        static TableMatcher()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public bool TablesEqual(SqlTable table, SqlTable cmpTable)
        {
            // A missing table on either side counts as a match, so columns without a table are
            // compared by their names and aliases alone.
            bool flag = table != null && cmpTable != null;
            if (!flag)
            {
                return true;
            }
            bool aliases = Utilities.EqualIgnoreCase(table.GetName(), cmpTable.GetAlias());
            bool flag1 = Utilities.EqualIgnoreCase(cmpTable.GetName(), table.GetAlias());
            return aliases || flag1;
        }
    }
}
