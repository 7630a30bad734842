/*
 * Returns the trailing part of a string: its last N characters, where N is the second argument, or
 * the whole string when N is larger than its length.
 */
using System;

namespace App.Messaging
{
    internal class LeftFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='RIGHT ( character_expression , integer_expression )' desc='Returns the right part of the string with the specified number of characters.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='character_expression' desc='The character expression.' required='true' /><input name='integer_expression' desc='The positive integer that specifies how many characters of the character expression will be returned.' required='true' /><output desc='The substring.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly two arguments are required; the error is reported under the name "right".
            if (args.Length != 2)
            {
                throw ErrorMessages2.CreateException("right", "You must set two parameters.", Array.Empty<object>());
            }
            // A null string yields null before the count is parsed.
            if (args[0] == null)
            {
                return null;
            }
            string value = args[0];
            // The -1 sentinel survives a failed parse, so a non-numeric count falls into the same
            // negative-count error as a real negative number.
            int count = -1;
            try
            {
                count = int.Parse(args[1]);
            }
            catch (Exception)
            {
            }
            if (count < 0)
            {
                throw ErrorMessages2.CreateException("right", "You must provide a positive number for the characters to count.", Array.Empty<object>());
            }
            // The call passes start value.Length - count and end value.Length, with Math.Max
            // keeping the start at 0 when the count is too large. Example: "hello" with count 2
            // uses 3..5 and gives "lo"; count 9 gives all of "hello".
            return StringHelper.Substring(value, Math.Max(0, value.Length - count), value.Length);
        }
    }
}
