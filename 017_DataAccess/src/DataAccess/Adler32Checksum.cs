/*
 * Computes Adler-32 incrementally: each Update call folds bytes into two sums modulo 65521, and
 * the result can be read at any time through GetValue or GetBytes.
 */
namespace DataAccess
{
	internal sealed class Adler32Checksum : IBlockReader
	{
		internal int LowSum;

		internal int HighSum;

		internal int Modulus = 65521;

		public Adler32Checksum()
		{
			LowSum = 1;
			HighSum = 0;
		}

		public void Update(byte[] a, int b, int c)
		{
			for (int i = b; i < b + c; i++)
			{
				LowSum = (LowSum + (a[i] & 255)) % Modulus;
				HighSum = (HighSum + LowSum) % Modulus;
			}
		}

		public long GetValue()
		{
			return ((long)HighSum << 16) + LowSum;
		}

		public byte[] GetBytes()
		{
			long num = GetValue();
			byte[] array = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				// Bytes come out big-endian, so with no input the value 1 yields 00 00 00 01.
				array[i] = (byte)((num >> 24 - 8 * i) & 0xFF);
			}
			return array;
		}
	}
}
