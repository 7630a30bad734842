/*
 * Builds a block transform whose constructor fills the round-key and key-byte arrays through
 * CipherCore2.k and keeps the round count it returns. Each ProcessBlocks call then hands btj and
 * that stored state to CipherCore2.s.
 */
using System.Security.Cryptography;

namespace Aggregates
{
    internal sealed class BlockCipherTransform: BlockTransformBase
    {
        private uint[] roundKeys = new uint[16];
        private byte[] keyBytes = new byte[16];
        private int rounds = 16;
        
        internal BlockCipherTransform(byte[] key, byte[] iv, 
            System.Security.Cryptography.CipherMode mode,
            System.Security.Cryptography.PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            // The field's starting value of 16 is replaced by whatever k returns for this key.
            this.rounds = CipherCore2.k(key, roundKeys, keyBytes);
            btf = true;
            btg = true;
        }

        protected override void ProcessBlocks()
        {
            CipherCore2.s(btj, roundKeys, keyBytes, this.rounds);
        }
    }
}
