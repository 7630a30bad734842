/*
 * Computes a 128-bit MD5-style digest as a HashAlgorithm: HashCore gathers input into 64-byte
 * blocks and runs each full block through Transform, which mixes it into four state words. The
 * count array keeps a running 64-bit count of bits seen, and buffer keeps the bytes of an
 * unfinished block between calls. HashFinal pads the message, appends the bit count and encodes
 * the state words as the result. Initialize has to run before the first block, and the constructor
 * calls it.
 */
using System;
using System.Security.Cryptography;
using System.Resources;
using Microsoft.VisualBasic;
namespace DataAccess
{
	internal sealed partial class Md5Hasher2 : HashAlgorithm
	{
		public Md5Hasher2()
		{
			// The arrays are allocated before Initialize runs because Initialize writes into them
			// rather than replacing them.
			this.state = new uint[4];
			this.count = new uint[2];
			this.buffer = new byte[64];

			HashSizeValue = 128;
			Initialize();
		}

		public object Clone()
		{
			// The new instance comes out of its constructor already initialized, and the copies
			// below then overwrite that with this instance's progress, so the clone carries on
			// from the same point.
			var CloneObject = new Md5Hasher2();
			Array.Copy(this.state, CloneObject.state, 4);
			Array.Copy(this.count, CloneObject.count, 2);
			Array.Copy(this.buffer, CloneObject.buffer, 64);
			return CloneObject;
		}

		public override void Initialize()
		{
			// The bit count goes back to zero, so the next HashCore call starts filling the buffer
			// at offset 0.
			this.count[0] = 0;
			this.count[1] = 0;

			//Load magic initialization constants.
			state[0] = 0x67452301;
			state[1] = 0xefcdab89;
			state[2] = 0x98badcfe;
			state[3] = 0x10325476;

			for (var i = 0; i < buffer.Length; i++)
				buffer[i] = 0;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			uint i;
			int dataBufferStart;

			//Compute number of bytes mod 64
			dataBufferStart = (int)((count[0] >> 3) & 0x3F);

			//update number of bits
			if ((count[0] += ((uint)cbSize << 3)) < ((uint)cbSize << 3))
				count[1]++;

			// Shifting cbSize left by 3 loses its top three bits, and this adds them to the high
			// word.
			count[1] += ((uint)cbSize >> 29);

			int bytesToFillBuffer = 64 - dataBufferStart;

			//Transform as many times as possible.
			if (cbSize >= bytesToFillBuffer)
			{
				//Fill the rest of the buffer and do the transform.
				TimeHelper.CopyBlock(array, ibStart, buffer, dataBufferStart, bytesToFillBuffer);
				Transform(buffer);
				// i starts at the first input byte after the one that completed the buffered
				// block. The test i + 63 < cbSize admits only full 64-byte blocks, so any shorter
				// tail is left for the buffering below.
				for (i = (uint)bytesToFillBuffer; i + 63 < cbSize; i += 64)
				{
					//Transform the next part
					byte[] temp = new byte[64];
					TimeHelper.CopyBlock(array, (int)(i + ibStart), temp, 0, temp.Length);
					Transform(temp);
				}
				//buffer any leftover
				dataBufferStart = 0;
			}
			else
				i = 0;

			//Buffer remaining input
			TimeHelper.CopyBlock(array, (int)(ibStart + i), buffer, dataBufferStart, cbSize - (int)i);

		}

		protected override byte[] HashFinal()
		{
			// The bit count is encoded before padding because the HashCore calls below add the
			// padding to count. This way the appended length covers only the message, low word
			// first, as 8 little-endian bytes.
			var pad = this.Encode(count);
			uint dataBufferStart = (count[0] >> 3) & 0x3f;
			//pad out to 56 mod 64.
			uint padLength = (dataBufferStart < 56) ? (56 - dataBufferStart) : (120 - dataBufferStart);

			byte[] pad1 = new byte[padLength];

			// Padding always starts with one 1 bit followed by zeros. padLength is never below 8,
			// so index 0 always exists.
			pad1[0] = 0x80;

			for (var i = 1; i < padLength; i++)
				pad1[i] = 0x00;

			HashCore(pad1, 0, pad1.Length);
			// After the padding this 8-byte length ends exactly on a block boundary, so Transform
			// consumes it and nothing is left in the buffer.
			HashCore(pad, 0, pad.Length);
			HashValue = Encode(state);

			return HashValue;
		}

		private void Transform(byte[] array)
		{
			uint a = state[0],
				b = state[1],
				c = state[2],
				d = state[3];
			// A 64-byte block decodes into the 16 little-endian words x[0] to x[15].
			uint[] x = this.Decode(array);

			//round 1
			a += (((b) & (c)) | ((~b) & (d))) + x[0] + 0xd76aa478; a = ((a << 7) | (a >> 25)) + b;
			d += (((a) & (b)) | ((~a) & (c))) + x[1] + 0xe8c7b756; d = ((d << 12) | (d >> 20)) + a;
			c += (((d) & (a)) | ((~d) & (b))) + x[2] + 0x242070db; c = ((c << 17) | (c >> 15)) + d;
			b += (((c) & (d)) | ((~c) & (a))) + x[3] + 0xc1bdceee; b = ((b << 22) | (b >> 10)) + c;
			a += (((b) & (c)) | ((~b) & (d))) + x[4] + 0xf57c0faf; a = ((a << 7) | (a >> 25)) + b;
			d += (((a) & (b)) | ((~a) & (c))) + x[5] + 0x4787c62a; d = ((d << 12) | (d >> 20)) + a;
			c += (((d) & (a)) | ((~d) & (b))) + x[6] + 0xa8304613; c = ((c << 17) | (c >> 15)) + d;
			b += (((c) & (d)) | ((~c) & (a))) + x[7] + 0xfd469501; b = ((b << 22) | (b >> 10)) + c;
			a += (((b) & (c)) | ((~b) & (d))) + x[8] + 0x698098d8; a = ((a << 7) | (a >> 25)) + b;
			d += (((a) & (b)) | ((~a) & (c))) + x[9] + 0x8b44f7af; d = ((d << 12) | (d >> 20)) + a;
			c += (((d) & (a)) | ((~d) & (b))) + x[10] + 0xffff5bb1; c = ((c << 17) | (c >> 15)) + d;
			b += (((c) & (d)) | ((~c) & (a))) + x[11] + 0x895cd7be; b = ((b << 22) | (b >> 10)) + c;
			a += (((b) & (c)) | ((~b) & (d))) + x[12] + 0x6b901122; a = ((a << 7) | (a >> 25)) + b;
			d += (((a) & (b)) | ((~a) & (c))) + x[13] + 0xfd987193; d = ((d << 12) | (d >> 20)) + a;
			c += (((d) & (a)) | ((~d) & (b))) + x[14] + 0xa679438e; c = ((c << 17) | (c >> 15)) + d;
			b += (((c) & (d)) | ((~c) & (a))) + x[15] + 0x49b40821; b = ((b << 22) | (b >> 10)) + c;

			//round 2
			a += ((((b) & (d)) | ((c) & (~(d)))) + x[1] + 0xf61e2562);
			a = ((a << 5) | (a >> 27)) + b;
			d += ((((a) & (c)) | ((b) & (~(c)))) + x[6] + 0xc040b340);
			d = ((d << 9) | (d >> 23)) + a;
			c += ((((d) & (b)) | ((a) & (~(b)))) + x[11] + 0x265e5a51);
			c = ((c << 14) | (c >> 18)) + d;
			b += ((((c) & (a)) | ((d) & (~(a)))) + x[0] + 0xe9b6c7aa);
			b = ((b << 20) | (b >> 12)) + c;
			a += ((((b) & (d)) | ((c) & (~(d)))) + x[5] + 0xd62f105d);
			a = ((a << 5) | (a >> 27)) + b;
			d += ((((a) & (c)) | ((b) & (~(c)))) + x[10] + 0x02441453);
			d = ((d << 9) | (d >> 23)) + a;
			c += ((((d) & (b)) | ((a) & (~(b)))) + x[15] + 0xd8a1e681);
			c = ((c << 14) | (c >> 18)) + d;
			b += ((((c) & (a)) | ((d) & (~(a)))) + x[4] + 0xe7d3fbc8);
			b = ((b << 20) | (b >> 12)) + c;
			a += ((((b) & (d)) | ((c) & (~(d)))) + x[9] + 0x21e1cde6);
			a = ((a << 5) | (a >> 27)) + b;
			d += ((((a) & (c)) | ((b) & (~(c)))) + x[14] + 0xc33707d6);
			d = ((d << 9) | (d >> 23)) + a;
			c += ((((d) & (b)) | ((a) & (~(b)))) + x[3] + 0xf4d50d87);
			c = ((c << 14) | (c >> 18)) + d;
			b += ((((c) & (a)) | ((d) & (~(a)))) + x[8] + 0x455a14ed);
			b = ((b << 20) | (b >> 12)) + c;
			a += ((((b) & (d)) | ((c) & (~(d)))) + x[13] + 0xa9e3e905);
			a = ((a << 5) | (a >> 27)) + b;
			d += ((((a) & (c)) | ((b) & (~(c)))) + x[2] + 0xfcefa3f8);
			d = ((d << 9) | (d >> 23)) + a;
			c += ((((d) & (b)) | ((a) & (~(b)))) + x[7] + 0x676f02d9);
			c = ((c << 14) | (c >> 18)) + d;
			b += ((((c) & (a)) | ((d) & (~(a)))) + x[12] + 0x8d2a4c8a);
			b = ((b << 20) | (b >> 12)) + c;

			//round 3
			a += ((b) ^ (c) ^ (d)) + x[5] + 0xfffa3942; a = ((a << 4) | (a >> 28)) + b;
			d += ((a) ^ (b) ^ (c)) + x[8] + 0x8771f681; d = ((d << 11) | (d >> 21)) + a;
			c += ((d) ^ (a) ^ (b)) + x[11] + 0x6d9d6122; c = ((c << 16) | (c >> 16)) + d;
			b += ((c) ^ (d) ^ (a)) + x[14] + 0xfde5380c; b = ((b << 23) | (b >> 9)) + c;
			a += ((b) ^ (c) ^ (d)) + x[1] + 0xa4beea44; a = ((a << 4) | (a >> 28)) + b;
			d += ((a) ^ (b) ^ (c)) + x[4] + 0x4bdecfa9; d = ((d << 11) | (d >> 21)) + a;
			c += ((d) ^ (a) ^ (b)) + x[7] + 0xf6bb4b60; c = ((c << 16) | (c >> 16)) + d;
			b += ((c) ^ (d) ^ (a)) + x[10] + 0xbebfbc70; b = ((b << 23) | (b >> 9)) + c;
			a += ((b) ^ (c) ^ (d)) + x[13] + 0x289b7ec6; a = ((a << 4) | (a >> 28)) + b;
			d += ((a) ^ (b) ^ (c)) + x[0] + 0xeaa127fa; d = ((d << 11) | (d >> 21)) + a;
			c += ((d) ^ (a) ^ (b)) + x[3] + 0xd4ef3085; c = ((c << 16) | (c >> 16)) + d;
			b += ((c) ^ (d) ^ (a)) + x[6] + 0x04881d05; b = ((b << 23) | (b >> 9)) + c;
			a += ((b) ^ (c) ^ (d)) + x[9] + 0xd9d4d039; a = ((a << 4) | (a >> 28)) + b;
			d += ((a) ^ (b) ^ (c)) + x[12] + 0xe6db99e5; d = ((d << 11) | (d >> 21)) + a;
			c += ((d) ^ (a) ^ (b)) + x[15] + 0x1fa27cf8; c = ((c << 16) | (c >> 16)) + d;
			b += ((c) ^ (d) ^ (a)) + x[2] + 0xc4ac5665; b = ((b << 23) | (b >> 9)) + c;

			//round 4
			a += ((c) ^ ((b) | (~(d)))) + x[0] + 0xf4292244; a = ((a << 6) | (a >> 26)) + b;
			d += ((b) ^ ((a) | (~(c)))) + x[7] + 0x432aff97; d = ((d << 10) | (d >> 22)) + a;
			c += ((a) ^ ((d) | (~(b)))) + x[14] + 0xab9423a7; c = ((c << 15) | (c >> 17)) + d;
			b += ((d) ^ ((c) | (~(a)))) + x[5] + 0xfc93a039; b = ((b << 21) | (b >> 11)) + c;
			a += ((c) ^ ((b) | (~(d)))) + x[12] + 0x655b59c3; a = ((a << 6) | (a >> 26)) + b;
			d += ((b) ^ ((a) | (~(c)))) + x[3] + 0x8f0ccc92; d = ((d << 10) | (d >> 22)) + a;
			c += ((a) ^ ((d) | (~(b)))) + x[10] + 0xffeff47d; c = ((c << 15) | (c >> 17)) + d;
			b += ((d) ^ ((c) | (~(a)))) + x[1] + 0x85845dd1; b = ((b << 21) | (b >> 11)) + c;
			a += ((c) ^ ((b) | (~(d)))) + x[8] + 0x6fa87e4f; a = ((a << 6) | (a >> 26)) + b;
			d += ((b) ^ ((a) | (~(c)))) + x[15] + 0xfe2ce6e0; d = ((d << 10) | (d >> 22)) + a;
			c += ((a) ^ ((d) | (~(b)))) + x[6] + 0xa3014314; c = ((c << 15) | (c >> 17)) + d;
			b += ((d) ^ ((c) | (~(a)))) + x[13] + 0x4e0811a1; b = ((b << 21) | (b >> 11)) + c;
			a += ((c) ^ ((b) | (~(d)))) + x[4] + 0xf7537e82; a = ((a << 6) | (a >> 26)) + b;
			d += ((b) ^ ((a) | (~(c)))) + x[11] + 0xbd3af235; d = ((d << 10) | (d >> 22)) + a;
			c += ((a) ^ ((d) | (~(b)))) + x[2] + 0x2ad7d2bb; c = ((c << 15) | (c >> 17)) + d;
			b += ((d) ^ ((c) | (~(a)))) + x[9] + 0xeb86d391; b = ((b << 21) | (b >> 11)) + c;

			//Hash accumulation
			state[0] += a;
			state[1] += b;
			state[2] += c;
			state[3] += d;
		}

		//Produce a byte array from and int array.
		private byte[] Encode(uint[] input)
		{
			int size = input.Length * 4;
			uint i = 0;
			uint j = 0;

			byte[] array = new byte[size];

			// Each word becomes four bytes, least significant first, so the four state words give
			// the 16-byte digest.
			for (i = 0; j < size; i++)
			{
				array[j++] = ((byte)(input[i]));
				array[j++] = ((byte)(input[i] >> 8));
				array[j++] = ((byte)(input[i] >> 16));
				array[j++] = ((byte)(input[i] >> 24));
			}
			return array;
		}

		//Convert a byte array to a uint array.
		private uint[] Decode(byte[] input)
		{
			uint i, j;

			// Integer division means any trailing bytes beyond a multiple of 4 are ignored.
			long size = input.Length / 4;

			uint[] array = new uint[size];

			for (i = j = 0; j < size; j++, i += 4)
			{
				array[j] = (uint)(((input[i] & 0xff) | ((input[i + 1] & 0xff) << 8) | ((input[i + 2] & 0xff) << 16) | ((input[i + 3] & 0xff) << 24)) & 0xffffffff);
			}
			return array;
		}

		/// <summary>
		/// Holds the bytes of an unfinished 64-byte block between HashCore calls.
		/// </summary>
		private byte[] buffer;
		/// <summary>
		/// Message length in bits as a 64-bit value, with the low word at index 0 and the high word
		/// at index 1.
		/// </summary>
		private uint[] count;
		/// <summary>
		/// The four chaining words that each Transform updates and HashFinal encodes.
		/// </summary>
		private uint[] state;
	}

}
