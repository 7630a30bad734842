/*
 * Implements UPPER. Null stays null; other values are formatted to text and uppercased with
 * string.ToUpper, which follows the current culture.
 */
using System;

namespace App.Messaging
{
    internal class UpperFunction2 : SqlFunctionBase
    {
        public UpperFunction2() : base("UPPER", 16, 1, 1)
        {
        }

        public override object Evaluate(object[] args)
        {
            CheckArgumentCount(args);
            if (IsNullValue(args[0]))
            {
                return null;
            }
            return SqlFunctionBase.Converter.ToStringValue(args[0], "").ToUpper();
        }
    }
}
