/*
 * Stream transforms share one inputStream/outputStream pair: EncodeBase64Stream packs 5-byte
 * blocks into eight 5-bit table symbols with '=' padding, Stop reverses that, GetEnabled
 * percent-escapes bytes, GetCount2 percent-decodes text, and IsFlagSet converts the whole input in
 * one call. Each method reads until the input reports its end, writes to outputStream, and calls
 * ReportProgress along the way. IsStrict shifts which half of the encode or decode table is used.
 * SetFlag and SetText decide which characters GetEnabled leaves unescaped, so they must be called
 * before it.
 */
namespace DataAccess
{
    using System;
    using System.Globalization;

    internal sealed partial class Base64Writer : ConnectionBuffer
    {
        /// <summary>
        /// Reads up to five bytes at a time and writes eight symbols per block, each an encodeTable
        /// index built from 5 consecutive input bits; a short final block is padded with '=' to
        /// keep every output group eight characters long.
        /// </summary>
        internal void EncodeBase64Stream()
        {
            byte[] block = new byte[5];
            int count = 0;
            // Strict mode reads the second run of 32 table entries instead of the first.
            int offset = IsStrict() ? 32 : 0;
            while (true)
            {
                // A result of -1 ends encoding; a result of 0 or above 5 matches the default case
                // and writes nothing.
                count = inputStream.Read(block);
                ReportProgress();
                switch (count)
                {
                    case -1:
                        return;
                    case 1:
                        // For one byte 0x66 (102), the top five bits give index 12 and (102 << 2)
                        // & 28 gives 24, so two symbols are written and six '=' follow.
                        outputStream.Write(encodeTable[(block[0] >> 3 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[0] << 2 & 28) + offset]);
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        break;
                    case 2:
                        outputStream.Write(encodeTable[(block[0] >> 3 & 31) + offset]);
                        // Each symbol after the first joins the leftover low bits of one byte with
                        // the high bits of the next, so a symbol can span a byte boundary.
                        outputStream.Write(encodeTable[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        outputStream.Write(encodeTable[(block[1] >> 1 & 31) + offset]);
                        // Only the lowest bit of the second byte is left at this point, so it is
                        // shifted into the top of a 5-bit group and the rest is padding.
                        outputStream.Write(encodeTable[(block[1] << 4 & 16) + offset]);
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        break;
                    case 3:
                        outputStream.Write(encodeTable[(block[0] >> 3 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        outputStream.Write(encodeTable[(block[1] >> 1 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
                        outputStream.Write(encodeTable[(block[2] << 1 & 30) + offset]);
                        outputStream.Write('=');
                        outputStream.Write('=');
                        outputStream.Write('=');
                        break;
                    case 4:
                        outputStream.Write(encodeTable[(block[0] >> 3 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        outputStream.Write(encodeTable[(block[1] >> 1 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
                        // The fifth symbol takes four bits from the third byte and the top bit of
                        // the fourth.
                        outputStream.Write(encodeTable[(block[2] << 1 & 30) + (block[3] >> 7 & 1) + offset]);
                        outputStream.Write(encodeTable[(block[3] >> 2 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[3] << 3 & 24) + offset]);
                        outputStream.Write('=');
                        break;
                    // A full 5-byte block holds exactly 40 bits, or eight symbols, so no padding
                    // is written.
                    case 5:
                        outputStream.Write(encodeTable[(block[0] >> 3 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[0] << 2 & 28) + (block[1] >> 6 & 3) + offset]);
                        outputStream.Write(encodeTable[(block[1] >> 1 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[1] << 4 & 16) + (block[2] >> 4 & 15) + offset]);
                        outputStream.Write(encodeTable[(block[2] << 1 & 30) + (block[3] >> 7 & 1) + offset]);
                        outputStream.Write(encodeTable[(block[3] >> 2 & 31) + offset]);
                        outputStream.Write(encodeTable[(block[3] << 3 & 24) + (block[4] >> 5 & 7) + offset]);
                        outputStream.Write(encodeTable[(block[4] & 31) + offset]);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Decodes 8-symbol groups back to bytes, ignoring input bytes that have no table entry;
        /// input that ends partway through a group drops the symbols already gathered.
        /// </summary>
        internal void Stop()
        {
            sbyte[] group = new sbyte[8];
            // Strict mode reads decodeTable2 from entry 128 onward.
            int offset = IsStrict() ? 128 : 0;
            byte[] buffer = new byte[65536];
            int position = 0;
            int length = 0;
            while (true)
            {
                int count = 0;
                while (count < 8)
                {
                    // Refills the 64 KB buffer only once it is used up; a read result of zero or
                    // less ends decoding.
                    if (position >= length)
                    {
                        position = 0;
                        length = inputStream.Read(buffer);
                    }
                    ReportProgress();
                    if (length <= 0)
                    {
                        return;
                    }
                    int value = buffer[position++];
                    // The limit check runs first, so decodeTable2 is indexed only for byte values
                    // below half of decodeLimit; a negative entry marks a byte that is skipped.
                    if (value >= decodeLimit / 2 || decodeTable2[value + offset] < 0)
                    {
                        continue;
                    }
                    group[count++] = decodeTable2[offset + value];
                }
                // Trailing entries equal to 99 count as padding, so the remaining size tells how
                // many symbols carry data.
                int size = 8;
                while (group[size - 1] == 99)
                {
                    size--;
                }
                // Sizes 2, 4, 5, 7 and 8 produce 1 to 5 bytes; any other size writes nothing for
                // that group.
                switch (size)
                {
                    case 2:
                        // For symbols 12 and 24, (12 << 3) | (24 >> 2) gives 96 | 6 = 102, which
                        // undoes the encode example.
                        outputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
                        break;
                    case 4:
                        outputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
                        outputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
                        break;
                    case 5:
                        outputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
                        outputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
                        outputStream.Write((group[3] << 4 | group[4] >> 1) & 255);
                        break;
                    case 7:
                        outputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
                        outputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
                        outputStream.Write((group[3] << 4 | group[4] >> 1) & 255);
                        outputStream.Write((group[4] << 7 | group[5] << 2 | group[6] >> 3) & 255);
                        break;
                    case 8:
                        outputStream.Write((group[0] << 3 | group[1] >> 2) & 255);
                        outputStream.Write((group[1] << 6 | group[2] << 1 | group[3] >> 4) & 255);
                        outputStream.Write((group[3] << 4 | group[4] >> 1) & 255);
                        outputStream.Write((group[4] << 7 | group[5] << 2 | group[6] >> 3) & 255);
                        outputStream.Write((group[6] << 5 | group[7]) & 255);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the extra characters that GetEnabled always writes unescaped.
        /// </summary>
        public string GetPosition()
        {
            return options.Text;
        }

        public void SetText(string text)
        {
            options.Text = text;
        }

        /// <summary>
        /// needsEscape covers printable ASCII starting at the space character, and a true entry
        /// means the character is written as is; characters outside 32 to 127 are ignored.
        /// </summary>
        internal void SetFlag(char character, bool allowed)
        {
            if ((character >= ' ') && (character < 128))
            {
                needsEscape[character - ' '] = allowed;
            }
        }

        /// <summary>
        /// Percent-encodes the input and writes printable bytes marked literal without change,
        /// while every other byte becomes '%' plus two hex digits.
        /// </summary>
        internal void GetEnabled()
        {
            // A local copy is widened with the characters from options.Text, so needsEscape itself
            // is not modified.
            bool[] literal = new bool[needsEscape.Length];
            TimeHelper.CopyBlock(needsEscape, 0, literal, 0, literal.Length);
            for (int index = 0; index < options.Text.Length; index++)
            {
                char c = options.Text[index];
                if (c >= ' ' && c < 128)
                {
                    literal[c - 32] = true;
                }
            }
            // hasError selects lowercase hex digits; otherwise uppercase is used.
            char[] digits = hasError ? LowerHexDigits : UpperHexDigits;
            byte[] buffer = new byte[4096];
            byte[] escape = new byte[3];
            // 37 is '%', the fixed first byte of every escape.
            escape[0] = 37;
            int count;
            while ((count = inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    byte value = buffer[index];
                    if (value >= 32 && value < 128 && literal[value - 32])
                    {
                        outputStream.Write((int)value);
                    }
                    else
                    {
                        // Byte 0x2F, if not literal, becomes "%2F" with uppercase digits; bytes of
                        // 128 and above are always escaped.
                        escape[1] = (byte)digits[value >> 4 & 15];
                        escape[2] = (byte)digits[value & 15];
                        outputStream.Write(escape, 0, 3);
                    }
                }
                ReportProgress();
            }
        }

        /// <summary>
        /// Percent-decodes the input after reading all of it, and writes one value for each decoded
        /// character or escape.
        /// </summary>
        internal void GetCount2()
        {
            ByteBuffer2 collected = new ByteBuffer2();
            byte[] buffer = new byte[1000];
            int count;
            while ((count = inputStream.Read(buffer)) != -1)
            {
                ReportProgress();
                collected.WriteRange(buffer, 0, count);
            }
            // All bytes are collected before conversion to text, so an escape can span two reads.
            string text = ByteConverter.DecodeFullText(collected.ToArray());
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                int value = c;
                if (c == '%')
                {
                    try
                    {
                        // Parses the two characters after '%' as hex, so "%41" writes 65; if
                        // parsing throws, the '%' itself is written and the following characters
                        // are handled normally.
                        value = MemoryQueryStatement.ParseNumber<string>(QueryFormatter.ExtractSegment<string>(text, index + 1, 2, 493, 468), NumberStyles.HexNumber, 907, 931);
                        // Skips the two hex characters that were just consumed.
                        index += 2;
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (c == '+')
                {
                    // A '+' decodes to a space, so "a+b" writes 'a', 32, 'b'.
                    value = 32;
                }
                outputStream.Write(value);
            }
        }

        /// <summary>
        /// Reads the whole input, converts it to text, and writes the bytes that
        /// ByteConverter.ComputeKeyBytes returns for that text and a second value obtained from an
        /// external call.
        /// </summary>
        internal void IsFlagSet()
        {
            ByteBuffer2 collected = new ByteBuffer2();
            byte[] buffer = new byte[1000];
            int count;
            while ((count = inputStream.Read(buffer)) != -1)
            {
                ReportProgress();
                collected.WriteRange(buffer, 0, count);
            }
            outputStream.Write(ByteConverter.ComputeKeyBytes(ByteConverter.BytesToText(collected.ToArray()), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675256874)));
        }
    }
}
