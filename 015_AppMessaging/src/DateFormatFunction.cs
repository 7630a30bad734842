using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DateFormatFunction : SqlFunctionBase
	{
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
			string pattern = Converter.i(args[1], null);
			if (StringUtil.IsNullOrEmpty(pattern))
			{
				return null;
			}
			object val = args[0];
			DateValue dat = null;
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
			bool start = false;
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				if (c == '%' && !start)
				{
					start = true;
					continue;
				}
				if (!start)
				{
					res.RCa(c);
					continue;
				}

				start = false;
				switch (c)
				{
					case 'a': res.RCa(dat.Format("ddd")); break;
					case 'b': res.RCa(dat.Format("MMM")); break;
					case 'c': res.RCa(dat.GetMonth()); break;
					case 'D': throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The format '{0}' in DATE_FORMAT function is not yet supported.", new object[] { "%D" }), new object[0] { });
					case 'd': res.RCa(dat.Format("dd")); break;
					case 'e': res.RCa(dat.GetDay()); break;
					case 'f': res.RCa(dat.GetDateTime().ToString("ffffff")); break;
					case 'H': res.RCa(dat.Format("HH")); break;
					case 'h': res.RCa(dat.Format("hh")); break;
					case 'I': res.RCa(dat.Format("hh")); break;
					case 'i': res.RCa(dat.Format("mm")); break;
					case 'j': res.RCa(string.Format("{0:000}", dat.GetDayOfYear())); break;
					case 'k': res.RCa(dat.GetHour()); break;
					case 'l': res.RCa(dat.GetDateTime().ToString("%h")); break;
					case 'M': throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The format '{0}' in DATE_FORMAT function is not yet supported.", new object[] { "%M" }), new object[0] { });
					case 'm': res.RCa(dat.Format("MM")); break;
					case 'p':
						if (dat.GetHour() >= 12)
						{
							res.RCa("PM");
						}
						else
						{
							res.RCa("AM");
						}
						break;
					case 'r':
						res.RCa(dat.Format(""));
						if (dat.GetHour() >= 12)
						{
							res.RCa(" PM");
						}
						else
						{
							res.RCa(" AM");
						}
						break;
					case 'S': res.RCa(dat.Format("ss")); break;
					case 's': res.RCa(dat.Format("ss")); break;
					case 'T': res.RCa(dat.Format("")); break;
					case 'U': res.RCa(string.Format("{0:00}", dat.GetWeekOfYear() - 1)); break;
					case 'u': res.RCa(string.Format("{0:00}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(dat.GetDateTime(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday) - 1)); break;
					case 'V': res.RCa(string.Format("{0:00}", dat.GetWeekOfYear())); break;
					case 'v': res.RCa(string.Format("{0:00}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(dat.GetDateTime(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday))); break;
					case 'W': res.RCa(dat.Format("dddd")); break;
					case 'w': res.RCa(dat.GetDayOfWeek()); break;
					case 'X': res.RCa(string.Format("{0:0000}", dat.GetWeekOfYear())); break;
					case 'x': res.RCa(string.Format("{0:0000}", System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(dat.GetDateTime(), System.Globalization.CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday))); break;
					case 'Y': res.RCa(dat.Format("yyyy")); break;
					case 'y': res.RCa(dat.Format("yy")); break;
					case '%': res.RCa("%"); break;
					default: res.RCa(c); break;
				}
			}
			return res.ToString();
		}
	}
}
