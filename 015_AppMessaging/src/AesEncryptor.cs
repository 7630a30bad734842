namespace App.Messaging
{
    internal sealed class AesEncryptor : DecryptModeBase
    {
        private uint[] roundKeys = new uint[120];
        private int blockBytes = AesKeySchedule.BlockBytes;
        private int rounds = 10;

        /// <summary>
        /// EncryptModeBase pairing aside, this type chooses its key schedule by mode.
        /// </summary>
        internal AesEncryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int blockLength, int feedbackSize)
            : base(iv, blockLength, blockLength, mode, padding, feedbackSize)
        {
            blockBytes = blockLength;
            // In modes r and w, the first output array of ExpandKey is kept, as in AesDecryptor, and
            // later used with EncryptBlock. All other modes keep the second output array and use
            // DecryptBlock.
            if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w)
            {
                rounds = AesKeySchedule.ExpandKey(key, blockLength, roundKeys, new uint[120]);
            }
            else
            {
                rounds = AesKeySchedule.ExpandKey(key, blockLength, new uint[120], roundKeys);
            }

            reusable = true;
            multiBlock = true;
        }

        protected override void DecryptBlock()
        {
            if (cipherMode == CipherMode2.r || cipherMode == CipherMode2.w)
            {
                AesKeySchedule.EncryptBlock(workBlock, roundKeys, rounds, blockBytes);
                return;
            }

            AesKeySchedule.DecryptBlock(workBlock, roundKeys, rounds, blockBytes);
        }
    }
}
