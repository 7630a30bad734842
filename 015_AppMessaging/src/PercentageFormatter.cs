using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>Formats the numeric attribute value, a ratio, as a percentage with the number of decimal digits (0 by default).</summary>
	internal class PercentageFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([digits])]' desc='Formats the numeric attribute value, a ratio, as a percentage with the number of decimal digits (0 by default).'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The percentage.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			int digits = (int)FormatterArgs.GetDouble(args, 0, 0.0);
			return (number * 100.0).ToString("F" + digits, CultureInfo.InvariantCulture) + "%";
		}
	}
}
