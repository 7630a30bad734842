using System;

namespace App.Messaging
{
	/** Trims leading whitespace from a value */
	internal class TrimStartFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Trims leading white space from an attribute.'><ns prefix=String         name=http://schemas.example/formatters/string /><output desc='The trimmed string.'/></mirorel:info>";
		}

		/**
		* Execution of the formatter.
		*/
		public override String Format(String value, String[] args)
		{
			return StringUtil.TrimStart(value);
		}
    }
}
