/*
 * Rounds or truncates a number to a given count of decimal places and returns it as text.
 * Arguments are parsed through NumericHelpers, whose parse methods hand back their values in
 * single-element arrays. The count of decimals written in the input text drives two things: a
 * first normalizing round, and the shape of the output format.
 */
using System;

namespace App.Messaging
{
    internal class RoundFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='ROUND ( numeric_expression , integer_length [ ,function ] )' desc='Returns the numeric value rounded to the specified length or precision.'><ns prefix=SqlMath        name=http://www.vendor.example/formatters/string /><input name='numeric_expression' desc='The expression of a numeric data type.' required='true' /><input name='length' desc='The precision to round the numeric expression to.' required='true' /><input name='function' desc='The optional type of operation to perform. When the function parameter is omitted or has a value of 0 (default), numeric_expression is rounded. When a value other than 0 is specified, numeric_expression is truncated.' /><output desc='The absolute (positive) value of the specified numeric expression.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Takes two or three arguments: the number, the length, and an optional function flag.
            if (args.Length < 2)
            {
                throw ErrorMessages2.CreateException("ROUND", "You must set at least two parameters.", Array.Empty<object>());
            }
            if (args.Length > 3)
            {
                throw ErrorMessages2.CreateException("ROUND", "You can set at most three parameters.", Array.Empty<object>());
            }
            // Counts the characters after the first '.' in the raw text, so "12.340" gives 3 and
            // text with no point gives 0. This is done before parsing because the parsed double
            // does not keep trailing zeros.
            int pointIndex = args[0].IndexOf('.');
            int decimals = 0;
            if (pointIndex > -1)
            {
                decimals = args[0].Substring(pointIndex + 1).Length;
            }
            // Each parsed value lands in element 0 of its array. On a failed parse, the matching
            // Throw method is called with the function name and the raw text.
            double[] number = new double[1];
            if (!NumericHelpers.TryParseDouble(args[0], number))
            {
                NumericHelpers.ThrowCastToNumber("ROUND", args[0]);
            }
            int[] length = new int[1];
            if (!NumericHelpers.TryParseInt(args[1], length))
            {
                NumericHelpers.ThrowCastToInteger("ROUND", args[1]);
            }
            bool truncate = false;
            int[] function = new int[1];
            if (args.Length > 2)
            {
                if (!NumericHelpers.TryParseInt(args[2], function))
                {
                    NumericHelpers.ThrowCastToInteger("ROUND", args[2]);
                }
                // Any non-zero flag selects truncation; a flag of 0, or no flag at all, selects
                // rounding.
                if (function[0] != 0)
                {
                    truncate = true;
                }
            }
            // The number is first rounded to its own decimal count, and only then floored or
            // rounded to the requested length.
            double result = NumericHelpers.RoundToDigits(decimals, number[0]);
            if (truncate)
            {
                result = NumericHelpers.FloorToDigits(length[0], result);
            }
            else
            {
                result = NumericHelpers.RoundToDigits(length[0], result);
            }
            // A "#" format prints zero as an empty string, so a zero result uses "0" instead.
            string format = (result == 0.0) ? "0" : "#";
            if (decimals > 0)
            {
                // Only inputs written with a decimal point get a fractional part in the format.
                // The characters after the point come from ReplicateFunction, given "0" and the
                // decimal count.
                format = format + "." + new ReplicateFunction().Evaluate(new string[]
                {
                    "0",
                    string.Concat(decimals)
                });
            }
            return result.ToString(format);
        }
    }
}
