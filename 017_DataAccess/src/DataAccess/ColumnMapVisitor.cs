using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

namespace DataAccess
{
    /// <summary>
    /// Collects, for one table, which column of another table each of its columns is compared equal
    /// to.
    /// </summary>
    sealed class ColumnMapVisitor : ISqlQueryVisitor
    {
        ConnectionDatabaseFunction.CachedTable cachedTable;

        public ColumnMapVisitor(SqlTable table)
        {
            cachedTable.columnIndex = new JavaHashtable<string, SqlGeneralColumn>();
            cachedTable.table = (SqlTable)table;
        }

        public JavaHashtable<string, SqlGeneralColumn> GetColumnMap()
        {
            return cachedTable.columnIndex;
        }

        /// <summary>
        /// Only equality criteria create mappings; other comparison operators and non-criteria
        /// nodes are ignored.
        /// </summary>
        public void Visit(SqlConditionNode node)
        {
            if (node is SqlCriteria)
            {
                if (((SqlCriteria)node).GetOperator() == ComparisonType.EQUAL)
                {
                    AddMapping(((SqlCriteria)node).GetLeft(), ((SqlCriteria)node).GetRight());
                }
            }
        }

        private void AddMapping(SqlExpression left, SqlExpression right)
        {
            if (left is SqlGeneralColumn)
            {
                if (right is SqlGeneralColumn)
                {
                    SqlGeneralColumn leftC, rightC;
                    leftC = (SqlGeneralColumn)left;
                    rightC = (SqlGeneralColumn)right;
                    // Table names match case-insensitively; when both sides belong to this table,
                    // only the left column is mapped. A later equality on the same column replaces
                    // the earlier mapping, e.g. a.x = b.y then a.x = c.z leaves x mapped to c.z.
                    if (Utilities.EqualIgnoreCase(leftC.GetTableName(), cachedTable.table.GetName()))
                    {
                        cachedTable.columnIndex.Put(leftC.GetColumnName(), rightC);
                    }
                    else if (Utilities.EqualIgnoreCase(rightC.GetTableName(), cachedTable.table.GetName()))
                    {
                        cachedTable.columnIndex.Put(rightC.GetColumnName(), leftC);
                    }
                }
            }
        }

        public void Visit(SqlTable node)
        {
        }

        public void Visit(SqlStatement node)
        {
        }

        public void Visit(SqlColumn node)
        {
        }
    }
}
