using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>Returns the name of the month numbered by the attribute value (1 to 12).</summary>
	internal class ToMonthFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the name of the month numbered by the attribute value (1 to 12).'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The month name.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int month = (int)StringUtil.ParseDouble(value, 0.0);
			if (month < 1 || month > 12)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "The month must be between 1 and 12.");
			}
			return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month);
		}
	}
}
