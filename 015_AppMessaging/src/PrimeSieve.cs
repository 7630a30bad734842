/*
 * Strikes out odd candidates that have small odd prime factors, so FindPrime runs the costly
 * probable-prime test only on the survivors. The private constructor builds a static table of odd
 * primes below 19200 once, and the public constructor uses that table to mark a window of values
 * above start.
 */
using System;
namespace App.Messaging
{
	internal sealed class PrimeSieve
	{
		/// <summary>
		/// In the static table bit i stands for 2i+1, and in a window it stands for start + 2i + 1;
		/// a set bit marks a known composite.
		/// </summary>
		private long[] bits;

		private int limit;

		private static PrimeSieve smallPrimes = new PrimeSieve();

		private PrimeSieve()
		{
			limit = 9600;
			this.bits = new long[WordIndex(limit - 1) + 1];
			this.Set(0);
			int index = 1;
			int step = 3;
			do
			{
				// For the prime p at bit i, marking starts at bit i+p, which is 3p, and steps p
				// bits, which is 2p in value; for p = 3 it marks 9, 15 and 21.
				MarkMultiples(limit, index + step, step);
				index = NextClear(limit, index + 1);
				step = 2 * index + 1;
			}
			while (index > 0 && step < limit);
		}

		internal PrimeSieve(BigNumber start, int size)
		{
			this.bits = new long[WordIndex(size - 1) + 1];
			limit = size;
			int offset = 0;
			int primeIndex = smallPrimes.NextClear(smallPrimes.limit, offset);
			int prime = primeIndex * 2 + 1;
			qEt work = new qEt();
			qEt scratch = new qEt();
			do
			{
				work.y(start.MagnitudeWords);
				work.t(prime, scratch);
				offset = work.kgk[work.kgl];
				offset = prime - offset;
				if (offset % 2 == 0)
				{
					offset += prime;
				}
				// Adding the odd prime to an even offset makes it odd, so that (offset-1)/2 is the
				// bit for start + offset; for prime 3, an offset of 2 becomes 5, which is bit 2.
				MarkMultiples(size, (offset - 1) / 2, prime);
				primeIndex = smallPrimes.NextClear(smallPrimes.limit, primeIndex + 1);
				prime = primeIndex * 2 + 1;
			}
			while (primeIndex > 0);
		}

		private static int WordIndex(int bit)
		{
			return CryptoHelper.UnsignedShiftInt(bit, 6);
		}

		private static long BitMask(int bit)
		{
			return 1L << (bit & 63);
		}

		private bool IsSet(int bit)
		{
			int word = WordIndex(bit);
			return (this.bits[word] & BitMask(bit)) != 0L;
		}

		private void Set(int bit)
		{
			int word = WordIndex(bit);
			this.bits[word] |= BitMask(bit);
		}

		private int NextClear(int end, int from)
		{
			if (from >= end)
			{
				return -1;
			}
			int bit = from;
			do
			{
				if (!IsSet(bit))
				{
					return bit;
				}
				bit++;
			}
			while (bit < end - 1);
			return -1;
		}

		private void MarkMultiples(int end, int from, int step)
		{
			while (from < end)
			{
				this.Set(from);
				from += step;
			}
		}

		internal BigNumber FindPrime(BigNumber start, int certainty, Random random)
		{
			int candidate = 1;
			for (int word = 0; word < this.bits.Length; word++)
			{
				long free = ~this.bits[word];
				for (int bit = 0; bit < 64; bit++)
				{
					if ((free & 1L) == 1L)
					{
						// candidate is always 2 times the bit index plus 1, so each clear bit is
						// tested as start plus that odd value; null means no clear bit passed.
						BigNumber value = start.Add(BigNumber.ValueOf(candidate));
						if (value.IsProbablePrime(certainty, random))
						{
							return value;
						}
					}
					free = CryptoHelper.UnsignedShiftLong(free, 1);
					candidate += 2;
				}
			}
			return null;
		}
	}
}
