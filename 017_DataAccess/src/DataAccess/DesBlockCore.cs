/*
 * Transforms one 8-byte block in place with three key schedules. Encryption runs encrypt, decrypt,
 * encrypt with the first, second and third schedules. Decryption runs the inverse steps in reverse
 * order, so it undoes encryption when given the same schedules. Both methods pack the first 8
 * bytes little-endian into two 32-bit words, call the word routines, then write the words back
 * over the same bytes.
 */
namespace DataAccess {
    internal sealed class DesBlockCore : BlockCipherAlgorithm {
        internal static void EncryptDesBlock(byte[] block, uint[] firstKeys, uint[] secondKeys, uint[] thirdKeys) {
            uint[] value = new uint[2];
            int i = 0;
            for (int j = 0; j < 2; j++) {
                // Bytes 01 02 03 04 become the word 0x04030201, with the lowest byte first.
                value[j] = ((uint)block[i++] & 255u) | (((uint)block[i++] << 8) & 65280u) | (((uint)block[i++] << 16) & 16711680u) | (((uint)block[i++] << 24) & 4278190080u);
            }
            ByteWordConverter.EncryptWords(value, firstKeys);
            ByteWordConverter.DecryptWords(value, secondKeys);
            ByteWordConverter.EncryptWords(value, thirdKeys);
            i = 0;
            for (int j = 0; j < 2; j++) {
                block[i++] = (byte)value[j];
                block[i++] = (byte)(value[j] >> 8);
                block[i++] = (byte)(value[j] >> 16);
                block[i++] = (byte)(value[j] >> 24);
            }
        }

        internal static void DecryptDesBlock(byte[] block, uint[] firstKeys, uint[] secondKeys, uint[] thirdKeys) {
            uint[] value = new uint[2];
            int i = 0;
            for (int j = 0; j < 2; j++) {
                value[j] = ((uint)block[i++] & 255u) | (((uint)block[i++] << 8) & 65280u) | (((uint)block[i++] << 16) & 16711680u) | (((uint)block[i++] << 24) & 4278190080u);
            }
            // Each step inverts the matching encryption step, from last to first.
            ByteWordConverter.DecryptWords(value, thirdKeys);
            ByteWordConverter.EncryptWords(value, secondKeys);
            ByteWordConverter.DecryptWords(value, firstKeys);
            i = 0;
            for (int j = 0; j < 2; j++) {
                block[i++] = (byte)(value[j]);
                block[i++] = (byte)(value[j] >> 8);
                block[i++] = (byte)(value[j] >> 16);
                block[i++] = (byte)(value[j] >> 24);
            }
        }

    }
}
