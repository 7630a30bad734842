/*
 * Masks data in place by filling a buffer the length of the data from the generator, then XORing
 * it into the data byte by byte; empty input leaves the loop with nothing to do.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class RandomMasker : BlockCipherAlgorithm2
	{
		internal static void MaskWithRandom(byte[] A_0, Rc4RandomGenerator A_1)
		{
			byte[] array = new byte[A_0.Length];
			NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(A_1, array, 496, 384);
			int num = 0;
			while (true)
			{
				bool num2 = num < A_0.Length;
				if (!num2)
				{
					break;
				}
				// XOR with the same mask twice restores the input, e.g. 0x5A ^ 0x3C = 0x66 and
				// 0x66 ^ 0x3C = 0x5A.
				A_0[num] ^= array[num];
				num++;
			}
		}

		internal static void MaskWithRandomBytes(byte[] A_0, Rc4RandomGenerator A_1)
		{
			MaskWithRandom(A_0, A_1);
		}

		internal sealed class MaskState
		{
			internal string label;
			internal TreeNode buffer;
			internal PathTokenizer settings;

			internal MaskState()
			{
			}
		}
	}
}
