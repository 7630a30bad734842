/*
 * Declares COUNT_BIG, handing the base return type code 12 instead of -99.
 */
namespace App.Messaging
{
    internal sealed class CountBigFunction2 : App.Messaging.AggregateFunctionNames
    {
        public CountBigFunction2() : base(App.Messaging.AggregateFunctionNames.CountBigName, 12)
        {
        }
    }
}
