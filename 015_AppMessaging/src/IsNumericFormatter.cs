using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value is a number, and falsevalue otherwise.</summary>
	internal class IsNumericFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([truevalue, falsevalue])]' desc='Returns truevalue when the attribute value is a number, and falsevalue otherwise.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number;
			return FormatterArgs.Choose(double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number), args, 0);
		}
	}
}
