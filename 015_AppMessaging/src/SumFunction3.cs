/*
 * Declares SUM, whose result type is widened from the bound column's type rather than copied.
 */
namespace App.Messaging
{
    internal sealed class SumFunction3 : AggregateFunctionNames {
        public SumFunction3() : base(AggregateFunctionNames.SumName) {
        }
        protected override EvdeFen.Sql.IFunctionArg CreateDynamicArgument(EvdeFen.Sql.IFunctionArg[] args)
        {
            EvdeFen.Sql.ColumnInfo binding = args[0].GetDynamicBinding();
            if (binding == null)
            {
                return null;
            }
            // Type code 2 becomes 11, and 10 or 11 become 12. Any other code, for example 7,
            // passes through unchanged, and the column size is always kept.
            int dataType = binding.GetDataType();
            if (dataType == 2)
            {
                dataType = 11;
            }
            else if (dataType == 10 || dataType == 11)
            {
                dataType = 12;
            }
            return new FunctionArgument(new EvdeFen.Sql.MetaInfo(-1, "", "", "", "", GetName(), GetName(), dataType, 0, binding.GetColumnSize(), 0, 0, false, false, false, true, true, false, false, null, null, null), null);
        }
    }
}
