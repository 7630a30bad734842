/*
 * Squares a number and returns the result as text.
 */
using System;

namespace App.Messaging
{
    internal class SquareFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SQUARE ( float_expression )' desc='Returns the square of the specified float value.'><ns prefix=SqlMath        name=http://www.vendor.example/formatters/string /><input name='float_expression' desc='The expression of type float.' required='true' /><output desc='The square of the specified float value.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // At least one argument is required; only the first is read.
            if (args.Length < 1)
            {
                throw ErrorMessages2.CreateException("SQUARE", "You must set one parameter.", Array.Empty<object>());
            }
            // The parsed value lands in element 0. A failed parse goes to ThrowCastToNumber under
            // the name "SQUARE".
            double[] number = new double[1];
            if (!NumericHelpers.TryParseDouble(args[0], number))
            {
                NumericHelpers.ThrowCastToNumber("SQUARE", args[0]);
            }
            // Double arithmetic does not throw on overflow, so a large enough input squares to
            // infinity, and that value is turned into text.
            return string.Concat(number[0] * number[0]);
        }
    }
}
