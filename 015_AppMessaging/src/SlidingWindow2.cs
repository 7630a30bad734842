/*
 * Holds decompressed output in a circular array whose size must be a power of two, because
 * positions wrap with mask = size - 1. Literal bytes, back-reference copies and stored bytes read
 * from a BitReader2 are written at writePos. Count tracks bytes written but not yet taken, and
 * ReadOut hands over the oldest of them. Of the writers, only FillFrom limits itself to
 * GetFreeSpace, so callers check space before WriteByte or CopyMatch.
 */
namespace App.Messaging
{
    internal sealed class SlidingWindow2
    {
        private int size;
        private int mask;
        private byte[] data;
        private int count;
        private int writePos;
        public SlidingWindow2(int windowSize)
        {
            size = windowSize;
            mask = windowSize - 1;
            this.data = new byte[windowSize];
        }
        public void WriteByte(int value)
        {
            this.count++;
            this.data[writePos++] = (byte) value;
            writePos &= mask;
        }
        private void CopyWrapped(int start, int length, int distance)
        {
            for (int index = 0; index < length; index++)
            {
                this.data[writePos++] = this.data[start++];
                writePos &= mask;
                start &= mask;
            }
        }
        public void CopyMatch(int length, int distance)
        {
            this.count += length;
            // With size 32768, writePos 10 and distance 20, the source starts at (10 - 20) & 32767
            // = 32758.
            int start = writePos - distance & mask;
            int border = size - length;
            // If the source or the destination would pass the array end, the copy goes byte by
            // byte with wrapping.
            if (start > border || writePos >= border)
            {
                CopyWrapped(start, length, distance);
                return;
            }
            // When length <= distance, the source ends at or before writePos, so the ranges do not
            // overlap and one bulk copy works.
            if (length <= distance)
            {
                ArrayUtil.Copy(this.data, start, this.data, writePos, length);
                writePos += length;
                return;
            }
            // An overlapping copy runs forward so that newly written bytes are copied again.
            // Distance 1 with length 5 repeats the last byte five times.
            for (int index = 0; index < length; index++)
            {
                this.data[writePos++] = this.data[start + index];
            }
        }
        public int FillFrom(BitReader2 input, int length)
        {
            if (size - this.count < length)
            {
                length = size - this.count;
            }
            if (input.GetRemainingBytes() < length)
            {
                length = input.GetRemainingBytes();
            }
            int copied;
            int tail = size - writePos;
            if (length > tail)
            {
                copied = input.ReadBytes(this.data, writePos, tail);
                // The copy continues at the array start only if the tail was filled completely.
                if (copied == tail)
                {
                    copied += input.ReadBytes(this.data, 0, length - tail);
                }
            }
            else
            {
                copied = input.ReadBytes(this.data, writePos, length);
            }
            writePos = writePos + copied & mask;
            this.count += copied;
            return copied;
        }
        public int GetFreeSpace()
        {
            return size - this.count;
        }
        public int GetPendingBytes()
        {
            return this.count;
        }
        public int ReadOut(byte[] output, int offset, int length)
        {
            int copyEnd = writePos;
            if (length > this.count)
            {
                length = this.count;
            } else {
                // copyEnd is where the taken bytes end. When fewer than count are wanted, they end
                // short of writePos.
                copyEnd = writePos - this.count + length & mask;
            }
            int copied = length;
            int tailLength = length - copyEnd;
            // With size 16, writePos 3, count 6 and length 6, copyEnd is 3 and tailLength is 3, so
            // data[13..16) is copied, then data[0..3).
            if (tailLength > 0)
            {
                ArrayUtil.Copy(this.data, size - tailLength, output, offset, tailLength);
                offset += tailLength;
                length = copyEnd;
            }
            ArrayUtil.Copy(this.data, copyEnd - length, output, offset, length);
            this.count -= copied;
            if (this.count < 0)
            {
                throw new MailException(199, "window not filled");
            }
            return copied;
        }
    }
}
