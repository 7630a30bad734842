/*
 * CAST-128 encryption and decryption transforms for the block base classes. Each constructor
 * expands the key through Cast128.SetupKey into the masking and rotation arrays and keeps the
 * returned round count; the per-block override then runs the cipher on blockBuffer with those
 * keys.
 */
using System.Security.Cryptography;

namespace MakeshopOBRELIN.Security
{
    internal sealed class Cast128Encryptor : BlockEncryptorBase
    {
        uint[] maskingKeys = new uint[16];
        byte[] rotationKeys = new byte[16];
        int rounds = 16;
        internal Cast128Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // SetupKey fills both arrays, so they must already be allocated at their declared size
            // before this call.
            rounds = Cast128.SetupKey(key, maskingKeys, rotationKeys);
            canReuseTransform = true;
            canTransformMultipleBlocks = true;
        }
        #region

        protected override void EncryptBlock()
        {
            Cast128.Encrypt(blockBuffer, maskingKeys, rotationKeys, rounds);
        }
        #endregion
    }
    internal sealed class Cast128Decryptor : BlockDecryptorBase
    {
        uint[] maskingKeys = new uint[16];
        byte[] rotationKeys = new byte[16];
        int rounds = 16;
        internal Cast128Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            rounds = Cast128.SetupKey(key, maskingKeys, rotationKeys);
            canReuseTransform = true;
            canTransformMultipleBlocks = true;
        }
        #region

        protected override void DecryptBlock()
        {
            // CFB and OFB use only the forward cipher even when decrypting, because they encrypt a
            // feedback register and XOR its output with the data.
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                Cast128.Encrypt(blockBuffer, maskingKeys, rotationKeys, rounds);
            }
            else
            {
                Cast128.Decrypt(blockBuffer, maskingKeys, rotationKeys, rounds);
            }
        }
        #endregion
    }
}
