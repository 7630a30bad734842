using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateDiffFunction : SqlFunctionBase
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

		private static PropertyMap datePartMap;

		public DateDiffFunction()
			: base("DATEDIFF", 12, 3, 3)
		{
		}

		static DateDiffFunction()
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
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[1]) || IsNullValue(args[2]))
			{
				return null;
			}
			DateValue startDate = Converter.ToDateValue(args[1], new DateValue(0L));
			DateValue endDate = Converter.ToDateValue(args[2], new DateValue(0L));
			string partName = Converter.ToStringValue(args[0], "").ToLower();
			int datePart = -1;
			if (datePartMap.ContainsKey(partName))
			{
				datePart = (int)datePartMap.c(partName);
			}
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
