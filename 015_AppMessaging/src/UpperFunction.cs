/*
 * Upper-cases a string using the current culture's rules, passing null through.
 */
using System;

namespace App.Messaging
{
    internal class UpperFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='UPPER ( character_expression )' desc='Returns the character expression with lowercase character data converted to uppercase.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='character_expression' desc='The character expression.' required='true' /><output desc='The string in uppercase.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly one argument is accepted; the error is reported under the name "upper".
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException("upper", "You must set one parameter.", Array.Empty<object>());
            }
            if (args[0] == null)
            {
                return null;
            }
            // ToUpper with no culture argument uses the current culture, so the result can vary
            // with the process culture.
            return args[0].ToUpper();
        }
    }
}
