/*
 * Supplies the per-block step for decryption using XteaCore. The constructor expands the key into
 * a four-word schedule and takes the round count from its last argument. ProcessBlock then
 * transforms the chain block that the base class manages.
 */
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class CipherDecryptor3 : BlockModeTransform
  {
    private uint[] expandedKey = new uint[4];
    private int rounds = 32;

    internal CipherDecryptor3(byte[] inputKey, byte[] initVector, CipherMode mode, PaddingMode padding, int feedback)
      : base(initVector, 8, 8, mode, padding)
    {
      XteaCore.ExpandKey(inputKey, this.expandedKey);
      // The field initializer of 32 is always replaced here, so the round count comes from the
      // caller; SymmetricCipher passes 64.
      this.rounds = feedback;
      this.IsReusable = true;
      this.AllowsMultipleBlocks = true;
    }

    protected override void ProcessBlock()
    {
      // CFB and OFB build their keystream by enciphering the chain block in both directions, so
      // decryption uses the forward routine there; every other mode runs the inverse routine.
      bool flag = this.Mode == CipherMode.CFB || this.Mode == CipherMode.OFB;
      if (flag)
        XteaCore.EncipherBlock(this.ChainBlock, this.expandedKey, this.rounds);
      else
        XteaCore.DecipherBlock(this.ChainBlock, this.expandedKey, this.rounds);
    }

    /// <summary>
    /// Runs once per type, before its first use.
    /// </summary>
    static CipherDecryptor3()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
