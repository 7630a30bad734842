/*
 * Exposes trimming of both ends as a one-argument SQL-style function by handing the string to a
 * shared TrimFormatter with no options.
 */
using System;

namespace App.Messaging
{
    internal class TrimFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='TRIM(character_expression)' desc='Returns the character expression with leading and trailing blanks removed.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='character_expression' desc='The character expression.' req='true'/><output desc='The character expression with leading and trailing blanks removed.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly one argument is accepted; how a null string is handled is left to the
            // formatter.
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set one parameter.", Array.Empty<object>());
            }
            return trimFormatter.Format(args[0], new string[0]);
        }

        /// <summary>
        /// One static formatter instance serves every call on every instance of this class.
        /// </summary>
        private static TrimFormatter trimFormatter = new TrimFormatter();
    }
}
