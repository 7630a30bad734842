using System;

namespace App.Messaging
{
	/// <summary>Makes the attribute value lower case.</summary>
	internal class ToLowerFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Makes the attribute value lower case.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return value.ToLower();
		}
	}
}
