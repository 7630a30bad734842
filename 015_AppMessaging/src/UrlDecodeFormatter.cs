using System;

namespace App.Messaging
{
	/** Converts the string value to a URL-decoded string */
	internal class UrlDecodeFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | urldecode()]' desc='Converts the attribute value to a URL decoded string.'><ns prefix=HTML             name=http://schemas.example/formatters/html /><output desc='The result of URL decoding.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			return StringUtil.UrlDecode(value);
		}
    }
}
