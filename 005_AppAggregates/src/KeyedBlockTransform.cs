/*
 * Runs each block through CipherCore.yH, using round keys that CipherCore.yC fills from the
 * constructor's key. The round count returned by yC is passed to every yH call.
 */
using System.Security.Cryptography;

namespace App.Aggregates
{
    internal sealed class KeyedBlockTransform : BlockCipherBase
    {
        private uint[] roundKeys = new uint[64];
        private int rounds = 10;

        internal KeyedBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 16, 16, mode, padding)
        {
            // Only the first array is kept as roundKeys; the second is a fresh array dropped after
            // this call.
            this.rounds = CipherCore.yC(key, roundKeys, new uint[64]);
            this.c = true;
            this.bts = true;
        }

        protected override void TransformBlock()
        {
            CipherCore.yH(this.t, roundKeys, this.rounds);
        }
    }
}
