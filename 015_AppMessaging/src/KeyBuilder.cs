/*
 * Builds a 128-bit hash of text, kept as two 64-bit lanes h1 and h2, and returns it as a decimal
 * string. Append passes text to a StreamEncoder created with "utf-8" and this instance as its
 * IByteSink. Update mixes byte blocks into both lanes and adds to the running byte length. Finish
 * flushes the encoder, folds the length into both lanes, applies Mix to each and concatenates
 * them. Append calls must come before Finish, and Finish changes the lanes in place rather than
 * working on a copy.
 */
using System;

namespace App.Messaging
{
internal class KeyBuilder : IByteSink
{
  public KeyBuilder()
  {
    encoder = new StreamEncoder("utf-8", this);
    h1 = Seed & unchecked((ulong) 4294967295L);
    h2 = Seed & unchecked((ulong) 4294967295L);
  }
  public void Append(string text)
  {
    encoder.Write(text);
  }
  /// <summary>
  /// Reads count bytes in 16-byte blocks, then mixes the remaining 0 to 15 bytes at once instead of
  /// keeping them for the next call, so the hash depends on where calls split the bytes. Example:
  /// count 37 gives longloop = offset + 32 and tail 5, so only the k1 branch runs, over bytes 32 to
  /// 36.
  /// </summary>
  public void Update(byte[] data, int offset, int count)
  {
    UInt64 c1 = unchecked((UInt64) 9782798678568883157L);
    UInt64 c2 = unchecked((UInt64) 5545529020109919103L);
    UInt64 k1 = 0;
    UInt64 k2 = 0;
    int longloop = offset + (int)(count & 0xFFFFFFF0L);
    for (int j = offset; j < longloop; j += 16)
    {
      // BitConverter reads in the machine's byte order, while the tail code below assembles its
      // bytes little-endian by hand.
      k1 = ReadUInt64(data, j);
      k2 = ReadUInt64(data, j + 8);
      k1 *= c1;
      k1 = (k1 << 31) | (k1 >> 33);
      k1 *= c2;
      h1 ^= k1;
      h1 = (h1 << 27) | (h1 >> 37);
      h1 += h2;
      h1 = (h1 * 5) + 0x52dce729;
      k2 *= c2;
      k2 = (k2 << 33) | (k2 >> 31);
      k2 *= c1;
      h2 ^= k2;
      h2 = (h2 << 31) | (h2 >> 33);
      h2 += h1;
      h2 = (h2 * 5) + 0x38495ab5;
    }
    k1 = 0;
    k2 = 0;
    int tail = count & 15;
    if (tail >= 9)
    {
      if (tail >= 15) k2 ^= ((UInt64)data[longloop + 14]) << 48;
      if (tail >= 14) k2 ^= ((UInt64)data[longloop + 13]) << 40;
      if (tail >= 13) k2 ^= ((UInt64)data[longloop + 12]) << 32;
      if (tail >= 12) k2 ^= ((UInt64)data[longloop + 11]) << 24;
      if (tail >= 11) k2 ^= ((UInt64)data[longloop + 10]) << 16;
      if (tail >= 10) k2 ^= ((UInt64)data[longloop + 9]) << 8;
      k2 ^= (UInt64)data[longloop + 8];
      k2 *= c2;
      k2 = (k2 << 33) | (k2 >> 31);
      k2 *= c1;
      h2 ^= k2;
    }
    if (tail >= 1)
    {
      if (tail >= 8) k1 ^= ((UInt64)data[longloop + 7]) << 56;
      if (tail >= 7) k1 ^= ((UInt64)data[longloop + 6]) << 48;
      if (tail >= 6) k1 ^= ((UInt64)data[longloop + 5]) << 40;
      if (tail >= 5) k1 ^= ((UInt64)data[longloop + 4]) << 32;
      if (tail >= 4) k1 ^= ((UInt64)data[longloop + 3]) << 24;
      if (tail >= 3) k1 ^= ((UInt64)data[longloop + 2]) << 16;
      if (tail >= 2) k1 ^= ((UInt64)data[longloop + 1]) << 8;
      k1 ^= (UInt64)data[longloop];
      k1 *= c1;
      k1 = (k1 << 31) | (k1 >> 33);
      k1 *= c2;
      h1 ^= k1;
    }
    length += count;
  }
  public string Finish()
    {
        encoder.Flush();

        h1 ^= unchecked((UInt64) length);
        h2 ^= unchecked((UInt64) length);
        h1 += h2;
        h2 += h1;
        h1 = Mix(h1);
        h2 = Mix(h2);
        h1 += h2;
        h2 += h1;
        // Concatenating the two ulongs gives their decimal digits run together with no separator.
        return h1 + "" + h2;
    }
  private static UInt64 Mix(UInt64 k)
  {
    k ^= k >> 33;
    k *= unchecked((UInt64) 18397679294719823053L);
    k ^= k >> 33;
    k *= unchecked((UInt64) 14181476777654086739L);
    k ^= k >> 33;
    return k;
  }
  public static UInt64 ReadUInt64(byte[] data, int offset)
  {
    return BitConverter.ToUInt64(data, offset);
  }

  private ulong h1;
  private ulong h2;
  private int length;
  private StreamEncoder encoder;

  private static ulong Seed = 3782874213u;
}
}
