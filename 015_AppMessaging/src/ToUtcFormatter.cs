/*
 * Parses the attribute value as a date and renders it with DateValue.FormatInvariant, passing true
 * as its second argument, using an optional output format and an optional input format from the
 * arguments. Any failure while parsing or formatting is rethrown as a MirorelException that
 * carries the formatter's name.
 */
using System;

namespace App.Messaging
{
	/** Returns a date converted to UTC */
	internal class ToUtcFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | toutc([outputformat][, inputformat])]' desc='Returns the date specified by the attribute value converted to UTC and formatted as specified by the outputformat parameter if one was provided.'><ns prefix='Date'           name=http://schemas.example/formatters/date /><input name='outputformat' desc='The optional format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T (long time pattern), and file (Windows file time), MM/dd/yy, etc.' default=' ' /><output desc='The date converted to UTC and formatted as specified.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			try
			{
				String inputFormat = null;
				String outputFormat = null;
				// Arguments are positional: index 0 is the output format and index 1 the input
				// format. With a null argument list, both stay null.
				if (args != null)
				{
					if (args.Length >= 1)
					{
						outputFormat = args[0];
					}
					if (args.Length > 1)
					{
						inputFormat = args[1];
					}
					// An empty output format falls back to the input format, so args {"",
					// "yyyyMMdd"} both parse and print with yyyyMMdd.
					if (StringUtil.IsNullOrEmpty(outputFormat))
					{
						outputFormat = inputFormat;
					}
				}

				return StringUtil.ToDateValue(value, DateValue.Now(), inputFormat).FormatInvariant(outputFormat, true);
			}
			catch (Exception error)
			{
				// Every failure is wrapped the same way, tagged with this formatter's name, so the
				// caller can tell which formatter failed.
				throw new MirorelException(StringUtil.GetFormatterName(this), StringUtil.GetErrorMessage(error));
			}
		}
    }
}
