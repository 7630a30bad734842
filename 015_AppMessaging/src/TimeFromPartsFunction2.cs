/*
 * Evaluates the TIMEFROMPARTS SQL function. Evaluate checks the argument count and converts all
 * five arguments to integers through the shared SqlFunctionBase.Converter. It then checks the
 * ranges of hour, minute, second and precision and joins the parts into a time written as text.
 * The result is a string, not a time value, and its hour, minute and second parts have no leading
 * zeros.
 */
using System;

namespace App.Messaging
{
    internal class TimeFromPartsFunction2 : SqlFunctionBase {
        public TimeFromPartsFunction2() : base("TIMEFROMPARTS", 16, 5, 5) {
        }
        /// <summary>
        /// Builds a time string such as "9:5:3.005" from hour, minute, second, fraction and
        /// precision.
        /// </summary>
        public override object Evaluate(object[] args) {
            // This runs before any element of args is read, and the five index lookups below rely
            // on it.
            CheckArgumentCount(args);
            int hour;
            // Each conversion has its own try block so that the error names the part that failed.
            // The converter's own exception is replaced rather than passed on.
            try {
                hour = SqlFunctionBase.Converter.ToInt32(args[0], 0);
            } catch (Exception) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Hour is not a valid value."));
            }
            int minute;
            try {
                minute = SqlFunctionBase.Converter.ToInt32(args[1], 0);
            } catch (Exception) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Minutes is not a valid value."));
            }
            int second;
            try {
                second = SqlFunctionBase.Converter.ToInt32(args[2], 0);
            } catch (Exception) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Seconds is not a valid value."));
            }
            int fraction;
            try {
                fraction = SqlFunctionBase.Converter.ToInt32(args[3], 0);
            } catch (Exception) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Fraction is not valid."));
            }
            int precision;
            try {
                precision = SqlFunctionBase.Converter.ToInt32(args[4], 0);
            } catch (Exception) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Precision parameter is not valid."));
            }
            // Range checks start only after all five conversions succeed. An hour of 25 together
            // with a precision that cannot be converted therefore reports the precision error.
            // Fraction gets no range check here; precision shapes its digits below.
            if (hour < 0 || hour > 23) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Value of hour does not fall into the valid range."));
            }
            if (minute < 0 || minute > 59) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Value of minute does not fall into the valid range."));
            }
            if (second < 0 || second > 59) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Value of seconds does not fall into the valid range."));
            }
            if (precision < 0 || precision > 7) {
                throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Value of precision does not fall into the valid range."));
            }
            string time = "" + hour + ":" + minute + ":" + second;
            string fractionText = "" + fraction;
            // Fraction 5 with precision 3 is padded to "005". Fraction 12345 with precision 2 is
            // cut to "12". Precision 0 drops the fraction and the dot.
            if (precision > fractionText.Length) {
                for (int count = precision - fractionText.Length; count > 0; count--) {
                    fractionText = "0" + fractionText;
                }
            } else if (precision <= 0) {
                fractionText = "";
            } else {
                // This branch is reached when precision is between 1 and the number of digits.
                // Fraction 123 with precision 3 keeps all of "123".
                fractionText = StringHelper.Substring(fractionText, 0, precision);
            }
            // The text is empty only after precision 0, and then no dot is added. For example,
            // hour 9, minute 5, second 3, fraction 7 and precision 0 give "9:5:3".
            if (fractionText.Length > 0) {
                time = time + "." + fractionText;
            }
            return time;
        }
    }
}
