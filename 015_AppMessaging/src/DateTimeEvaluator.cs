using System;

namespace App.Messaging
{
	/** Returns the current system date & time */
	internal class DateTimeEvaluator : ParameterlessFormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this).ToLower() + "([outputformat])]' desc='Returns the current system date and time.'><ns prefix='Date'           name=http://schemas.example/formatters/date /><input name='outputformat' desc='The optional format specifier, G (general short date/long time pattern) by default.' /><output desc='Current date and time.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			return DateValue.Now().Format(args != null && args.Length >= 1 ? args[0] : "G");
		}
    }
}
