using System;

namespace App.Messaging
{
	/// <summary>Raises the numeric attribute value to the power of the parameter.</summary>
	internal class PowFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(exponent)]' desc='Raises the numeric attribute value to the power of the parameter.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The power.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			return StringUtil.FormatDouble(Math.Pow(number, FormatterArgs.GetDouble(args, 0, 1.0)));
		}
	}
}
