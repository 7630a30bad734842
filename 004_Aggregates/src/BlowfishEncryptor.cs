using System;
using System.Security.Cryptography;

namespace Aggregates
{
    // Block encryptor with 8-byte blocks.
    internal sealed class BlowfishEncryptor : BlockTransformBase
    {
        // Subkey array.
        private UInt32[] masking = new UInt32[18];
        // 4x256 S-box substitution tables.
        private UInt32[] s1 = new UInt32[256], s2 = new UInt32[256], s3 = new UInt32[256], s4 = new UInt32[256];

        // The constructor builds the subkey and S-box tables.
        internal BlowfishEncryptor(Byte[] rgbkey, Byte[] rgbiv, CipherMode mode, PaddingMode padding) 
            : base(rgbiv, 8, 8, mode, padding)
        {
            // The key schedule fills the 18 subkeys and the four 256-entry S-boxes in place, so
            // the arrays must already have those sizes before this call.
            BlowfishCore.CreateMask(rgbkey, masking, s1, s2, s3, s4);
            canTransformMultipleBlocks = true;
            // The tables depend only on the key, so one instance can be reused for further blocks.
            canReuseTransform = true;
        }

        // The method encrypts one input block passed in "currentBlock".
        protected override void EncryptBlock()
        {
            BlowfishCore.EncryptBlock(currentBlock, masking, s1, s2, s3, s4);
        }
    }

    // Block decryptor with 8-byte blocks.
    internal sealed class BlowfishDecryptor : FeedbackTransformBase
    {
        // Subkey array.
        private UInt32[] masking = new UInt32[18];
        // 4x256 S-box substitution tables.
        private UInt32[] s1 = new UInt32[256], s2 = new UInt32[256], s3 = new UInt32[256], s4 = new UInt32[256];

        // The constructor builds the subkey and S-box tables
        // identically to the encryption constructor.
        internal BlowfishDecryptor(Byte[] rgbkey, Byte[] rgbiv, CipherMode mode, PaddingMode padding) 
            : base(rgbiv, 8, 8, mode, padding)
        {
            // The tables must match the encryptor's exactly, since the same key gives the same
            // schedule on both sides.
            BlowfishCore.CreateMask(rgbkey, masking, s1, s2, s3, s4);
            canTransformMultipleBlocks = true;
            canReuseTransform = true;
        }

        // The method decrypts one input block passed in "currentBlock".
        // Feedback modes run the cipher forward.
        protected override void DecryptBlock()
        {
            // CFB and OFB only ever run the cipher forward to make a keystream that is XORed with
            // the data, so decryption here must call EncryptBlock; running DecryptBlock in these
            // modes would corrupt the output.
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
                BlowfishCore.EncryptBlock(currentBlock, masking, s1, s2, s3, s4);
            else
                BlowfishCore.DecryptBlock(currentBlock, masking, s1, s2, s3, s4);
        }
    }
}
