/*
 * Replaces a one-parameter formula column of a matching name with a four-argument formula that
 * tests that parameter with IS NULL and supplies two numeric literals. The three literal
 * expressions are created once in the static constructor and reused by every call to MapColumn.
 * IsMappable insists on exactly one parameter, which keeps the Get(0) read in MapColumn valid. For
 * f(x) the result is g(null, x IS NULL, FirstValue, SecondValue), and any alias is kept.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
internal sealed class NullCriteriaFormulaRewriter : IColumnExpressionMapper
    {
    /// <summary>
    /// These NUMBER literals fill the third and fourth slots of each rewritten formula. Their text
    /// comes from the decode calls in the static constructor.
    /// </summary>
    private static SqlValueExpression FirstValue;
    private static SqlValueExpression SecondValue;
    /// <summary>
    /// Serves as the right-hand side of the IS test built in MapColumn.
    /// </summary>
    private static SqlValueExpression NullValue;

    public SqlExpression MapColumn(SqlColumn a)
        {
        SqlColumn column = (SqlFormulaColumn)a;
        object parameters = new SqlCollection<SqlExpression>();
        // The criteria is declared as a condition node and is cast back to SqlCriteria when it is
        // added to the list.
        SqlConditionNode criteria = new SqlCriteria(((SqlFormulaColumn)column).GetParameters().Get(0), ComparisonType.IS, NullValue);
        ((SqlCollection<SqlExpression>)parameters).Add(null);
        ((SqlCollection<SqlExpression>)parameters).Add(((SqlCriteria)criteria));
        ((SqlCollection<SqlExpression>)parameters).Add(FirstValue);
        ((SqlCollection<SqlExpression>)parameters).Add(SecondValue);

        object result;
        if ((!((SqlFormulaColumn)column).HasAlias()))
            {
            result = new SqlFormulaColumn(StringResolver.DecodeString(2L, null, 994154704, 5), ((SqlCollection<SqlExpression>)parameters));
            }
        else
            {
            result = new SqlFormulaColumn(StringResolver.DecodeString(6L, null, 994154708, 1), ((SqlFormulaColumn)column).GetAlias(), ((SqlCollection<SqlExpression>)parameters));
            }
        return ((SqlExpression)result);
        }
    public bool IsMappable(SqlColumn a)
        {
        SqlColumn column = default;
        bool result = default;

        if (a is SqlFormulaColumn)
            {
            column = (SqlFormulaColumn)a;

            if (Utilities.EqualIgnoreCase((StringResolver.DecodeString(2L, null, 994154699, 7)), ((SqlFormulaColumn)column).GetColumnName()))
                {
                // Zero or two parameters fail here, even when the name matches.
                result = (1 == ((SqlFormulaColumn)column).GetParameters().Size());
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

    static NullCriteriaFormulaRewriter()
        {
        // Registration runs before the decode calls below fill the three literals.
        QueryNormalizer2.RegisterResourceResolver();

        FirstValue = new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, ResponseParser.DecodeStringFromTable(7, 851953110, 'O')));
        SecondValue = new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, ConnectionOption.DecodeString(7, 1116023732, 4)));
        NullValue = new SqlValueExpression(SqlValue.GetNullValueInstance());
        }
    }
}
