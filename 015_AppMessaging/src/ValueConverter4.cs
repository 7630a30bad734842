/*
 * Converts any object to a decimal, floating-point, integer, boolean, date or string value. Every
 * numeric and boolean method tests its input in the same order. Null returns the caller's default.
 * A string is handed to ValueConverter.ConvertValue with a type code. DateValue, DateTime and
 * TimeSpan are reduced to their ticks. Anything else goes to System.Convert. All string parsing
 * and formatting goes through GetConverter, so one injected ValueConverter controls the text
 * behaviour of every method.
 */
using System;

namespace App.Messaging
{
    class ValueConverter4
    {
        /// <summary>
        /// Set only by the constructor and never changed afterwards. It may be null, and
        /// GetConverter then falls back on each call.
        /// </summary>
        private ValueConverter converter;

        /// <summary>
        /// Passing null here makes every conversion use ValueConverter.Instance.
        /// </summary>
        public ValueConverter4() : this((ValueConverter)null)
        {
        }

        public ValueConverter4(ValueConverter valueConverter)
        {
            this.converter = valueConverter;
        }

        /// <summary>
        /// The default is returned only for null. An empty or unparsable string still goes to
        /// ConvertValue, and the default is not applied to it.
        /// </summary>
        public decimal ToDecimal(object value, decimal defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (decimal)GetConverter().ConvertValue(value.ToString(), 7, 0);
            }
            if (value is DateValue)
            {
                return Convert.ToDecimal(((DateValue)value).GetTicks());
            }
            if (value is DateTime)
            {
                return Convert.ToDecimal(((DateTime)value).Ticks);
            }
            // DateTime and TimeSpan become their 100-nanosecond tick counts. A TimeSpan of one
            // second gives 10000000, not 1.
            if (value is TimeSpan)
            {
                return Convert.ToDecimal(((TimeSpan)value).Ticks);
            }
            // Convert.ToDecimal(object) needs the value to implement IConvertible and throws
            // InvalidCastException otherwise. This fallback is reached by every type not handled
            // above.
            return Convert.ToDecimal(value);
        }

        public double ToDouble(object value, double defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (double)GetConverter().ConvertValue(value.ToString(), 8, 0);
            }
            if (value is DateValue)
            {
                return (double)((DateValue)value).GetTicks();
            }
            if (value is DateTime)
            {
                return Convert.ToDouble(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToDouble(((TimeSpan)value).Ticks);
            }
            return Convert.ToDouble(value);
        }

        public float ToSingle(object value, float defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (float)GetConverter().ConvertValue(value.ToString(), 15, 0);
            }
            if (value is DateValue)
            {
                return (float)((DateValue)value).GetTicks();
            }
            if (value is DateTime)
            {
                return Convert.ToSingle(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToSingle(((TimeSpan)value).Ticks);
            }
            return Convert.ToSingle(value);
        }

        public int ToInt32(object value, int defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (int)GetConverter().ConvertValue(value.ToString(), 11, 0);
            }
            if (value is DateValue)
            {
                return (int)((DateValue)value).GetTicks();
            }
            // Convert.ToInt32 throws OverflowException when the ticks exceed the int range. A
            // TimeSpan of one second (10000000 ticks) fits, but one of 1000 seconds (10000000000
            // ticks) does not, and almost any real DateTime is out of range.
            if (value is DateTime)
            {
                return Convert.ToInt32(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToInt32(((TimeSpan)value).Ticks);
            }
            return Convert.ToInt32(value);
        }

        public long ToInt64(object value, long defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (long)GetConverter().ConvertValue((string)value, 12, 0);
            }
            if (value is DateValue)
            {
                return (long)((DateValue)value).GetTicks();
            }
            if (value is DateTime)
            {
                return Convert.ToInt64(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToInt64(((TimeSpan)value).Ticks);
            }
            return Convert.ToInt64(value);
        }

        public short ToInt16(object value, short defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (short)GetConverter().ConvertValue((string)value, 10, 0);
            }
            if (value is DateValue)
            {
                return (short)((DateValue)value).GetTicks();
            }
            // Only very small tick counts fit in a short. DateTime.MinValue has 0 ticks and gives
            // 0, while a TimeSpan of one millisecond (10000 ticks) is already too large, so
            // Convert.ToInt16 throws OverflowException.
            if (value is DateTime)
            {
                return Convert.ToInt16(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToInt16(((TimeSpan)value).Ticks);
            }
            return Convert.ToInt16(value);
        }

        public byte ToByte(object value, byte defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (byte)GetConverter().ConvertValue(value.ToString(), 2, 0);
            }
            if (value is DateValue)
            {
                return (byte)((DateValue)value).GetTicks();
            }
            // Convert.ToByte throws OverflowException for ticks that are negative or above 255.
            // For a DateTime this means every value except ones within 255 ticks of
            // DateTime.MinValue.
            if (value is DateTime)
            {
                return Convert.ToByte(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToByte(((TimeSpan)value).Ticks);
            }
            return Convert.ToByte(value);
        }

        public sbyte ToSByte(object value, sbyte defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (sbyte)GetConverter().ConvertValue(value.ToString(), 14, 0);
            }
            if (value is DateValue)
            {
                return (sbyte)((DateValue)value).GetTicks();
            }
            if (value is DateTime)
            {
                return Convert.ToSByte(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToSByte(((TimeSpan)value).Ticks);
            }
            return Convert.ToSByte(value);
        }

        public bool ToBoolean(object value, bool defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                return (bool)GetConverter().ConvertValue(value.ToString(), 3, 0);
            }
            // Any non-zero tick count means true. This matches Convert.ToBoolean on DateTime and
            // TimeSpan ticks below, so all three time types convert the same way.
            if (value is DateValue)
            {
                if (((DateValue)value).GetTicks() != 0L)
                {
                    return true;
                }
                return false;
            }
            if (value is DateTime)
            {
                return Convert.ToBoolean(((DateTime)value).Ticks);
            }
            if (value is TimeSpan)
            {
                return Convert.ToBoolean(((TimeSpan)value).Ticks);
            }
            return Convert.ToBoolean(value);
        }

        public DateValue ToDateValue(object value, DateValue defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value is string)
            {
                // Goes through ToStringValue, so the string passes through FormatValue before
                // DateValue.Parse. The empty default there is never used because the value is
                // known to be non-null.
                return DateValue.Parse(ToStringValue(value, ""));
            }
            if (value is DateValue)
            {
                return (DateValue)value;
            }
            // Only these six numeric types are treated as tick counts; decimal, sbyte and unsigned
            // types fall through to the exception. Float and double pass through Convert.ToInt64,
            // which rounds to the nearest integer and sends halves to the even one: 2.5 becomes 2
            // ticks and 3.5 becomes 4.
            if (value is float || value is double || value is int || value is short || value is byte || value is long)
            {
                return new DateValue(ToInt64(value, 0L));
            }
            if (value is TimeSpan)
            {
                return new DateValue(((TimeSpan)value).Ticks);
            }
            if (value is DateTime)
            {
                return new DateValue((DateTime)value);
            }
            // The message names the runtime type of the value that could not be converted.
            throw ErrorMessages.CreateException("Function", ErrorMessages.Format("It doesn't support to convert the '{0}' to '{1}'.", value.GetType().ToString(), "Date"));
        }

        public string ToStringValue(object value, string defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            // Every non-null value goes through FormatValue, strings included, so even string
            // input may come back reformatted.
            return GetConverter().FormatValue(value);
        }

        /// <summary>
        /// Re-evaluated on each call and never stored in the field, so a null converter always
        /// means the current ValueConverter.Instance.
        /// </summary>
        private ValueConverter GetConverter()
        {
            if (converter != null)
            {
                return converter;
            }
            return ValueConverter.Instance;
        }
    }
}
