/*
 * Computes a 16-byte digest over 64-byte blocks with a three-round compression. HashCore fills the
 * buffer and calls ProcessBuffer whenever it is full. HashFinal pads the data, appends the bit
 * length and writes out the four state words. ProcessBuffer resets bufferOffset, which both
 * callers depend on. HashFinal zeroes the state and consumes byteCount, so another message must
 * start from Reset.
 */
using System;

namespace App.Messaging
{
	internal sealed class Sha1Digest2 : DigestBase
	{
		private const int S11 = 3;

		private const int S12 = 7;

		private const int S13 = 11;

		private const int S14 = 19;

		private const int R11 = 29;

		private const int R12 = 25;

		private const int R13 = 21;

		private const int R14 = 13;

		private const int S21 = 3;

		private const int S22 = 5;

		private const int S23 = 9;

		private const int S24 = 13;

		private const int R21 = 29;

		private const int R22 = 27;

		private const int R23 = 23;

		private const int R24 = 19;

		private const int S31 = 3;

		private const int S32 = 9;

		private const int S33 = 11;

		private const int S34 = 15;

		private const int R31 = 29;

		private const int R32 = 23;

		private const int R33 = 21;

		private const int R34 = 17;

		/// <summary>
		/// Number of bytes currently held in buffer; it stays between 0 and 63 between calls.
		/// </summary>
		private int bufferOffset;

		/// <summary>
		/// Total bytes hashed so far; HashFinal turns it into the bit length.
		/// </summary>
		private long byteCount;

		private uint[] state = new uint[4];

		private byte[] buffer = new byte[64];

		/// <summary>
		/// Scratch space for the 16 little-endian words of the block being compressed.
		/// </summary>
		private uint[] block = new uint[16];

		public Sha1Digest2()
		{
			HashSizeBits = 128;
			Reset();
		}

		public override void Reset()
		{
			// The buffer bytes are not cleared; a bufferOffset of 0 marks the buffer as empty.
			byteCount = bufferOffset = 0;
			state[0] = 1732584193u;
			state[1] = 4023233417u;
			state[2] = 2562383102u;
			state[3] = 271733878u;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			while (count > 0)
			{
				// Takes no more than the free space, so a block is never overfilled. For example,
				// 100 bytes into an empty buffer go in as 64 and then 36.
				int chunk = Math.Min(count, 64 - bufferOffset);
				ArrayUtil.Copy(data, offset, buffer, bufferOffset, chunk);
				count -= chunk;
				offset += chunk;
				byteCount += chunk;
				bufferOffset += chunk;
				if (bufferOffset == 64)
				{
					ProcessBuffer();
				}
			}
		}

		protected override byte[] HashFinal()
		{
			// The 0x80 byte marks the end of the data. There is always room for it, because
			// HashCore empties every full buffer.
			buffer[bufferOffset++] = 128;
			// If the 8-byte length no longer fits, the block is zero-filled and compressed and a
			// fresh one is padded. With 55 bytes buffered the length fits; with 56 it does not.
			if (bufferOffset > 56)
			{
				while (bufferOffset < 64)
				{
					buffer[bufferOffset] = 0;
					bufferOffset++;
				}
				ProcessBuffer();
			}
			while (bufferOffset < 56)
			{
				buffer[bufferOffset] = 0;
				bufferOffset++;
			}
			// The length field is in bits and is written as 64 bits little-endian. The loop runs
			// twice, from 56 to 60 to 64, shifting out 32 bits each time.
			byteCount *= 8L;
			while (bufferOffset < 64)
			{
				buffer[bufferOffset++] = (byte)(byteCount & 255L);
				buffer[bufferOffset++] = (byte)(byteCount >> 8);
				buffer[bufferOffset++] = (byte)(byteCount >> 16);
				buffer[bufferOffset++] = (byte)(byteCount >> 24);
				byteCount >>= 32;
			}
			ProcessBuffer();
			// The state words are emitted little-endian and then zeroed.
			HashBytes = new byte[16];
			int index = 0;
			for (int word = 0; word < 4; word++)
			{
				HashBytes[index++] = (byte)(state[word] & 255u);
				HashBytes[index++] = (byte)(state[word] >> 8);
				HashBytes[index++] = (byte)(state[word] >> 16);
				HashBytes[index++] = (byte)(state[word] >> 24);
				state[word] = 0u;
			}
			return HashBytes;
		}

		/// <summary>
		/// Compresses buffer in three rounds of 16 steps. Round 1 applies the choice function to
		/// words 0..15, with rotations 3/7/11/19 and no constant. Round 2 applies the majority
		/// function in column order 0,4,8,12,1,5,..., with rotations 3/5/9/13. Round 3 applies
		/// parity in the order 0,8,4,12,2,10,6,14,..., with rotations 3/9/11/15. Steps only add and
		/// rotate, relying on unchecked uint wraparound.
		/// </summary>
		private void ProcessBuffer()
		{
			uint a = state[0];
			uint b = state[1];
			uint c = state[2];
			uint d = state[3];
			int word = 0;
			int offset = 0;
			while (word < 16)
			{
				block[word] = (uint)(buffer[offset++] & 255 | buffer[offset++] << 8 & 65280 | buffer[offset++] << 16 & 16711680) | ((uint)buffer[offset++] << 24 & 4278190080u);
				word++;
			}
			a += ((b & c) | (~b & d)) + block[0];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + block[1];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + block[2];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + block[3];
			b = (b << 19 | b >> 13);
			a += ((b & c) | (~b & d)) + block[4];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + block[5];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + block[6];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + block[7];
			b = (b << 19 | b >> 13);
			a += ((b & c) | (~b & d)) + block[8];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + block[9];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + block[10];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + block[11];
			b = (b << 19 | b >> 13);
			a += ((b & c) | (~b & d)) + block[12];
			a = (a << 3 | a >> 29);
			d += ((a & b) | (~a & c)) + block[13];
			d = (d << 7 | d >> 25);
			c += ((d & a) | (~d & b)) + block[14];
			c = (c << 11 | c >> 21);
			b += ((c & d) | (~c & a)) + block[15];
			b = (b << 19 | b >> 13);
			a += ((b & c) | (b & d) | (c & d)) + block[0] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + block[4] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + block[8] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + block[12] + 1518500249u;
			b = (b << 13 | b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + block[1] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + block[5] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + block[9] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + block[13] + 1518500249u;
			b = (b << 13 | b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + block[2] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + block[6] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + block[10] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + block[14] + 1518500249u;
			b = (b << 13 | b >> 19);
			a += ((b & c) | (b & d) | (c & d)) + block[3] + 1518500249u;
			a = (a << 3 | a >> 29);
			d += ((a & b) | (a & c) | (b & c)) + block[7] + 1518500249u;
			d = (d << 5 | d >> 27);
			c += ((d & a) | (d & b) | (a & b)) + block[11] + 1518500249u;
			c = (c << 9 | c >> 23);
			b += ((c & d) | (c & a) | (d & a)) + block[15] + 1518500249u;
			b = (b << 13 | b >> 19);
			a += ((b ^ c ^ d) + block[0] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + block[8] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + block[4] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + block[12] + 1859775393u);
			b = (b << 15 | b >> 17);
			a += ((b ^ c ^ d) + block[2] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + block[10] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + block[6] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + block[14] + 1859775393u);
			b = (b << 15 | b >> 17);
			a += ((b ^ c ^ d) + block[1] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + block[9] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + block[5] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + block[13] + 1859775393u);
			b = (b << 15 | b >> 17);
			a += ((b ^ c ^ d) + block[3] + 1859775393u);
			a = (a << 3 | a >> 29);
			d += ((a ^ b ^ c) + block[11] + 1859775393u);
			d = (d << 9 | d >> 23);
			c += ((d ^ a ^ b) + block[7] + 1859775393u);
			c = (c << 11 | c >> 21);
			b += ((c ^ d ^ a) + block[15] + 1859775393u);
			b = (b << 15 | b >> 17);
			// Adds the round output into the chaining words.
			state[0] += a;
			state[1] += b;
			state[2] += c;
			state[3] += d;
			// Marks the buffer empty; HashCore and HashFinal rely on this after each compression.
			bufferOffset = 0;
		}
	}
}
