/*
 * Declares STDEV, typed by the numeric rules of NumericAggregateFunction.
 */
namespace App.Messaging
{
    internal sealed class StdevFunction : NumericAggregateFunction
    {

        public StdevFunction() : base(AggregateFunctionNames.StdevName)
        {
        }

    }
}
