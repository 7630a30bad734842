/*
 * Rewrites a formula column with two or more arguments into a list of IS NOT NULL tests, each
 * paired with its argument. MapColumn emits a leading null slot, then an IS NOT NULL criterion
 * followed by the argument itself for every argument except the last. It ends with the last
 * argument on its own as the fallback. IsMappable checks the formula type, the decoded name and
 * that there is more than one argument, so the loop always runs at least once.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess{

internal sealed partial class ColumnNullCheckRewriter : IColumnExpressionMapper
{
    static ColumnNullCheckRewriter()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }

    public SqlExpression MapColumn(SqlColumn col)
    {
        if (!Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079468036, 21, 2, 8L), col.GetColumnName()))
        {
            return col;
        }
        SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>();
        sqlCollection.Add((SqlExpression)null);
        SqlFormulaColumn formulaColumn = (SqlFormulaColumn)col;
        // The loop stops one short of the end; for a, b, c the list is null, a IS NOT NULL, a, b
        // IS NOT NULL, b, c.
        for (int index = 0; index < formulaColumn.GetParameters().Size() - 1; ++index)
        {
            SqlExpression parameter = formulaColumn.GetParameters().Get(index);
            SqlCriteria criteria = new SqlCriteria(parameter, ComparisonType.IS_NOT, (SqlExpression)new SqlValueExpression(SqlValue.GetNullValueInstance()));
            sqlCollection.Add((SqlExpression)criteria);
            sqlCollection.Add(parameter);
        }
        sqlCollection.Add(formulaColumn.GetParameters().Get(formulaColumn.GetParameters().Size() - 1));
        return formulaColumn.HasAlias() ? (SqlExpression)new SqlFormulaColumn(StringResolver.DecodeString(14L, null, 994154706, 7), formulaColumn.GetAlias(), sqlCollection) : (SqlExpression)new SqlFormulaColumn(StringResolver.DecodeString(11L, null, 994154708, 1), sqlCollection);
    }

    public bool IsMappable(SqlColumn column)
    {
        bool flag = column is SqlFormulaColumn && Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079468033, 22, 7, 6L), ((SqlFormulaColumn)column).GetColumnName()) && ((SqlFormulaColumn)column).GetParameters().Size() > 1;
        return flag;
    }

    internal sealed class CriteriaHolder
    {
        internal SqlExpression Expression;
        internal bool IsReady;
    }
}

}
