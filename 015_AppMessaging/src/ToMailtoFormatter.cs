using System;

namespace App.Messaging
{
	/// <summary>Makes a mail link to the address in the attribute value, showing the text (the address by default).</summary>
	internal class ToMailtoFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([text])]' desc='Makes a mail link to the address in the attribute value, showing the text (the address by default).'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The HTML.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return "<a href=\"mailto:" + value + "\">" + FormatterArgs.Get(args, 0, value) + "</a>";
		}
	}
}
