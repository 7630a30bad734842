using System;

namespace App.Messaging
{
	/** Converts XML-encoded string value to decoded string */
	internal class XmlDecodeFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title = '[rss:attr | xmldecode()]' desc='Converts the attribute value to a XML decoded string.'><ns prefix=String         name=http://schemas.example/formatters/string /><output desc='The result of XML decoding.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			if (StringUtil.IsNullOrEmpty(value))
			{
				return "";
			}

			return StringUtil.XmlDecode(value);
		}
    }
}
