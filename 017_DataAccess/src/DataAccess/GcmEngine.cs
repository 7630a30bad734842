/*
 * Implements AES in Galois/Counter Mode (GCM) over a caller-held StreamEncoderState whose phase is
 * kept in Position. Initialize derives the hash subkey and the 4-bit multiplication tables. In
 * phase 0 UpdateTag feeds IV bytes; EncryptBlocks then fixes the initial counter block and hashes
 * additional data in phase 1. TransformBlocks encrypts or decrypts while hashing the ciphertext in
 * phase 2, and ComputeTag closes the hash, writes the tag and returns the state to phase 0. Buffer
 * carries the running hash across all calls, Scratch holds pending bytes or the current keystream
 * block, and a call out of phase throws CryptographicException.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class GcmEngine : AesCipher
    {
      /// <summary>
      /// Sixteen values indexed by the four bits that MultiplyH shifts out of the low end; each
      /// fits in 16 bits and is shifted into the top of the high word.
      /// </summary>
      private static ulong[] ReductionTable;

      static GcmEngine()
      {
        QueryNormalizer2.RegisterResourceResolver();
        ReductionTable = new ulong[16]
        {
          0UL,
          7200UL,
          14400UL,
          9312UL,
          28800UL,
          27808UL,
          18624UL,
          21728UL,
          57600UL,
          64800UL,
          55616UL,
          50528UL,
          37248UL,
          36256UL,
          43456UL,
          46560UL
        };
      }

      /// <summary>
      /// Resets every buffer and counter to the start of phase 0 and then builds the tables.
      /// RoundKeys and Round must already be set on state, because BuildTables encrypts with them.
      /// </summary>
      internal static void Initialize(StreamEncoderState state)
      {
        state.Buffer = new byte[16];
        state.Input = new byte[16];
        state.Output = new byte[16];
        state.Scratch = new byte[16];
        state.Counter = 0U;
        state.Position = 0;
        state.IsFirst = true;
        state.TotalBits = 0UL;
        state.ProcessedBits = 0UL;
        state.InputWords = new ulong[16];
        state.OutputWords = new ulong[16];
        state.Residue = (byte[]) null;
        state.LastRound = -1;
        GcmEngine.BuildTables(state);
      }

      /// <summary>
      /// Computes the hash subkey H by encrypting a zero block, then fills both 16-entry tables so
      /// that entry n holds H times the 4-bit value n. Low halves go to InputWords and high halves
      /// to OutputWords, and entry 0 stays zero from the fresh arrays.
      /// </summary>
      private static void BuildTables(StreamEncoderState state)
      {
        byte[] block = new byte[16];
        RijndaelCipher.EncryptBlock(block, state.RoundKeys, state.Round);
        ulong upper = GcmEngine.ReadUInt32(block, 0);
        ulong lower = GcmEngine.ReadUInt32(block, 4);
        // The high word takes block bytes 0 to 7 big-endian and the low word takes bytes 8 to 15.
        ulong high = upper << 32 | lower;
        upper = GcmEngine.ReadUInt32(block, 8);
        lower = GcmEngine.ReadUInt32(block, 12);
        ulong low = upper << 32 | lower;
        // Index 8 stands for the top bit of a nibble, so it holds H itself.
        state.InputWords[8] = low;
        state.OutputWords[8] = high;
        // Each pass shifts the 128-bit value right by one bit, giving entries 4, 2 and 1 in turn.
        for (int index = 4; index > 0; index >>= 1)
        {
          // This is a branch-free reduction: the low bit about to drop out multiplies the constant
          // by zero or one, and the result is folded into the top of the high word after the
          // shift.
          ulong carry = (low & 1UL) * 3774873600UL;
          low = high << 63 | low >> 1;
          high = high >> 1 ^ carry << 32;
          state.InputWords[index] = low;
          state.OutputWords[index] = high;
        }
        // Fills the remaining entries by linearity, so entry index+offset is entry index XOR entry
        // offset. For example, entry 13 is entry 8 ^ entry 5, and entry 5 was made as 4 ^ 1 on the
        // previous pass.
        for (int index = 2; index <= 8; index *= 2)
        {
          low = state.InputWords[index];
          high = state.OutputWords[index];
          for (int offset = 0; offset < index; ++offset)
          {
            state.InputWords[index + offset] = low ^ state.InputWords[offset];
            state.OutputWords[index + offset] = high ^ state.OutputWords[offset];
          }
        }
      }

      public static void UpdateTag(StreamEncoderState state, byte[] data)
      {
        // IV bytes are accepted only before EncryptBlocks has fixed the counter block.
        if (state.Position != 0)
          throw new CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.MAKEDATE), 5, 1094128185));
        if (state.Counter >= 16U)
          throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(4, 1116046146, 8));
        if (data == null)
          data = new byte[0];
        // IsFirst stays true only while the IV totals at most 12 bytes, and EncryptBlocks uses it
        // with Counter == 12 to choose the direct counter block.
        if (data.Length + (long) state.Counter > 12L)
          state.IsFirst = false;
        int index = 0;
        int offset = 0;
        // The fast block loop runs only when no partial block is pending, because otherwise bytes
        // must first top up Scratch. data.Length & -16 rounds down to a multiple of 16, so 37
        // becomes 32.
        if (state.Counter == 0U)
        {
          for (index = 0; index < (data.Length & -16); index += 16)
          {
            for (int i = 0; i < 16; ++i)
              state.Buffer[i] ^= data[index + i];
            GcmEngine.MultiplyH(state, state.Buffer);
            state.TotalBits += 128UL;
          }
          offset += index;
        }
        for (; index < data.Length; ++index)
        {
          state.Scratch[state.Counter] = data[offset];
          ++offset;
          ++state.Counter;
          if (state.Counter == 16U)
          {
            for (int i = 0; i < 16; ++i)
              state.Buffer[i] ^= state.Scratch[i];
            GcmEngine.MultiplyH(state, state.Buffer);
            state.Counter = 0U;
            state.TotalBits += 128UL;
          }
        }
      }

      /// <summary>
      /// On its first call in phase 0 this fixes the initial counter block. It then XORs the given
      /// bytes into the running hash as additional data, hashing each completed 16-byte block.
      /// </summary>
      public static void EncryptBlocks(StreamEncoderState state, byte[] data)
      {
        if (state.Counter > 16U)
          throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(5, 1116046157, 7));
        if (state.Position == 0)
        {
          // A 12-byte IV becomes IV followed by 0 0 0 1 directly. Any other length is hashed with
          // zero padding plus a final length block, so a 16-byte IV gives a length of 128 bits.
          if (!state.IsFirst || state.Counter != 12U)
          {
            for (int i = 0; i < state.Counter; ++i)
              state.Buffer[i] ^= state.Scratch[i];
            if (state.Counter != 0U)
            {
              state.TotalBits += state.Counter * 8U;
              GcmEngine.MultiplyH(state, state.Buffer);
            }
            // The length block is eight zero bytes followed by the 64-bit big-endian bit count.
            for (int i = 0; i < 8; ++i)
              state.Scratch[i] = 0;
            GcmEngine.WriteUInt32((uint) (state.TotalBits >> 32), state.Scratch, 8);
            GcmEngine.WriteUInt32((uint) state.TotalBits, state.Scratch, 12);
            for (int i = 0; i < 16; ++i)
              state.Buffer[i] ^= state.Scratch[i];
            GcmEngine.MultiplyH(state, state.Buffer);
            // The hash result becomes the counter block in Input, and Buffer is replaced so that
            // the additional-data hash starts from zero.
            TimeHelper.CopyBlock(state.Buffer, 0, state.Input, 0, 16);
            state.Buffer = new byte[16];
          }
          else
          {
            TimeHelper.CopyBlock(state.Scratch, 0, state.Input, 0, 12);
            state.Input[12] = 0;
            state.Input[13] = 0;
            state.Input[14] = 0;
            state.Input[15] = 1;
          }
          // Output keeps an unchanged copy of the initial counter block for ComputeTag, while
          // Input is the copy IncrementCounter advances. TotalBits is cleared so that it now
          // counts additional-data bits.
          TimeHelper.CopyBlock(state.Input, 0, state.Output, 0, 16);
          state.Scratch = new byte[16];
          state.Counter = 0U;
          state.TotalBits = 0UL;
          state.Position = 1;
        }
        if (state.Position != 1 || state.Counter >= 16U)
          throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(0, 1116046154, 0));
        if (data == null)
          data = new byte[0];
        int index = 0;
        int offset = 0;
        if (state.Counter == 0U)
        {
          for (index = 0; index < (data.Length & -16); index += 16)
          {
            for (int i = 0; i < 16; ++i)
              state.Buffer[i] ^= data[index + i];
            GcmEngine.MultiplyH(state, state.Buffer);
            state.TotalBits += 128UL;
          }
          offset += index;
        }
        for (; index < data.Length; ++index)
        {
          // Partial bytes go straight into Buffer, which equals hashing a zero-padded block once
          // it is multiplied.
          state.Buffer[state.Counter] ^= data[offset];
          ++offset;
          ++state.Counter;
          if (state.Counter == 16U)
          {
            GcmEngine.MultiplyH(state, state.Buffer);
            state.Counter = 0U;
            state.TotalBits += 128UL;
          }
        }
      }

      /// <summary>
      /// Encrypts plain into cipher, or decrypts cipher into plain, with the counter keystream and
      /// always hashes the ciphertext bytes. The length processed is plain.Length in both
      /// directions, so for decryption plain must be the sized output and cipher at least as long.
      /// </summary>
      public static void TransformBlocks(StreamEncoderState state, byte[] plain, byte[] cipher, bool encrypt)
      {
        if (state.Counter > 16U)
          throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(8, 1116046154, 0));
        if (state.Position == 1)
        {
          // Leaving phase 1 closes any partial additional-data block and makes the first keystream
          // block from the incremented counter, so the initial block kept in Output is used only
          // for the tag.
          if (state.Counter != 0U)
          {
            state.TotalBits += state.Counter * 8U;
            GcmEngine.MultiplyH(state, state.Buffer);
          }
          GcmEngine.IncrementCounter(state);
          TimeHelper.CopyBlock(state.Input, 0, state.Scratch, 0, 16);
          RijndaelCipher.EncryptBlock(state.Scratch, state.RoundKeys, state.Round);
          state.Counter = 0U;
          state.Position = 2;
        }
        if (state.Position != 2)
          throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(12, 1116046152, 2));
        if (plain == null)
          plain = new byte[0];
        int index = 0;
        if (state.Counter == 0U)
        {
          if (encrypt)
          {
            for (index = 0; index < (plain.Length & -16); index += 16)
            {
              for (int i = 0; i < 16; ++i)
              {
                cipher[index + i] = (byte) (plain[index + i] ^ state.Scratch[i]);
                state.Buffer[i] ^= cipher[index + i];
              }
              state.ProcessedBits += 128UL;
              GcmEngine.MultiplyH(state, state.Buffer);
              GcmEngine.IncrementCounter(state);
              TimeHelper.CopyBlock(state.Input, 0, state.Scratch, 0, 16);
              RijndaelCipher.EncryptBlock(state.Scratch, state.RoundKeys, state.Round);
            }
          }
          else
          {
            for (index = 0; index < (plain.Length & -16); index += 16)
            {
              for (int i = 0; i < 16; ++i)
              {
                state.Buffer[i] ^= cipher[index + i];
                plain[index + i] = (byte) (cipher[index + i] ^ state.Scratch[i]);
              }
              state.ProcessedBits += 128UL;
              GcmEngine.MultiplyH(state, state.Buffer);
              GcmEngine.IncrementCounter(state);
              TimeHelper.CopyBlock(state.Input, 0, state.Scratch, 0, 16);
              RijndaelCipher.EncryptBlock(state.Scratch, state.RoundKeys, state.Round);
            }
          }
        }
        for (; index < plain.Length; ++index)
        {
          // A filled block is hashed, and the next keystream block made, only when another byte
          // arrives. A call ending on a block boundary therefore leaves Counter at 16, which is
          // why the checks accept 16; ComputeTag finishes such a block.
          if (state.Counter == 16U)
          {
            state.ProcessedBits += 128UL;
            GcmEngine.MultiplyH(state, state.Buffer);
            GcmEngine.IncrementCounter(state);
            TimeHelper.CopyBlock(state.Input, 0, state.Scratch, 0, 16);
            RijndaelCipher.EncryptBlock(state.Scratch, state.RoundKeys, state.Round);
            state.Counter = 0U;
          }
          byte value;
          if (encrypt)
          {
            cipher[index] = (byte) (plain[index] ^ state.Scratch[state.Counter]);
            value = cipher[index];
          }
          else
          {
            value = cipher[index];
            plain[index] = (byte) (cipher[index] ^ state.Scratch[state.Counter]);
          }
          // value is the ciphertext byte in both directions, since the hash covers the ciphertext.
          state.Buffer[state.Counter++] ^= value;
        }
      }

      /// <summary>
      /// Completes the hash with a length block of additional-data bits (TotalBits) followed by
      /// ciphertext bits (ProcessedBits). It encrypts the saved initial counter block and XORs the
      /// two into tag, writing at most 16 bytes, so a shorter array gets a truncated tag.
      /// </summary>
      public static void ComputeTag(StreamEncoderState state, byte[] tag)
      {
        if (state.Counter > 16U)
          throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(5, 1116046157, 7));
        if (state.Position != 2)
          throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(1, 1116046154, 0));
        if (state.Counter != 0U)
        {
          // A pending block, full or partial, is counted by its bytes, so 5 bytes add 40 bits.
          state.ProcessedBits += state.Counter * 8U;
          GcmEngine.MultiplyH(state, state.Buffer);
        }
        GcmEngine.WriteUInt32((uint) (state.TotalBits >> 32), state.Scratch, 0);
        GcmEngine.WriteUInt32((uint) state.TotalBits, state.Scratch, 4);
        GcmEngine.WriteUInt32((uint) (state.ProcessedBits >> 32), state.Scratch, 8);
        GcmEngine.WriteUInt32((uint) state.ProcessedBits, state.Scratch, 12);
        for (int i = 0; i < 16; ++i)
          state.Buffer[i] ^= state.Scratch[i];
        GcmEngine.MultiplyH(state, state.Buffer);
        TimeHelper.CopyBlock(state.Output, 0, state.Scratch, 0, 16);
        RijndaelCipher.EncryptBlock(state.Scratch, state.RoundKeys, state.Round);
        for (int index = 0; index < 16 && index < tag.Length; ++index)
          tag[index] = (byte) (state.Scratch[index] ^ state.Buffer[index]);
        // The phase, the hash buffers and the counters are reset here for a further message.
        state.Buffer = new byte[16];
        state.Scratch = new byte[16];
        state.Counter = 0U;
        state.TotalBits = 0UL;
        state.ProcessedBits = 0UL;
        state.IsFirst = true;
        state.Position = 0;
      }

      /// <summary>
      /// Reads four bytes big-endian. The masks are needed because a byte shifted left by 24 is an
      /// int that goes negative when its top bit is set: 0x80 gives 0x80000000, which would
      /// sign-extend on the cast to ulong.
      /// </summary>
      private static ulong ReadUInt32(byte[] buffer, int offset)
      {
        return (ulong) (buffer[offset] << 24) & 4278190080UL
          | (ulong) (buffer[offset + 1] << 16) & 16711680UL
          | (ulong) (buffer[offset + 2] << 8) & 65280UL
          | buffer[offset + 3] & 255UL;
      }

      /// <summary>
      /// Writes the low 32 bits of value big-endian at offset.
      /// </summary>
      private static void WriteUInt32(uint value, byte[] buffer, int offset)
      {
        buffer[offset] = (byte) (value >> 24);
        buffer[offset + 1] = (byte) (value >> 16);
        buffer[offset + 2] = (byte) (value >> 8);
        buffer[offset + 3] = (byte) value;
      }

      /// <summary>
      /// Multiplies block by H in place using the 4-bit tables, taking nibbles from byte 15 down to
      /// byte 0 with the low nibble before the high. For each nibble the accumulator shifts right
      /// four bits, the bits shifted out are reduced through ReductionTable, and the nibble's table
      /// entry is XORed in.
      /// </summary>
      private static void MultiplyH(StreamEncoderState state, byte[] block)
      {
        // The first nibble loads the accumulator directly from the tables, so the shift step is
        // skipped for byte 15's low nibble.
        byte low = (byte) (block[15] & 15);
        ulong lowWord = state.InputWords[low];
        ulong highWord = state.OutputWords[low];
        for (int index = 15; index >= 0; --index)
        {
          low = (byte) (block[index] & 15);
          byte high = (byte) ((block[index] & 255) >> 4);
          uint remainder;
          if (index != 15)
          {
            remainder = (uint) (lowWord & 15UL);
            lowWord = highWord << 60 | lowWord >> 4;
            highWord >>= 4;
            highWord ^= GcmEngine.ReductionTable[remainder] << 48;
            lowWord ^= state.InputWords[low];
            highWord ^= state.OutputWords[low];
          }
          remainder = (uint) (lowWord & 15UL);
          lowWord = highWord << 60 | lowWord >> 4;
          highWord >>= 4;
          highWord ^= GcmEngine.ReductionTable[remainder] << 48;
          lowWord ^= state.InputWords[high];
          highWord ^= state.OutputWords[high];
        }
        // The result is written back high word first, in the same byte layout BuildTables read H
        // from.
        GcmEngine.WriteUInt32((uint) (highWord >> 32), block, 0);
        GcmEngine.WriteUInt32((uint) highWord, block, 4);
        GcmEngine.WriteUInt32((uint) (lowWord >> 32), block, 8);
        GcmEngine.WriteUInt32((uint) lowWord, block, 12);
      }

      /// <summary>
      /// Adds one to the last four bytes of Input as a big-endian 32-bit counter. The carry stops
      /// at the first byte that does not wrap to zero, and bytes 0 to 11 never change, so
      /// 0xFFFFFFFF wraps to zero.
      /// </summary>
      private static void IncrementCounter(StreamEncoderState state)
      {
        // LastRound works as a block budget and throws once it is zero, so a positive value allows
        // that many increments. Starting from Initialize's -1, it only moves further below zero.
        if (state.LastRound == 0)
          throw new CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.ECertMgr), 7, 1094128522));
        --state.LastRound;
        for (int index = 15; index >= 12; --index)
        {
          byte value = ++state.Input[index];
          if ((value & 255) != 0)
            break;
        }
      }
    }
}
