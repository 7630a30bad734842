using System;
using System.Net;

namespace App.Messaging
{
	/// <summary>Encodes the attribute value as HTML text.</summary>
	internal class HtmlEncodeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Encodes the attribute value as HTML text.'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The encoded string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return WebUtility.HtmlEncode(value);
		}
	}
}
