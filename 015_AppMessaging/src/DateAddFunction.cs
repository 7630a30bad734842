using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateAddFunction : SqlFunctionBase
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

		public DateAddFunction()
			: base("DATEADD", 6, 3, 3)
		{
		}

		static DateAddFunction()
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
			long amount = Converter.ToInt64(args[1], 0L);
			DateValue date = Converter.ToDateValue(args[2], new DateValue());
			string partName = ((!IsNullValue(args[0])) ? Converter.ToStringValue(args[0], "").ToLower() : "");
			int datePart = -1;
			if (DateAddFunction.datePartMap.ContainsKey(partName))
			{
				datePart = (int)DateAddFunction.datePartMap.c(partName);
			}
			switch (datePart)
			{
			case 0:
				date.AddYears((int)amount);
				break;
			case 1:
				date.AddMonths((int)amount * 3);
				break;
			case 2:
				date.AddMonths((int)amount);
				break;
			case 3:
				date.AddDays((int)amount);
				break;
			case 4:
				date.AddDays((int)amount);
				break;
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
