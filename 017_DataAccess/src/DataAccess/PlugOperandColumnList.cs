using EvdeFen.Sql;
using execmodel;

namespace DataAccess
{
    /// <summary>
    /// This is called when we need to create a subselect with the column list that match with the table.
    /// </summary>
    internal sealed class PlugOperandColumnList : ColumnList
    {
        public PlugOperandColumnList(IOperator aParentRef)
            : base(ReturnValueCommand.DecodeTableEntry(1079493834, 8, 3, 0L), aParentRef)
        {

        }
        /// <summary>
        /// Returns the SQL primitives in list order, but only when every entry is a plug operand
        /// whose source alias matches the table's alias, ignoring case. Any other entry makes the
        /// method return null, so a partial array is never returned.
        /// </summary>
        public SqlExpression[] CollectPrimitives(SqlTable tableVal)
        {
            SqlExpression[] expressions = new SqlExpression[Size()];
            int index = 0;
            foreach (IValue aValue in this)
            {
                if (aValue is IPlugOperand && MelmeTro.core.Utilities.EqualsIgnoreCase__(((IPlugOperand)aValue).SourceTable().GetAlias(), tableVal.GetAlias()))
                {
                    expressions[index++] = ((IPlugOperand)aValue).GetSqlPrimitive();
                }
                else
                {
                    return null;
                }
            }
            return expressions;
        }
    }
}
