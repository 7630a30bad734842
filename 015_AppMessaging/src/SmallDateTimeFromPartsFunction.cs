/*
 * Builds a date-time value from five integer parts (year, month, day, hour, minute) and returns it
 * formatted as "yyyy-MM-dd HH:mm:ss". Each part is parsed on its own, so a bad argument produces
 * an error that names that part. The seconds are always set to 0.
 */
using System;

namespace App.Messaging
{
    internal class SmallDateTimeFromPartsFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='SMALLDATETIMEFROMPARTS(integer_year, integer_month, integer_day, integer_hour, integer_minute)' desc='Returns the datetime value for the specified date and time.'><ns prefix=SqlDate         name=http://www.vendor.example/formatters/string /><input name='year' desc='The integer expression specifying the year.' req='true'/><input name='month' desc='The integer expression specifying the month.' req='true'/><input name='day' desc='The integer expression specifying the day.' req='true'/><input name='hour' desc='The integer expression specifying the hour.' req='true'/><input name='minute' desc='The integer expression specifying the minute.' req='true'/><output desc='The datetime value for the specified date and time.' xs:type='datetime'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Exactly five arguments are required, in the order year, month, day, hour, minute.
            if (args.Length != 5)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "You must set five parameters.", Array.Empty<object>());
            }
            // int.Parse throws on null, non-numeric or out-of-range text. Each such failure is
            // replaced by an error naming the offending part, so the parser's own exception never
            // reaches the caller.
            int year;
            try
            {
                year = int.Parse(args[0]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Year is not a valid value.", Array.Empty<object>());
            }
            int month;
            try
            {
                month = int.Parse(args[1]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Month is not a valid value.", Array.Empty<object>());
            }
            int day;
            try
            {
                day = int.Parse(args[2]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Day is not a valid value.", Array.Empty<object>());
            }
            int hour;
            try
            {
                hour = int.Parse(args[3]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Hour is not a valid value.", Array.Empty<object>());
            }
            int minute;
            try
            {
                minute = int.Parse(args[4]);
            }
            catch (Exception)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "Minutes is not a valid value.", Array.Empty<object>());
            }
            // The parts are not range-checked in this method; they go straight to DateValue, with
            // seconds fixed at 0.
            return new DateValue(year, month, day, hour, minute, 0).Format("yyyy-MM-dd HH:mm:ss");
        }
    }
}
