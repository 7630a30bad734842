/*
 * Wraps an attribute value in an HTML span whose style attribute is set to the first parameter.
 */
using System.Net;

namespace App.Messaging
{
    internal class StyleAttribute : FormatterBase, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='[rss:attr | " + StringUtil.GetName(this) + "(style)]' desc='Adds style to the string represented by the attribute value.'><ns prefix=HTML             name=http://www.vendor.example/formatters/html /><input  name='style' desc='The style to apply to the string represented by the attribute value.' required='true' /><output desc='The string after the style was added.' /></mirorel:info>";
        }

        public override string Format(string value, string[] args)
        {
            // At least one parameter is required; only the first is used.
            if (args.Length < 1)
            {
                throw new MirorelException(StringUtil.GetName(this), "You must set one parameter.");
            }
            // The style text is HTML-encoded, so a double quote in it becomes an entity and stays
            // inside the attribute's quotes. The value itself is inserted without encoding.
            return "<span style=\"" + WebUtility.HtmlEncode(args[0]) + "\">" + value + "</span>";
        }
    }
}
