/*
 * Implements WEEK. Null input gives null; otherwise the argument is converted to a DateValue, with
 * new DateValue() as the fallback, and its GetWeekOfYear result is returned.
 */
using System;

namespace App.Messaging
{
    internal class WeekFunction : SqlFunctionBase
    {
        public WeekFunction() : base("WEEK", 11, 1, 1)
        {
        }

        public override object Evaluate(object[] args)
        {
            CheckArgumentCount(args);
            if (IsNullValue(args[0]))
            {
                return null;
            }
            return SqlFunctionBase.Converter.ToDateValue(args[0], new DateValue()).GetWeekOfYear();
        }
    }
}
