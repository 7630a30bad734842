/*
 * Extracts the year from a date string by delegating to a shared YearFormatter with no options.
 */
using System;

namespace App.Messaging
{
    internal class YearFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='YEAR(date)' desc='Returns the integer that specifies the year of the specified date.'><ns prefix=SqlDate         name=http://www.vendor.example/formatters/string /><input name='date' desc='The datetime string.' req=true/><output desc='The integer that specifies the year of the specified date.' xs:type='int'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly one argument is accepted, and the error is reported under the name "YEAR".
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException("YEAR", "You must set one parameter.", Array.Empty<object>());
            }
            return yearFormatter.Format(args[0], new string[0]);
        }

        /// <summary>
        /// One static formatter instance is shared by every call.
        /// </summary>
        private static YearFormatter yearFormatter = new YearFormatter();
    }
}
