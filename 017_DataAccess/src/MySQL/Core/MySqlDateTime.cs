using System;
using System.Globalization;

namespace MySQL.Core
{
	/// <summary>
	/// A DATE, TIME or DATETIME value of the MySQL server, to the second (a TIME on 1970-01-01),
	/// with its binary fields and its text forms.
	/// </summary>
	internal sealed class MySqlDateTime
	{
		private readonly DateTime value;

		public MySqlDateTime(int year, int month, int day)
			: this(year, month, day, 0, 0, 0)
		{
		}

		public MySqlDateTime(int year, int month, int day, int hour, int minute, int second)
		{
			value = new DateTime(year, month, day, hour, minute, second);
		}

		private MySqlDateTime(DateTime value)
		{
			this.value = value;
		}

		public int GetYear()
		{
			return value.Year;
		}

		public int GetMonth()
		{
			return value.Month;
		}

		public int GetDay()
		{
			return value.Day;
		}

		public int GetHour()
		{
			return value.Hour;
		}

		public int GetMinute()
		{
			return value.Minute;
		}

		public int GetSecond()
		{
			return value.Second;
		}

		public int GetMillisecond()
		{
			return value.Millisecond;
		}

		public string ToDateString()
		{
			return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		public string ToDateTimeString()
		{
			return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// MySQL's text forms: 2019-10-07, 2019-10-07 12:30:00[.fraction], or a time 12:30:00.
		/// </summary>
		public static MySqlDateTime Parse(string text)
		{
			if (text.IndexOf('-') < 0)
			{
				return new MySqlDateTime(new DateTime(1970, 1, 1) + TimeSpan.Parse(text, CultureInfo.InvariantCulture));
			}
			return new MySqlDateTime(DateTime.Parse(text, CultureInfo.InvariantCulture));
		}

		public static MySqlDateTime Parse(string text, string format)
		{
			return new MySqlDateTime(DateTime.ParseExact(text, format, CultureInfo.InvariantCulture));
		}
	}
}
