/*
 * Returns the numeric code of the first character of a string, as decimal text.
 */
using System;

namespace App.Messaging
{
    internal class UnicodeFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='UNICODE(ncharacter_expression)' desc='Returns the integer value defined by the Unicode standard of the first character of the input expression.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='ncharacter_expression' desc='The Unicode character expression.' req=true/><output desc='The integer code as defined by the Unicode standard of the first character.' xs:type='int'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set one parameter.", Array.Empty<object>());
            }
            // Null and empty strings both give "0".
            if (string.IsNullOrEmpty(args[0]))
            {
                return string.Concat(0);
            }
            // A char is a UTF-16 code unit, so "A" gives 65. For a character outside the Basic
            // Multilingual Plane, this is only the high surrogate, not the full code point.
            return string.Concat((int)args[0][0]);
        }
    }
}
