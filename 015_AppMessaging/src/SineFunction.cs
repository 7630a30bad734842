/*
 * Evaluates the sine of an angle given in radians and returns it as text.
 */
using System;

namespace App.Messaging
{
    internal class SineFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SIN ( float_expression )' desc='Returns the trigonometric sine of the angle in radians.'><ns prefix=SqlMath        name=http://www.vendor.example/formatters/string /><input name='float_expression' desc='The float expression specifying the angle in radians.' required='true' /><output desc='The trigonometric sine.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly one argument is accepted. Parsing follows the same single-element array
            // pattern as the other numeric functions, with errors reported under "SIN".
            if (args.Length != 1)
            {
                throw ErrorMessages2.CreateException("SIN", "You must set one parameter.", Array.Empty<object>());
            }
            double[] number = new double[1];
            if (!NumericHelpers.TryParseDouble(args[0], number))
            {
                NumericHelpers.ThrowCastToNumber("SIN", args[0]);
            }
            // string.Concat on a double uses its default ToString. The text therefore follows the
            // current culture and can use exponent notation for very small results, such as the
            // sine of pi.
            return string.Concat(Math.Sin(number[0]));
        }
    }
}
