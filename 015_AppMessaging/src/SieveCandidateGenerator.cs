/*
 * Yields, in increasing order, values start + i*step up to end that no entry of a small-prime
 * table divides. The table is built once by trial division, and each sieve covers at most 32768
 * consecutive candidates from current. Next walks the sieve; when a window runs out it moves
 * current forward by a whole window and rebuilds the sieve, and it returns null once current
 * passes end.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class SieveCandidateGenerator
	{
		private const int PrimeCount = 3511;

		private const int MaxSmallPrime = 32719;

		private const int MaxSieveSize = 32768;

		private BigNumber current;

		private BigNumber upperBound;

		private BigNumber step;

		private int position;

		private int[] smallPrimes;

		private bool[] sieve;

		public SieveCandidateGenerator(BigNumber start, BigNumber end, BigNumber step)
		{
			this.smallPrimes = new int[3511];
			this.current = start;
			this.upperBound = end;
			this.step = step;
			this.position = 0;
			this.BuildSmallPrimes();
			this.BuildSieve();
		}

		private void BuildSmallPrimes()
		{
			int limit = 1;
			int count = 0;
			int index = 0;
			// Slot 0 holds 1 and is never a divisor; trial division uses indices 1..limit-1, and
			// limit is capped so at most the first 53 odd primes found are tried.
			this.smallPrimes[count++] = 1;
			for (int candidate = 3; candidate <= 32719; candidate += 2)
			{
				index = 1;
				while (index < limit)
				{
					if (candidate % this.smallPrimes[index] == 0)
					{
						break;
					}
					index++;
				}
				if (index == limit)
				{
					this.smallPrimes[count] = candidate;
					limit = ((54 < count) ? 54 : count);
					count++;
				}
			}
		}

		public BigNumber Next()
		{
			// Position moves to the first unmarked slot from where it stands, or to the length.
			while (this.position < this.sieve.Length && this.sieve[this.position])
			{
				this.position++;
			}
			if (this.position == this.sieve.Length)
			{
				this.current = this.current.Add(this.step.Multiply(BigNumber.ValueOf((long)this.sieve.Length)));
				if (this.current.CompareTo(this.upperBound) > 0)
				{
					return null;
				}
				this.position = 0;
				this.BuildSieve();
				return this.Next();
			}
			else
			{
				// Advancing first makes the next call start after this slot: unmarked slot 3
				// returns current + 3*step.
				this.position++;
				BigNumber result = this.current.Add(this.step.Multiply(BigNumber.ValueOf((long)(this.position - 1))));
				return result;
			}
		}

		private void BuildSieve()
		{
			if (this.step.Equals(0))
			{
				throw new CipherException("m_Step should not be ZERO.");
			}
			// Candidates left up to end inclusive, e.g. current 11, end 101, step 2 gives 90/2 + 1
			// = 46 slots.
			int size = this.upperBound.Subtract(this.current).Divide(this.step).Add(BigNumber.One).IntValue();
			size = ((size < 32768) ? size : 32768);
			this.sieve = new bool[size];
			for (int i = 0; i < 3511; i++)
			{
				BigNumber stepInverse = this.step.ModInverse(BigNumber.ValueOf((long)this.smallPrimes[i]));
				this.MarkMultiples(this.sieve, this.smallPrimes[i], this.current, this.step, stepInverse.IntValue());
			}
		}

		private void MarkMultiples(bool[] marks, int prime, BigNumber start, BigNumber step, int stepInverse)
		{
			// An inverse of 0 or less marks nothing for this prime.
			if (stepInverse > 0)
			{
				BigNumber remainder = start.Mod(BigNumber.ValueOf((long)prime));
				// First index whose value the prime divides: start 10, step 2, prime 3 gives
				// remainder 1, inverse 2 and index (3-1)*2 % 3 = 1, value 12. Both factors are at
				// most 32719, so the product stays within int range.
				int index = (prime - remainder.IntValue()) * stepInverse % prime;
				// When start fits in 32 bits and that value is the prime itself, marking begins
				// one period later so the prime is not sieved out.
				if ((start.BitLength() + 31) / 32 <= 1 && start.Add(step.Multiply(BigNumber.ValueOf((long)index))).IntValue() == prime)
				{
					index += prime;
				}
				while (index < this.sieve.Length)
				{
					marks[index] = true;
					index += prime;
				}
			}
		}
	}
}
