using System;

namespace App.Messaging {
    internal
    class DateValue {

        public const string UsDateTimeFormat = "MM/dd/yyyy HH:mm:ss";
        public const string RfcDateShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";
        public const string RfcDateFormat = "ddd, d MMM yyyy HH:mm:ss zzz";
        public const string ShortRfcDateFormat = "d MMM yy HH:mm:ss zzz";
        public const string DayFirstRfcDateFormat = "d MMM yyyy HH:mm:ss zzz";
        public const string DashDateFormat = "dd-MMM-yyyy HH:mm:ss";
        public const string CompactDateFormat = "yyyyMMddHHmmssffff";

        public const string IsoDateFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        internal static object TryParseDate(string text) {
            try {
                return System.DateTime.ParseExact(text, Formats, formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
            } catch {
                return null;
            }
        }

        private static bool IsEmptyDate(System.DateTime date) {
            return date == emptyDate;
        }

        public static string GetNowUsFormatted() {
            return FormatUsDate(UsDateTimeFormat);
        }

        public static string FormatUsDate(string format) {
            return new DateValue().Format(format);
        }

        internal static System.DateTime ParseDate(string text) {
            return ParseDateLenient(text, true);
        }

        internal static System.DateTime ParseDateLenient(string text, bool lenient) {
            return ParseDateWithFormats(text, Formats, lenient);
        }

        internal static System.DateTime ParseDateWithFormats(string text, string[] formats, bool lenient) {
            try {
                return System.DateTime.ParseExact(text, formats, formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
            } catch (Exception) {
            }

            throw new MailException(202, "Date string is in an unknown format.");
        }

        // This returns a string formatted by user-specified format.
        internal static string FormatDateWithOffset(System.DateTime date, string format) {
            try {
                return RegexPattern.Replace(date.ToString(format, formatInfo), "([+-]\\d\\d):(\\d\\d)", "$1$2");
            } catch (Exception) {
            }

            throw new MailException(202, "Could not understand date format string.");
        }

        internal static string ParseLocalDate(string text) {
            int open = text.IndexOf('(');
            int close = text.IndexOf(')');
            if (open > -1 && close > open) {
                // Skip LMT/GMT comments in RFC 1123 format (they are superfluous).
                text = StringHelper.Substring(text, 0, open) + StringHelper.Substring(text, close + 1);
            }

            System.DateTime date = ParseDate(text);
            date = date.ToLocalTime();
            return FormatDateWithOffset(date, UsDateTimeFormat);
        }

        public static string FormatDefaultDate() {
            return FormatUsDate("");
        }

        public static string FormatDateString(string format) {
            return FormatUsDate(format);
        }

        public static int GetLocalOffsetHours(System.DateTime date) {
            return System.TimeZoneInfo.Local.GetUtcOffset(IsEmptyDate(date) ? System.DateTime.Now : date).Hours;
        }

        public static DateValue CreateNow() {
            return new DateValue();
        }

        public DateValue() : this(System.DateTime.Now) {
        }

        public DateValue(System.DateTime date) {
            dateTime = date;
        }

        public DateValue(string text) : this(ParseDate(text)) {
        }

        public DateValue(long milliseconds) {
            // Number of milliseconds since January 1, 1970.
            System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            epoch = epoch.AddMilliseconds(milliseconds);

            dateTime = epoch;
            dateTime = dateTime.ToLocalTime();
        }

        public override string ToString() {
            return this.Format(UsDateTimeFormat);
        }

        public string Format(string format) {
            return FormatDateWithOffset(this.GetValue(), format);
        }

        public System.DateTime GetValue() {
            return dateTime;
        }

        public long ToUnixMilliseconds() {
            System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return (long) (dateTime.ToUniversalTime() - epoch).TotalMilliseconds;
        }

        public string FormatUtc(string format) {
            return FormatDateWithOffset(dateTime.ToUniversalTime(), format);
        }

        public int GetOffsetHours() {
            return GetLocalOffsetHours(this.GetValue());
        }

        public string GetOffsetString() {
            int hours = GetOffsetHours();
            string digits = hours > 0 ? "" + hours : "" + (-hours);

            if (hours <= -10) {
                return "-" + digits + ":00";
            }

            if (hours < 0) {
                return "-0" + digits + ":00";
            }

            if (hours < 10) {
                return "+0" + digits + ":00";
            }

            return "+" + digits + ":00";
        }

        public int GetDay() {
            return dateTime.Day;
        }

        public int GetDayOfWeek() {
            // DayOfWeek starts from SUNDAY
            return (int) dateTime.DayOfWeek;
        }

        public int GetDayOfYear() {
            return dateTime.DayOfYear;
        }

        public int GetHour() {
            return dateTime.Hour;
        }

        public int GetHour24() {
            return dateTime.Hour;
        }

        public int GetMillisecond() {
            return dateTime.Millisecond;
        }

        public int GetMinute() {
            return dateTime.Minute;
        }

        public int GetMonth() {
            // Returns Jan/Dec: 1/12!!
            return dateTime.Month;
        }

        public int GetSecond() {
            return dateTime.Second;
        }

        public int GetYear() {
            return dateTime.Year;
        }

        public DateValue AddDays(int days) {
            dateTime = dateTime.AddDays(days);
            return this;
        }

        public DateValue AddHours(int hours) {
            dateTime = dateTime.AddHours(hours);
            return this;
        }

        public DateValue AddMilliseconds(long milliseconds) {
            dateTime = dateTime.AddMilliseconds(milliseconds);
            return this;
        }

        public DateValue AddMinutes(int minutes) {
            dateTime = dateTime.AddMinutes(minutes);
            return this;
        }

        public DateValue AddMonths(int months) {
            dateTime = dateTime.AddMonths(months);
            return this;
        }

        public DateValue AddSeconds(int seconds) {
            dateTime = dateTime.AddSeconds(seconds);
            return this;
        }

        public DateValue AddYears(int years) {
            dateTime = dateTime.AddYears(years);
            return this;
        }

        public int CompareTo2(DateValue other) {
            return this.GetValue().CompareTo(other.GetValue());
        }

        public DateValue(int year, int month, int day) : this(new System.DateTime(year, month, day)) {
        }

        public DateValue(int year, int month, int day, int hour, int minute, int second) : this(new System.DateTime(year, month, day, hour, minute, second)) {
        }

        public DateValue(int year, int month, int day, int hour, int minute, int second, int millisecond) : this(new System.DateTime(year, month, day, hour, minute, second, millisecond)) {
        }

        /// <summary>
        /// A value of the given DateTime ticks (100 ns since 0001-01-01), in UTC unless local.
        /// </summary>
        public DateValue(long ticks, bool local) : this(new System.DateTime(ticks, local ? System.DateTimeKind.Local : System.DateTimeKind.Utc)) {
        }

        public static DateValue Now() {
            return new DateValue(System.DateTime.Now);
        }

        public static DateValue UtcNow() {
            return new DateValue(System.DateTime.UtcNow);
        }

        public static DateValue FromUnixMilliseconds(long milliseconds, bool local) {
            System.DateTime value = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(milliseconds);
            return new DateValue(local ? value.ToLocalTime() : value);
        }

        public static DateValue FromUnixSeconds(long seconds, bool local) {
            return FromUnixMilliseconds(seconds * 1000L, local);
        }

        // Parsing. A text without a zone is taken as UTC when gmt is set, else as local time.
        // Failures throw MirorelException.

        public static DateValue Parse(string text) {
            return ParseAny(text, null, false, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An empty format accepts any known form.
        /// </summary>
        public static DateValue ParseExact(string text, string format) {
            if (string.IsNullOrEmpty(format)) {
                return Parse(text);
            }
            return ParseAny(text, new string[] { format }, false, System.Globalization.CultureInfo.InvariantCulture, true);
        }

        public static DateValue ParseInvariant(string text, bool gmt) {
            return ParseAny(text, null, gmt, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static DateValue ParseWithCulture(string text, bool gmt, System.Globalization.CultureInfo culture) {
            return ParseAny(text, null, gmt, culture);
        }

        /// <summary>
        /// Parses in the current culture; with toLocal the result is turned into local time.
        /// </summary>
        public static DateValue ParseLocalized(string text, bool gmt, bool toLocal) {
            DateValue value = ParseAny(text, null, gmt, System.Globalization.CultureInfo.CurrentCulture);
            return toLocal ? value.ToLocal() : value;
        }

        /// <summary>
        /// Tries the preferred formats, then the culture's own forms; with isDate only the date is
        /// kept. The two flags before the culture are not used.
        /// </summary>
        public DateValue ParseAnyCore(string text, string[] preferredFormats, bool gmt, bool flag1, bool flag2, System.Globalization.CultureInfo culture, bool isDate) {
            DateValue value = ParseAny(text, preferredFormats, gmt, culture);
            return isDate ? new DateValue(value.dateTime.Date) : value;
        }

        public DateValue ParseCore(string text, bool gmt, System.Globalization.CultureInfo culture) {
            return ParseAny(text, null, gmt, culture);
        }

        private static DateValue ParseAny(string text, string[] formats, bool gmt, System.Globalization.CultureInfo culture) {
            return ParseAny(text, formats, gmt, culture, false);
        }

        private static DateValue ParseAny(string text, string[] formats, bool gmt, System.Globalization.CultureInfo culture, bool formatsOnly) {
            System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.AllowWhiteSpaces
                | (gmt ? System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal : System.Globalization.DateTimeStyles.AssumeLocal);
            System.DateTime result;
            if (text != null) {
                if (formats != null) {
                    foreach (string format in formats) {
                        if (!string.IsNullOrEmpty(format) && System.DateTime.TryParseExact(text, format, culture, styles, out result)) {
                            return new DateValue(result);
                        }
                    }
                }
                if (!formatsOnly) {
                    if (System.DateTime.TryParse(text, culture, styles, out result)) {
                        return new DateValue(result);
                    }
                    if (System.DateTime.TryParseExact(text, Formats, formatInfo, styles, out result)) {
                        return new DateValue(result);
                    }
                }
            }
            throw new MirorelException("ParseException", "Error parsing date value [" + text + "].");
        }

        // Reading and converting.

        public System.DateTime GetDateTime() {
            return dateTime;
        }

        public long GetTicks() {
            return dateTime.Ticks;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public long GetUnixTime() {
            return ToUnixMilliseconds() / 1000L;
        }

        public DateValue ToUtc() {
            return new DateValue(dateTime.ToUniversalTime());
        }

        public DateValue ToLocal() {
            return new DateValue(dateTime.ToLocalTime());
        }

        /// <summary>
        /// The same clock time taken as stated at the given offset from UTC, turned into UTC.
        /// </summary>
        public DateValue ToOffsetBy(int hours, int minutes, int seconds) {
            System.DateTime utc = System.DateTime.SpecifyKind(dateTime, System.DateTimeKind.Utc);
            return new DateValue(utc - new System.TimeSpan(hours, minutes, seconds));
        }

        public string ToShortDateString() {
            return dateTime.ToShortDateString();
        }

        public int GetDaysInMonth() {
            return System.DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
        }

        /// <summary>
        /// The week of the year, weeks starting on Sunday and week 1 holding January 1.
        /// </summary>
        public int GetWeekOfYear() {
            return System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dateTime, System.Globalization.CalendarWeekRule.FirstDay, System.DayOfWeek.Sunday);
        }

        /// <summary>
        /// Monday is 1, Sunday 7.
        /// </summary>
        public int GetIsoDayOfWeek() {
            int day = (int)dateTime.DayOfWeek;
            return day == 0 ? 7 : day;
        }

        public int GetIsoWeekOfYear() {
            // The ISO week is the one holding this week's Thursday.
            System.DateTime thursday = dateTime.Date.AddDays(4 - GetIsoDayOfWeek());
            return (thursday.DayOfYear - 1) / 7 + 1;
        }

        public int GetIsoWeekYear() {
            return dateTime.Date.AddDays(4 - GetIsoDayOfWeek()).Year;
        }

        public DateValue AddLongMilliseconds(long milliseconds) {
            dateTime = dateTime.AddTicks(milliseconds * System.TimeSpan.TicksPerMillisecond);
            return this;
        }

        public DateValue AddLongSeconds(long seconds) {
            dateTime = dateTime.AddTicks(seconds * System.TimeSpan.TicksPerSecond);
            return this;
        }

        public int CompareTo(DateValue other) {
            return CompareTo2(other);
        }

        /// <summary>
        /// The number of unit boundaries from start to this value (negative when start is later):
        /// 0 days, 1 hours, 2 minutes, 3 seconds, 4 milliseconds, 5 weeks (from Sunday), 6 months,
        /// 7 quarters, 8 years.
        /// </summary>
        public long DifferenceIn(DateValue start, int unit) {
            System.DateTime to = dateTime;
            System.DateTime from = start.dateTime;
            switch (unit) {
                case 0:
                    return (long)(to.Date - from.Date).TotalDays;
                case 1:
                    return to.Ticks / System.TimeSpan.TicksPerHour - from.Ticks / System.TimeSpan.TicksPerHour;
                case 2:
                    return to.Ticks / System.TimeSpan.TicksPerMinute - from.Ticks / System.TimeSpan.TicksPerMinute;
                case 3:
                    return to.Ticks / System.TimeSpan.TicksPerSecond - from.Ticks / System.TimeSpan.TicksPerSecond;
                case 4:
                    return to.Ticks / System.TimeSpan.TicksPerMillisecond - from.Ticks / System.TimeSpan.TicksPerMillisecond;
                case 5:
                    return (long)(to.Date.AddDays(-(int)to.DayOfWeek) - from.Date.AddDays(-(int)from.DayOfWeek)).TotalDays / 7;
                case 6:
                    return (to.Year - from.Year) * 12L + to.Month - from.Month;
                case 7:
                    return (to.Year - from.Year) * 4L + (to.Month - 1) / 3 - (from.Month - 1) / 3;
                case 8:
                    return to.Year - from.Year;
                default:
                    throw new System.ArgumentOutOfRangeException("unit");
            }
        }

        // Formatting. With utc set the value is turned into UTC first.

        public string FormatCulture(string format, bool utc, System.Globalization.CultureInfo culture) {
            return (utc ? dateTime.ToUniversalTime() : dateTime).ToString(format, culture);
        }

        public string FormatInvariant(string format, bool utc) {
            return FormatCulture(format, utc, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats the value as the clock reads in the named zone: a system time zone id, or JST
        /// (UTC+9, no daylight saving). The utc flag makes no difference here.
        /// </summary>
        public string FormatWithZone(string format, bool utc, System.Globalization.CultureInfo culture, string zone) {
            System.TimeZoneInfo target = "JST".Equals(zone)
                ? System.TimeZoneInfo.CreateCustomTimeZone("JST", System.TimeSpan.FromHours(9), "JST", "JST")
                : System.TimeZoneInfo.FindSystemTimeZoneById(zone);
            System.DateTime utcValue = dateTime.ToUniversalTime();
            return System.TimeZoneInfo.ConvertTimeFromUtc(utcValue, target).ToString(format, culture);
        }

        public static string[] Formats = { RfcDateShortYearFormat, RfcDateFormat, ShortRfcDateFormat, DayFirstRfcDateFormat, UsDateTimeFormat, "ddd, d MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss zz", "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yy HH:mm:ss z", "ddd, d MMM yyyy HH:mm:ss z", "ddd, dd MMM yyyy HH:mm:ss \'GMT\'", "dddd, MMMM dd, yyyy h:mm:ss tt", "dddd, MMMM dd yyyy h:mm tt", "R", "s", "U", "u", "G", "g", "F", "f", "yyMMddHHmmssZ", "yyyyMMddHHmmssZ", "yyMMddHHmmsszzzz", "yyyyMMddHHmmsszzzz", CompactDateFormat, DashDateFormat};
        protected System.DateTime dateTime;

        private static System.Globalization.DateTimeFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US").DateTimeFormat;
        private static System.DateTime emptyDate = new System.DateTime(0);
    }
}
