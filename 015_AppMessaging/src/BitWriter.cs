/*
 * Packs bit fields into an int accumulator, least significant bit first, and moves them into a
 * growable byte buffer. WriteBits stores two bytes each time 16 or more bits are pending.
 * FlushBits writes out a partly filled accumulator as one or two bytes. Read hands out the stored
 * bytes and rewinds both positions once all of them have been taken.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Collects bits least significant first and hands them out as bytes.
	/// </summary>
	internal sealed class BitWriter
	{
		public const int BufferSize = 33068;

		internal byte[] buffer;
		internal int readPos;
		internal int writePos;
		internal int bitValue;
		internal int bitCount;
		/// <summary>
		/// Keeps 20 bytes of headroom below the buffer end (33068 - 33048). Grow keeps the same
		/// gap, so a two-byte store after the check always fits.
		/// </summary>
		internal int flushLimit;

		public BitWriter()
		{
			buffer = new byte[BufferSize];
			flushLimit = 33048;
		}

		public void Reset()
		{
			readPos = 0;
			writePos = 0;
			bitValue = 0;
			bitCount = 0;
		}

		public void Grow()
		{
			byte[] larger = new byte[buffer.Length * 2];
			ArrayUtil.Copy(buffer, 0, larger, 0, buffer.Length);
			buffer = larger;
			flushLimit = buffer.Length - 20;
		}

		public void FlushBits()
		{
			if (writePos == buffer.Length)
			{
				Grow();
			}
			if (bitCount > 0)
			{
				buffer[writePos++] = (byte)bitValue;
			}
			if (bitCount > 8)
			{
				buffer[writePos++] = (byte)(bitValue >> 8);
			}
			bitValue = 0;
			bitCount = 0;
		}

		public void WriteBits(int value, int count)
		{
			// The new bits sit above those already pending. For example, with 13 bits pending,
			// writing 5 gives 18: two bytes are stored and 2 bits remain.
			bitValue |= value << bitCount;
			bitCount += count;
			if (bitCount >= 16)
			{
				if (writePos > flushLimit)
				{
					Grow();
				}
				buffer[writePos++] = (byte)bitValue;
				buffer[writePos++] = (byte)(bitValue >> 8);
				bitValue >>= 16;
				bitCount -= 16;
			}
		}

		public bool IsEmpty()
		{
			return writePos == 0;
		}

		public int Read(byte[] output, int offset, int count)
		{
			// Moves one whole pending byte into the buffer first, so fewer than 8 bits stay in the
			// accumulator.
			if (bitCount >= 8)
			{
				buffer[writePos++] = (byte)bitValue;
				bitValue >>= 8;
				bitCount -= 8;
			}
			count = Math.Min(count, writePos - readPos);
			ArrayUtil.Copy(buffer, readPos, output, offset, count);
			readPos += count;
			// Once everything has been read, both positions return to 0 and the buffer is reused
			// from its start.
			if (readPos == writePos)
			{
				writePos = readPos = 0;
			}
			return count;
		}
	}
}
