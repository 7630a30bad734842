using System;
using System.Net;

namespace App.Messaging
{
	/// <summary>Decodes the HTML text of the attribute value.</summary>
	internal class HtmlDecodeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Decodes the HTML text of the attribute value.'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The decoded string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return WebUtility.HtmlDecode(value);
		}
	}
}
