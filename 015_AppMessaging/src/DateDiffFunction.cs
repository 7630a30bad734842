/*
 * Implements DATEDIFF(part, start, end). The part name is matched, ignoring case, against an alias
 * table, and the end date's DifferenceIn gives the gap from the start date in the matching unit
 * code. The table is built once in the static constructor and shared by every instance. Null dates
 * give null; microsecond, nanosecond and unknown parts throw.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateDiffFunction : SqlFunctionBase
	{
		/// <summary>
		/// Part codes stored in datePartMap as literals; they are separate from the unit codes
		/// passed to DifferenceIn below.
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

		public DateDiffFunction()
			: base("DATEDIFF", 12, 3, 3)
		{
		}

		static DateDiffFunction()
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
			// Only the dates are checked for null, so a null date returns null even when the part
			// name is invalid.
			if (IsNullValue(args[1]) || IsNullValue(args[2]))
			{
				return null;
			}
			DateValue startDate = Converter.ToDateValue(args[1], new DateValue(0L));
			DateValue endDate = Converter.ToDateValue(args[2], new DateValue(0L));
			// Lower-casing lets YEAR, Year and yy all find their entry.
			string partName = Converter.ToStringValue(args[0], "").ToLower();
			int datePart = -1;
			if (datePartMap.ContainsKey(partName))
			{
				datePart = (int)datePartMap.Get(partName);
			}
			// Each part maps to a DifferenceIn code: year 8, quarter 7, month 6, week 5,
			// millisecond 4, second 3, minute 2 and hour 1. Day of year, day and weekday all pass
			// 0, so those three give identical results.
			switch (datePart)
			{
			case 0:
				return endDate.DifferenceIn(startDate, 8);
			case 1:
				return endDate.DifferenceIn(startDate, 7);
			case 2:
				return endDate.DifferenceIn(startDate, 6);
			case 3:
				return endDate.DifferenceIn(startDate, 0);
			case 4:
				return endDate.DifferenceIn(startDate, 0);
			case 5:
				return endDate.DifferenceIn(startDate, 5);
			case 6:
				return endDate.DifferenceIn(startDate, 0);
			case 7:
				return endDate.DifferenceIn(startDate, 1);
			case 8:
				return endDate.DifferenceIn(startDate, 2);
			case 9:
				return endDate.DifferenceIn(startDate, 3);
			case 10:
				return endDate.DifferenceIn(startDate, 4);
			case 11:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Microsecond is not yet supported."), System.Array.Empty<object>());
			case 12:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Nanosecond is not yet supported."), System.Array.Empty<object>());
			default:
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date part string [{0}],", partName), System.Array.Empty<object>());
			}
		}
	}
}
