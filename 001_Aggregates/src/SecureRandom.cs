/*
 * Builds every value from bytes that NextBytes gets through RandomSource.GetBytes, using the
 * generator made in the constructor. Next() and NextDouble() each draw four bytes into one reused
 * scratch buffer, and the ranged Next overloads scale NextDouble into their bounds.
 */
using System;
using System.Security.Cryptography;

namespace Aggregates
{
    /// <summary>
    /// Cryptographically Secure PRNG
    /// </summary>
    internal sealed class SecureRandom : Random {
        private RandomNumberGenerator generator;
        private byte[] buffer4;

        /// <summary>
        /// The low 31 random bits are used, so the result is in [0, int.MaxValue).
        /// </summary>
        public override int Next() {
            int value;
            do {
                this.NextBytes(this.buffer4);
                // Masking clears the sign bit to leave 31 bits, and the loop redraws when all of
                // them are set, so int.MaxValue is never returned.
                value = BitConverter.ToInt32(this.buffer4, 0) & int.MaxValue;
            } while (value == int.MaxValue);

            return value;
        }

        public override int Next(int maxValue) {
            if (maxValue < 0) {
                throw new ArgumentOutOfRangeException("maxValue");
            }

            return Next(0, maxValue);
        }

        public override int Next(int minValue, int maxValue) {
            if (minValue > maxValue) {
                throw new ArgumentOutOfRangeException("minValue is greater than maxValue.");
            }

            // The 0.5 shift plus clamping keeps results in [minValue, maxValue). For example, with
            // 0..10 and NextDouble 0, the value -0.5 rounds to -1 and is clamped to 0.
            return (int)Math.Min(Math.Max(Math.Round(minValue + NextDouble() * (maxValue - minValue) - 0.5, 0, MidpointRounding.AwayFromZero), minValue), maxValue);
        }

        public override void NextBytes(byte[] buffer) {
            if (buffer == null) {
                throw new ArgumentOutOfRangeException("buffer");
            }
            RandomSource.GetBytes(this.generator, buffer, 0, buffer.Length);
        }

        public override double NextDouble() {
            this.NextBytes(this.buffer4);
            uint u = BitConverter.ToUInt32(this.buffer4, 0);

            // Dividing by 2^32 rather than uint.MaxValue keeps the result below 1.
            return u / (1.0 + uint.MaxValue);
        }

        public SecureRandom() {
            this.generator = RandomSource.Create("RNG");
            this.buffer4 = new byte[4];
        }
    }
}
