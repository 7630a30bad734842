/*
 * Computes an Adler-32 checksum incrementally: Update folds each byte into two sums modulo 65521,
 * GetValue packs sumB above sumA's 16 bits, and GetValueBytes emits that value as four big-endian
 * bytes.
 */
namespace App.Messaging {
    internal sealed class Adler32Checksum : IChecksum {
        internal int sumA;
        internal int sumB;
        internal int modulus = 65521;

        public Adler32Checksum() {
            sumA = 1;
            this.sumB = 0;
        }

        public void Update(byte[] data,int offset,int count) {
            for (int index = offset; index < offset + count; index++) {
                sumA = (sumA + (data[index] & 255)) % this.modulus;
                this.sumB = (this.sumB + sumA) % this.modulus;
            }
        }

        public long GetValue() {
            return ((long)this.sumB<<16) + sumA;
        }

        public byte[] GetValueBytes() {
            long value = this.GetValue();
            byte[] bytes = new byte[4];
            for (int index = 0; index < 4; index++) {
                // Subtraction binds before the shift, so index 0 takes bits 24–31 and index 3
                // takes bits 0–7.
                bytes[index] = (byte)(value>>24 - 8 * index & 255L);
            }
            return bytes;
        }
    }
}
