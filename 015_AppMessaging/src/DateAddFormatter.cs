using System;

namespace App.Messaging
{
	/// <summary>Adds the number of intervals (year, month, day, hour, minute, second) to the date represented by the attribute value.</summary>
	internal class DateAddFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(interval, number[, outputformat])]' desc='Adds the number of intervals (year, month, day, hour, minute, second) to the date represented by the attribute value.'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The date.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 2);
			DateValue date = StringUtil.ToDateValue(value, DateValue.Now(), FormatterArgs.Get(args, 3, null));
			int number = (int)FormatterArgs.GetDouble(args, 1, 0.0);
			switch (args[0].ToLowerInvariant())
			{
				case "year": case "yyyy": case "yy": date = date.AddYears(number); break;
				case "month": case "mm": case "m": date = date.AddMonths(number); break;
				case "day": case "dd": case "d": date = date.AddDays(number); break;
				case "hour": case "hh": date = date.AddHours(number); break;
				case "minute": case "mi": case "n": date = date.AddMinutes(number); break;
				case "second": case "ss": case "s": date = date.AddSeconds(number); break;
				default: throw new MirorelException(StringUtil.GetFormatterName(this), "Unknown interval: " + args[0] + ".");
			}
			return date.Format(FormatterArgs.Get(args, 2, "G"));
		}
	}
}
