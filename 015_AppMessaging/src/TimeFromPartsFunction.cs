/*
 * Builds a time-of-day string from an hour, minute, seconds, fraction and precision. Each argument
 * is parsed on its own with its own error message, then range-checked. The parts are then joined
 * as hour:minute:seconds, followed by a point and the fraction digits sized to the precision.
 */
using System;

namespace App.Messaging
{
    internal class TimeFromPartsFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='TIMEFROMPARTS(integer_hour, integer_minute, integer_seconds, integer_fractions, integer_precision)' desc='Returns the time value for the specified time and with the specified precision.'><ns prefix=SqlDate         name=http://www.vendor.example/formatters/string /><input name='hour' desc='The integer expression specifying the hour.' req='true'/><input name='minute' desc='The integer expression specifying the minute.' req='true'/><input name='seconds' desc='The integer expression specifying the seconds.' req='true'/><input name='fractions' desc='The integer expression specifying the fractions of the second.' req='true'/><input name='precision ' desc='The integer expression specifying the precision of the fraction.' req='true'/><output desc='The datetime value for the specified time and with the specified precision.' xs:type='datetime'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly five arguments are required, in the order hour, minute, seconds, fraction,
            // precision.
            if (args.Length != 5)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set five parameters.", Array.Empty<object>());
            }
            // Parse failures (null, non-numeric or out-of-range text) are reported through
            // ErrorMessages2 with a message naming the part. The range checks further down throw
            // MirorelException directly.
            int hour;
            try
            {
                hour = int.Parse(args[0]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Hour is not a valid value.", Array.Empty<object>());
            }
            int minute;
            try
            {
                minute = int.Parse(args[1]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Minutes is not a valid value.", Array.Empty<object>());
            }
            int seconds;
            try
            {
                seconds = int.Parse(args[2]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Seconds is not a valid value.", Array.Empty<object>());
            }
            int fraction;
            try
            {
                fraction = int.Parse(args[3]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Fraction is not valid.", Array.Empty<object>());
            }
            int precision;
            try
            {
                precision = int.Parse(args[4]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Precision parameter is not valid.", Array.Empty<object>());
            }
            // The hour must be 0-23, the minute and seconds 0-59, and the precision 0-7. The
            // fraction itself is not range-checked.
            if (hour < 0 || hour > 23)
            {
                throw new MirorelException(StringUtil.GetName(this), "Value of hour does not fall into the valid range.");
            }
            if (minute < 0 || minute > 59)
            {
                throw new MirorelException(StringUtil.GetName(this), "Value of minute does not fall into the valid range.");
            }
            if (seconds < 0 || seconds > 59)
            {
                throw new MirorelException(StringUtil.GetName(this), "Value of seconds does not fall into the valid range.");
            }
            if (precision < 0 || precision > 7)
            {
                throw new MirorelException(StringUtil.GetName(this), "Value of precision does not fall into the valid range.");
            }
            // The parts are joined without zero padding, so 9, 5, 3 gives "9:5:3".
            string time = string.Concat(new object[]
            {
                hour,
                ":",
                minute,
                ":",
                seconds
            });
            // The fraction is fitted to the precision as digits. Shorter text is padded with zeros
            // on the right, so fraction 5 with precision 3 gives "500". A precision of 0 drops the
            // fraction. Otherwise the text is cut to its first digits, so 12345 with precision 2
            // gives "12".
            string fractionText = string.Concat(fraction);
            if (precision > fractionText.Length)
            {
                for (int missing = precision - fractionText.Length; missing > 0; missing--)
                {
                    fractionText += "0";
                }
            }
            else if (precision <= 0)
            {
                fractionText = "";
            }
            else
            {
                fractionText = StringHelper.Substring(fractionText, 0, precision);
            }
            // A point is appended only when fraction digits remain, so precision 0 gives just
            // "9:5:3".
            if (fractionText.Length > 0)
            {
                time = time + "." + fractionText;
            }
            return time;
        }
    }
}
