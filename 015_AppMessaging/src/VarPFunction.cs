/*
 * Declares VARP, typed by the numeric rules of NumericAggregateFunction.
 */
namespace App.Messaging
{
    internal sealed class VarPFunction : NumericAggregateFunction
    {

        public VarPFunction() : base(AggregateFunctionNames.VarPName)
        {
        }

    }
}
