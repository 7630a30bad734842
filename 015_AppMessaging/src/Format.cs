/*
 * FORMAT renders a value with a format string. Two arguments are the value and the output format.
 * Three arguments add, in the middle, an input pattern, held in precision, for parsing string
 * values. Strings are tried as dates first and DateValue formats directly. Other values, or
 * strings that fail date parsing, are formatted as a decimal when their text parses with the
 * invariant culture, and are returned unchanged otherwise.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class Format : SqlFunctionBase
	{
		public Format() : base("FORMAT", 16, 2, 3)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			object v = arguments[0];
			if (IsNullValue(v)) return null;
			string format = null;
			string precision = null;
			if (arguments.Length > 2)
			{
				precision = Converter.ToStringValue(arguments[1], null);
				format = Converter.ToStringValue(arguments[2], null);
			}
			else
			{
				format = Converter.ToStringValue(arguments[1], null);
			}

			if (v is string)
			{
				try
				{
					DateValue dt;
					if (precision != null)
					{
						dt = DateValue.ParseExact((string)v, precision);
					}
					else
					{
						dt = DateValue.Parse((string)v);
					}
					return dt.Format(format);
				}
				catch(Exception e)
				{}
			}
			else if (v is DateValue)
			{
				return ((DateValue)v).Format(format);
			}

			decimal vd;

			// NumberStyles.Any accepts thousands separators, so "1,234.5" parses to 1234.5.
			// ToString(format) then uses the current culture.
			if (decimal.TryParse(v.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out vd))
			{
				return vd.ToString(format);
			}
			else
			{
				return v;
			}
		}
	}
}
