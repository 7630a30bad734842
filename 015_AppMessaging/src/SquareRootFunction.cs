/*
 * Takes the square root of a number and returns the result as text.
 */
using System;

namespace App.Messaging
{
    internal class SquareRootFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SQRT ( float_expression )' desc='Returns the square root of the specified float value.'><ns prefix=SqlMath        name=http://www.vendor.example/formatters/string /><input name='float_expression' desc='The expression of type float.' required='true' /><output desc='The square root of the specified float expression.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // At least one argument is required; extra ones are ignored.
            if (args.Length < 1)
            {
                throw ErrorMessages2.CreateException("SQRT", "You must set one parameter.", Array.Empty<object>());
            }
            // The parsed value lands in element 0. A failed parse goes to ThrowCastToNumber under
            // the name "SQRT".
            double[] number = new double[1];
            if (!NumericHelpers.TryParseDouble(args[0], number))
            {
                NumericHelpers.ThrowCastToNumber("SQRT", args[0]);
            }
            // Math.Sqrt of a negative number returns NaN and does not throw, so a negative input
            // comes back as the text of NaN.
            return string.Concat(Math.Sqrt(number[0]));
        }
    }
}
