/*
 * Computes a boolean AND of the attribute value and one parameter, returning the text "true" or
 * "false".
 */
using System;

namespace App.Messaging
{
    internal class AndAttribute : FormatterBase, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='[rss:attr | and(value)]' desc='Returns the AND of two values.  The values provided on each side must be 1/0, yes/no or true/false.'><ns prefix=Math             name=http://www.vendor.example/formatters/math /><input name='value' desc='The boolean value to compare by.' required='true' /><output desc='The binary AND of the two inputs.'/></mirorel:info>";
        }

        public override string Format(string value, string[] args)
        {
            // Only the first parameter is read; any further ones are ignored.
            if (args.Length < 1)
            {
                throw new MirorelException(StringUtil.GetName(this), "You must provide one parameter.");
            }
            // The attribute is checked first, so when it is false the parameter is never parsed.
            // Text that ParseBoolean does not accept either maps to its default false or, if it
            // throws, is caught here; both cases count as false.
            try
            {
                if (!StringUtil.ParseBoolean(value, false))
                {
                    return "false";
                }
            }
            catch (Exception)
            {
                return "false";
            }
            try
            {
                if (!StringUtil.ParseBoolean(args[0], false))
                {
                    return "false";
                }
            }
            catch (Exception)
            {
                return "false";
            }
            // Reached only when both sides parsed as true.
            return "true";
        }
    }
}
