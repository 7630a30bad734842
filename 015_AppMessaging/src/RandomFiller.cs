/*
 * Draws random bytes from SecureRandomSource2 and derives bounded non-negative integers from them.
 */
namespace App.Messaging {
    internal sealed class RandomFiller {
        private SecureRandomSource2 generator;

        public RandomFiller() {
            generator = new SecureRandomSource2();
        }

        public void NextBytes(byte[] data) {
            generator.GetBytes(data);
        }

        public int NextInt(int bound) {
            byte[] bytes = new byte[4];
            NextBytes(bytes);
            // Four bytes are read big-endian, masked to the low 28 bits and reduced modulo bound:
            // 0x12345678 becomes 36984440, bound 7 gives 3, and a bound of 0 throws
            // DivideByZeroException.
            return (int)((long)((bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]) & 268435455) % (long)bound);
        }
    }
}
