/*
 * Rewrites a two-parameter formula column whose name matches a decoded name, ignoring case, into a
 * four-argument formula under another decoded name. For input f(a, b), MapColumn produces g(null,
 * a = b, NULL, a) and keeps any alias. IsMappable checks the name and requires exactly two
 * parameters. MapColumn reads parameters 0 and 1 directly, so it relies on that check having
 * passed. A small helper that sets an EventWaitHandle also lives here.
 */
using MelmeTro.core;
using EvdeFen.Sql;


namespace DataAccess
{
internal sealed class EqualityFormulaRewriter : IColumnExpressionMapper
    {
    public SqlExpression MapColumn(SqlColumn a)
        {
        object result = default;

		SqlColumn column = (SqlFormulaColumn)a;
        object first = ((SqlFormulaColumn)column).GetParameters().Get(0);
        object second = ((SqlFormulaColumn)column).GetParameters().Get(1);
        // Argument order is fixed: a null slot, the equality test, a SQL NULL literal, then the
        // first operand again.
        object parameters = new SqlCollection<SqlExpression>();
        ((SqlCollection<SqlExpression>)parameters).Add(null);
        ((SqlCollection<SqlExpression>)parameters).Add(((SqlExpression)(new SqlCriteria(((SqlExpression)first), ComparisonType.EQUAL,
            ((SqlExpression)second)))));
        ((SqlCollection<SqlExpression>)parameters).Add(((SqlExpression)(SqlValueExpression.GetNullValueInstance())));
        ((SqlCollection<SqlExpression>)parameters).Add(((SqlExpression)first));

		bool noAlias = (!((SqlFormulaColumn)column).HasAlias());

        if (noAlias)
            {
			result = new SqlFormulaColumn(StringResolver.DecodeString(10L, null, 994154711, 2),
				((SqlCollection<SqlExpression>)parameters));
            }
        else
            {
            result = new SqlFormulaColumn(StringResolver.DecodeString(8L, null, 994154706, 7),

                ((SqlFormulaColumn)column).GetAlias(),

                ((SqlCollection<SqlExpression>)parameters));
            }

		SqlExpression expression = ((SqlExpression)result);

		return expression;
        }
    public bool IsMappable(SqlColumn a)
        {
        SqlColumn column = default;
        bool result = default;

        if (a is SqlFormulaColumn)
            {
            column = (SqlFormulaColumn)a;
            if (Utilities.EqualIgnoreCase((ReturnValueCommand.DecodeTableEntry(1079472124, 10, 4, 15L)),
                ((SqlFormulaColumn)((SqlFormulaColumn)column)).GetColumnName()))
                {
                // Only a count of exactly two passes, which keeps the Get(0) and Get(1) reads in
                // MapColumn in range.
                result = (2 == ((SqlFormulaColumn)column).GetParameters().Size());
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
    static EqualityFormulaRewriter()
        {
        QueryNormalizer2.RegisterResourceResolver();
        }

    internal static bool TrySignal<T0>(T0 handle, int key1, char key2) where T0 : System.Threading.EventWaitHandle
    {
        // Signals the handle by calling Set and returns the result Set reports.
        return handle.Set();
    }
    }
}
