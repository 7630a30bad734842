/*
 * Decrypts Rijndael/AES blocks over a mode-aware transform base. The constructor expands the key
 * once into a 120-word schedule, and each block call runs the cipher core with that schedule and
 * the round count the expansion returned. CFB and OFB use the forward cipher in both directions,
 * so for those modes both the kept schedule and the block routine switch to the encryption side.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed partial class AesDecryptor : ModeTransformBase
  {
    private uint[] keySchedule;
    private int rounds;
    private NetworkUtilities.ParseState blockSize;

    internal AesDecryptor(
      byte[] roundKeys,
      byte[] IvBytes,
      CipherMode mode,
      PaddingMode padding,
      int blockSizeBytes,
      int feedBackSize)
      : base(IvBytes, blockSizeBytes, blockSizeBytes, mode, padding, feedBackSize)
    {
      this.keySchedule = new uint[120];
      this.blockSize.Value = blockSizeBytes;
      // For CFB/OFB this keeps the third output of ExpandKey, and otherwise the fourth; the output
      // not kept goes into a throwaway array.
      if (this.Mode == CipherMode.CFB || this.Mode == CipherMode.OFB)
        this.rounds = CipherKeyHelper.ExpandKey(roundKeys, blockSizeBytes, this.keySchedule, new uint[120]);
      else
        this.rounds = CipherKeyHelper.ExpandKey(roundKeys, blockSizeBytes, new uint[120], this.keySchedule);
      this.ReuseEnabled = true;
      this.MultiBlockEnabled = true;
    }

    protected override void ProcessBlock()
    {
      // This must test the same modes as the constructor, or the block routine would run with the
      // schedule for the other direction.
      if (this.Mode == CipherMode.CFB || this.Mode == CipherMode.OFB)
        CipherKeyHelper.EncryptBlock(this.InputBuffer, this.keySchedule, this.rounds, this.blockSize.Value);
      else
        CipherKeyHelper.DecryptBlock(this.InputBuffer, this.keySchedule, this.rounds, this.blockSize.Value);
    }

    static AesDecryptor()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    internal static void ApplyFileAttributes<TInfo>(
      TInfo stream,
      FileAttributes attribs,
      int kee,
      short see)
      where TInfo : FileSystemInfo
    {
      // The attributes are assigned only when see XOR kee equals 40; any other pair leaves the
      // object untouched.
      if ((see ^ kee) - 40 == 0)
        stream.Attributes = attribs;
    }

    internal sealed class DecryptorState
    {
      internal int Ready;
      internal int Count;
      internal ByteBuffer6 Seed;
      internal ByteWriter Blocks;
      internal int Result;
      internal int OutputLength;
      internal Rc4RandomGenerator Rc4Generator;
      internal RNGCryptoServiceProvider RandomProvider;

      internal DecryptorState()
      {
      }
    }
  }
}
