/*
 * Rewrites square brackets: an outermost doubled pair becomes single brackets, nested doubled
 * pairs stay doubled, and each lone bracket gets a backslash in front of it.
 */
namespace App.Messaging
{
	internal sealed class BracketEscaper
	{
		internal static string EscapeBrackets(string text)
		{
			int num = 0;
			int depth = 0;
			string text2 = "";
			// Each step reads a character and the one after it, and a doubled bracket consumes
			// both. For example, a[[b]]c gives a[b]c and a[b gives a\[b.
			for (num = 1; num < text.Length; num++)
			{
				char c = text[num - 1];
				char c2 = text[num];
				bool flag = c == '[';
				if (flag)
				{
					bool flag2 = c2 == '[';
					if (flag2)
					{
						text2 += "[";
						num++;
						bool flag3 = depth++ != 0;
						if (flag3)
						{
							text2 += "[";
						}
					}
					else
					{
						text2 += "\\";
						text2 += "[";
					}
				}
				else
				{
					bool flag4 = c == ']';
					if (flag4)
					{
						bool flag5 = c2 == ']';
						if (flag5)
						{
							text2 += "]";
							num++;
							bool flag6 = depth-- != 1;
							if (flag6)
							{
								text2 += "]";
							}
						}
						else
						{
							text2 += "\\";
							text2 += "]";
						}
					}
					else
					{
						text2 += c.ToString();
					}
				}
			}
			// The last character is copied unchanged unless a doubled bracket already consumed it.
			bool flag7 = num == text.Length;
			if (flag7)
			{
				text2 += text[text.Length - 1].ToString();
			}
			return text2;
		}
	}
}
