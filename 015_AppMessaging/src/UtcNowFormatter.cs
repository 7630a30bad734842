/*
 * Produces the current date and time through DateValue.FormatInvariant, with true as its second
 * argument, and ignores the incoming value. ToUtcFormatter makes the same call after it parses a
 * date.
 */
using System;

namespace App.Messaging
{
	/** Returns the current system date & time in UTC  */
	internal class UtcNowFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			// The title shows the formatter name in lowercase, in line with the lowercase names
			// the other schemas write out literally.
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this).ToLower() + "([outputformat])]' desc='Returns the current system UTC date and time.'><ns prefix='Date'           name=http://schemas.example/formatters/date /><input name='outputformat' desc='The optional format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern),  g(general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T (long time pattern), file (Windows file time), MM/dd/yy, etc.' default=' ' /><output desc='Current date and time expressed as (UTCCoordinated Universal Time ).'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			// Only the first argument is read, as the output format. Without arguments, null is
			// handed to FormatInvariant unchanged.
			String srcformat = (args != null && args.Length >= 1 ? args[0] : null);
			return DateValue.Now().FormatInvariant(srcformat, true);
		}
    }
}
