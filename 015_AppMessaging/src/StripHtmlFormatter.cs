using System;
using System.Text.RegularExpressions;

namespace App.Messaging
{
	/// <summary>Removes the HTML tags from the attribute value.</summary>
	internal class StripHtmlFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Removes the HTML tags from the attribute value.'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The text.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return Regex.Replace(value, "<[^>]*>", "");
		}
	}
}
