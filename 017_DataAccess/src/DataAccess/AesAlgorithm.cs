/*
 * Defines a SymmetricAlgorithm with 128-bit blocks whose key, IV and mode handling comes from
 * CipherAlgorithmBase. The constructor fixes the legal sizes and defaults. GenerateKey and
 * GenerateIV draw random bytes sized from those defaults and store them through the base class.
 * CreateEncryptor and CreateDecryptor pass the key, IV, ModeValue and PaddingValue to two separate
 * transform types.
 */
namespace DataAccess
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    internal class AesAlgorithm : CipherAlgorithmBase
    {
        static AesAlgorithm()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public AesAlgorithm()
        {
            // Keys may be 128, 192 or 256 bits (minimum 128, maximum 256, step 64), while blocks
            // are fixed at 128 bits with no step.
            KeySizes[] sizesArray2 = new KeySizes[] { new KeySizes(0x80, 0x100, 0x40) };
            this.LegalKeySizesValue = sizesArray2;
            sizesArray2 = new KeySizes[] { new KeySizes(0x80, 0x80, 0) };
            this.LegalBlockSizesValue = sizesArray2;
            this.BlockSizeValue = 0x80;
            this.FeedbackSizeValue = 0x80;
            this.KeySizeValue = 0x100;
            this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
            this.PaddingValue = PaddingMode.None;
        }

        public override void GenerateIV()
        {
            // With the default feedback size of 128 bits, this requests 16 random bytes; a changed
            // FeedbackSizeValue changes the IV length with it.
            this.ApplyIvBytes(CryptoHelper.CreateRandomBytes(this.FeedbackSizeValue / 8));
        }

        public override void GenerateKey()
        {
            // With the default key size of 256 bits, this requests 32 random bytes; setting a
            // smaller legal key size first yields 16 or 24 bytes.
            this.ApplyKeyBytes(CryptoHelper.CreateRandomBytes(this.KeySizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            IDisposable transform2 = new AesTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
            return (ICryptoTransform) transform2;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            IDisposable transform2 = new RoundKeyTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
            return transform2 as ICryptoTransform;
        }

        internal sealed class CipherState
        {
            internal bool Initialized;
            internal byte[] Buffer;
            internal int Offset;
            internal int Length;
            internal ByteBuffer7 Cipher;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ExpandedKey
        {
            internal uint[] RoundKeys;
            internal int Rounds;
            internal uint Checksum;
            internal bool IsExpanded;
        }
    }
}
