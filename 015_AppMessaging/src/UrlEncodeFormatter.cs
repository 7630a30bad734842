using System;

namespace App.Messaging
{
	/** Converts the string value to a URL-encoded string */
	internal class UrlEncodeFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | urlencode()]' desc='Converts the attribute value to a URL encoded string.'><ns prefix=HTML             name=http://schemas.example/formatters/html /><output desc='The result of URL encoding.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			return StringUtil.UrlEncode(value);
		}
    }
}
