using System;
using System.Text.RegularExpressions;

namespace App.Messaging
{
	/// <summary>Wraps every occurrence of the whole word in the attribute value in a span with the style (a yellow background by default).</summary>
	internal class HighlightWordFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(word[, style])]' desc='Wraps every occurrence of the whole word in the attribute value in a span with the style (a yellow background by default).'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The HTML.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return FormatterArgs.Highlight(value, "\\b" + Regex.Escape(args[0]) + "\\b", FormatterArgs.Get(args, 1, "background-color:yellow"));
		}
	}
}
