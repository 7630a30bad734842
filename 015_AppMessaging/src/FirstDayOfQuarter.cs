/*
 * FDQUARTER returns the first day of the quarter holding a date, after an optional shift by whole
 * quarters. DateValue.Now() is the conversion fallback.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class FirstDayOfQuarter : SqlFunctionBase
	{
		public FirstDayOfQuarter() : base("FDQUARTER", 6, 1, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			DateValue d = Converter.ToDateValue(arguments[0], DateValue.Now());
			if (arguments.Length >= 2)
			{
				int offset = Converter.ToInt32(arguments[1], 0);
				d.AddMonths(offset * 3);
			}
			// C# remainder keeps the sign. Example: month 5 gives -4 % 3 = -1, stepping to month
			// 4; month 3 gives -2, stepping to month 1.
			d.AddMonths(-1 * (d.GetMonth() - 1) % 3);
			return new DateValue(d.GetYear(), d.GetMonth(), 1);
		}
	}
}
