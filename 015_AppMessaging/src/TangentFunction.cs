/*
 * Returns the tangent of an angle given in radians, as text.
 */
using System;

namespace App.Messaging
{
    internal class TangentFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='TAN ( float_expression )' desc='Returns the tangent of the input expression.'><ns prefix=SqlMath        name=http://www.vendor.example/formatters/string /><input name='float_expression' desc='The expression of type float.' required='true' /><output desc='The tangent of the input expression.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // At least one argument is required; extra ones are ignored.
            if (args.Length < 1)
            {
                throw ErrorMessages2.CreateException("TAN", "You must set one parameter.", Array.Empty<object>());
            }
            // The parsed value lands in element 0. A failed parse goes to ThrowCastToNumber under
            // the name "TAN".
            double[] number = new double[1];
            if (!NumericHelpers.TryParseDouble(args[0], number))
            {
                NumericHelpers.ThrowCastToNumber("TAN", args[0]);
            }
            // Math.Tan does not throw near odd multiples of pi/2; it returns very large values
            // there instead.
            return string.Concat(Math.Tan(number[0]));
        }
    }
}
