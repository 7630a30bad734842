/*
 * Exposes a symmetric algorithm with a 128-bit key and a 64-bit block. Its transforms come from
 * CipherEncryptor2 and CipherDecryptor3, which receive the current mode, padding and a round count
 * of 64. The defaults are CBC mode with no padding.
 */
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
  internal class SymmetricCipher : CipherAlgorithmBase
  {
    /// <summary>
    /// Set to 64 by the constructor and passed as the last constructor argument of each transform,
    /// which uses it as the round count.
    /// </summary>
    private int rounds = 0;

    public SymmetricCipher()
    {
      // Only one key size and one block size are legal: 128 and 64 bits.
      this.LegalKeySizesValue = new KeySizes[1]{ new KeySizes(128, 128, 0) };
      this.LegalBlockSizesValue = new KeySizes[1]{ new KeySizes(64, 64, 0) };
      this.rounds = 64;
      this.BlockSizeValue = 64;
      this.FeedbackSizeValue = 64;
      this.KeySizeValue = 128;
      this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
      this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
    }

    public override void GenerateKey()
    {
      // KeySizeValue / 8 gives 128 / 8 = 16 random bytes.
      this.ApplyKeyBytes(CryptoHelper.CreateRandomBytes(this.KeySizeValue / 8));
    }

    public override void GenerateIV()
    {
      // The IV length comes from the feedback size: 64 / 8 = 8 bytes.
      this.ApplyIvBytes(CryptoHelper.CreateRandomBytes(this.FeedbackSizeValue / 8));
    }

    public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
    {
      // Mode and padding are read at this moment; changing them later does not affect a transform
      // that has already been created.
      return new CipherDecryptor3(rgbKey, rgbIV, this.ModeValue, this.PaddingValue, this.rounds);
    }

    public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
    {
      return new CipherEncryptor2(rgbKey, rgbIV, this.ModeValue, this.PaddingValue, this.rounds);
    }

    /// <summary>
    /// The indexer adds the key or replaces its existing value; Hashtable throws on a null key.
    /// </summary>
    internal static void SetTableEntry<T0, T1, T2>(T1 table, T0 key, T2 value, short seedA, char seedB) where T1 : Hashtable
    {
      table[key] = value;
    }

    static SymmetricCipher()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
