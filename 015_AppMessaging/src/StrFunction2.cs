/*
 * Formats a number as text of a given total length in the style of SQL STR, with an optional
 * length (default 10) and an optional count of decimal places. Evaluate checks the arguments and
 * reserves one place for a minus sign. It then writes the integer part and adds a fraction only if
 * room remains. ToLong, ToText and RoundTo handle truncation, formatting and away-from-zero
 * rounding.
 */
using System;

namespace App.Messaging
{
    internal class StrFunction2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='STR ( float_expression [ , integer_length [ , integer_decimal ] ] )' desc='Returns the character data converted from the numeric data. For example, STR(123.45, 6, 1) returns 123.5.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='float_expression' desc='The float expression.' req='true' /><input name='length' desc='The optional total length to return. This includes decimal point, sign, digits, and spaces. The default is 10.'/><input name='decimal' desc='The optional number of places to the right of the decimal point. The decimal must be less than or equal to 16.'/><output desc='The string.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            double number = 0.0;
            if (args.Length < 1)
            {
                throw ErrorMessages2.CreateException("STR", "You must set one parameter.", Array.Empty<object>());
            }
            if (args.Length > 3)
            {
                throw ErrorMessages2.CreateException("STR", "You can set at most three parameters.", Array.Empty<object>());
            }
            try
            {
                // The number is parsed with the current culture's number format, and any parse
                // failure becomes this function's own error.
                number = double.Parse(args[0]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException("STR", "You must provide a number to convert.", Array.Empty<object>());
            }
            int length = 10;
            if (args.Length > 1)
            {
                // Starting at -1 makes an unparsable length fail the same way as a negative one.
                length = -1;
                try
                {
                    length = int.Parse(args[1]);
                }
                catch (Exception)
                {
                }
                if (length < 0)
                {
                    throw ErrorMessages2.CreateException("STR", "You must specify a positive number for the length.", Array.Empty<object>());
                }
            }
            if (length == 0)
            {
                // A zero length returns null, not an empty string.
                return null;
            }
            // -1 means no decimals were given. An unparsable value also stays -1 and is rejected
            // below, while values above 16 are clamped to 16.
            int decimals = -1;
            if (args.Length > 2)
            {
                try
                {
                    decimals = int.Parse(args[2]);
                }
                catch (Exception)
                {
                }
                if (decimals < 0)
                {
                    throw ErrorMessages2.CreateException("STR", "You must provide a positive number for the decimal parameter.", Array.Empty<object>());
                }
                if (decimals > 16)
                {
                    decimals = 16;
                }
            }
            string sign = "";
            if (number < 0.0)
            {
                sign = "-";
                number = Math.Abs(number);
                length--;
            }
            // Without decimals the integer part is rounded away from zero, so 2.5 gives "3". With
            // decimals it is floored, because the fraction is rounded later.
            long integerPart = ToLong(decimals > 0 ? Math.Floor(number) : Math.Round(number, MidpointRounding.AwayFromZero));
            string digits = "";
            // If the integer digits do not fit, the result is that many asterisks instead:
            // STR(12345, 3) gives "***".
            if (ToText(integerPart).Length > length)
            {
                while (length-- > 0)
                {
                    digits += "*";
                }
                return digits;
            }
            digits = ToText(integerPart);
            length -= digits.Length;
            if (decimals <= 0)
            {
                return sign + digits;
            }
            // With fewer than two places left there is no room for a point and a digit, so only
            // the floored integer is returned: STR(123.45, 4, 1) gives "123".
            if (length <= 1)
            {
                return sign + digits;
            }
            length--;
            int places = Math.Min(length, decimals);
            double rounded = RoundTo(places, number);
            digits = ToText(ToLong(Math.Floor(rounded))) + ".";
            double fraction = rounded % 1.0;
            // Adding 1.0 before scaling keeps the fraction's leading zeros, and Substring(1) then
            // drops the added digit. For STR(123.45, 6, 1): places is 1, rounded is 123.5, and
            // (0.5+1)*10 = 15, which gives "123.5".
            return sign + digits + ToText(ToLong(Math.Round((fraction + 1.0) * Math.Pow(10.0, places)))).Substring(1);
        }

        /// <summary>
        /// The cast truncates toward zero.
        /// </summary>
        private static long ToLong(double value)
        {
            return (long)value;
        }

        private static string ToText(long value)
        {
            return string.Concat(value);
        }

        private static double RoundTo(int digits, double value)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }
    }
}
