using System;

namespace App.Messaging
{
	/// <summary>Subtracts the parameter (1 by default) from the numeric attribute value.</summary>
	internal class SubtractFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([value])]' desc='Subtracts the parameter (1 by default) from the numeric attribute value.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The difference.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			return StringUtil.FormatDouble(number - FormatterArgs.GetDouble(args, 0, 1.0));
		}
	}
}
