/*
 * Computes a SHA-256 digest as a HashAlgorithm subclass, so callers drive it through the base
 * class's hashing methods, which call Initialize, HashCore and HashFinal in turn. HashCore copies
 * input bytes into a 64-byte block buffer and counts bits; each full block goes through
 * ProcessBlock, which folds it into the eight-word HashState. HashFinal pads the last block,
 * appends the 64-bit bit count, and writes HashState out big-endian. The buffer segment holds the
 * low 32 bits of the bit count in Length and the high 32 bits in Offset.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal class Sha256 : HashAlgorithm
	{
		public Sha256()
		{
			this.buffer = new ParseState2.Segment();
			this.HashState = new uint[8];
			this.bufferPosition = 0;
			this.buffer.Data = new byte[64];
			this.buffer.Offset = 0U;
			this.buffer.Length = 0U;
			this.buffer.IsPending = false;
			this.buffer.IsClosed = false;
			base.HashSizeValue = 256;
			this.Initialize();
		}

		/// <summary>
		/// Writes into the target's existing arrays rather than replacing them, so the target must
		/// already be constructed with an 8-word state and a 64-byte buffer.
		/// </summary>
		protected void CopyStateTo(Sha256 target)
		{
			int num = 0;
			while (num < this.HashState.Length)
			{
				target.HashState[num] = this.HashState[num];
				num++;
			}
			target.bufferPosition = this.bufferPosition;
			int num2 = 0;
			while (num2 < this.buffer.Data.Length)
			{
				target.buffer.Data[num2] = this.buffer.Data[num2];
				num2++;
			}
			target.buffer.Offset = this.buffer.Offset;
			target.buffer.Length = this.buffer.Length;
			target.buffer.IsPending = this.buffer.IsPending;
			target.buffer.IsClosed = this.buffer.IsClosed;
		}

		public virtual object Clone()
		{
			Sha256 target = new Sha256();
			this.CopyStateTo(target);
			return target;
		}

		/// <summary>
		/// Loads the eight initial chaining values the SHA-256 standard specifies and clears the
		/// bit count and both flags, so an instance can be reused for a new message.
		/// </summary>
		public override void Initialize()
		{
			this.buffer.Length = 0U;
			this.buffer.Offset = 0U;
			this.bufferPosition = 0;
			this.HashState[0] = 1779033703U;
			this.HashState[1] = 3144134277U;
			this.HashState[2] = 1013904242U;
			this.HashState[3] = 2773480762U;
			this.HashState[4] = 1359893119U;
			this.HashState[5] = 2600822924U;
			this.HashState[6] = 528734635U;
			this.HashState[7] = 1541459225U;
			this.buffer.IsPending = false;
			this.buffer.IsClosed = false;
		}

		private uint RotateRight(uint value, int bits)
		{
			// Called only with shift counts between 2 and 25, so neither shift reaches 32.
			return value >> bits | value << 32 - bits;
		}

		protected override byte[] HashFinal()
		{
			// IsPending marks the digest as finished, so a repeated call skips padding and returns
			// the same bytes again.
			if (!this.buffer.IsPending)
			{
				this.PadMessage();
				int num = 0;
				while (num < this.buffer.Data.Length)
				{
					// Zeroing the block clears the buffered message bytes once padding has
					// consumed them.
					this.buffer.Data[num] = 0;
					num++;
				}
				this.buffer.Length = 0U;
				this.buffer.Offset = 0U;
				this.buffer.IsPending = true;
			}
			this.HashValue = new byte[base.HashSizeValue / 8];
			int num2 = 0;
			while (num2 < this.HashValue.Length)
			{
				// Subtraction binds tighter than &, so the shift is ((3 - i) & 3) * 8; for i = 5
				// that is word 1 shifted by 16, its second byte, giving big-endian output.
				this.HashValue[num2] = (byte)(this.HashState[num2 >> 2] >> ((3 - num2 & 3) << 3));
				num2++;
			}
			return this.HashValue;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			if (array == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(6, 333518429, 'Ù'));
			}
			// Once the 64-bit bit count has wrapped, IsClosed stops the loop and any further input
			// is dropped.
			while (cbSize > 0 && !this.buffer.IsClosed)
			{
				cbSize--;
				this.buffer.Data[this.bufferPosition++] = array[ibStart++];
				// Length wraps to zero after 2^32 bits, and the carry goes into Offset, the high
				// word of the count.
				this.buffer.Length += 8U;
				if (this.buffer.Length == 0U)
				{
					this.buffer.Offset += 1U;
					if (this.buffer.Offset == 0U)
					{
						this.buffer.IsClosed = true;
					}
				}
				// The buffer is hashed as soon as it fills, so bufferPosition stays below 64
				// between calls.
				if (this.bufferPosition == 64)
				{
					this.ProcessBlock();
				}
			}
		}

		private void ProcessBlock()
		{
			uint[] array = new uint[64];
			int i = 0;
			// Reads the 16 block words big-endian, then extends them to 64 schedule words from
			// words i-2, i-7, i-15 and i-16.
			while (i < 16)
			{
				array[i] = (uint)this.buffer.Data[i * 4] << 24;
				array[i] |= (uint)this.buffer.Data[i * 4 + 1] << 16;
				array[i] |= (uint)this.buffer.Data[i * 4 + 2] << 8;
				array[i] |= (uint)this.buffer.Data[i * 4 + 3];
				i++;
			}
			while (i < 64)
			{
				uint num = this.RotateRight(array[i - 15], 7) ^ this.RotateRight(array[i - 15], 18) ^ array[i - 15] >> 3;
				uint num2 = this.RotateRight(array[i - 2], 17) ^ this.RotateRight(array[i - 2], 19) ^ array[i - 2] >> 10;
				array[i] = array[i - 16] + num + array[i - 7] + num2;
				i++;
			}
			uint num3 = this.HashState[0];
			uint num4 = this.HashState[1];
			uint num5 = this.HashState[2];
			uint num6 = this.HashState[3];
			uint num7 = this.HashState[4];
			uint num8 = this.HashState[5];
			uint num9 = this.HashState[6];
			uint num10 = this.HashState[7];
			i = 0;
			while (i < 64)
			{
				uint num11 = this.RotateRight(num3, 2) ^ this.RotateRight(num3, 13) ^ this.RotateRight(num3, 22);
				uint num12 = num3 & num4 ^ num3 & num5 ^ num4 & num5;
				uint num13 = num11 + num12;
				num11 = this.RotateRight(num7, 6) ^ this.RotateRight(num7, 11) ^ this.RotateRight(num7, 25);
				uint num14 = num7 & num8 ^ ~num7 & num9;
				// Each of the 64 rounds mixes one round constant and one schedule word into the
				// working variables.
				uint num15 = num10 + num11 + num14 + Sha256.RoundConstants[i] + array[i];
				uint num16 = num6 + num15;
				uint num17 = num15 + num13;
				num10 = num9;
				num9 = num8;
				num8 = num7;
				num7 = num16;
				num6 = num5;
				num5 = num4;
				num4 = num3;
				num3 = num17;
				i++;
			}
			// Adding the working variables to the previous state chains this block onto earlier
			// ones; resetting bufferPosition lets the next block start at byte 0.
			this.HashState[0] += num3;
			this.HashState[1] += num4;
			this.HashState[2] += num5;
			this.HashState[3] += num6;
			this.HashState[4] += num7;
			this.HashState[5] += num8;
			this.HashState[6] += num9;
			this.HashState[7] += num10;
			this.bufferPosition = 0;
		}

		private void PadMessage()
		{
			// With more than 55 bytes buffered, the 0x80 marker and the 8-byte count do not fit,
			// so a full padded block is hashed first; for 60 bytes, 0x80 goes at 60, zeros at
			// 61–63, then zeros at 0–55 of the next block.
			if (this.bufferPosition > 55)
			{
				this.buffer.Data[this.bufferPosition++] = 128;
				while (this.bufferPosition < 64)
				{
					this.buffer.Data[this.bufferPosition++] = 0;
				}
				this.ProcessBlock();
				while (this.bufferPosition < 56)
				{
					this.buffer.Data[this.bufferPosition++] = 0;
				}
			}
			else
			{
				this.buffer.Data[this.bufferPosition++] = 128;
				while (this.bufferPosition < 56)
				{
					this.buffer.Data[this.bufferPosition++] = 0;
				}
			}
			// The bit count goes into bytes 56–63 big-endian, high word (Offset) first.
			this.buffer.Data[56] = (byte)(this.buffer.Offset >> 24);
			this.buffer.Data[57] = (byte)(this.buffer.Offset >> 16);
			this.buffer.Data[58] = (byte)(this.buffer.Offset >> 8);
			this.buffer.Data[59] = (byte)this.buffer.Offset;
			this.buffer.Data[60] = (byte)(this.buffer.Length >> 24);
			this.buffer.Data[61] = (byte)(this.buffer.Length >> 16);
			this.buffer.Data[62] = (byte)(this.buffer.Length >> 8);
			this.buffer.Data[63] = (byte)this.buffer.Length;
			this.ProcessBlock();
		}

		public static uint[] RoundConstants = new uint[]
		{
			1116352408U,
			1899447441U,
			3049323471U,
			3921009573U,
			961987163U,
			1508970993U,
			2453635748U,
			2870763221U,
			3624381080U,
			310598401U,
			607225278U,
			1426881987U,
			1925078388U,
			2162078206U,
			2614888103U,
			3248222580U,
			3835390401U,
			4022224774U,
			264347078U,
			604807628U,
			770255983U,
			1249150122U,
			1555081692U,
			1996064986U,
			2554220882U,
			2821834349U,
			2952996808U,
			3210313671U,
			3336571891U,
			3584528711U,
			113926993U,
			338241895U,
			666307205U,
			773529912U,
			1294757372U,
			1396182291U,
			1695183700U,
			1986661051U,
			2177026350U,
			2456956037U,
			2730485921U,
			2820302411U,
			3259730800U,
			3345764771U,
			3516065817U,
			3600352804U,
			4094571909U,
			275423344U,
			430227734U,
			506948616U,
			659060556U,
			883997877U,
			958139571U,
			1322822218U,
			1537002063U,
			1747873779U,
			1955562222U,
			2024104815U,
			2227730452U,
			2361852424U,
			2428436474U,
			2756734187U,
			3204031479U,
			3329325298U
		};

		protected uint[] HashState;

		private int bufferPosition;

		private ParseState2.Segment buffer;
	}
}
