using System;

namespace App.Messaging
{
	/// <summary>Escapes the attribute value for a quoted SQL string: single quotes are doubled.</summary>
	internal class SqlEscapeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Escapes the attribute value for a quoted SQL string: single quotes are doubled.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The escaped string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return value.Replace("'", "''");
		}
	}
}
