/*
 * Computes a sponge-style hash with the Keccak-f permutation over a 5×5 grid of 64-bit lanes.
 * HashCore buffers input in dataQueue until a full block of rateBytes exists, and Absorb XORs each
 * full block into the lanes and then runs Permute. HashFinal pads the buffered tail into one last
 * block, absorbs it and reads HashSizeBits/8 bytes out of the lanes, low byte first. Reset must
 * run before anything else because it allocates the lanes and the queue, and the constructor calls
 * it; SetVersion only changes which bytes Pad writes.
 */
using System;
using App.Messaging;

namespace App.Messaging
{
	internal class KeccakDigest2 : DigestBase
	{
		protected const byte SuffixOne = 1;

		protected const byte SuffixTwo = 2;

		protected const byte SuffixFour = 4;

		protected const byte SuffixFive = 5;

		protected const byte SuffixSix = 6;

		protected const byte SuffixSeven = 7;

		protected const int VersionSha3 = 1;

		protected const int VersionKeccak = 2;

		public const int DefaultBitLength = 64;

		/// <summary>
		/// Indexed [x][y]: word x + 5*y of a block lands in StateLanes[x][y], and HashFinal reads
		/// the lanes back in that same order.
		/// </summary>
		protected ulong[][] StateLanes;

		protected byte[] dataQueue;

		/// <summary>
		/// HashCore keeps this strictly below rateBytes, so Pad always receives less than one
		/// block.
		/// </summary>
		protected int queuedBytes;

		/// <summary>
		/// With 72, only words 0..8 (nine lanes) take input and give output.
		/// </summary>
		protected int rateBytes;

		protected int paddingVersion;

		public KeccakDigest2()
		{
			this.HashSizeBits = 512;
			this.rateBytes = 72;
			this.paddingVersion = 1;
			try
			{
				this.Reset();
			}
			catch (Exception)
			{
			}
		}

		public void SetVersion(int version)
		{
			// Only 1 and 2 are accepted, and only Pad reads the value, so a change before
			// HashFinal still affects the message already fed in.
			if (version != 1 && version != 2)
			{
				throw new MailException("Invalid version.");
			}
			this.paddingVersion = version;
		}

		protected void CopyTo(KeccakDigest2 target)
		{
			// Lane values are written into the target's own arrays, so the two digests then run
			// independently; the target must already have allocated lanes and a queue at least as
			// long as this one's.
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					target.StateLanes[i][j] = this.StateLanes[i][j];
				}
			}
			ArrayUtil.Copy(this.dataQueue, 0, target.dataQueue, 0, this.dataQueue.Length);
			target.queuedBytes = this.queuedBytes;
			target.rateBytes = this.rateBytes;
			target.HashSizeBits = this.HashSizeBits;
			target.paddingVersion = this.paddingVersion;
		}

		public virtual object Copy()
		{
			// The new instance's constructor runs Reset, which gives CopyTo allocated arrays to
			// fill.
			KeccakDigest2 copy = new KeccakDigest2();
			this.CopyTo(copy);
			return copy;
		}

		protected override byte[] HashFinal()
		{
			// queuedBytes is below rateBytes, so Pad yields exactly one block; absorbing it runs
			// the final permutation.
			byte[] padded = this.Pad(this.dataQueue, this.queuedBytes);
			this.Absorb(padded, this.rateBytes);
			this.HashBytes = new byte[this.HashSizeBits / 8];
			int written = 0;
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					// With 72 rate bytes and 512 bits, the first 8 lanes give the 64 bytes and the
					// written check skips the ninth.
					if (j + 5 * i < this.rateBytes / 8)
					{
						ulong lane = this.StateLanes[j][i];
						for (int k = 0; k < 8; k++)
						{
							if (written < this.HashSizeBits / 8)
							{
								this.HashBytes[written] = (byte)lane;
								written++;
								lane >>= 8;
							}
						}
					}
				}
			}
			return this.HashBytes;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// Strict less-than: input that exactly completes the queued block takes the absorbing
			// path, so the block is processed now and the queue ends empty.
			if (count < this.rateBytes - this.queuedBytes)
			{
				ArrayUtil.Copy(data, offset, this.dataQueue, this.queuedBytes, count);
				this.queuedBytes += count;
				return;
			}
			// Example with 72-byte blocks, 50 queued and 200 incoming: 22 bytes complete the queue
			// and are absorbed, 144 of the remaining 178 are absorbed as two blocks, and the last
			// 34 become the new queue.
			int filled = 0;
			if (this.queuedBytes > 0)
			{
				filled = this.rateBytes - this.queuedBytes;
				ArrayUtil.Copy(data, offset, this.dataQueue, this.queuedBytes, filled);
				this.Absorb(this.dataQueue, this.rateBytes);
			}
			if (count - filled >= this.rateBytes)
			{
				byte[] blocks = new byte[count - filled - (count - filled) % this.rateBytes];
				ArrayUtil.Copy(data, offset + filled, blocks, 0, blocks.Length);
				this.Absorb(blocks, blocks.Length);
			}
			this.queuedBytes = (count - filled) % this.rateBytes;
			if (this.queuedBytes > 0)
			{
				// The tail is the last queuedBytes bytes of the input, moved to the start of the
				// queue.
				ArrayUtil.Copy(data, offset + count - this.queuedBytes, this.dataQueue, 0, this.queuedBytes);
			}
		}

		public override void Reset()
		{
			this.queuedBytes = 0;
			this.StateLanes = new ulong[5][];
			for (int i = 0; i < this.StateLanes.Length; i++)
			{
				this.StateLanes[i] = new ulong[5];
			}
			this.dataQueue = new byte[144];
		}

		private byte[] Pad(byte[] data, int length)
		{
			// Rounds up to the next multiple of rateBytes; because length is below rateBytes the
			// result is one block, e.g. 10 bytes give 72, and 0 bytes give a block that is all
			// padding.
			int paddedLength = length + this.rateBytes - length % this.rateBytes;
			byte[] array = new byte[paddedLength];
			ArrayUtil.Copy(data, 0, array, 0, length);
			// True only when one byte of the block is left (71 of 72): the opening and closing
			// padding share it, giving 6+128=134 or 1+128=129.
			if (length % this.rateBytes > this.rateBytes - 2)
			{
				array[length] = (byte)((this.paddingVersion == 2) ? 134 : 129);
			}
			else
			{
				if (this.paddingVersion == 2)
				{
					array[length] = 6;
				}
				else
				{
					array[length] = 1;
				}
				array[paddedLength - 1] = 128;
			}
			return array;
		}

		private void Absorb(byte[] data, int length)
		{
			// Whole blocks only; HashCore and HashFinal always pass multiples of rateBytes.
			if (length % this.rateBytes != 0)
			{
				throw new MailException("The message size must be an integral multiple of the block size.");
			}
			int laneCount = this.rateBytes / 8;
			for (int i = 0; i < length / this.rateBytes; i++)
			{
				for (int k = 0; k < 5; k++)
				{
					for (int l = 0; l < 5; l++)
					{
						if (l + 5 * k < laneCount)
						{
							// Word l + 5*k of block i starts at byte (i*laneCount + l + 5*k)*8.
							this.StateLanes[l][k] ^= KeccakDigest2.ReadUInt64(data, (l + i * laneCount + 5 * k) * 8);
						}
					}
				}
				KeccakDigest2.Permute(this.StateLanes);
			}
		}

		/// <summary>
		/// Little-endian: data[index] becomes the lowest byte of the result.
		/// </summary>
		private static ulong ReadUInt64(byte[] data, int index)
		{
			return (ulong)(data[index + 7] & 255) << 56 | (ulong)(data[index + 6] & 255) << 48 | (ulong)(data[index + 5] & 255) << 40 | (ulong)(data[index + 4] & 255) << 32 | (ulong)(data[index + 3] & 255) << 24 | (ulong)(data[index + 2] & 255) << 16 | (ulong)(data[index + 1] & 255) << 8 | (ulong)(data[index] & 255);
		}

		private static void Permute(ulong[][] lanes)
		{
			for (int i = 0; i < 24; i++)
			{
				KeccakDigest2.KeccakRound(lanes, RoundConstants[i]);
			}
		}

		private static void KeccakRound(ulong[][] lanes, ulong roundConstant)
		{
			ulong[] columnParity = new ulong[5];
			ulong[] thetaEffect = new ulong[5];
			ulong[][] rotated = new ulong[5][];
			for (int i = 0; i < 5; i++)
			{
				rotated[i] = new ulong[5];
			}
			for (int i = 0; i < 5; i++)
			{
				columnParity[i] = (lanes[i][0] ^ lanes[i][1] ^ lanes[i][2] ^ lanes[i][3] ^ lanes[i][4]);
			}
			for (int i = 0; i < 5; i++)
			{
				// (i + 4) % 5 is x-1 modulo 5 without going negative; the parity of the x+1 column
				// is rotated left by one bit.
				thetaEffect[i] = (columnParity[(i + 4) % 5] ^ (columnParity[(i + 1) % 5] << 1 | columnParity[(i + 1) % 5] >> 63));
			}
			for (int i = 0; i < 5; i++)
			{
				for (int k = 0; k < 5; k++)
				{
					lanes[i][k] = (lanes[i][k] ^ thetaEffect[i]);
				}
			}
			for (int i = 0; i < 5; i++)
			{
				for (int k = 0; k < 5; k++)
				{
					// Lane (x,y) is rotated by RotationOffsets[x][y] and moved to (y, 2x+3y mod
					// 5). An offset of 0 still works because C# masks a ulong shift count to 6
					// bits, so the right shift by 64 shifts by 0 and the lane is ORed with itself.
					rotated[k][KeccakDigest2.Mod(2 * i + 3 * k, 5)] = (lanes[i][k] << (int)KeccakDigest2.RotationOffsets[i][k] | lanes[i][k] >> (int)(64uL - KeccakDigest2.RotationOffsets[i][k]));
				}
			}
			for (int i = 0; i < 5; i++)
			{
				for (int k = 0; k < 5; k++)
				{
					// Reading only from rotated means every lane uses inputs from before this
					// step.
					lanes[i][k] = (rotated[i][k] ^ (~rotated[KeccakDigest2.Mod(i + 1, 5)][k] & rotated[KeccakDigest2.Mod(i + 2, 5)][k]));
				}
			}
			// Only lane (0,0) takes the round constant.
			lanes[0][0] = (lanes[0][0] ^ roundConstant);
		}

		private static int Mod(int value, int modulus)
		{
			// A positive modulus gives a result in [0, modulus): Mod(-7, 5) gets -2 from % and
			// returns 3; a negative modulus negates both, so Mod(7, -5) equals Mod(-7, 5).
			if (modulus < 0)
			{
				return KeccakDigest2.Mod(-value, -modulus);
			}
			int result = value % modulus;
			if (result < 0)
			{
				result += modulus;
			}
			return result;
		}

		/// <summary>
		/// One entry per round, in the order Permute uses them; the array is public and mutable, so
		/// any change alters every digest.
		/// </summary>
		public static ulong[] RoundConstants = new ulong[]
		{
			1uL, 32898uL, 9223372036854808714uL, 9223372039002292224uL, 32907uL, 2147483649uL,
			9223372039002292353uL, 9223372036854808585uL, 138uL, 136uL, 2147516425uL, 2147483658uL,
			2147516555uL, 9223372036854775947uL, 9223372036854808713uL, 9223372036854808579uL, 9223372036854808578uL, 9223372036854775936uL,
			32778uL, 9223372039002259466uL, 9223372039002292353uL, 9223372036854808704uL, 2147483649uL, 9223372039002292232uL
		};

		public static ulong[][] RotationOffsets = new ulong[][]
		{
			new ulong[] { 0uL, 36uL, 3uL, 41uL, 18uL },
			new ulong[] { 1uL, 44uL, 10uL, 45uL, 2uL },
			new ulong[] { 62uL, 6uL, 43uL, 15uL, 61uL },
			new ulong[] { 28uL, 55uL, 25uL, 21uL, 56uL },
			new ulong[] { 27uL, 20uL, 39uL, 8uL, 14uL }
		};
	}
}
