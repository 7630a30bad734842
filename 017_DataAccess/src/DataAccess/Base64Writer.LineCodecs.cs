/*
 * Converts bytes from inputStream into line-based text encodings on outputStream and back.
 * FinishFlush reads the whole input, decodes it with a named charset and writes it as UTF-8.
 * UpdateStart writes a header, then uuencoded lines, then a trailer, and UpdateDeadline decodes
 * such lines. EncodeQuotedPrintable escapes bytes and leaves line splitting to FlushEncodedLine.
 * All of them share block, currentBuffer, currentBlock and MaxLength, so only one should run at a
 * time, and each reports progress after its reads.
 */
using System;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed partial class Base64Writer : ConnectionBuffer
    {
        internal void FinishFlush()
        {
            ByteBuffer2 buffer = new ByteBuffer2();
            var array = new byte[1000];
            int count;
            // Only -1 ends the loop; a read of zero bytes just appends nothing and reads again.
            while ((count = inputStream.Read(array)) != -1)
            {
                ReportProgress();
                buffer.WriteRange(array, 0, count);
            }

            // The input is decoded as a whole, so a multi-byte character is never split across the
            // 1000-byte reads.
            outputStream.Write(ByteConverter.EncodeUtf8Bytes(ByteConverter.DecodeWithName(buffer.ToArray(), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 6, 675256878))));
        }

        internal void UpdateStart()
        {
            outputStream.Write(ByteConverter.EncodeUtf8Bytes(nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[]
            {
                nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675274525),
                footer,
                ReturnValueCommand.DecodeTableEntry(1079453762, 27, 5, 7L),
                charset,
                DaemonDataSourceFactory.ResolveName('á', 2, 1485138188, typeof(FailingResultSet))
            }, 447, 412)));
            int count;
            int b;
            // 45 input bytes make 60 encoded characters, so a full line starts with length
            // character 45+32 = 77.
            while ((count = inputStream.Read(block, 0, 45)) != -1)
            {
                ReportProgress();
                // Zeroing the two bytes after the data lets a final group of one or two bytes
                // encode as padding; block must therefore hold count+2 bytes.
                block[count] = 0;
                block[count + 1] = 0;
                currentBuffer[0] = (byte)(count + 32);
                currentBlock = 0;
                MaxLength = 1;
                while (currentBlock < count)
                {
                    // Each 3 bytes become four 6-bit values plus 32, with zero written as 96 so no
                    // spaces appear; for example 0x43 0x61 0x74 gives 16, 54, 5, 52, written as
                    // 48, 86, 37, 84.
                    b = block[currentBlock] >> 2;
                    currentBuffer[MaxLength++] = (byte)((b != 0) ? (b + 32) : 96);
                    b = (block[currentBlock] & 3) << 4 | (block[currentBlock + 1] & 255) >> 4;
                    currentBuffer[MaxLength++] = (byte)((b != 0) ? (b + 32) : 96);
                    b = (block[currentBlock + 1] & 15) << 2 | (block[currentBlock + 2] & 255) >> 6;
                    currentBuffer[MaxLength++] = (byte)((b != 0) ? (b + 32) : 96);
                    b = block[currentBlock + 2] & 63;
                    currentBuffer[MaxLength++] = (byte)((b != 0) ? (b + 32) : 96);
                    currentBlock += 3;
                }

                currentBuffer[MaxLength++] = 13;
                currentBuffer[MaxLength++] = 10;
                outputStream.Write(currentBuffer, 0, MaxLength);
            }

            // The trailer is written only after the input is exhausted.
            outputStream.Write(ByteConverter.EncodeUtf8Bytes(MelmeTro.Formatters.toitalic.Ⴃ(991541620, '\u001C', 7)));
        }

        internal void UpdateDeadline()
        {
            // 32767 marks that no line length has been seen yet; the first line sets it, and any
            // later, shorter line marks the last line.
            int lineLength = 32767;
            bool lastLine = false;
            try
            {
                // block must already hold the first input line; a length character of 96 means
                // zero bytes and ends decoding.
                while (block[0] != 96)
                {
                    int length = block[0] - 32;
                    if (length < lineLength)
                    {
                        if (lineLength != 32767)
                        {
                            lastLine = true;
                        }
                        else
                        {
                            lineLength = length;
                        }
                    }

                    currentBlock = 1;
                    MaxLength = 0;
                    // Groups of four characters decode to three bytes until at least length bytes
                    // exist, and padding bytes past length are not written.
                    do
                    {
                        int num = block[currentBlock++];
                        num = (num != 96) ? (num - 32) : 0;
                        int num2 = block[currentBlock++];
                        num2 = (num2 != 96) ? (num2 - 32) : 0;
                        currentBuffer[MaxLength++] = (byte)((num << 2) + (num2 >> 4));
                        int num3 = block[currentBlock++];
                        num3 = (num3 != 96) ? (num3 - 32) : 0;
                        currentBuffer[MaxLength++] = (byte)((num2 << 4) + (num3 >> 2));
                        int num4 = block[currentBlock++];
                        num4 = (num4 != 96) ? (num4 - 32) : 0;
                        currentBuffer[MaxLength++] = (byte)((num3 << 6) + num4);
                    } while (MaxLength < length);

                    outputStream.Write(currentBuffer, 0, length);
                    // Both LF and CRLF line ends are skipped.
                    if (block[currentBlock] == 10)
                    {
                        currentBlock++;
                    }
                    else if (block[currentBlock] == 13 && block[currentBlock + 1] == 10)
                    {
                        currentBlock += 2;
                    }

                    // The window is 63 bytes, enough for a length character, 60 characters and
                    // CRLF; unread bytes shift to the front and the freed space is refilled.
                    if (currentBlock < 63)
                    {
                        TimeHelper.CopyBlock(block, currentBlock, block, 0, 63 - currentBlock);
                    }

                    int read = inputStream.Read(block, 63 - currentBlock, currentBlock);
                    ReportProgress();
                    // The first empty read still lets the line already buffered be decoded, and
                    // the second empty read ends the loop. If a short line already set lastLine,
                    // the first empty read ends it.
                    if (read <= 0)
                    {
                        if (lastLine)
                        {
                            break;
                        }

                        lastLine = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while decoding, such as an index out of range on malformed input,
                // surfaces as a ProtocolException with code 1.
                throw new ProtocolException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541605, '\u0004', 4));
            }
        }

        private static bool IsSafeCharacter(int a)
        {
            // Printable ASCII except '=' (61), plus tab, passes through; everything else becomes
            // an escape.
            bool result = (a >= 32 && a <= 60) || (a >= 62 && a <= 126) || a == 9;
            return result;
        }

        private void FlushEncodedLine()
        {
            // 75 is the default cut point, leaving room for the '=' soft break within 76
            // characters.
            int num = 75;
            activeBuffer = 1 - activeBuffer;
            byte[] next = blocks[activeBuffer];
            if (MaxLength > 76)
            {
                // Searching for '=' from 73 keeps an escape from being split. For example, with
                // MaxLength 79 and '=' at 74, bytes 74 to 78 move to the next buffer, and 74 '='
                // characters plus CRLF are written.
                for (int i = 73; i < MaxLength - 2; i++)
                {
                    if (currentBuffer[i] == 61)
                    {
                        num = i;
                        break;
                    }
                }

                MaxLength -= num;
                TimeHelper.CopyBlock(currentBuffer, num, next, 0, MaxLength);
                currentBuffer[num++] = 61;
            }
            else if (MaxLength <= 0)
            {
                num = 0;
            }
            else
            {
                num = MaxLength;
                MaxLength = 0;
                byte b = currentBuffer[num - 1];
                // Trailing space or tab before a line break is escaped, since quoted-printable
                // lines may not end in whitespace.
                if (b == 32 || b == 9)
                {
                    currentBuffer[num - 1] = 61;
                    currentBuffer[num++] = (byte)LowerHexDigits[b >> 4 & 15];
                    currentBuffer[num++] = (byte)LowerHexDigits[b & 15];
                }
            }

            currentBuffer[num++] = 13;
            currentBuffer[num++] = 10;
            outputStream.Write(currentBuffer, 0, num);
            // The swapped buffer, holding any carried-over remainder counted by MaxLength, becomes
            // the one that is filled next.
            currentBuffer = next;
        }

        internal void EncodeQuotedPrintable()
        {
            int num = inputStream.Read();
            // num2 holds one byte of lookahead; 10 means none is pending.
            int num2 = 10;
            MaxLength = 0;
            while (num != -1)
            {
                if (num == 13)
                {
                    num2 = inputStream.Read();
                    // CRLF becomes a hard line break. A lone CR is escaped, and the peeked byte is
                    // handled next.
                    if (num2 == 10)
                    {
                        ReportProgress();
                        this.FlushEncodedLine();
                        num = inputStream.Read();
                        ReportProgress();
                        continue;
                    }
                }

                if (IsSafeCharacter(num))
                {
                    currentBuffer[MaxLength++] = (byte)num;
                }
                else
                {
                    currentBuffer[MaxLength++] = 61;
                    currentBuffer[MaxLength++] = (byte)LowerHexDigits[num >> 4 & 15];
                    currentBuffer[MaxLength++] = (byte)LowerHexDigits[num & 15];
                }

                if (MaxLength > 76)
                {
                    this.FlushEncodedLine();
                }

                if (num2 == 10)
                {
                    num = inputStream.Read();
                }
                else
                {
                    num = num2;
                }

                ReportProgress();
                num2 = 10;
            }

            // The last partial line is written without a closing CRLF.
            if (MaxLength > 0)
            {
                outputStream.Write(currentBuffer, 0, MaxLength);
            }
        }

        internal void Flush4()
        {
            SetFlag(false);
        }
    }
}
