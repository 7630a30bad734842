/*
 * Supplies Blowfish encryption to the base transform: the key is expanded once at construction,
 * and every later block call reuses those tables to encrypt the inherited block buffer in place.
 */
using System.Security.Cryptography;

namespace Aggregates {
    internal sealed class BlowfishEncryptor : CipherTransformBase {
        private uint[] pArray = new uint[18];

        private uint[] sBox0 = new uint[256];

        private uint[] sBox1 = new uint[256];

        private uint[] sBox2 = new uint[256];

        private uint[] sBox3 = new uint[256];

        internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            // Fills the P-array and all four S-boxes before any block is processed, since
            // EncryptBlock reads them on every call.
            BlowfishCore.ExpandKey(key, pArray, sBox0, sBox1, sBox2, sBox3);
            canReuseTransform = true;
            canTransformMultipleBlocks = true;
        }

        protected override void EncryptBlock() {
            BlowfishCore.Encrypt(block, pArray, sBox0, sBox1, sBox2, sBox3);
        }
    }
}
