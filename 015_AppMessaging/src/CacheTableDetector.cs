/*
 * Walks a parsed SQL statement as a SqlModifier and records whether it names a cache or temp
 * table, or has a formula column that SqlUtilities reports as a known aggregation. IsSafeToModify
 * is true only when neither was seen. StatementBase.RewriteQuery runs a fresh detector and adds
 * its MaxRows limit only on that answer.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal sealed class CacheTableDetector : SqlModifier
    {
        private bool hasCacheTable;

        private bool hasAggregation;

        public bool IsSafeToModify()
        {
            return !hasCacheTable && !hasAggregation;
        }

        protected override SqlTable Visit(SqlTable table)
        {
            if (table != null && !table.IsNestedQueryTable() && !table.IsNestedJoinTable())
            {
                string name = table.GetName();
                if (SqlUtilities.IsCacheTable(name) || SqlUtilities.IsTempTable(name))
                {
                    hasCacheTable = true;
                    return table;
                }
            }
            return base.Visit(table);
        }

        protected override SqlColumn Visit(SqlColumn column)
        {
            if (column is SqlFormulaColumn && SqlUtilities.IsKnownAggragation(((SqlFormulaColumn)column).GetColumnName()))
            {
                hasAggregation = true;
                return column;
            }
            return base.Visit(column);
        }
    }
}
