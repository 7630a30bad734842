using System;
using System.Globalization;
using System.Text;

namespace EvdeFen.Sql
{
	/// <summary>
	/// A constant of the syntax tree: its kind (SqlValueType), its text as written and, when it
	/// came from a bound parameter, the original value and its data type code (a DbType number).
	/// As an expression it evaluates to itself.
	/// </summary>
	public class SqlValue : SqlExpression
	{
		public const string DEFAULTDATETIMEFORMAT = "yyyy-MM-dd HH:mm:ss";

		private static readonly SqlValue NullValue = new SqlValue(SqlValueType.NULL, null);
		private static readonly SqlValue TrueValue = new SqlValue(SqlValueType.BOOLEAN, "TRUE");

		private SqlValueType _type;
		private string _text;
		private object _original;
		private int _dataType;
		private string _format;
		private CultureInfo _culture;

		public SqlValue(SqlValueType type) : this(type, null)
		{
		}

		public SqlValue(SqlValueType type, string value) : this(type, value, null)
		{
		}

		public SqlValue(SqlValueType type, string value, CultureInfo culture)
		{
			_type = (value == null && type != SqlValueType.UNKNOWN && type != SqlValueType.TABLE_COLUMN) ? SqlValueType.NULL : type;
			_text = value;
			_original = value;
			_dataType = DataTypeOf(_type, value);
			_culture = culture;
			_format = DEFAULTDATETIMEFORMAT;
		}

		public SqlValue(int dataType, object value) : this(dataType, value, null)
		{
		}

		/// <summary>
		/// A value bound from a parameter: dataType is a DbType code, format the date format used
		/// when the value is turned into text.
		/// </summary>
		public SqlValue(int dataType, object value, string format)
		{
			_original = value;
			_dataType = dataType;
			_format = format ?? DEFAULTDATETIMEFORMAT;
			_type = TypeOf(dataType, value);
			_text = ToText(value, _format);
		}

		private SqlValue(SqlValue other)
		{
			_type = other._type;
			_text = other._text;
			_original = other._original;
			_dataType = other._dataType;
			_format = other._format;
			_culture = other._culture;
		}

		public static SqlValue GetNullValueInstance()
		{
			return NullValue;
		}

		public static SqlValue GetTrueValueInstance()
		{
			return TrueValue;
		}

		public SqlValueType GetValueType()
		{
			return _type;
		}

		public int GetDataType()
		{
			return _dataType;
		}

		public object GetOriginalValue()
		{
			return _original;
		}

		public CultureInfo GetCulture()
		{
			return _culture;
		}

		public string GetFormat()
		{
			return _format;
		}

		public bool IsNull()
		{
			return _type == SqlValueType.NULL;
		}

		public string GetValueAsString()
		{
			return _text;
		}

		public string GetValueAsString(string defaultValue)
		{
			return _text ?? defaultValue;
		}

		/// <summary>
		/// A bound value as text, as a parameter gives it: dates in format, numbers in culture.
		/// </summary>
		public static string GetValueAsString(object value, string defaultValue, string format, CultureInfo culture)
		{
			return value == null ? defaultValue : QueryParameter.ConvertToString(value, culture, format);
		}

		public bool GetValueAsBool(bool defaultValue)
		{
			if (_original is bool)
			{
				return (bool)_original;
			}
			if (_text == null)
			{
				return defaultValue;
			}
			string text = _text.Trim();
			if (string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			if (string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "no", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			double number;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return number != 0;
			}
			return defaultValue;
		}

		public int GetValueAsInt(int defaultValue)
		{
			double number;
			if (TryGetNumber(out number) && number >= int.MinValue && number <= int.MaxValue)
			{
				return (int)number;
			}
			return defaultValue;
		}

		public long GetValueAsLong(long defaultValue)
		{
			long whole;
			if (_text != null && long.TryParse(_text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
			{
				return whole;
			}
			double number;
			if (TryGetNumber(out number) && number >= long.MinValue && number <= long.MaxValue)
			{
				return (long)number;
			}
			return defaultValue;
		}

		public double GetValueAsDouble(double defaultValue)
		{
			double number;
			return TryGetNumber(out number) ? number : defaultValue;
		}

		public object GetValueAsNumber(object defaultValue)
		{
			if (_original != null && !(_original is string) && (_original is IConvertible) && !(_original is DateTime) && !(_original is bool))
			{
				return _original;
			}
			if (_text == null)
			{
				return defaultValue;
			}
			string text = _text.Trim();
			long whole;
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
			{
				return whole;
			}
			decimal exact;
			if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out exact))
			{
				return exact;
			}
			double number;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return number;
			}
			return defaultValue;
		}

		public object GetValueAsDate(object defaultValue)
		{
			if (_original is DateTime)
			{
				return _original;
			}
			if (_text == null)
			{
				return defaultValue;
			}
			DateTime date;
			string text = _text.Trim();
			if (DateTime.TryParseExact(text, _format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
				|| DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			{
				return date;
			}
			return defaultValue;
		}

		public override bool IsEvaluatable()
		{
			return true;
		}

		public override SqlValue Evaluate()
		{
			return this;
		}

		public override object Clone()
		{
			return new SqlValue(this);
		}

		protected override void Copy(SqlExpression obj)
		{
			SqlValue other = (SqlValue)obj;
			_type = other._type;
			_text = other._text;
			_original = other._original;
			_dataType = other._dataType;
			_format = other._format;
			_culture = other._culture;
		}

		public override bool Equals(object obj)
		{
			SqlValue other = obj as SqlValue;
			if (other == null)
			{
				return false;
			}
			return _type == other._type && string.Equals(_text, other._text);
		}

		public override int GetHashCode()
		{
			return ((int)_type * 31) ^ (_text == null ? 0 : _text.GetHashCode());
		}

		public override string ToString()
		{
			return _text ?? "NULL";
		}

		private bool TryGetNumber(out double number)
		{
			number = 0;
			if (_original != null && !(_original is string) && !(_original is DateTime) && (_original is IConvertible))
			{
				try
				{
					number = Convert.ToDouble(_original, CultureInfo.InvariantCulture);
					return true;
				}
				catch (Exception)
				{
				}
			}
			if (_text == null)
			{
				return false;
			}
			return double.TryParse(_text.Trim(), NumberStyles.Float, _culture ?? CultureInfo.InvariantCulture, out number);
		}

		private static int DataTypeOf(SqlValueType type, string value)
		{
			switch (type)
			{
				case SqlValueType.BOOLEAN:
					return 3;
				case SqlValueType.NUMBER:
					if (value != null && value.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0)
					{
						long whole;
						if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
						{
							return (whole >= int.MinValue && whole <= int.MaxValue) ? 11 : 12;
						}
					}
					return 7;
				case SqlValueType.DATETIME:
					return 6;
				case SqlValueType.BINARY:
					return 1;
				default:
					return 16;
			}
		}

		private static SqlValueType TypeOf(int dataType, object value)
		{
			if (value == null || value is DBNull)
			{
				return SqlValueType.NULL;
			}
			if (value is bool)
			{
				return SqlValueType.BOOLEAN;
			}
			if (value is byte[])
			{
				return SqlValueType.BINARY;
			}
			if (value is DateTime || value is DateTimeOffset || value is TimeSpan)
			{
				return SqlValueType.DATETIME;
			}
			if (value is string || value is char || value is Guid)
			{
				switch (dataType)
				{
					case 3:
						return SqlValueType.BOOLEAN;
					case 5:
					case 6:
					case 17:
					case 26:
					case 27:
						return SqlValueType.DATETIME;
					case 2:
					case 4:
					case 7:
					case 8:
					case 10:
					case 11:
					case 12:
					case 14:
					case 15:
					case 19:
					case 20:
					case 21:
					case 24:
						return SqlValueType.NUMBER;
					default:
						return SqlValueType.STRING;
				}
			}
			if (value is IConvertible)
			{
				return SqlValueType.NUMBER;
			}
			return SqlValueType.STRING;
		}

		private static string ToText(object value, string format)
		{
			if (value == null || value is DBNull)
			{
				return null;
			}
			if (value is string)
			{
				return (string)value;
			}
			if (value is bool)
			{
				return ((bool)value) ? "TRUE" : "FALSE";
			}
			if (value is DateTime)
			{
				return ((DateTime)value).ToString(format, CultureInfo.InvariantCulture);
			}
			if (value is DateTimeOffset)
			{
				return ((DateTimeOffset)value).ToString(format, CultureInfo.InvariantCulture);
			}
			if (value is byte[])
			{
				StringBuilder hex = new StringBuilder();
				foreach (byte b in (byte[])value)
				{
					hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
				}
				return hex.ToString();
			}
			if (value is double)
			{
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			}
			if (value is float)
			{
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			}
			IFormattable formattable = value as IFormattable;
			if (formattable != null)
			{
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}
	}
}
