/*
 * Yields probable primes from the progression start, start+step, start+2·step, … up to limit, by
 * sieving windows of at most 32768 terms against a fixed small-prime table. NextProbablePrime
 * hands out unmarked slots in order. At a window's end it moves the base forward, rebuilds the
 * sieve, and returns null once the base passes limit.
 */
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class PrimeSieve
  {
    private int[] smallPrimes = new int[3511];
    private bool[] sieve;
    private BigNumber4 limit;
    private BigNumber4 step;
    private int position;
    private TemplateWriter.ContextHolder holder = new TemplateWriter.ContextHolder();

    public PrimeSieve(BigNumber4 start, BigNumber4 limit, BigNumber4 step)
    {
      this.holder.Context = start;
      this.limit = limit;
      this.step = step;
      this.position = 0;
      this.FillSmallPrimes();
      this.BuildSieve();
    }

    private void FillSmallPrimes()
    {
      int divisorCount = 1;
      int count = 0;
      // Entry 0 holds 1. Later entries are odd candidates that no stored entry from index 1 onward
      // divides, so 9 fails on 3 and 25 fails on 5.
      this.smallPrimes[count++] = 1;
      for (int candidate = 3; candidate <= 32719; candidate += 2)
      {
        int divisor = 1;
        while (divisor < divisorCount && candidate % this.smallPrimes[divisor] != 0)
          ++divisor;
        if (divisor == divisorCount)
        {
          this.smallPrimes[count] = candidate;
          // This is set after storing, so the trial divisors stop short of the newest entry and
          // are capped at indices 1 to 53.
          divisorCount = 54 < count ? 54 : count;
          ++count;
        }
      }
    }

    public BigNumber4 NextProbablePrime()
    {
      int index = this.position;
      while (index < this.sieve.Length && this.sieve[index])
        ++index;
      this.position = index;
      if (this.position == this.sieve.Length)
      {
        // With base 101, step 2 and 50 slots, the next window starts at 101 + 2·50 = 201.
        this.holder.Context = this.holder.Context.Add(this.step.Multiply(BigNumber4.ValueOf((long) this.sieve.Length))) as BigNumber4;
        if (this.holder.Context.CompareTo(this.limit) > 0)
          return null;
        this.position = 0;
        this.BuildSieve();
        return this.NextProbablePrime();
      }
      ++this.position;
      // With base 101 and step 2, slot 3 returns 107.
      return this.holder.Context.Add(this.step.Multiply(BigNumber4.ValueOf((long) (this.position - 1)))) as BigNumber4;
    }

    private void BuildSieve()
    {
      if (CbcCipher.ObjectsEqual<object, object>(this.step, 0, 776, 802))
        throw new CryptographicException(ResponseParser.DecodeStringAlternate(3, 333547354, 'ç'));
      // The window reaches from the base to limit, for example (199 − 101) / 2 + 1 = 50 slots.
      int length = this.limit.Subtract(this.holder.Context).Divide(this.step).Add(BigNumber4.One).IntValue();
      if (length >= 32768)
        length = 32768;
      this.sieve = new bool[length];
      for (int index = 0; index < 3511; ++index)
      {
        object inverse = this.step.ModInverse(BigNumber4.ValueOf((long) this.smallPrimes[index]));
        this.MarkMultiples(this.sieve, this.smallPrimes[index], this.holder.Context, this.step, ((BigNumber4) inverse).IntValue());
      }
    }

    private void MarkMultiples(bool[] marks, int prime, BigNumber4 start, BigNumber4 step, int inverse)
    {
      if (inverse <= 0)
        return;
      // This is the smallest k where start + k·step is divisible by prime. For start 101, step 2
      // and prime 3 it gives (3 − 2)·2 % 3 = 2, and 105 is divisible by 3.
      int offset = (prime - ((BigNumber4) start.Mod(BigNumber4.ValueOf((long) prime))).IntValue()) * inverse % prime;
      // The first hit is skipped only when start fits in one 32-bit word and that term equals
      // prime itself, so a small prime inside the progression stays unmarked.
      bool mark = (start.BitLength() + 31) / 32 > 1 || start.Add(step.Multiply(BigNumber4.ValueOf((long) offset))).IntValue() != prime;
      if (!mark)
        offset += prime;
      while (offset < this.sieve.Length)
      {
        marks[offset] = true;
        offset += prime;
      }
    }

    static PrimeSieve()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
