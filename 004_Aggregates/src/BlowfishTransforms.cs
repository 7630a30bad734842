/*
 * Two transform classes share the same keyed setup: each constructor fills an 18-entry array and
 * four 256-entry tables from the key, and every block call passes those tables to KeyedBlockCore.
 * The encryptor always makes the same block call, while the decryptor picks its call by cipher
 * mode.
 */
namespace Aggregates
{
    internal sealed class BlockEncryptor : CipherTransformBase
    {
        /// <summary>
        /// Each instance keeps its own tables, which the constructor fills once and every later
        /// block call then reuses.
        /// </summary>
        private uint[] pArray = new uint[18];
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];
        /// <summary>
        /// The IV, mode, padding and feedback size go to the base unchanged, with both size
        /// arguments set to 8.
        /// </summary>
        internal BlockEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            KeyedBlockCore.H(key, this.pArray, this.sBox0, this.sBox1, this.sBox2, this.sBox3);
            this.cub = true;
            this.cuc = true;
        }
        protected override void TransformBlocks()
        {
            KeyedBlockCore.x(this.cug, this.pArray, this.sBox0, this.sBox1, this.sBox2, this.sBox3);
        }
    }
    internal sealed class BlockDecryptor : CipherDecryptBase
    {
        private uint[] pArray = new uint[18];
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];
        internal BlockDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            KeyedBlockCore.H(key, this.pArray, this.sBox0, this.sBox1, this.sBox2, this.sBox3);
            this.cub = true;
            this.cuc = true;
        }
        protected override void TransformBlocks()
        {
            // The flag is false only for CFB and OFB, which run the forward block function in both
            // directions, so that branch makes the same call as the encryptor.
            bool flag = this.I != System.Security.Cryptography.CipherMode.CFB && this.I != System.Security.Cryptography.CipherMode.OFB;
            if (!flag)
            {
                KeyedBlockCore.x(this.cug, this.pArray, this.sBox0, this.sBox1, this.sBox2, this.sBox3);
            }
            else
            {
                KeyedBlockCore.u(this.cug, this.pArray, this.sBox0, this.sBox1, this.sBox2, this.sBox3);
            }
        }
    }
}
