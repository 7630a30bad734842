
namespace App.Messaging
{
    internal sealed class TripleDesCore : TripleDesAlgorithm
    {
        /// <summary>
        /// Words load little-endian, four bytes each from an 8-byte block. The passes run EncryptWords, DecryptWords, EncryptWords
        /// with keys one, two, three in that order.
        /// </summary>
        internal static void Encrypt3DesBlock(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] words = new uint[2];
            int wordIndex, byteIndex;
            wordIndex = byteIndex = 0;
            for (; wordIndex < 2; wordIndex++)
            {
                words[wordIndex] = (uint)((block[byteIndex++] & 0xff) | ((block[byteIndex++] << 8) & 0xff00) | ((block[byteIndex++] << 16) & 0xff0000)) | (uint)((block[byteIndex++] << 24) & 0xff000000u);
            }
            DesAlgorithm.EncryptWords(words, firstKey);
            DesAlgorithm.DecryptWords(words, secondKey);
            DesAlgorithm.EncryptWords(words, thirdKey);
            wordIndex = byteIndex = 0;
            for (; wordIndex < 2; wordIndex++)
            {
                // Written back little-endian to match the load, so the block keeps its byte order.
                block[byteIndex++] = (byte)words[wordIndex];
                block[byteIndex++] = (byte)(words[wordIndex] >> 8);
                block[byteIndex++] = (byte)(words[wordIndex] >> 16);
                block[byteIndex++] = (byte)(words[wordIndex] >> 24);
            }
        }

        /// <summary>
        /// Mirror of Encrypt3DesBlock: the steps run in reverse (DecryptWords, EncryptWords, DecryptWords) with the keys reversed
        /// (three, two, one). Changing either order breaks the round trip with the encryptor.
        /// </summary>
        internal static void Decrypt3DesBlock(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] words = new uint[2];
            int wordIndex, byteIndex;
            wordIndex = byteIndex = 0;
            for (; wordIndex < 2; wordIndex++)
            {
                words[wordIndex] = (uint)((block[byteIndex++] & 0xff) | ((block[byteIndex++] << 8) & 0xff00) | ((block[byteIndex++] << 16) & 0xff0000)) | (uint)((block[byteIndex++] << 24) & 0xff000000u);
            }
            DesAlgorithm.DecryptWords(words, thirdKey);
            DesAlgorithm.EncryptWords(words, secondKey);
            DesAlgorithm.DecryptWords(words, firstKey);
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
