using System;

namespace App.Messaging
{
	/** Length of a value in characters */
	internal class LengthFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the number of characters of the attribute value.'><ns prefix=String         name=http://schemas.example/formatters/string /><output desc='The length.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			return StringUtil.IntToString(value.Length);
		}
    }
}
