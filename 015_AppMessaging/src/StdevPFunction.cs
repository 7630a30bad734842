/*
 * Declares STDEVP, typed by the numeric rules of NumericAggregateFunction.
 */
namespace App.Messaging
{
    internal sealed class StdevPFunction : NumericAggregateFunction
    {

        public StdevPFunction() : base(AggregateFunctionNames.StdevPName)
        {
        }

    }
}
