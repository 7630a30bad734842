using System;

namespace App.Messaging
{
	/// <summary>Escapes the attribute value as a CSV field: a value holding a comma, a quote or a line break is quoted, and its quotes doubled.</summary>
	internal class CsvEscapeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Escapes the attribute value as a CSV field: a value holding a comma, a quote or a line break is quoted, and its quotes doubled.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The field.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
			{
				return value;
			}
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}
}
