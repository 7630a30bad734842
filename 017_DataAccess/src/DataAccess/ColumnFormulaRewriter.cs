/*
 * Rewrites a two-argument formula column into a new formula whose argument list is a leading null
 * slot, a criterion testing whether the first argument differs from the second, the first
 * argument, and a SQL NULL. IsMappable screens columns by type, decoded name and argument count,
 * and MapColumn builds the replacement, keeping the alias when there is one.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess{
    internal sealed class ColumnFormulaRewriter : IColumnExpressionMapper
    {
        static ColumnFormulaRewriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SqlExpression MapColumn(SqlColumn col)
        {
            // Columns whose name doesn't match the decoded entry come back unchanged.
            if (!Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079472127, 23, 7, 4L), col.GetColumnName()))
            {
                return col;
            }
            // The cast relies on IsMappable's screening; for arguments x and y the new list is
            // null, x != y, x, NULL.
            SqlFormulaColumn formulaColumn = (SqlFormulaColumn)col;
            SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>();
            sqlCollection.Add((SqlExpression)null);
            SqlCriteria criteria = new SqlCriteria(formulaColumn.GetParameters().Get(0), ComparisonType.NOT_EQUAL, formulaColumn.GetParameters().Get(1));
            sqlCollection.Add((SqlExpression)criteria);
            sqlCollection.Add(formulaColumn.GetParameters().Get(0));
            sqlCollection.Add((SqlExpression)new SqlValueExpression(SqlValue.GetNullValueInstance()));
            return col.HasAlias() ? (SqlExpression)new SqlFormulaColumn(StringResolver.DecodeString(1L, null, 994154710, 3), formulaColumn.GetAlias(), sqlCollection) : (SqlExpression)new SqlFormulaColumn(StringResolver.DecodeString(12L, null, 994154709, 0), sqlCollection);
        }

        public bool IsMappable(SqlColumn col)
        {
            bool result = (col is SqlFormulaColumn) && Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079472125, 1, 5, 8L), ((SqlFormulaColumn)col).GetColumnName()) && ((SqlFormulaColumn)col).GetParameters().Size() == 2;
            return result;
        }
    }
}
