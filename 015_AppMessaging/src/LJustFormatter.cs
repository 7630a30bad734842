using System;

namespace App.Messaging
{
	/// <summary>Left-justifies the attribute value in a field of the width, padded on the right with the character (a space by default).</summary>
	internal class LJustFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(width[, padchar])]' desc='Left-justifies the attribute value in a field of the width, padded on the right with the character (a space by default).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The padded string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return value.PadRight((int)FormatterArgs.GetDouble(args, 0, 0.0), FormatterArgs.Get(args, 1, " ")[0]);
		}
	}
}
