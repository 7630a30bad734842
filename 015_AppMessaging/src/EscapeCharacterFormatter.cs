using System;

namespace App.Messaging
{
	/// <summary>Puts the escape (a backslash by default) before every occurrence of the character in the attribute value.</summary>
	internal class EscapeCharacterFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(character[, escape])]' desc='Puts the escape (a backslash by default) before every occurrence of the character in the attribute value.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The escaped string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			string escape = FormatterArgs.Get(args, 1, "\\");
			return value.Replace(args[0], escape + args[0]);
		}
	}
}
