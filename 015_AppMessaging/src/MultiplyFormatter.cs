using System;

namespace App.Messaging
{
	/// <summary>Multiplies the numeric attribute value by the parameter.</summary>
	internal class MultiplyFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(factor)]' desc='Multiplies the numeric attribute value by the parameter.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The product.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			return StringUtil.FormatDouble(number * FormatterArgs.GetDouble(args, 0, 1.0));
		}
	}
}
