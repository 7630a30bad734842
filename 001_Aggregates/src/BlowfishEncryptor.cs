/*
 * Blowfish encryption step for the base class's block pipeline: the constructor hands the key and
 * this instance's own arrays to BlowfishCore.o, and EncryptBlocks runs BlowfishCore.e on buffer
 * zt.
 */
using System.Security.Cryptography;

namespace Aggregates
{
    sealed class BlowfishEncryptor : SymmetricBlockBase
    {
        /// <summary>
        /// Sized to Blowfish's 18 subkeys and four 256-entry S-boxes.
        /// </summary>
        private uint[] subkeys = new uint[18], sBox0 = new uint[256], sBox1 = new uint[256], sBox2 = new uint[256], sBox3 = new uint[256];

        internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            BlowfishCore.o(key, subkeys, sBox0, sBox1, sBox2, sBox3);
            g = true;
            zp = true;
        }

        protected override void EncryptBlocks()
        {
            BlowfishCore.e(zt, subkeys, sBox0, sBox1, sBox2, sBox3);
        }
    }
}
