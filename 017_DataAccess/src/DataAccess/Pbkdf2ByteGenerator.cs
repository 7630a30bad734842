/*
 * Stretches a seed to any byte length by hashing it with a big-endian block counter and joining
 * the digests. GetBytes passes CryptoHelper.CreateHashAlgorithm whatever string the constructor or
 * a later AssignPassword call left, so AssignPassword must run first for its value to take effect.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
  internal sealed class Pbkdf2ByteGenerator : KeyGeneratorBase {
    public Pbkdf2ByteGenerator() {
      Ⴓ = ReturnValueCommand.DecodeTableEntry(1079448486, 30, 5, 13L);
    }

    public void AssignPassword(string a) {
      if (a == null)
        throw new ArgumentNullException(MelmeTro.core.ConnectionOption.DecodeString(5, 1116022934, 2));
      Ⴓ = a;
    }

    public override byte[] GetBytes(byte[] a, int length) {
      if (a == null)
        throw new ArgumentNullException(nsoftware.IPWorks.ECertMgr.Ⴍ(length, 3, 675226361));
      if (length < 0)
        throw new Exception(StringResolver.DecodeString(8L, null, 994137221, 4));
      byte[] output = new byte[length], counter = new byte[4];
      HashAlgorithm hash = (HashAlgorithm)CryptoHelper.CreateHashAlgorithm(Ⴓ);
      int hashLength = CryptoHelper.GetHashSize(hash) / 8, index = 0, offset = 0;
      // Each pass hashes a and then the counter. For example, index 1 gives the counter bytes 00
      // 00 00 01. With a length of 0 the loop never runs and an empty array is returned.
      for (; offset < length;) {
        counter[0] = (byte)(index >> 24);
        counter[1] = (byte)(index >> 16);
        counter[2] = (byte)(index >> 8);
        counter[3] = (byte)index;
        byte[] scratch = new byte[a.Length];
        PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, a, 0, a.Length, scratch, 0, 'v', 72);
        execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, counter, 0, 4, 194, 221);
        byte[] digest = (byte[])CryptoHelper.ComputeHash(hash);
        // Only the last block is cut short. With 20-byte digests and a length of 50, offsets 0 and
        // 20 each take 20 bytes and offset 40 takes 10.
        if (hashLength > length - offset)
          TimeHelper.CopyBlock(digest, 0, output, offset, length - offset);
        else
          TimeHelper.CopyBlock(digest, 0, output, offset, hashLength);
        MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(hash, 439, 'Ƴ');
        index++;
        offset += hashLength;
      }
      return output;
    }

    static Pbkdf2ByteGenerator() {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
