/*
 * Rewrites a formula column whose name matches a fixed encoded name and that has exactly two
 * arguments into a different formula column, built from an IS NOT NULL test on the first argument
 * followed by both arguments. IsMappable decides whether a column qualifies, and MapColumn, which
 * assumes that check passed, builds the replacement and keeps the alias when there is one.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
internal sealed partial class NotNullFormulaRewriter : IColumnExpressionMapper
    {
    static NotNullFormulaRewriter()
        {
        QueryNormalizer2.RegisterResourceResolver();
        }
    public SqlExpression MapColumn(SqlColumn a)
        {
        // The cast throws for anything but a SqlFormulaColumn, and Get(1) needs at least two
        // parameters, so callers should check IsMappable first.
        SqlColumn column = (SqlFormulaColumn)a;
        object first = ((SqlFormulaColumn)column).GetParameters().Get(0);
        object second = ((SqlFormulaColumn)column).GetParameters().Get(1);
        // The parameter order is a null entry, then first IS NOT NULL, then first, then second.
        // For arguments x and y this gives null, x IS NOT NULL, x, y.
        object parameters = new SqlCollection<SqlExpression>();
        ((SqlCollection<SqlExpression>)parameters).Add(null);
        ((SqlCollection<SqlExpression>)parameters).Add(((SqlExpression)(new SqlCriteria(((SqlExpression)first), ComparisonType.IS_NOT
            , ((SqlExpression)(SqlValueExpression.GetNullValueInstance()))))));

        ((SqlCollection<SqlExpression>)parameters).Add(((SqlExpression)first));
        ((SqlCollection<SqlExpression>)parameters).Add(((SqlExpression)second));

        object result;
        if ((!((SqlFormulaColumn)column).HasAlias()))
            {
            result = new SqlFormulaColumn(StringResolver.DecodeString(8L, null, 994154709, 0), ((SqlCollection<SqlExpression>)parameters));
            }
        else
            {
            result = new SqlFormulaColumn(StringResolver.DecodeString(6L, null, 994154708, 1), ((SqlFormulaColumn)column).GetAlias(),
                                        ((SqlCollection<SqlExpression>)parameters));
            }

		SqlExpression expression = ((SqlExpression)result);

		return expression;
        }
    public bool IsMappable(SqlColumn a)
        {
        object column = default;
        bool result = default;
        if (a is SqlFormulaColumn)
            {
            column = (SqlFormulaColumn)a;
            bool nameMatches = Utilities.EqualIgnoreCase((ConnectionOption.DecodeString(13, 1116065622, 5)),
                ((SqlFormulaColumn)((SqlFormulaColumn)column)).GetColumnName());

            if(nameMatches)
                {
                    // Exactly two parameters are required, which matches the two reads in
                    // MapColumn.
                    result = (2 ==  (((SqlFormulaColumn)column).GetParameters().Size()));
            }
            else
                {
                    result = false;
                }
            }
        else
            {
            result = false;
            }

        return result;
        }
    }
}
