using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>Encodes the attribute value in Base64, taking its text in the charset (UTF-8 by default).</summary>
	internal class Base64EncodeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([charset])]' desc='Encodes the attribute value in Base64, taking its text in the charset (UTF-8 by default).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The encoded string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return Convert.ToBase64String(Encoding.GetEncoding(FormatterArgs.Get(args, 0, "UTF-8")).GetBytes(value));
		}
	}
}
