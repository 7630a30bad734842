/*
 * Aggregate base for numeric statistics; the parameterless constructor makes AVG, and subclasses
 * pass their own names. Its result type depends only on the bound column's type code, and the
 * column size is carried over.
 */
namespace App.Messaging
{
    internal class NumericAggregateFunction : AggregateFunctionNames {
        public NumericAggregateFunction() : base(AggregateFunctionNames.AverageName) {
        }
        protected NumericAggregateFunction(string name) : base(name) {
        }
        protected override EvdeFen.Sql.IFunctionArg CreateDynamicArgument(EvdeFen.Sql.IFunctionArg[] args)
        {
            EvdeFen.Sql.ColumnInfo binding = args[0].GetDynamicBinding();
            if (binding == null)
            {
                return null;
            }
            // Type code 7 is kept as is; every other column type, for example 11, is reported as
            // type code 8.
            int dataType = binding.GetDataType();
            if (dataType == 7)
            {
                return new FunctionArgument(new EvdeFen.Sql.MetaInfo(-1, "", "", "", "", GetName(), GetName(), 7, 0, binding.GetColumnSize(), 0, 0, false, false, false, true, true, false, false, null, null, null), null);
            }
            return new FunctionArgument(new EvdeFen.Sql.MetaInfo(-1, "", "", "", "", GetName(), GetName(), 8, 0, binding.GetColumnSize(), 0, 0, false, false, false, true, true, false, false, null, null, null), null);
        }
    }
}
