/*
 * Picks a CipherCore routine by chaining mode. For CFB and OFB, each block goes through yH with
 * keys from yC's first array argument; for every other mode, it goes through yW with keys from
 * yC's second array argument. The constructor and the per-block code make the same test, so they
 * agree only while btv keeps its constructor-time value.
 */
using System.Security.Cryptography;

namespace App.Aggregates
{
    internal sealed class ModalBlockTransform : ChainedBlockCipherBase
    {
        private uint[] roundKeys = new uint[64];
        private int rounds = 10;

        internal ModalBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 16, 16, mode, padding)
        {

            // With CBC this is true, so roundKeys is filled through yC's second argument.
            bool usesInverseCipher = this.btv != CipherMode.CFB && this.btv != CipherMode.OFB;

            if (!usesInverseCipher)
            {
                this.rounds = CipherCore.yC(key, roundKeys, new uint[64]);
            }
            else
            {
                this.rounds = CipherCore.yC(key, new uint[64], roundKeys);
            }

            this.c = true;
            this.bts = true;
        }

        protected override void TransformChainedBlock()
        {
            bool usesInverseCipher = this.btv != CipherMode.CFB && this.btv != CipherMode.OFB;

            if (!usesInverseCipher)
            {
                CipherCore.yH(this.t, roundKeys, this.rounds);
            }
            else
            {
                CipherCore.yW(this.t, roundKeys, this.rounds);
            }
        }

    }
}
