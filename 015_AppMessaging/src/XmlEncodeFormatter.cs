/*
 * XML-encodes the attribute value with StringUtil.XmlEncode and can optionally leave surrounding
 * whitespace unescaped.
 */
using System;

namespace App.Messaging
{
	/** Converts string value to an XML-encoded string */
	internal class XmlEncodeFormatter : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | xmlencode([encodesurroundingwhitespace])]' desc='Converts the attribute value to a XML encoded string.'><input name='encodesurroundingwhitespace' desc='The optional boolean value that specifies whether to escape surrounding whitespace. Default is true.' values='true, false' def='true' /><ns prefix=String         name=http://schemas.example/formatters/string /><output desc='The result of XML encoding.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			// Null and empty values return an empty string straight away.
			if (StringUtil.IsNullOrEmpty(value))
			{
				return "";
			}

			// Escaping of surrounding whitespace is on when no argument is given. Otherwise
			// args[0] is parsed as a boolean, and it falls back to true when it cannot be read.
			return StringUtil.XmlEncode(value, args.Length == 0 || StringUtil.ToBool(args[0], true));
		}
    }
}
