/*
 * Returns part of a string, starting at a one-based position and running for a given number of
 * characters.
 */
using System;

namespace App.Messaging
{
    internal class SubstringFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SUBSTRING(expression,integer_start,integer_length)' desc='Returns the part of the string with the specified length; starts at the specified index.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='expression' desc='The character string.' req='true' /><input name='start' desc='The positive integer that specifies the start index of characters to return.' req='true'/><input name='length' desc='The positive integer that specifies how many characters will be returned.' req='true'/><output desc='The part of the string.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly three arguments are required, and a null array is rejected.
            if (args == null || args.Length != 3)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set three parameters.", Array.Empty<object>());
            }
            // A null string yields null.
            if (args[0] == null)
            {
                return null;
            }
            string value = args[0];
            // A start that fails to parse, or is below 1, is moved to the first character. A start
            // past the end yields the empty string before the length is even read.
            int start = -1;
            try
            {
                start = int.Parse(args[1]) - 1;
            }
            catch (Exception)
            {
            }
            if (start < 0)
            {
                start = 0;
            }
            if (start >= value.Length)
            {
                return "";
            }
            // A failed parse here keeps -1 and is treated as a negative length, which is an error.
            int length = -1;
            try
            {
                length = int.Parse(args[2]);
            }
            catch (Exception)
            {
            }
            if (length < 0)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must specify a positive number for the length.", Array.Empty<object>());
            }
            // The end is capped at the string's length. Example: "hello", 2, 3 gives start 1 and
            // end 4, so "ell"; with a length of 10 it gives "ello".
            return StringHelper.Substring(value, start, Math.Min(value.Length, start + length));
        }
    }
}
