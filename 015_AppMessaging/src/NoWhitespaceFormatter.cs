using System;

namespace App.Messaging
{
	/// <summary>Removes all white space from the attribute value.</summary>
	internal class NoWhitespaceFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Removes all white space from the attribute value.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return FormatterArgs.Keep(value, delegate(char character) { return !char.IsWhiteSpace(character); });
		}
	}
}
