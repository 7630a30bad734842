/*
 * Wraps a single DateTime value with parsing, formatting and field access. Static Parse and
 * TryParse try each pattern in ParseFormats with en-US formatting data. Format renders a pattern
 * and then removes the colon from any numeric UTC offset. Instances start from the current time, a
 * DateTime, parsed text or Unix milliseconds. The Add methods change the held value in place and
 * return the same instance for chaining.
 */
using System;

namespace App.Messaging
{
	internal sealed class CommandEncoder
	{
		public static string[] ParseFormats = new string[]
		{
			"ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "MM/dd/yyyy HH:mm:ss", "ddd, d MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss zz", "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yy HH:mm:ss z",
			"ddd, d MMM yyyy HH:mm:ss z", "ddd, dd MMM yyyy HH:mm:ss 'GMT'", "dddd, MMMM dd, yyyy h:mm:ss tt", "dddd, MMMM dd yyyy h:mm tt", "R", "s", "U", "u", "G", "g",
			"F", "f", "yyMMddHHmmssZ", "yyyyMMddHHmmssZ", "yyMMddHHmmsszzzz", "yyyyMMddHHmmsszzzz", "yyyyMMddHHmmssffff", "dd-MMM-yyyy HH:mm:ss"
		};

		public const string DefaultFormat = "MM/dd/yyyy HH:mm:ss";

		public const string Rfc822ShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";

		public const string Rfc822Format = "ddd, d MMM yyyy HH:mm:ss zzz";

		public const string ShortYearNoDayFormat = "d MMM yy HH:mm:ss zzz";

		public const string NoDayFormat = "d MMM yyyy HH:mm:ss zzz";

		public const string DayMonthYearFormat = "dd-MMM-yyyy HH:mm:ss";

		public const string CompactFormat = "yyyyMMddHHmmssffff";

		public const string IsoFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

		private static System.Globalization.DateTimeFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US").DateTimeFormat;
		/// <summary>
		/// DateTime of 0 ticks, which GetUtcOffsetHours treats as no date.
		/// </summary>
		private static System.DateTime emptyDate = new System.DateTime(0L);

		private System.DateTime value;

		/// <summary>
		/// Returns the parsed DateTime boxed, or null on any failure instead of throwing.
		/// </summary>
		internal static object TryParse(string text)
		{
			try
			{
				return System.DateTime.ParseExact(text, CommandEncoder.ParseFormats, formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
			}
			catch
			{
				return null;
			}
		}

		private static bool IsEmpty(System.DateTime date)
		{
			return date == CommandEncoder.emptyDate;
		}

		public static string FormatNowDefault()
		{
			return CommandEncoder.FormatNow(CommandEncoder.DefaultFormat);
		}

		public static string FormatNow(string format)
		{
			return new CommandEncoder().FormatAs(format);
		}

		internal static System.DateTime Parse(string text)
		{
			return CommandEncoder.Parse(text, true);
		}

		internal static System.DateTime Parse(string text, bool strict)
		{
			return CommandEncoder.Parse(text, CommandEncoder.ParseFormats, strict);
		}

		/// <summary>
		/// AllowWhiteSpaces lets extra leading, trailing and inner spaces through; any parse
		/// failure becomes a coded 202 error.
		/// </summary>
		internal static System.DateTime Parse(string text, string[] formats, bool strict)
		{
			try
			{
				return System.DateTime.ParseExact(text, formats, CommandEncoder.formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
			}
			catch (System.Exception)
			{
			}
			CodedException ex = new CodedException(202, "Date string is in an unknown format.");

			throw ex;
		}

		internal static string Format(System.DateTime date, string format)
		{
			try
			{
				// The regex turns an offset such as +02:00 from zzz into +0200.
				return PatternMatcher.ReplaceMatch(date.ToString(format, CommandEncoder.formatInfo), "([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch (System.Exception)
			{
			}
			CodedException ex = new CodedException(202, "Could not understand date format string.");

			throw ex;
		}

		/// <summary>
		/// When the first ')' comes after the first '(', that span is removed, parentheses
		/// included. The text is then parsed, converted to local time and formatted with
		/// DefaultFormat. A value parsed without an offset has unspecified kind, which ToLocalTime
		/// treats as UTC.
		/// </summary>
		internal static string NormalizeToLocal(string text)
		{
			int open = text.IndexOf('(');
			int close = text.IndexOf(')');
			if (open > -1 && close > open)
			{
				text = StringUtil2.Substring(text, 0, open) + StringUtil2.Substring(text, close + 1);
			}
			System.DateTime date = CommandEncoder.Parse(text);
			date = date.ToLocalTime();
			return CommandEncoder.Format(date, CommandEncoder.DefaultFormat);
		}

		public static string FormatNowRfc()
		{
			return CommandEncoder.FormatNow(CommandEncoder.Rfc822Format);
		}

		public static string FormatCurrent(string format)
		{
			return CommandEncoder.FormatNow(format);
		}

		/// <summary>
		/// Uses the local zone's offset at the given moment, or at now for the empty date;
		/// TimeSpan.Hours drops minutes, so +05:30 yields 5.
		/// </summary>
		public static int GetUtcOffsetHours(System.DateTime date)
		{
			return System.TimeZoneInfo.Local.GetUtcOffset(CommandEncoder.IsEmpty(date) ? System.DateTime.Now : date).Hours;
		}

		public static CommandEncoder CreateNow()
		{
			return new CommandEncoder();
		}

		public CommandEncoder()
			: this(System.DateTime.Now)
		{
		}

		public CommandEncoder(System.DateTime date)
		{
			value = date;
		}

		public CommandEncoder(string text)
			: this(CommandEncoder.Parse(text))
		{
		}

		/// <summary>
		/// Counts millis from the Unix epoch in UTC and keeps the result as local time; 0 gives
		/// midnight on 1 January 1970 UTC, shown in local form.
		/// </summary>
		public CommandEncoder(long millis)
		{
			System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			dateTime = dateTime.AddMilliseconds((double)millis);
			value = dateTime.ToLocalTime();
		}

		public override string ToString()
		{
			return FormatAs(DefaultFormat);
		}

		public string FormatAs(string format)
		{
			return CommandEncoder.Format(GetDateTime(), format);
		}

		public System.DateTime GetDateTime()
		{
			return value;
		}

		/// <summary>
		/// Inverse of the millisecond constructor; the cast drops any fraction of a millisecond.
		/// </summary>
		public long ToUnixMillis()
		{
			System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return (long)(value.ToUniversalTime() - dateTime).TotalMilliseconds;
		}

		public string FormatUtc(string format)
		{
			return CommandEncoder.Format(value.ToUniversalTime(), format);
		}

		public int GetOffsetHours()
		{
			return CommandEncoder.GetUtcOffsetHours(GetDateTime());
		}

		/// <summary>
		/// Builds a sign, two hour digits and :00 from whole hours only. Example: 0 gives +00:00,
		/// -3 gives -03:00, and -11 gives -11:00.
		/// </summary>
		public string GetOffsetString()
		{
			int hours = GetOffsetHours();
			string text = ((hours > 0) ? hours.ToString() : (-hours).ToString());
			if (hours <= -10)
			{
				return "-" + text + ":00";
			}
			if (hours < 0)
			{
				return "-0" + text + ":00";
			}
			if (hours < 10)
			{
				return "+0" + text + ":00";
			}
			return "+" + text + ":00";
		}

		public int GetDay()
		{
			return value.Day;
		}

		public int GetDayOfWeek()
		{
			return (int)value.DayOfWeek;
		}

		public int GetDayOfYear()
		{
			return value.DayOfYear;
		}

		public int GetHour()
		{
			return value.Hour;
		}

		public int GetHourOfDay()
		{
			return value.Hour;
		}

		public int GetMillisecond()
		{
			return value.Millisecond;
		}

		public int GetMinute()
		{
			return value.Minute;
		}

		public int GetMonth()
		{
			return value.Month;
		}

		public int GetSecond()
		{
			return value.Second;
		}

		public int GetYear()
		{
			return value.Year;
		}

		/// <summary>
		/// Changes this instance and returns it so calls chain; AddMonths and AddYears clamp the
		/// day to the month's last day, as DateTime does.
		/// </summary>
		public CommandEncoder AddDays(int days)
		{
			value = value.AddDays(days);
			return this;
		}

		public CommandEncoder AddHours(int hours)
		{
			value = value.AddHours(hours);
			return this;
		}

		public CommandEncoder AddMilliseconds(long millis)
		{
			value = value.AddMilliseconds(millis);
			return this;
		}

		public CommandEncoder AddMinutes(int minutes)
		{
			value = value.AddMinutes(minutes);
			return this;
		}

		public CommandEncoder AddMonths(int months)
		{
			value = value.AddMonths(months);
			return this;
		}

		public CommandEncoder AddSeconds(int seconds)
		{
			value = value.AddSeconds(seconds);
			return this;
		}

		public CommandEncoder AddYears(int years)
		{
			value = value.AddYears(years);
			return this;
		}

		/// <summary>
		/// Compares ticks only, since DateTime.CompareTo ignores Kind.
		/// </summary>
		public int CompareTo(CommandEncoder other)
		{
			return GetDateTime().CompareTo(other.GetDateTime());
		}
	}
}
