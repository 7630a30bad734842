/*
 * Two near-identical transforms each keep a sixteen-word state, a sixteen-word working copy, a
 * 64-byte buffer and a byte offset into that buffer. The constructor fills the state once from the
 * key, IV and counter through Wvt.q. Each override call then hands bvz and the arrays to Wvt.q and
 * advances the offset. The classes differ only in their base type and the method they override.
 */
namespace sm190w
{
    using System.Security.Cryptography;

    internal sealed class KeyStreamTransform : NZE
    {
        private uint[] state = new uint[0x10];
        private uint[] workingState = new uint[0x10];
        private byte[] keyStream = new byte[0x40];
        /// <summary>
        /// The modulo in the override keeps this in 0..63, so it always points inside keyStream.
        /// </summary>
        private int keyStreamPosition = 0;

        internal KeyStreamTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, long counter) : base(iv, 0x40, 0x40, mode, padding)
        {
            Wvt.q(this.state, key, iv, counter);
            bwd = true;
            bvv = true;
            bvw = true;
        }

        protected override void Bv()
        {
            Wvt.q(bvz, this.state, this.workingState, this.keyStream, keyStreamPosition);
            keyStreamPosition += bvz.Length;
            // This wraps the offset by 64: from 60, a bvz of length 10 gives 70, which is stored
            // as 6.
            keyStreamPosition %= 0x40;
        }
    }

    internal sealed class KeyStreamBlockTransform : NZB
    {
        private uint[] state = new uint[0x10];
        private uint[] workingState = new uint[0x10];
        private byte[] keyStream = new byte[0x40];
        private int keyStreamPosition = 0;

        internal KeyStreamBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, long counter) : base(iv, 0x40, 0x40, mode, padding)
        {
            Wvt.q(this.state, key, iv, counter);
            bwd = true;
            bvv = true;
            bvw = true;
        }

        protected override void Bs()
        {
            // This uses the same offset bookkeeping as KeyStreamTransform.Bv.
            Wvt.q(bvz, this.state, this.workingState, this.keyStream, keyStreamPosition);
            keyStreamPosition += bvz.Length;
            keyStreamPosition %= 0x40;
        }
    }
}
