/*
 * Formats the absolute value of a numeric attribute: the text is parsed as a double, its sign is
 * dropped, and the result is turned back into text.
 */
using System;

namespace App.Messaging
{
    internal class AbsoluteValueAttribute : FormatterBase, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='[rss:attr | " + StringUtil.GetName(this) + "()]' desc='Returns the absolute value of the numeric attribute value.'><ns prefix=Math             name=http://www.vendor.example/formatters/math /><output desc='The absolute value of the specified attribute value.'/></mirorel:info>";
        }

        /// <summary>
        /// Text that does not parse falls back to 0.0, so it yields the formatted zero and not an
        /// error.
        /// </summary>
        public override string Format(string value, string[] args)
        {
            return StringUtil.FormatDouble(Math.Abs(StringUtil.ParseDouble(value, 0.0)));
        }
    }
}
