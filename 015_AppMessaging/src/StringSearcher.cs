using System;

namespace App.Messaging
{
	/** Finds a string within a value (the lfind formatter) */
	internal class StringSearcher : ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | lfind(string_to_find [, integer_start])]' desc='Returns the 0-based position of the first occurrence of the parameter in the attribute value, or -1 when it is not found.'><ns prefix=String         name=http://schemas.example/formatters/string /><input name='string_to_find' desc='The string to search for.' required='true' /><input name='start' desc='The 0-based position to start the search at.' /><output desc='The position of the string.' xs:type='int'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			if (values.Length != 1 || values[0] == null)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "Expects a text to apply to the formatter.");
			}
			return el(values[0], args);
		}

        /**
        * Execution of the formatter: args[0] is searched in value from the position args[1] on.
        */
		public string el(String value, String[] args)
		{
			if (args.Length < 1 || args.Length > 2)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "You must set one or two parameters.");
			}
			int start = args.Length > 1 && !String.IsNullOrEmpty(args[1]) ? StringUtil.ToInt(args[1], 0) : 0;
			if (start < 0)
			{
				start = 0;
			}
			if (args[0] == null || start > value.Length)
			{
				return "-1";
			}
			return value.IndexOf(args[0], start, StringComparison.Ordinal).ToString();
		}
    }
}
