using System;
using System.Globalization;
using System.Text;
using App.Messaging;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// A date and time of the engine: App.Messaging.DateValue (changed in place by the Add
	/// methods) with this part's constructors, parsing over its own pattern tables, and the "@!"
	/// format codes of its converters.
	/// </summary>
	internal partial class MIRORELDateTime : DateValue
	{
		private static string primaryFormat;
		private static string secondaryFormat;
		private static JavaHashtable<string, string> formatAliases;
		private static JavaHashtable<string, string> parsedFormats;
		private static JavaHashtable<string, string> formattedValues;
		private static JavaHashtable timeZones;
		private static string[] possibleDateFormats;
		private static JavaHashtable preferredDateFormats;

		public MIRORELDateTime() : base(DateTime.Now)
		{
		}

		public MIRORELDateTime(DateTime value) : base(value)
		{
		}

		/// <summary>
		/// The value of the given DateTime ticks, in local time.
		/// </summary>
		public MIRORELDateTime(long ticks) : base(ticks, true)
		{
		}

		public MIRORELDateTime(long ticks, bool local) : base(ticks, local)
		{
		}

		public MIRORELDateTime(int year, int month, int day) : base(year, month, day)
		{
		}

		public MIRORELDateTime(int year, int month, int day, int hour, int minute, int second) : base(year, month, day, hour, minute, second)
		{
		}

		public MIRORELDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond) : base(year, month, day, hour, minute, second, millisecond)
		{
		}

		/// <summary>
		/// The primary and secondary patterns are tried first when parsing, in that order.
		/// </summary>
		private static void InitializeFormats()
		{
			preferredDateFormats.Put(0, primaryFormat);
			preferredDateFormats.Put(1, secondaryFormat);
		}

		public static new MIRORELDateTime Now()
		{
			return new MIRORELDateTime(DateTime.Now);
		}

		public static new MIRORELDateTime UtcNow()
		{
			return new MIRORELDateTime(DateTime.UtcNow);
		}

		public static new MIRORELDateTime Parse(string text)
		{
			return Parse(text, false, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Tries the preferred patterns, then the known ones, then the culture's own forms; a text
		/// without a zone is taken as UTC when gmt is set.
		/// </summary>
		public static MIRORELDateTime Parse(string text, bool gmt, CultureInfo culture)
		{
			string[] patterns = new string[possibleDateFormats.Length + 2];
			patterns[0] = preferredDateFormats.Get(0) as string;
			patterns[1] = preferredDateFormats.Get(1) as string;
			Array.Copy(possibleDateFormats, 0, patterns, 2, possibleDateFormats.Length);
			DateValue value = new DateValue().ParseAnyCore(text, patterns, gmt, false, false, culture, false);
			return new MIRORELDateTime(value.GetDateTime());
		}

		public void SetDateTimeKind(DateTimeKind kind)
		{
			dateTime = DateTime.SpecifyKind(dateTime, kind);
		}

		public void SetDateTimeKind(int kind)
		{
			SetDateTimeKind((DateTimeKind)kind);
		}

		public int CompareTo(MIRORELDateTime other)
		{
			return CompareTo2(other);
		}

		/// <summary>
		/// The whole days from other to this value (unit 0), or the whole hours (1), minutes (2) or
		/// seconds (3).
		/// </summary>
		public long Between(MIRORELDateTime other, int unit)
		{
			TimeSpan span = dateTime - other.GetDateTime();
			switch (unit)
			{
				case 1:
					return (long)span.TotalHours;
				case 2:
					return (long)span.TotalMinutes;
				case 3:
					return (long)span.TotalSeconds;
				default:
					return (long)span.TotalDays;
			}
		}

		public string ToString(string format)
		{
			return ToString(format, false);
		}

		/// <summary>
		/// Formats with a .NET pattern, or with "@!" codes: @!Y year, @!y two-digit year, @!n month,
		/// @!d day, @!H hour, @!i minute, @!s second, @!.f a dot and the milliseconds; @!t writes
		/// nothing. With gmt the value is written in UTC.
		/// </summary>
		public string ToString(string format, bool gmt)
		{
			DateTime value = gmt ? dateTime.ToUniversalTime() : dateTime;
			if (format == null || format.IndexOf("@!") < 0)
			{
				return new DateValue(value).Format(format);
			}
			StringBuilder text = new StringBuilder();
			for (int index = 0; index < format.Length; index++)
			{
				if (format[index] != '@' || index + 2 >= format.Length || format[index + 1] != '!')
				{
					text.Append(format[index]);
					continue;
				}
				index += 2;
				switch (format[index])
				{
					case 'Y':
						text.Append(value.ToString("yyyy", CultureInfo.InvariantCulture));
						break;
					case 'y':
						text.Append(value.ToString("yy", CultureInfo.InvariantCulture));
						break;
					case 'n':
						text.Append(value.ToString("MM", CultureInfo.InvariantCulture));
						break;
					case 'd':
						text.Append(value.ToString("dd", CultureInfo.InvariantCulture));
						break;
					case 'H':
						text.Append(value.ToString("HH", CultureInfo.InvariantCulture));
						break;
					case 'i':
						text.Append(value.ToString("mm", CultureInfo.InvariantCulture));
						break;
					case 's':
						text.Append(value.ToString("ss", CultureInfo.InvariantCulture));
						break;
					case '.':
						if (index + 1 < format.Length && format[index + 1] == 'f')
						{
							index++;
						}
						text.Append('.').Append(value.ToString("fff", CultureInfo.InvariantCulture));
						break;
					case 't':
						break;
					default:
						text.Append(format[index]);
						break;
				}
			}
			return text.ToString();
		}
	}
}
