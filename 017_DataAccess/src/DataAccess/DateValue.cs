/*
 * Wraps one DateTime in a mutable value that can be built from the current time, a DateTime, text,
 * or Unix milliseconds, and turned back into formatted text or milliseconds. Parsing and
 * formatting share static state that the static constructor sets up once: a 28-entry pattern list
 * for exact parsing and a DateTimeFormatInfo taken from a culture resolved at startup. Parsing can
 * shift the result by one hour when the parsed date's daylight-saving state differs from the
 * current moment's, gated by a flag and a registry value. Parse and format failures surface as
 * AppException with code 202, and the Add methods change the instance in place and return it for
 * chaining.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace DataAccess
{
    /// <summary>
    /// Holds its instant inside a ListViewAdapter.Timestamp; every read and write of the value goes
    /// through timestamp.Time.
    /// </summary>
    internal sealed class DateValue
    {
        /// <summary>
        /// Public and writable, so ParseDate uses whatever array is stored here at call time;
        /// DateTime.ParseExact tries the entries in turn and accepts the first that matches.
        /// </summary>
        public static string[] FormatPatterns;
        /// <summary>
        /// Shared by ParseExact and FormatDate so text is read and written under the same culture
        /// rules.
        /// </summary>
        private static DateTimeFormatInfo formatInfo;
        private static DateTime zeroDate;

        private ListViewAdapter.Timestamp timestamp = new ListViewAdapter.Timestamp();

        static DateValue()
        {
            QueryNormalizer2.RegisterResourceResolver();
            // The size must cover indices 0 to 27 assigned below; an assignment past index 27
            // would throw inside the static constructor and make the whole type fail to
            // initialize.
            string[] patterns = new string[28];
            patterns[0] = DaemonDataSourceFactory.ResolveName('A', 8, 1485141773, typeof(TodayFormula));
            patterns[1] = DaemonDataSourceFactory.ResolveName('y', 3, 1485141073, typeof(ConditionNormalizer2));
            patterns[2] = nsoftware.IPWorks.ECertMgr.DecodeString(9, 0, 675233574);
            patterns[3] = MelmeTro.Formatters.toitalic.DecodeString(991517532, 'Ì', 6);
            patterns[4] = DaemonDataSourceFactory.ResolveName('Ö', 8, 1485140367, typeof(ItemQueue2<>));
            patterns[5] = TDS.Core.TDS_Token.DecodeCachedString(typeof(Md4HashAlgorithm), 1, 1094165736);
            patterns[6] = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteDataReader), 1, 1094165430);
            patterns[7] = DaemonDataSourceFactory.ResolveName('B', 2, 1485141767, typeof(MySQL.Core.MySqlErrorPacket));
            patterns[8] = DaemonDataSourceFactory.ResolveName('p', 4, 1485141078, typeof(RsaPublicKeyLoader));
            patterns[9] = ResponseParser.DecodeStringFromTable(2, 851920479, '\u000E');
            patterns[10] = DaemonDataSourceFactory.ResolveName('y', 3, 1485172347, typeof(LogWriterBase));
            patterns[11] = StringResolver.DecodeString(7L, null, 994137685, 2);
            patterns[12] = ReturnValueCommand.DecodeTableEntry(1079443436, 24, 6, 14L);
            patterns[13] = MelmeTro.core.MIMEPart.DecodeString(null, 0, '?', 278923110);
            patterns[14] = MelmeTro.core.ConnectionOption.DecodeString(0, 1116022043, 1);
            patterns[15] = DaemonDataSourceFactory.ResolveName('þ', 1, 1485120652, typeof(TableCollectingVisitor));
            patterns[16] = MelmeTro.Formatters.toitalic.DecodeString(991559545, '\t', 5);
            patterns[17] = StringResolver.DecodeString(11L, null, 994161743, 6);
            patterns[18] = StringResolver.DecodeString(1L, null, 994178325, 0);
            patterns[19] = ResponseParser.DecodeStringFromTable(0, 851937330, '\u0083');
            patterns[20] = DaemonDataSourceFactory.ResolveName('ß', 6, 1485172315, typeof(MelmeTro.Formatters.endswith2));
            patterns[21] = MelmeTro.core.MIMEPart.DecodeString(null, 6, '7', 278968155);
            patterns[22] = ReturnValueCommand.DecodeTableEntry(1079439371, 23, 0, 8L);
            patterns[23] = MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ß', 278923079);
            patterns[24] = ResponseParser.DecodeStringAlternate(2, 333547909, '\u0013');
            patterns[25] = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CCmdTypes), 6, 1094134495);
            patterns[26] = nsoftware.IPWorks.ECertMgr.DecodeString(5, 3, 675233629);
            patterns[27] = nsoftware.IPWorks.ECertMgr.DecodeString(2, 0, 675232933);
            FormatPatterns = patterns;
            // The culture name is resolved at runtime; a name CultureInfo does not recognise would
            // throw here and fail type initialization.
            formatInfo = new CultureInfo(MelmeTro.core.MIMEPart.DecodeString(null, 8, '{', 278984781)).DateTimeFormat;
            zeroDate = new DateTime(0L);
        }

        /// <summary>
        /// Captures the local current time once; the stored value does not advance afterwards.
        /// </summary>
        public DateValue() : this(DateTime.Now)
        {
        }

        public DateValue(DateTime value)
        {
            timestamp.Time = value;
        }

        /// <summary>
        /// Goes through ParseDate, so the daylight-saving adjustment may apply, and unparseable
        /// text throws AppException 202.
        /// </summary>
        public DateValue(string text) : this(ParseDate(text))
        {
        }

        /// <summary>
        /// Reads the number as milliseconds after 1970-01-01 UTC and stores it as local time; for
        /// example 86400000 gives 1970-01-02 00:00 UTC shown in the machine's zone, and negative
        /// values fall before 1970.
        /// </summary>
        public DateValue(long milliseconds)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            epoch = epoch.AddMilliseconds(milliseconds);
            timestamp.Time = epoch.ToLocalTime();
        }

        public static string FormatValue(string format)
        {
            return new DateValue().FormatAs(format);
        }

        internal static DateTime ParseDate(string text)
        {
            return ParseDateStrict(text, true);
        }

        internal static DateTime ParseDateStrict(string text, bool adjust)
        {
            return ParseExact(text, FormatPatterns, adjust);
        }

        /// <summary>
        /// Any exception from DateTime.ParseExact becomes AppException 202, while exceptions in the
        /// adjustment step are swallowed, so the parsed date is still returned, just unadjusted.
        /// </summary>
        internal static DateTime ParseExact(string text, string[] formats, bool adjust)
        {
            DateTime result;
            try
            {
                result = DateTime.ParseExact(text, formats, formatInfo, DateTimeStyles.AllowWhiteSpaces);
                // Adjustment runs only when the caller asks for it and DataChannelBase.IsFlagSet()
                // returns false.
                if (adjust && !DataChannelBase.IsFlagSet())
                {
                    try
                    {
                        // A missing key leaves the result unchanged.
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(ResponseParser.DecodeStringAlternate(4, 333547196, 'O'));
                        if (key != null)
                        {
                            // A missing value defaults to 0, so adjustment stays on; only the
                            // value 1 turns it off, and a non-int value makes the cast throw into
                            // the empty catch below.
                            bool disabled = (int)key.GetValue(MelmeTro.Formatters.toitalic.DecodeString(991511664, 'p', 1), 0) == 1;
                            if (!disabled)
                            {
                                TimeZone zone = TimeZone.CurrentTimeZone;
                                // Compares the daylight-saving state of the parsed moment with
                                // that of now: a summer date parsed while standard time is in
                                // force loses one hour, the opposite case gains one, and equal
                                // states leave it unchanged.
                                if (zone.IsDaylightSavingTime(result) && !zone.IsDaylightSavingTime(DateTime.Now))
                                {
                                    result = result.AddHours(-1d);
                                }
                                else if (!zone.IsDaylightSavingTime(result) && zone.IsDaylightSavingTime(DateTime.Now))
                                {
                                    result = result.AddHours(1d);
                                }
                            }
                            key.Close();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                throw new AppException(202, ReturnValueCommand.DecodeTableEntry(1079443310, 17, 1, 7L));
            }
            return result;
        }

        internal static string FormatDate(DateTime value, string format)
        {
            string result;
            try
            {
                // Formats with the shared culture info, then the result passes through one pattern
                // replacement before being returned.
                string text = value.ToString(format, formatInfo);
                result = PatternMatcher3.ReplacePattern(text, ReturnValueCommand.DecodeTableEntry(1079443381, 22, 3, 10L), MelmeTro.core.ConnectionOption.DecodeString(7, 1116051792, 4));
            }
            catch (Exception)
            {
                throw new AppException(202, MelmeTro.core.MIMEPart.DecodeString(null, 8, 'ð', 278922980));
            }
            return result;
        }

        /// <summary>
        /// Removes from the first '(' through the first ')' when that ')' comes after it, so "A (B)
        /// C" becomes "A  C"; otherwise the text is parsed as is. The parsed value is converted to
        /// local time, where an Unspecified Kind is treated as UTC, and then reformatted with a
        /// fixed pattern.
        /// </summary>
        internal static string ExtractParenthesizedDate(string text)
        {
            int open = text.IndexOf('(');
            int close = text.IndexOf(')');
            if (open > -1 && close > open)
            {
                text = string.Concat(StringDecoder.Substring(text, 0, open), StringDecoder.SubstringFrom(text, close + 1));
            }
            DateTime date = ParseDate(text);
            date = date.ToLocalTime();
            return FormatDate(date, DaemonDataSourceFactory.ResolveName('®', 5, 1485140354, typeof(CryptoHelper)));
        }

        public static string GetLabel()
        {
            return FormatValue(DaemonDataSourceFactory.ResolveName('\u009C', 8, 1485141082, typeof(MelmeTro.core.ADOValuesModifier)));
        }

        public static DateValue Create()
        {
            return new DateValue();
        }

        /// <summary>
        /// Formats with one fixed pattern, so output depends on the shared culture info.
        /// </summary>
        public override string ToString()
        {
            return FormatAs(DaemonDataSourceFactory.ResolveName('\u009E', 4, 1485140355, typeof(EvdeFen.Functions.JSON_MAX)));
        }

        public string FormatAs(string format)
        {
            return FormatDate(GetDate(), format);
        }

        public DateTime GetDate()
        {
            return timestamp.Time;
        }

        /// <summary>
        /// Inverse of the milliseconds constructor: a value built from 1500 returns 1500. The cast
        /// drops fractional milliseconds toward zero.
        /// </summary>
        public long ToUnixMilliseconds()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan span = timestamp.Time.ToUniversalTime() - epoch;
            return (long)span.TotalMilliseconds;
        }

        /// <summary>
        /// Converts the stored time to UTC before formatting.
        /// </summary>
        public string FormatLocal(string format)
        {
            return FormatDate(timestamp.Time.ToUniversalTime(), format);
        }

        /// <summary>
        /// Passes the stored time by reference, so ValueConverter3.DateDigitSum can read or change
        /// timestamp.Time directly.
        /// </summary>
        public int GetYear()
        {
            return ValueConverter3.DateDigitSum(ref timestamp.Time, 743, 'ˢ');
        }

        public int GetMonth()
        {
            return ValueConverter3.DateDigitSum(ref timestamp.Time, 141, '\u0089');
        }

        /// <summary>
        /// Changes this instance and returns it for chaining; a result outside DateTime's range
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public DateValue AddMilliseconds(long milliseconds)
        {
            timestamp.Time = timestamp.Time.AddMilliseconds(milliseconds);
            return this;
        }

        public DateValue AddDays(int days)
        {
            timestamp.Time = timestamp.Time.AddDays(days);
            return this;
        }

        /// <summary>
        /// Compares the stored times by ticks only, ignoring their Kind; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(DateValue other)
        {
            DateTime date = GetDate();
            return date.CompareTo(other.GetDate());
        }
    }
}
