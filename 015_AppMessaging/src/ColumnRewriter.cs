using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Column rewrites against a select list. ResolveAlias and ConvertGeneralColumnForOrderBy resolve a plain
    /// column reference that names an alias of the select list to the aliased column; NameUnnamedColumns names the
    /// unnamed constant, operation and sub-query columns of a select list Column0, Column1, ...
    /// </summary>
    internal static class ColumnRewriter
    {
        /// <summary>
        /// A column qualified by a table, or naming no alias of the list, is returned unchanged.
        /// </summary>
        public static SqlColumn ResolveAlias(SqlColumn column, SqlCollection<SqlColumn> columns)
        {
            if (!(column is SqlGeneralColumn) || column.GetTable() != null || columns == null)
            {
                return column;
            }
            foreach (SqlColumn target in columns)
            {
                if (target != column && target.HasAlias() && IdentifierComparison.EqualsIgnoreCase(target.GetAlias(), column.GetColumnName()))
                {
                    return target;
                }
            }
            return column;
        }

        /// <summary>
        /// Only a plain column of the list is taken, since the caller binds its name to a table.
        /// </summary>
        public static SqlColumn ConvertGeneralColumnForOrderBy(SqlColumn column, SqlCollection<SqlColumn> columns)
        {
            SqlColumn target = ResolveAlias(column, columns);
            return target is SqlGeneralColumn ? target : column;
        }

        public static void NameUnnamedColumns(SqlCollection<SqlColumn> columns)
        {
            int count = 0;
            foreach (SqlColumn column in columns)
            {
                if (!column.HasAlias() && (column is SqlConstantColumn || column is SqlOperationColumn || column is SqlSubQueryColumn))
                {
                    column.SetAlias("Column" + count++);
                }
            }
        }
    }
}
