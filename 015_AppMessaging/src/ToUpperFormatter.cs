using System;

namespace App.Messaging
{
	/// <summary>Makes the attribute value upper case.</summary>
	internal class ToUpperFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Makes the attribute value upper case.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return value.ToUpper();
		}
	}
}
