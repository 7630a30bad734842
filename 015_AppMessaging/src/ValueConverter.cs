/*
 * Turns strings read through a data connection into typed values (integers, decimals, floating
 * point, booleans, dates, times of day, durations, binary data and CLR types) and formats values
 * back into strings. A prototype instance is built in the static constructor. The factory methods
 * clone it and apply settings from connection properties and DataAccessRegistry configuration
 * through the setters. ConvertValueWith picks a parser by an integer type code and wraps failures
 * in MirorelException, or returns null when invalid types are to be replaced. All instances share
 * one static DateValue parser under a lock. Times of day are parsed by hand, with ISO 8601
 * durations as the fallback.
 */
using System;
using System.Text;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary> Converts strings into various objects based on configuration and connection string settings. </summary>
	internal class ValueConverter {
		/// <summary>
		/// Floor lets ParseInt floor fractional numbers and makes date-only parsing drop the time
		/// part. Strict stops short date-only strings from being forced to GMT in ParseDateCore.
		/// Lenient and Nearest have no branch of their own in this class.
		/// </summary>
		public enum ConversionMode : int {
			Lenient = 0,
			Strict = 1,
			Floor = 2,
			Nearest = 3
		}
		
		/// <summary>
		/// Prototype for CreateFromConnection and CreateForSource, which clone it. Changing its
		/// settings changes every converter those factories build afterwards.
		/// </summary>
		public static ValueConverter Instance;
		bool reportsGmt;
		bool convertToGmt;
		string[] preferredFormats;
		string dateFormat;
		/// <summary>
		/// Number of fractional-second digits kept for non-date values in ParseDate; only 0 to 2
		/// truncate anything, so 3 keeps full milliseconds.
		/// </summary>
		int timestampScale;
		System.Globalization.CultureInfo culture;
		bool replaceInvalidDates, replaceInvalidTypes, gmtForDates;
		string binaryDataFormat;
		static System.Globalization.CultureInfo invariantCulture;
		static System.Globalization.CultureInfo cachedCulture;
		ConversionMode conversionMode;
		bool booleanAsBit;
		
		/// <summary>
		/// Shared by every instance; ParseDateCore locks on it, so parses from different converters
		/// run one at a time.
		/// </summary>
		static DateValue dateParser;
		/// <summary>
		/// -1 means unset; GetBaseTicks then replaces it with the Unix epoch ticks, and the result
		/// is added as the base of every parsed time or duration.
		/// </summary>
		long emptyDateTicks = -1;
		
		/// <summary>
		/// The constructor reads DataAccessRegistry configuration, so the registry must be usable
		/// when this class is first touched; dateParser and invariantCulture are set before
		/// Instance so the prototype starts with the invariant culture.
		/// </summary>
		static ValueConverter() {
			dateParser = new DateValue();
			invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
			Instance = new ValueConverter();
			Instance.culture = invariantCulture;
		}

		/// <summary> Returns a converter instance using the connection properties and configuration data. </summary>
		public static ValueConverter CreateFromConnection(EvdeFen.Sql.IDataConnection connection) {
			// Builds a Lenient converter with scale 3 and no preferred formats; the date format is
			// the connection's DateTimeStringFormat property, or the ISO-style pattern with a zone
			// offset when that property is null or empty.
			ValueConverter converter;
			converter = Instance.Clone();
			converter.SetGmtForDates(DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.UseGMTForDates, false));

			// Both GMT flags are read from the same connection property, so they always come out
			// equal here.
			converter.SetReportsGmt(GetBooleanProperty(connection, "convertdatetimetogmt", false));
			converter.SetConvertToGmt(GetBooleanProperty(connection, "convertdatetimetogmt", false));
			
			string format = connection.GetConnectionProperty("DateTimeStringFormat");
			if (StringUtil.IsNullOrEmpty(format)) {
				format = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";
			}
			converter.SetDateFormat(format);
			converter.SetPreferredFormats(new string[0]);
			converter.SetConversionMode(ValueConverter.ConversionMode.Lenient);
			converter.SetBooleanAsBit(GetBooleanProperty(connection, "BooleanAsBit", false));
			converter.SetTimestampScale(3);
			return converter;
		}
		public static ValueConverter CreateForSource(EvdeFen.Sql.IDataConnection connection) {
			// Unlike CreateFromConnection, reportsGmt comes from configuration (default true),
			// preferred formats merge connection and configuration lists, the mode is Strict, and
			// the scale and empty-date base come from the connection.
			ValueConverter converter = Instance.Clone();
			converter.SetGmtForDates(DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.UseGMTForDates, false));
			converter.SetConvertToGmt(ValueConverter.GetBooleanProperty(connection, "convertdatetimetogmt", false));
			converter.SetReportsGmt(DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.ReportsGMTTime, true));
			converter.SetPreferredFormats(ValueConverter.GetPreferredDateFormats(connection));
			converter.SetDateFormat(DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, "yyyy-MM-dd'T'HH:mm:ss.fffzzz"));
			converter.SetReplaceInvalidDates(ValueConverter.GetBooleanProperty(connection, "replaceinvaliddateswithnull", false));
			converter.SetReplaceInvalidTypes(ValueConverter.GetBooleanProperty(connection, "ReplaceInvalidTypesWithNull", false));
			converter.SetConversionMode(ValueConverter.ConversionMode.Strict);
			converter.SetTimestampScale(ValueConverter.GetIntProperty(connection, "defaulttimestampscale", 3));
			// An empty property becomes null, which ParseEmptyDateTicks turns into -1, leaving the
			// base to default to the Unix epoch.
			converter.SetEmptyDateValue(StringUtil.DefaultIfEmpty(connection.GetConnectionProperty("EmptyDateValue"), null));
			return converter;
		}
		public static ValueConverter CreateDefault() {
			// Built directly rather than cloned, so settings changed on Instance do not reach it;
			// only the culture and the Floor mode differ from the constructor defaults.
			ValueConverter converter = new ValueConverter();
			converter.culture = invariantCulture;
			converter.SetConversionMode(ValueConverter.ConversionMode.Floor);
			return converter;
		}
		
		/// <summary> Clears the cached culture. </summary>
		public static void ResetCulture() {
			cachedCulture = null;
		}
		public static DateValue MakeTime(int year, int month, int day) {
			return new DateValue(year, month, day);
		}
		public static DateValue MakeTimeWithOffset(int hours, int minutes, int seconds, int timestampScale) {
			// Hours past 24 roll into days: hours 26 gives 1970-01-01 02:mm:ss, and AddDays(1)
			// moves it to January 2.
			DateValue d = new DateValue(1970, 1, 1, hours % 24, minutes, seconds, timestampScale);
			d.AddDays(hours / 24);
			return d;
		}
		private ValueConverter() {
			reportsGmt = false;
			this.convertToGmt = false;
			preferredFormats = new string[0];
			replaceInvalidDates = false;
			// Read from configuration on each construction, so Clone, which does not copy
			// gmtForDates or timestampScale, leaves them at this value and at 3.
			gmtForDates = DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.UseGMTForDates, false);
			replaceInvalidTypes = false;
			dateFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";
			binaryDataFormat = DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.BinaryDataFormat, "BASE64");
			timestampScale = 3;
			conversionMode = ValueConverter.ConversionMode.Nearest;
			booleanAsBit = false;
		}

		/// <summary> Returns a copy of this converter. </summary>
		public ValueConverter Clone() {
			// The preferredFormats array is shared with the source, not copied, so changing its
			// elements affects both converters.
			ValueConverter copy = new ValueConverter();
			copy.reportsGmt = reportsGmt;
			copy.convertToGmt = this.convertToGmt;
			copy.preferredFormats = preferredFormats;
			copy.culture = culture;
			copy.replaceInvalidDates = replaceInvalidDates;
			copy.replaceInvalidTypes = replaceInvalidTypes;
			copy.dateFormat = dateFormat;
			copy.binaryDataFormat = binaryDataFormat;
			copy.conversionMode = conversionMode;
			copy.booleanAsBit = booleanAsBit;
			copy.emptyDateTicks = emptyDateTicks;
			return copy;
		}
		
		/// <summary> Sets if date-only values should be read as GMT. </summary>
		public void SetGmtForDates(bool param) {
			gmtForDates = param;
		}
		/// <summary> Sets if the converter should convert between local/GMT times. </summary>
		public void SetReportsGmt(bool param) {
			reportsGmt = param;
		}
		public void SetConvertToGmt(bool param) {
			this.convertToGmt = param;
		}
		public void SetReplaceInvalidDates(bool param) {
			replaceInvalidDates = param;
		}
		public void SetReplaceInvalidTypes(bool param) {
			replaceInvalidTypes = param;
		}
		public void SetPreferredFormats(string[] param) {
			preferredFormats = param;
		}
		public void SetDateFormat(string param) {
			dateFormat = param;
		}
		public void SetTimestampScale(int param) {
			timestampScale = param;
		}
		public void SetEmptyDateValue(string param) {
			// The value must match MMM/dd/yyyy; a parse failure leaves the base unset (-1) instead
			// of throwing.
			emptyDateTicks = ParseEmptyDateTicks(param);
		}
		public void SetConversionMode(ConversionMode param) {
			conversionMode = param;
		}
		public void SetCulture(System.Globalization.CultureInfo param) {
			culture = param;
		}
		public void SetBooleanAsBit(bool param) {
			booleanAsBit = param;
		}
		public System.Globalization.CultureInfo GetCulture() {
			return culture;
		}

		/// <summary> Converts a string to an object of the given type code. </summary>
		public object ConvertValue(string value, int jdbcType, int objStyle)
		{
			// Uses reportsGmt as the GMT flag, which only affects type code 6.
			return ConvertValueWith(value, jdbcType, objStyle, reportsGmt);
		}
		/// <summary> Converts a string to an object of the given type code. </summary>
		public object ConvertValueWith(string value, int jdbcType, int objStyle, bool p_gmt) {
			// Code 16 returns the input unchanged, null included, before the null check below.
			if (jdbcType == 16) {
				return value;
			}
			if (value == null) {
				return null;
			}
			object val;
			// Any exception from a parser becomes null when replaceInvalidTypes is set; otherwise
			// a MirorelException is rethrown as is and anything else is wrapped.
			try {
				switch (jdbcType) {
				case 14:
					// ParseByte returns an unsigned byte, and the cast restores the sign: "-1"
					// gives sbyte -1, then byte 255, then -1 again, while "200" fails as sbyte,
					// parses as byte 200 and ends as -56.
					val = (sbyte)ParseByte(value);
					break;
				case 18:
					// Same round trip for 16 bits: "-1" parses as short -1 and becomes 65535.
					val = (ushort)ParseShort(value);
					break;
				case 19:
					val = (uint)ParseInt(value);
					break;
				case 20:
					val = (ulong)ParseLong(value);
					break;
				case 2:
					val = ParseByte(value);
					break;
				case 10:
					val = ParseShort(value);
					break;
				case 11:
					val = ParseInt(value);
					break;
				case 12:
					val = ParseLong(value);
					break;
				case 3:
					val = ParseBool(value);
					break;
				case 7:
					// objStyle is passed as the scale for the three fractional types.
					val = ParseDecimal(value, objStyle);
					break;
				case 8:
					val = ParseDouble(value, objStyle);
					break;
				case 15:
					val = ParseFloat(value, objStyle);
					break;
				case 5:
					try {
						// Date-only parse with GMT off; if it fails and SupportsDateLiterals is
						// configured, the raw string is returned instead of an error.
						val = ParseDate(value, false, preferredFormats, true);
					} catch (MirorelException) {
						if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsDateLiterals, false))
							return value;
						throw new MirorelException("", ErrorFactory2.Format("Error parsing date value [{0}].", value));
					}
					break;
				case 6: {
						try {
							// Date-time parse honoring the caller's GMT flag, then shifted to UTC
							// when convertToGmt is set.
							val = ParseDate(value, p_gmt, preferredFormats, false);
							if (convertToGmt && val != null) {
								val = ((DateValue)val).ToUtc();
							}
						}
						catch (MirorelException) {
							if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsDateLiterals, false))
								return value;
							throw new MirorelException("", ErrorFactory2.Format("Error parsing date value [{0}].", value));
						}
						break;
					}
				case 17:
					// Time-of-day text such as "08:15" or an ISO 8601 duration such as "PT1H" goes
					// through ParseTimestamp.
					val = ParseTimestamp(value);
					break;
				case 1001:
					val = ParseType(value);
					break;
				case 1:
					val = ParseBinary(value);
					break;
				default:
					// Unknown type codes give null when replaceInvalidDates is set, and the raw
					// string otherwise.
					if (replaceInvalidDates) {
						val = null;
					} else {
						val = value;
					}
					break;
				}
			} catch (Exception e) {
				if (replaceInvalidTypes) {
					return null;
				}
				if (e is MirorelException) {
					throw ((MirorelException)e);
				}
				throw new MirorelException("CoreTypeConverter", StringUtil.GetMessage(e));
			}
			return val;
		}
		
		/// <summary> Returns a String version of the given Object. </summary>
		/// <param name="val">The Object</param>
		/// <returns>The formatted String value.</returns>
		public string FormatValue(object val)
		{
			return FormatWithPattern(val, dateFormat);
		}

		/// <summary>
		/// Formats a date in the date format as it stands in the local time zone, whatever the GMT
		/// setting.
		/// </summary>
		public string convertDateTzLocalZone(DateValue date)
		{
			// Ignores convertToGmt, so the date is formatted as it stands.
			if (date == null)
				return null;
			return date.FormatCulture(dateFormat, false, culture);
		}
		/// <summary>
		/// Returns a String version of the given Object.
		/// </summary>
		/// <param name="val">The Object</param>
		/// <returns>The formatted String value.</returns>
		public string FormatWithPattern(object val, string format) {
			if (val == null)
				return null;
			if (val is DBNull)
				return null;
			
			if (val is decimal) {
				// Numbers use the general format with the converter's culture, so the decimal
				// separator follows that culture, for example "1,5" under a comma culture.
				System.IFormatProvider format2 = culture.NumberFormat;
				return ((decimal)val).ToString((string)null, format2);
			} else if (val is float || val is double) {
				System.IFormatProvider format2 = culture.NumberFormat;
				return ((System.IFormattable)val).ToString((string)null, format2);
			}
			
			if (val is DateValue) {
				DateValue dt = (DateValue)val;
				DateValue temp = dt;
				// Without convertToGmt the full pattern is applied to the stored value, zone
				// specifiers included.
				if (!convertToGmt) {
					return temp.FormatCulture(format, false, culture);
				}
				
				temp = dt.ToUtc();
				
				// Finds where the trailing run of z/Z specifiers starts: for
				// "yyyy-MM-dd'T'HH:mm:ss.fffzzz" the index lands on the first of the final three
				// z's, the UTC value is formatted without them, and "+00:00" is appended.
				int timeIndex = -1;
				for (int i = format.Length - 1; i >= 0; i--) {
					char c = format[i];
					if (c != 'Z' && c != 'z')
						break;
					timeIndex = i;
				}
				string subFormat = (timeIndex > -1 ? StringHelper.Substring(format, 0, timeIndex) : format);
				string subTemp = temp.FormatCulture(subFormat, false, culture);
				
				if (timeIndex != -1) {
					subTemp += "+00:00";
				}
				
				return subTemp;
			}
			
			// With booleanAsBit, true and false become "1" and "0"; otherwise the fallback below
			// yields "True" or "False".
			if (val is bool && booleanAsBit) {
				if (!(bool)val)
					return "0";
				return "1";
			}
			
			return val.ToString();
		}

		/// <summary>
		/// A MirorelException from the lookup or the conversion falls back to the default rather
		/// than failing the factory.
		/// </summary>
		static bool GetBooleanProperty(EvdeFen.Sql.IDataConnection conn, string param, bool defaultVal) {
			try {
				return StringUtil.ToBoolean(conn.GetConnectionProperty(param), defaultVal);
			} catch (MirorelException) {
				return defaultVal;
			}
		}
		/// <summary>
		/// Connection formats come first, then configured ones, joined with ';' and split again:
		/// "dd/MM/yyyy" plus configured ["HH:mm"] gives ["dd/MM/yyyy", "HH:mm"]. When both are
		/// empty the result is null, not an empty array.
		/// </summary>
		static string[] GetPreferredDateFormats(EvdeFen.Sql.IDataConnection conn) {
			string[] props = DataAccessRegistry.OptionBuilder.GetConfigAsStringArray(DbOptions.PreferredDateFormats, new string[0]);
			string prop = conn.GetConnectionProperty("PreferredDateFormats");
			TextBuilder sb = new TextBuilder();
			sb.Append(prop == null ? "" : prop);
			foreach (string s in props) {
				if (sb.Length > 0 && sb[sb.Length - 1] != ';')
					sb.Append(";");
				sb.Append(s);
			}

			return sb.Length == 0 ? null : StringUtil.Split(sb.ToString(), ";");
		}
		static int GetIntProperty(EvdeFen.Sql.IDataConnection conn, string param, int defaultVal) {
			try {
				return StringUtil.ToInt(conn.GetConnectionProperty(param), defaultVal);
			} catch (MirorelException) {
				return defaultVal;
			}
		}
		/// <summary>
		/// Joins with ';' without a leading separator: ["a", "b"] gives "a;b".
		/// </summary>
		static string JoinFormats(string[] strs) {
			TextBuilder sb = new TextBuilder();
			foreach (string s in strs) {
				sb.Append((sb.Length > 0 ? ";" : "") + s);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Null or empty gives 0. Otherwise it tries int, then uint cast to int ("4294967295" gives
		/// -1), then a whole double ("5.0" gives 5), then in Floor mode the floor ("5.7" gives 5,
		/// "-5.7" gives -6); anything else is rethrown to the outer handler.
		/// </summary>
		int ParseInt(string value) {
			if (value == null || value.Equals(""))
				return 0;
			try {
				int val;
				if (int.TryParse(value, System.Globalization.NumberStyles.Integer, culture, out val)) {
					return val;
				}
				try {
					return (int)uint.Parse(value, System.Globalization.NumberStyles.Integer, culture);
				} catch (Exception e) {
					double d;
					bool isNumber = double.TryParse(value, System.Globalization.NumberStyles.Number, culture, out d);
					// Some drivers might pass back a string in format "#.0" - just an artifact of calculations
					if (isNumber && d % 1 == 0) {
						return Convert.ToInt32(d);
					}
					if (conversionMode == ValueConverter.ConversionMode.Floor && isNumber) {
						return Convert.ToInt32(Math.Floor(d));
					}
					throw e;
				}
			} catch (Exception e) {
				// "true" and "false" in any case are accepted as 1 and 0 after numeric parsing
				// fails; other FormatExceptions become a ParseException naming the value.
				if (StringUtil.EqualsIgnoreCase(value, "true")) {
					return 1;
				}
				if (StringUtil.EqualsIgnoreCase(value, "false")) {
					return 0;
				}
				if (e is System.FormatException)
					throw ErrorFactory2.Create("ParseException", "Error parsing int value [{0}].", value);
				throw e;
			}
		}
		/// <summary>
		/// Same chain as ParseInt without the Floor step, so "5.7" fails here even in Floor mode.
		/// </summary>
		long ParseLong(string value) {
			if (value == null || value.Equals(""))
				return 0;
			try {
				long val;
				if (long.TryParse(value, System.Globalization.NumberStyles.Integer, culture, out val)) {
					return val;
				}
				try {
					return (long)ulong.Parse(value, System.Globalization.NumberStyles.Integer, culture);
				} catch (Exception e) {
					double d;
					// Some drivers might pass back a string in format "#.0" - just an artifact of calculations
					if (double.TryParse(value, System.Globalization.NumberStyles.Number, culture, out d) && d % 1 == 0) {
						return Convert.ToInt64(d);
					}
					throw e;
				}
			} catch (Exception e) {
				if (StringUtil.EqualsIgnoreCase(value, "true")) {
					return 1;
				}
				if (StringUtil.EqualsIgnoreCase(value, "false")) {
					return 0;
				}
				if (e is System.FormatException)
					throw ErrorFactory2.Create("ParseException", "Error parsing long value [{0}].", value);
				throw e;
			}
		}
		bool ParseBool(string param) {
			return StringUtil.ToBoolean(param, false);
		}
		/// <summary>
		/// Trims first; NumberStyles.Any admits signs, thousands separators, currency symbols and
		/// exponents. A positive scale rounds with decimal rounding capped at 28 places: "1.2345"
		/// with scale 2 gives 1.23, while scale 0 or less leaves the value unrounded.
		/// </summary>
		decimal ParseDecimal(string param, int scale) {
			if (param != null) {
				param = param.Trim();
			}
			if (param == null || param.Equals(""))
				return decimal.Zero;
			int maxDecimalPlaces = System.Math.Min(scale, 28);
			decimal val = default(decimal);
			try {
				val = decimal.Parse(param, System.Globalization.NumberStyles.Any, culture);

				if (scale > 0) {
#pragma warning disable CS0618
					val = System.Math.Round(val, maxDecimalPlaces);
#pragma warning restore CS0618
				}
			} catch (Exception e) {
				if (e is System.FormatException)
					throw ErrorFactory2.Create("ParseException", "Error parsing decimal value [{0}].", param);
				// Values beyond the decimal range get a message pointing to the IgnoreTypes
				// setting.
				if (e is System.OverflowException)
					throw ErrorFactory2.Create("ParseException", "Error parsing decimal value [{0}]. Setting the configuration property IgnoreTypes to 'decimal' will return the column as string instead.", param);
				throw e;
			}
			return val;
		}
		/// <summary>
		/// Numeric text is mapped through SchemaSupport.GetClrType; any non-numeric text yields
		/// typeof(string), and empty yields null.
		/// </summary>
		System.Type ParseType(string param) {
			if (param == null || param.Equals(""))
				return null;
			int val;
			if (int.TryParse(param, out val)) {
				return SchemaSupport.GetClrType(val);
			}
			return (typeof(string));
		}
		/// <summary>
		/// A positive scale rounds to at most 15 digits, the limit Math.Round accepts for double:
		/// "3.14159" with scale 2 gives 3.14.
		/// </summary>
		double ParseDouble(string param, int scale) {
			if (param == null || param.Equals(""))
				return 0;
			double retval = 0;
			try {
				retval = Convert.ToDouble(param, culture);
			} catch (Exception e) {
				if (e is System.FormatException)
					throw ErrorFactory2.Create("ParseException", "Error parsing double value [{0}].", param);
				throw e;
			}
			if (scale <= 0)
				return retval;
			return Math.Round((double)retval, Math.Min(Math.Max(0, scale), 15));
		}
		/// <summary>
		/// Rounds in double and casts back, with the scale capped at 7: "2.71828" with scale 3
		/// gives 2.718f.
		/// </summary>
		float ParseFloat(string param, int scale) {
			if (param == null || param.Equals(""))
				return 0;
			float retval = Convert.ToSingle(param, culture);
			if (scale <= 0)
				return retval;
			return (float)Math.Round((double)retval, Math.Min(Math.Max(0, scale), 7));
		}
		/// <summary>
		/// Tries short, then ushort cast to short ("65535" gives -1); there is no fractional
		/// fallback, but "true"/"false" give 1/0.
		/// </summary>
		short ParseShort(string param) {
			if (param == null || param.Equals(""))
				return 0;
			try {
				short val;
				if (short.TryParse(param, System.Globalization.NumberStyles.Integer, culture, out val)) {
					return val;
				}
				return (short)ushort.Parse(param, System.Globalization.NumberStyles.Integer, culture);
			} catch (Exception e) {
				if (StringUtil.EqualsIgnoreCase(param, "true")) {
					return 1;
				}
				if (StringUtil.EqualsIgnoreCase(param, "false")) {
					return 0;
				}
				if (e is System.FormatException)
					throw ErrorFactory2.Create("ParseException", "Error parsing short value [{0}].", param);
				throw e;
			}
		}
		/// <summary>
		/// Tries sbyte first and reinterprets it as byte ("-1" gives 255); values outside both
		/// ranges throw from byte.Parse and are wrapped by ConvertValueWith.
		/// </summary>
		byte ParseByte(string param) {
			if (param == null || param.Equals(""))
				return 0;
			sbyte val;
			if (sbyte.TryParse(param, System.Globalization.NumberStyles.Integer, culture, out val)) {
				return (byte)val;
			}
			return byte.Parse(param, System.Globalization.NumberStyles.Integer, culture);
		}
		/// <summary>
		/// For non-date values with scale 0 to 2, the extra milliseconds are removed: scale 1 turns
		/// 456 ms into 456 minus 456 % 100, which is 400, and scale 0 removes all 456.
		/// </summary>
		DateValue ParseDate(string param, bool gmt, string[] preferredFormats, bool isDate) {
			if (param == null || param.Equals(""))
				return null;
			
			DateValue dt = ParseDateCore(param.ToString(), gmt, preferredFormats, isDate);
			if (!isDate && timestampScale > -1 && timestampScale < 3) {
				int subMs = dt.GetMillisecond() % (int)System.Math.Pow(10, (3 - timestampScale));
				dt.AddMilliseconds(0 - subMs);
			}

			// Floor mode cuts date-only values back to midnight of the same day.
			if (conversionMode == ConversionMode.Floor && isDate && dt != null) {
				return new DateValue(dt.GetYear(), dt.GetMonth(), dt.GetDay());
			}
			return dt;

		}

		/// <summary>
		/// Tries time-of-day parsing, then a duration, both from the same base ticks; their
		/// exceptions are discarded and only the case where both fail is reported.
		/// </summary>
		DateValue ParseTimestamp(string param) {
			if (param == null || param.Equals(""))
				return null;

			DateValue dt = null;
			try {
				dt = ParseDateWithFormats(param, GetBaseTicks());
			} catch (Exception) {
			}

			if (dt == null) {
				// Try ISO 8601 duration parsing
				try {
					dt = ParseDuration(param, GetBaseTicks());
				} catch (Exception) {
				}
			}

			if (dt == null) {
				throw ErrorFactory2.Create("ParseException", "Error parsing date value [{0}].", param);
			}
			return dt;
		}

		/// <summary>
		/// With the BASE64 setting the text is decoded; otherwise each character becomes one
		/// ISO-8859-1 byte.
		/// </summary>
		byte[] ParseBinary(string param) {
			if (param == null)
				return null;

			if (StringUtil.EqualsIgnoreCase("BASE64", binaryDataFormat)) {
				return StringUtil.FromBase64(param);
			}
			return StringUtil.GetBytes(param, "ISO-8859-1");
		}
		
		DateValue ParseDateCore(string param, bool gmt, string[] preferredFormats, bool isDate) {
			DateValue d = null;
			// Short, colon-free strings of up to 10 characters, such as a yyyy-MM-dd date, are
			// read as GMT when gmtForDates is set, except in Strict mode.
			if (gmtForDates && conversionMode != ValueConverter.ConversionMode.Strict && !StringUtil.IsNullOrEmpty(param) && param.Length <= 10 && param.IndexOf(':') == -1) {
				gmt = true;
			}
			// The shared parser is used under its lock; if ParseAnyCore throws or returns null,
			// ParseCore gets a second try, and its exceptions reach the caller.
			lock (dateParser) {
				try {
					d = dateParser.ParseAnyCore(param, preferredFormats, gmt, true, true, culture, isDate);
				} catch (System.Exception) {
					d = null;
				}

				if (d == null)
					d = dateParser.ParseCore(param, gmt, culture);
			}
			return d;
		}
		/// <summary>
		/// The epoch default is cached into the field on first use, so later SetEmptyDateValue
		/// calls still replace it.
		/// </summary>
		long GetBaseTicks() {
			if (emptyDateTicks < 0) {
				emptyDateTicks = SqlMetadataHelper.UnixEpochTicks;
			}
			return emptyDateTicks;
		}
		static long ParseEmptyDateTicks(string param) {
			if (StringUtil.IsNullOrEmpty(param)) {
				return -1;
			}
			try {
				return DateValue.ParseExact(param, "MMM/dd/yyyy").GetTicks();
			} catch (MirorelException) {
				return -1;
			}
		}

		/// <summary> Returns a DateValue parsed from a time value string or throws an exception </summary>
		public static DateValue ParseDateWithFormats(string value, long gmtOffset) {
			DateValue dt;
			string[] prefFormats = DataAccessRegistry.OptionBuilder.GetConfigAsStringArray(DbOptions.PreferredDateFormats, new string[0]);
			foreach (string format in prefFormats) {
				if (StringUtil.EqualsIgnoreCase(format, "TIMETICKS")) {
					// We need only the number of timeticks in the string
					try {
						dt = new DateValue((long) (StringUtil.ToDouble(value, 0.5, System.Globalization.CultureInfo.InvariantCulture)) + gmtOffset, false);
					} catch (System.Exception) {
						continue;
					}
					return dt;
				}
			}

			if (StringUtil.IsNullOrEmpty(value)) {
				// Empty text gives year 1, January 1, midnight.
				return new DateValue(1, 1, 1, 0, 0, 0, 0);
			}
			int valLen = value.Length;
			int strInd = 0;

			// Get the timestamp necessary field index
			int timestampInd = value.IndexOf(':');
			if (timestampInd == -1) {
				throw ErrorFactory2.Create("ParseException", "Error parsing date value [{0}].", value);
			}

			// Interval Part 1: #:[#:]#[.#*]
			strInd = timestampInd + 1;
			// With a second colon, scanning starts after it; "12:30" has none, so the digits after
			// the first colon become the minutes.
			int secondTimestampInd = value.IndexOf(':', strInd);
			if (secondTimestampInd > -1)
				strInd = secondTimestampInd + 1;

			// Find the fraction mark (decimal point) and the end of the digits
			int decMark = -1;
			int uSecsMark = -1;
			// Stops at the first space or non-digit other than '.', so for "08:15:26.5 +01:00"
			// decMark ends at 8 and the scan stops at index 10.
			for (; strInd < valLen; strInd++) {
				char c = value[strInd];
				if (c == '.') {
					decMark = strInd;
				}
				else if (c == ' ' || c < '0' || c > '9') {
					break;
				}
			}

			// Without a fraction, the end of the digits closes either the minutes (one colon) or
			// the seconds (two colons): in "1:2:3", decMark becomes 5 and the seconds are "3".
			if (decMark == -1) {
				// no fraction, secondTimestampInd was already checked
				if (secondTimestampInd == -1)
					secondTimestampInd = strInd;
				else
					decMark = strInd;
			}
			else {
				// have fraction
				uSecsMark = strInd;
			}

			// Skip the spaces before the zone or am/pm part
			while (strInd < valLen && value[strInd] == ' ')
				strInd++;

			char tzSign = '+';
			if (strInd < valLen) {
				// Support stamps like "08:15:26 +01:00"
				if (value[strInd] == '-') {
					tzSign = '-';
					strInd ++;
				}
				else if (value[strInd] == '+')
					strInd ++;
			}

			// Remaining part: zone offset or am/pm marker
			string remainingString;
			if (strInd < valLen)
				remainingString = StringHelper.Substring(value, strInd, valLen);
			else
				remainingString = null;
			
			// Results
			strInd = 0;
			string hours, minutes, seconds, millis;
			hours = StringHelper.Substring(value, strInd, timestampInd);
			strInd = timestampInd + 1;
			minutes = null;
			seconds = null;
			millis = null;
			if (secondTimestampInd > 0) {
				minutes = StringHelper.Substring(value, strInd, secondTimestampInd);
				strInd = secondTimestampInd + 1;
			}
			if (decMark > 0) {
				seconds = StringHelper.Substring(value, strInd, decMark);
				strInd = decMark + 1;
			}
			// Fraction digits are padded or cut to three, so ".5" is 500 ms and ".12345" is 123
			// ms.
			if (uSecsMark > 0) {
				millis = StringHelper.Substring(value, strInd, uSecsMark);
				char[] tmpMicro = new char[3];
				for (int i = 0; i < 3; i++) {
					if (i < millis.Length)
						tmpMicro[i] = millis[i];
					else
						tmpMicro[i] = '0';
				}
				millis = new string(tmpMicro);
			}
			
			try {
				int fullHour = int.Parse(hours);
				int minuteValue = minutes == null ? 0 : int.Parse(minutes);
				int secondValue = seconds == null ? 0 : int.Parse(seconds);
				int millisValue = millis == null ? 0 : int.Parse(millis);
				// Ticks are 10,000,000 per second and 10,000 per millisecond; hours are taken mod
				// 24 and whole days are added afterwards, so "26:00" gives two hours plus one day.
				DateValue lvDT = new DateValue((fullHour % 24) * 10000000L * 3600L + minuteValue * 10000000L * 60L + secondValue * 10000000L + millisValue * 10000L + gmtOffset, false);
				lvDT.AddDays(fullHour / 24);
				if (!StringUtil.IsNullOrEmpty(remainingString)) {
					// "pm" adds 12 hours except at 12; "12:05 am" subtracts 12 to give 00:05.
					if (StringUtil.EqualsIgnoreCase("pm", remainingString))
						lvDT.AddHours(fullHour == 12 ? 0 : 0xc);
					else if (StringUtil.EqualsIgnoreCase("am", remainingString) && fullHour == 12)
						lvDT.AddHours(-0xc);
					else if (!StringUtil.EqualsIgnoreCase("am", remainingString)) {
						// Hour and min must always be 4 long, so check the offset and pad if needed.
						if (StringUtil.EqualsIgnoreCase("z", remainingString))
							remainingString = "0000";
						// "Z" means offset zero; colons are removed and the text is right-padded
						// to four digits, so "+0530" gives 5 hours 30 minutes; more than four
						// digits fails.
						remainingString = StringUtil.Replace(remainingString, ":", "");
						if (remainingString.Length > 4) {
							throw ErrorFactory2.Create("ParseException", "Error parsing date value [{0}].", value);
						}

						char[] tmp = new char[4];
						for (int i = 0; i < 4; i++) {
							if (i < remainingString.Length)
								tmp[i] = remainingString[i];
							else
								tmp[i] = '0';
						}
						remainingString = new string(tmp);
						int offsetHour = int.Parse(StringHelper.Substring(remainingString, 0, 2));
						int offsetMinute = int.Parse(StringHelper.Substring(remainingString, 2, 4));
						if (tzSign == '-') {
							offsetHour = -offsetHour;
							offsetMinute = -offsetMinute;
						}
						lvDT = lvDT.ToOffsetBy(offsetHour, offsetMinute, 0);
					}
				}
				dt = lvDT;
			}
			catch (System.Exception) {
				// Every failure in this block, including the ParseException above, is rethrown as
				// a MirorelException.
				throw new MirorelException("", ErrorFactory2.Format("Error parsing date value [{0}].", value));
			}
			
			return dt;
		}
		
		/// <summary>
		/// Only the sign, days, hours, minutes, seconds and milliseconds are used; "PT26H30M" gives
		/// 2 h 30 min of ticks plus one day, and a leading '-' negates both.
		/// </summary>
		static DateValue ParseDuration(string param, long gmtOffset) {
			int[] interval = ParseDurationParts(param);
			int hours = interval[4];
			int minutes = interval[5];
			int seconds = interval[6];
			int millis = interval[7];
			int days = interval[3];
			int factor = interval[0] == 1 ? -1 : 1;
			DateValue dt = new DateValue(factor * ((hours % 24) * 10000000L * 3600L + minutes * 10000000L * 60L + seconds * 10000000L + millis * 10000L) + gmtOffset, false);
			dt.AddDays(factor * (days + hours / 24));
			return dt;
		}

		/// <summary> Parse a CultureInfo by name. If param = "Current" or null or empty, this will return the CultureInfo.CurrentCulture; "Invariant" returns the CultureInfo.InvariantCulture. </summary>
		public static System.Globalization.CultureInfo GetCultureByName(string param) {
			// Empty or null gives the current culture; unknown names throw
			// CultureNotFoundException from GetCultureInfo.
			return ResolveCulture(param, System.Globalization.CultureInfo.CurrentCulture);
		}


	    /// <summary> Parse a CultureInfo by name. If param = "Invariant" or null or empty, this will return the CultureInfo.InvariantCulture; "Current" returns the CultureInfo.CurrentCulture. </summary>
	    public static System.Globalization.CultureInfo GetCultureOrInvariant(string param)
	    {
	        return ResolveCulture(param, System.Globalization.CultureInfo.InvariantCulture);
	    }
		private static System.Globalization.CultureInfo ResolveCulture(string param, System.Globalization.CultureInfo defaultToReturn)
		{
			if (!StringUtil.IsNullOrEmpty(param))
			{
				if (StringHelper.EqualsIgnoreCase(param, "Current"))
				{
					return System.Globalization.CultureInfo.CurrentCulture;
				}
				else if (param.ToLowerInvariant().Equals("invariant"))
				{
					return System.Globalization.CultureInfo.InvariantCulture;
				}
				else
				{
					return System.Globalization.CultureInfo.GetCultureInfo(param);
				}
			}
			return defaultToReturn;
		}

		/// <summary>
		/// Collects characters until a designator letter, then parses them: 'M' before 'T' means
		/// months and after it minutes, and "1.25S" gives 1 second and 250 ms. The result is [sign,
		/// years, months, days, hours, minutes, seconds, milliseconds].
		/// </summary>
		static int[] ParseDurationParts(string value) {
			if (StringUtil.IsNullOrEmpty(value)) {
				throw ErrorFactory2.Create("ParseException", "Error parsing date value [{0}].", "");
			}
			
			string upper = value.Trim().ToUpper();

			// Per ISO 8601 durations, the string must start with an optional - and a mandatory P. Fail if it does not.
			if ((!upper.StartsWith("P")) && (!upper.StartsWith("-P"))) {
				throw ErrorFactory2.Create("ParseException", "Error parsing date value [{0}].", value);
			}

			int sign = 0; // 0: positive, 1: negative
			int years = 0, months = 0, days = 0, hours = 0, minutes = 0, seconds = 0, fseconds = 0;

			bool postTSep = false;
			var data = new TextBuilder();
			foreach (char c in upper.ToCharArray()) {
				// Any '-' marks the whole duration as negative.
				if (c == '-') {
					sign = 1;
				} else if (c == 'P') {
					// no-op
				} else if (c == 'Y') {
					years = int.Parse(data.ToString());
					data.Delete(0, data.Length);
				} else if (c == 'M' && !postTSep) {
					months = int.Parse(data.ToString());
					data.Delete(0, data.Length);
				} else if (c == 'D') {
					days = int.Parse(data.ToString());
					data.Delete(0, data.Length);
				} else if (c == 'T') {
					postTSep = true;
				} else if (c == 'H') {
					hours = int.Parse(data.ToString());
					data.Delete(0, data.Length);
				} else if (c == 'M' && postTSep) {
					minutes = int.Parse(data.ToString());
					data.Delete(0, data.Length);
				} else if (c == 'S') {
					string sdata = data.ToString();
					int decPoint = sdata.IndexOf(".");
					if (decPoint > -1) {
						seconds = int.Parse(StringHelper.Substring(sdata, 0, decPoint));
						fseconds = (int) (1000 * double.Parse("0" + StringHelper.Substring(sdata, decPoint, sdata.Length)));
					} else {
						seconds = int.Parse(sdata);
					}
					data.Delete(0, data.Length);
				} else {
					// Other characters accumulate, so stray letters make the next int.Parse throw
					// a FormatException.
					data.Append(c);
				}
			}

			return new int[] { sign, years, months, days, hours, minutes, seconds, fseconds };
		}
	}
}
