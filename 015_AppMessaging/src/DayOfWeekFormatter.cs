using System;

namespace App.Messaging
{
	/// <summary>Returns the day of the week (1 for Sunday to 7) of the date represented by the attribute value.</summary>
	internal class DayOfWeekFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([inputformat])]' desc='Returns the day of the week (1 for Sunday to 7) of the date represented by the attribute value.'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The day of the week.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			DateValue date = StringUtil.ToDateValue(value, DateValue.Now(), FormatterArgs.Get(args, 0, null));
			return StringUtil.IntToString((int)date.GetValue().DayOfWeek + 1);
		}
	}
}
