using System;

namespace App.Messaging
{
	/// <summary>Keeps only the letters and digits of the attribute value.</summary>
	internal class ToAlphaNumFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Keeps only the letters and digits of the attribute value.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return FormatterArgs.Keep(value, char.IsLetterOrDigit);
		}
	}
}
