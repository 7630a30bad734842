/*
 * Computes SHA-256 digests, and SHA-224 through a subclass, as a
 * System.Security.Cryptography.HashAlgorithm. HashCore copies input one byte at a time into a
 * 64-byte FrameHeader buffer, counts message bits in two 32-bit halves, and runs the ProcessBlock
 * compression each time the buffer fills. HashFinal pads the last block with the bit count, writes
 * the eight-word HashState out big-endian, and cuts the result to HashSizeValue bits. Initialize
 * loads the starting state, and Sha224Algorithm2 changes only those values and the output size;
 * both Clone methods use CopyStateTo to duplicate a hash part-way through a message.
 */
using System;
using System.Security.Cryptography;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal class Sha256Algorithm2 : HashAlgorithm
	{
		/// <summary>
		/// The 64 constants added in round k of the ProcessBlock compression loop; the static
		/// constructor fills them once for all instances.
		/// </summary>
		public static uint[] RoundConstants;

		/// <summary>
		/// Eight chaining words; ProcessBlock adds each block's result into them and HashFinal
		/// emits them in order, so a subclass only has to change their starting values.
		/// </summary>
		protected uint[] HashState;

		/// <summary>
		/// High half of the 64-bit message length in bits; it increments only when lengthLow wraps
		/// past zero.
		/// </summary>
		private uint lengthHigh;

		/// <summary>
		/// Low half of the bit count; HashCore adds 8 per byte consumed.
		/// </summary>
		private uint lengthLow;

		/// <summary>
		/// Set once HashFinal has padded, so a second HashFinal call without Initialize returns the
		/// same digest instead of padding again.
		/// </summary>
		private bool computed;

		private RequestContext2.FrameHeader block;

		static Sha256Algorithm2()
		{
			QueryNormalizer2.RegisterResourceResolver();
			RoundConstants = new uint[64]
			{
				1116352408u, 1899447441u, 3049323471u, 3921009573u, 961987163u, 1508970993u, 2453635748u, 2870763221u, 3624381080u, 310598401u,
				607225278u, 1426881987u, 1925078388u, 2162078206u, 2614888103u, 3248222580u, 3835390401u, 4022224774u, 264347078u, 604807628u,
				770255983u, 1249150122u, 1555081692u, 1996064986u, 2554220882u, 2821834349u, 2952996808u, 3210313671u, 3336571891u, 3584528711u,
				113926993u, 338241895u, 666307205u, 773529912u, 1294757372u, 1396182291u, 1695183700u, 1986661051u, 2177026350u, 2456956037u,
				2730485921u, 2820302411u, 3259730800u, 3345764771u, 3516065817u, 3600352804u, 4094571909u, 275423344u, 430227734u, 506948616u,
				659060556u, 883997877u, 958139571u, 1322822218u, 1537002063u, 1747873779u, 1955562222u, 2024104815u, 2227730452u, 2361852424u,
				2428436474u, 2756734187u, 3204031479u, 3329325298u
			};
		}

		public Sha256Algorithm2()
		{
			block = new RequestContext2.FrameHeader();
			HashState = new uint[8];
			block.Length = 0;
			block.Payload = new byte[64];
			lengthHigh = 0u;
			lengthLow = 0u;
			computed = false;
			block.IsFinal = false;
			base.HashSizeValue = 256;
			try
			{
				toupper.InitializeHash<HashAlgorithm>(this, 83, 'W');
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Copies element by element into the target's existing arrays, so the target must already
		/// be constructed. HashSizeValue is not copied, which is why Sha224Algorithm2 overrides
		/// Clone to construct its own type.
		/// </summary>
		protected void CopyStateTo(Sha256Algorithm2 a)
		{
			for (int i = 0; i < HashState.Length; i++)
			{
				a.HashState[i] = HashState[i];
			}
			a.block.Length = block.Length;
			for (int j = 0; j < block.Payload.Length; j++)
			{
				a.block.Payload[j] = block.Payload[j];
			}
			a.lengthHigh = lengthHigh;
			a.lengthLow = lengthLow;
			a.computed = computed;
			a.block.IsFinal = block.IsFinal;
		}

		public virtual object Clone()
		{
			Sha256Algorithm2 copy = new Sha256Algorithm2();
			CopyStateTo(copy);
			return copy;
		}

		/// <summary>
		/// Length restarts at 0, so stale Payload bytes are overwritten before any block is
		/// compressed.
		/// </summary>
		public override void Initialize()
		{
			lengthLow = 0u;
			lengthHigh = 0u;
			block.Length = 0;
			HashState[0] = 1779033703u;
			HashState[1] = 3144134277u;
			HashState[2] = 1013904242u;
			HashState[3] = 2773480762u;
			HashState[4] = 1359893119u;
			HashState[5] = 2600822924u;
			HashState[6] = 528734635u;
			HashState[7] = 1541459225u;
			computed = false;
			block.IsFinal = false;
		}

		private uint RotateRight(uint a, int b)
		{
			return (a >> b) | (a << 32 - b);
		}

		/// <summary>
		/// In the byte loop, `3 - j &amp; 3` parses as `(3 - j) &amp; 3`. For j = 5 that is -2
		/// &amp; 3 = 2, so byte 5 is bits 16–23 of HashState[1], giving big-endian words. With a
		/// 224-bit size HashValue has 28 bytes, so only HashState[0] to HashState[6] are emitted.
		/// </summary>
		protected override byte[] HashFinal()
		{
			if (!computed)
			{
				PadMessage();
				for (int i = 0; i < block.Payload.Length; i++)
				{
					block.Payload[i] = 0;
				}
				lengthLow = 0u;
				lengthHigh = 0u;
				computed = true;
			}
			HashValue = new byte[HashSizeValue / 8];
			for (int j = 0; j < HashValue.Length; j++)
			{
				HashValue[j] = (byte)(HashState[j >> 2] >> ((3 - j & 3) << 3));
			}
			return HashValue;
		}

		/// <summary>
		/// a is the source array, b the start offset and c the byte count. If lengthHigh also
		/// wraps, 2^64 bits have been counted, IsFinal is set, and the rest of the input is
		/// ignored.
		/// </summary>
		protected override void HashCore(byte[] a, int b, int c)
		{
			if (a == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(0, 333518427, 'Ò'));
			}
			while (c > 0 && !block.IsFinal)
			{
				c--;
				block.Payload[block.Length++] = a[b++];
				lengthLow += 8u;
				if (lengthLow == 0)
				{
					lengthHigh++;
					if (lengthHigh == 0)
					{
						block.IsFinal = true;
					}
				}
				// A full block is compressed at once; ProcessBlock resets Length, so the next byte
				// starts a new block.
				if (block.Length == 64)
				{
					ProcessBlock();
				}
			}
		}

		/// <summary>
		/// Reads the buffer as 16 big-endian words, extends them to 64 from earlier words, runs 64
		/// rounds on a copy of the state, then adds the results back into HashState with uint
		/// wraparound.
		/// </summary>
		private void ProcessBlock()
		{
			uint[] words = new uint[64];
			for (int i = 0; i < 16; i++)
			{
				words[i] = (uint)(block.Payload[i * 4] << 24) & 0xFF000000u;
				words[i] |= (uint)(block.Payload[i * 4 + 1] << 16) & 0xFF0000u;
				words[i] |= (uint)(block.Payload[i * 4 + 2] << 8) & 0xFF00u;
				words[i] |= (uint)block.Payload[i * 4 + 3] & 0xFFu;
			}
			for (int j = 16; j < 64; j++)
			{
				uint sigma0 = RotateRight(words[j - 15], 7) ^ RotateRight(words[j - 15], 18) ^ (words[j - 15] >> 3);
				uint sigma1 = RotateRight(words[j - 2], 17) ^ RotateRight(words[j - 2], 19) ^ (words[j - 2] >> 10);
				words[j] = words[j - 16] + sigma0 + words[j - 7] + sigma1;
			}
			uint a = HashState[0];
			uint b = HashState[1];
			uint c = HashState[2];
			uint d = HashState[3];
			uint e = HashState[4];
			uint f = HashState[5];
			uint g = HashState[6];
			uint h = HashState[7];
			for (int k = 0; k < 64; k++)
			{
				uint bigSigma0 = RotateRight(a, 2) ^ RotateRight(a, 13) ^ RotateRight(a, 22);
				uint majority = a & b ^ a & c ^ b & c;
				uint temp2 = bigSigma0 + majority;
				uint bigSigma1 = RotateRight(e, 6) ^ RotateRight(e, 11) ^ RotateRight(e, 25);
				uint choice = e & f ^ ~e & g;
				uint temp1 = h + bigSigma1 + choice + RoundConstants[k] + words[k];
				h = g;
				g = f;
				f = e;
				e = d + temp1;
				d = c;
				c = b;
				b = a;
				a = temp1 + temp2;
			}
			HashState[0] += a;
			HashState[1] += b;
			HashState[2] += c;
			HashState[3] += d;
			HashState[4] += e;
			HashState[5] += f;
			HashState[6] += g;
			HashState[7] += h;
			block.Length = 0;
		}

		private void PadMessage()
		{
			// The 0x80 marker and the 8-byte length need 9 bytes. With Length ≤ 55 the marker
			// lands at 55 or below and the length fits at 56–63. Otherwise, for Length 60, the
			// marker goes at 60, zeros fill 61–63, that block is compressed, and a new block of 56
			// zeros plus the length follows.
			if (block.Length <= 55)
			{
				block.Payload[block.Length++] = 128;
			}
			else
			{
				block.Payload[block.Length++] = 128;
				while (block.Length < 64)
				{
					block.Payload[block.Length++] = 0;
				}
				ProcessBlock();
			}
			while (block.Length < 56)
			{
				block.Payload[block.Length++] = 0;
			}
			// The bit count is written big-endian, high half first.
			block.Payload[56] = (byte)(lengthHigh >> 24);
			block.Payload[57] = (byte)(lengthHigh >> 16);
			block.Payload[58] = (byte)(lengthHigh >> 8);
			block.Payload[59] = (byte)lengthHigh;
			block.Payload[60] = (byte)(lengthLow >> 24);
			block.Payload[61] = (byte)(lengthLow >> 16);
			block.Payload[62] = (byte)(lengthLow >> 8);
			block.Payload[63] = (byte)lengthLow;
			ProcessBlock();
		}
	}

	/// <summary>
	/// Reuses the whole SHA-256 pipeline; only the output size and the starting chaining words
	/// differ.
	/// </summary>
	internal sealed class Sha224Algorithm2 : Sha256Algorithm2
	{
		static Sha224Algorithm2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha224Algorithm2()
		{
			base.HashSizeValue = 224;
			try
			{
				toupper.InitializeHash<HashAlgorithm>(this, 136, '\u008C');
			}
			catch (Exception)
			{
			}
		}

		public override object Clone()
		{
			Sha224Algorithm2 copy = new Sha224Algorithm2();
			CopyStateTo(copy);
			return copy;
		}

		/// <summary>
		/// The base call resets counters, buffer and flags, and then all eight starting words are
		/// replaced.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			HashState[0] = 3238371032u;
			HashState[1] = 914150663u;
			HashState[2] = 812702999u;
			HashState[3] = 4144912697u;
			HashState[4] = 4290775857u;
			HashState[5] = 1750603025u;
			HashState[6] = 1694076839u;
			HashState[7] = 3204075428u;
		}
	}

	/// <summary>
	/// Holds only the nested FrameHeader type used as the hash's block buffer.
	/// </summary>
	internal sealed class RequestContext2
	{
		/// <summary>
		/// The block Sha256Algorithm2 collects: Length of the 64 Payload bytes filled, IsFinal once
		/// the 64-bit bit count has wrapped.
		/// </summary>
		internal sealed class FrameHeader
		{
			internal int Length;

			internal byte[] Payload;

			internal bool IsFinal;
		}
	}
}
