/*
 * Builds the same key-derived state as the block transform: round keys, key bytes and a round
 * count from CipherCore2.k. On each ProcessFeedback it runs either CipherCore2.s or CipherCore2.J
 * on btj, depending on the cipher mode held in btk.
 */
using System.Security.Cryptography;

namespace Aggregates
{
    internal sealed class FeedbackCipherTransform: FeedbackTransformBase
    {
        private uint[] roundKeys = new uint[16];
        private byte[] keyBytes = new byte[16];
        private int rounds = 16;

        internal FeedbackCipherTransform(byte[] key, byte[] iv,
            System.Security.Cryptography.CipherMode mode,
            System.Security.Cryptography.PaddingMode padding):base(iv, 8, 8, mode, padding)
        {
            this.rounds = CipherCore2.k(key, roundKeys, this.keyBytes);
            btf = true;
            btg = true;
        }

        protected override void ProcessFeedback()
        {
            // CFB and OFB make flag false and take s, the same call the block transform uses.
            // Every other mode, CBC for example, takes J.
            bool flag = btk != System.Security.Cryptography.CipherMode.CFB && btk != System.Security.Cryptography.CipherMode.OFB;
            if (!flag)
            {
                CipherCore2.s(btj, roundKeys, this.keyBytes, this.rounds);
            }
            else
            {
                CipherCore2.J(btj, roundKeys, this.keyBytes, this.rounds);
            }
        }
    }
}
