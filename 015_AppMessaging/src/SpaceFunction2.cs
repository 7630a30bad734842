/*
 * Produces a string of N spaces, where N is the single argument.
 */
using System;

namespace App.Messaging
{
    internal class SpaceFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SPACE(repeatcount)' desc='Returns the string that consists of repeated spaces.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='repeatcount' desc='The number of spaces.' required='true' /><output desc='The string of spaces.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set one parameter.", Array.Empty<object>());
            }
            // A null argument gives the empty string before any parsing.
            if (args[0] == null)
            {
                return "";
            }
            // A failed parse leaves the count at 0, so non-numeric text also yields an empty
            // string.
            int count = 0;
            try
            {
                count = int.Parse(args[0]);
            }
            catch (Exception)
            {
            }
            string spaces = "";
            // Zero or negative counts skip the loop and return "". Example: "3" appends three
            // spaces, giving "   ".
            while (count > 0)
            {
                spaces += " ";
                count--;
            }
            return spaces;
        }
    }
}
