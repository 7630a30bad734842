/*
 * Implements TRUNC. It truncates a number toward zero, keeping a given count of decimal places, or
 * zeroing whole-number digits when that count is negative. The value is first turned into a
 * decimal according to its runtime type. It is then split into integer and fractional parts, and
 * each is cut separately.
 */
using System;

namespace App.Messaging
{
   internal class TruncFunction : SqlFunctionBase
    {

        public TruncFunction() : base("TRUNC", 7, 1, 2)
        {
        }


        public override object Evaluate(object[] args)
        {
            CheckArgumentCount(args);
            // A null first argument is an error rather than a null result.
            if (IsNullValue(args[0]))
            {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The parameter is not a numeric."));
            }
            // Digits stays 0 when the optional second argument is absent.
            int digits = 0;
            if (args.Length > 1)
            {
                digits = SqlFunctionBase.Converter.ToInt32(args[1], 0);
            }
            decimal number;
            if (args[0] is decimal decimalValue)
            {
                number = decimalValue;
            }
            else if (args[0] is string text)
            {
                // When parsing fails, TryParse sets number to 0, so a non-numeric string returns
                // 0.
                decimal.TryParse(text, out number);
            }
            else if (args[0] is double doubleValue)
            {
                number = new decimal(doubleValue);
            }
            else if (args[0] is float floatValue)
            {
                number = new decimal((double)floatValue);
            }
            else if (args[0] is long longValue)
            {
                number = new decimal((double)longValue);
            }
            else if (args[0] is int intValue)
            {
                number = new decimal((double)intValue);
            }
            else if (args[0] is short shortValue)
            {
                number = new decimal((double)shortValue);
            }
            else
            {
                // Any type not listed above, such as byte or a date, is rejected here.
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid date-part string."));
            }
            if (number == decimal.Zero)
            {
                return number;
            }
            if (digits == 0)
            {
                return decimal.Truncate(number);
            }
            decimal integerPart = decimal.Truncate(number);
            decimal fractionPart = number - integerPart;
            int factor;
            // E.g. 3.14159 with digits 2: 0.14159 × 100 = 14.159, truncated to 14, divided by 100
            // gives 0.14, so the result is 3.14. Truncate works toward zero, so -3.14159 gives
            // -3.14.
            if (digits > 0)
            {
                factor = (int)System.Math.Pow(10.0, (double)digits);
                fractionPart = decimal.Truncate(fractionPart * factor) / factor;
            }
            else if (digits < 0)
            {
                fractionPart = default(decimal);
                factor = (int)System.Math.Pow(10.0, (double)(-digits));
                integerPart = decimal.Truncate(integerPart / factor) * factor;
            }
            return integerPart + fractionPart;
        }

    }
}
