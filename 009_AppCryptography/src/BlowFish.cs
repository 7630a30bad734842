/*
 * Two block transforms build the same key schedule: each constructor expands the key into an
 * 18-entry P array and four 256-entry S-boxes, then marks itself as reusable and able to take
 * several blocks per call. The overridden hook passes blockBuffer to the shared block routines.
 * EcbTransform always encrypts, while ModeAwareTransform picks the direction from the cipher mode.
 */
namespace App.Cryptography {
    internal sealed class EcbTransform : BlockTransform2 {
        // P-boxes
        private uint[] pBox = new uint[18];

        // S-boxes
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];

        // Blocksize is 64 bits
        internal EcbTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize)
            : base(iv, 8, 8, mode, padding, feedbackSize) {
            // Initialize the P and S boxes
            BlockCipherCore2.ExpandKey(key, pBox, sBox0, sBox1, sBox2, sBox3);
            canTransformMultipleBlocks = true;
            canReuseTransform = true;
        }

        protected override void ProcessBlocks() {
            // Runs the encrypt routine whatever mode was passed to the constructor.
            BlockCipherCore2.EncryptBlocks(blockBuffer, pBox, sBox0, sBox1, sBox2, sBox3);
        }

    }

    internal sealed class ModeAwareTransform : FeedbackTransformBase {
        // P-boxes
        private uint[] pBox = new uint[18];

        // S-boxes
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];

        // Blocksize is 64 bits
        internal ModeAwareTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize)
            : base(iv, 8, 8, mode, padding, feedbackSize) {
            // Initialize the P and S boxes
            BlockCipherCore2.ExpandKey(key, pBox, sBox0, sBox1, sBox2, sBox3);
            canTransformMultipleBlocks = true;
            canReuseTransform = true;
        }

        protected override void ProcessFeedbackBlocks() {
            // CFB and OFB only ever run the block cipher forward to build their keystream, so they
            // encrypt even when the data is being decrypted; every other mode, such as CBC, runs
            // the decrypt routine here.
            bool isBlockMode = cipherMode != System.Security.Cryptography.CipherMode.CFB && cipherMode != System.Security.Cryptography.CipherMode.OFB;
            if ( !isBlockMode )
                BlockCipherCore2.EncryptBlocks(blockBuffer, pBox, sBox0, sBox1, sBox2, sBox3);
            else
                BlockCipherCore2.DecryptBlocks(blockBuffer, pBox, sBox0, sBox1, sBox2, sBox3);
        }

    }

}
