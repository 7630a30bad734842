using System;

namespace App.Messaging
{
	/// <summary>Returns the square root of the numeric attribute value.</summary>
	internal class SqrtFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the square root of the numeric attribute value.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The square root.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			return StringUtil.FormatDouble(Math.Sqrt(number));
		}
	}
}
