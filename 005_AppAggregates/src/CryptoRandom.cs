/*
 * Supplies random integers and doubles by overriding Random so each draw comes from a
 * RandomNumberGenerator whose bytes are requested through HAS.D. It also defines Monomial, an
 * Expression that keeps an integer product and merges other terms into it. Next and NextDouble
 * both fill one shared four-byte buffer through NextBytes and read it as an unsigned 32-bit value.
 * The bounded Next overloads get their values from NextDouble. Monomial's merge methods compare
 * products to choose between R and multiplying the product by p's result.
 */
using System;
using System.Security.Cryptography;
using System.Resources;




namespace App.Aggregates
{
    internal sealed class CryptoRandom : Random
    {
        private RandomNumberGenerator generator = HAS.n("RNG");
        /// <summary>
        /// Next and NextDouble reuse this buffer on every call, so all callers of one instance
        /// share it.
        /// </summary>
        private byte[] buffer = new byte[4];

        public override int Next()
        {
            this.NextBytes(buffer);
            // Taking the value modulo int.MaxValue keeps the result in [0, int.MaxValue - 1]. A
            // raw value of 4294967295 gives 1.
            int value = (int)(BitConverter.ToUInt32(this.buffer, 0) % int.MaxValue);
            return value;

        }

        public override int Next(int maxValue)
        {
            bool valid = maxValue >= 0;
            if ( valid == false)
            {
                throw new ArgumentOutOfRangeException("maxValue");
            }
            // For a maxValue of 0 this returns 0, because the clamp in the two-argument overload
            // falls back to minValue.
            int result = this.Next(0, maxValue);
            return result;
        }

        public override int Next(int minValue, int maxValue)
        {
            bool flag = minValue <= maxValue;
            if (!flag)
            {
                throw new ArgumentOutOfRangeException("minValue is greater than maxValue.");
            }
            // Scales the draw over the range, takes the floor, then clamps to
            // [minValue, maxValue - 1]. For 0 and 10, a draw of 0.96 gives 9.6, which
            // floors to 9. A draw near 1 stays below 10, so maxValue itself is never
            // returned unless it equals minValue.
            int result = (int)Math.Max(Math.Min(Math.Floor((double)minValue + this.NextDouble() * ((double)maxValue - (double)minValue)), (double)maxValue - 1.0), (double)minValue);
            return result;
        }

        public override void NextBytes(byte[] bytes)
        {
            bool flag = bytes == null;
            if (flag)
            {
                throw new ArgumentOutOfRangeException("buffer");
            }
            HAS.D(this.generator, bytes, 0, bytes.Length);
        }

        public override double NextDouble()
        {
            this.NextBytes(this.buffer);
            uint n = BitConverter.ToUInt32(this.buffer, 0);
            // Dividing by 2^32 gives a value in [0, 1). The largest raw value, 4294967295, gives
            // just under 1.
            double result = (double)n / 4.294967296E+09;
            return result;
        }
    }

    internal sealed class Monomial : Expression
    {
        internal Monomial()
        {
        }

        internal Monomial(int i)
            : base(i)
        {
        }

        internal void MergeMonomial(Monomial other)
        {
            // Equal products go to R, and differing products multiply product by p(other).
            // MergeAlternate swaps these two branches.
            if (this.product == other.product) this.R(other);
            else this.product *= this.p(other);
        }

        internal void MergeTerm(Expression term)
        {
            // A product still at its starting value of 1 sends the term to R instead of
            // multiplying.
            if (this.product == 1) this.R(term);
            else this.product *= this.p(term);
        }

        internal void MergeAlternate(Monomial other)
        {
            if (this.product == other.product) this.product *= this.p(other);
            else this.R(other);
        }

        internal int product = 1;

        public override string ToString()
        {
            TermFormatter formatter = new TermFormatter(this, this.product);
            string s = formatter.ToString();
            return s;
        }
    }
}
