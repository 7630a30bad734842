/*
 * Shortens the attribute value to a maximum length given by the single required argument and
 * leaves shorter values untouched.
 */
using System;

namespace App.Messaging
{
	/** Truncates string value to a specified length */
	internal class TruncateFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | truncate(integer_count)]' desc='Truncates the attribute value to the number of characters specified by the parameter.'><ns prefix=String         name=http://schemas.example/formatters/string /><input name='count' desc='The number of characters in the resulting string.' required='true' /><output desc='The truncated string.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			// A missing count argument fails with a MirorelException rather than falling back to a
			// default.
			if (args.Length < 1)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "You must set one parameter.");
			}
			// A count that ToInt cannot parse becomes 1, and a negative count turns truncation
			// off. Example: "abcdef" with "3" gives "abc", and with "10" it stays "abcdef".
			int bytes = StringUtil.ToInt(args[0], 1);
			if (bytes >= 0 && value.Length > bytes)
			{
				value = StringHelper.Substring(value, 0, bytes);
			}

			return value;
		}
    }
}
