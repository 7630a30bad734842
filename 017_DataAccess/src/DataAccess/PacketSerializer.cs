/*
 * Builds and reads the byte packets of the MySQL client/server protocol: OK, error, EOF,
 * column-definition, prepare-response and row packets, plus length-encoded integers and strings.
 * Each Build method fills a BytesWriter with a payload and passes it to WrapPacketWithHeader,
 * which adds the 3-byte little-endian length and the sequence byte. Builders that emit several
 * packets reuse one scratch writer, calling Reset after each packet and using the next sequence
 * number for each one. The static constructor registers a resource resolver and then decodes six
 * option keys, which IsKnownOption matches case-insensitively. Most builders rethrow failures as
 * MIRORELException, but two return fixed fallback packets instead.
 */
namespace DataAccess
{
    using execmodel;
    using MySQL.Core;
    using nsoftware.IPWorks;
    using MelmeTro;
    using MelmeTro.core;
    using Remote.Common;
    using System;
    using System.IO;
    using System.Text;
    using TDS.Core;

    internal sealed class PacketSerializer
    {
        /// <summary>
        /// Set to 4 MiB (4194304 bytes) by the static constructor.
        /// </summary>
        public static int MaxPacketSize;
        /// <summary>
        /// This key and the five after it are filled only by the static constructor, and
        /// IsKnownOption compares names against them without regard to case.
        /// </summary>
        public static string LegacyOptionKey;
        public static string SecondaryOptionKey;
        public static string TertiaryOptionKey;
        public static string QuaternaryOptionKey;
        public static string AuxiliaryOptionKey;
        public static string DefaultOptionKey;

        static PacketSerializer()
        {
            // The resolver is registered before any of the keys below are decoded, and the
            // constructor keeps that order.
            QueryNormalizer2.RegisterResourceResolver();
            MaxPacketSize = 4194304;
            LegacyOptionKey = ResponseParser.DecodeStringAlternate(6, 333553187, '\u0014');
            SecondaryOptionKey = ResponseParser.DecodeStringAlternate(1, 333553372, 'X');
            TertiaryOptionKey = ResponseParser.DecodeStringAlternate(6, 333553394, 'Z');
            QuaternaryOptionKey = ResponseParser.DecodeStringAlternate(5, 333553284, '\u0099');
            AuxiliaryOptionKey = ResponseParser.DecodeStringAlternate(1, 333553312, '-');
            DefaultOptionKey = ResponseParser.DecodeStringAlternate(6, 333553391, '\u00A8');
        }

        public static byte[] BuildCommandPacket(byte sequence, byte[] data, string text)
        {
            BytesWriter writer = new BytesWriter();
            try
            {
                // The payload begins with 0xFE. After it come the text, the raw data bytes and a
                // single 0 terminator, in that order.
                writer.Write1Byte(254);
                // A MySqlCharset value is passed where WriteStringWithCharset expects an Encoding.
                WriteStringWithCharset(writer, text, MySqlCharset.E_LATIN_1);
                writer.WriteBytes(data, 0, data.Length);
                writer.Write1Byte(0);
                return WrapPacketWithHeader(writer, sequence);
            }
            catch (Exception)
            {
                // Any failure, including a null data array reaching data.Length, surfaces as a
                // MIRORELException and carries no inner exception.
                throw new MIRORELException(ConnectionOption.DecodeString(0, 1116057711, 8), MySqlExceptions.LocalizedMessage(TDS_Token.DecodeCachedString(typeof(VariablePropagation), 1, 1094136050), new object[0]));
            }
        }

        public static byte[] BuildStmtExecutePacket(byte sequence, int affectedRows, int lastInsertId, int warnings, string info, bool moreResults, Encoding encoding)
        {
            BytesWriter writer = new BytesWriter();
            try
            {
                // The payload follows the OK packet layout: a 0 header, then affected rows and
                // last insert id as length-encoded integers, then the 2-byte status, the 2-byte
                // warning count and the info string.
                WriteLengthEncodedInteger(writer, 0L);
                WriteLengthEncodedInteger(writer, (long) affectedRows);
                WriteLengthEncodedInteger(writer, (long) lastInsertId);
                // The status starts at 2. Setting bit 8 for moreResults gives 10, the protocol's
                // flag that another result set follows.
                int status = 2;
                if (moreResults)
                {
                    status |= 8;
                }
                writer.Write2Bytes_LE(status);
                writer.Write2Bytes_LE(warnings);
                if (info == null)
                {
                    // When info is null, a message is built from a decoded format string, the
                    // affected-row count and the warning count.
                    string format = ConnectionOption.DecodeString(lastInsertId, 1116065543, 1) as string;
                    info = VariancePopFunction.FormatMessage<object, object, string>(format, affectedRows, warnings, '\u02EF', 712);
                }
                WriteLengthEncodedString(writer, info, encoding);
                return WrapPacketWithHeader(writer, sequence);
            }
            catch (Exception)
            {
                // On any failure, a fixed prebuilt packet is returned instead of an exception. Its
                // bytes do not depend on the sequence argument.
                return new byte[] { 7, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0 };
            }
        }

        public static byte[] BuildErrorPacket(byte sequence, MySqlError error, Encoding encoding)
        {
            BytesWriter writer = new BytesWriter();
            try
            {
                // Error layout: the 0xFF marker, the 2-byte error code, the '#' marker byte 0x23,
                // then the SQL state and the message.
                writer.Write1Byte(0xff);
                writer.Write2Bytes_LE(error.GetCode());
                writer.Write1Byte(0x23);
                writer.WriteString(error.GetState(), encoding);
                writer.WriteString(error.GetMessage(), encoding);
                return WrapPacketWithHeader(writer, sequence);
            }
            catch (Exception)
            {
                // A fixed fallback error packet is returned on any failure, whatever the sequence
                // or error argument holds.
                return new byte[] { 
                    10, 0, 0, 1, 0xff, 0x17, 4, 0x23, 0x30, 0x38, 0x53, 0x30, 0x31, 0
                 };
            }
        }

        /// <summary>
        /// The EOF layout is appended to whatever the writer already holds, so callers Reset a
        /// reused writer before calling. Status is passed by value, so setting the moreResults bit
        /// does not change the caller's variable.
        /// </summary>
        public static byte[] BuildStatementHeader(BytesWriter writer, byte sequence, int warnings, int status, bool moreResults)
        {
            try
            {
                writer.Write1Byte(0xfe);
                writer.Write2Bytes_LE(warnings);
                if (moreResults)
                {
                    status |= 8;
                }
                writer.Write2Bytes_LE(status);
                return WrapPacketWithHeader(writer, sequence);
            }
            catch (Exception exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(4, 1116057702, 1), MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(8L, null, 994096047, 5), new object[0]), exception);
            }
        }

        public static void WriteNullBitmapRow(CoreWriter writer, ResultSetCursor cursor, int valueFormat, Encoding encoding)
        {
            // The cursor flag selects the binary row format when true and the text format when
            // false.
            bool binary = cursor.GetFlag();
            int bitmapOffset = 2;
            int columnCount = cursor.GetColumnCount();
            // The protocol's binary row bitmap reserves two leading bits, so its size is (columns
            // + 9) / 8 bytes. With 7 columns that is 2 bytes: column 0 sets bit 2 of byte 0, and
            // column 6 sets bit 0 of byte 1.
            byte[] nullBitmap = new byte[(columnCount + 7 + bitmapOffset) / 8];
            // In binary form the row starts with a 0 byte and then the null bitmap. In text form
            // every value is length-prefixed, and a null is the single byte 0xFB. The bitmap
            // needs every binary value before any is written, so each is read once here.
            string[] binaryValues = null;
            if (binary)
            {
                binaryValues = new string[columnCount];
                for (int index = 0; index < columnCount; index++)
                {
                    // Binary values are read with format -1, while the text path uses the caller's
                    // valueFormat.
                    binaryValues[index] = cursor.GetValueText(-1, index);
                    if (binaryValues[index] == null)
                    {
                        nullBitmap[(index + bitmapOffset) / 8] |= (byte) (1 << ((index + bitmapOffset) % 8));
                    }
                }
                writer.Write1Byte(0);
                writer.WriteBytes(nullBitmap);
            }
            for (int index = 0; index < columnCount; index++)
            {
                if (binary)
                {
                    string value = binaryValues[index];
                    ColumnDefinition column = (ColumnDefinition) cursor.GetColumn(index);
                    // A null column writes no bytes in binary form, because its bitmap bit already
                    // marks it.
                    if (value != null)
                    {
                        // The column's GetScale value is passed to the converter as the type that
                        // decides how the value is encoded.
                        MySqlValueConverter.WriteParameterValue(column.GetScale(), writer, encoding, value);
                    }
                }
                else
                {
                    string value = cursor.GetValueText(valueFormat, index) as string;
                    if (value != null)
                    {
                        WriteLengthEncodedString(writer, value, encoding);
                    }
                    else
                    {
                        WriteNull(writer);
                    }
                }
            }
        }

        /// <summary>
        /// The payload is appended to the caller's writer. It holds the count and, only when values
        /// has exactly one element, that element as a second length-encoded integer. A null array
        /// or one of any other length adds nothing more.
        /// </summary>
        public static byte[] WriteLongDataPacket(BytesWriter writer, byte sequence, int count, int[] values)
        {
            try
            {
                WriteLengthEncodedInteger(writer, (long) count);
                if ((values != null) && (values.Length == 1))
                {
                    WriteLengthEncodedInteger(writer, (long) values[0]);
                }
                return WrapPacketWithHeader(writer, sequence);
            }
            catch (Exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(5, 1116057698, 5), MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(1L, null, 994096136, 4), new object[0]));
            }
        }

        public static byte[] BuildBatchPackets(byte sequence, ColumnList2 columns, bool moreResults, Encoding encoding, int charset)
        {
            BytesWriter result = new BytesWriter();
            try
            {
                BytesWriter packet = new BytesWriter();
                // Each column becomes its own packet with the next sequence number, and the shared
                // writer is reset between them. A final EOF packet closes the run. As a byte, the
                // sequence wraps from 255 to 0 in the default unchecked context.
                for (int i = 0; i < columns.GetCount(); i++)
                {
                    // Passing true for writeDefault makes every definition end with the extra
                    // one-byte default value.
                    result.WriteBytes(BuildParameterPacket(packet, sequence++, (ColumnDefinition) columns.GetColumn(i), null, true, encoding, charset));
                    packet.Reset();
                }
                result.WriteBytes(BuildStatementHeader(packet, sequence++, 0, 0, moreResults));
                return result.GetBytes();
            }
            catch (Exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(charset, 1116025225, 6), MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(9L, null, 994096079, 0), new object[0]));
            }
        }

        /// <summary>
        /// Writes one column-definition packet: six length-encoded strings, each falling back to a
        /// decoded constant when its getter returns null, then the fixed-length block announced by
        /// the byte 12.
        /// </summary>
        public static byte[] BuildParameterPacket(BytesWriter writer, byte sequence, ColumnDefinition column, string tableName, bool writeDefault, Encoding encoding, int charset)
        {
            try
            {
                WriteLengthEncodedString(writer, ECertMgr.DecodeString(charset, 1, 675267956), encoding);
                WriteLengthEncodedString(writer, tableName ?? ResponseParser.DecodeStringAlternate(2, 333513040, '\u00CB'), encoding);
                WriteLengthEncodedString(writer, column.GetTypeName() ?? ResponseParser.DecodeStringAlternate(0, 333513042, '\u0006'), encoding);
                WriteLengthEncodedString(writer, column.GetDefaultValue() ?? ResponseParser.DecodeStringAlternate(7, 333513045, '\u0090'), encoding);
                WriteLengthEncodedString(writer, column.GetComment() ?? ResponseParser.DecodeStringAlternate(5, 333513047, '\u00ED'), encoding);
                WriteLengthEncodedString(writer, column.GetLabel() ?? ResponseParser.DecodeStringAlternate(5, 333513047, '\u00E1'), encoding);
                writer.Write1Byte(12);
                // Fixed block order: 2-byte charset, 4-byte GetPrecision, 1-byte type taken from
                // GetScale, 2-byte GetLength, 1-byte GetFlags, then a 2-byte zero filler.
                writer.Write2Bytes_LE(charset);
                writer.Write4Bytes_LE(column.GetPrecision());
                int typeCode = column.GetScale();
                // A type code of 16 is sent as 3. Every other code is written as it is.
                if (typeCode == 16)
                {
                    typeCode = 3;
                }
                writer.Write1Byte(typeCode);
                writer.Write2Bytes_LE(column.GetLength());
                writer.Write1Byte(column.GetFlags());
                writer.Write2Bytes_LE(0);
                if (writeDefault)
                {
                    // Appends a length-prefixed one-byte value, 0x30, after the fixed block.
                    writer.Write1Byte(1);
                    writer.Write1Byte(0x30);
                }
                return WrapPacketWithHeader(writer, sequence);
            }
            catch (Exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(charset, 1116057696, 7), MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(3L, null, 994096078, 1), new object[0]));
            }
        }

        public static byte[] BuildExecutePacket(byte sequence, ItemCollection items, bool moreResults, Encoding encoding, int charset)
        {
            BytesWriter result = new BytesWriter();
            BytesWriter packet = new BytesWriter();
            try
            {
                // The first packet follows the prepare-response layout: a 0 status byte, a 4-byte
                // GetLimit value, the 2-byte source count, the 2-byte item count, a 0 filler and 2
                // zero bytes for warnings.
                packet.Write1Byte(0);
                packet.Write4Bytes_LE(items.GetLimit());
                packet.Write2Bytes_LE(items.GetSourceCount());
                packet.Write2Bytes_LE(items.GetCount());
                packet.Write1Byte(0);
                packet.Write2Bytes_LE(0);
                result.WriteBytes(WrapPacketWithHeader(packet, sequence++));
                packet.Reset();
            }
            catch (Exception exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(charset, 1116057700, 3), ProtocolException.FormatException(exception));
            }
            try
            {
                // Items are sent before source items, and each non-empty group is closed by its
                // own EOF packet. An empty group sends neither definitions nor an EOF.
                if (items.GetCount() > 0)
                {
                    for (int index = 0; index < items.GetCount(); index++)
                    {
                        // The item is cast with 'as', so a non-ColumnDefinition item becomes null.
                        // BuildParameterPacket then fails on it, and the failure is rethrown by
                        // the catch below.
                        result.WriteBytes(BuildParameterPacket(packet, sequence++, items.GetItemAt(index) as ColumnDefinition, ResponseParser.DecodeStringAlternate(6, 333513044, 'l'), false, encoding, charset));
                        packet.Reset();
                    }
                    result.WriteBytes(BuildStatementHeader(packet, sequence++, 0, 0, moreResults));
                    packet.Reset();
                }
                if (items.GetSourceCount() > 0)
                {
                    for (int index = 0; index < items.GetSourceCount(); index++)
                    {
                        result.WriteBytes(BuildParameterPacket(packet, sequence++, items.GetSourceItemAt(index) as ColumnDefinition, ResponseParser.DecodeStringAlternate(3, 333513041, '\u00FA'), false, encoding, charset));
                        packet.Reset();
                    }
                    result.WriteBytes(BuildStatementHeader(packet, sequence++, 0, 0, moreResults));
                }
                return result.GetBytes();
            }
            catch (Exception exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(1, 1116057700, 3), ProtocolException.FormatException(exception));
            }
        }

        /// <summary>
        /// The length is taken from the writer's current contents, so anything left in a reused
        /// writer becomes part of this packet.
        /// </summary>
        public static byte[] WrapPacketWithHeader(CoreWriter writer, byte sequence)
        {
            try
            {
                byte[] payload = writer.GetBytes();
                int length = payload.Length;
                byte[] header = new byte[4];
                // Only the low 24 bits of the length are kept, little-endian. A 300-byte payload
                // with sequence 2 gets the header 0x2C 0x01 0x00 0x02.
                header[0] = (byte) (0xff & length);
                header[1] = (byte) (0xff & (length >> 8));
                header[2] = (byte) (0xff & (length >> 0x10));
                header[3] = sequence;
                TruncatingStream stream = new TruncatingStream();
                try
                {
                    stream.Write(header);
                    stream.Write(payload);
                }
                catch (IOException)
                {
                }
                return stream.ToByteArray();
            }
            catch (Exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(6, 1116057699, 4), DaemonDataSourceFactory.ResolveName('\'', 4, 1485163329, typeof(BatchTransferHelper)));
            }
        }

        public static string ReadLengthEncodedString(CoreReader reader, Encoding encoding)
        {
            // The 0xFB null marker comes back as -1, which becomes a null string. A first byte of
            // 0xFF gives 0 and reads an empty string.
            int length = (int) ReadLengthEncodedInteger(reader);
            if (length < 0)
            {
                return null;
            }
            return reader.ReadString(length, encoding);
        }

        /// <summary>
        /// The reverse of WriteLengthEncodedInteger. The prefixes 0xFC, 0xFD and 0xFE select a 2-,
        /// 3- or 8-byte little-endian value, a first byte below 0xFB is itself the value, and 0xFB
        /// (the null marker) yields -1. Any other first byte yields 0.
        /// </summary>
        public static long ReadLengthEncodedInteger(CoreReader reader)
        {
            int first = reader.Read1Byte();
            if (first < 0xfb)
            {
                return first;
            }
            if (first == 0xfb)
            {
                return -1L;
            }
            if (first == 0xfc)
            {
                return reader.Read2Bytes_LE();
            }
            if (first == 0xfd)
            {
                return reader.Read3Bytes_LE();
            }
            if (first == 0xfe)
            {
                return reader.Read8Bytes_LE();
            }
            return 0L;
        }

        /// <summary>
        /// Reads bytes until a run of terminatorLength zero bytes or the end of the reader, and
        /// decodes everything before the run. With a terminator length of 1, a single zero ends the
        /// value.
        /// </summary>
        public static string ReadRowValue(CoreReader reader, Encoding encoding, int terminatorLength)
        {
            TruncatingStream buffer = new TruncatingStream();
            while (reader.HasMore())
            {
                int value = reader.Read1Byte();
                if (value != 0)
                {
                    buffer.Write(value);
                    continue;
                }
                bool terminated = true;
                // When a shorter run of zeros is followed by a non-zero byte, those zeros are put
                // back into the buffer, followed by that byte, so embedded zeros survive. For
                // example, with length 2, the bytes 41 00 42 00 00 decode from 41 00 42.
                for (int zeros = 1; zeros < terminatorLength; zeros++)
                {
                    int next = reader.Read1Byte();
                    if (next != 0)
                    {
                        terminated = false;
                        for (int k = 0; k < zeros; k++)
                        {
                            buffer.Write(0);
                        }
                        value = next;
                        break;
                    }
                }
                if (terminated)
                {
                    break;
                }
                buffer.Write(value);
            }
            byte[] bytes = buffer.ToByteArray();
            return CoreReader.Bytes2String(bytes, 0, bytes.Length, encoding);
        }

        public static void WriteLengthEncodedString(CoreWriter writer, string value, Encoding encoding)
        {
            try
            {
                // A null string is written as the single byte 0xFB, the same marker that
                // ReadLengthEncodedInteger turns into -1.
                if (value == null)
                {
                    writer.Write1Byte(0xfb);
                    return;
                }
                // The byte length, not the character count, is used for the prefix, so multi-byte
                // characters are counted correctly.
                byte[] bytes = CoreWriter.String2Bytes(value, encoding);
                if (bytes == null)
                {
                    throw new MIRORELException(ConnectionOption.DecodeString(1, 1116057698, 8), DaemonDataSourceFactory.ResolveName('\u00DE', 1, 1485163332, typeof(BlockFormatter)));
                }
                WriteLengthEncodedInteger(writer, (long) bytes.Length);
                writer.WriteBytes(bytes);
            }
            catch (IOException exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(11, 1116057697, 6), ProtocolException.FormatException(exception));
            }
        }

        public static void WriteLengthEncodedInteger(CoreWriter writer, long value)
        {
            // Negative values are rejected, because the encoding has no form for them.
            if (value < 0L)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(4, 1116057700, 3), DaemonDataSourceFactory.ResolveName('P', 1, 1485163332, typeof(UpdateOperator)));
            }
            try
            {
                // Values below 251 take one byte, so 250 becomes 0xFA. Values up to 65534 take
                // 0xFC and 2 bytes, so 251 becomes FC FB 00. Because the checks use <, 65535 takes
                // the 0xFD 3-byte form, and 16777215 or more takes 0xFE and 8 bytes.
                if (value < 0xfbL)
                {
                    writer.Write1Byte((int) value);
                }
                else if (value < 0xffffL)
                {
                    writer.Write1Byte(0xfc);
                    writer.Write2Bytes_LE((int) value);
                }
                else if (value < 0xffffffL)
                {
                    writer.Write1Byte(0xfd);
                    writer.Write3Bytes_LE((int) value);
                }
                else
                {
                    writer.Write1Byte(0xfe);
                    writer.Write8Bytes_LE(value);
                }
            }
            catch (Exception exception)
            {
                throw new MIRORELException(ConnectionOption.DecodeString(5, 1116057702, 1), ProtocolException.FormatException(exception));
            }
        }

        public static void WriteStringWithCharset(CoreWriter writer, string value, Encoding encoding)
        {
            // A decoded suffix is joined to the value before it is written in the given encoding.
            writer.WriteString(QueryPreparationStatement.ConcatenateValues<string, string>(value, ResponseParser.DecodeStringFromTable(0, 851940199, '\u00A4'), 522, 540), encoding);
        }

        /// <summary>
        /// The 8-byte part and the 12-byte part below come from the same generator, so together
        /// they give 20 bytes, each in the range 1 to 127.
        /// </summary>
        public static byte[] CreateAuthSeedPart1()
        {
            return CreateRandomSeed(8);
        }

        public static byte[] CreateAuthSeedPart2()
        {
            return CreateRandomSeed(12);
        }

        public static bool IsKnownOption(string name)
        {
            // A null name is never a known option.
            if (name == null)
            {
                return false;
            }
            return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, LegacyOptionKey)
                || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, SecondaryOptionKey)
                || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, TertiaryOptionKey)
                || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, QuaternaryOptionKey)
                || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, AuxiliaryOptionKey)
                || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, DefaultOptionKey);
        }

        public static bool MatchesDefaultOption(string name)
        {
            // The arguments are in the reverse order from IsKnownOption, with the stored key
            // first.
            return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(DefaultOptionKey, name);
        }

        private static byte[] CreateRandomSeed(int length)
        {
            byte[] seed = CryptoHelper.CreateRandomBytes(length);
            for (int i = 0; i < seed.Length; i++)
            {
                // Masking with 0x7F keeps each byte below 128, and a zero is replaced by 1. The
                // seed therefore never contains a 0 byte, which would read as a terminator in
                // zero-terminated fields.
                byte value = (byte) (0x7f & seed[i]);
                seed[i] = (value == 0) ? ((byte) 1) : value;
            }
            return seed;
        }

        private static void WriteNull(CoreWriter writer)
        {
            // 0xFB is the length-encoded null marker, the same byte WriteLengthEncodedString
            // writes for a null string.
            writer.Write1Byte(0xfb);
        }
    }
}
