/*
 * Derives key bytes from a password string and a salt by hashing a 64-byte diversifier followed by
 * salt and password material that has been expanded to multiples of 64 bytes. The three public
 * DeriveBlockFill methods differ only in the byte (1, 2 or 3) that fills the diversifier, so the
 * same password and salt give three different outputs. The Set methods only store values and
 * DeriveKey reads them on every call, so they must be set before deriving.
 */
using System.Security.Cryptography;

namespace DataAccess {
  internal sealed class Pbkdf2KeyDeriver {
    private string hashAlgorithmName;
    private ResultSet.Attachment parameters;

    public void SetPassword(string a) {
      hashAlgorithmName = a;
    }

    public void SetParameterPassword(string a) {
      parameters.Name = a;
    }

    public void SetParameterSalt(byte[] a) {
      parameters.Data = a;
    }

    public byte[] DeriveBlockFill1(int a, int b) {
      byte[] diversifier = new byte[64];
      for (int i = 0; i < 64; i++) {
        diversifier[i] = 1;
      }
      return DeriveKey(a, diversifier, b);
    }

    public byte[] DeriveBlockFill2(int a, int b) {
      byte[] diversifier = new byte[64];
      for (int i = 0; i < 64; i++) {
        diversifier[i] = 2;
      }
      return DeriveKey(a, diversifier, b);
    }

    public byte[] DeriveBlockFill3(int a, int b) {
      byte[] diversifier = new byte[64];
      for (int i = 0; i < 64; i++) {
        diversifier[i] = 3;
      }
      return DeriveKey(a, diversifier, b);
    }

    private byte[] DeriveKey(int iterations, byte[] diversifier, int keyLength) {
      HashAlgorithm hash = (HashAlgorithm)ResultListBase.CreateHasher<string>(hashAlgorithmName, 372, 'Ĩ');
      int hashLength = MelmeTro.Formatters.lfind.GetHashSize<HashAlgorithm>(hash, '\u0084', '\u0084') / 8;

      byte[] saltBlock = null;
      if (parameters.Data != null && parameters.Data.Length != 0) {
        // The salt is repeated cyclically to fill a multiple of 64 bytes, sized from
        // CacheExpiryScheduler.RoundValue of length/64. For example, an 8-byte salt gives byte i =
        // Data[i % 8]. A null or empty salt contributes nothing.
        saltBlock = new byte[64 * (int)CacheExpiryScheduler.RoundValue(parameters.Data.Length / 64d, 141, 'Õ')];
        for (int i = 0; i < saltBlock.Length; i++) {
          saltBlock[i] = parameters.Data[i % parameters.Data.Length];
        }
      } else {
        saltBlock = DeferredResult.EmptyBytes;
      }

      byte[] passwordBlock = null;
      byte[] passwordBytes = GetPasswordBytes();
      if (passwordBytes != null && passwordBytes.Length != 0) {
        passwordBlock = new byte[64 * (int)CacheExpiryScheduler.RoundValue(passwordBytes.Length / 64d, 70, '\u001E')];
        for (int i = 0; i < passwordBlock.Length; i++) {
          passwordBlock[i] = passwordBytes[i % passwordBytes.Length];
        }
      } else {
        passwordBlock = DeferredResult.EmptyBytes;
      }

      ByteBuffer2 buffer = new ByteBuffer2();
      buffer.SetBytes(saltBlock);
      buffer.SetBytes(passwordBlock);
      byte[] input = (byte[])buffer.ToArray();
      // One digest is produced per block. The result is trimmed to keyLength at the end, so any
      // extra bytes from rounding are dropped.
      int blockCount = (int)CacheExpiryScheduler.RoundValue((double)keyLength / (double)hashLength, 303, 'ŷ');

      byte[] result = DeferredResult.EmptyBytes;
      for (int i = 0; i < blockCount; i++) {
        MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(hash, 529, 'ȕ');
        PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, diversifier, 0, diversifier.Length, diversifier, 0, '²', 140);
        execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, input, 0, input.Length, 496, 495);
        byte[] digest = (byte[])CryptoHelper.ComputeHash(hash);
        // With iterations of 1 or less, the digest is hashed only once.
        for (int j = 1; j < iterations; j++) {
          MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(hash, 805, '̡');
          digest = (byte[])MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hash, digest, 231, 183);
        }

        byte[] digestBlock = new byte[64];
        for (int j = 0; j < digestBlock.Length; j++) {
          digestBlock[j] = digest[j % digest.Length];
        }

        // Each 64-byte chunk of input becomes chunk + digestBlock + 1 as a big-endian number, so
        // the next block hashes different input. A carry out of byte 0 is discarded. For example,
        // last bytes FF and 00 give 1+255+0 = 256, which stores 00 and carries 1.
        for (int j = 0; j < input.Length / 64; j++) {
          int carry = 1;
          for (int k = 63; k >= 0; k--) {
            carry += (input[j * 64 + k] & 255) + (digestBlock[k] & 255);
            input[j * 64 + k] = (byte)carry;
            carry >>= 8;
          }
        }

        byte[] previous = (byte[])ByteConverter.CopyBytes(result);
        result = new byte[previous.Length + digest.Length];
        TimeHelper.CopyBlock(previous, 0, result, 0, previous.Length);
        TimeHelper.CopyBlock(digest, 0, result, previous.Length, digest.Length);
      }

      buffer = new ByteBuffer2();
      buffer.SetBytes(result);
      return (byte[])buffer.GetRange(0, keyLength);
    }

    private byte[] GetPasswordBytes() {
      if (execmodel.ExistsExecutor.ParseOrLength<string>(parameters.Name, 'Ͼ', 'ϊ') != 0) {
        // The buffer holds two bytes per character plus two more. The encoder writes from offset
        // 0, and any bytes it does not touch stay zero. The value from ParseOrLength is used here
        // as the character count, and a zero count yields no password bytes.
        byte[] bytes = new byte[(execmodel.ExistsExecutor.ParseOrLength<string>(parameters.Name, 'ό', 'ϸ') + 1) * 2];
        PacketCipher.GetEncoding(507, 387).GetBytes(parameters.Name, 0, execmodel.ExistsExecutor.ParseOrLength<string>(parameters.Name, 'Ƀ', 'ɷ'), bytes, 0);
        return bytes;
      }
      return DeferredResult.EmptyBytes;
    }

    /// <summary>
    /// Creates parameters before any Set call can write to it, and gives the hash name, the
    /// password and an empty salt their starting values.
    /// </summary>
    public Pbkdf2KeyDeriver() {
      parameters = new ResultSet.Attachment();
      hashAlgorithmName = ReturnValueCommand.DecodeTableEntry(1079458857, 23, 4, 7L);
      parameters.Name = (string)(object)ResponseParser.DecodeStringAlternate(4, 333513046, '\u0001');
      parameters.Data = new byte[0];
    }

    static Pbkdf2KeyDeriver() {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
