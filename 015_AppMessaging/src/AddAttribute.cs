/*
 * Adds a number to a numeric attribute value and returns the sum as text. When no parameter is
 * given, 1 is added.
 */
using System;

namespace App.Messaging
{
    internal class AddAttribute : FormatterBase, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='[rss:attr | " + StringUtil.GetName(this) + "([value])]' desc='Returns the sum of the numeric attribute value and the value specified by the parameter.'><ns prefix=Math             name=http://www.vendor.example/formatters/math /><input name='value' desc='The optional numeric value to add to the specified attribute value. Default is 1.' default='1'/><output desc='Result of adding the specified parameter value to the attribute value.'/></mirorel:info>";
        }

        public override string Format(string value, string[] args)
        {
            // An unparseable attribute value counts as 0.0.
            double number = StringUtil.ParseDouble(value, 0.0);
            double increment = 1.0;
            // A null or empty parameter list keeps the increment of 1, and an unparseable first
            // parameter also falls back to 1. Example: value "5" with parameter "2.5" gives 7.5
            // before FormatDouble; with no parameter it gives 6.
            if (args != null && args.Length != 0)
            {
                increment = StringUtil.ParseDouble(args[0], 1.0);
            }
            return StringUtil.FormatDouble(number + increment);
        }
    }
}
