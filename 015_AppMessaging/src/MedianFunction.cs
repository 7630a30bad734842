/*
 * Declares MEDIAN, typed by the numeric rules of NumericAggregateFunction.
 */
namespace App.Messaging
{
    internal sealed class MedianFunction : NumericAggregateFunction
    {

        public MedianFunction() : base(AggregateFunctionNames.MedianName)
        {
        }

    }
}
