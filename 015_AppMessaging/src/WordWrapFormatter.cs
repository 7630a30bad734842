/*
 * Breaks a string into lines no longer than a width and puts a break string between the lines.
 * Without a separator pattern it cuts every width characters. With a pattern it splits at the last
 * match inside each width-sized window. When the window has no match, it either cuts hard or
 * splits at the next match further on, depending on the cut flag.
 */
using System;

namespace App.Messaging
{
	/** Wraps a string to a given number of characters */
	internal class WordWrapFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | wordwrap([integer_width][, break][, cut][, wrapexp])]' desc='Wraps a string to a given number of characters.'><ns prefix=String         name=http://schemas.example/formatters/string /><input name='width' desc='The optional number of characters at which the string will be wrapped.' default='75'/><input name='break' desc='The optional break parameter to be used to break the line.' default='\\n' /><input name='cut' desc='The optional boolean value that specifies whether to wrap the string at or before the specified width. Default is false.' default='false' values='true,false' /><input name='wrapexp' desc='The optional regex expression to be used as a breakable characters.  Default is space.' default=' '/><output desc='Wraps a string to a given number of characters using a string break character.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			// The defaults are width 75, StringUtil's new line as the break, no hard cutting, and
			// a single space as the separator pattern.
			int width = 75;
			String breakstr = StringUtil.NewLine;
			bool cut = false;
			String wrapexp = null;
			wrapexp = " ";

			if (args != null)
			{
				if (args.Length >= 1)
				{
					width = StringUtil.ToInt(args[0], width);
				}
				if (args.Length > 1)
				{
					breakstr = args[1];
				}
				if (args.Length > 2)
				{
					cut = StringUtil.ToBool(args[2], cut);
				}
				if (args.Length > 3)
				{
					wrapexp = args[3];
				}
			}

			// Widths below 1 are raised to 1, so each pass of the loop consumes at least one
			// character.
			if (width < 1)
			{
				width = 1;
			}

			if (width >= value.Length)
			{
				return value;
			}

			// With an empty break string, the value is returned unwrapped.
			if (StringUtil.IsNullOrEmpty(breakstr))
			{
				return value;
			}

			TextBuilder output = new TextBuilder();

			if (StringUtil.IsNullOrEmpty(wrapexp))
			{
				// On the hard-cut path, "abcdefg" at width 3 becomes "abc" and "def", and "g" is
				// appended after the loop.
				while (value.Length > width)
				{
					if (output.Length > 0)
					{
						output.Append(breakstr);
					}
					output.Append(StringHelper.Substring(value, 0 , width));
					value = StringHelper.Substring(value, width);
				}
			}
			else
			{
				System.Text.RegularExpressions.Regex wrapregex = new System.Text.RegularExpressions.Regex(wrapexp, System.Text.RegularExpressions.RegexOptions.Compiled);
				while (value.Length > width)
				{
					int spaceNearWidth = -1;
					// Only the first width characters are scanned. The index of the last match is
					// kept, which is the split point closest to the width.
					System.Text.RegularExpressions.Match m = wrapregex.Match(StringHelper.Substring(value, 0, width));
					while (m.Success)
					{
						spaceNearWidth = m.Index;
						m = m.NextMatch();
					}

					// A match at index 0 means the text starts with a separator. One character is
					// dropped and the window is tried again.
					if (spaceNearWidth == 0)
					{
						value = StringHelper.Substring(value, 1);
					}
					else if(spaceNearWidth > 0)
					{
						if (output.Length > 0)
						{
						    output.Append(breakstr);
						}
					    output.Append(StringHelper.Substring(value, 0, spaceNearWidth));
						// The single character at the match position is skipped. For example,
						// "hello world foo" at width 8 yields "hello", "world" and "foo".
						value = StringHelper.Substring(value, spaceNearWidth + 1);
					}
					else if (cut)
					{
						if (output.Length > 0)
						{
							output.Append(breakstr);
						}
						output.Append(StringHelper.Substring(value, 0, width));
						value = StringHelper.Substring(value, width);
					}
					else 
					{
						// When the window has no separator and cut is off, the text splits at the
						// first separator further on, which makes a line longer than width. If no
						// separator exists at all, the loop stops and the rest becomes the last
						// line.
						m = wrapregex.Match(value);
						spaceNearWidth = m.Success?m.Index:-1;
						if (spaceNearWidth <= 0)
						{
							break;
						}
						if (output.Length > 0)
						{
							output.Append(breakstr);
						}
						output.Append(StringHelper.Substring(value, 0, spaceNearWidth));
						value = StringHelper.Substring(value, spaceNearWidth + 1);
					}
				}
			}

			// Whatever remains becomes the final line: either at most width characters, or a tail
			// that could not be broken.
			if (value.Length > 0)
			{
				if (output.Length > 0)
				{
					output.Append(breakstr);
				}
			    output.Append(value);
			}
				
			return output.ToString();
		}
    }
}
