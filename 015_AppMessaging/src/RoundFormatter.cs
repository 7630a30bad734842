using System;

namespace App.Messaging
{
	/// <summary>Rounds the numeric attribute value to the number of decimal digits (0 by default), halves away from zero.</summary>
	internal class RoundFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([digits])]' desc='Rounds the numeric attribute value to the number of decimal digits (0 by default), halves away from zero.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The rounded number.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			int digits = (int)FormatterArgs.GetDouble(args, 0, 0.0);
			return StringUtil.FormatDouble(Math.Round(number, digits, MidpointRounding.AwayFromZero));
		}
	}
}
