/*
 * Replaces a run of characters in a string with another string, in the style of SQL STUFF. The
 * four arguments are the source, a one-based start, a count to delete and the replacement.
 * Evaluate converts start to zero-based and returns null for out-of-range input. Otherwise it
 * joins the kept prefix, the replacement and the kept tail.
 */
using System;

namespace App.Messaging
{
    internal class StuffFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='STUFF(character_expression , integer_start , integer_length , replaceWith_expression)' desc='Inserts a string into another string. It deletes the specified length of characters in the first string at the start position and then inserts the second string into the first string at the start position.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='character_expression' desc='The string expression.' req='true' /><input name='start' desc='The integer value that specifies the location to start deletion and insertion. If start or length is negative, null is returned. If start is longer than the string to be modified, character_expression, null is returned.' req='true' /><input name='length' desc='The integer that specifies the number of characters to delete. If length is longer than character_expression, deletion occurs up to the last character in replaceWith_expression.' req='true' /><input name='replaceWith_expression' desc='The expression of character data that will replace length characters of character_expression beginning at the start value.' req='true' /><output desc='The new string.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            if (args == null || args.Length != 4)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set four parameters.", Array.Empty<object>());
            }
            // A null source returns null before start and length are parsed, so bad numbers are
            // not reported in that case.
            if (args[0] == null)
            {
                return null;
            }
            string value = args[0];
            string replacement = args[3];
            int start;
            try
            {
                // Start is converted from one-based to zero-based here. A null or non-integer
                // value ends up in the catch.
                start = int.Parse(args[1]) - 1;
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must specify an integer for the start position.", Array.Empty<object>());
            }
            int length;
            try
            {
                length = int.Parse(args[2]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must specify an integer for the length.", Array.Empty<object>());
            }
            // Null is returned when start is below 1 or past the last character, or when length is
            // negative.
            if (start < 0 || start >= value.Length || length < 0)
            {
                return null;
            }
            // Math.Min keeps the tail offset within the string, so a length past the end passes
            // value.Length. For "abcdef" with start 2 and length 3, the prefix spans offsets 0 to
            // 1 and the tail starts at 4. A null replacement adds nothing, because string
            // concatenation treats null as empty.
            return StringHelper.Substring(value, 0, start) + replacement + StringHelper.Substring(value, Math.Min(value.Length, start + length));
        }
    }
}
