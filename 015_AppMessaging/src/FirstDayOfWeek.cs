/*
 * FDWEEK returns the start of the week containing a date, optionally moved by whole weeks. The
 * time part is dropped, and DateValue.Now() is the conversion fallback.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class FirstDayOfWeek : SqlFunctionBase
	{
		public FirstDayOfWeek() : base("FDWEEK", 6, 1, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			DateValue d = Converter.ToDateValue(arguments[0], DateValue.Now());
			// Subtracting the day-of-week number lands on the day that GetDayOfWeek numbers 0.
			d.AddDays(-d.GetDayOfWeek());
			if (arguments.Length >= 2)
			{
				int offset = Converter.ToInt32(arguments[1], 0);
				d.AddDays(7 * offset);
			}
			return new DateValue(d.GetYear(), d.GetMonth(), d.GetDay());
		}
	}
}
