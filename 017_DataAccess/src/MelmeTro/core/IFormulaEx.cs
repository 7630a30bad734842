/*
 * Contracts for evaluating a formula over a result set and for looking up prepared formulas and
 * constants by column name.
 */
using EvdeFen.Sql;

namespace MelmeTro.core
{
    internal interface IFormulaEx
    {
        object Evaluate(EvalContext ctx, IResultSet rs);
        ReturnTypeInfo GetReturningDataType(EvalContext ctx);
    }

    public interface IFormulaResolver
    {
        EvdeFen.Sql.IFormula GetPreparedFunction(string column);
        SqlValue GetPreparedConstants(string column);
    }
}
