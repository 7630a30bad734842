using System;

namespace App.Messaging
{
	/** Month from a date (1 to 12) */
	internal class MonthFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([inputformat])]' desc='Returns the month component of the date represented by the attribute value.'><ns prefix='Date'           name=http://schemas.example/formatters/date /><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The month.'/></mirorel:info>";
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

				return StringUtil.IntToString(StringUtil.ToDateValue(value, DateValue.Now(), inputFormat).GetMonth());
			}
			catch (Exception error)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), StringUtil.GetErrorMessage(error));
			}
		}
    }
}
