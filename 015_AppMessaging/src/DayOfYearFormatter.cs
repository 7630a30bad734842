using System;

namespace App.Messaging
{
	/// <summary>Returns the day of the year of the date represented by the attribute value.</summary>
	internal class DayOfYearFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([inputformat])]' desc='Returns the day of the year of the date represented by the attribute value.'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The day of the year.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			DateValue date = StringUtil.ToDateValue(value, DateValue.Now(), FormatterArgs.Get(args, 0, null));
			return StringUtil.IntToString(date.GetValue().DayOfYear);
		}
	}
}
