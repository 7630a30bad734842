/*
 * Implements DATEADD(part, amount, date). The part name is matched, ignoring case, against an
 * alias table and the matching unit is added to the date, which is then returned. The table is
 * filled once in the static constructor and shared by every instance; Evaluate only reads it.
 * Microsecond, nanosecond and unknown parts throw instead of returning null.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateAddFunction : SqlFunctionBase
	{
		/// <summary>
		/// Unit codes matching the values put into datePartMap; the Put calls use the same numbers
		/// as literals, so the constants and the map must stay in step.
		/// </summary>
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

		private static PropertyMap datePartMap;

		public DateAddFunction()
			: base("DATEADD", 6, 3, 3)
		{
		}

		static DateAddFunction()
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
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			// A null amount or date returns null before the part is looked up, so an invalid part
			// name goes unreported in that case.
			if (IsNullValue(args[1]) || IsNullValue(args[2]))
			{
				return null;
			}
			long amount = Converter.ToInt64(args[1], 0L);
			DateValue date = Converter.ToDateValue(args[2], new DateValue());
			// A null part becomes the empty string, which is absent from the map, so it reaches
			// the default branch and throws.
			string partName = ((!IsNullValue(args[0])) ? Converter.ToStringValue(args[0], "").ToLower() : "");
			int datePart = -1;
			if (DateAddFunction.datePartMap.ContainsKey(partName))
			{
				datePart = (int)DateAddFunction.datePartMap.Get(partName);
			}
			switch (datePart)
			{
			case 0:
				date.AddYears((int)amount);
				break;
			// A quarter is three months; the cast to int happens before the multiplication, so 2
			// quarters add 6 months.
			case 1:
				date.AddMonths((int)amount * 3);
				break;
			case 2:
				date.AddMonths((int)amount);
				break;
			// Day of year, day and weekday (cases 3, 4 and 6) all add plain days.
			case 3:
				date.AddDays((int)amount);
				break;
			case 4:
				date.AddDays((int)amount);
				break;
			// A week is seven days, so an amount of 3 adds 21 days.
			case 5:
				date.AddDays(7 * (int)amount);
				break;
			case 6:
				date.AddDays((int)amount);
				break;
			case 7:
				date.AddHours((int)amount);
				break;
			case 8:
				date.AddMinutes((int)amount);
				break;
			// Seconds and milliseconds take the full long amount; the parts above narrow it to int
			// first.
			case 9:
				date.AddLongSeconds(amount);
				break;
			case 10:
				date.AddLongMilliseconds(amount);
				break;
			case 11:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Microsecond is not yet supported."), System.Array.Empty<object>());
			case 12:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Nanosecond is not yet supported."), System.Array.Empty<object>());
			default:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date part string [{0}],", partName), System.Array.Empty<object>());
			}
			return date;
		}
	}
}
