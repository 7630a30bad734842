/*
 * Computes SHA-1 digests as a HashAlgorithm. HashCore copies input into a 64-byte buffer and adds
 * its bit length to a 64-bit counter. ProcessBlock compresses each full buffer into the five
 * chaining words. HashFinal pads the last block with the length and writes the words out
 * big-endian. Initialize must set the chaining values before hashing, and the initialized flag
 * marks that padding has run, so a second HashFinal without Initialize returns the same digest.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
  /// <summary>
  /// SHA-1 over 64-byte blocks; the total bit length is kept as two 32-bit halves, the low half in
  /// context.bitCountLow and the high half in bitCountHigh.
  /// </summary>
  internal sealed class Sha1Algorithm : HashAlgorithm {
    /// <summary>
    /// One additive constant per 20-step round of ProcessBlock, set once in the static constructor.
    /// </summary>
    static uint[] roundConstants;
    /// <summary>
    /// Chaining values; hashing reads and writes only entries 0 to 4.
    /// </summary>
    uint[] state;
    /// <summary>
    /// Bytes pending in buffer, from 0 to 64; reaching 64 triggers ProcessBlock, which resets it to
    /// 0.
    /// </summary>
    int bufferLength;
    byte[] buffer;
    uint bitCountHigh;
    NativeSocketMethods.ShaContext context;

    public Sha1Algorithm() {
      context = new NativeSocketMethods.ShaContext();
      state = new uint[0x14];
      bufferLength = 0x0;
      buffer = new byte[0x40];
      bitCountHigh = 0x0;
      context.bitCountLow = 0x0;
      context.initialized = false;
      context.schedule = new uint[0x50];
      HashSizeValue = 0xa0;

      try {
        MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 0x2ef, '˫');
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Gives a second hasher with the same partial state, so one prefix can be finished two ways;
    /// each array is copied element by element, so the two never share storage.
    /// </summary>
    public object CreateCopy() {
      Sha1Algorithm copy = new Sha1Algorithm();
      for (int i = 0x0; i < 0x14; i++) {
        copy.state[i] = state[i];
      }

      copy.bufferLength = bufferLength;
      for (int i = 0x0; i < buffer.Length; i++) {
        copy.buffer[i] = buffer[i];
      }

      copy.bitCountHigh = bitCountHigh;
      copy.context.bitCountLow = context.bitCountLow;
      copy.context.initialized = context.initialized;
      for (int i = 0x0; i < context.schedule.Length; i++) {
        copy.context.schedule[i] = context.schedule[i];
      }

      return copy;
    }

    public override void Initialize() {
      context.bitCountLow = 0x0;
      bitCountHigh = 0x0;
      bufferLength = 0x0;
      // Standard SHA-1 initial chaining values.
      state[0x0] = 0x67452301;
      state[0x1] = 0xefcdab89;
      state[0x2] = 0x98badcfe;
      state[0x3] = 0x10325476;
      state[0x4] = 0xc3d2e1f0;
      context.initialized = false;
    }

    protected override byte[] HashFinal() {
      if (context.initialized == false) {
        PadMessage();
        for (int i = 0x0; i < 0x40; i++) {
          buffer[i] = 0x0;
        }

        // Clearing happens only after padding; setting the flag stops a repeated HashFinal from
        // padding and compressing again.
        context.bitCountLow = 0x0;
        bitCountHigh = 0x0;
        context.initialized = true;
      }

      HashValue = new byte[0x14];
      for (int i = 0x0; i < 0x14; i++) {
        // Each word is emitted most significant byte first: for i = 5 this takes state[1] shifted
        // right by 16, its second-highest byte.
        HashValue[i] = (byte) (state[i >> 0x2] >> (0x8 * (0x3 - (i & 0x3))));
      }

      return HashValue;
    }

    protected override void HashCore(byte[] data, int offset, int count) {
      if (data == null) throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(0x2, 0x13e11659, '|'));
      while (count > 0x0) {
        // The copy stays inside buffer only if length does not exceed the 64 - bufferLength free
        // bytes.
        int length = TableBuilder.ComputeSlot(count, 0x40 - bufferLength, 350, 'Ŀ');
        NetworkUtilities.CopyBytes(data, offset, buffer, bufferLength, length);
        offset += length;
        count -= length;
        bufferLength += length;
        // The low half wraps on overflow and the carry goes to the high half: 0xFFFFFE00 plus a
        // 64-byte chunk's 512 bits gives 0, which is below the old value, so bitCountHigh
        // increments.
        uint bitCount = context.bitCountLow + (uint) (length * 0x8);
        if (bitCount < context.bitCountLow) {
          bitCountHigh++;
          if (bitCountHigh == 0x0) {
            return;
          }
        }

        context.bitCountLow = bitCount;
        if (bufferLength == 0x40) {
          ProcessBlock();
        }
      }
    }

    void ProcessBlock() {
      uint temp, a, b, c, d, e;
      int i;
      for (i = 0x0; i < 0x10; i++) {
        // Each 32-bit schedule word is read big-endian from four consecutive buffer bytes.
        context.schedule[i] = (uint) ((buffer[i * 0x4] << 0x18) & 0xff000000);
        context.schedule[i] |= ((uint) buffer[(i * 0x4) + 0x1] << 0x10) & 0xff0000;
        context.schedule[i] |= ((uint) buffer[(i * 0x4) + 0x2] << 0x8) & 0xff00;
        context.schedule[i] |= buffer[(i * 0x4) + 0x3] & 0xffu;
      }

      for (i = 0x10; i < 0x50; i++) {
        temp = context.schedule[i - 0x3] ^ context.schedule[i - 0x8] ^ context.schedule[i - 0xe] ^ context.schedule[i - 0x10];
        // Words 16 to 79 are the XOR of four earlier words rotated left by one bit.
        context.schedule[i] = (temp << 0x1) | (temp >> 0x1f);
      }

      a = state[0x0];
      b = state[0x1];
      c = state[0x2];
      d = state[0x3];
      e = state[0x4];

      // The four 20-step rounds differ only in mixing function and constant: choose for steps 0 to
      // 19, parity for 20 to 39 and 60 to 79, majority for 40 to 59; c always takes b rotated left
      // by 30.
      for (i = 0x0; i < 0x14; i++) {
        temp = ((a << 0x5) | (a >> 0x1b)) + ((b & c) | (~b & d)) + e + context.schedule[i] + roundConstants[0x0];
        e = d;
        d = c;
        c = (b << 0x1e) | (b >> 0x2);
        b = a;
        a = temp;
      }

      for (i = 0x14; i < 0x28; i++) {
        temp = ((a << 0x5) | (a >> 0x1b)) + (b ^ c ^ d) + e + context.schedule[i] + roundConstants[0x1];
        e = d;
        d = c;
        c = (b << 0x1e) | (b >> 0x2);
        b = a;
        a = temp;
      }

      for (i = 0x28; i < 0x3c; i++) {
        temp = ((a << 0x5) | (a >> 0x1b)) + ((b & c) | (b & d) | (c & d)) + e + context.schedule[i] + roundConstants[0x2];
        e = d;
        d = c;
        c = (b << 0x1e) | (b >> 0x2);
        b = a;
        a = temp;
      }

      for (i = 0x3c; i < 0x50; i++) {
        temp = ((a << 0x5) | (a >> 0x1b)) + (b ^ c ^ d) + e + context.schedule[i] + roundConstants[0x3];
        e = d;
        d = c;
        c = (b << 0x1e) | (b >> 0x2);
        b = a;
        a = temp;
      }

      // Adding the working variables back into the state chains this block into the next.
      state[0x0] += a;
      state[0x1] += b;
      state[0x2] += c;
      state[0x3] += d;
      state[0x4] += e;
      bufferLength = 0x0;
    }

    void PadMessage() {
      // With 55 bytes pending, 0x80 lands at index 55 and the length fits in the same block; with
      // 56 or more, the marker block is compressed first and a second block of zeros carries the
      // length.
      if (bufferLength <= 0x37) {
        buffer[bufferLength++] = 0x80;
        while (bufferLength < 0x38) {
          buffer[bufferLength++] = 0x0;
        }
      } else {
        buffer[bufferLength++] = 0x80;
        while (bufferLength < 0x40) {
          buffer[bufferLength++] = 0x0;
        }

        ProcessBlock();
        while (bufferLength < 0x38) {
          buffer[bufferLength++] = 0x0;
        }
      }

      // Bytes 56 to 63 hold the 64-bit message bit length big-endian, high half first.
      buffer[0x38] = (byte) (bitCountHigh >> 0x18);
      buffer[0x39] = (byte) (bitCountHigh >> 0x10);
      buffer[0x3a] = (byte) (bitCountHigh >> 0x8);
      buffer[0x3b] = (byte) bitCountHigh;
      buffer[0x3c] = (byte) (context.bitCountLow >> 0x18);
      buffer[0x3d] = (byte) (context.bitCountLow >> 0x10);
      buffer[0x3e] = (byte) (context.bitCountLow >> 0x8);
      buffer[0x3f] = (byte) context.bitCountLow;
      ProcessBlock();
    }

    static Sha1Algorithm() {
      QueryNormalizer2.RegisterResourceResolver();
      roundConstants = new uint[] {
        0x5a827999,
        0x6ed9eba1,
        0x8f1bbcdc,
        0xca62c1d6
      };
    }
  }
}
