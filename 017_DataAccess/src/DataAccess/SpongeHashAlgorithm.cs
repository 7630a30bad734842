/*
 * Computes a 512-bit sponge hash built on the Keccak-f[1600] permutation, exposed as a
 * HashAlgorithm. HashCore collects incoming bytes in InputBuffer until a RateBytes-sized block is
 * complete and passes whole blocks to Absorb. Absorb XORs each block into the 5x5 Lanes state and
 * runs Permute's 24 rounds. HashFinal pads the leftover bytes, absorbs them as one last block and
 * reads the digest from the rate lanes. The constructor calls Initialize, which allocates the
 * state and resets it to zero.
 */
using System;
using System.Security.Cryptography;
using MelmeTro.core;

namespace DataAccess
{
	internal class SpongeHashAlgorithm : HashAlgorithm
	{
		/// <summary>
		/// Default configuration: a 64-byte digest and a 72-byte rate, so 9 of the 25 lanes take
		/// input, and PaddingMode 1, which selects the 0x01 start byte in Pad.
		/// </summary>
		public SpongeHashAlgorithm()
		{
			this.HashSizeValue = 512;
			this.RateBytes = 72;
			this.PaddingMode = 1;
			this.Initialize();
		}

		static SpongeHashAlgorithm()
		{
			// One constant per round, XORed into lane [0][0] at the end of Round; the 24 entries
			// match the loop bound in Permute.
			SpongeHashAlgorithm.RoundConstants = new ulong[]
			{
				1uL,
				32898uL,
				9223372036854808714uL,
				9223372039002292224uL,
				32907uL,
				2147483649uL,
				9223372039002292353uL,
				9223372036854808585uL,
				138uL,
				136uL,
				2147516425uL,
				2147483658uL,
				2147516555uL,
				9223372036854775947uL,
				9223372036854808713uL,
				9223372036854808579uL,
				9223372036854808578uL,
				9223372036854775936uL,
				32778uL,
				9223372039002259466uL,
				9223372039002292353uL,
				9223372036854808704uL,
				2147483649uL,
				9223372039002292232uL
			};
			// Rotation amount for lane [x][y], indexed the same way as Lanes and used in Round's
			// rotate-and-move step.
			SpongeHashAlgorithm.RotationOffsets = new ulong[][]
			{
				new ulong[]
				{
					0uL,
					36uL,
					3uL,
					41uL,
					18uL
				},
				new ulong[]
				{
					1uL,
					44uL,
					10uL,
					45uL,
					2uL
				},
				new ulong[]
				{
					62uL,
					6uL,
					43uL,
					15uL,
					61uL
				},
				new ulong[]
				{
					28uL,
					55uL,
					25uL,
					21uL,
					56uL
				},
				new ulong[]
				{
					27uL,
					20uL,
					39uL,
					8uL,
					14uL
				}
			};
		}

		/// <summary>
		/// Copies into the target's existing arrays, so the target must already be initialized;
		/// values are copied element by element, so the two instances share no arrays.
		/// </summary>
		protected void CopyStateTo(SpongeHashAlgorithm target)
		{
			for (int i = 0; i <= 4; i++)
			{
				for (int j = 0; j <= 4; j++)
				{
					target.Lanes[i][j] = this.Lanes[i][j];
				}
			}
			// InputBuffer is 168 bytes in every instance, so copying the source length into the
			// target always fits.
			TimeHelper.CopyBlock(this.InputBuffer, 0, target.InputBuffer, 0, this.InputBuffer.Length);
			target.BufferedLength = this.BufferedLength;
			target.RateBytes = this.RateBytes;
			target.HashSizeValue = this.HashSizeValue;
			target.PaddingMode = this.PaddingMode;
		}

		public virtual object CloneState()
		{
			// The constructor allocates fresh arrays and CopyStateTo then overwrites every
			// setting, so the clone continues the same unfinished message on its own.
			SpongeHashAlgorithm result = new SpongeHashAlgorithm();
			this.CopyStateTo(result);
			return result;
		}

		protected override byte[] HashFinal()
		{
			byte[] buffer = this.Pad(this.InputBuffer, this.BufferedLength);
			this.Absorb(buffer, this.RateBytes);
			this.HashValue = new byte[this.HashSizeValue / 8];
			int index = 0;
			for (int i = 0; i <= 4; i++)
			{
				for (int j = 0; j <= 4; j++)
				{
					// Only the first RateBytes/8 lanes, in x + 5y order, are read, each least
					// significant byte first; with the defaults, 9 lanes give 72 bytes and the
					// digest stops at 64, so a single squeeze is enough and no extra permutation
					// runs.
					if (j + 5 * i < this.RateBytes / 8)
					{
						ulong num = this.Lanes[j][i];
						for (int k = 0; k < 8 && index < this.HashSizeValue / 8; k++)
						{
							this.HashValue[index] = (byte)num;
							index++;
							num >>= 8;
						}
					}
				}
			}
			return this.HashValue;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			if (array == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(3, 333518424, 'w'));
			}
			// Input that leaves the block incomplete is only buffered: 20 buffered bytes plus 30
			// new ones give 50 < 72. Input that exactly fills the block falls through, is
			// absorbed, and ends with a zero-byte copy that leaves BufferedLength at 0.
			if (cbSize < this.RateBytes - this.BufferedLength)
			{
				TimeHelper.CopyBlock(array, ibStart, this.InputBuffer, this.BufferedLength, cbSize);
				this.BufferedLength += cbSize;
				return;
			}
			int num = 0;
			if (this.BufferedLength > 0)
			{
				num = this.RateBytes - this.BufferedLength;
				TimeHelper.CopyBlock(array, ibStart, this.InputBuffer, this.BufferedLength, num);
				this.Absorb(this.InputBuffer, this.RateBytes);
			}
			if (cbSize - num >= this.RateBytes)
			{
				// Takes the largest multiple of RateBytes from what remains: 200 remaining bytes
				// give 144 absorbed, and the last 56 input bytes are kept in InputBuffer.
				byte[] data = new byte[cbSize - num - (cbSize - num) % this.RateBytes];
				TimeHelper.CopyBlock(array, ibStart + num, data, 0, data.Length);
				this.Absorb(data, data.Length);
				this.BufferedLength = (cbSize - num) % this.RateBytes;
				if (this.BufferedLength > 0)
				{
					TimeHelper.CopyBlock(array, ibStart + cbSize - this.BufferedLength, this.InputBuffer, 0, this.BufferedLength);
				}
				return;
			}
			TimeHelper.CopyBlock(array, ibStart + num, this.InputBuffer, 0, cbSize - num);
			this.BufferedLength = cbSize - num;
		}

		public override void Initialize()
		{
			this.BufferedLength = 0;
			this.Lanes = new ulong[5][];
			for (int i = 0; i < this.Lanes.Length; i++)
			{
				this.Lanes[i] = new ulong[5];
			}
			// HashCore writes up to RateBytes bytes here, so RateBytes must not exceed 168.
			this.InputBuffer = new byte[168];
		}

		private byte[] Pad(byte[] A_0, int A_1)
		{
			// BufferedLength stays below RateBytes, so the result is always exactly one block: 10
			// leftover bytes pad to 72.
			int num = A_1 + this.RateBytes - A_1 % this.RateBytes;
			byte[] array = new byte[num];
			TimeHelper.CopyBlock(A_0, 0, array, 0, A_1);
			// When at least two padding bytes fit, the start marker and the final 0x80 go in
			// separate bytes; with exactly one byte left they merge into one byte.
			if (A_1 % this.RateBytes <= this.RateBytes - 2)
			{
				// PaddingMode 2 uses 0x06 as the first padding byte; any other value uses 0x01.
				if (this.PaddingMode == 2)
				{
					array[A_1] = 6;
				}
				else
				{
					array[A_1] = 1;
				}
				array[num - 1] = 128;
				return array;
			}
			// For example, 71 leftover bytes at rate 72 give 0x81 at index 71.
			array[A_1] = (byte)((this.PaddingMode == 2 ? 6 : 1) | 128);
			return array;
		}

		protected void Absorb(byte[] A_0, int A_1)
		{
			// Accepts only whole blocks; a partial length throws instead of being absorbed.
			if (A_1 % this.RateBytes != 0)
			{
				throw new ProtocolException(ConnectionOption.DecodeString(A_1, 1116052132, 7));
			}
			int num = this.RateBytes / 8;
			for (int i = 0; i < A_1 / this.RateBytes; i++)
			{
				for (int j = 0; j <= 4; j++)
				{
					for (int k = 0; k <= 4; k++)
					{
						if (j + 5 * k < num)
						{
							// Lane x=j, y=k of block i starts at byte (j + 5k + i*RateBytes/8)*8.
							this.Lanes[j][k] ^= SpongeHashAlgorithm.ReadLane(A_0, (j + i * num + 5 * k) * 8);
						}
					}
				}
				SpongeHashAlgorithm.Permute(this.Lanes);
			}
		}

		private static ulong ReadLane(byte[] A_0, int A_1)
		{
			// Assembles eight bytes, least significant first, into one lane.
			return (ulong)(A_0[A_1 + 7] & 255) << 56 | (ulong)(A_0[A_1 + 6] & 255) << 48 | (ulong)(A_0[A_1 + 5] & 255) << 40 | (ulong)(A_0[A_1 + 4] & 255) << 32 | (ulong)(A_0[A_1 + 3] & 255) << 24 | (ulong)(A_0[A_1 + 2] & 255) << 16 | (ulong)(A_0[A_1 + 1] & 255) << 8 | (ulong)(A_0[A_1] & 255);
		}

		private static void Permute(ulong[][] A_0)
		{
			for (int i = 0; i < 24; i++)
			{
				SpongeHashAlgorithm.Round(A_0, SpongeHashAlgorithm.RoundConstants[i]);
			}
		}

		private static void Round(ulong[][] A_0, ulong A_1)
		{
			ulong[] array = new ulong[5];
			ulong[] array2 = new ulong[5];
			ulong[][] array3 = new ulong[5][];
			for (int i = 0; i < 5; i++)
			{
				array3[i] = new ulong[5];
			}
			for (int i = 0; i <= 4; i++)
			{
				// Theta step: the parity of each column x over all five y.
				array[i] = (A_0[i][0] ^ A_0[i][1] ^ A_0[i][2] ^ A_0[i][3] ^ A_0[i][4]);
			}
			for (int i = 0; i <= 4; i++)
			{
				// Each column is XORed with its left neighbour's parity and with its right
				// neighbour's parity rotated left by one.
				array2[i] = (array[(i + 4) % 5] ^ (array[(i + 1) % 5] << 1 | array[(i + 1) % 5] >> 63));
			}
			for (int i = 0; i <= 4; i++)
			{
				for (int j = 0; j <= 4; j++)
				{
					A_0[i][j] ^= array2[i];
				}
			}
			for (int i = 0; i <= 4; i++)
			{
				for (int j = 0; j <= 4; j++)
				{
					// Rotates lane [i][j] and moves it to [j][(2i+3j) mod 5]; for offset 0, C#
					// masks the 64-bit right shift to 0, so the lane passes through unchanged.
					array3[j][SpongeHashAlgorithm.Mod(2 * i + 3 * j, 5)] = (A_0[i][j] << (int)SpongeHashAlgorithm.RotationOffsets[i][j] | A_0[i][j] >> 64 - (int)SpongeHashAlgorithm.RotationOffsets[i][j]);
				}
			}
			for (int i = 0; i <= 4; i++)
			{
				for (int j = 0; j <= 4; j++)
				{
					// Chi step, which reads only array3, so lanes updated in this step do not feed
					// into one another.
					A_0[i][j] = (array3[i][j] ^ (~array3[SpongeHashAlgorithm.Mod(i + 1, 5)][j] & array3[SpongeHashAlgorithm.Mod(i + 2, 5)][j]));
				}
			}
			A_0[0][0] = (A_0[0][0] ^ A_1);
		}

		private static int Mod(int A_0, int A_1)
		{
			// Returns a non-negative remainder: Mod(-1, 5) gives 4; a negative divisor flips the
			// sign of both arguments.
			int num = 0;
			if (A_1 < 0)
			{
				return SpongeHashAlgorithm.Mod(-A_0, -A_1);
			}
			num = A_0 % A_1;
			if (num < 0)
			{
				num += A_1;
			}
			return num;
		}

		public static ulong[] RoundConstants;

		public static ulong[][] RotationOffsets;

		/// <summary>
		/// Bytes absorbed per permutation; Absorb and HashFinal use RateBytes/8 lanes.
		/// </summary>
		protected int RateBytes;

		protected int PaddingMode;

		/// <summary>
		/// State indexed [x][y] as 5x5 64-bit lanes.
		/// </summary>
		protected ulong[][] Lanes = null;

		protected byte[] InputBuffer = null;

		/// <summary>
		/// Count of bytes waiting in InputBuffer; between calls it stays below RateBytes.
		/// </summary>
		protected int BufferedLength = 0;
	}
}
