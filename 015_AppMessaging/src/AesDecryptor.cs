namespace App.Messaging
{
    internal sealed class AesDecryptor : EncryptModeBase
    {
        /// <summary>
        /// 120 words are reserved for round keys, enough for the largest key and block size.
        /// </summary>
        private uint[] roundKeys = new uint[120];
        private int blockBytes = AesKeySchedule.BlockBytes;
        private int rounds = 10;

        internal AesDecryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int blockLength, int feedbackSize)
            : base(iv, blockLength, blockLength, mode, padding, feedbackSize)
        {
            blockBytes = blockLength;
            // ExpandKey returns the round count and fills the first array. The second array is a scratch
            // buffer that is thrown away.
            rounds = AesKeySchedule.ExpandKey(key, blockLength, roundKeys, new uint[120]);
            reusable = true;
            multiBlock = true;
        }

        protected override void EncryptBlock()
        {
            AesKeySchedule.EncryptBlock(workBlock, roundKeys, rounds, blockBytes);
        }
    }
}
