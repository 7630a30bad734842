/*
 * Parses the attribute value as a date, with an optional input format as the only argument, and
 * returns its weekday as a decimal string on a Monday-first scale. Errors are rethrown as a
 * MirorelException naming the formatter.
 */
using System;

namespace App.Messaging
{
	/** Returns the day of the week as an integer (iso8601)  */
	internal class WeekdayFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([inputformat])]' desc='Returns the day of the week as an integer where Monday is 0 and Sunday is 6.'><ns prefix='Date'           name=http://schemas.example/formatters/date /><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The day of the week as an integer.' /></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			try
			{
				String inputFormat = null;
				if (args != null && args.Length >= 1)
				{
					inputFormat = args[0];
				}

				// The value from GetDayOfWeek is shifted down by one, and -1 wraps to 6. A source
				// value of 1 becomes 0 and a source value of 0 becomes 6, which gives the Monday 0
				// to Sunday 6 range the schema describes.
				int day = StringUtil.ToDateValue(value, DateValue.Now(), inputFormat).GetDayOfWeek() - 1;
				if (day < 0)
				{
					day = 6;
				}

				return StringUtil.IntToString(day);
			}
			catch (Exception error)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), StringUtil.GetErrorMessage(error));
			}
		}
    }
}
