using System;

namespace App.Messaging
{
	/// <summary>Makes the first character of the attribute value upper case.</summary>
	internal class CapitalizeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Makes the first character of the attribute value upper case.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return value.Length == 0 ? value : char.ToUpper(value[0]) + value.Substring(1);
		}
	}
}
