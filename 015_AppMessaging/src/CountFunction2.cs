/*
 * Declares COUNT, handing the base return type code 11 instead of -99.
 */
namespace App.Messaging
{
    internal sealed class CountFunction2 : App.Messaging.AggregateFunctionNames
    {
        public CountFunction2() : base(App.Messaging.AggregateFunctionNames.CountName, 11)
        {
        }
    }
}
