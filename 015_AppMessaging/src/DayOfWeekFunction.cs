/*
 * Returns the weekday number for a DAYOFWEEK call, shifted up by one from DateValue's value. Null
 * input returns null.
 */
using System;

using EvdeFen;

namespace App.Messaging
{
	internal class DayOfWeekFunction : SqlFunctionBase
	{
		public DayOfWeekFunction() : base("DAYOFWEEK", 11, 1, 1)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			// Adding 1 moves DateValue's zero-based weekday onto a scale that starts at 1.
			return Converter.ToDateValue(args[0], new DateValue()).GetDayOfWeek() + 1;
		}
	}
}
