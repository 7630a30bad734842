using System;

namespace App.Messaging {
    internal
    sealed
    class DateTimeValue {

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
                return System.DateTime.ParseExact(text, Formats, (System.IFormatProvider) formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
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
            return new DateTimeValue().Format(format);
        }

        internal static System.DateTime ParseDate(string text) {
            return ParseDateLenient(text, true);
        }

        internal static System.DateTime ParseDateLenient(string text, bool lenient) {
            return ParseDateWithFormats(text, Formats, lenient);
        }

        internal static System.DateTime ParseDateWithFormats(string text, string[] formats, bool lenient) {
            try {
                return System.DateTime.ParseExact(text, formats, (System.IFormatProvider) formatInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
            } catch (Exception) {
            }

            throw new MailException(202, "Date string is in an unknown format.");
        }

        // This returns a string formatted by user-specified format.
        internal static string FormatDateWithOffset(System.DateTime date, string format) {
            try {
                return RegexPattern.Replace(date.ToString(format, (System.IFormatProvider) formatInfo), "([+-]\\d\\d):(\\d\\d)", "$1$2");
            } catch (Exception) {
            }

            throw new MailException(202, "Could not understand date format string.");
        }

        internal static string ParseLocalDate(string text) {
            int open = text.IndexOf('(');
            int close = text.IndexOf(')');
            if (open > -1 && close > open) {
                // Skip LMT/GMT comments in RFC 1123 format (they are superfluous).
                text = StringHelper.r(text, 0, open) + StringHelper.i(text, close + 1);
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

        public static DateTimeValue CreateNow() {
            return new DateTimeValue();
        }

        public DateTimeValue() : this(System.DateTime.Now) {
        }

        public DateTimeValue(System.DateTime date) {
            dateTime = date;
        }

        public DateTimeValue(string text) : this(ParseDate(text)) {
        }

        public DateTimeValue(long milliseconds) {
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

        public DateTimeValue AddDays(int days) {
            dateTime = dateTime.AddDays(days);
            return this;
        }

        public DateTimeValue AddHours(int hours) {
            dateTime = dateTime.AddHours(hours);
            return this;
        }

        public DateTimeValue AddMilliseconds(long milliseconds) {
            dateTime = dateTime.AddMilliseconds(milliseconds);
            return this;
        }

        public DateTimeValue AddMinutes(int minutes) {
            dateTime = dateTime.AddMinutes(minutes);
            return this;
        }

        public DateTimeValue AddMonths(int months) {
            dateTime = dateTime.AddMonths(months);
            return this;
        }

        public DateTimeValue AddSeconds(int seconds) {
            dateTime = dateTime.AddSeconds(seconds);
            return this;
        }

        public DateTimeValue AddYears(int years) {
            dateTime = dateTime.AddYears(years);
            return this;
        }

        public int CompareTo2(DateTimeValue other) {
            return this.GetValue().CompareTo(other.GetValue());
        }

        public static string[] Formats = { RfcDateShortYearFormat, RfcDateFormat, ShortRfcDateFormat, DayFirstRfcDateFormat, UsDateTimeFormat, "ddd, d MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss zz", "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yy HH:mm:ss z", "ddd, d MMM yyyy HH:mm:ss z", "ddd, dd MMM yyyy HH:mm:ss \'GMT\'", "dddd, MMMM dd, yyyy h:mm:ss tt", "dddd, MMMM dd yyyy h:mm tt", "R", "s", "U", "u", "G", "g", "F", "f", "yyMMddHHmmssZ", "yyyyMMddHHmmssZ", "yyMMddHHmmsszzzz", "yyyyMMddHHmmsszzzz", CompactDateFormat, DashDateFormat};
        private System.DateTime dateTime;

        private static System.Globalization.DateTimeFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US").DateTimeFormat;
        private static System.DateTime emptyDate = new System.DateTime(0);
    }
}
