using System;

namespace App.Messaging
{
	/// <summary>Escapes the attribute value for a quoted JavaScript string.</summary>
	internal class JsEscapeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Escapes the attribute value for a quoted JavaScript string.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The escaped string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return FormatterArgs.EscapeScript(value, false);
		}
	}
}
