/*
 * Implements DATENAME(part, date), which returns the chosen part of a date as a string. The part
 * name is matched, ignoring case, against an alias table that is built once and shared by every
 * instance; besides the aliases the other date functions use, it has tzoffset and tz. Numeric
 * parts are formatted by string interpolation, month and weekday by DateValue.Format, and the week
 * number by GregorianCalendar.
 */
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
			datePartMap.Put("year", 0);
			datePartMap.Put("yy", 0);
			datePartMap.Put("yyyy", 0);
			datePartMap.Put("quarter", 1);
			datePartMap.Put("qq", 1);
			datePartMap.Put("q", 1);
			datePartMap.Put("month", 2);
			datePartMap.Put("mm", 2);
			datePartMap.Put("m", 2);
			datePartMap.Put("dayofyear", 3);
			datePartMap.Put("dy", 3);
			datePartMap.Put("y", 3);
			datePartMap.Put("day", 4);
			datePartMap.Put("dd", 4);
			datePartMap.Put("d", 4);
			datePartMap.Put("week", 5);
			datePartMap.Put("wk", 5);
			datePartMap.Put("ww", 5);
			datePartMap.Put("weekday", 6);
			datePartMap.Put("dw", 6);
			datePartMap.Put("hour", 7);
			datePartMap.Put("hh", 7);
			datePartMap.Put("minute", 8);
			datePartMap.Put("mi", 8);
			datePartMap.Put("n", 8);
			datePartMap.Put("second", 9);
			datePartMap.Put("ss", 9);
			datePartMap.Put("s", 9);
			datePartMap.Put("millisecond", 10);
			datePartMap.Put("ms", 10);
			datePartMap.Put("microsecond", 11);
			datePartMap.Put("mcs", 11);
			datePartMap.Put("nanosecond", 12);
			datePartMap.Put("ns", 12);
			datePartMap.Put("tzoffset", 13);
			datePartMap.Put("tz", 13);
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			// A null or empty part name throws before the date is read.
			if (IsNullValue(args[0]) || Converter.ToStringValue(args[0], null).Length <= 0)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The date part cannot be null."), System.Array.Empty<object>());
			}
			// The date is converted to text first and that text then to a DateValue, so a
			// DateValue argument also takes this path.
			object text = Converter.ToStringValue(args[1], null);
			DateValue date = Converter.ToDateValue(text, new DateValue());
			int datePart = -1;
			if (DateNameFunction.datePartMap.ContainsKey(Converter.ToStringValue(args[0], null).ToLower()))
			{
				datePart = (int)DateNameFunction.datePartMap.Get(Converter.ToStringValue(args[0], null).ToLower());
			}
			switch (datePart)
			{
			case 0:
				return $"{date.GetYear()}";
			case 1:
				// The quarter comes from the month with integer division: August (8) gives (8 - 1)
				// / 3 + 1 = 2 + 1 = 3.
				return $"{(date.GetMonth() - 1) / 3 + 1}";
			case 2:
				return date.Format("MMMM");
			case 3:
				return $"{date.GetDayOfYear()}";
			case 4:
				return $"{date.GetDay()}";
			case 5:
				// Week 1 starts on January 1 and each Sunday begins a new week; if January 1 is a
				// Wednesday, January 5 (a Sunday) is in week 2.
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
			// tzoffset and tz are recognised names, yet they always throw here with their own
			// message rather than the invalid-name error below.
			case 13:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("TZoffset is not yet supported."), System.Array.Empty<object>());
			default:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date-part string."), System.Array.Empty<object>());
			}
		}
	}
}
