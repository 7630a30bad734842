/*
 * Computes a 16-byte Poly1305 tag over a byte stream. SetKey splits a 32-byte key into a clamped
 * multiplier r (state.FirstTable) and an added value s (pad). Update feeds data through a 16-byte
 * carry-over buffer into ProcessBlocks, which folds each block into the accumulator h
 * (state.SecondTable) modulo 2^130-5. Finish flushes any partial block, reduces h fully, adds s
 * and keeps the result for GetTag. Reset clears the key as well as the data, so SetKey must follow
 * it before new data is fed.
 */
using System;

namespace DataAccess
{
	internal sealed class Poly1305
	{
		private uint[] pad;

		private int bufferLength;

		private byte[] buffer;

		private byte[] tag;

		private nsoftware.IPWorks.DefaultETelnetEvents.LookupTables state;

		public Poly1305()
		{
			this.state = new nsoftware.IPWorks.DefaultETelnetEvents.LookupTables();
			this.pad = new uint[4];
			this.state.FirstTable = new uint[4];
			this.state.SecondTable = new uint[5];
			this.bufferLength = 0;
			this.buffer = new byte[16];
			this.tag = new byte[0];
			this.Reset();
		}

		public void Reset()
		{
			this.bufferLength = 0;
			for (int i = 0; i < 16; i++)
			{
				this.buffer[i] = 0;
			}
			for (int i = 0; i < 4; i++)
			{
				this.pad[i] = (this.state.FirstTable[i] = 0u);
			}
			for (int i = 0; i < 5; i++)
			{
				this.state.SecondTable[i] = 0u;
			}
			this.tag = new byte[0];
		}

		public void Reinitialize()
		{
			this.Reset();
		}

		/// <summary>
		/// Bytes 0-15 become r and bytes 16-31 become s, both read little-endian, so key needs at
		/// least 32 bytes. The return value is always 0.
		/// </summary>
		public int SetKey(byte[] key)
		{
			this.LoadWords(key, 0, 16, this.state.FirstTable);
			this.LoadWords(key, 16, 16, this.pad);
			this.ClampKey();
			return 0;
		}

		public void Update(byte[] data, int offset, int count)
		{
			this.UpdateCore(data, offset, count, this);
		}

		public void Update(byte[] data, int count)
		{
			this.Update(data, 0, count);
		}

		public void Finish()
		{
			this.tag = this.ComputeTag(this);
		}

		public byte[] GetTag()
		{
			return this.tag;
		}

		/// <summary>
		/// Tail bytes are held in buffer until they complete a block. For example, with
		/// bufferLength 10 and count 20, 6 bytes fill and flush the buffer, and the other 14 bytes
		/// form no full block, so they are buffered with bufferLength 14. A null data throws, and a
		/// zero count changes nothing.
		/// </summary>
		private void UpdateCore(byte[] data, int offset, int count, Poly1305 context)
		{
			if (data == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(2, 333518425, '\u0097'));
			}
			if (count == 0)
			{
				return;
			}
			if (context.bufferLength > 0)
			{
				int needed = 16 - context.bufferLength;
				if (count < needed)
				{
					Array.Copy(data, offset, context.buffer, context.bufferLength, count);
					context.bufferLength += count;
					return;
				}
				Array.Copy(data, offset, context.buffer, context.bufferLength, needed);
				this.ProcessBlocks(context.buffer, 16, 0, 1u, context);
				offset += needed;
				count -= needed;
			}
			int remainder = count % 16;
			count -= remainder;
			if (count >= 16)
			{
				this.ProcessBlocks(data, count, offset, 1u, context);
				offset += count;
			}
			if (remainder > 0)
			{
				Array.Copy(data, offset, context.buffer, 0, remainder);
			}
			context.bufferLength = remainder;
		}

		/// <summary>
		/// A partial block gets a single 1 byte and zero fill by hand, so it is processed with
		/// padBit 0 and not the 2^128 bit that full blocks get.
		/// </summary>
		private byte[] ComputeTag(Poly1305 context)
		{
			uint[] reduced = new uint[5];
			if (context.bufferLength > 0)
			{
				context.buffer[context.bufferLength++] = 1;
				for (int i = context.bufferLength; i < 16; i++)
				{
					context.buffer[i] = 0;
				}
				this.ProcessBlocks(context.buffer, 16, 0, 0u, context);
			}
			uint[] h = context.state.SecondTable;
			// Adding 5 gives h - (2^130 - 5) + 2^130, so bit 130 (reduced[4] >> 2) shows whether h
			// is at least the modulus. The mask then picks h or h minus the modulus without
			// branching.
			ulong carry;
			reduced[0] = (uint)(carry = (ulong)h[0] + 5uL);
			reduced[1] = (uint)(carry = (ulong)h[1] + (carry >> 32));
			reduced[2] = (uint)(carry = (ulong)h[2] + (carry >> 32));
			reduced[3] = (uint)(carry = (ulong)h[3] + (carry >> 32));
			reduced[4] = h[4] + (uint)(carry >> 32);
			uint mask = 0u - (reduced[4] >> 2);
			reduced[0] &= mask;
			reduced[1] &= mask;
			reduced[2] &= mask;
			reduced[3] &= mask;
			mask = ~mask;
			h[0] = (h[0] & mask) | reduced[0];
			h[1] = (h[1] & mask) | reduced[1];
			h[2] = (h[2] & mask) | reduced[2];
			h[3] = (h[3] & mask) | reduced[3];
			// s is added modulo 2^128, and the carry out of h[3] is dropped.
			h[0] = (uint)(carry = (ulong)h[0] + (ulong)context.pad[0]);
			h[1] = (uint)(carry = (ulong)h[1] + (carry >> 32) + (ulong)context.pad[1]);
			h[2] = (uint)(carry = (ulong)h[2] + (carry >> 32) + (ulong)context.pad[2]);
			h[3] = (uint)(carry = (ulong)h[3] + (carry >> 32) + (ulong)context.pad[3]);
			context.tag = this.ToBytes(h);
			return context.tag;
		}

		private byte[] ToBytes(uint[] words)
		{
			byte[] result = new byte[16];
			uint word = 0u;
			uint index = 0u;
			while (index < 16u)
			{
				result[index++] = (byte)(words[word] & 255u);
				result[index++] = (byte)(words[word] >> 8 & 255u);
				result[index++] = (byte)(words[word] >> 16 & 255u);
				result[index++] = (byte)(words[word] >> 24 & 255u);
				word++;
			}
			return result;
		}

		private void LoadWords(byte[] data, int offset, int length, uint[] words)
		{
			int end = offset + length;
			int word = 0;
			for (int position = offset; position < end; position += 4)
			{
				words[word] = ReadUInt32(data, position);
				word++;
			}
		}

		/// <summary>
		/// Clears the top 4 bits of each r word and the low 2 bits of words 1-3. This keeps the
		/// products in ProcessBlocks within 64 bits and makes the s1-s3 shortcut exact.
		/// </summary>
		private void ClampKey()
		{
			this.state.FirstTable[0] &= 0x0FFFFFFFu;
			this.state.FirstTable[1] &= 0x0FFFFFFCu;
			this.state.FirstTable[2] &= 0x0FFFFFFCu;
			this.state.FirstTable[3] &= 0x0FFFFFFCu;
		}

		private void ProcessBlocks(byte[] data, int length, int offset, uint padBit, Poly1305 context)
		{
			uint[] r = context.state.FirstTable;
			uint[] h = context.state.SecondTable;
			// Each of r[1..3] is a multiple of 4 after clamping, so r + r/4 equals 5r/4 exactly.
			// Since 2^130 leaves 5 modulo 2^130-5, these values stand in for product terms that
			// wrap past 2^128.
			uint s1 = r[1] + (r[1] >> 2);
			uint s2 = r[2] + (r[2] >> 2);
			uint s3 = r[3] + (r[3] >> 2);
			while (length >= 16)
			{
				ulong d0;
				ulong d1;
				ulong d2;
				ulong d3;
				h[0] = (uint)(d0 = (ulong)h[0] + (ulong)ReadUInt32(data, offset));
				h[1] = (uint)(d1 = (ulong)h[1] + (d0 >> 32) + (ulong)ReadUInt32(data, offset + 4));
				h[2] = (uint)(d2 = (ulong)h[2] + (d1 >> 32) + (ulong)ReadUInt32(data, offset + 8));
				h[3] = (uint)(d3 = (ulong)h[3] + (d2 >> 32) + (ulong)ReadUInt32(data, offset + 12));
				// padBit 1 adds 2^128 above each full 16-byte block.
				h[4] += (uint)(d3 >> 32) + padBit;
				offset += 16;

				d0 = (ulong)h[0] * r[0] + (ulong)h[1] * s3 + (ulong)h[2] * s2 + (ulong)h[3] * s1;
				d1 = (ulong)h[0] * r[1] + (ulong)h[1] * r[0] + (ulong)h[2] * s3 + (ulong)h[3] * s2 + (ulong)h[4] * s1;
				d2 = (ulong)h[0] * r[2] + (ulong)h[1] * r[1] + (ulong)h[2] * r[0] + (ulong)h[3] * s3 + (ulong)h[4] * s2;
				d3 = (ulong)h[0] * r[3] + (ulong)h[1] * r[2] + (ulong)h[2] * r[1] + (ulong)h[3] * r[0] + (ulong)h[4] * s3;
				h[4] *= r[0];

				h[0] = (uint)d0;
				h[1] = (uint)(d1 = d1 + (d0 >> 32));
				h[2] = (uint)(d2 = d2 + (d1 >> 32));
				h[3] = (uint)(d3 = d3 + (d2 >> 32));
				h[4] += (uint)(d3 >> 32);

				// Folds the bits of h[4] above bit 1 back into the low end times 5. For example,
				// h[4] = 9 gives carry 2 + 8 = 10 and leaves h[4] = 1.
				uint carry = (h[4] >> 2) + (h[4] & ~3u);
				h[4] &= 3u;
				h[0] += carry;
				carry = CarryOut(h[0], carry);
				h[1] += carry;
				carry = CarryOut(h[1], carry);
				h[2] += carry;
				carry = CarryOut(h[2], carry);
				h[3] += carry;
				carry = CarryOut(h[3], carry);
				h[4] += carry;

				length -= 16;
			}
		}

		/// <summary>
		/// Constant-time test of sum &lt; addend. After sum = old + addend it is 1 exactly when the
		/// addition wrapped.
		/// </summary>
		private static uint CarryOut(uint sum, uint addend)
		{
			return (sum ^ ((sum ^ addend) | ((sum - addend) ^ addend))) >> 31;
		}

		/// <summary>
		/// Little-endian read of 4 bytes starting at offset.
		/// </summary>
		private static uint ReadUInt32(byte[] data, int offset)
		{
			return (uint)(data[offset] & 255)
				| ((uint)data[offset + 1] << 8 & 65280u)
				| ((uint)data[offset + 2] << 16 & 16711680u)
				| ((uint)data[offset + 3] << 24 & 4278190080u);
		}

		static Poly1305()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
