/*
 * Wraps SecureRandomSource2 to fill byte arrays and to draw bounded integers.
 */
using System.Text;

namespace App.Messaging
{
    internal sealed class RandomSource2
    {
        private SecureRandomSource2 random;
        public RandomSource2()
        {
            random = new SecureRandomSource2();
        }
        public void NextBytes(byte[] bytes)
        {
            random.GetBytes(bytes);
        }
        /// <summary>
        /// Builds a 28-bit value from four bytes in big-endian order, then takes it modulo bound; a
        /// bound of zero throws DivideByZeroException.
        /// </summary>
        public int NextInt(int bound)
        {
            byte[] bytes = new byte[4];
            this.NextBytes(bytes);
            return (int) ((long) ((bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]) & 268435455) % (long) bound);
        }
    }
}
