using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>Formats the numeric attribute value as an amount of money in the culture given (the current one by default).</summary>
	internal class CurrencyFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([culture])]' desc='Formats the numeric attribute value as an amount of money in the culture given (the current one by default).'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The amount.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			string culture = FormatterArgs.Get(args, 0, "");
			return number.ToString("C", culture.Length == 0 ? CultureInfo.CurrentCulture : new CultureInfo(culture));
		}
	}
}
