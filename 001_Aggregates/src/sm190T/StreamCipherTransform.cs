/*
 * Two near-identical transforms each keep a sixteen-word state, a sixteen-word scratch array and a
 * 64-byte block, seeded once from key, IV and counter via ebO.h. Each processing call hands the
 * base buffer ddc, those arrays and the current offset to ebO.N, then advances the offset by the
 * buffer's length, wrapping at 64.
 */
using System;
using System.Resources;
using System.Security.Cryptography;

namespace sm190T
{
    internal sealed class StreamCipherTransform : erz
    {
        private UInt32[] state = new UInt32[16];
        private UInt32[] workingState = new UInt32[16];
        byte[] keyStreamBlock = new byte[64];
        /// <summary>
        /// Offset into the 64-byte block; it stays within 0 to 63 because every update reduces it
        /// modulo 64.
        /// </summary>
        int blockPosition = 0;
        internal StreamCipherTransform(byte[] key, byte[] iv,
            CipherMode mode, PaddingMode padding, long counter) : base(iv, 64, 64, mode, padding)
        {
            ebO.h(this.state, key, iv, counter);
            base.ddg = true;
            base.dcz = true;
            base.dda = true;
        }

        protected override void pj()
        {
            ebO.N(this.ddc, this.state, this.workingState, this.keyStreamBlock, this.blockPosition);
            this.blockPosition += this.ddc.Length;
            // Example: offset 60 plus a 10-byte buffer gives 70, which wraps to 6.
            this.blockPosition %= 64;
        }
    }

    internal sealed class StreamCipherBlockTransform : ebn {
        private UInt32[] state = new UInt32[16];
        private UInt32[] workingState = new UInt32[16];
        byte[] keyStreamBlock = new byte[64];
        int blockPosition = 0;
        internal StreamCipherBlockTransform(byte[] key, byte[] iv,
            CipherMode mode, PaddingMode padding, long counter) : base(iv, 64, 64, mode, padding)
        {
            ebO.h(this.state, key, iv, counter);
            base.ddg = true;
            base.dcz = true;
            base.dda = true;
        }

        protected override void pz() {
            ebO.N(this.ddc, this.state, this.workingState, this.keyStreamBlock, this.blockPosition);
            this.blockPosition += this.ddc.Length;
            this.blockPosition %= 64;
        }
    }
}
