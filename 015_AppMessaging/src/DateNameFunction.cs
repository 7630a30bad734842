using System;
using System.Globalization;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateNameFunction : SqlFunctionBase
	{
		private const int Year = 0;

		private const int Quarter = 1;

		private const int Month = 2;

		private const int DayOfYear = 3;

		private const int Day = 4;

		private const int Week = 5;

		private const int Weekday = 6;

		private const int Hour = 7;

		private const int Minute = 8;

		private const int Second = 9;

		private const int Millisecond = 10;

		private const int Microsecond = 11;

		private const int Nanosecond = 12;

		private const int TzOffset = 13;

		private static PropertyMap datePartMap;

		public DateNameFunction()
			: base("DATENAME", 16, 2, 2)
		{
		}

		static DateNameFunction()
		{
			datePartMap = new PropertyMap();
			datePartMap.L("year", 0);
			datePartMap.L("yy", 0);
			datePartMap.L("yyyy", 0);
			datePartMap.L("quarter", 1);
			datePartMap.L("qq", 1);
			datePartMap.L("q", 1);
			datePartMap.L("month", 2);
			datePartMap.L("mm", 2);
			datePartMap.L("m", 2);
			datePartMap.L("dayofyear", 3);
			datePartMap.L("dy", 3);
			datePartMap.L("y", 3);
			datePartMap.L("day", 4);
			datePartMap.L("dd", 4);
			datePartMap.L("d", 4);
			datePartMap.L("week", 5);
			datePartMap.L("wk", 5);
			datePartMap.L("ww", 5);
			datePartMap.L("weekday", 6);
			datePartMap.L("dw", 6);
			datePartMap.L("hour", 7);
			datePartMap.L("hh", 7);
			datePartMap.L("minute", 8);
			datePartMap.L("mi", 8);
			datePartMap.L("n", 8);
			datePartMap.L("second", 9);
			datePartMap.L("ss", 9);
			datePartMap.L("s", 9);
			datePartMap.L("millisecond", 10);
			datePartMap.L("ms", 10);
			datePartMap.L("microsecond", 11);
			datePartMap.L("mcs", 11);
			datePartMap.L("nanosecond", 12);
			datePartMap.L("ns", 12);
			datePartMap.L("tzoffset", 13);
			datePartMap.L("tz", 13);
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]) || Converter.ToStringValue(args[0], null).Length <= 0)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The date part cannot be null."), System.Array.Empty<object>());
			}
			object text = Converter.ToStringValue(args[1], null);
			DateValue date = Converter.ToDateValue(text, new DateValue());
			int datePart = -1;
			if (DateNameFunction.datePartMap.ContainsKey(Converter.ToStringValue(args[0], null).ToLower()))
			{
				datePart = (int)DateNameFunction.datePartMap.c(Converter.ToStringValue(args[0], null).ToLower());
			}
			switch (datePart)
			{
			case 0:
				return $"{date.GetYear()}";
			case 1:
				return $"{(date.GetMonth() - 1) / 3 + 1}";
			case 2:
				return date.Format("MMMM");
			case 3:
				return $"{date.GetDayOfYear()}";
			case 4:
				return $"{date.GetDay()}";
			case 5:
				return $"{new GregorianCalendar().GetWeekOfYear(date.GetDateTime(), CalendarWeekRule.FirstDay, DayOfWeek.Sunday)}";
			case 6:
				return date.Format("dddd");
			case 7:
				return $"{date.GetHour()}";
			case 8:
				return $"{date.GetMinute()}";
			case 9:
				return $"{date.GetSecond()}";
			case 10:
				return $"{date.GetMillisecond()}";
			case 11:
				return date.Format("");
			case 12:
				return date.Format("");
			case 13:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("TZoffset is not yet supported."), System.Array.Empty<object>());
			default:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date-part string."), System.Array.Empty<object>());
			}
		}
	}
}
