
/*
 * Static 3DES block routines used by both transforms; each works in place on the first 8 bytes of
 * block.
 */
namespace App.Messaging
{
    internal sealed class TripleDesCore : TripleDesAlgorithm
    {
        internal static void Encrypt3DesBlock(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] words = new uint[2];
            int wordIndex, byteIndex;
            wordIndex = byteIndex = 0;
            for (; wordIndex < 2; wordIndex++)
            {
                // Bytes are packed little-endian, four per word, so 01 02 03 04 becomes
                // 0x04030201.
                words[wordIndex] = (uint)((block[byteIndex++] & 0xff) | ((block[byteIndex++] << 8) & 0xff00) | ((block[byteIndex++] << 16) & 0xff0000)) | (uint)((block[byteIndex++] << 24) & 0xff000000u);
            }
            // Encryption applies r, M, r with the first, second and third schedules in that order.
            DesAlgorithm.r(words, firstKey);
            DesAlgorithm.M(words, secondKey);
            DesAlgorithm.r(words, thirdKey);
            wordIndex = byteIndex = 0;
            for (; wordIndex < 2; wordIndex++)
            {
                // Words go back in the same little-endian order, overwriting the input bytes.
                block[byteIndex++] = (byte)words[wordIndex];
                block[byteIndex++] = (byte)(words[wordIndex] >> 8);
                block[byteIndex++] = (byte)(words[wordIndex] >> 16);
                block[byteIndex++] = (byte)(words[wordIndex] >> 24);
            }
        }

        internal static void Decrypt3DesBlock(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] words = new uint[2];
            int wordIndex, byteIndex;
            wordIndex = byteIndex = 0;
            for (; wordIndex < 2; wordIndex++)
            {
                words[wordIndex] = (uint)((block[byteIndex++] & 0xff) | ((block[byteIndex++] << 8) & 0xff00) | ((block[byteIndex++] << 16) & 0xff0000)) | (uint)((block[byteIndex++] << 24) & 0xff000000u);
            }
            // Decryption mirrors Encrypt3DesBlock: the schedules run in reverse order (third,
            // second, first), and r and M swap places.
            DesAlgorithm.M(words, thirdKey);
            DesAlgorithm.r(words, secondKey);
            DesAlgorithm.M(words, firstKey);
            wordIndex = byteIndex = 0;
            for (; wordIndex < 2; wordIndex++)
            {
                block[byteIndex++] = (byte)words[wordIndex];
                block[byteIndex++] = (byte)(words[wordIndex] >> 8);
                block[byteIndex++] = (byte)(words[wordIndex] >> 16);
                block[byteIndex++] = (byte)(words[wordIndex] >> 24);
            }
        }
    }
}
