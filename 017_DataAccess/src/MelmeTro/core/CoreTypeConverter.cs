using System;
using System.Globalization;

namespace MelmeTro.core
{
	/// <summary>
	/// Turns the text of a value into the value of a data type code and back, in a culture and with
	/// "@!" date formats (see MIRORELDateTime.ToString). Type codes: 1 binary, 2 byte, 3 bool, 5 date,
	/// 6 datetime, 7 decimal, 8 double, 9 uuid, 10 short, 11 int, 12 long, 15 float, 16 string, 17
	/// time. Dates are written in UTC while the converter reports GMT time.
	/// </summary>
	public class CoreTypeConverter
	{
		public static CoreTypeConverter Default = new CoreTypeConverter(CultureInfo.InvariantCulture);

		private CultureInfo culture;
		private bool reportsGMTTime = true;
		private string datetimeFormat = "@!Y-@!n-@!d @!H:@!i:@!s";
		private string dateFormat;
		private string timeFormat = "@!H:@!i:@!s";

		public CoreTypeConverter(CultureInfo culture)
		{
			this.culture = culture;
		}

		/// <summary>
		/// The client's culture: the named one, or the current culture when none is named.
		/// </summary>
		public static CultureInfo BuildClientCultureInfo(string name)
		{
			return Utilities.IsNullOrEmpty(name) ? CultureInfo.CurrentCulture : new CultureInfo(name);
		}

		/// <summary>
		/// The server's culture: the named one, or the invariant culture when none is named.
		/// </summary>
		public static CultureInfo BuildServerCultureInfo(string name)
		{
			return Utilities.IsNullOrEmpty(name) ? CultureInfo.InvariantCulture : new CultureInfo(name);
		}

		public CoreTypeConverter Clone()
		{
			return (CoreTypeConverter)MemberwiseClone();
		}

		public void SetCulture(CultureInfo culture)
		{
			this.culture = culture;
		}

		public void SetReportsGMTTime(bool value)
		{
			reportsGMTTime = value;
		}

		public void SetDatetimeStringFormat(string format)
		{
			datetimeFormat = format;
		}

		public void SetDateStringFormat(string format)
		{
			dateFormat = format;
		}

		public void SetTimeStringFormat(string format)
		{
			timeFormat = format;
		}

		/// <summary>
		/// The value of the text for the data type; null or empty text gives null. The third
		/// argument (the server type or the scale, by caller) does not change the result.
		/// </summary>
		public object ConvertToObject(string value, int dataType, int extra)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			switch (dataType)
			{
				case 1:
					return Convert.FromBase64String(value);
				case 2:
					return byte.Parse(value, culture);
				case 3:
					return Utilities.GetValueAsBool(value, false);
				case 5:
				case 6:
				case 17:
					return MIRORELDateTime.Parse(value, reportsGMTTime, culture);
				case 7:
					return decimal.Parse(value, NumberStyles.Any, culture);
				case 8:
					return double.Parse(value, NumberStyles.Any, culture);
				case 9:
					return new Guid(value);
				case 10:
					return short.Parse(value, culture);
				case 11:
					return int.Parse(value, culture);
				case 12:
					return long.Parse(value, culture);
				case 15:
					return float.Parse(value, NumberStyles.Any, culture);
				default:
					return value;
			}
		}

		/// <summary>
		/// The text of the value: dates in the datetime format (the date format for a value at
		/// midnight, when one is set), time spans in the time format, binary as base64, numbers in
		/// the culture.
		/// </summary>
		public string ConvertToString(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is DateTime)
			{
				value = new MIRORELDateTime((DateTime)value);
			}
			if (value is MIRORELDateTime)
			{
				MIRORELDateTime date = (MIRORELDateTime)value;
				bool dateOnly = dateFormat != null && date.GetDateTime().TimeOfDay == TimeSpan.Zero;
				return date.ToString(dateOnly ? dateFormat : datetimeFormat, reportsGMTTime && !dateOnly);
			}
			if (value is TimeSpan)
			{
				return new MIRORELDateTime(DateTime.MinValue + (TimeSpan)value).ToString(timeFormat, false);
			}
			if (value is byte[])
			{
				return Convert.ToBase64String((byte[])value);
			}
			if (value is bool)
			{
				return (bool)value ? "true" : "false";
			}
			IFormattable formattable = value as IFormattable;
			return formattable != null ? formattable.ToString(null, culture) : value.ToString();
		}

		/// <summary>
		/// A date in the given format; other values as ConvertToString(value).
		/// </summary>
		public string ConvertToString(object value, string format)
		{
			if (value is DateTime)
			{
				value = new MIRORELDateTime((DateTime)value);
			}
			MIRORELDateTime date = value as MIRORELDateTime;
			return date != null ? date.ToString(format, reportsGMTTime) : ConvertToString(value);
		}

		/// <summary>
		/// A type key of the string decoders (declared empty).
		/// </summary>
		internal class ConverterType
		{
		}
	}
}
