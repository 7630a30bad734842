/*
 * Runs the same 8-byte-block cipher through a feedback base class and picks the core routine per
 * block from the cipher mode. The constructor's key setup fills the round keys, key bytes and
 * round count that every block call reuses.
 */
using System;
using System.Security.Cryptography;

namespace App.Caching
{
    //------------------------------------------------------------------------
    // Decrypt Algorithm 
    //------------------------------------------------------------------------
    internal sealed class FeedbackBlockTransform : FeedbackCipherBase
    {
        private uint[] roundKeys = new uint[16];
        private Byte[] keyBytes = new byte[16];
        private int rounds = 16;

        internal FeedbackBlockTransform(Byte[] key, Byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize)
            : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // Same key setup as the direct transform; the returned round count is passed to every
            // block call.
            rounds = BlockCipherCore.v(key, roundKeys, keyBytes);
            cwg = true;
            cwh = true;
        }

        protected override void TransformFeedback()
        {
            // True for modes such as CBC and ECB, where each block itself goes through the cipher;
            // false only for CFB and OFB.
            bool flag = (O != CipherMode.CFB && O != CipherMode.OFB);

            if (flag)
            {
                BlockCipherCore.H(cwk, roundKeys, keyBytes, rounds);
            }
            else
            {
                // When CFB/OFB mode,encrypt is executed instead of decrypt.
                BlockCipherCore.i(cwk, roundKeys, keyBytes, rounds);
            }
        }
    }
}
