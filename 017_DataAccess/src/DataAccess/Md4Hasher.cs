/*
 * Computes a 128-bit MD4 digest through the .NET HashAlgorithm pipeline. HashCore collects input
 * into a 64-byte block buffer and calls ProcessBlock for each full block, which mixes sixteen
 * little-endian words into four chaining words. HashFinal appends the 0x80 marker, zero padding
 * and the 64-bit bit length, compresses the last block or two, and writes the chaining words out
 * as 16 little-endian bytes. Because HashFinal clears the chaining words, Initialize must reload
 * them before the next message.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class Md4Hasher : HashAlgorithm
    {
        private const uint Round2Constant = 1518500249u;
        private const uint Round3Constant = 1859775393u;

        /// <summary>
        /// For each base b, round 3 takes message words b, b+8, b+4 and b+12, so the bases 0, 2, 1,
        /// 3 give the word order 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15.
        /// </summary>
        private static readonly int[] Round3Bases = { 0, 2, 1, 3 };

        private uint[] words;
        /// <summary>
        /// Count of bytes waiting in buffers.Bytes; it stays between 0 and 63 between calls because
        /// a full block is compressed at once.
        /// </summary>
        private int bufferLength;
        /// <summary>
        /// Total message bytes so far; HashFinal turns this into a bit count for the length field.
        /// </summary>
        private long byteCount;
        /// <summary>
        /// Words holds the four chaining words, and Bytes holds the 64-byte block being filled.
        /// </summary>
        private DsaParametersDecoder.KeyBuffers buffers;

        public Md4Hasher()
        {
            this.buffers.Words = new uint[4];
            this.buffers.Bytes = new byte[64];
            this.words = new uint[16];
            this.bufferLength = 0;
            this.byteCount = 0L;
            // HashSizeValue is in bits, so 128 matches the 16-byte HashValue built in HashFinal.
            this.HashSizeValue = 128;
            this.Initialize();
        }

        public override void Initialize()
        {
            // Clearing both counters drops any half-filled block left over from an earlier
            // message.
            this.byteCount = (this.bufferLength = 0);
            this.buffers.Words[0] = 1732584193u;
            this.buffers.Words[1] = 4023233417u;
            this.buffers.Words[2] = 2562383102u;
            this.buffers.Words[3] = 271733878u;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            while (true)
            {
                // These are the bytes still needed to finish the current block; for example, with
                // 10 bytes buffered and 100 arriving, 54 bytes finish and compress the block and
                // the other 46 stay buffered.
                int num = 64 - this.bufferLength;
                bool flag = cbSize >= num;
                if (flag)
                {
                    TimeHelper.CopyBlock(array, ibStart, this.buffers.Bytes, this.bufferLength, num);
                    cbSize -= num;
                    ibStart += num;
                    this.byteCount += (long)num;
                    this.bufferLength += num;
                    bool flag2 = this.bufferLength == 64;
                    if (flag2)
                    {
                        this.ProcessBlock();
                        this.bufferLength = 0;
                    }
                }
                else
                {
                    break;
                }
            }
            bool flag3 = cbSize > 0;
            if (flag3)
            {
                TimeHelper.CopyBlock(array, ibStart, this.buffers.Bytes, this.bufferLength, cbSize);
                this.bufferLength += cbSize;
                this.byteCount += (long)cbSize;
            }
        }

        protected override byte[] HashFinal()
        {
            // If the 0x80 marker leaves more than 56 bytes used, the 8-byte length cannot fit, so
            // this block is zero-filled and compressed and the length goes into a fresh block; a
            // 55-byte message needs one final block, while a 56-byte message needs two.
            this.buffers.Bytes[this.bufferLength++] = 128;
            if (this.bufferLength > 56)
            {
                while (this.bufferLength < 64)
                {
                    this.buffers.Bytes[this.bufferLength] = 0;
                    this.bufferLength++;
                }
                this.ProcessBlock();
            }
            // ProcessBlock set bufferLength back to 0, so this pads whichever block is current up
            // to byte 56.
            while (this.bufferLength < 56)
            {
                this.buffers.Bytes[this.bufferLength] = 0;
                this.bufferLength++;
            }
            // The length field counts bits and is written low byte first in two 4-byte passes; for
            // a 3-byte message the eight bytes are 24, 0, 0, 0, 0, 0, 0, 0.
            this.byteCount *= 8L;
            while (this.bufferLength < 64)
            {
                this.buffers.Bytes[this.bufferLength++] = (byte)(this.byteCount & 255L);
                this.buffers.Bytes[this.bufferLength++] = (byte)(this.byteCount >> 8);
                this.buffers.Bytes[this.bufferLength++] = (byte)(this.byteCount >> 16);
                this.buffers.Bytes[this.bufferLength++] = (byte)(this.byteCount >> 24);
                this.byteCount >>= 32;
            }
            this.ProcessBlock();
            this.HashValue = new byte[16];
            int index = 0;
            for (int i = 0; i < 4; i++)
            {
                uint word = this.buffers.Words[i];
                this.HashValue[index++] = (byte)(word & 255u);
                this.HashValue[index++] = (byte)(word >> 8);
                this.HashValue[index++] = (byte)(word >> 16);
                this.HashValue[index++] = (byte)(word >> 24);
                // The chaining words are zeroed after output, so the instance needs Initialize
                // before it hashes again.
                this.buffers.Words[i] = 0u;
            }
            return this.HashValue;
        }

        private void ProcessBlock()
        {
            uint a = this.buffers.Words[0];
            uint b = this.buffers.Words[1];
            uint c = this.buffers.Words[2];
            uint d = this.buffers.Words[3];

            // The block is decoded as sixteen little-endian words; for example, bytes 01 02 03 04
            // give 0x04030201.
            int offset = 0;
            for (int i = 0; i < 16; i++)
            {
                this.words[i] = (uint)(this.buffers.Bytes[offset] & 255
                    | this.buffers.Bytes[offset + 1] << 8 & 65280
                    | this.buffers.Bytes[offset + 2] << 16 & 16711680)
                    | (uint)this.buffers.Bytes[offset + 3] << 24 & 4278190080u;
                offset += 4;
            }

            // Round 1 uses the selection function, where b picks bits from c or d, on words 0 to
            // 15 in order, rotating by 3, 7, 11 and 19.
            for (int i = 0; i < 16; i += 4)
            {
                a = RotateLeft(a + ((b & c) | (~b & d)) + this.words[i], 3);
                d = RotateLeft(d + ((a & b) | (~a & c)) + this.words[i + 1], 7);
                c = RotateLeft(c + ((d & a) | (~d & b)) + this.words[i + 2], 11);
                b = RotateLeft(b + ((c & d) | (~c & a)) + this.words[i + 3], 19);
            }

            // Round 2 uses the majority function on the columns i, i+4, i+8 and i+12, adds
            // Round2Constant, and rotates by 3, 5, 9 and 13.
            for (int i = 0; i < 4; i++)
            {
                a = RotateLeft(a + ((b & c) | (b & d) | (c & d)) + this.words[i] + Round2Constant, 3);
                d = RotateLeft(d + ((a & b) | (a & c) | (b & c)) + this.words[i + 4] + Round2Constant, 5);
                c = RotateLeft(c + ((d & a) | (d & b) | (a & b)) + this.words[i + 8] + Round2Constant, 9);
                b = RotateLeft(b + ((c & d) | (c & a) | (d & a)) + this.words[i + 12] + Round2Constant, 13);
            }

            // Round 3 uses XOR parity, adds Round3Constant, and rotates by 3, 9, 11 and 15.
            for (int i = 0; i < 4; i++)
            {
                int baseIndex = Round3Bases[i];
                a = RotateLeft(a + (b ^ c ^ d) + this.words[baseIndex] + Round3Constant, 3);
                d = RotateLeft(d + (a ^ b ^ c) + this.words[baseIndex + 8] + Round3Constant, 9);
                c = RotateLeft(c + (d ^ a ^ b) + this.words[baseIndex + 4] + Round3Constant, 11);
                b = RotateLeft(b + (c ^ d ^ a) + this.words[baseIndex + 12] + Round3Constant, 15);
            }

            // Adding the round output to the previous chaining words, modulo 2^32, carries the
            // state from one block to the next.
            this.buffers.Words[0] += a;
            this.buffers.Words[1] += b;
            this.buffers.Words[2] += c;
            this.buffers.Words[3] += d;
            // HashFinal relies on this reset after it compresses its first padding block.
            this.bufferLength = 0;
        }

        /// <summary>
        /// Callers here pass shifts from 3 to 19, so both partial shifts stay between 1 and 31.
        /// </summary>
        private static uint RotateLeft(uint value, int shift)
        {
            return value << shift | value >> (32 - shift);
        }

        static Md4Hasher()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct StateSlot
        {
            internal bool isReady;
            internal FileHandle payload;
        }
    }
}
