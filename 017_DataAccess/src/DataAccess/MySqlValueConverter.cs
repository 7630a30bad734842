/*
 * Converts values between text, boxed CLR values and a binary field layout, with small integer
 * type codes choosing the form. ConvertStringToValue parses text through the Parse*OrDefault
 * helpers, WriteParameterValue serializes the boxed result to a CoreWriter, and ReadFieldValue
 * reads values back from a BytesReader. GetTypeIdFromName and GetMySqlTypeCode map type names and
 * internal ids to codes, while BuildDisplayString, ExtractStringWithBounds and
 * ConvertValueToString give per-type strings. The only shared state is UnixEpoch, set once in the
 * static constructor and used as the fallback for unparseable dates. Parse and I/O exceptions are
 * caught here and become defaults or null instead of propagating.
 */
namespace DataAccess
{
    /// <summary>
    /// Has only static members and no instance state, so callers use it without constructing it.
    /// </summary>
    internal sealed class MySqlValueConverter
    {
        /// <summary>
        /// Fallback result when date text cannot be parsed. It is public and not readonly, so
        /// assigning it changes the fallback for every later conversion in this class.
        /// </summary>
        public static MySQL.Core.MySqlDateTime UnixEpoch;

        /// <summary>
        /// Runs once, before the first use of any static member; the registration call happens
        /// before UnixEpoch is assigned.
        /// </summary>
        static MySqlValueConverter()
        {
            QueryNormalizer2.RegisterResourceResolver();
            UnixEpoch = new MySQL.Core.MySqlDateTime(1970, 1, 1, 0, 0, 0);
        }

        /// <summary>
        /// Picks a fixed string per type code, and for some codes builds it from size. Codes 10, 11
        /// and 12 share one result, and every code not listed, such as 1, 2 or 4, gets the string
        /// at the end.
        /// </summary>
        public static string BuildDisplayString(int type, int size, bool variable)
        {
            switch (type)
            {
                case 16:
                    // The test is strictly greater: with variable true, size 600 takes the fixed
                    // string, but size 512 still goes to the formatted branch, which inserts size
                    // into a template.
                    return variable && size > 512
                        ? MelmeTro.Formatters.toitalic.DecodeString(991548389, 'Ð', 2)
                        : ValueConverter.Format<object, string>(ReturnValueCommand.DecodeTableEntry(1079457142, 5, 1, 6L), (object)size, 712, 'ʅ');

                case 8:
                    return ResponseParser.DecodeStringFromTable(8, 851934542, 'x');

                case 7:
                    return ResponseParser.DecodeStringFromTable(6, 851934544, 'Ø');

                case 10:
                case 11:
                case 12:
                    return TDS.Core.TDS_Token.DecodeCachedString(typeof(AggregateOperator.SumAccumulator), 2, 1094136082);

                case 6:
                    return ReturnValueCommand.DecodeTableEntry(1079457944, 19, 1, 10L);

                case 5:
                    // This branch passes size as the first decode argument, so its result can vary
                    // with size.
                    return MelmeTro.core.ConnectionOption.DecodeString(size, 1116023040, 1);

                case 3:
                    return TDS.Core.TDS_Token.DecodeCachedString(typeof(ChecksumWriter), 5, 1094136075);
            }
            return MelmeTro.Formatters.toitalic.DecodeString(991548385, '¿', 6);
        }

        /// <summary>
        /// Fills ai[0] and ai[1] with a pair of numbers for the type and returns a string. Listed
        /// types need ai to hold at least two elements, or the writes throw; other types leave ai
        /// untouched, so it may be null for them. Pairs: 16, 5 and 6 give (-1, -1); 7 and 8 give
        /// (10, 5); 10 to 12 give (10, 0); 3 gives (1, -1).
        /// </summary>
        public static string ExtractStringWithBounds(int type, int[] ai)
        {
            switch (type)
            {
                case 16:
                    ai[0] = -1;
                    ai[1] = -1;
                    return MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u0012', 278969502);

                case 8:
                    ai[0] = 10;
                    ai[1] = 5;
                    return ResponseParser.DecodeStringAlternate(8, 333518546, 'Ë');

                case 7:
                    ai[0] = 10;
                    ai[1] = 5;
                    return nsoftware.IPWorks.ECertMgr.DecodeString(1, 6, 675252555);

                case 10:
                case 11:
                case 12:
                    ai[0] = 10;
                    ai[1] = 0;
                    return ResponseParser.DecodeStringFromTable(6, 851954505, 'Â');

                case 5:
                    ai[0] = -1;
                    ai[1] = -1;
                    // The first decode argument is type, which here is always 5.
                    return MelmeTro.core.ConnectionOption.DecodeString(type, 1116023040, 1);

                case 6:
                    ai[0] = -1;
                    ai[1] = -1;
                    return ReturnValueCommand.DecodeTableEntry(1079457946, 25, 3, 1L);

                case 3:
                    ai[0] = 1;
                    ai[1] = -1;
                    return MelmeTro.core.MIMEPart.DecodeString(null, 1, '<', 278967266);
            }
            // Reached for unlisted types without touching ai.
            return MelmeTro.Formatters.toitalic.DecodeString(991548385, '|', 6);
        }

        /// <summary>
        /// Maps one integer code to another through a fixed table. Several inputs share an output:
        /// 2 and 3 both give 1, and 4, 9, 14 and 16 give 253.
        /// </summary>
        public static int GetMySqlTypeCode(int type)
        {
            int result;

            switch (type)
            {
                case 1:
                    result = 252;
                    break;

                case 2:
                    result = 1;
                    break;

                case 3:
                    result = 1;
                    break;

                case 4:
                    result = 253;
                    break;

                case 5:
                    result = 10;
                    break;

                case 6:
                    result = 7;
                    break;

                case 7:
                    result = 0;
                    break;

                case 8:
                    result = 5;
                    break;

                case 9:
                    result = 253;
                    break;

                case 10:
                    result = 2;
                    break;

                case 11:
                    result = 3;
                    break;

                case 12:
                    result = 8;
                    break;

                case 13:
                    result = 4;
                    break;

                case 14:
                    result = 253;
                    break;

                case 16:
                    result = 253;
                    break;

                case 17:
                    result = 11;
                    break;

                // Any code not listed, including 0, 15 and negatives, also maps to 253.
                default:
                    result = 253;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps a type name to a code. It upper-cases the text first, then tests fixed names in
        /// order and returns on the first match, so earlier tests take priority. Unknown names give
        /// 253.
        /// </summary>
        public static int GetTypeIdFromName(string text)
        {
            string typeName = MelmeTro.core.InfoConsts.ToUpperText<string>(text, 393, 'ư') as string;
            // When the upper-cased name passes this StringMatcher3 check, it is replaced by
            // GetSubstring(typeName, 7), and every comparison below sees that shortened form.
            if (StringMatcher3.Matches<string, string>(typeName, StringResolver.DecodeString(8L, null, 994097146, 4), 'ʏ', '˯'))
            {
                typeName = MelmeTro.core.j2cs.Converter.GetSubstring(typeName, 7);
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, ResponseParser.DecodeStringFromTable(4, 851956699, 'Y'), 'Ϥ', 'Ί'))
            {
                return 253;
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, nsoftware.IPWorks.ECertMgr.DecodeString(14, 4, 675254186), '\u0097', 'ù'))
            {
                return 5;
            }

            // Three different names map to the same result, 3.
            if (SmpSessionTable.KeysEqual<string, string>(typeName, StringResolver.DecodeString(11L, null, 994161472, 5), 'ı', 'ş')
                || SmpSessionTable.KeysEqual<string, string>(typeName, nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675244305), '\u009D', 'ó')
                || SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.Formatters.toitalic.DecodeString(991554926, 'B', 5), 'ö', '\u0098'))
            {
                return 3;
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u009A', 278969179), '\u0006', 'h'))
            {
                return 8;
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, TDS.Core.TDS_Token.DecodeCachedString(typeof(SubExpressionWrapper), 2, 1094168006), 'ϵ', 'Λ'))
            {
                return 12;
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, nsoftware.IPWorks.ECertMgr.DecodeString(2, 0, 675253966), 'Ã', '\u00AD'))
            {
                return 7;
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.core.MIMEPart.DecodeString(null, 8, 'T', 278967281), 'Ȥ', 'Ɋ'))
            {
                return 10;
            }

            // Two names give 1, and the pair at the next test both give 2.
            if (SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.Formatters.toitalic.DecodeString(991534322, 'á', 4), 'ύ', 'Σ')
                || SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.core.ConnectionOption.DecodeString(12, 1116022857, 7), '\u0017', 'y'))
            {
                return 1;
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, ResponseParser.DecodeStringFromTable(0, 851954668, '®'), 'Ɯ', 'ǲ'))
            {
                return 4;
            }

            if (SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.core.MIMEPart.DecodeString(null, 8, 'ã', 278969179), 'ǰ', 'ƞ')
                || SmpSessionTable.KeysEqual<string, string>(typeName, MelmeTro.core.MIMEPart.DecodeString(null, 3, 'U', 278937926), 'ȇ', 'ɩ'))
            {
                return 2;
            }

            // The last two tests call string.Equals directly, which is ordinal and case-sensitive,
            // rather than the KeysEqual helper used above.
            if (typeName.Equals(ResponseParser.DecodeStringAlternate(8, 333518781, '\\')))
            {
                return 11;
            }

            if (typeName.Equals(MelmeTro.Formatters.toitalic.DecodeString(991548673, '"', 8)))
            {
                return 0;
            }

            return 253;
        }

        /// <summary>
        /// Parses value with ConvertStringToValue and writes it in the layout for format. The casts
        /// below rely on the exact boxed type that method returns for each format. Any exception
        /// ends the write silently, and formats with no case here, such as 252, write nothing.
        /// </summary>
        public static void WriteParameterValue(int format, Remote.Common.CoreWriter writer, System.Text.Encoding encoding, string value)
        {
            try
            {
                object obj = ConvertStringToValue(format, value);
                switch (format)
                {
                    case 1:
                        // Works because format 1 boxes a byte; unboxing needs the exact type.
                        writer.Write1Byte((byte)obj);
                        break;
                    case 2:
                    case 13:
                        // A boxed short cannot be unboxed as int, so Convert.ToInt32 widens it
                        // before the two-byte write.
                        writer.Write2Bytes_LE(System.Convert.ToInt32(obj));
                        break;
                    case 3:
                    case 9:
                        // Formats 3 and 9 box an int, so a direct unbox works.
                        writer.Write4Bytes_LE((int)obj);
                        break;
                    case 4:
                        writer.WriteFloat_BE((float)obj);
                        break;
                    case 5:
                        writer.WriteDouble_BE((double)obj);
                        break;
                    case 8:
                        writer.Write8Bytes_LE((long)obj);
                        break;
                    case 10:
                        {
                            var mySQL_Date = (MySQL.Core.MySqlDateTime)obj;
                            // Date layout: a length byte of 4, then a two-byte little-endian year,
                            // a month byte and a day byte. For example, 2024-03-05 gives 4, 0xE8
                            // 0x07, 3, 5.
                            writer.Write1Byte(4);
                            writer.Write2Bytes_LE(mySQL_Date.GetYear());
                            writer.Write1Byte(mySQL_Date.GetMonth());
                            writer.Write1Byte(mySQL_Date.GetDay());
                            break;
                        }
                    case 7:
                    case 12:
                        {
                            var mySQL_Date = (MySQL.Core.MySqlDateTime)obj;
                            // Always writes the full form with length 11: seven bytes of date and
                            // time plus four bytes of fraction, even when the time is midnight.
                            writer.Write1Byte(11);
                            writer.Write2Bytes_LE(mySQL_Date.GetYear());
                            writer.Write1Byte(mySQL_Date.GetMonth());
                            writer.Write1Byte(mySQL_Date.GetDay());
                            writer.Write1Byte(mySQL_Date.GetHour());
                            writer.Write1Byte(mySQL_Date.GetMinute());
                            writer.Write1Byte(mySQL_Date.GetSecond());
                            // The fraction is the millisecond value times 1000, so 250 ms is
                            // written as 250000.
                            writer.Write4Bytes_LE(mySQL_Date.GetMillisecond() * 1000);
                            break;
                        }
                    case 11:
                        {
                            var mySQL_Date = (MySQL.Core.MySqlDateTime)obj;
                            // Length 12, then five zero bytes in the positions ReadFieldValue
                            // skips. A value therefore round-trips only its hour, minute and
                            // second.
                            writer.Write1Byte(12);
                            writer.WriteBytes(new byte[5]);
                            writer.Write1Byte(mySQL_Date.GetHour());
                            writer.Write1Byte(mySQL_Date.GetMinute());
                            writer.Write1Byte(mySQL_Date.GetSecond());
                            writer.Write4Bytes_LE(mySQL_Date.GetMillisecond() * 1000);
                            break;
                        }
                    case 15:
                    case 253:
                    case 254:
                        // Format 15, 253 and 254 values are written as length-prefixed strings in
                        // the given encoding.
                        PacketSerializer.WriteLengthEncodedString(writer, (string)obj, encoding);
                        break;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Reads one value in the layout for format and returns it boxed. Unknown formats and any
        /// exception during the read give null, so a failed read looks the same as an unsupported
        /// format.
        /// </summary>
        public static object ReadFieldValue(int format, Remote.Common.BytesReader reader, System.Text.Encoding encoding)
        {
            try
            {
                switch (format)
                {
                    case 1:
                        return reader.Read1Byte();
                    case 2:
                        return reader.Read2Bytes_LE();
                    case 3:
                        return reader.Read4Bytes_LE();
                    case 4:
                        // Four raw bytes are decoded as a little-endian float; the next case does
                        // the same with eight bytes for a double.
                        return Remote.Common.CoreReader.Bytes2Float_LE(reader.ReadBytes(4));
                    case 5:
                        return Remote.Common.CoreReader.Bytes2Double_LE(reader.ReadBytes(8));
                    case 8:
                        return reader.Read8Bytes_LE();
                    case 15:
                    case 252:
                    case 253:
                    case 254:
                        // Code 252 is read here as a string, although WriteParameterValue has no
                        // case for it.
                        return PacketSerializer.ReadLengthEncodedString((Remote.Common.CoreReader)reader, encoding);
                    case 10:
                        {
                            // Discards the length byte and then always reads exactly four bytes:
                            // year, month and day.
                            reader.Read1Byte();
                            int year = reader.Read2Bytes_LE();
                            int month = reader.Read1Byte();
                            int day = reader.Read1Byte();
                            return new MySQL.Core.MySqlDateTime(year, month, day);
                        }
                    case 11:
                        {
                            // Reads the length byte, then skips the sign byte and the four-byte day
                            // count. Any day part of the TIME value is therefore dropped, and only
                            // hour, minute and second survive.
                            int length = reader.Read1Byte();
                            int hour = 0, minute = 0, second = 0;
                            if (length >= 8)
                            {
                                reader.ReadBytes(5);
                                hour = reader.Read1Byte();
                                minute = reader.Read1Byte();
                                second = reader.Read1Byte();
                            }
                            if (length >= 12)
                            {
                                reader.Read4Bytes_LE();
                            }
                            return new MySQL.Core.MySqlDateTime(1970, 1, 1, hour, minute, second);
                        }
                    case 7:
                    case 12:
                        {
                            // The length byte decides which fields follow, so the shorter
                            // DATETIME forms keep the reader in step with the packet.
                            int length = reader.Read1Byte();
                            int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                            if (length >= 4)
                            {
                                year = reader.Read2Bytes_LE();
                                month = reader.Read1Byte();
                                day = reader.Read1Byte();
                            }
                            // Example: a length of 7 reads year, month, day, hour, minute and
                            // second and no fraction; 11 also reads the four fraction bytes and
                            // discards them.
                            if (length >= 7)
                            {
                                hour = reader.Read1Byte();
                                minute = reader.Read1Byte();
                                second = reader.Read1Byte();
                            }
                            if (length >= 11)
                            {
                                reader.Read4Bytes_LE();
                            }
                            return new MySQL.Core.MySqlDateTime(year, month, day, hour, minute, second);
                        }
                    default:
                        return null;
                }
            }
            catch (System.Exception)
            {
            }
            // Reached only after an exception in the switch.
            return null;
        }

        /// <summary>
        /// Turns value into a canonical string for type, or null. Null input gives null.
        /// </summary>
        public static string ConvertValueToString(int type, string value)
        {
            if (value == null)
            {
                return null;
            }

            // Unless type is 254, 253 or 15, a zero or negative result from this helper on value
            // makes the method return null.
            if (execmodel.ExistsExecutor.InvokeInt32<string>(value, '˥', 'ˑ') <= 0 && type != 254 && type != 253 && type != 15)
            {
                return null;
            }

            // Type 1 collapses to one of two fixed strings, chosen by a case-insensitive match
            // against a third string.
            if (type == 1)
            {
                return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ResponseParser.DecodeStringFromTable(7, 851953110, '\u009A'))
                    ? ResponseParser.DecodeStringFromTable(8, 851953113, 'y')
                    : MelmeTro.core.ConnectionOption.DecodeString(type, 1116023728, 0);
            }

            switch (type)
            {
                case 10:
                    // Dates are parsed and then reformatted; text that fails to parse becomes
                    // UnixEpoch, so bad input gives the epoch date instead of null.
                    return ParseDateTimeOrDefault(value, null, UnixEpoch).ToDateString();

                case 12:
                    return ParseDateTimeOrDefault(value, null, UnixEpoch).ToDateTimeString();

                case 16:
                    // Type 16 returns one fixed string when value matches any of four strings,
                    // ignoring case, and a second string otherwise.
                    if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ReturnValueCommand.DecodeTableEntry(1079452925, 5, 4, 4L))
                        || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ReturnValueCommand.DecodeTableEntry(1079452923, 2, 2, 8L))
                        || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.PublicKeyForm), 7, 1094166852))
                        || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ReturnValueCommand.DecodeTableEntry(1079452921, 19, 0, 0L)))
                    {
                        return ResponseParser.DecodeStringFromTable(3, 851953106, '\t');
                    }
                    return MelmeTro.core.ConnectionOption.DecodeString(type, 1116023728, 0);
            }

            // All other types return value unchanged.
            return value;
        }

        /// <summary>
        /// Parses value into the boxed CLR type that WriteParameterValue casts to for each code:
        /// byte, short, int, float, double, long, MySqlDateTime or string. Numeric failures give
        /// zero, date failures give UnixEpoch, and unknown codes give null.
        /// </summary>
        public static object ConvertStringToValue(int type, string value)
        {
            switch (type)
            {
                case 1:
                    return ParseByteOrDefault(value, 0);
                case 2:
                case 13:
                    return ParseShortOrDefault(value, 0);
                case 3:
                case 9:
                    return ParseIntOrDefault(value, 0);
                case 4:
                    return ParseFloatOrDefault(value, 0f);
                case 5:
                    return ParseDoubleOrDefault(value, 0d);
                case 8:
                    return ParseLongOrDefault(value, 0L);
                case 7:
                case 10:
                case 11:
                case 12:
                    return ParseDateTimeOrDefault(value, null, UnixEpoch);
                case 15:
                case 253:
                case 254:
                    // Returned unchanged, even when value is null.
                    return value;
                default:
                    return null;
            }
        }

        /// <summary>
        /// When the byte parse throws, the text is compared without case to two fixed strings: the
        /// first gives 1 and the second gives 0. Anything else, including null, gives defaultValue.
        /// </summary>
        public static byte ParseByteOrDefault(string value, byte defaultValue)
        {
            try
            {
                return ProtocolSession4.ParseByte<string>(value, 531, 560);
            }
            catch (System.Exception)
            {
                if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ReturnValueCommand.DecodeTableEntry(1079452924, 21, 5, 5L)))
                {
                    return 1;
                }

                if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, TDS.Core.TDS_Token.DecodeCachedString(typeof(FormSizing), 7, 1094166852)))
                {
                    return 0;
                }

                return defaultValue;
            }
        }

        /// <summary>
        /// Each of the numeric helpers below returns defaultValue whenever its parse throws,
        /// whatever the reason.
        /// </summary>
        public static short ParseShortOrDefault(string value, short defaultValue)
        {
            try
            {
                return MelmeTro.core.ProviderOptionsExtension.ParseShort<string>(value, 'ɹ', 582);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        public static double ParseDoubleOrDefault(string value, double defaultValue)
        {
            try
            {
                return ConnectionProxy.ParseNumber<string>(value, 'Ɏ', 'Ȭ');
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        public static float ParseFloatOrDefault(string value, float defaultValue)
        {
            try
            {
                return ConnectionSettings6.ParseFloat<string>(value, 840, 812);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        public static int ParseIntOrDefault(string value, int defaultValue)
        {
            try
            {
                return execmodel.ExistsExecutor.InvokeInt32<string>(value, 'J', '\u007F');
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        public static long ParseLongOrDefault(string value, long defaultValue)
        {
            try
            {
                return LongParseTask.ParseLong<string>(value, 547, 525);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// When format is null or the helper result on it is zero or less, the one-argument Parse
        /// is used. Callers in this class always pass null, so they always take that path. Any
        /// exception from either Parse gives defaultValue.
        /// </summary>
        public static MySQL.Core.MySqlDateTime ParseDateTimeOrDefault(string value, string format, MySQL.Core.MySqlDateTime defaultValue)
        {
            try
            {
                if (format == null || execmodel.ExistsExecutor.InvokeInt32<string>(format, 'ɓ', 'ɧ') <= 0)
                {
                    return MySQL.Core.MySqlDateTime.Parse(value);
                }

                return MySQL.Core.MySqlDateTime.Parse(value, format);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }
    }
}
