using System;

namespace App.Messaging
{
	/// <summary>Makes the attribute value italic text in HTML.</summary>
	internal class ToItalicFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Makes the attribute value italic text in HTML.'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The HTML.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return "<i>" + value + "</i>";
		}
	}
}
