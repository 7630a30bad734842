/*
 * HOUR returns the hour of a date; null gives null. A value that does not convert falls back to
 * new DateValue() before GetHour is read.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class Hour : SqlFunctionBase
	{
		public Hour() : base("HOUR", 11, 1, 1)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (IsNullValue(arguments[0])) return null;
			DateValue value = Converter.ToDateValue(arguments[0], new DateValue());
			return value.GetHour();
		}
	}
}
