using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>Decodes the Base64 attribute value to text in the charset (UTF-8 by default).</summary>
	internal class Base64DecodeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([charset])]' desc='Decodes the Base64 attribute value to text in the charset (UTF-8 by default).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The decoded string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			try
			{
				return Encoding.GetEncoding(FormatterArgs.Get(args, 0, "UTF-8")).GetString(Convert.FromBase64String(value.Trim()));
			}
			catch (FormatException error)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), StringUtil.GetErrorMessage(error));
			}
		}
	}
}
