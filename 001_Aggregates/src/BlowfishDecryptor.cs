/*
 * Blowfish decryption step for the base class's block pipeline: the constructor hands the key and
 * this instance's own subkey and table arrays to BlowfishCore.o, and ProcessBlocks picks the core
 * routine applied to buffer zt by cipher mode.
 */
using System.Security.Cryptography;

namespace Aggregates
{
    sealed class BlowfishDecryptor : SymmetricDecryptorBase
    {
        private uint[] subkeys = new uint[18], sBox0 = new uint[256], sBox1 = new uint[256], sBox2 = new uint[256], sBox3 = new uint[256];

        internal BlowfishDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            BlowfishCore.o(key, subkeys, sBox0, sBox1, sBox2, sBox3);
            g = true;
            zp = true;
        }

        protected override void ProcessBlocks()
        {
            // CFB and OFB use the block cipher only in its forward direction, even to decrypt, so
            // they share BlowfishEncryptor's routine e; other modes use S.
            if (zv != CipherMode.CFB && zv != CipherMode.OFB)
            {
                BlowfishCore.S(zt, subkeys, sBox0, sBox1, sBox2, sBox3);
            }
            else
            {
                BlowfishCore.e(zt, subkeys, sBox0, sBox1, sBox2, sBox3);
            }
        }
    }
}
