/*
 * Each sealed class turns one relative date keyword into a half-open range of midnight-aligned
 * timestamps: RangeStart gives the inclusive start and RangeEnd gives the exclusive end. Each
 * range method builds a parameterless DateValue and shifts it by days, months or years. It then
 * rebuilds the value with the time at 00:00:00, setting the day to 1 for month and quarter ranges
 * and both month and day to 1 for year ranges. Finally it passes the value through the
 * connection's query formatter into a DATETIME SqlValueExpression. DateLiteralRegistry keeps one
 * shared instance of each class and matches Keyword against a formula column name.
 * PowerBiSqlModifier.RewriteCriteria then places RangeStart behind BIGGER_EQUAL and RangeEnd
 * behind SMALLER, so the end boundary itself is never included.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Creates the [TODAY] Date Literal.
	/// </summary>
	internal sealed class TodayLiteral : DateLiteralHandler
	{
		/// <summary>
		/// Initializes the date literal.
		/// </summary>
		/// <param name="connection">The IDataConnection interface.</param>
		public TodayLiteral(ConnectionBase connection) : base(connection)
		{
		}

		/// <summary>
		/// Gets the name of the literal.
		/// </summary>
		/// <returns>Name of the literal</returns>
		public override string Keyword()
		{
			// FindHandler compares this keyword case-insensitively with the formula column name,
			// so a column named today or TODAY both select this handler.
			return "TODAY";
		}

		/// <summary>Converts the start of the date literal's range to a native date expression.</summary>
		/// <returns>A native representation of the date literal.</returns>
		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();

			// Rebuilding from year, month and day alone drops the time of day, so the start is the
			// midnight that opens the current day, whatever moment the DateValue holds.
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);

			// The cast holds for instances made by this class, because its only constructor takes
			// a ConnectionBase; the formatter renders the date in the connection's native form
			// before it is wrapped as a DATETIME value.
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		/// <summary>Converts the end of the date literal's range to a native date expression.</summary>
		/// <returns>A native representation of the date literal.</returns>
		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// The end is the following midnight, one day on, because RewriteCriteria compares
			// against it with SMALLER; the range is exclusive at the end and covers exactly the
			// current day.
			endDate.AddDays(1);
			// Truncating after the shift keeps the end at 00:00:00 of the next day, so a value at
			// 23:59:59 today still falls below it.
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);

			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	/// <summary>
	/// YESTERDAY runs from midnight one day back up to today's midnight, which is also
	/// TodayLiteral's start, so the two ranges meet without overlapping.
	/// </summary>
	internal sealed class YesterdayLiteral : DateLiteralHandler
	{
		public YesterdayLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "YESTERDAY";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// Shifting back one day before truncating gives the start of the previous calendar day
			// rather than the same clock time a day ago.
			startDate.AddDays(-1);
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);

			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	/// <summary>
	/// TOMORROW shifts by one day for the start and two for the end, truncating both, so it covers
	/// the whole next calendar day and begins where TODAY ends.
	/// </summary>
	internal sealed class TomorrowLiteral : DateLiteralHandler
	{
		public TomorrowLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "TOMORROW";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			startDate.AddDays(1);
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			endDate.AddDays(2);
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	/// <summary>
	/// The week literals move by GetDayOfWeek so both bounds land on the same weekday, and each
	/// range spans seven days between two midnights.
	/// </summary>
	internal sealed class LastWeekLiteral : DateLiteralHandler
	{
		public LastWeekLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "LAST_WEEK";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// With GetDayOfWeek() returning 3, the start moves back 3 + 7 = 10 days, one full week
			// before this week's first day.
			startDate.AddDays(-1*(startDate.GetDayOfWeek()+7));
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// With GetDayOfWeek() returning 3, the end moves back 3 days to this week's first day,
			// which is also ThisWeekLiteral's start.
			endDate.AddDays(-1*(endDate.GetDayOfWeek()));
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class ThisWeekLiteral : DateLiteralHandler
	{
		public ThisWeekLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "THIS_WEEK";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// With GetDayOfWeek() returning 3, the start moves back 3 days; a value of 0 leaves
			// the start at today's midnight.
			startDate.AddDays(-1*startDate.GetDayOfWeek());
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// With GetDayOfWeek() returning 3, the end moves forward 7 - 3 = 4 days, seven days
			// after the start.
			endDate.AddDays(7-endDate.GetDayOfWeek());
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class NextWeekLiteral : DateLiteralHandler
	{
		public NextWeekLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "NEXT_WEEK";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// The start equals ThisWeekLiteral's end: with GetDayOfWeek() returning 3, the value
			// moves forward 4 days.
			startDate.AddDays(7-startDate.GetDayOfWeek());
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// With GetDayOfWeek() returning 3, the end moves forward 4 + 7 = 11 days, a week after
			// the start.
			endDate.AddDays(7-endDate.GetDayOfWeek()+7);
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class LastMonthLiteral : DateLiteralHandler
	{
		public LastMonthLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "LAST_MONTH";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// The day is forced to 1 only after the month shift, so with a current month of 3 the
			// start is day 1 of month 2.
			startDate.AddMonths(-1);
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// The end is day 1 of the current month, which is also ThisMonthLiteral's start.
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class ThisMonthLiteral : DateLiteralHandler
	{
		public ThisMonthLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "THIS_MONTH";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// The end is day 1 of the following month, so THIS_MONTH covers every day of the
			// current month whatever its length.
			endDate.AddMonths(1);
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class NextMonthLiteral : DateLiteralHandler
	{
		public NextMonthLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "NEXT_MONTH";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// NEXT_MONTH starts where THIS_MONTH ends: one month forward, then day 1.
			startDate.AddMonths(1);
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// Two months forward, then day 1, gives the exclusive end just after the next month's
			// last day.
			endDate.AddMonths(2);
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class LastYearLiteral : DateLiteralHandler
	{
		public LastYearLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "LAST_YEAR";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// Only the year survives the rebuild, so the start is 1 January of the previous year.
			startDate.AddYears(-1);
			startDate = new DateValue(startDate.GetYear(), 1, 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// The end is 1 January of the current year, which is also ThisYearLiteral's start.
			endDate = new DateValue(endDate.GetYear(), 1, 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class ThisYearLiteral : DateLiteralHandler
	{
		public ThisYearLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "THIS_YEAR";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			startDate = new DateValue(startDate.GetYear(), 1, 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// One year forward, reset to 1 January, gives the exclusive end just after 31 December
			// of the current year.
			endDate.AddYears(1);
			endDate = new DateValue(endDate.GetYear(), 1, 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class NextYearLiteral : DateLiteralHandler
	{
		public NextYearLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "NEXT_YEAR";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// NEXT_YEAR starts on 1 January of the following year, where THIS_YEAR ends.
			startDate.AddYears(1);
			startDate = new DateValue(startDate.GetYear(), 1, 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// Two years forward, reset to 1 January, ends the range just after the following year.
			endDate.AddYears(2);
			endDate = new DateValue(endDate.GetYear(), 1, 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class LastQuarterLiteral : DateLiteralHandler
	{
		public LastQuarterLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "LAST_QUARTER";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// (month - 1) % 3 is the number of months since this quarter's first month; adding 3
			// reaches the previous quarter's first month. For month 5 that is 1 + 3 = 4 months
			// back, which gives month 1, day 1.
			startDate.AddMonths(-1*((startDate.GetMonth() - 1)%3+3));
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// For month 5 the shift is 1 month back, which gives month 4, day 1, the first day of
			// the current quarter and the exclusive end of the previous one.
			endDate.AddMonths(-1*((endDate.GetMonth()-1)%3));
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class ThisQuarterLiteral : DateLiteralHandler
	{
		public ThisQuarterLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "THIS_QUARTER";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// For month 5 the shift is 1 month back, so the start is day 1 of month 4; in a
			// quarter's first month the shift is 0.
			startDate.AddMonths(-1*((startDate.GetMonth()-1)%3));
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// For month 5 the shift is 3 - 1 = 2 months forward, which gives month 7, day 1, the
			// first day of the next quarter.
			endDate.AddMonths(3-((endDate.GetMonth()-1)%3));
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	internal sealed class NextQuarterLiteral : DateLiteralHandler
	{
		public NextQuarterLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "NEXT_QUARTER";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// NEXT_QUARTER starts where THIS_QUARTER ends: for month 5, 2 months forward, to month
			// 7, day 1.
			startDate.AddMonths(3-((startDate.GetMonth()-1)%3));
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// For month 5 the shift is 6 - 1 = 5 months forward, which gives month 10, day 1,
			// three months after the start.
			endDate.AddMonths(6-((endDate.GetMonth()-1)%3));
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), 1, 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	/// <summary>
	/// LAST_90_DAYS runs from midnight 90 days back to today's midnight, so today itself falls
	/// outside the range.
	/// </summary>
	internal sealed class Last90DaysLiteral : DateLiteralHandler
	{
		public Last90DaysLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "LAST_90_DAYS";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// Truncating after the shift makes the start a full day boundary, so the range holds
			// 90 whole days.
			startDate.AddDays(-90);
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	/// <summary>
	/// NEXT_90_DAYS starts at today's midnight and ends at the midnight 90 days ahead, so today is
	/// inside the range and the 90th day ahead is not.
	/// </summary>
	internal sealed class Next90DaysLiteral : DateLiteralHandler
	{
		public Next90DaysLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "NEXT_90_DAYS";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			endDate.AddDays(90);
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}

	/// <summary>
	/// FindHandler returns a copy of the shared instance with DayCount set from the literal's
	/// single positive integer parameter, so each lookup carries its own count; RangeStart does not
	/// read the count.
	/// </summary>
	internal sealed class NextNDaysLiteral : DateLiteralHandler
	{
		public NextNDaysLiteral(ConnectionBase connection) : base(connection)
		{
		}

		public override string Keyword()
		{
			return "NEXT_N_DAYS";
		}

		public override SqlValueExpression RangeStart()
		{
			// starting sqlexpression
			DateValue startDate = new DateValue();
			// The start is today's midnight whatever the count; with DayCount 3 the end is the
			// midnight three days ahead, so the range covers today and the next two days.
			startDate = new DateValue(startDate.GetYear(), startDate.GetMonth(), startDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(startDate));
		}

		public override SqlValueExpression RangeEnd()
		{
			// ending sqlexpression
			DateValue endDate = new DateValue();
			// Uses the count set by the FindHandler match that made this copy; it stays 0 if the
			// literal was given no parameter, which gives an empty range starting today.
			endDate.AddDays(DayCount);
			endDate = new DateValue(endDate.GetYear(), endDate.GetMonth(), endDate.GetDay(), 0, 0, 0);
			return new SqlValueExpression(SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().FormatValue(endDate));
		}
	}
}
