using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>Returns the number of whole intervals (year, month, day, hour, minute, second) from the date in the parameter to the date represented by the attribute value.</summary>
	internal class DateDiffFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(interval, date)]' desc='Returns the number of whole intervals (year, month, day, hour, minute, second) from the date in the parameter to the date represented by the attribute value.'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The difference.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 2);
			DateTime end = StringUtil.ToDateValue(value, DateValue.Now(), null).GetValue();
			DateTime start = StringUtil.ToDateValue(args[1], DateValue.Now(), null).GetValue();
			TimeSpan span = end - start;
			switch (args[0].ToLowerInvariant())
			{
				case "year": case "yyyy": case "yy": return StringUtil.IntToString(end.Year - start.Year);
				case "month": case "mm": case "m": return StringUtil.IntToString((end.Year - start.Year) * 12 + end.Month - start.Month);
				case "day": case "dd": case "d": return ((long)span.TotalDays).ToString(CultureInfo.InvariantCulture);
				case "hour": case "hh": return ((long)span.TotalHours).ToString(CultureInfo.InvariantCulture);
				case "minute": case "mi": case "n": return ((long)span.TotalMinutes).ToString(CultureInfo.InvariantCulture);
				case "second": case "ss": case "s": return ((long)span.TotalSeconds).ToString(CultureInfo.InvariantCulture);
				default: throw new MirorelException(StringUtil.GetFormatterName(this), "Unknown interval: " + args[0] + ".");
			}
		}
	}
}
