/*
 * Runs an 8-byte-block cipher through the base class. The constructor passes IV, mode, padding and
 * feedback size to the base, then builds key material that each block call hands, with the base
 * field cwk, to the core routine.
 */
using System;

namespace App.Caching
{
    //------------------------------------------------------------------------
    // Encrypt Algorithm 
    //------------------------------------------------------------------------
    internal sealed class DirectBlockTransform : BlockCipherBase
    {
        private uint[] roundKeys = new uint[16];
        private Byte[] keyBytes = new Byte[16];
        private int rounds = 16;

        internal DirectBlockTransform(Byte[] key, Byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize)
            : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // The setup call fills both arrays in place and returns the round count, which
            // replaces the default of 16.
            rounds = BlockCipherCore.v(key, roundKeys, keyBytes);
            cwg = true;
            cwh = true;
        }

        protected override void DecryptBlock()
        {
            BlockCipherCore.i(cwk, roundKeys, keyBytes, rounds);
        }
    }
}
