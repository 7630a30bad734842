/*
 * Parses the attribute value as a date, optionally with an input format from the first argument,
 * and returns the year from DateValue.GetYear as a string. Parse errors surface as a
 * MirorelException naming the formatter.
 */
using System;

namespace App.Messaging
{
	/** Year from a date (4 digits, e.g. 1990)  */
	internal class YearFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([inputformat])]' desc='Returns the year component of the date represented by the attribute value.'><ns prefix='Date'           name=http://schemas.example/formatters/date /><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The year.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			try
			{
				String inputFormat = null;
				// A missing or null argument list leaves inputFormat null, and that null is passed
				// straight to ToDateValue.
				if (args != null && args.Length >= 1)
				{
					inputFormat = args[0];
				}

				return StringUtil.IntToString(StringUtil.ToDateValue(value, DateValue.Now(), inputFormat).GetYear());
			}
			catch (Exception error)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), StringUtil.GetErrorMessage(error));
			}
		}
    }
}
