/*
 * Computes an MD5 digest incrementally. HashCore gathers input into 64-byte blocks and runs
 * Compress on each full one. HashFinal feeds the padding and the 64-bit bit length back through
 * HashCore, then encodes the four state words. The chaining state, bit counter and partial block
 * live in instance fields shared by these methods, and Reset returns all three to their start
 * values.
 */
using System;

namespace App.Messaging
{
	internal sealed class Md5Digest2 : DigestBase
	{
		private const int S11 = 7;

		private const int S12 = 12;

		private const int S13 = 17;

		private const int S14 = 22;

		private const int S21 = 5;

		private const int S22 = 9;

		private const int S23 = 14;

		private const int S24 = 20;

		private const int S31 = 4;

		private const int S32 = 11;

		private const int S33 = 16;

		private const int S34 = 23;

		private const int S41 = 6;

		private const int S42 = 10;

		private const int S43 = 15;

		private const int S44 = 21;

		/// <summary>
		/// Four 32-bit chaining words. Compress updates them, and HashFinal writes them out
		/// little-endian as the digest.
		/// </summary>
		private uint[] state = new uint[4];

		/// <summary>
		/// Message length in bits as a 64-bit value split in two: count[0] holds the low 32 bits
		/// and count[1] the high ones.
		/// </summary>
		private uint[] count = new uint[2];

		private byte[] buffer = new byte[64];

		public Md5Digest2()
		{
			HashSizeBits = 128;
			try
			{
				Reset();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns a new instance with its own copies of the state, counter and buffer, so the copy
		/// can be finished without disturbing this one. The copy's constructor runs Reset first,
		/// and those values are then overwritten.
		/// </summary>
		public object GetHashSize()
		{
			Md5Digest2 copy = new Md5Digest2();
			for (int i = 0; i < state.Length; i++)
			{
				copy.state[i] = state[i];
			}
			for (int j = 0; j < count.Length; j++)
			{
				copy.count[j] = count[j];
			}
			for (int k = 0; k < buffer.Length; k++)
			{
				copy.buffer[k] = buffer[k];
			}
			return copy;
		}

		/// <summary>
		/// Zeroes the bit counter, loads the fixed initial chaining words and clears the buffer.
		/// </summary>
		public override void Reset()
		{
			count[0] = (count[1] = 0u);
			state[0] = 1732584193u;
			state[1] = 4023233417u;
			state[2] = 2562383102u;
			state[3] = 271733878u;
			for (int i = 0; i < buffer.Length; i++)
			{
				buffer[i] = 0;
			}
		}

		/// <summary>
		/// Returns the live state array, not a copy, so any change by the caller alters this
		/// digest.
		/// </summary>
		public uint[] GetState()
		{
			return state;
		}

		protected override void HashCore(byte[] input, int offset, int length)
		{
			// Gives the number of bytes already buffered: the bit count converted to bytes and
			// masked to 0..63. It is read before the counter is advanced.
			int index = (int)count[0] >> 3 & 63;
			count[0] += (uint)length << 3;
			// If the low word is smaller after the addition, it wrapped past 2^32, so one is
			// carried into the high word.
			if (count[0] < (uint)length << 3)
			{
				count[1] += 1u;
			}
			// Shifting length left by 3 drops its top 3 bits, and adding length >> 29 puts them
			// into the high word.
			count[1] += (uint)length >> 29;
			int partLength = 64 - index;
			int position;
			// Example: with 60 bytes buffered and 10 arriving, partLength is 4. Those 4 bytes
			// complete the block. The loop is skipped because 4 + 63 is not below 10, and the
			// other 6 bytes land at buffer[0].
			if (length >= partLength)
			{
				ArrayUtil.Copy(input, offset, buffer, index, partLength);
				Compress(buffer);
				byte[] chunk = new byte[64];
				position = partLength;
				// Compresses each further full 64-byte run from input through a scratch copy. A
				// leftover of fewer than 64 bytes stays for the buffer.
				while (position + 63 < length)
				{
					ArrayUtil.Copy(input, position + offset, chunk, 0, chunk.Length);
					Compress(chunk);
					position += 64;
				}
				index = 0;
			}
			else
			{
				position = 0;
			}
			ArrayUtil.Copy(input, offset + position, buffer, index, length - position);
		}

		protected override byte[] HashFinal()
		{
			// The length is encoded before padding because the HashCore calls below advance the
			// counter.
			byte[] bits = Encode(count);
			uint index = count[0] >> 3 & 63u;
			// Pads until 56 bytes sit in the block, leaving 8 for the length. Index 10 needs 46
			// bytes; index 60 needs 60 (one full block plus 56); index 56 needs 64.
			uint padLength = (index < 56u) ? (56u - index) : (120u - index);
			byte[] padding = new byte[(int)padLength];
			padding[0] = 128;
			for (uint i = 1u; i < padLength; i += 1u)
			{
				padding[(int)i] = 0;
			}
			// After both calls the total is a whole number of blocks, so the last Compress has run
			// and nothing is left pending.
			this.HashCore(padding, 0, padding.Length);
			this.HashCore(bits, 0, bits.Length);
			HashBytes = Encode(state);
			return HashBytes;
		}

		/// <summary>
		/// Runs four rounds of 16 steps on one 64-byte block. Each step adds a boolean mix of three
		/// words, a message word and a constant, rotates left, then adds the neighbouring word. The
		/// rounds read message words in the orders i, 1+5i, 5+3i and 7i (mod 16), with rotations
		/// 7/12/17/22, 5/9/14/20, 4/11/16/23 and 6/10/15/21. The sums rely on unchecked uint
		/// wraparound; a checked context would throw.
		/// </summary>
		private void Compress(byte[] input)
		{
			uint a = state[0];
			uint b = state[1];
			uint c = state[2];
			uint d = state[3];
			uint[] x = Decode(input);
			a += (b & c | ~b & d) + x[0] + 3614090360u;
			a = (a << 7 | a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[1] + 3905402710u;
			d = (d << 12 | d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[2] + 606105819u;
			c = (c << 17 | c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[3] + 3250441966u;
			b = (b << 22 | b >> 10);
			b += c;
			a += (b & c | ~b & d) + x[4] + 4118548399u;
			a = (a << 7 | a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[5] + 1200080426u;
			d = (d << 12 | d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[6] + 2821735955u;
			c = (c << 17 | c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[7] + 4249261313u;
			b = (b << 22 | b >> 10);
			b += c;
			a += (b & c | ~b & d) + x[8] + 1770035416u;
			a = (a << 7 | a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[9] + 2336552879u;
			d = (d << 12 | d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[10] + 4294925233u;
			c = (c << 17 | c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[11] + 2304563134u;
			b = (b << 22 | b >> 10);
			b += c;
			a += (b & c | ~b & d) + x[12] + 1804603682u;
			a = (a << 7 | a >> 25);
			a += b;
			d += (a & b | ~a & c) + x[13] + 4254626195u;
			d = (d << 12 | d >> 20);
			d += a;
			c += (d & a | ~d & b) + x[14] + 2792965006u;
			c = (c << 17 | c >> 15);
			c += d;
			b += (c & d | ~c & a) + x[15] + 1236535329u;
			b = (b << 22 | b >> 10);
			b += c;
			a += (b & d | c & ~d) + x[1] + 4129170786u;
			a = (a << 5 | a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[6] + 3225465664u;
			d = (d << 9 | d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[11] + 643717713u;
			c = (c << 14 | c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[0] + 3921069994u;
			b = (b << 20 | b >> 12);
			b += c;
			a += (b & d | c & ~d) + x[5] + 3593408605u;
			a = (a << 5 | a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[10] + 38016083u;
			d = (d << 9 | d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[15] + 3634488961u;
			c = (c << 14 | c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[4] + 3889429448u;
			b = (b << 20 | b >> 12);
			b += c;
			a += (b & d | c & ~d) + x[9] + 568446438u;
			a = (a << 5 | a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[14] + 3275163606u;
			d = (d << 9 | d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[3] + 4107603335u;
			c = (c << 14 | c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[8] + 1163531501u;
			b = (b << 20 | b >> 12);
			b += c;
			a += (b & d | c & ~d) + x[13] + 2850285829u;
			a = (a << 5 | a >> 27);
			a += b;
			d += (a & c | b & ~c) + x[2] + 4243563512u;
			d = (d << 9 | d >> 23);
			d += a;
			c += (d & b | a & ~b) + x[7] + 1735328473u;
			c = (c << 14 | c >> 18);
			c += d;
			b += (c & a | d & ~a) + x[12] + 2368359562u;
			b = (b << 20 | b >> 12);
			b += c;
			a += (b ^ c ^ d) + x[5] + 4294588738u;
			a = (a << 4 | a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[8] + 2272392833u;
			d = (d << 11 | d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[11] + 1839030562u;
			c = (c << 16 | c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[14] + 4259657740u;
			b = (b << 23 | b >> 9);
			b += c;
			a += (b ^ c ^ d) + x[1] + 2763975236u;
			a = (a << 4 | a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[4] + 1272893353u;
			d = (d << 11 | d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[7] + 4139469664u;
			c = (c << 16 | c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[10] + 3200236656u;
			b = (b << 23 | b >> 9);
			b += c;
			a += (b ^ c ^ d) + x[13] + 681279174u;
			a = (a << 4 | a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[0] + 3936430074u;
			d = (d << 11 | d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[3] + 3572445317u;
			c = (c << 16 | c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[6] + 76029189u;
			b = (b << 23 | b >> 9);
			b += c;
			a += (b ^ c ^ d) + x[9] + 3654602809u;
			a = (a << 4 | a >> 28);
			a += b;
			d += (a ^ b ^ c) + x[12] + 3873151461u;
			d = (d << 11 | d >> 21);
			d += a;
			c += (d ^ a ^ b) + x[15] + 530742520u;
			c = (c << 16 | c >> 16);
			c += d;
			b += (c ^ d ^ a) + x[2] + 3299628645u;
			b = (b << 23 | b >> 9);
			b += c;
			a += (c ^ (b | ~d)) + x[0] + 4096336452u;
			a = (a << 6 | a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[7] + 1126891415u;
			d = (d << 10 | d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[14] + 2878612391u;
			c = (c << 15 | c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[5] + 4237533241u;
			b = (b << 21 | b >> 11);
			b += c;
			a += (c ^ (b | ~d)) + x[12] + 1700485571u;
			a = (a << 6 | a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[3] + 2399980690u;
			d = (d << 10 | d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[10] + 4293915773u;
			c = (c << 15 | c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[1] + 2240044497u;
			b = (b << 21 | b >> 11);
			b += c;
			a += (c ^ (b | ~d)) + x[8] + 1873313359u;
			a = (a << 6 | a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[15] + 4264355552u;
			d = (d << 10 | d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[6] + 2734768916u;
			c = (c << 15 | c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[13] + 1309151649u;
			b = (b << 21 | b >> 11);
			b += c;
			a += (c ^ (b | ~d)) + x[4] + 4149444226u;
			a = (a << 6 | a >> 26);
			a += b;
			d += (b ^ (a | ~c)) + x[11] + 3174756917u;
			d = (d << 10 | d >> 22);
			d += a;
			c += (a ^ (d | ~b)) + x[2] + 718787259u;
			c = (c << 15 | c >> 17);
			c += d;
			b += (d ^ (c | ~a)) + x[9] + 3951481745u;
			b = (b << 21 | b >> 11);
			b += c;
			// The block's result is added to the chaining words rather than stored in their place.
			state[0] += a;
			state[1] += b;
			state[2] += c;
			state[3] += d;
		}

		/// <summary>
		/// Writes the low byte of each word first, so four state words become 16 bytes and the two
		/// counter words become 8.
		/// </summary>
		private byte[] Encode(uint[] input)
		{
			int length = input.Length * 4;
			byte[] output = new byte[length];
			int word = 0;
			int index = 0;
			while (index < length)
			{
				output[index++] = (byte)input[word];
				output[index++] = (byte)(input[word] >> 8);
				output[index++] = (byte)(input[word] >> 16);
				output[index++] = (byte)(input[word] >> 24);
				word++;
			}
			return output;
		}

		/// <summary>
		/// Reads little-endian words. Bytes beyond a multiple of four are ignored, and a 64-byte
		/// block gives 16 words.
		/// </summary>
		private uint[] Decode(byte[] input)
		{
			int length = input.Length / 4;
			uint[] output = new uint[length];
			int word = 0;
			int index = 0;
			while (word < length)
			{
				output[word] = (uint)(input[index++] & 255 | input[index++] << 8 & 65280 | input[index++] << 16 & 16711680) | ((uint)input[index++] << 24 & 4278190080u);
				word++;
			}
			return output;
		}
	}
}
