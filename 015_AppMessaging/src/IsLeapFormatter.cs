using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the year of the date (or the year number) in the attribute value is a leap year, and falsevalue otherwise.</summary>
	internal class IsLeapFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([truevalue, falsevalue])]' desc='Returns truevalue when the year of the date (or the year number) in the attribute value is a leap year, and falsevalue otherwise.'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int year;
			if (!int.TryParse(value, out year))
			{
				year = StringUtil.ToDateValue(value, DateValue.Now(), null).GetYear();
			}
			return FormatterArgs.Choose(DateTime.IsLeapYear(year), args, 0);
		}
	}
}
