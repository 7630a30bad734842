/*
 * Truncates a date to a coarser unit for a DATE_TRUNC SQL call. The format code defaults to "DD"
 * when only the date is given. It is looked up in a static table and mapped to a part code, and
 * the matching branch returns a new DateValue that keeps the larger fields and resets everything
 * smaller to its start. An unknown code throws.
 */
using System;
using EvdeFen.Sql;
using EvdeFen;

namespace App.Messaging
{
	internal class DateTruncFunction : SqlFunctionBase
	{
		/// <summary>
		/// Part codes used as the table's values and as the switch labels.
		/// </summary>
		private const int CenturyPart = 0;
		private const int YearPart = 1;
		private const int QuarterPart = 2;
		private const int MonthPart = 3;
		private const int DayPart = 4;
		private const int WeekStartPart = 5;
		private const int WeekOfYearPart = 6;
		private const int WeekOfMonthPart = 7;
		private const int HourPart = 8;
		private const int MinutePart = 9;

		/// <summary>
		/// Keys are uppercase and the lookup does not change case, so "dd" is rejected while "DD"
		/// works. The values are literal numbers matching the constants above.
		/// </summary>
		private static PropertyMap partMap;

		/// <summary>
		/// Takes one or two arguments and registers return-type code 6.
		/// </summary>
		public DateTruncFunction() : base("DATE_TRUNC", 6, 1, 2)
		{
		}

		static DateTruncFunction()
		{
			partMap = new PropertyMap();
			partMap.Put("CC", (object)0);
			partMap.Put("SCC", (object)0);
			partMap.Put("SYYYY", (object)1);
			partMap.Put("YYYY", (object)1);
			partMap.Put("YEAR", (object)1);
			partMap.Put("SYEAR", (object)1);
			partMap.Put("YYY", (object)1);
			partMap.Put("YY", (object)1);
			partMap.Put("Y", (object)1);
			partMap.Put("Q", (object)2);
			partMap.Put("MONTH", (object)3);
			partMap.Put("MON", (object)3);
			partMap.Put("MM", (object)3);
			partMap.Put("RM", (object)3);
			// "WW" maps to week-of-year, "W" to week-of-month, "DDD", "DD" and "J" to the plain
			// day, and "DAY", "DY" and "D" to the start of the week.
			partMap.Put("WW", (object)6);
			partMap.Put("W", (object)7);
			partMap.Put("DDD", (object)4);
			partMap.Put("DD", (object)4);
			partMap.Put("J", (object)4);
			partMap.Put("DAY", (object)5);
			partMap.Put("DY", (object)5);
			partMap.Put("D", (object)5);
			partMap.Put("HH", (object)8);
			partMap.Put("HH12", (object)8);
			partMap.Put("HH24", (object)8);
			partMap.Put("MI", (object)9);
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			DateValue date = Converter.ToDateValue(args[0], new DateValue());
			string datePart = null;
			if (args.Length > 1)
			{
				datePart = Converter.ToStringValue(args[1], null);
			}
			else
			{
				datePart = "DD";
			}
			int part = -1;
			if (partMap.ContainsKey(datePart))
			{
				part = (int)partMap.Get(datePart);
			}
			switch (part)
			{
				case CenturyPart:
					int year = date.GetYear();
					// Years above 99 move to the year ending in 01 of their century: 2024 becomes
					// 2001 and 1900 becomes 1901. Years 0 to 99 stay as they are.
					if (year > 99)
					{
						year = year / 100 * 100 + 1;
					}
					return new DateValue(year, 1, 1, 0, 0, 0);
				case YearPart:
					return new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
				case QuarterPart:
					int month = date.GetMonth();
					// Moves back to the first month of the quarter: month 8 gives 8 - (7 % 3) = 7.
					return new DateValue(date.GetYear(), month - (month - 1) % 3, 1, 0, 0, 0);
				case MonthPart:
					return new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
				case WeekOfYearPart:
					DateValue yearStart = new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
					// AddDays changes date in place. Stepping back by the weekday difference from
					// January 1 lands on the start of the current 7-day block counted from January
					// 1, for example day 10 of the year goes back (10 - 1) % 7 = 2 days to day 8.
					// The result never goes before January 1.
					date.AddDays(-((date.GetDayOfWeek() - yearStart.GetDayOfWeek() + 7) % 7));
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case WeekOfMonthPart:
					DateValue monthStart = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
					// Same stepping as week-of-year, but the 7-day blocks are counted from the
					// first day of the month.
					date.AddDays(-((date.GetDayOfWeek() - monthStart.GetDayOfWeek() + 7) % 7));
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case DayPart:
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case WeekStartPart:
					// Steps back to the day whose GetDayOfWeek is 0. This can cross into the
					// previous month or year before the time is dropped.
					date.AddDays(-date.GetDayOfWeek());
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case HourPart:
					// The hour is kept, and minutes and seconds are set to zero.
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), date.GetHour(), 0, 0);
				case MinutePart:
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), date.GetHour(), date.GetMinute(), 0);
				default:
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date-part string.", new object[0] { }), new object[0] { });
			}
		}
	}
}
