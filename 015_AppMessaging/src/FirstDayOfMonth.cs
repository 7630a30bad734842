/*
 * FDMONTH returns the first day of a date's month, after an optional shift by whole months. When
 * the first argument does not convert, DateValue.Now() is the fallback passed to the conversion.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class FirstDayOfMonth : SqlFunctionBase
	{
		public FirstDayOfMonth() : base("FDMONTH", 6, 1, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			DateValue d = Converter.ToDateValue(arguments[0], DateValue.Now());
			if (arguments.Length >= 2)
			{
				// An offset that does not convert counts as 0.
				int offset = Converter.ToInt32(arguments[1], 0);
				d.AddMonths(offset);
			}
			return new DateValue(d.GetYear(), d.GetMonth(), 1);
		}
	}
}
