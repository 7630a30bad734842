/*
 * Encrypts Rijndael/AES blocks. The constructor expands the key once into a 120-word schedule held
 * in the struct field and keeps only the encryption-side output. EncryptBlock then applies that
 * schedule, with the returned round count, to the current input buffer.
 */
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class AesEncryptor : BlockCipherTransform
  {
    private int blockSize;
    private int rounds;
    private BoundedIntStack.Digest keySchedule;

    internal AesEncryptor(
      byte[] roundKeys,
      byte[] IvBytes,
      CipherMode mode,
      PaddingMode padding,
      int blockSizeBytes,
      int feedBackSize)
      : base(IvBytes, blockSizeBytes, blockSizeBytes, mode, padding, feedBackSize)
    {
      // Values must be allocated before ExpandKey writes into it.
      this.keySchedule.Values = new uint[120];
      this.blockSize = blockSizeBytes;
      this.rounds = CipherKeyHelper.ExpandKey(roundKeys, blockSizeBytes, this.keySchedule.Values, new uint[120]);
      this.ReuseEnabled = true;
      this.MultiBlockEnabled = true;
    }

    protected override void EncryptBlock()
    {
      CipherKeyHelper.EncryptBlock(this.InputBuffer, this.keySchedule.Values, this.rounds, this.blockSize);
    }

    static AesEncryptor()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
