using System;

namespace App.Messaging
{
	/** Replaces every occurrence of a string in a value */
	internal class ReplaceFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(oldvalue, newvalue)]' desc='Replaces every occurrence of oldvalue in the attribute value with newvalue.'><ns prefix=String         name=http://schemas.example/formatters/string /><input name='oldvalue' desc='The string to be replaced.' required='true' /><input name='newvalue' desc='The replacement string.' required='true' /><output desc='The new string.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			if (args.Length != 2)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "You must set two parameters.");
			}
			if (String.IsNullOrEmpty(args[0]))
			{
				return value;
			}
			return value.Replace(args[0], args[1] ?? "");
		}
    }
}
