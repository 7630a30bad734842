using System;

namespace App.Messaging
{
	/// <summary>Makes a link to the URL in the attribute value, showing the text (the URL by default).</summary>
	internal class ToAnchorFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([text])]' desc='Makes a link to the URL in the attribute value, showing the text (the URL by default).'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The HTML.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return "<a href=\"" + value + "\">" + FormatterArgs.Get(args, 0, value) + "</a>";
		}
	}
}
