/*
 * Decodes and encodes hexadecimal text between the writer's input and output streams, and hashes
 * the input stream. SetFlag decodes "=XX" escapes and "=\r\n" soft line breaks as in
 * quoted-printable. TransferStreams and DecodeBytes turn plain hex text back into bytes. The
 * EncodeHex family turns bytes into hex digits, with the case chosen by a flag. Stream methods
 * call ReportProgress after each read, and most of them wrap any failure in a ProtocolException.
 */
using System;







using MelmeTro;

using MelmeTro.core.j2cs;

using System.Runtime.CompilerServices;



using System.Net.Sockets;

using System.IO;





using System.Runtime;

using System.Security.Cryptography;

using Community.CsharpSqlite;

using DataAccess;

using nsoftware.IPWorksSSH;



namespace DataAccess

{
    internal sealed partial class Base64Writer : ConnectionBuffer

    {

        /// <summary>
        /// Bytes other than '=' (61) pass through unchanged. After '=', two bytes are read: CRLF is
        /// a soft line break and is dropped, and two hex digits become one byte. An input that ends
        /// right after '=' ends decoding quietly. When lenient is false, malformed escapes throw a
        /// ProtocolException with code 1.
        /// </summary>
        internal void SetFlag(bool lenient)

        {

            int first;

            int next;

            int count = 0;

            // Holds the two bytes that follow an '='. It is reused for every escape, so only the
            // first count bytes are valid after a short read.
            byte[] pair = new byte[2];

            while ((first = inputStream.Read()) != -1)
            {

                ReportProgress();

                if (first != 61)
                {

                    outputStream.Write(first);

                    continue;

                }

                next = inputStream.Read();

                if (next == -1)
                {

                    return;

                }

                ReportProgress();

                // On "==", the next two bytes must be CRLF and at least one more byte must follow,
                // which then goes through the normal two-byte escape handling below.
                if (next == 61)
                {

                    count = inputStream.Read(pair);

                    ReportProgress();

                    try
                    {

                        if (count != 2)
                        {

                            throw new ProtocolException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541606, '\u0084', 7));

                        }

                        if (pair[0] != 13 || pair[1] != 10)
                        {

                            throw new ProtocolException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541607, 'Á', 6));

                        }

                        next = inputStream.Read();

                        if (next == -1)
                        {

                            throw new ProtocolException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541607, '5', 6));

                        }

                        ReportProgress();

                    }

                    catch (ProtocolException ex)
                    {

                        // Only code-1 failures are forgiven, and only in lenient mode. The
                        // consumed marker bytes and whatever part of the pair was read are then
                        // written back out instead of being decoded.
                        if (!lenient || ex.GetCode() != 1)
                        {

                            throw;

                        }

                        outputStream.Write(first);

                        outputStream.Write(next);

                        outputStream.Write(pair, 0, count);

                        continue;

                    }

                }

                pair[0] = (byte)next;

                next = inputStream.Read();

                if (next == -1)
                {

                    throw new ProtocolException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541606, '7', 7));

                }

                pair[1] = (byte)next;

                ReportProgress();

                // "=\r\n" is a soft line break, so nothing is written for it.
                if (pair[0] == 13 && pair[1] == 10)
                {

                    continue;

                }

                // Both bytes must be in 0-9 (48-57), A-F (65-70) or a-f (97-102).
                bool invalid = !((pair[0] >= 48 && pair[0] <= 57) || (pair[0] >= 65 && pair[0] <= 70) || (pair[0] >= 97 && pair[0] <= 102))
                    || !((pair[1] >= 48 && pair[1] <= 57) || (pair[1] >= 65 && pair[1] <= 70) || (pair[1] >= 97 && pair[1] <= 102));

                if (invalid)
                {

                    if (!lenient)
                    {

                        throw new ProtocolException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541605, '\u0087', 4));

                    }

                    // In lenient mode an invalid escape is written out as a fixed byte sequence,
                    // followed by the two raw bytes.
                    outputStream.Write(ByteConverter.LoadDefaultBytes(ResponseParser.DecodeStringAlternate(7, 333513748, 'y')));

                    outputStream.Write(pair);

                    continue;

                }

                // The offset is chosen by character range: 87 for lowercase ('a' 97 gives 10), 55
                // for uppercase ('A' 65 gives 10) and 48 for digits. For example, "=3D" gives (3
                // << 4) | 13 = 0x3D.
                int value = (byte)((pair[0] - (pair[0] > 96 ? 87 : pair[0] > 64 ? 55 : 48)) << 4 & 240);

                value |= (byte)((pair[1] - (pair[1] > 96 ? 87 : pair[1] > 64 ? 55 : 48)) & 15);

                outputStream.Write(value);

            }

        }

        /// <summary>
        /// Hashes the whole underlying input stream with the named algorithm. When Connected is
        /// false the raw digest is written; otherwise it is hex-encoded, with hasError as the
        /// lowercase flag. Any exception, including one from creating the hasher, is rethrown
        /// wrapped in a ProtocolException.
        /// </summary>
        internal void WriteHash(string algorithm)

        {

            try
            {

                object hasher = ResultListBase.CreateHasher<string>(algorithm, 877, '\u0331');

                byte[] hash = ColumnRewriter.HashStream<HashAlgorithm, Stream>((HashAlgorithm)hasher, inputStream.BaseStream, 372, 333) as byte[];

                if (!Connected)
                {

                    outputStream.Write(hash);

                }

                else
                {

                    outputStream.Write(EncodeHex(hash, hasError));

                }

            }

            catch (Exception ex)
            {

                throw new ProtocolException(ex);

            }

        }

        /// <summary>
        /// The stored flag is passed as the lowercase argument by WriteHash and CopyStream.
        /// </summary>
        public void SetLowercaseOutput(bool value)

        {

            hasError = value;

        }

        /// <summary>
        /// Encodes the input as hex in 4096-byte chunks. Each chunk needs twice its size in output,
        /// so hexBuffer is 8192 bytes.
        /// </summary>
        private void CopyStream()

        {

            byte[] readBuffer = new byte[4096];

            byte[] hexBuffer = new byte[readBuffer.Length * 2];

            try
            {

                int count;

                while ((count = inputStream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {

                    ReportProgress();

                    count = EncodeHexInto(readBuffer, 0, hexBuffer, 0, count, hasError);

                    outputStream.Write(hexBuffer, 0, count);

                }

            }

            catch (Exception ex)
            {

                throw new ProtocolException(ex);

            }

        }

        public static byte[] EncodeHex(byte[] data, bool lowercase)

        {

            object result = EncodeHexRange(data, 0, data.Length, lowercase);



            return result as byte[];

        }

        /// <summary>
        /// Clamps count so the range does not run past the end of data. The result is exactly twice
        /// the clamped count.
        /// </summary>
        public static byte[] EncodeHexRange(byte[] data, int offset, int count, bool lowercase)

        {

            if (offset + count > data.Length)
            {

                count = data.Length - offset;

            }

            byte[] result = new byte[count * 2];

            EncodeHexInto(data, offset, result, 0, count, lowercase);

            return result;

        }

        /// <summary>
        /// Count is clamped twice: first to the bytes left in source, then to half the room left in
        /// target. The return value is the number of digit bytes written. For example, with a
        /// 5-byte target at offset 0 and count 3, count becomes 2 and the method returns 4.
        /// </summary>
        public static int EncodeHexInto(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count, bool lowercase)

        {

            if (sourceOffset + count > source.Length)
            {

                count = source.Length - sourceOffset;

            }

            if (targetOffset + count * 2 > target.Length)
            {

                count = (target.Length - targetOffset) / 2;

            }

            char[] digits = lowercase ? LowerHexDigits : UpperHexDigits;

            int end = sourceOffset + count;

            while (sourceOffset < end)
            {

                byte value = source[sourceOffset];

                // The high nibble comes first, so 0xAF (175) uses digit indexes 10 and then 15.
                target[targetOffset++] = (byte)digits[value >> 4 & 15];

                target[targetOffset++] = (byte)digits[value & 15];

                sourceOffset++;

            }

            return count * 2;

        }

        /// <summary>
        /// Decodes hex from the input to the output, reporting progress on this instance.
        /// </summary>
        private void RunTransfer()

        {

            TransferStreams(inputStream, outputStream, this);

        }

        /// <summary>
        /// Decodes a slice of hex text held in memory, with no progress reporting. The output
        /// stream is closed even if decoding fails, and an IOException from closing is ignored.
        /// </summary>
        public static byte[] DecodeBytes(byte[] data, int offset, int count)

        {

            TruncatingStream output = new TruncatingStream();

            CoreStream input = new MemoryBufferStream(data, offset, count);

            byte[] result;

            try
            {

                TransferStreams(input, output, null);

                result = output.ToByteArray();

            }

            finally
            {

                try
                {

                    output.Close();

                }

                catch (IOException)
                {

                }

            }

            return result;

        }

        /// <summary>
        /// Each read must return an even number of hex digits, because every pair is decoded on its
        /// own. The odd-count exception is caught by the method's own catch and rethrown inside a
        /// new ProtocolException. A null progress skips reporting.
        /// </summary>
        public static void TransferStreams(CoreStream source, CoreStream target, Base64Writer progress)

        {

            try
            {

                byte[] hexBuffer = new byte[4096];

                // Each pair of digits yields one byte, so half the read buffer is enough.
                byte[] decoded = new byte[hexBuffer.Length / 2];

                int count;

                while ((count = source.Read(hexBuffer)) > 0)
                {

                    if (count % 2 != 0)
                    {

                        throw new ProtocolException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 3, 675263059));

                    }

                    if (progress != null)
                    {

                        progress.ReportProgress();

                    }

                    int written = DecodeHexInto(hexBuffer, 0, decoded, 0, count);

                    target.Write(decoded, 0, written);

                }

            }

            catch (Exception ex)
            {

                throw new ProtocolException(ex);

            }

        }

        /// <summary>
        /// The digits are not checked, so callers must pass valid hex characters and an even count.
        /// For example, "3d" gives '3' 51-48=3 and 'd' 100-87=13, so 0x3D.
        /// </summary>
        private static int DecodeHexInto(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count)

        {

            int written = 0;

            int value;

            for (int position = 0; position < count; position += 2)
            {

                value = source[sourceOffset + position];

                // The high nibble is stored first. The low nibble is then ORed into the same
                // target byte.
                target[targetOffset + written] = (byte)((value - (value > 96 ? 87 : value > 64 ? 55 : 48)) << 4 & 240);

                value = source[sourceOffset + position + 1];

                target[targetOffset + written] |= (byte)((value - (value > 96 ? 87 : value > 64 ? 55 : 48)) & 15);

                written++;

            }

            return written;

        }

        /// <summary>
        /// Decodes exactly the two hex characters at offset into one byte.
        /// </summary>
        public static byte ReadHexByte(byte[] data, int offset)

        {

            byte[] result = new byte[1];



            DecodeHexInto(data, offset, result, 0, 2);



            return result[0];

        }

    }

}
