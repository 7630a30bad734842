/*
 * Reads bits least-significant first from a byte window, holding pending bits in an int buffer
 * that PeekBits refills two bytes at a time. Callers either peek and then skip, or call ReadBits.
 * A request that the buffer and window together cannot meet returns -1 and consumes nothing.
 * Whenever the window length left is odd, SetInput and ReadBytes move one byte into the buffer, so
 * the usual refill can take two. ReadBytes and GetRemainingBytes count buffered bits as whole
 * bytes, so a caller aligns with AlignToByte before a raw byte copy.
 */
namespace App.Messaging
{
    internal sealed class BitReader2
    {
        private byte[] window;
        private int windowStart;
        private int windowEnd;
        private int buffer;
        private int bitsInBuffer;
        public int PeekBits(int count)
        {
            if (bitsInBuffer < count)
            {
                if (this.windowStart == this.windowEnd)
                {
                    return -1;
                }
                // With one byte left, it is taken only if it would be enough. Otherwise -1 is
                // returned and the byte stays in the window.
                if (this.windowStart == this.windowEnd - 1)
                {
                    if (bitsInBuffer + 8 < count)
                    {
                        return -1;
                    }
                    this.buffer |= (this.window[this.windowStart++] & 255) << bitsInBuffer;
                    bitsInBuffer += 8;
                }
                else
                {
                    this.buffer |= (this.window[this.windowStart++] & 255 | (this.window[this.windowStart++] & 255) << 8) << bitsInBuffer;
                    bitsInBuffer += 16;
                }
            }
            // Keeps only the low count bits. For example, buffer 0b1011 with count 3 gives 0b011 =
            // 3, and the higher bits stay for later.
            return this.buffer & (1 << count) - 1;
        }
        public void SkipBits(int count)
        {
            // Nothing is checked here, so count must be covered by a prior successful PeekBits, or
            // bitsInBuffer goes negative.
            this.buffer >>= count;
            bitsInBuffer -= count;
        }
        public int ReadBits(int count)
        {
            int value = PeekBits(count);
            if (value != -1)
            {
                SkipBits(count);
            }
            return value;
        }
        public int TryReadBits(int count)
        {
            int value = PeekBits(count);
            if (value != -1)
            {
                SkipBits(count);
            }
            return value;
        }
        public int GetBitCount()
        {
            return bitsInBuffer;
        }
        public int GetRemainingBytes()
        {
            // Five window bytes with 13 buffered bits give 5 + 1 = 6.
            return this.windowEnd - this.windowStart + (bitsInBuffer >> 3);
        }
        public void AlignToByte()
        {
            // Drops the bits below the next byte boundary. For example, 13 buffered bits lose 5,
            // leaving 8.
            this.buffer >>= bitsInBuffer & 7;
            bitsInBuffer &= 65528;
        }
        public bool IsAtEnd()
        {
            return this.windowStart == this.windowEnd;
        }
        public int ReadBytes(byte[] output, int offset, int length)
        {
            int count = 0;
            // Buffered bits are expected to be a multiple of 8 here, as they are after
            // AlignToByte.
            while (bitsInBuffer > 0 && length > 0)
            {
                output[offset++] = (byte) this.buffer;
                this.buffer >>= 8;
                bitsInBuffer -= 8;
                length--;
                count++;
            }
            if (length == 0)
            {
                return count;
            }
            int available = this.windowEnd - this.windowStart;
            if (length > available)
            {
                length = available;
            }
            ArrayUtil.Copy(this.window, this.windowStart, output, offset, length);
            this.windowStart += length;
            if ((this.windowStart - this.windowEnd & 1) != 0)
            {
                this.buffer = this.window[this.windowStart++] & 255;
                bitsInBuffer = 8;
            }
            return count + length;
        }
        public BitReader2()
        {
        }
        public void Reset()
        {
            this.windowStart = 0;
            this.windowEnd = 0;
            bitsInBuffer = 0;
            this.buffer = 0;
        }
        public void SetInput(byte[] data, int offset, int length)
        {
            int end;
            // Unread bytes are merged ahead of the new data. Three left plus four new gives a
            // 7-byte array whose first byte then goes to the buffer, leaving 6.
            if (this.windowStart < this.windowEnd)
            {
                byte[] merged = new byte[length + this.windowEnd - this.windowStart];
                ArrayUtil.Copy(this.window, this.windowStart, merged, 0, this.windowEnd - this.windowStart);
                ArrayUtil.Copy(data, offset, merged, this.windowEnd - this.windowStart, length);
                offset = 0;
                length = merged.Length;
                data = merged;
            }
            end = offset + length;
            if (offset < 0 || end > data.Length || offset > end)
            {
                throw new MailException(199, "Argument out of range");
            }
            if ((length & 1) != 0)
            {
                this.buffer |= (data[offset++] & 255) << bitsInBuffer;
                bitsInBuffer += 8;
            }
            this.window = data;
            this.windowStart = offset;
            this.windowEnd = end;
        }
    }
}
