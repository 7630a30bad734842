/*
 * Extracts one numeric component of a date for a DATEPART SQL call. A case-insensitive part name
 * is looked up in a static alias table, and the resulting code selects a branch in Evaluate's
 * switch. The call takes the part name, the date text and an optional datefirst value from 1 to 7
 * (default 7), which only affects the week and weekday parts. A null or empty part name throws,
 * empty date text returns null, and an unknown part name throws.
 */
using System;
using System.Globalization;
using EvdeFen.Sql;
using EvdeFen;

namespace App.Messaging
{
	internal class DatePartFunction : SqlFunctionBase
	{
		/// <summary>
		/// Part codes used as the alias table's values and as the switch labels. Each code must
		/// stay unique.
		/// </summary>
		private const int YearPart = 0;
		private const int QuarterPart = 1;
		private const int MonthPart = 2;
		private const int DayOfYearPart = 3;
		private const int DayPart = 4;
		private const int WeekPart = 5;
		private const int WeekdayPart = 6;
		private const int HourPart = 7;
		private const int MinutePart = 8;
		private const int SecondPart = 9;
		private const int MillisecondPart = 10;
		private const int MicrosecondPart = 11;
		private const int NanosecondPart = 12;
		private const int TzOffsetPart = 13;
		private const int IsoWeekPart = 14;
		private const int IsoDayOfWeekPart = 15;
		private const int IsoYearPart = 16;
		/// <summary>
		/// Alias table filled once by the static constructor. Every key is lowercase because
		/// Evaluate lowercases the input before lookup, and several aliases share one code, for
		/// example "yy", "yyyy" and "year" all map to 0.
		/// </summary>
		private static PropertyMap partMap;
		/// <summary>
		/// Takes two or three arguments and registers return-type code 11.
		/// </summary>
		public DatePartFunction() : base("DATEPART", 11, 2, 3)
		{
		}

		static DatePartFunction()
		{
			partMap = new PropertyMap();
			// These entries use literal numbers that equal the constants above. If a constant
			// changes, these literals must be changed to match.
			partMap.Put("year", (object)0);
			partMap.Put("yy", (object)0);
			partMap.Put("yyyy", (object)0);
			partMap.Put("quarter", (object)1);
			partMap.Put("qq", (object)1);
			partMap.Put("q", (object)1);
			partMap.Put("month", (object)2);
			partMap.Put("mm", (object)2);
			partMap.Put("m", (object)2);
			partMap.Put("dayofyear", (object)3);
			partMap.Put("dy", (object)3);
			partMap.Put("y", (object)3);
			partMap.Put("day", (object)4);
			partMap.Put("dd", (object)4);
			partMap.Put("d", (object)4);
			partMap.Put("week", (object)5);
			partMap.Put("wk", (object)5);
			partMap.Put("ww", (object)5);
			partMap.Put("weekday", (object)6);
			partMap.Put("dw", (object)6);
			partMap.Put("hour", (object)7);
			partMap.Put("hh", (object)7);
			partMap.Put("minute", (object)8);
			partMap.Put("mi", (object)8);
			partMap.Put("n", (object)8);
			partMap.Put("second", (object)9);
			partMap.Put("ss", (object)9);
			partMap.Put("s", (object)9);
			partMap.Put("millisecond", (object)MillisecondPart);
			partMap.Put("ms", (object)MillisecondPart);
			partMap.Put("microsecond", (object)MicrosecondPart);
			partMap.Put("mcs", (object)MicrosecondPart);
			partMap.Put("nanosecond", (object)NanosecondPart);
			partMap.Put("ns", (object)NanosecondPart);
			partMap.Put("tzoffset", (object)TzOffsetPart);
			partMap.Put("tz", (object)TzOffsetPart);
			partMap.Put("iso_week", (object)IsoWeekPart);
			partMap.Put("isowk", (object)IsoWeekPart);
			partMap.Put("isoww", (object)IsoWeekPart);
			partMap.Put("isoweek", (object)IsoWeekPart);
			partMap.Put("isodow", (object)IsoDayOfWeekPart);
			partMap.Put("isoyear", (object)IsoYearPart);
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			// The part name is validated before the date, so a null part throws even when the date
			// is also empty.
			if (IsNullValue(args[0]) || Converter.ToStringValue(args[0], null).Length <= 0)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The date part cannot be null.", new object[0] { }), new object[0] { });
			}
			string dateText = Converter.ToStringValue(args[1], null);
			if (StringUtil.IsNullOrEmpty(dateText))
			{
				return null;
			}
			string dateFirstText = "";
			// Lowercasing here is what makes "YEAR", "Year" and "year" all match the lowercase
			// keys.
			string datePart = Converter.ToStringValue(args[0], null).ToLower();
			if (args.Length > 2)
			{
				dateFirstText = Converter.ToStringValue(args[2], null);
			}
			DateValue date = Converter.ToDateValue(dateText, new DateValue());
			int dateFirst = 7;
			bool valid = false;
			// int.Parse throws on non-numeric text such as "x". The catch turns that into the same
			// range error as an out-of-range value like 0 or 8.
			try
			{
				if (dateFirstText != null && dateFirstText.Length > 0)
				{
					dateFirst = int.Parse(dateFirstText);
				}
				if (dateFirst >= 1 && dateFirst <= 7)
				{
					valid = true;
				}
			}
			catch (Exception)
			{
				valid = false;
			}
			if (!valid)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The datefirst parameter must be an integer from 1 to 7.", new object[0] { }), new object[0] { });
			}
			// Converts datefirst into a 1-based index with Sunday as 1: 7 (Sunday) becomes 1 and 1
			// (Monday) becomes 2. dateFirst - 1 then lines up with System.DayOfWeek, where Sunday
			// is 0.
			dateFirst = dateFirst % 7 + 1;
			// -1 means the name was not found, and it falls through to the default branch, which
			// throws.
			int part = -1;
			if (partMap.ContainsKey(datePart))
			{
				part = (int)partMap.Get(datePart);
			}
			switch (part)
			{
				case YearPart:
					return date.GetYear();
				case QuarterPart:
					// Groups months in threes: month 8 gives (8 - 1) / 3 + 1 = 3.
					return (date.GetMonth() - 1) / 3 + 1;
				case MonthPart:
					return date.GetMonth();
				case DayOfYearPart:
					return date.GetDayOfYear();
				case DayPart:
					return date.GetDay();
				case WeekPart:
					// Uses the current culture's calendar, with week 1 being the week that
					// contains January 1 and weeks starting on the chosen datefirst day.
					return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date.GetDateTime(), CalendarWeekRule.FirstDay, (DayOfWeek)(dateFirst - 1));
				case WeekdayPart:
					// Rebases the weekday so that the datefirst day counts as 1. With datefirst 1
					// (dateFirst 2), a weekday of 2 gives 1, and a weekday of 1 wraps to 1 - 2 + 8
					// = 7.
					int weekday = date.GetDayOfWeek() + 1;
					if (weekday >= dateFirst)
					{
						return weekday - dateFirst + 1;
					}
					return weekday - dateFirst + 8;
				case HourPart:
					return date.GetHour();
				case MinutePart:
					return date.GetMinute();
				case SecondPart:
					return date.GetSecond();
				case MillisecondPart:
					return date.GetMillisecond();
				case MicrosecondPart:
					// Reads six fractional-second digits as an integer. If parsing fails, the
					// result is 0.
					return StringUtil.ParseInt(date.Format("ffffff"), 0);
				case NanosecondPart:
					// Seven fractional digits count 100-nanosecond units, so multiplying by 100
					// gives nanoseconds: "1234567" becomes 123456700.
					return StringUtil.ParseInt(date.Format("fffffff"), 0) * 100;
				case TzOffsetPart:
					// tzoffset is a known alias but always throws.
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("TZoffset is not yet supported.", new object[0] { }), new object[0] { });
				case IsoWeekPart:
					return date.GetIsoWeekOfYear();
				case IsoDayOfWeekPart:
					return date.GetIsoDayOfWeek();
				case IsoYearPart:
					return date.GetIsoWeekYear();
				default:
					throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date-part string.", new object[0] { }), new object[0] { });
			}
		}
	}
}
