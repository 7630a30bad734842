/*
 * Derives every value from bytes that NextBytes obtains by passing the rng field to
 * CryptoHelper.R. Next and NextDouble both reuse the same four-byte buffer field, and the ranged
 * overloads build on NextDouble.
 */
using System;
using System.Security.Cryptography;


namespace App.Caching {
    internal sealed class CryptoRandom : Random {
        private RandomNumberGenerator rng = CryptoHelper.a("RNG");
        private byte[] buffer = new byte[4];

    
        public override int Next() {
            this.NextBytes(buffer);
            // Masking clears the sign bit, so the value is non-negative.
            int result = BitConverter.ToInt32(buffer, 0) & 0x7FFFFFFF;
            // int.MaxValue is redrawn, keeping results in 0 to int.MaxValue minus one.
            return result == int.MaxValue ? Next() : result;
        }
    
        public override int Next(int maxValue) {
            int result;
            if (! (maxValue >= 0))
                throw new ArgumentOutOfRangeException("maxValue");
            result = Next(0, maxValue);
            return result;
        }
    
        public override int Next(int minValue, int maxValue) {
            int result;
            if(! (minValue <= maxValue))
                throw new ArgumentOutOfRangeException("minValue is greater than maxValue.");
            // Shifts by -0.5 before rounding, then clamps to minValue. Example: range 0 to 10 with
            // NextDouble 0.99 gives 9.4, which rounds to 9.
            result = (int)Math.Min((Math.Max(Math.Round(minValue+this.NextDouble()*(maxValue-minValue)-0.5,0,MidpointRounding.AwayFromZero),(double)minValue)),(double)maxValue);
            return result;
        }
  
        public override void NextBytes(byte[] data) {
            if(! (data != null))
                throw new ArgumentOutOfRangeException("buffer");
            CryptoHelper.R(rng,data,0,data.Length);
        }
    
        public override double NextDouble() {
            this.NextBytes(buffer);
            uint value = BitConverter.ToUInt32(buffer, 0);
            // Dividing by 2^32 keeps the result at least 0 and below 1.
            double result = value / (uint.MaxValue + 1.0);
            return result;
        }
    }
}
