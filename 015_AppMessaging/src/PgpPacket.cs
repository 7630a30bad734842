/*
 * Base for packets and subpackets that keeps decoded fields and an encoded body in sync lazily. A
 * three-value state records which side is stale. Setters call MarkDirty so GetBody rebuilds the
 * body through WriteBody, and SetBody calls MarkNeedsParse so the next EnsureParsed runs ReadBody
 * from position 0. ReadBody implementations consume the body through the position cursor with
 * bounds-checked Read and Copy helpers, and WriteBody implementations emit through the static
 * Write helpers. Static helpers also encode and parse length headers and build text summaries.
 */
using System;

namespace App.Messaging
{
   class PgpPacket : CloneableBase
   {
      protected internal const int MinimumLengthTag = 0;
      protected internal const int MaxPartialLengthTag = 254;
      protected internal const int FiveOctetLengthTag = 255;

      /// <summary>
      /// Clean means body and fields agree; NeedsEncode means the fields are newer; NeedsParse
      /// means the body is newer.
      /// </summary>
      private const int StateClean = 0;
      private const int StateNeedsEncode = 1;
      private const int StateNeedsParse = 2;

      protected internal ByteBuffer2 summaryBuffer = new ByteBuffer2();
      /// <summary>
      /// Read cursor into body. Every Read and Copy helper advances it, and EnsureParsed and Reset
      /// set it back to 0.
      /// </summary>
      protected internal int position = 0;

      private bool newFormat = true;
      private int tag = 0;
      private ByteBuffer2 body = new ByteBuffer2();
      private int state = 0;
      private bool subpacket = false;
      private bool critical = false;

      public PgpPacket()
      {
         newFormat = true;
         tag = 0;
         body.Reset();
         state = 0;
         position = 0;
         subpacket = false;
         critical = false;
      }

      /// <summary>
      /// Also marks the fields as newer without clearing the current body.
      /// </summary>
      public void SetTag(int value)
      {
         tag = value;
         state = PgpPacket.StateNeedsEncode;
      }

      public void SetSubpacket(int value, bool isCritical)
      {
         critical = isCritical;
         subpacket = true;
         SetTag(value);
      }

      /// <summary>
      /// Rebuilds the body from the fields only when it is marked for encoding. After SetBody the
      /// stored bytes are returned unparsed.
      /// </summary>
      public Byte[] GetBody()
      {
         if (NeedsEncode())
         {
            body.Reset();
            WriteBody(body);
            ClearState();
         }

         return body.GetBuffer();
      }

      public int GetBodyLength()
      {
         GetBody();
         return body.CountBytes();
      }

      public void SetBody(Byte[] bytes, int length)
      {
         body.SetFromStart(bytes, length);
         MarkNeedsParse();
      }

      public bool IsNewFormat()
      {
         return newFormat;
      }
      public void SetNewFormat(bool value)
      {
         newFormat = value;
      }

      public int GetTag()
      {
         return tag;
      }

      public bool IsSubpacket()
      {
         return subpacket;
      }

      public bool IsCritical()
      {
         return critical;
      }

      public virtual bool IsStreamed()
      {
         return false;
      }

      /// <summary>
      /// Empties the body and marks it clean, so the fields are not re-read from it.
      /// </summary>
      public void Reset()
      {
         body.Reset();
         this.ClearState();
         this.ResetPosition();
      }

      protected internal virtual void ReadBody()
      {
      }
      protected internal virtual void WriteBody(ByteBuffer2 target)
      {
      }

      /// <summary>
      /// Must run before any field read that follows SetBody. ReadBody starts at position 0, and
      /// clearing the state stops later calls from parsing again.
      /// </summary>
      protected internal void EnsureParsed()
      {
         if (NeedsParse())
         {
            ResetPosition();
            ReadBody();
            ClearState();
         }
      }

      protected internal void MarkDirty()
      {
         body.Reset();
         state = PgpPacket.StateNeedsEncode;
      }

      protected internal void MarkNeedsParse()
      {
         state = PgpPacket.StateNeedsParse;
      }

      protected internal void ClearState()
      {
         state = StateClean;
      }

      protected internal bool NeedsEncode()
      {
         return state == PgpPacket.StateNeedsEncode;
      }
      protected internal bool NeedsParse()
      {
         return state == PgpPacket.StateNeedsParse;
      }

      protected internal int GetPosition()
      {
         return position;
      }
      protected internal void ResetPosition()
      {
         position = 0;
      }
      protected internal bool HasRemaining()
      {
         return (position < body.CountBytes());
      }

      /// <summary>
      /// Reads an unsigned number of 1 to 4 bytes at position and advances past it. A size outside
      /// that range, or a read past the end of the body, throws 105. A single byte is masked to
      /// 0..255; larger sizes go through PgpHelper.ReadInt32 and are cast to int.
      /// </summary>
      protected internal int ReadNumber(int size)
      {
         if (size < 1 || size > 4)
         {
            throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
         }

         EnsureAvailable(size);
         int value = (size == 1) ? body.GetBuffer()[position] & 0xFF : (int)PgpHelper.ReadInt32(body.GetBuffer(), position, size);
         position += size;

         return value;
      }

      /// <summary>
      /// A size outside 1..4 throws 106. A one-byte write keeps only the low 8 bits, so 300 is
      /// written as 44.
      /// </summary>
      protected internal static void WriteNumber(ByteBuffer2 target, int value, int size)
      {
         if (size < 1 || size > 4)
         {
            throw new CodedException(106, PgpHelper.GetPgpPacketError(106));
         }

         if (size == 1)
         {
            target.AppendByte((byte)(value & 0xFF));
         }
         else
         {
            PgpHelper.AppendLongBytes(target, (long)value, size);
         }
      }

      /// <summary>
      /// Stored as four-byte seconds and returned as milliseconds. WriteTimestamp divides by 1000,
      /// dropping any sub-second part.
      /// </summary>
      protected internal long ReadTimestamp()
      {
         this.EnsureAvailable(4);
         long seconds = (long)PgpHelper.ReadInt32(body.GetBuffer(), position, 4);
         position += 4;

         return seconds * 1000L;
      }
      protected internal static void WriteTimestamp(ByteBuffer2 target, long time)
      {
         WriteNumber(target, (int)(time / 1000L), 4);
      }

      protected internal void ReadMpiValue(ByteBuffer2 target)
      {
         this.ReadMpi(target, true);
      }

      /// <summary>
      /// The two-byte prefix is a bit count rounded up to whole bytes: 9 bits gives 2 bytes and
      /// 1024 gives 128. Leading zero bytes can be trimmed from the copy, but position still
      /// advances by the full length.
      /// </summary>
      protected internal void ReadMpi(ByteBuffer2 target, bool trimLeadingZeros)
      {
         this.EnsureAvailable(2); // len

         int length = (ReadNumber(2) + 7) / 8;
         this.EnsureAvailable(length);
         ByteBuffer2 value = new ByteBuffer2();
         value.SetFromStart(body.GetTail(position), length);

         while (trimLeadingZeros && value.CountBytes() > 0 && value.GetBuffer()[0] == 0)
         {
            value.RemoveHead(1);
         }

         target.SetFromStart(value.GetBuffer(), value.CountBytes());
         position += length;
      }
      /// <summary>
      /// Writes only the two-byte bit count: length times 8 minus the leading zero bits. The outer
      /// loop moves to the next byte only while the previous byte was all zero. For bytes 00 01 the
      /// first byte removes 8 and the second 7, giving 1; all-zero data gives 0.
      /// </summary>
      protected internal static void WriteMpiBitLength(ByteBuffer2 target, byte[] data, int length)
      {
         if (data == null)
         {
            throw new CodedException(106, PgpHelper.GetPgpPacketError(106));
         }

         int bits = length * 8;
         for (int index = 0, bit = -1; bit < 0 && index < length; index++)
         {
            bit = 7;
            while (bit >= 0)
            {
               if (PgpHelper.IsBitSet(data[index], bit))
               {
                  break;
               }
               bit--;
               bits--;
            }
         }

         WriteNumber(target, bits, 2);
      }

      /// <summary>
      /// Writes the bit count as WriteMpiBitLength does, then the bytes from the first nonzero one
      /// onward. The loop leaves index one past that byte, hence the decrement: for 00 01 index
      /// ends at 2, drops to 1, and one byte is written. All-zero data writes only its last byte,
      /// with a count of 0.
      /// </summary>
      protected internal static void WriteMpi(ByteBuffer2 target, byte[] data, int length)
      {
         if (data == null)
         {
            throw new CodedException(106, PgpHelper.GetPgpPacketError(106));
         }

         int bits = length * 8;
         int index = 0;
         for (int bit = -1; bit < 0 && index < length; index++)
         {
            bit = 7;
            while (bit >= 0)
            {
               if (PgpHelper.IsBitSet(data[index], bit))
               {
                  break;
               }
               bit--;
               bits--;
            }
         }

         WriteNumber(target, bits, 2);
         index--;

         target.Append(StringUtil2.CopyRange(data, index, length - index));
      }

      /// <summary>
      /// A negative count takes all remaining bytes; a count beyond the end throws 105.
      /// </summary>
      protected internal void CopyBytes(ByteBuffer2 target, int count)
      {
         if (count < 0)
         {
            count = body.CountBytes() - position;
         }

         EnsureAvailable(count);
         target.SetFromStart(body.GetTail(position), count);
         position += count;
      }

      /// <summary>
      /// Follows the same bounds rules as CopyBytes, but appends the bytes through
      /// PgpHelper.AppendEncoded instead of copying them raw.
      /// </summary>
      protected internal void CopyBodyBytes(ByteBuffer2 target, int count)
      {
         if (count < 0)
         {
            count = body.CountBytes() - position;
         }

         EnsureAvailable(count);
         PgpHelper.AppendEncoded(target, body.GetBuffer(), position, count);
         position += count;
      }

      protected internal static void WriteText(ByteBuffer2 target, string text)
      {
         PgpHelper.AppendParsedBytes(target, text);
      }

      protected internal void CopyEightBytes(ByteBuffer2 target)
      {
         this.CopyBytes(target, 8);
      }
      /// <summary>
      /// Accepts exactly 8 bytes and throws 106 for anything else.
      /// </summary>
      protected internal static void WriteFixedBytes(ByteBuffer2 target, byte[] data, int length)
      {
         if (data == null || length != 8)
         {
            throw new CodedException(106, PgpHelper.GetPgpPacketError(106));
         }

         target.SetFromStart(data, length);
      }

      /// <summary>
      /// Checks only 2 bytes up front; the item's ReadHeader returns how many bytes it consumed.
      /// </summary>
      protected internal void ReadItem(StringToKey item)
      {
         EnsureAvailable(2); // len
         position += item.ReadHeader(body.GetBuffer(), position);
      }

      protected internal static void WriteItem(ByteBuffer2 target, StringToKey item)
      {
         if (item == null)
         {
            throw new CodedException(106, PgpHelper.GetPgpPacketError(106));
         }

         item.WriteHeader(target);
      }

      protected internal void EnsureAvailable(int count)
      {
         if (position + count > body.CountBytes())
         {
            throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
         }
      }

      /// <summary>
      /// Writes one line per packet, the full ToString when detailed and the one-line summary
      /// otherwise; a null list writes nothing.
      /// </summary>
      public static void WriteAllPackets(ByteBuffer2 target, ObjectList packets, bool detailed)
      {
         for (int index = 0; packets != null && index < packets.Size(); index++)
         {
            PgpPacket packet = (PgpPacket)packets.Get(index);
            target.AppendString(detailed ? packet.ToString() : packet.GetSummary());
            target.AppendString("\r\n");
         }
      }

      /// <summary>
      /// True for 224 through 254, the first-byte range that ParseLength treats as a partial
      /// length.
      /// </summary>
      public static bool IsPartialLengthByte(byte value)
      {
         int octet = value & 0xFF;
         return ((octet > 0xDF) && (octet < 0xFF));
      }

      /// <summary>
      /// Returns a body length, or with extraBytesOnly the number of length bytes after header[0].
      /// In new format header[0] is the first length byte: 224..254 give 1 &lt;&lt; (low 5 bits),
      /// so 229 gives 32; 192..223 combine with header[1], so 193, 10 gives 458; 255 reads four
      /// bytes; any other value is the length itself. In old format header[0] is the tag byte,
      /// whose low two bits 0, 1, 2 select 1, 2 or 4 length bytes and 3 yields -1.
      /// </summary>
      public static int ParseLength(byte[] header, bool newFormat, bool extraBytesOnly)
      {
         int first = header[0] & 0xFF;
         if (newFormat)
         {
            if (IsPartialLengthByte(header[0]))
            {
               return extraBytesOnly ? 0 : (1 << (first & 0x1F));
            }
            else if (first >= 192 && first <= 223)
            {
               return extraBytesOnly ? 1 : (((first - 192) << 8) + (header[1] & 0xFF) + 192);
            }
            else if (first == 0xFF)
            {
               return extraBytesOnly ? 4 : (int)PgpHelper.ReadInt32(header, 1, 4);
            }
            else
            {
               return extraBytesOnly ? 0 : first;
            }
         }

         int lengthType = (header[0] & 0xFF) & 0x03;
         if (lengthType < 3)
         {
            lengthType += (lengthType == 2) ? 2 : 1;
            return extraBytesOnly ? lengthType : (int)PgpHelper.ReadInt32(header, 1, lengthType);

         }

         return -1;
      }

      /// <summary>
      /// Inverse of the new-format ParseLength. A partial write of 131072 or more emits only the
      /// header for a 131072-byte chunk (1 &lt;&lt; 17), and the caller must then send exactly that
      /// many bytes. Lengths 192 through 8383 take two bytes, so 458 gives 193, 10. Larger lengths
      /// use 255 plus four bytes, and smaller ones a single byte.
      /// </summary>
      public static void WriteLength(ByteBuffer2 target, int length, bool partial)
      {
         if (partial && length >= 131072)
         {
            target.AppendByte(0xF1);
         }
         else if (length > 8383)
         {
            target.AppendByte(0xFF);
            PgpHelper.AppendLongBytes(target, length, 4);
         }
         else if (length >= 192)
         {
            int rest = length - 192;
            target.AppendByte((byte)((rest >> 8) + 192));
            target.AppendByte((byte)(rest & 0xFF));
         }
         else
         {
            target.AppendByte((byte)(length & 0xFF));
         }
      }

      /// <summary>
      /// Nothing is written for a null or empty list, so an empty section gets no title either.
      /// </summary>
      protected internal static void WriteSubpacketSection(String title, ObjectList packets, ByteBuffer2 target)
      {
         if (packets != null && packets.Size() > 0)
         {
            target.AppendString("\r\n\t");
            target.AppendString(title);
            target.AppendString(": ");
            for (int index = 0; index < packets.Size(); index++)
            {
               PgpPacket packet = (PgpPacket)packets.Get(index);
               target.AppendString("\r\n\t\t");
               target.AppendString(packet.ToString());
            }
         }
      }

      /// <summary>
      /// Goes through GetBody so the reported length matches the current fields. It resets
      /// summaryBuffer, which subclass ToString methods rely on before they append.
      /// </summary>
      public String GetSummary()
      {
         ByteBuffer2 copy = new ByteBuffer2();
         copy.SetFromStart(GetBody(), this.GetBodyLength());

         summaryBuffer.Reset();
         summaryBuffer.SetText(subpacket ? "subpacket type:\t" : "packet tag:\t");
         summaryBuffer.AppendNumber(tag);
         summaryBuffer.AppendString(",\t");
         if (subpacket)
         {
            summaryBuffer.AppendString("critical:\t");
            summaryBuffer.AppendString(critical ? "True" : "False");
            summaryBuffer.AppendString(",\t");
         }
         summaryBuffer.AppendString(subpacket ? PgpHelper.GetSubpacketTypeName(tag) : PgpHelper.GetPacketTypeName(tag));
         summaryBuffer.AppendString(",\tlen: ");
         summaryBuffer.AppendNumber(copy.CountBytes());

         return summaryBuffer.GetText();
      }

      public override string ToString()
      {
         return GetSummary();
      }
   }
}
