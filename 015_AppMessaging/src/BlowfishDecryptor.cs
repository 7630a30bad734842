/*
 * Decrypts 8-byte blocks with Blowfish. The P-array and four S-boxes are filled from the key once,
 * at construction. The base class passes each work block to ProcessBlockCipher.
 */
using App.Messaging;

namespace App.Messaging
{
    internal sealed class BlowfishDecryptor : BlockTransformBase
    {
        internal BlowfishDecryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding) : base(iv, 8, 8, mode, padding)
        {
            BlowfishAlgorithm2.ExpandKey(key, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        protected override void ProcessBlockCipher()
        {
            // In these two modes the block is run through the forward Blowfish function even when
            // decrypting; every other mode uses the inverse.
            if (this.Mode == ReportKind.Errors || this.Mode == ReportKind.Totals)
            {
                BlowfishAlgorithm2.EncryptBlock(this.WorkBlock, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
                return;
            }
            BlowfishAlgorithm2.DecryptBlock(this.WorkBlock, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
        }

        /// <summary>
        /// Eighteen subkeys and four 256-entry S-boxes are the sizes ExpandKey fills.
        /// </summary>
        private uint[] pArray = new uint[18];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];
        private uint[] sBox4 = new uint[256];
    }
}
