/*
 * Exposes a symmetric algorithm. The constructor fixes the legal sizes and defaults, GenerateKey
 * and GenerateIV fill the key and IV with random bytes, and CreateEncryptor and CreateDecryptor
 * pass the current mode, padding, block size in bytes and feedback size to AesEncryptor or
 * AesDecryptor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
  internal partial class AesManagedCipher : SymmetricCipherBase
  {
    public AesManagedCipher()
    {
      // Key and block sizes run from 128 to 256 bits in steps of 64, so 128, 192 and 256 are
      // legal.
      this.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
      this.LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
      base.BlockSizeValue = 128;
      base.FeedbackSizeValue = 128;
      base.KeySizeValue = 256;
      base.ModeValue = CipherMode.CBC;
      base.PaddingValue = PaddingMode.None;
    }

    /// <summary>
    /// The key size is in bits, so the default of 256 gives 32 random bytes.
    /// </summary>
    public override void GenerateKey() => this.SetKeyBytes(CryptoHelpers.CreateRandomBytes(checked (this.KeySizeValue / 8)));

    public override void GenerateIV() => this.SetIVBytes(CryptoHelpers.CreateRandomBytes(checked (this.BlockSizeValue / 8)));

    public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
    {
      // BlockSizeValue is divided by 8, so the default 128 becomes a 16-byte block, while
      // FeedbackSizeValue is passed on in bits unchanged.
      return (ICryptoTransform) new AesDecryptor(key, iv, this.ModeValue, this.PaddingValue, this.BlockSizeValue / 8, this.FeedbackSizeValue);
    }

    public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
    {
      return (ICryptoTransform) new AesEncryptor(key, iv, this.ModeValue, this.PaddingValue, this.BlockSizeValue / 8, this.FeedbackSizeValue);
    }

    static AesManagedCipher()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    internal static long SeekPosition<TStream>(
      TStream stream,
      long off,
      SeekOrigin loc,
      short see,
      short kee)
      where TStream : Stream
    {
      long result;
      // The stream is sought only when kee XOR see equals 16, for example see 17 and kee 1, and
      // the new position is returned. Any other pair returns 13 without moving the stream.
      switch ((kee ^ see) - 16)
      {
        case 0:
          result = stream.Seek(off, loc);
          break;
        default:
          result = 13L;
          break;
      }
      return result;
    }
  }
}
