using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>Replaces the tabs of the attribute value with spaces up to the next tab stop (every 8 columns by default).</summary>
	internal class ExpandTabsFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([tabsize])]' desc='Replaces the tabs of the attribute value with spaces up to the next tab stop (every 8 columns by default).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int size = Math.Max(1, (int)FormatterArgs.GetDouble(args, 0, 8.0));
			StringBuilder text = new StringBuilder();
			int column = 0;
			foreach (char character in value)
			{
				if (character == '\t')
				{
					int spaces = size - column % size;
					text.Append(' ', spaces);
					column += spaces;
				}
				else
				{
					text.Append(character);
					column = (character == '\n' || character == '\r') ? 0 : column + 1;
				}
			}
			return text.ToString();
		}
	}
}
