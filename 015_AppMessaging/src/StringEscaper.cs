/*
 * Escapes a string for a double-quoted literal using the JSON escape forms: it backslash-escapes
 * double quotes, backslash, forward slash, newline, carriage return, tab, backspace and form feed.
 * All other characters, other control characters included, pass through unchanged. Escape returns
 * a new string, and EscapeInto appends to a given builder.
 */
using System.Linq;

namespace App.Messaging
{
	internal sealed class StringEscaper
	{
		public static string Escape(string value)
		{
			if (value == null)
			{
				// A null input stays null rather than becoming an empty string.
				return value;
			}
			TextBuilder builder = new TextBuilder(value.Length);
			EscapeInto(value, builder);
			return builder.ToString();
		}

		public static void EscapeInto(string value, TextBuilder builder)
		{
			if (value == null || builder == null)
			{
				// A null value or a null builder appends nothing.
				return;
			}
			for (int i = 0; i < value.Length; i++)
			{
				char ch = value[i];
				if (ch == '"')
				{
					builder.Append("\\\"");
				}
				else if (ch == '\n')
				{
					builder.Append("\\n");
				}
				else if (ch == '\r')
				{
					builder.Append("\\r");
				}
				else if (ch == '\t')
				{
					builder.Append("\\t");
				}
				else if (ch == 8)
				{
					builder.Append("\\b");
				}
				else if (ch == 12)
				{
					builder.Append("\\f");
				}
				else if (ch == '/')
				{
					builder.Append("\\/");
				}
				else if (ch == '\\')
				{
					builder.Append("\\\\");
				}
				else
				{
					builder.Append(ch);
				}
			}
		}
	}
}
