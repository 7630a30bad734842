/*
 * Declares VAR, typed by the numeric rules of NumericAggregateFunction.
 */
namespace App.Messaging
{
    internal sealed class VarFunction : NumericAggregateFunction
    {

        public VarFunction() : base(AggregateFunctionNames.VarName)
        {
        }

    }
}
