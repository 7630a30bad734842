using System;

namespace App.Messaging
{
	/// <summary>Centers the attribute value in a field of the width, padded with the character (a space by default).</summary>
	internal class CenterFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(width[, padchar])]' desc='Centers the attribute value in a field of the width, padded with the character (a space by default).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The padded string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int width = (int)FormatterArgs.GetDouble(args, 0, 0.0);
			char pad = FormatterArgs.Get(args, 1, " ")[0];
			int left = Math.Max(0, width - value.Length) / 2;
			return value.PadLeft(value.Length + left, pad).PadRight(width, pad);
		}
	}
}
