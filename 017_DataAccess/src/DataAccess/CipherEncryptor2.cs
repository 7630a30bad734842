/*
 * Supplies the per-block step for encryption, mirroring CipherDecryptor3 but deriving from
 * CipherModeTransform. It also holds a small helper that assigns a value to a DbParameter.
 */
using System.Data.Common;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class CipherEncryptor2 : CipherModeTransform
  {
    private uint[] expandedKey = new uint[4];
    private int rounds = 32;

    internal CipherEncryptor2(byte[] inputKey, byte[] initVector, CipherMode mode, PaddingMode padding, int feedback)
      : base(initVector, 8, 8, mode, padding)
    {
      XteaCore.ExpandKey(inputKey, this.expandedKey);
      // This replaces the initializer's 32, so the caller decides the round count, for example 64
      // from SymmetricCipher.
      this.rounds = feedback;
      this.IsReusable = true;
      this.AllowsMultipleBlocks = true;
    }

    protected override void ProcessBlock()
    {
      // Every mode uses the forward routine, including CFB and OFB.
      XteaCore.EncipherBlock(this.ChainBlock, this.expandedKey, this.rounds);
    }

    static CipherEncryptor2()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// Writes value into parameter.Value, boxing it when T1 is a value type; seedA and seedB do not
    /// affect the result.
    /// </summary>
    internal static void SetParameterValue<T0, T1>(T0 parameter, T1 value, int seedA, short seedB) where T0 : DbParameter
    {
      parameter.Value = value;
    }
  }
}
