using System;

namespace App.Messaging
{
	/** Trims trailing whitespace from a value */
	internal class TrimEndFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Trims trailing white space from an attribute.'><ns prefix=String         name=http://schemas.example/formatters/string /><output desc='The trimmed string.'/></mirorel:info>";
		}

		/**
		* Execution of the formatter.
		*/
		public override String Format(String value, String[] args)
		{
			return StringUtil.TrimEnd(value);
		}
    }
}
