/*
 * Exposes right-trimming as a one-argument SQL-style function by handing the string to a shared
 * TrimEndFormatter with no options.
 */
using System;

namespace App.Messaging
{
    internal class RightTrimFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='RTRIM(character_expression)' desc='Returns the character expression after it removes trailing blanks.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='character_expression' desc='The character expression.' req='true'/><output desc='The character expression with no trailing blanks.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly one argument is accepted; how a null string is handled is left to the
            // formatter.
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set one parameter.", Array.Empty<object>());
            }
            return trimEndFormatter.Format(args[0], new string[0]);
        }

        /// <summary>
        /// One static formatter instance serves every call on every instance of this class.
        /// </summary>
        private static TrimEndFormatter trimEndFormatter = new TrimEndFormatter();
    }
}
