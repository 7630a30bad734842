/*
 * Finishes a sponge-style digest for subclasses that set HashSizeValue, RateBytes and blockSize in
 * their constructors. HashFinal pads the buffered tail with PadBlock, absorbs a rate-sized block,
 * then reads output bytes from the lanes, repeating until HashSizeValue / 8 bytes are filled.
 * CloneState copies the sponge state and blockSize into a fresh instance of the same runtime type.
 */
using System;
using DataAccess;

namespace DataAccess
{
	internal class PaddedHashBase : SpongeHashAlgorithm
	{
		protected int blockSize = 256;

		static PaddedHashBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public PaddedHashBase()
		{
			HashSizeValue = 512;
			RateBytes = 136;
		}

		public void SetHashSize(int number)
		{
			HashSizeValue = number;
		}

		public override object CloneState()
		{
			// Activator builds the most-derived type through its public parameterless constructor,
			// so the clone keeps that subclass's RateBytes and HashSizeValue.
			PaddedHashBase result = (PaddedHashBase)Activator.CreateInstance(GetType());
			CopyStateTo(result);
			result.blockSize = blockSize;
			return result;
		}

		protected override byte[] HashFinal()
		{
			byte[] block = PadBlock(InputBuffer, BufferedLength);
			HashValue = new byte[HashSizeValue / 8];
			int index = 0;
			// Each pass yields at most RateBytes / 8 lanes of output; with 512 bits and rate 136,
			// 17 lanes give 136 bytes, so one pass is enough.
			while (index < HashSizeValue / 8)
			{
				Absorb(block, RateBytes);
				for (int y = 0; y < 5; y++)
				{
					for (int x = 0; x < 5; x++)
					{
						if (x + 5 * y >= RateBytes / 8)
						{
							continue;
						}
						ulong lane = Lanes[x][y];
						// Lane bytes are emitted low byte first by shifting right 8 each step.
						for (int n = 0; n < 8 && index < HashSizeValue / 8; n++)
						{
							HashValue[index] = unchecked((byte)lane);
							index++;
							lane >>= 8;
						}
					}
				}
				// Passes after the first absorb an all-zero block.
				block = new byte[RateBytes];
			}
			return HashValue;
		}

		private byte[] PadBlock(byte[] rgb, int cbInput)
		{
			// Rounds up to the next multiple of RateBytes. An exact multiple still gains a whole block,
			// for example 136 -> 272.
			byte[] array2 = new byte[cbInput + RateBytes - cbInput % RateBytes];
			ByteArrayBridge.CopyArray<Array, Array>(rgb, 0, array2, 0, cbInput, 181, 242);
			array2[cbInput] = 31;
			// When cbInput is RateBytes - 1 both marks fall in one byte: 31 ^ 128 = 159.
			array2[RateBytes - 1] ^= 128;
			return array2;
		}
	}
}
