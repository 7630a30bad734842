/*
 * Implements TO_DAYS: a date argument becomes a day number counted from 1582-10-15, plus the fixed
 * dayOffset. A null conversion result and dates before that start raise errors instead of
 * returning a value.
 */
using System;

namespace App.Messaging
{
    internal class ToDaysFunction : SqlFunctionBase
    {
        private static DateValue gregorianStart = new DateValue(1582, 10, 15, 0, 0, 0);

        private static int dayOffset = 578101;

        public ToDaysFunction() : base("TO_DAYS", 11, 1, 1)
        {
        }

        public override object Evaluate(object[] args)
        {
            CheckArgumentCount(args);
            DateValue date = SqlFunctionBase.Converter.ToDateValue(args[0], null);
            if (date == null)
            {
                throw ErrorMessages.CreateException("Function", "The parameters can't be null.");
            }
            // The comparison is by ticks, so midnight of 1582-10-15 itself passes the check.
            if (date.GetTicks() >= gregorianStart.GetTicks())
            {
                // The difference is cast to int before dayOffset is added.
                return (int)date.DifferenceIn(gregorianStart, 0) + dayOffset;
            }
            throw ErrorMessages.CreateException("Function", "The parameter '{0}' shouldn't be earlier than 1582-10-15, since for date ealier than 1582-10-15, the TODAYS function is not reliable.", new object[]
            {
                date.ToString()
            });
        }
    }
}
