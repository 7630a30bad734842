/*
 * Computes a SHA-256 digest. HashCore copies bytes into a 64-byte buffer, runs ProcessBlock on
 * each full block and counts the message length in bits across two 32-bit counters. HashFinal
 * appends the padding and length once, then writes the eight state words big-endian. finalized
 * makes later HashFinal calls return the same bytes until Reset, and CopyTo forks a hash that is
 * still in progress.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal class Sha256Digest2 : DigestBase
	{
		/// <summary>
		/// Next free buffer slot, 0 to 63; ProcessBlock sets it back to 0.
		/// </summary>
		private int bufferOffset;

		private const int BlockSizeBytes = 64;

		/// <summary>
		/// The high and low counters together form a 64-bit bit count, and the low counter carries
		/// into the high one.
		/// </summary>
		private uint highBitCount;

		private uint lowBitCount;

		/// <summary>
		/// Set after padding, so padding happens at most once per Reset.
		/// </summary>
		private bool finalized;

		/// <summary>
		/// Set when the 64-bit count wraps; HashCore then drops all further input.
		/// </summary>
		private bool overflowed;

		protected uint[] state = new uint[8];

		private byte[] buffer = new byte[64];

		public Sha256Digest2()
		{
			this.HashSizeBits = 256;
			try
			{
				this.Reset();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The target's own 8-word state and 64-byte buffer, which its constructor allocates,
		/// receive copies element by element.
		/// </summary>
		protected void CopyTo(Sha256Digest2 target)
		{
			for (int i = 0; i < this.state.Length; i++)
			{
				target.state[i] = this.state[i];
			}
			target.bufferOffset = this.bufferOffset;
			for (int i = 0; i < this.buffer.Length; i++)
			{
				target.buffer[i] = this.buffer[i];
			}
			target.highBitCount = this.highBitCount;
			target.lowBitCount = this.lowBitCount;
			target.finalized = this.finalized;
			target.overflowed = this.overflowed;
		}

		public virtual object Copy()
		{
			Sha256Digest2 copy = new Sha256Digest2();
			this.CopyTo(copy);
			return copy;
		}

		public override void Reset()
		{
			this.lowBitCount = 0u;
			this.highBitCount = 0u;
			this.bufferOffset = 0;
			// Loads the fixed initial chaining words and clears the counters and flags, so the
			// instance can be reused.
			this.state[0] = 1779033703u;
			this.state[1] = 3144134277u;
			this.state[2] = 1013904242u;
			this.state[3] = 2773480762u;
			this.state[4] = 1359893119u;
			this.state[5] = 2600822924u;
			this.state[6] = 528734635u;
			this.state[7] = 1541459225u;
			this.finalized = false;
			this.overflowed = false;
		}

		private uint RotateRight(uint value, int bits)
		{
			// bits is always between 2 and 25 here, so neither shift is 0 or 32.
			return (value >> bits) | (value << (32 - bits));
		}

		protected override byte[] HashFinal()
		{
			if (!this.finalized)
			{
				// After padding, the buffer and counters are wiped, so only the state holds the
				// result.
				this.AddPadding();
				for (int i = 0; i < this.buffer.Length; i++)
				{
					this.buffer[i] = 0;
				}
				this.lowBitCount = 0u;
				this.highBitCount = 0u;
				this.finalized = true;
			}
			this.HashBytes = new byte[this.HashSizeBits / 8];
			for (int i = 0; i < this.HashBytes.Length; i++)
			{
				// Big-endian output; for example, i = 5 reads state[1] >> ((3 − 1) << 3) =
				// state[1] >> 16.
				this.HashBytes[i] = (byte)((int)(this.state[i >> 2] >> (3 - (i & 3) << 3)));
			}
			return this.HashBytes;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// The loop ends early once overflowed is set, and any remaining bytes are skipped
			// without an error.
			while (count-- > 0 && !this.overflowed)
			{
				this.buffer[this.bufferOffset++] = data[offset++];
				// Each byte adds 8 bits; lowBitCount wraps to 0 after every 2^29 bytes, which
				// carries into highBitCount.
				this.lowBitCount += 8u;
				if (this.lowBitCount == 0u)
				{
					this.highBitCount += 1u;
					if (this.highBitCount == 0u)
					{
						this.overflowed = true;
					}
				}
				// A full block is processed at once, so bufferOffset is always below 64 between
				// calls.
				if (this.bufferOffset == 64)
				{
					this.ProcessBlock();
				}
			}
		}

		private void ProcessBlock()
		{
			uint[] schedule = new uint[64];
			for (int i = 0; i < 16; i++)
			{
				// Words are loaded big-endian: byte i*4 becomes the most significant byte.
				schedule[i] = ((uint)((int)this.buffer[i * 4] << 24) & 4278190080u);
				schedule[i] |= ((uint)this.buffer[i * 4 + 1] << 16 & 16711680u);
				schedule[i] |= ((uint)this.buffer[i * 4 + 2] << 8 & 65280u);
				schedule[i] |= (uint)(this.buffer[i * 4 + 3] & 255);
			}
			for (int i = 16; i < 64; i++)
			{
				// Expands the 16 loaded words to 64, each one built from words i−16, i−15, i−7 and
				// i−2.
				uint sigma0 = this.RotateRight(schedule[i - 15], 7) ^ this.RotateRight(schedule[i - 15], 18) ^ schedule[i - 15] >> 3;
				uint sigma1 = this.RotateRight(schedule[i - 2], 17) ^ this.RotateRight(schedule[i - 2], 19) ^ schedule[i - 2] >> 10;
				schedule[i] = schedule[i - 16] + sigma0 + schedule[i - 7] + sigma1;
			}
			uint hashA = this.state[0];
			uint hashB = this.state[1];
			uint hashC = this.state[2];
			uint hashD = this.state[3];
			uint hashE = this.state[4];
			uint hashF = this.state[5];
			uint hashG = this.state[6];
			uint hashH = this.state[7];
			// Each of the 64 rounds uses RoundConstants[i] and schedule[i], then shifts the eight
			// working values down by one.
			for (int i = 0; i < 64; i++)
			{
				uint bigSigma0 = this.RotateRight(hashA, 2) ^ this.RotateRight(hashA, 13) ^ this.RotateRight(hashA, 22);
				uint majority = (hashA & hashB) ^ (hashA & hashC) ^ (hashB & hashC);
				uint temp2 = bigSigma0 + majority;
				uint bigSigma1 = this.RotateRight(hashE, 6) ^ this.RotateRight(hashE, 11) ^ this.RotateRight(hashE, 25);
				uint choice = (hashE & hashF) ^ (~hashE & hashG);
				uint temp1 = hashH + bigSigma1 + choice + RoundConstants[i] + schedule[i];
				hashH = hashG;
				hashG = hashF;
				hashF = hashE;
				hashE = hashD + temp1;
				hashD = hashC;
				hashC = hashB;
				hashB = hashA;
				hashA = temp1 + temp2;
			}
			// Adds the block result into the chaining words, relying on uint addition wrapping
			// modulo 2^32.
			this.state[0] += hashA;
			this.state[1] += hashB;
			this.state[2] += hashC;
			this.state[3] += hashD;
			this.state[4] += hashE;
			this.state[5] += hashF;
			this.state[6] += hashG;
			this.state[7] += hashH;
			this.bufferOffset = 0;
		}

		private void AddPadding()
		{
			// More than 55 used bytes leave no room for 128 plus the 8-byte length (56 + 8 = 64),
			// so a second block is needed. For example, at offset 60 the code writes 128 at 60 and
			// zeros at 61–63, processes the block, then writes zeros at 0–55.
			if (this.bufferOffset > 55)
			{
				this.buffer[this.bufferOffset++] = 128;
				while (this.bufferOffset < 64)
				{
					this.buffer[this.bufferOffset++] = 0;
				}
				this.ProcessBlock();
				while (this.bufferOffset < 56)
				{
					this.buffer[this.bufferOffset++] = 0;
				}
			}
			else
			{
				this.buffer[this.bufferOffset++] = 128;
				while (this.bufferOffset < 56)
				{
					this.buffer[this.bufferOffset++] = 0;
				}
			}
			// The bit length goes in big-endian, high word first, filling bytes 56 to 63.
			this.buffer[56] = (byte)(this.highBitCount >> 24);
			this.buffer[57] = (byte)(this.highBitCount >> 16);
			this.buffer[58] = (byte)(this.highBitCount >> 8);
			this.buffer[59] = (byte)this.highBitCount;
			this.buffer[60] = (byte)(this.lowBitCount >> 24);
			this.buffer[61] = (byte)(this.lowBitCount >> 16);
			this.buffer[62] = (byte)(this.lowBitCount >> 8);
			this.buffer[63] = (byte)this.lowBitCount;
			this.ProcessBlock();
		}

		/// <summary>
		/// ProcessBlock reads indexes 0 to 63; the array is public, static and mutable.
		/// </summary>
		public static uint[] RoundConstants = new uint[]
		{
			1116352408u, 1899447441u, 3049323471u, 3921009573u, 961987163u, 1508970993u, 2453635748u, 2870763221u,
			3624381080u, 310598401u, 607225278u, 1426881987u, 1925078388u, 2162078206u, 2614888103u, 3248222580u,
			3835390401u, 4022224774u, 264347078u, 604807628u, 770255983u, 1249150122u, 1555081692u, 1996064986u,
			2554220882u, 2821834349u, 2952996808u, 3210313671u, 3336571891u, 3584528711u, 113926993u, 338241895u,
			666307205u, 773529912u, 1294757372u, 1396182291u, 1695183700u, 1986661051u, 2177026350u, 2456956037u,
			2730485921u, 2820302411u, 3259730800u, 3345764771u, 3516065817u, 3600352804u, 4094571909u, 275423344u,
			430227734u, 506948616u, 659060556u, 883997877u, 958139571u, 1322822218u, 1537002063u, 1747873779u,
			1955562222u, 2024104815u, 2227730452u, 2361852424u, 2428436474u, 2756734187u, 3204031479u, 3329325298u
		};
	}
}
