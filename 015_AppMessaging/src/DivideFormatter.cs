using System;

namespace App.Messaging
{
	/// <summary>Divides the numeric attribute value by the parameter.</summary>
	internal class DivideFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(divisor)]' desc='Divides the numeric attribute value by the parameter.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The quotient.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			double divisor = FormatterArgs.GetDouble(args, 0, 1.0);
			if (divisor == 0.0)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "Division by zero.");
			}
			return StringUtil.FormatDouble(number / divisor);
		}
	}
}
