/*
 * Turns the attribute value into a single-line, TSV-escaped string by delegating to
 * StringUtil.TsvEscape.
 */
using System;

namespace App.Messaging
{
	/** Converts string value to TSV-safe string */
	internal class TsvEscapeFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | tsvescape()]' desc='Converts the attribute value to a TSV-escaped, single-line string.'><ns prefix=String         name=http://schemas.example/formatters/string /><output desc='A TSV-escaped version of the attribute value.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			// Arguments are ignored, so StringUtil.TsvEscape alone decides every escaping rule.
			return StringUtil.TsvEscape(value);
		}
    }
}
