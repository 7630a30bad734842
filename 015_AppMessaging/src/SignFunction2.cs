/*
 * Returns the sign of a number as the text "1", "0" or "-1".
 */
using System;

namespace App.Messaging
{
    internal class SignFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SIGN ( numeric_expression )' desc='Returns the positive sign (1), 0, or negative sign (-1) of the specified expression.'><ns prefix=SqlMath        name=http://www.vendor.example/formatters/string /><input name='numeric_expression' desc='The expression of an indeterminate data type except for the bit data type.' required='true' /><output desc='The positive sign (1) , 0, or negative sign (-1).' xs:type='int'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly one argument is accepted.
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException("SIGN", "You must set one parameter.", Array.Empty<object>());
            }
            // TryParseDouble writes its result into element 0 of the array. A failed parse goes to
            // ThrowCastToNumber with the function name and the raw text.
            double[] number = new double[1];
            if (!NumericHelpers.TryParseDouble(args[0], number))
            {
                NumericHelpers.ThrowCastToNumber("SIGN", args[0]);
            }
            // Zero is tested first. Because -0.0 compares equal to 0.0, both give "0".
            if (number[0] == 0.0)
            {
                return "0";
            }
            if (number[0] < 0.0)
            {
                return "-1";
            }
            // Any value that is neither zero nor negative is reported as positive.
            return "1";
        }
    }
}
