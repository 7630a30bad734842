/*
 * Renders a date as text for a DATE_FORMAT SQL call by walking a percent-directive pattern.
 * Evaluate accepts either a DateValue or a string it can parse into one, and returns null when the
 * date is null, the pattern is empty, or no DateValue can be obtained. Literal characters are
 * copied unchanged, and each character that follows a percent sign selects one date field or fixed
 * text to append.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateFormatFunction : SqlFunctionBase
	{
		/// <summary>
		/// Registers the name with return-type code 16 and a fixed arity of exactly two arguments:
		/// the date and the pattern.
		/// </summary>
		public DateFormatFunction() : base("DATE_FORMAT", 16, 2, 2)
		{
		}

		public override object Evaluate(object[] args)
		{
			CheckArgumentCount(args);
			if (IsNullValue(args[0]))
			{
				return null;
			}
			string pattern = Converter.ToStringValue(args[1], null);
			if (StringUtil.IsNullOrEmpty(pattern))
			{
				return null;
			}
			object val = args[0];
			DateValue dat = null;
			// Only strings and DateValue instances are accepted. Any other type, or a string that
			// DateValue.Parse rejects, leaves dat null and the result is null.
			if (val is string)
			{
				try
				{
					dat = DateValue.Parse((string)val);
				}
				catch (Exception)
				{
				}
			}
			else if (val is DateValue)
			{
				dat = (DateValue)val;
			}
			if (dat == null)
			{
				return null;
			}
			TextBuilder res = new TextBuilder();
			// True right after an unpaired percent sign, so that the next character is read as a
			// directive rather than as literal text.
			bool start = false;
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				// For "%%" the second percent sign arrives while start is true, so it skips this
				// branch and reaches the switch, which appends one "%". A lone percent sign at the
				// very end of the pattern is dropped, because the loop ends with start still set.
				if (c == '%' && !start)
				{
					start = true;
					continue;
				}
				if (!start)
				{
					res.Append(c);
					continue;
				}

				// Cleared before the switch so each directive consumes exactly one character. For
				// example, "%Y-%m" yields the year, a literal "-", and then the month.
				start = false;
				switch (c)
				{
					case 'a': res.Append(dat.Format("ddd")); break;
					case 'b': res.Append(dat.Format("MMM")); break;
					// %c, %e and %k append the raw numbers with no padding, so March gives "3",
					// not "03".
					case 'c': res.Append(dat.GetMonth()); break;
					// %D and %M throw instead of producing output, which aborts the whole call.
					case 'D': throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The format '{0}' in DATE_FORMAT function is not yet supported.", new object[] { "%D" }), new object[0] { });
					case 'd': res.Append(dat.Format("dd")); break;
					case 'e': res.Append(dat.GetDay()); break;
					case 'f': res.Append(dat.GetDateTime().ToString("ffffff")); break;
					case 'H': res.Append(dat.Format("HH")); break;
					case 'h': res.Append(dat.Format("hh")); break;
					case 'I': res.Append(dat.Format("hh")); break;
					case 'i': res.Append(dat.Format("mm")); break;
					// Zero-pads the day of year to three digits, so day 45 becomes "045".
					case 'j': res.Append(string.Format("{0:000}", dat.GetDayOfYear())); break;
					case 'k': res.Append(dat.GetHour()); break;
					// "%h" is the .NET single-specifier form of the custom "h" pattern: a 12-hour
					// hour with no leading zero.
					case 'l': res.Append(dat.GetDateTime().ToString("%h")); break;
					case 'M': throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The format '{0}' in DATE_FORMAT function is not yet supported.", new object[] { "%M" }), new object[0] { });
					case 'm': res.Append(dat.Format("MM")); break;
					// The hour decides the marker: 12 through 23 give "PM" and 0 through 11 give
					// "AM".
					case 'p':
						if (dat.GetHour() >= 12)
						{
							res.Append("PM");
						}
						else
						{
							res.Append("AM");
						}
						break;
					case 'r':
						res.Append(dat.Format(""));
						if (dat.GetHour() >= 12)
						{
							res.Append(" PM");
						}
						else
						{
							res.Append(" AM");
						}
						break;
					case 'S': res.Append(dat.Format("ss")); break;
					case 's': res.Append(dat.Format("ss")); break;
					case 'T': res.Append(dat.Format("")); break;
					// %U is DateValue's week number minus one, padded to two digits, so week 1
					// prints "00".
					case 'U': res.Append(string.Format("{0:00}", dat.GetWeekOfYear() - 1)); break;
					// %u and %v use the current culture's calendar, with weeks starting on Monday
					// and the first full week counted as week 1. Results can therefore change with
					// the thread culture.
					case 'u': res.Append(string.Format("{0:00}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(dat.GetDateTime(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday) - 1)); break;
					case 'V': res.Append(string.Format("{0:00}", dat.GetWeekOfYear())); break;
					case 'v': res.Append(string.Format("{0:00}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(dat.GetDateTime(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday))); break;
					case 'W': res.Append(dat.Format("dddd")); break;
					case 'w': res.Append(dat.GetDayOfWeek()); break;
					// %X and %x pad the week number to four digits, so week 5 prints "0005".
					case 'X': res.Append(string.Format("{0:0000}", dat.GetWeekOfYear())); break;
					case 'x': res.Append(string.Format("{0:0000}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(dat.GetDateTime(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday))); break;
					case 'Y': res.Append(dat.Format("yyyy")); break;
					case 'y': res.Append(dat.Format("yy")); break;
					case '%': res.Append("%"); break;
					// Unrecognised directives print the bare character without its percent sign,
					// so "%q" yields "q".
					default: res.Append(c); break;
				}
			}
			return res.ToString();
		}
	}
}
