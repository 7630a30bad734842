using System;

namespace App.Messaging
{
	/// <summary>Makes the first character of every word of the attribute value upper case.</summary>
	internal class CapitalizeAllFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Makes the first character of every word of the attribute value upper case.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			char[] characters = value.ToCharArray();
			for (int index = 0; index < characters.Length; index++)
			{
				if (index == 0 || char.IsWhiteSpace(characters[index - 1]))
				{
					characters[index] = char.ToUpper(characters[index]);
				}
			}
			return new string(characters);
		}
	}
}
