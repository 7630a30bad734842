using System;
using EvdeFen.Sql;
using EvdeFen;

namespace App.Messaging
{
	internal class DateTruncFunction : SqlFunctionBase
	{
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

		private static PropertyMap partMap;

		public DateTruncFunction() : base("DATE_TRUNC", 6, 1, 2)
		{
		}

		static DateTruncFunction()
		{
			partMap = new PropertyMap();
			partMap.L("CC", (object)0);
			partMap.L("SCC", (object)0);
			partMap.L("SYYYY", (object)1);
			partMap.L("YYYY", (object)1);
			partMap.L("YEAR", (object)1);
			partMap.L("SYEAR", (object)1);
			partMap.L("YYY", (object)1);
			partMap.L("YY", (object)1);
			partMap.L("Y", (object)1);
			partMap.L("Q", (object)2);
			partMap.L("MONTH", (object)3);
			partMap.L("MON", (object)3);
			partMap.L("MM", (object)3);
			partMap.L("RM", (object)3);
			partMap.L("WW", (object)6);
			partMap.L("W", (object)7);
			partMap.L("DDD", (object)4);
			partMap.L("DD", (object)4);
			partMap.L("J", (object)4);
			partMap.L("DAY", (object)5);
			partMap.L("DY", (object)5);
			partMap.L("D", (object)5);
			partMap.L("HH", (object)8);
			partMap.L("HH12", (object)8);
			partMap.L("HH24", (object)8);
			partMap.L("MI", (object)9);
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
				part = (int)partMap.c(datePart);
			}
			switch (part)
			{
				case CenturyPart:
					int year = date.GetYear();
					if (year > 99)
					{
						year = year / 100 * 100 + 1;
					}
					return new DateValue(year, 1, 1, 0, 0, 0);
				case YearPart:
					return new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
				case QuarterPart:
					int month = date.GetMonth();
					return new DateValue(date.GetYear(), month - (month - 1) % 3, 1, 0, 0, 0);
				case MonthPart:
					return new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
				case WeekOfYearPart:
					DateValue yearStart = new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
					date.AddDays(-((date.GetDayOfWeek() - yearStart.GetDayOfWeek() + 7) % 7));
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case WeekOfMonthPart:
					DateValue monthStart = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
					date.AddDays(-((date.GetDayOfWeek() - monthStart.GetDayOfWeek() + 7) % 7));
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case DayPart:
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case WeekStartPart:
					date.AddDays(-date.GetDayOfWeek());
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
				case HourPart:
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), date.GetHour(), 0, 0);
				case MinutePart:
					return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), date.GetHour(), date.GetMinute(), 0);
				default:
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date-part string.", new object[0] { }), new object[0] { });
			}
		}
	}
}
