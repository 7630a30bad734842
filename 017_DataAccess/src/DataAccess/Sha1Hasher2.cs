/*
 * Computes a 160-bit SHA-1 digest as a HashAlgorithm by buffering input into 64-byte blocks and
 * folding each full block into five chaining words. HashCore copies input into the buffer and
 * tracks a 64-bit bit count split across two 32-bit fields, and ProcessBlock runs whenever the
 * buffer fills. HashFinal pads the tail, appends the bit count, and emits the chaining words
 * big-endian. Initialize must run before hashing, because the constructor leaves the chaining
 * words at zero.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class Sha1Hasher2 : global::System.Security.Cryptography.HashAlgorithm
    {
        /// <summary>
        /// Allocates the buffer, the 80-word schedule and a 20-word chaining array of which only
        /// the first five words are used. The chaining words are left at zero until Initialize
        /// runs.
        /// </summary>
        public Sha1Hasher2()
        {
            this.state.RoundKeys = new uint[20];
            this.state.Rounds = 0;
            this.buffer = new byte[64];
            this.bitCountHigh = 0U;
            this.state.Checksum = 0U;
            this.state.IsExpanded = false;
            this.schedule = new uint[80];
            this.HashSizeValue = 160;
            try
            {
                global::MelmeTro.Formatters.toupper.Apply<global::System.Security.Cryptography.HashAlgorithm>(this, 164, '\u00A0');
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a fresh instance and copies the chaining words, buffer fill, buffer bytes, both
        /// bit-count words, the finalized flag and the schedule, so the copy can continue hashing
        /// from the same point.
        /// </summary>
        public object Clone()
        {
            global::DataAccess.Sha1Hasher2 sha = new global::DataAccess.Sha1Hasher2();
            for (int i = 0; i < 20; i++)
            {
                sha.state.RoundKeys[i] = this.state.RoundKeys[i];
            }
            sha.state.Rounds = this.state.Rounds;
            for (int i = 0; i < this.buffer.Length; i++)
            {
                sha.buffer[i] = this.buffer[i];
            }
            sha.bitCountHigh = this.bitCountHigh;
            sha.state.Checksum = this.state.Checksum;
            sha.state.IsExpanded = this.state.IsExpanded;
            for (int i = 0; i < this.schedule.Length; i++)
            {
                sha.schedule[i] = this.schedule[i];
            }
            return sha;
        }

        /// <summary>
        /// Resets both bit-count words and the buffer fill, loads the five starting chaining words,
        /// and clears the finalized flag so HashFinal pads again.
        /// </summary>
        public override void Initialize()
        {
            this.state.Checksum = (this.bitCountHigh = 0U);
            this.state.Rounds = 0;
            this.state.RoundKeys[0] = 1732584193U;
            this.state.RoundKeys[1] = 4023233417U;
            this.state.RoundKeys[2] = 2562383102U;
            this.state.RoundKeys[3] = 271733878U;
            this.state.RoundKeys[4] = 3285377520U;
            this.state.IsExpanded = false;
        }

        protected override byte[] HashFinal()
        {
            // The finalized flag keeps a second HashFinal call from padding twice; later calls
            // return the same digest from the stored chaining words.
            if (!this.state.IsExpanded)
            {
                this.Pad();
                for (int i = 0; i < 64; i++)
                {
                    this.buffer[i] = 0;
                }
                // Wipes the buffered bytes and bit counts once padding has consumed them.
                this.state.Checksum = (this.bitCountHigh = 0U);
                this.state.IsExpanded = true;
            }
            this.HashValue = new byte[20];
            for (int i = 0; i < 20; i++)
            {
                // Writes each chaining word most significant byte first: for i = 5 this takes word
                // 1 shifted right by 8*(3-1) = 16, its second-highest byte.
                this.HashValue[i] = (byte)(this.state.RoundKeys[i >> 2] >> 8 * (3 - (i & 3)));
            }
            return this.HashValue;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            if (array == null)
            {
                throw new global::System.ArgumentNullException(global::DataAccess.ResponseParser.DecodeStringAlternate(6, 333518429, 'ñ'));
            }
            // Each pass copies part bytes into the buffer at the current fill offset, then
            // advances the input offset, the fill and the bit count by that amount.
            while (cbSize > 0)
            {
                int part = global::DataAccess.TableBuilder.ComputeSlot(cbSize, 64 - this.state.Rounds, 790, 'ͷ');
                global::DataAccess.NetworkHelper.CopyBytes(array, ibStart, this.buffer, this.state.Rounds, part);
                ibStart += part;
                cbSize -= part;
                global::DataAccess.Sha1Hasher2 sha = this;
                int rounds = sha.state.Rounds + part;
                sha.state.Rounds = rounds;
                // Adds part*8 bits to the low count word; a sum smaller than the old value means
                // it wrapped, so the high word takes the carry. For example, 0xFFFFFF00 plus 512
                // wraps to 0x100.
                uint num = this.state.Checksum + (uint)((ulong)part << 3);
                if (num < this.state.Checksum)
                {
                    this.bitCountHigh += 1U;
                }
                this.state.Checksum = num;
                // A full 64-byte buffer is compressed at once, and ProcessBlock resets the fill to
                // zero for the next pass.
                if (this.state.Rounds == 64)
                {
                    this.ProcessBlock();
                }
            }
        }

        private void ProcessBlock()
        {
            // Loads sixteen big-endian words, so bytes 01 02 03 04 become 0x01020304.
            for (int i = 0; i < 16; i++)
            {
                this.schedule[i] = (uint)((int)this.buffer[i * 4] << 24 & -16777216 | (int)this.buffer[i * 4 + 1] << 16 & 16711680 | (int)this.buffer[i * 4 + 2] << 8 & 65280 | (int)(this.buffer[i * 4 + 3] & byte.MaxValue));
            }
            // Expands to 80 words, each the XOR of four earlier words rotated left by one bit.
            for (int i = 16; i < 80; i++)
            {
                uint v = this.schedule[i - 3] ^ this.schedule[i - 8] ^ this.schedule[i - 14] ^ this.schedule[i - 16];
                this.schedule[i] = (v << 1 | v >> 31);
            }
            uint a = this.state.RoundKeys[0];
            uint num = this.state.RoundKeys[1];
            uint num2 = this.state.RoundKeys[2];
            uint num3 = this.state.RoundKeys[3];
            uint num4 = this.state.RoundKeys[4];
            // The four 20-round stages differ only in the mixing function (choose, parity,
            // majority, parity) and in which round constant they add. Each round rotates the
            // working words.
            for (int i = 0; i < 20; i++)
            {
                uint num5 = (a << 5 | a >> 27) + (num & num2 | ~num & num3) + num4 + this.schedule[i] + global::DataAccess.Sha1Hasher2.RoundConstants[0];
                num4 = num3;
                num3 = num2;
                num2 = (num << 30 | num >> 2);
                num = a;
                a = num5;
            }
            for (int i = 20; i < 40; i++)
            {
                uint num6 = (a << 5 | a >> 27) + (num ^ num2 ^ num3) + num4 + this.schedule[i] + global::DataAccess.Sha1Hasher2.RoundConstants[1];
                num4 = num3;
                num3 = num2;
                num2 = (num << 30 | num >> 2);
                num = a;
                a = num6;
            }
            for (int i = 40; i < 60; i++)
            {
                uint num7 = (a << 5 | a >> 27) + (num & num2 | num & num3 | num2 & num3) + num4 + this.schedule[i] + global::DataAccess.Sha1Hasher2.RoundConstants[2];
                num4 = num3;
                num3 = num2;
                num2 = (num << 30 | num >> 2);
                num = a;
                a = num7;
            }
            for (int i = 60; i < 80; i++)
            {
                uint num8 = (a << 5 | a >> 27) + (num ^ num2 ^ num3) + num4 + this.schedule[i] + global::DataAccess.Sha1Hasher2.RoundConstants[3];
                num4 = num3;
                num3 = num2;
                num2 = (num << 30 | num >> 2);
                num = a;
                a = num8;
            }
            // Adds the working words back into the chaining words, then marks the buffer empty.
            this.state.RoundKeys[0] += a;
            this.state.RoundKeys[1] += num;
            this.state.RoundKeys[2] += num2;
            this.state.RoundKeys[3] += num3;
            this.state.RoundKeys[4] += num4;
            this.state.Rounds = 0;
        }

        private void Pad()
        {
            // Fill values up to 55 leave room for the 0x80 marker plus the 8 length bytes in this
            // block. At fill 55 the marker lands at 55 and the length fills 56 to 63 with no zeros
            // between.
            if (this.state.Rounds <= 55)
            {
                this.buffer[this.state.Rounds++] = 128;
                while (this.state.Rounds < 56)
                {
                    this.buffer[this.state.Rounds++] = 0;
                }
            }
            else
            {
                // With fill 56 to 63 the length cannot fit, so the block is closed with the marker
                // and zeros and compressed, and a second block of zeros takes the length.
                this.buffer[this.state.Rounds++] = 128;
                while (this.state.Rounds < 64)
                {
                    this.buffer[this.state.Rounds++] = 0;
                }
                this.ProcessBlock();
                while (this.state.Rounds < 56)
                {
                    this.buffer[this.state.Rounds++] = 0;
                }
            }
            // Stores the 64-bit message length in bits big-endian, high word first, in the last
            // eight bytes.
            this.buffer[56] = (byte)(this.bitCountHigh >> 24);
            this.buffer[57] = (byte)(this.bitCountHigh >> 16);
            this.buffer[58] = (byte)(this.bitCountHigh >> 8);
            this.buffer[59] = (byte)this.bitCountHigh;
            this.buffer[60] = (byte)(this.state.Checksum >> 24);
            this.buffer[61] = (byte)(this.state.Checksum >> 16);
            this.buffer[62] = (byte)(this.state.Checksum >> 8);
            this.buffer[63] = (byte)this.state.Checksum;
            this.ProcessBlock();
        }

        static Sha1Hasher2()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
            // One additive constant per 20-round stage, indexed 0 to 3 in ProcessBlock.
            global::DataAccess.Sha1Hasher2.RoundConstants = new uint[]
            {
                1518500249U,
                1859775393U,
                2400959708U,
                3395469782U
            };
        }

        private static uint[] RoundConstants;

        /// <summary>
        /// Holds the current partial block; state.Rounds counts how many of its 64 bytes are
        /// filled.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Upper 32 bits of the message bit count; state.Checksum holds the lower 32.
        /// </summary>
        private uint bitCountHigh;

        private uint[] schedule;

        private global::DataAccess.AesAlgorithm.ExpandedKey state;
    }
}
