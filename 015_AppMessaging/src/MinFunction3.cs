/*
 * Declares MIN, whose result keeps the bound column's data type and size.
 */
namespace App.Messaging
{
    internal sealed class MinFunction3 : AggregateFunctionNames
    {
        public MinFunction3() : base(AggregateFunctionNames.MinName)
        {
        }
    }
}
