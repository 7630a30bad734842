/*
 * Declares MAX, whose result keeps the bound column's data type and size.
 */
namespace App.Messaging
{
    sealed class MaxFunction2 : AggregateFunctionNames
    {

        public MaxFunction2() : base(AggregateFunctionNames.MaxName)
        {
        }

    }
}
