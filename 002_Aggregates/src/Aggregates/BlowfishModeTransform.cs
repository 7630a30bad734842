/*
 * Supplies Blowfish block processing to a mode-aware base transform: the key is expanded once into
 * the P-array and S-boxes at construction, and each block call picks the cipher direction from the
 * configured mode.
 */
using System.Security.Cryptography;

namespace Aggregates {
    internal sealed class BlowfishModeTransform : CipherModeTransformBase {
        private uint[] pArray = new uint[18];

        private uint[] sBox0 = new uint[256];

        private uint[] sBox1 = new uint[256];

        private uint[] sBox2 = new uint[256];

        private uint[] sBox3 = new uint[256];

        internal BlowfishModeTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            BlowfishCore.ExpandKey(key, this.pArray, this.sBox0, sBox1, this.sBox2, sBox3);
            canReuseTransform = true;
            canTransformMultipleBlocks = true;
        }

        protected override void ProcessModeBlock() {
            // CFB and OFB run the block cipher forward when encrypting or decrypting data, so only
            // other modes call Decrypt; mode OFB gives decrypt false and takes Encrypt.
            bool decrypt = mode != CipherMode.CFB && !(mode == CipherMode.OFB);
            if (!decrypt) {
                BlowfishCore.Encrypt(block, this.pArray, this.sBox0, sBox1, this.sBox2, sBox3);
            } else {
                BlowfishCore.Decrypt(block, this.pArray, this.sBox0, sBox1, this.sBox2, sBox3);
            }
        }
    }
}
