/*
 * Static helpers convert between bytes, text and integers. Text is encoded and decoded through
 * charset names, through a platform-dependent default, or through fixed encodings from
 * PacketCipher. Byte ranges pass through fresh ArchiveReader2 pipelines chosen by a mode number.
 * Bodies are wrapped between, or cut out from, header and footer marker lines built from a label.
 * Integers go to and from byte arrays in fixed byte orders, and strings are split, joined and
 * compared. The static constructor fills Prefix, Suffix and Names once, before any static member
 * is used. Most byte-returning helpers answer null input or a pipeline AppException with the
 * inherited EmptyBytes, while charset decoders wrap failures in AppException.
 */
namespace DataAccess
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Text;

    internal partial class StringDecoder : TextFormatSettings
    {
        /// <summary>
        /// Bytes of a fixed string, produced once by EncodeDefault in the static constructor, so
        /// their value follows the same platform test that EncodeDefault makes.
        /// </summary>
        internal static byte[] Prefix;

        internal static byte[] Suffix;

        /// <summary>
        /// Charset names that DecodeText tries in array order, so an earlier entry wins whenever
        /// several charsets reproduce the same bytes.
        /// </summary>
        internal static string[] Names;

        /// <summary>
        /// Runs once before first use of any static member. RegisterResourceResolver is called
        /// first, and only then are the string lookups for Prefix, Suffix and Names evaluated.
        /// </summary>
        static StringDecoder()
        {
            QueryNormalizer2.RegisterResourceResolver();
            Prefix = EncodeDefault(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675263259));
            Suffix = EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079389148, 24, 6, 7L));
            Names = new string[]
            {
                nsoftware.IPWorks.ECertMgr.Ⴍ(10, 7, 675256879),
                DaemonDataSourceFactory.ResolveName('å', 1, 1485140390, typeof(EvdeFen.Functions.WEEK)),
                DaemonDataSourceFactory.ResolveName('O', 8, 1485122126, typeof(ModeTransformBase)),
                MelmeTro.core.ConnectionOption.DecodeString(2, 1116021929, 8)
            };
        }

        public StringDecoder()
        {
        }

        /// <summary>
        /// Finds the first charset in Names that is consistent with data by a round trip: decode
        /// with that charset, encode the text back with the same charset, then compare the result
        /// byte for byte with the input. For example, if the first name maps data to text and back
        /// unchanged, that name is returned even when later names would also fit.
        /// </summary>
        public static string DecodeText(byte[] data)
        {
            for (int i = 0; i < Names.Length; i++)
            {
                // DecodeWithCharset and EncodeWithCharset turn failures into AppException. A
                // charset that throws therefore ends the whole search with that exception instead
                // of letting the loop move on to the next name.
                byte[] encoded = EncodeWithCharset(DecodeWithCharset(data, Names[i]), Names[i]);
                if (BytesEqualLength(data, encoded))
                {
                    return Names[i];
                }
            }
            // Reached only when no name in Names reproduces the input exactly.
            return ResponseParser.DecodeStringAlternate(8, 333513050, '\u008E');
        }

        public static long GetUnixTime32()
        {
            // Division binds tighter than the mask, so milliseconds become whole seconds first and
            // only the low 32 bits are kept. For example, 5,000,000,000,000 ms gives 5,000,000,000
            // s, which wraps to 705,032,704.
            return TimeHelper.GetUnixTimeMilliseconds() / 1000L & 0xFFFFFFFFL;
        }

        /// <summary>
        /// A non-null argument comes back as the same reference; only null is replaced, by a fixed
        /// string.
        /// </summary>
        public static string CopyString(string text)
        {
            if (text == null)
            {
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ç');
            }
            return text;
        }

        /// <summary>
        /// Only null is replaced, by the shared EmptyBytes; any other array is handed back as is,
        /// so writes to the result change the caller's array.
        /// </summary>
        public static byte[] OrEmptyBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                return EmptyBytes;
            }
            return bytes;
        }

        /// <summary>
        /// Unlike OrEmptyBytes, non-null input always yields a new array of the same length, filled
        /// by CopyRange.
        /// </summary>
        public static byte[] CloneBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                return EmptyBytes;
            }
            return CopyRange(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Clamps the window instead of throwing. For example, with 10 bytes, offset 12 and length
        /// 5, offset becomes 10 and length shrinks to 0, giving an empty array. With offset -3 and
        /// length 4, offset becomes 0 and bytes 0 to 3 are copied.
        /// </summary>
        public static byte[] SliceBytes(byte[] bytes, int offset, int length)
        {
            if (bytes == null)
            {
                return EmptyBytes;
            }
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > bytes.Length)
            {
                offset = bytes.Length;
            }
            if (length < 0)
            {
                length = 0;
            }
            if (offset + length > bytes.Length)
            {
                length = bytes.Length - offset;
            }
            return CopyRange(bytes, offset, length);
        }

        /// <summary>
        /// Does no range checks of its own, so callers must already have clamped offset and length.
        /// It allocates exactly length bytes and passes them to NetworkUtilities.CopyBytes.
        /// </summary>
        private static byte[] CopyRange(byte[] bytes, int offset, int length)
        {
            byte[] result = new byte[length];
            NetworkUtilities.CopyBytes(bytes, offset, result, 0, length);
            return result;
        }

        /// <summary>
        /// Null maps to EmptyBytes; any other text goes through EncodeString and thus through the
        /// encoding that GetHeaderSeparator returns.
        /// </summary>
        internal static byte[] GetBytes(string text)
        {
            if (text == null)
            {
                return EmptyBytes;
            }
            return EncodeString(text);
        }

        /// <summary>
        /// Walks backwards from the last character to find the last CR or LF. The text up to and
        /// including that character is kept, NewLine is appended, and anything after the break is
        /// dropped. For example, "a\nb" keeps "a\n" and adds NewLine. Null, empty input or text
        /// with no break returns a fixed string instead.
        /// </summary>
        internal static string EncodeLabel(string text)
        {
            if (text == null || execmodel.ExistsExecutor.ParseOrLength<string>(text, 'Ͷ', '͂') == 0)
            {
                return ResponseParser.DecodeStringAlternate(1, 333513043, '¥');
            }
            for (int i = execmodel.ExistsExecutor.ParseOrLength<string>(text, 'Χ', 'Γ') - 1; i >= 0; i--)
            {
                if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, i, 'U', 59) == '\r'
                    || EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, i, '̾', 848) == '\n')
                {
                    return QueryPreparationStatement.ConcatenateValues<string, string>(Substring(text, 0, i + 1), NewLine, 500, 482);
                }
            }
            return ResponseParser.DecodeStringAlternate(5, 333513047, 'å');
        }

        /// <summary>
        /// Goes from bytes to text with DecodeDefault, then from that text to bytes through
        /// ToBytesFromText. DecodeSecured uses it for bodies in which no byte above 127 was found.
        /// </summary>
        internal static byte[] ToBytesChecked(byte[] bytes)
        {
            return ToBytesFromText(DecodeDefault(bytes));
        }

        internal static byte[] ToBytesFromText(string text)
        {
            // The cast requires ConvertBase64ToBytes to hand back a byte array; any other object
            // type raises InvalidCastException.
            return (byte[])execmodel.OrSlice.ConvertBase64ToBytes<string>(text, 811, 794);
        }

        internal static byte[] ToBytesUnsigned(byte[] bytes)
        {
            return TransformBytes(bytes, true);
        }

        /// <summary>
        /// bytes must not be null, because bytes.Length is read before any processing starts.
        /// </summary>
        internal static byte[] TransformBytes(byte[] bytes, bool flag)
        {
            return ProcessBytes(bytes, 0, bytes.Length, flag);
        }

        internal static string DecodeToString(byte[] bytes)
        {
            return DecodeDefault(ReadBytes(bytes, 0, bytes.Length));
        }

        internal static byte[] ReadBytes(byte[] bytes, int offset, int length)
        {
            return ProcessBytes(bytes, offset, length, true);
        }

        /// <summary>
        /// Fixes the block size at 76 for every caller of this path.
        /// </summary>
        internal static byte[] ProcessBytes(byte[] bytes, int offset, int length, bool flag)
        {
            return RunCipher(bytes, offset, length, flag, 76);
        }

        /// <summary>
        /// Builds a new ArchiveReader2 for each call, so no state carries over between calls. The
        /// caller's flag, final block off, the input window, mode 1 and the buffer size are all set
        /// before PumpWorker runs, and GetStopRequested then supplies the output. An AppException
        /// yields EmptyBytes, so callers cannot tell a failure from empty output.
        /// </summary>
        internal static byte[] RunCipher(byte[] bytes, int offset, int length, bool flag, int blockSize)
        {
            ArchiveReader2 encoder = new ArchiveReader2(null, new object());
            encoder.SetFinalFlag(flag);
            encoder.SetFinalBlock(false);
            encoder.StoreSegment(bytes, offset, length);
            encoder.SetPosition(1);
            encoder.SetBufferSize(blockSize);
            try
            {
                encoder.PumpWorker();
            }
            catch (AppException)
            {
                return EmptyBytes;
            }
            return encoder.GetStopRequested();
        }

        /// <summary>
        /// Uses mode 14 on the whole array through StoreBytes. A failure returns a fixed string,
        /// and success decodes the output with DecodeAll, so the charset depends on the platform
        /// test in DecodePlatform.
        /// </summary>
        internal static string DecodeFromCipher(byte[] bytes)
        {
            ArchiveReader2 decoder = new ArchiveReader2(null, new object());
            decoder.SetFinalFlag(false);
            decoder.StoreBytes(bytes);
            decoder.SetPosition(14);
            try
            {
                decoder.PumpWorker();
            }
            catch (AppException)
            {
                return ResponseParser.DecodeStringAlternate(3, 333513041, 'ù');
            }
            return DecodeAll(decoder.GetStopRequested());
        }

        /// <summary>
        /// Encodes the text with EncodeString and runs it through ApplyCipherBytes in mode 14, the
        /// same mode number that DecodeFromCipher uses on the PumpWorker path.
        /// </summary>
        internal static byte[] EncodeToCipher(string hex)
        {
            return ApplyCipherBytes(14, EncodeString(hex));
        }

        /// <summary>
        /// Encodes and decodes with the GetHeaderSeparator encoding on both sides of
        /// ApplyCipherBytes.
        /// </summary>
        internal static string ApplyCipherText(int bits, string text)
        {
            return DecodeDefault(ApplyCipherBytes(bits, EncodeString(text)));
        }

        /// <summary>
        /// Same pipeline as ApplyCipherText, but the input is encoded with EncodeToBytesRaw and the
        /// output read with BytesToUtf8, which drops one trailing zero byte.
        /// </summary>
        internal static string ApplyCipherLabel(int bits, string text)
        {
            return BytesToUtf8(ApplyCipherBytes(bits, EncodeToBytesRaw(text)));
        }

        internal static byte[] ApplyCipherBytes(int bits, byte[] bytes)
        {
            return ApplyCipherRange(bits, bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Follows a different ArchiveReader2 path from RunCipher: SetActive5, StoreOutput, then
        /// GetKeepAlive. The result is read from GetActive with "as", so a result that is not a
        /// byte array comes back as null instead of throwing.
        /// </summary>
        internal static byte[] ApplyCipherRange(int bits, byte[] bytes, int offset, int length)
        {
            ArchiveReader2 stream = new ArchiveReader2(null, new object());
            stream.SetActive5(false);
            stream.StoreOutput(bytes, offset, length);
            stream.SetPosition(bits);
            try
            {
                stream.GetKeepAlive();
            }
            catch (AppException)
            {
                return EmptyBytes;
            }
            return stream.GetActive() as byte[];
        }

        /// <summary>
        /// Pairs EncryptBytes with EncodeString and DecodeDefault, so input and output both use the
        /// GetHeaderSeparator encoding.
        /// </summary>
        internal static string DecryptText(int bits, string text)
        {
            return DecodeDefault(EncryptBytes(bits, EncodeString(text)));
        }

        internal static string DecryptLabel(int bits, string text)
        {
            return BytesToUtf8(EncryptBytes(bits, EncodeToBytesRaw(text)));
        }

        /// <summary>
        /// Produces the same text as DecryptText, then ReplaceText swaps one fixed string for
        /// another in the result.
        /// </summary>
        internal static string EncryptText(int bits, string text)
        {
            string decoded = DecodeDefault(EncryptBytes(bits, EncodeString(text)));
            return (string)execmodel.CompilationResult.TargetRankComparator.ReplaceText<string, string, string>(decoded, DaemonDataSourceFactory.ResolveName('3', 2, 1485138188, typeof(nsoftware.core.IFtpEvents)), ResponseParser.DecodeStringAlternate(1, 333513043, 'y'), 583, 578);
        }

        /// <summary>
        /// The flag is passed through to ProcessCipherRange as its finalBlock setting.
        /// </summary>
        internal static string EncryptTextFlag(int bits, string text, bool flag)
        {
            return BytesToUtf8(EncryptBytesFlag(bits, EncodeToBytesRaw(text), flag));
        }

        internal static byte[] EncryptBytes(int bits, byte[] bytes)
        {
            return ProcessCipherRange(bits, bytes, 0, bytes.Length, false);
        }

        internal static byte[] EncryptBytesFlag(int bits, byte[] bytes, bool flag)
        {
            return ProcessCipherRange(bits, bytes, 0, bytes.Length, flag);
        }

        internal static byte[] DecryptRange(int bits, byte[] bytes, int offset, int length)
        {
            return ProcessCipherRange(bits, bytes, offset, length, false);
        }

        /// <summary>
        /// A fresh ArchiveReader2 is set with IsLocked off, the caller's final-block setting, the
        /// input window and the mode number bits before PumpWorker runs. EncryptBytes and
        /// DecryptRange always pass false for finalBlock. An AppException yields EmptyBytes.
        /// </summary>
        internal static byte[] ProcessCipherRange(int bits, byte[] bytes, int offset, int length, bool finalBlock)
        {
            ArchiveReader2 stream = new ArchiveReader2(null, new object());
            stream.SetIsLocked(false);
            stream.SetFinalBlock(finalBlock);
            stream.StoreSegment(bytes, offset, length);
            stream.SetPosition(bits);
            try
            {
                stream.PumpWorker();
            }
            catch (AppException)
            {
                return EmptyBytes;
            }
            return stream.GetStopRequested();
        }

        /// <summary>
        /// Reads length bytes starting at offset. Little-endian places byte i at bit 8*i, while
        /// big-endian shifts earlier bytes up. For example, bytes 01 02 give 513 as little-endian
        /// and 258 as big-endian. length should be at most 4, because an int holds only four bytes.
        /// </summary>
        internal static int ReadInt32(byte[] bytes, int offset, int length, bool littleEndian)
        {
            int value = 0;
            if (littleEndian)
            {
                for (int i = 0; i < length; i++)
                {
                    value |= (bytes[offset++] & 255) << 8 * i;
                }
            }
            else
            {
                while (length-- > 0)
                {
                    value = value << 8 | bytes[offset++] & 255;
                }
            }
            return value;
        }

        /// <summary>
        /// The big-endian form of ReadInt32; bounds are checked only by array indexing.
        /// </summary>
        internal static int ReadInt32Checked(byte[] bytes, int offset, int length)
        {
            return ReadInt32(bytes, offset, length, false);
        }

        /// <summary>
        /// Big-endian read into a long. Past eight bytes, the earliest bytes are shifted out of the
        /// top.
        /// </summary>
        internal static long ReadInt64(byte[] bytes, int offset, int length)
        {
            long value = 0L;
            while (length-- > 0)
            {
                value = value << 8 | bytes[offset++] & 255;
            }
            return value;
        }

        /// <summary>
        /// The error message is built from text before parsing, so it is ready for the
        /// negative-result case. For example, "-5" parses to -5, fails the test and raises
        /// AppException 202 with that message. A parse exception replaces the message with one
        /// carrying the cause's message.
        /// </summary>
        internal static int ParseInt32(string text)
        {
            string message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991505719, '}', 6), text, TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionHelpers2), 2, 1094186479), '\u00A0', 202);
            try
            {
                int value = execmodel.ExistsExecutor.ParseOrLength<string>(text, '\u00A0', '\u0095');
                if (value >= 0)
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0084', 278946286), AppException.GetMessage(ex), 2, 20);
            }
            throw new AppException(202, message);
        }

        /// <summary>
        /// Trims text before parsing and returns any result, negatives included. Every failure
        /// becomes AppException 202 carrying the cause's message.
        /// </summary>
        internal static int ParseInt32Strict(string text)
        {
            try
            {
                return execmodel.ExistsExecutor.ParseOrLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(text, 605, 541), '¤', '\u0091');
            }
            catch (Exception ex)
            {
                string message = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(2, 851946206, '}'), AppException.GetMessage(ex), 10, 28);
                throw new AppException(202, message);
            }
        }

        /// <summary>
        /// Gives the shortest little-endian form of value, at least one byte. The mask steps down
        /// from the top byte while that byte is zero. For example, 0x0102 skips the top two bytes
        /// and gives {0x02, 0x01}. Zero gives {0}, and any negative value keeps all four bytes. A
        /// lone byte of 0x80 or more is not sign-preserving.
        /// </summary>
        internal static byte[] IntToBytes(int value)
        {
            int size = 4;
            uint mask = 0xFF000000u;
            while (size > 1 && ((long)mask & value) == 0L)
            {
                size--;
                mask >>= 8;
            }
            byte[] result = new byte[size];
            for (int i = 0; i < size; i++)
            {
                result[i] = (byte)value;
                value >>= 8;
            }
            return result;
        }

        /// <summary>
        /// Writes big-endian, with the least significant byte at the last index. size is first
        /// adjusted by ComputeSlot against 4. For example, if the adjusted size is 2, then 0x0A0B
        /// becomes {0x0A, 0x0B}.
        /// </summary>
        internal static byte[] IntPairToBytes(int value, int size)
        {
            size = TableBuilder.ComputeSlot(size, 4, 1007, 'Ύ');
            byte[] result = new byte[size];
            for (int i = 0; i < size; )
            {
                result[size - i++ - 1] = (byte)(value & 255);
                value >>= 8;
            }
            return result;
        }

        /// <summary>
        /// length is adjusted against 4 and against the bytes left after offset, then read
        /// big-endian. The result is an int, so a four-byte read starting with 0x80 or more is
        /// negative.
        /// </summary>
        internal static int ReadUInt32(byte[] bytes, int offset, int length)
        {
            length = TableBuilder.ComputeSlot(length, 4, 329, 'Ĩ');
            length = TableBuilder.ComputeSlot(length, bytes.Length - offset, 1019, 'Κ');
            int value = 0;
            for (int i = offset; i < offset + length; i++)
            {
                value = value << 8 | bytes[i] & 255;
            }
            return value;
        }

        /// <summary>
        /// Formats value with IntToLabel and upper-cases it. Results longer than two characters are
        /// kept whole, results of exactly two are cut to two, and shorter ones get a fixed prefix.
        /// DecodeWithKey calls it once per byte, and any failure becomes AppException 202.
        /// </summary>
        internal static string IntToText(int value)
        {
            try
            {
                string text = MelmeTro.core.InfoConsts.ToUpperText<string>(IntToLabel(value), 639, 'Ɇ');
                if (execmodel.ExistsExecutor.ParseOrLength<string>(text, 'Δ', 'Π') > 2)
                {
                    return text;
                }
                if (execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ƥ', 'Ƒ') >= 2)
                {
                    return Substring(text, 0, 2);
                }
                return QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(9, 1116023728, 0), text, 1015, 993);
            }
            catch (Exception)
            {
                throw new AppException(202, ResponseParser.DecodeStringFromTable(5, 851946211, '\u00AD'));
            }
        }

        /// <summary>
        /// Renders each byte with IntToText, joined by a fixed separator.
        /// </summary>
        internal static string BytesToText(byte[] bytes)
        {
            return DecodeWithKey(bytes, ReturnValueCommand.DecodeTableEntry(1079453761, 17, 6, 4L));
        }

        /// <summary>
        /// separator goes only between entries, so three bytes give item, separator, item,
        /// separator, item. Null input gives a fixed string, and an empty array appends nothing to
        /// the buffer.
        /// </summary>
        internal static string DecodeWithKey(byte[] bytes, string separator)
        {
            if (bytes == null)
            {
                return ResponseParser.DecodeStringAlternate(8, 333513050, '½');
            }
            TextBuffer buffer = new TextBuffer();
            for (int i = 0; i < bytes.Length; i++)
            {
                buffer.Append(IntToText(bytes[i]));
                if (i < bytes.Length - 1)
                {
                    buffer.Append(separator);
                }
            }
            return buffer.ToText();
        }

        /// <summary>
        /// Cuts out the body between the markers for a fixed label; BytesEqual relies on it to
        /// compare wrapped and bare forms.
        /// </summary>
        public static byte[] UnwrapBytes(byte[] bytes)
        {
            return DecodeSecured(bytes, ResponseParser.DecodeStringFromTable(4, 851946230, 'ë'));
        }

        /// <summary>
        /// Defaults dashCount to 5.
        /// </summary>
        internal static byte[] DecryptWithKey(byte[] bytes, string label)
        {
            return DecryptWithKeyIndex(bytes, label, 5);
        }

        /// <summary>
        /// Defaults lineBreak to a fixed string.
        /// </summary>
        internal static byte[] DecryptWithKeyIndex(byte[] bytes, string label, int dashCount)
        {
            return DecryptWithSalt(bytes, label, dashCount, ResponseParser.DecodeStringAlternate(0, 333513042, '\u001C'));
        }

        /// <summary>
        /// Defaults lineLength to 72.
        /// </summary>
        internal static byte[] DecryptWithSalt(byte[] bytes, string label, int dashCount, string lineBreak)
        {
            return DecryptStream(bytes, label, dashCount, 72, lineBreak);
        }

        /// <summary>
        /// Wraps data as header line, line break, body, line ending and footer line. Null or empty
        /// data gives EmptyBytes before any marker is built.
        /// </summary>
        internal static byte[] DecryptStream(byte[] data, string label, int dashCount, int lineLength, string lineBreak)
        {
            if (data == null || data.Length == 0)
            {
                return EmptyBytes;
            }
            if (lineBreak == null)
            {
                lineBreak = ResponseParser.DecodeStringAlternate(8, 333513050, '\u007F');
            }
            // A non-empty lineBreak that does not match one fixed string gets another fixed string
            // appended; an empty one is used unchanged.
            if (execmodel.ExistsExecutor.ParseOrLength<string>(lineBreak, '͐', 'ͤ') > 0
                && !StringMatcher3.Matches<string, string>(lineBreak, DaemonDataSourceFactory.ResolveName('l', 2, 1485138188, typeof(EvdeFen.Functions.ACOS)), 'Ê', '«'))
            {
                lineBreak = QueryPreparationStatement.ConcatenateValues<string, string>(lineBreak, DaemonDataSourceFactory.ResolveName('+', 2, 1485138188, typeof(Community.CsharpSqlite.Sqlite3.Btree)), 524, 538);
            }
            // dashCount dashes and 5 − dashCount spaces are appended to their starting strings.
            // For example, dashCount 3 adds three dashes and two spaces, so the marker columns
            // keep the same width for any dashCount up to 5.
            string dashes = ResponseParser.DecodeStringAlternate(4, 333513046, '¡');
            string padding = ResponseParser.DecodeStringAlternate(1, 333513043, '\r');
            for (int i = 0; i < dashCount; i++)
            {
                dashes = (string)MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(dashes, '-', 'ǒ', 384);
            }
            for (int i = dashCount; i < 5; i++)
            {
                padding = (string)MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(padding, ' ', '\u0019', 75);
            }
            // The header and footer share the dashes, padding and upper-cased label and differ in
            // their fixed middle and end strings.
            byte[] header = EncodeDefault(nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[]
            {
                dashes,
                padding,
                StringResolver.DecodeString(9L, null, 994126794, 4),
                MelmeTro.core.InfoConsts.ToUpperText<string>(label, 665, 'ʠ'),
                padding,
                dashes,
                DaemonDataSourceFactory.ResolveName('h', 2, 1485138188, typeof(WeekEndRange))
            }, 15, 44));
            byte[] footer = EncodeDefault(nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[]
            {
                dashes,
                padding,
                ReturnValueCommand.DecodeTableEntry(1079389856, 23, 0, 1L),
                MelmeTro.core.InfoConsts.ToUpperText<string>(label, 788, '̭'),
                padding,
                dashes,
                DaemonDataSourceFactory.ResolveName('*', 4, 1485138186, typeof(TDS.Core.RowToken))
            }, 985, 1018));
            // The body is re-encoded in mode 1 only when IsAscii finds a byte above 127; otherwise
            // it goes out unchanged. There is no catch here, so an AppException from PumpWorker
            // reaches the caller.
            if (IsAscii(data))
            {
                ArchiveReader2 encoder = new ArchiveReader2(null, new object());
                encoder.StoreSegment(data, 0, data.Length);
                encoder.SetPosition(1);
                encoder.SetBufferSize(lineLength);
                encoder.PumpWorker();
                data = encoder.GetStopRequested();
            }
            // CrLfBytes is added only when the body does not already end with it, so the footer
            // always starts a new line without a doubled break.
            byte[] ending = ByteBuffer7.EndsWith(data, CrLfBytes) ? EmptyBytes : CrLfBytes;
            return new ByteBuffer7().WriteBuffer(header).WriteText(lineBreak).WriteBuffer(data).WriteBuffer(ending).WriteBuffer(footer).ToArray();
        }

        /// <summary>
        /// Looks at indexes below the ComputeSlot result for 5000 and the array length, and returns
        /// true at the first byte above 127. Bytes past that limit are never examined, and an empty
        /// array gives false.
        /// </summary>
        internal static bool IsAscii(byte[] bytes)
        {
            int limit = TableBuilder.ComputeSlot(5000, bytes.Length, 726, 'ʷ');
            for (int i = 0; i < limit; i++)
            {
                if (bytes[i] > 127)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the body between the header and footer markers built from label. If the header is
        /// missing, the data is treated as a file path; when that file exists, its contents
        /// replace the search buffer and are searched again.
        /// </summary>
        internal static byte[] DecodeSecured(byte[] data, string label)
        {
            // Null or empty input gives EmptyBytes before any file lookup is attempted.
            if (data == null || data.Length == 0)
            {
                return EmptyBytes;
            }
            // Both markers come from label upper-cased, so matching ignores the label's case but
            // not the case of the marker bytes.
            byte[] header = EncodeDefault(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('ê', 0, 1485112022, typeof(EvdeFen.Functions.RIGHT)), MelmeTro.core.InfoConsts.ToUpperText<string>(label, 899, 'κ'), ResponseParser.DecodeStringFromTable(7, 851946119, '\u00AD'), 'Ɇ', 556));
            byte[] footer = EncodeDefault(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'u', 278925444), MelmeTro.core.InfoConsts.ToUpperText<string>(label, 97, 'X'), ResponseParser.DecodeStringFromTable(2, 851946114, '<'), 'ɝ', 567));
            ByteBuffer7 buffer = new ByteBuffer7();
            buffer.AppendAllBytes(data);
            int start = buffer.FindFirst(header);
            if (start == -1)
            {
                // With no header found, the whole input is decoded as text and treated as a path.
                FileLocator file = new FileLocator(DecodeDefault(data));
                if (file.HasFile())
                {
                    try
                    {
                        ByteStream stream = (ByteStream)(Stream)new BufferedStreamWrapper((Stream)(ByteStream)new FileBuffer(file));
                        // The array is sized from the file's reported size, and the read loop
                        // fills it until Read returns 0.
                        data = new byte[(int)file.Size()];
                        int read;
                        int total = 0;
                        while ((read = stream.Read(data, total, data.Length - total)) > 0)
                        {
                            total += read;
                        }
                        stream.CloseStream();
                        // The buffer is rebuilt from the file bytes alone, so the offsets found
                        // below match data, which now holds only the file bytes.
                        buffer.AppendAllBytes(data);
                    }
                    catch (IOException)
                    {
                        // Only IOException is turned into EmptyBytes; any other exception from the
                        // file reads reaches the caller.
                        return EmptyBytes;
                    }
                }
                start = buffer.FindFirst(header);
            }
            // If the header is still missing, the body starts at 0; otherwise it starts just past
            // the header. For example, a 20-byte header at 0 with the footer at 100 gives bytes 20
            // to 99.
            if (start < 0)
            {
                start = 0;
            }
            else
            {
                start += header.Length;
            }
            int end = buffer.IndexOfFrom(footer, start);
            // A missing footer (-1) or one found before start lets the body run to the end of
            // data.
            if (end < start)
            {
                end = data.Length;
            }
            data = SliceBytes(data, start, end - start);
            // A body with no byte above 127 is treated as text and converted with ToBytesChecked;
            // any other body is returned raw.
            if (!IsAscii(data))
            {
                data = ToBytesChecked(data);
            }
            return data;
        }

        /// <summary>
        /// Both sides are unwrapped first, so a marker-wrapped body and its bare bytes can compare
        /// equal. Null and empty arrays both become EmptyBytes before ContentEquals runs.
        /// </summary>
        internal static bool BytesEqual(byte[] left, byte[] right)
        {
            return ByteBuffer7.ContentEquals(UnwrapBytes(left), UnwrapBytes(right));
        }

        /// <summary>
        /// Two nulls count as equal, one null as unequal, and different lengths are rejected before
        /// any byte is compared.
        /// </summary>
        internal static bool BytesEqualLength(byte[] left, byte[] right)
        {
            if (left == null && right == null)
            {
                return true;
            }
            if (left == null || right == null || left.Length != right.Length)
            {
                return false;
            }
            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rounds up for non-negative value. For example, 13 with multiple 8 leaves remainder 5 and
        /// gives 16. A multiple of 0 throws DivideByZeroException.
        /// </summary>
        public static int RoundUpToMultiple(int value, int multiple)
        {
            int remainder = value % multiple;
            if (remainder == 0)
            {
                return value;
            }
            return value + (multiple - remainder);
        }

        public static string JoinStrings(string separator, string[] items)
        {
            // A null array passes count 0, and JoinStringsRange then returns its fixed string for
            // null.
            return JoinStringsRange(separator, items, 0, items != null ? items.Length : 0);
        }

        /// <summary>
        /// Takes count items from start with separators between them. For example, {a,b,c} with
        /// start 1 and count 5, narrowed to the two left, gives b, separator, c.
        /// </summary>
        public static string JoinStringsRange(string separator, string[] items, int start, int count)
        {
            if (items == null)
            {
                return ResponseParser.DecodeStringAlternate(3, 333513041, '©');
            }
            // count is narrowed against the items left after start; the loop then takes count
            // items beginning at start.
            count = TableBuilder.ComputeSlot(count, items.Length - start, 668, '˽');
            TextBuffer buffer = new TextBuffer();
            int end = start + count;
            for (int i = start; i < end; i++)
            {
                // A separator goes before each item except the first one taken.
                if (i != start)
                {
                    buffer.Append(separator);
                }
                buffer.Append(items[i]);
            }
            return buffer.ToText();
        }

        /// <summary>
        /// Each character is checked against every delimiter character. On a match, the piece since
        /// the last split is trimmed if asked and kept unless empty. For example, "a,,b" with ","
        /// and keepEmpty false gives "a" and "b". Text ending in a delimiter adds no trailing empty
        /// piece, even with keepEmpty.
        /// </summary>
        public static string[] SplitString(string text, string delimiters, bool trim, bool keepEmpty)
        {
            if (text == null || execmodel.ExistsExecutor.ParseOrLength<string>(text, '(', '\u001C') == 0)
            {
                return new string[0];
            }
            char[] chars = (char[])prirolor.RedShiftDataAccess.ToCharArray<string>(text, 364, 260);
            char[] separators = (char[])prirolor.RedShiftDataAccess.ToCharArray<string>(delimiters, 973, 933);
            ItemList parts = new ItemList();
            int start = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                for (int j = 0; j < separators.Length; j++)
                {
                    if (chars[i] != separators[j])
                    {
                        continue;
                    }
                    int first = start;
                    int end = i;
                    if (trim)
                    {
                        // Trimming moves both ends inward past characters that ClassifyCharacter
                        // accepts, so a piece made only of such characters ends up empty.
                        while (first < end && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[first], 575, 'Ȯ'))
                        {
                            first++;
                        }
                        while (first < end && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[end - 1], 920, 'Ή'))
                        {
                            end--;
                        }
                    }
                    // Emptiness is judged after trimming, so with trim on a piece of such
                    // characters is dropped unless keepEmpty is set.
                    if (first != end || keepEmpty)
                    {
                        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(parts, Substring(text, first, end), 268, 317);
                    }
                    // start moves past the delimiter, and the break stops this character from
                    // being matched against the remaining delimiters.
                    start = i + 1;
                    break;
                }
            }
            // The piece after the last delimiter is handled here, trimmed with TrimText rather
            // than by the ClassifyCharacter loops.
            if (start < execmodel.ExistsExecutor.ParseOrLength<string>(text, '\u0013', '\''))
            {
                string last = SubstringFrom(text, start);
                if (trim)
                {
                    last = EvdeFen.Functions.UPPER.TrimText<string>(last, 609, 545);
                }
                if (execmodel.ExistsExecutor.ParseOrLength<string>(last, '̇', '̳') > 0 || keepEmpty)
                {
                    parts.Add(last);
                }
            }
            return (string[])parts.ToArray(typeof(string));
        }

        public static string[] SplitStringNoEmpty(string text, string delimiters, bool trim)
        {
            return SplitString(text, delimiters, trim, false);
        }

        public static string[] SplitStringSimple(string text, string delimiters)
        {
            return SplitStringNoEmpty(text, delimiters, false);
        }

        /// <summary>
        /// Returns the first index where ObjectsEqual accepts value and the item, or -1 when none
        /// matches. A null array throws.
        /// </summary>
        public static int IndexOfObject(object[] items, object value)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (CbcCipher.ObjectsEqual<object, object>(value, items[i], 868, 846))
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool ContainsObject(object[] items, object value)
        {
            return IndexOfObject(items, value) >= 0;
        }

        /// <summary>
        /// Upper-cases the first character with ToUpperText and appends the rest unchanged.
        /// </summary>
        public static string ToItalicText(string text)
        {
            return QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.InfoConsts.ToUpperText<string>(Substring(text, 0, 1), 636, 'Ʌ'), SubstringFrom(text, 1), 646, 656);
        }

        public static long ParseInt64(string text)
        {
            return ParseInt64WithBase(text, 10);
        }

        public static long ParseInt64WithBase(string text, int numberBase)
        {
            // Only base 16 selects HexNumber; every other base parses as decimal, so base 8 reads
            // "17" as 17.
            return MelmeTro.core.DaemonDataSource.ParseLong<string>(text, numberBase == 16 ? NumberStyles.HexNumber : NumberStyles.Integer, 240, 'Ò');
        }

        internal static string BytesToHex(byte[] bytes)
        {
            // Runs the bytes through EncryptBytes in mode 8 and decodes with DecodeAll; HexToBytes
            // is the mode 8 counterpart on the ApplyCipherBytes path.
            return DecodeAll(EncryptBytes(8, bytes));
        }

        internal static byte[] HexToBytes(string hex)
        {
            return ApplyCipherBytes(8, EncodeDefault(hex));
        }

        internal static string Int64ToHex(long value, int size)
        {
            // value is first laid out in size bytes, most significant first, by Int64ToBytesN
            // before mode 8 runs.
            return DecodeDefault(EncryptBytes(8, Int64ToBytesN(value, size)));
        }

        internal static string Int64ToHexFlag(long value, int size, bool flag)
        {
            // Same layout as Int64ToHex, but converted with ArchiveReader2.DecodeHex and the
            // caller's flag.
            return DecodeDefault(ArchiveReader2.DecodeHex(Int64ToBytesN(value, size), flag));
        }

        internal static bool IsHexBytes(byte[] bytes)
        {
            // An empty array gives true. Each byte is compared with the ASCII codes of 0-9, a-f
            // and A-F.
            for (int i = 0; i < bytes.Length; i++)
            {
                int c = bytes[i] & 255;
                bool isHex = (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F') || (c >= '0' && c <= '9');
                if (!isHex)
                {
                    return false;
                }
            }
            return true;
        }

        public static char CharAt(TextBuffer buffer, int index)
        {
            return buffer.GetCharAt(index);
        }

        /// <summary>
        /// end is exclusive and becomes the length end − start.
        /// </summary>
        public static string SubstringBuilder(TextBuffer buffer, int start, int end)
        {
            return buffer.Substring(start, end - start);
        }

        public static string ToByteArrayN(TextBuffer buffer, int start)
        {
            // Returns the text from start to the buffer's current end.
            return SubstringBuilder(buffer, start, buffer.GetLength());
        }

        public static string SubstringFrom(string text, int start)
        {
            return (string)ManagedRsa.DecodeConstant<string>(text, start, 590, 'ɼ');
        }

        public static bool EqualsIgnoreCase(string left, string right)
        {
            // CompareOrdinal ignores case, so "abc" and "ABC" compare equal; IsSameText is the
            // case-sensitive check.
            return CompareOrdinal(left, right) == 0;
        }

        /// <summary>
        /// Exact comparison; callers that want case ignored upper-case both sides first.
        /// </summary>
        public static bool IsSameText(string left, string right)
        {
            return string.Equals(left, right, StringComparison.Ordinal);
        }

        public static int CompareText(string left, string right)
        {
            return NameParts.CompareOrdinalChecked<string, string>(left, right, 363, 'ē');
        }

        public static int CompareOrdinal(string left, string right)
        {
            return LiteralTypes.CompareStrings<string, string>(left, right, StringComparison.OrdinalIgnoreCase, 'Ʃ', 462);
        }

        /// <summary>
        /// The charset name is normalised by GetEncodingByName before lookup. Any failure returns a
        /// fixed string, unlike DecodeChecked, which throws.
        /// </summary>
        internal static string DecodeWithEncoding(byte[] bytes, string charset)
        {
            try
            {
                Encoding encoding = (Encoding)StreamAdapter.GetEncodingByName<string>(GetEncodingByName(charset), 291, 304);
                return (string)EvdeFen.Functions.LEFT.GetEncodedString<Encoding>(encoding, bytes, 0, bytes.Length, 988, '\u03A2');
            }
            catch (Exception)
            {
                return ResponseParser.DecodeStringAlternate(5, 333513047, '¼');
            }
        }

        internal static string DecodeChecked(byte[] bytes, int offset, int length, string charset)
        {
            try
            {
                // A null or empty charset falls back to DecodeSegment and its default encoding.
                if (charset == null || execmodel.ExistsExecutor.ParseOrLength<string>(charset, 'Ĺ', 'č') == 0)
                {
                    return DecodeSegment(bytes, offset, length);
                }
                Encoding encoding = (Encoding)StreamAdapter.GetEncodingByName<string>(GetEncodingByName(charset), 714, 729);
                return (string)EvdeFen.Functions.LEFT.GetEncodedString<Encoding>(encoding, bytes, offset, length, 396, 'ǲ');
            }
            catch (Exception ex)
            {
                throw new AppException(ex);
            }
        }

        /// <summary>
        /// Lower-cases name and tests it against groups of aliases in order; the first group that
        /// matches returns its fixed result, so a key found in several groups takes the earliest.
        /// Null or empty input comes back unchanged. The last group returns the caller's own name,
        /// and an unmatched key gets a fixed default.
        /// </summary>
        protected static string GetEncodingByName(string name)
        {
            if (IsNullOrEmpty(name))
            {
                return name;
            }
            string key = StringConverter2.ToLowerOrFullPath<string>(name, '˕', 'ˏ');
            if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(10, 1116041442, 5), 'ʝ', '˳'))
            {
                return DaemonDataSourceFactory.ResolveName('ì', 2, 1485140389, typeof(execmodel.StatementVisitor<,>));
            }
            if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.Formatters.toitalic.Ⴃ(991541392, '2', 6), '̧', '͉')
                || SmpSessionTable.KeysEqual<string, string>(key, ReturnValueCommand.DecodeTableEntry(1079389871, 15, 8, 9L), 'ʑ', '˿')
                || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(1, 851946137, 'û'), '͜', '̲')
                || SmpSessionTable.KeysEqual<string, string>(key, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 8, 675274592), '¡', 'Ï')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'o', 278925462), 'Ƨ', 'ǉ')
                || SmpSessionTable.KeysEqual<string, string>(key, DaemonDataSourceFactory.ResolveName('ý', 1, 1485112005, typeof(MySqlSessionConnector)), 'þ', '\u0090')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(13, 1116041448, 6), '^', '0')
                || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringAlternate(2, 333540447, '\u0082'), ',', 'B')
                || SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(7L, null, 994126799, 8), 'Ɗ', 'Ǥ')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.Formatters.toitalic.Ⴃ(991541416, 'ó', 4), 'ļ', 'Œ')
                || SmpSessionTable.KeysEqual<string, string>(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(FunctionPredicate), 0, 1094123573), 'ŏ', 'ġ'))
            {
                return ResponseParser.DecodeStringAlternate(8, 333519585, '£');
            }
            if (SmpSessionTable.KeysEqual<string, string>(key, ReturnValueCommand.DecodeTableEntry(1079389864, 0, 7, 9L), 'ˡ', 'ʏ')
                || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(7, 851946133, 'q'), '˜', 'ʲ')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.Formatters.toitalic.Ⴃ(991528698, 'Ð', 6), 'Ļ', 'ŕ')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ò', 278925550), 'ɣ', 'ȍ')
                || SmpSessionTable.KeysEqual<string, string>(key, DaemonDataSourceFactory.ResolveName('¯', 8, 1485112629, typeof(SignedKeyDecoder)), 'ˊ', 'ʤ')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(1, 1116041495, 2), '͓', '̽')
                || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringAlternate(7, 333540430, '´'), 'ȧ', 'ɉ'))
            {
                return ResponseParser.DecodeStringAlternate(8, 333519749, '×');
            }
            if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(0L, null, 994126833, 7), 'ͽ', '̓')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.Formatters.toitalic.Ⴃ(991541433, '\n', 3), 'ɵ', 'ț')
                || SmpSessionTable.KeysEqual<string, string>(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(CacheSession), 7, 1094123561), 'ơ', 'Ǐ')
                || SmpSessionTable.KeysEqual<string, string>(key, ReturnValueCommand.DecodeTableEntry(1079389909, 5, 2, 5L), 'f', '\u0008')
                || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(3, 851946153, 'Ò'), '̷', '͙'))
            {
                return ResponseParser.DecodeStringFromTable(6, 851955592, '\u001E');
            }
            if (SmpSessionTable.KeysEqual<string, string>(key, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675274649), '¨', 'Æ')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'D', 278925555), '͢', '̌')
                || SmpSessionTable.KeysEqual<string, string>(key, DaemonDataSourceFactory.ResolveName('b', 8, 1485112632, typeof(TextUtilities)), 'ą', 'ū')
                || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(10, 1116041475, 1), 'ƴ', 'ǚ')
                || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringAlternate(3, 333540478, '<'), 'ŧ', 'ĉ'))
            {
                return nsoftware.IPWorks.ECertMgr.Ⴍ(12, 7, 675262977);
            }
            if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringAlternate(1, 333540460, 'È'), 'ë', '\u0085'))
            {
                return MelmeTro.core.ConnectionOption.DecodeString(14, 1116021803, 1);
            }
            // From here some keys are tested with string.Equals on the lower-cased key instead of
            // KeysEqual.
            if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(12L, null, 994088263, 6), '\u0093', 'ý')
                || key.Equals(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '=', 278944922)))
            {
                return MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ø', 278944921);
            }
            if (key.Equals(MelmeTro.core.ConnectionOption.DecodeString(13, 1116041482, 1))
                || key.Equals(TDS.Core.TDS_Token.DecodeCachedString(typeof(AesManagedCipher), 1, 1094147591)))
            {
                return ResponseParser.DecodeStringAlternate(4, 333519451, 'F');
            }
            if (key.Equals(DaemonDataSourceFactory.ResolveName('b', 3, 1485112611, typeof(PageCache2)))
                || key.Equals(MelmeTro.core.ConnectionOption.DecodeString(13, 1116041520, 0)))
            {
                return name;
            }
            return DaemonDataSourceFactory.ResolveName('ë', 0, 1485140391, typeof(execmodel.VariableBoundary.EqualGreaterThan));
        }

        internal static string DecodeWithCharset(byte[] bytes, string charset)
        {
            try
            {
                // DecodeChecked already raises AppException on failure; this catch wraps that
                // exception once more.
                return DecodeChecked(bytes, 0, bytes.Length, charset);
            }
            catch (Exception ex)
            {
                throw new AppException(ex);
            }
        }

        internal static string DecodeDefault(byte[] bytes)
        {
            // Always uses the GetHeaderSeparator encoding, whatever the platform, unlike
            // DecodeAll.
            return DecodeSegment(bytes, 0, bytes.Length);
        }

        internal static Encoding GetHeaderSeparator()
        {
            // EncodeString and DecodeSegment both take their encoding from here, so text
            // round-trips between those two.
            return (Encoding)PacketCipher.GetEncoding(977, 934);
        }

        internal static string DecodeSegment(byte[] bytes, int offset, int length)
        {
            return (string)EvdeFen.Functions.LEFT.GetEncodedString<Encoding>(GetHeaderSeparator(), bytes, offset, length, 667, '˥');
        }

        internal static string DecodeAll(byte[] bytes)
        {
            return DecodePlatform(bytes, 0, bytes.Length);
        }

        internal static string DecodePlatform(byte[] bytes, int offset, int length)
        {
            // The charset name depends only on whether the platform is WinCE; EncodeDefault makes
            // the same test.
            if (ChunkedPacketWriter.GetPlatform<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(663, 680), 217, 250) != PlatformID.WinCE)
            {
                return DecodeChecked(bytes, offset, length, MelmeTro.core.ConnectionOption.DecodeString(offset, 1116021800, 2));
            }
            return DecodeChecked(bytes, offset, length, ResponseParser.DecodeStringAlternate(7, 333519447, 'Û'));
        }

        internal static string BytesToUtf8(byte[] bytes)
        {
            // Drops one trailing zero byte, and only one. For example, {0x41, 0, 0} decodes {0x41,
            // 0}. Null passes the test and then throws at bytes.Length.
            if (bytes != null && bytes.Length > 0 && bytes[bytes.Length - 1] == 0)
            {
                return DecodeRange(bytes, 0, bytes.Length - 1);
            }
            return DecodeRange(bytes, 0, bytes.Length);
        }

        internal static string DecodeCount(byte[] bytes, int length)
        {
            // Same single trailing-zero trim, applied to the first length bytes only.
            if (bytes != null && length > 0 && bytes[length - 1] == 0)
            {
                return DecodeRange(bytes, 0, length - 1);
            }
            return DecodeRange(bytes, 0, length);
        }

        internal static string DecodeRange(byte[] bytes, int offset, int length)
        {
            // Uses the encoding from PacketCipher.GetEncoding(757, 643); BytesToUtf8 and
            // DecodeCount both pass through here.
            return (string)EvdeFen.Functions.LEFT.GetEncodedString<Encoding>((Encoding)PacketCipher.GetEncoding(757, 643), bytes, offset, length, 153, 'ç');
        }

        internal static byte[] EncodeWithCharset(string text, string charset)
        {
            try
            {
                // Mirrors DecodeChecked: a null or empty charset falls back to EncodeString, and
                // failures are wrapped in AppException.
                if (charset == null || execmodel.ExistsExecutor.ParseOrLength<string>(charset, 'Ȋ', 'Ⱦ') == 0)
                {
                    return EncodeString(text);
                }
                Encoding encoding = (Encoding)StreamAdapter.GetEncodingByName<string>(GetEncodingByName(charset), 835, 848);
                return (byte[])nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>(encoding, text, 152, 'Ý');
            }
            catch (Exception ex)
            {
                throw new AppException(ex);
            }
        }

        internal static byte[] EncodeString(string text)
        {
            return (byte[])nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>(GetHeaderSeparator(), text, 631, 'Ȳ');
        }

        internal static byte[] GetTextBytes(string text)
        {
            return EncodeString(text);
        }

        internal static byte[] EncodeDefault(string text)
        {
            // Makes the same WinCE test as DecodePlatform to choose between two fixed charset
            // names.
            if (ChunkedPacketWriter.GetPlatform<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(819, 780), 569, 538) != PlatformID.WinCE)
            {
                return EncodeWithCharset(text, MelmeTro.core.ConnectionOption.DecodeString(3, 1116021804, 6));
            }
            return EncodeWithCharset(text, ResponseParser.DecodeStringAlternate(6, 333519446, '9'));
        }

        internal static byte[] EncodeToBytesRaw(string text)
        {
            return (byte[])nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>((Encoding)PacketCipher.GetEncoding(172, 218), text, 896, 'υ');
        }

        internal static string IntToLabel(int value)
        {
            // Formats value with a fixed format string through FormatInt; "as" gives null if the
            // result is not a string.
            return EvdeFen.Functions.TIMEFROMPARTS.FormatInt<string>(ref value, DaemonDataSourceFactory.ResolveName('\u0007', 2, 1485131877, typeof(MelmeTro.core.ServiceStatus)), 260, 301) as string;
        }

        internal static long ParseHexLong(string value)
        {
            return MemoryQueryStatement.ParseNumber<string>(value, NumberStyles.HexNumber, 630, 606);
        }

        internal static long ParseHexLongStrict(string value)
        {
            return MelmeTro.core.DaemonDataSource.ParseLong<string>(value, NumberStyles.HexNumber, 666, 'ʸ');
        }

        internal static char[] StringToChars(string value)
        {
            // Appends a fixed string to value before splitting it into characters.
            string text = QueryPreparationStatement.ConcatenateValues<string, string>(value, ResponseParser.DecodeStringFromTable(4, 851940195, 'ó'), 66, 84);
            return (char[])prirolor.RedShiftDataAccess.ToCharArray<string>(text, 789, 893);
        }

        public static int ReadInt32At(byte[] bytes, int index)
        {
            // Reads four bytes, most significant first, through ReadInt64Le and truncates the
            // result to int.
            return (int)ReadInt64Le(bytes, index, 4);
        }

        public static int BytesToInt32(byte[] bytes)
        {
            return ReadInt32At(bytes, 0);
        }

        /// <summary>
        /// The first byte read becomes the most significant: {01, 02} gives 258. Reading stops at
        /// the array end instead of throwing, so {01, 02, 03} from index 1 with length 4 gives
        /// 0x0203.
        /// </summary>
        public static long ReadInt64Le(byte[] bytes, int index, int length)
        {
            long value = 0L;
            while (length > 0 && index < bytes.Length)
            {
                value = value << 8 | bytes[index++] & 255;
                length--;
            }
            return value;
        }

        /// <summary>
        /// Reads from the last byte of the window backwards, so the first byte ends up least
        /// significant: {01, 02} gives 513. A window reaching past the array returns 0 without
        /// reading.
        /// </summary>
        public static long ReadInt64Be(byte[] bytes, int index, int length)
        {
            long value = 0L;
            while (length > 0 && index + length <= bytes.Length)
            {
                value = value << 8 | bytes[index + length - 1] & 255;
                length--;
            }
            return value;
        }

        public static byte[] Int32ToBytes(int i)
        {
            return Int64ToBytesN(i, 4);
        }

        public static byte[] Int64ToBytes(long i)
        {
            return Int64ToBytesN(i, 8);
        }

        /// <summary>
        /// Lays value out most significant first. A count below 8 drops the high bytes, so 0x010203
        /// with count 2 gives {0x02, 0x03}.
        /// </summary>
        public static byte[] Int64ToBytesN(long value, int count)
        {
            byte[] result = new byte[count];
            WriteInt64Le(value, result, 0, count);
            return result;
        }

        /// <summary>
        /// Lays value out least significant first through WriteInt64Be.
        /// </summary>
        public static byte[] Int64ToBytesCopy(long value, int count)
        {
            byte[] result = new byte[count];
            WriteInt64Be(value, result, 0, count);
            return result;
        }

        public static void WriteInt64Le(long value, byte[] dest, int offset, int size)
        {
            // Fills from the last slot backwards, so the least significant byte lands at offset +
            // size − 1. For example, 0x0102 with size 2 writes 0x01 then 0x02. The shift is
            // arithmetic, so past eight bytes a negative value fills 0xFF.
            for (int i = offset + size - 1; i >= offset; i--)
            {
                dest[i] = (byte)(value & 0xFF);
                value >>= 8;
            }
        }

        public static void WriteInt64Be(long value, byte[] dest, int offset, int size)
        {
            int end = offset + size;
            // Least significant byte goes at offset; past eight bytes a negative value fills 0xFF.
            for (int i = offset; i < end; i++)
            {
                dest[i] = (byte)(value & 0xFF);
                value >>= 8;
            }
        }

        public static string JoinWithSeparator(string[] args, string splitter)
        {
            TextBuffer buffer = new TextBuffer();
            for (int i = 0; i < args.Length; i++)
            {
                // Every item except the last is followed by splitter; the last gets a fixed string
                // instead.
                buffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(args[i], i < args.Length - 1 ? splitter : ResponseParser.DecodeStringAlternate(3, 333513041, 'Ã'), 302, 312));
            }
            return buffer.ToText();
        }

        public static bool IsNullOrEmpty(string str)
        {
            if (str == null)
            {
                return true;
            }
            // Any text for which ParseOrLength gives zero or less counts as empty.
            return execmodel.ExistsExecutor.ParseOrLength<string>(str, 'Ǽ', 'ǈ') <= 0;
        }

        public static string NewGuidText()
        {
            return GuidFactory.CreateGuid(227, '\u0080').ToString();
        }

        public static string GuidFromBytes(byte[] bytes)
        {
            // Null or empty input gives a fixed string; any other array must hold exactly 16
            // bytes, or the Guid constructor throws ArgumentException.
            if (bytes == null || bytes.Length <= 0)
            {
                return ResponseParser.DecodeStringAlternate(0, 333513042, '±');
            }
            return new Guid(bytes).ToString();
        }

        public static byte[] GuidToBytes(string value)
        {
            // Null or empty text gives EmptyBytes, and text that is not a valid GUID makes the
            // Guid constructor throw FormatException.
            if (IsNullOrEmpty(value))
            {
                return EmptyBytes;
            }
            Guid guid = new Guid(value);
            return (byte[])EvdeFen.Functions.NCHAR.GuidToBytes(ref guid, 585, 633);
        }

        public static byte[] ConcatBytes(byte[] left, byte[] right)
        {
            // Both arrays must be non-null; left is copied first and right follows directly after
            // it.
            byte[] result = new byte[left.Length + right.Length];
            NetworkUtilities.CopyBytes(left, 0, result, 0, left.Length);
            NetworkUtilities.CopyBytes(right, 0, result, left.Length, right.Length);
            return result;
        }
    }
}
