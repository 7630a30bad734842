/*
 * Models a literal data packet: a format byte, a file name, a modification time and the payload.
 * The fixed fields use the PgpPacket cache, so setters mark the packet dirty, getters call
 * EnsureParsed, and WriteBody and ReadBody convert between fields and body bytes. When a stream is
 * attached through StreamPacket, payload bytes pass instead through the 131072-byte buffer via
 * FillBuffer and FlushBuffer.
 */
using System;

namespace App.Messaging
{
   sealed class LiteralDataPacket : StreamPacket
   {
      private int format;
      private long modificationTime;
      private ByteBuffer2 fileName = new ByteBuffer2();
      private ByteBuffer2 data = new ByteBuffer2();

      public LiteralDataPacket()
      {
         // SetTag also marks the packet for encoding, so the first GetBody builds a body from
         // these defaults: format 98 and the current time.
         SetTag(11);

         format = 98;
         this.modificationTime = PgpHelper.GetCurrentUnixTime();
      }

      /// <summary>
      /// Returns the format byte after parsing. This int method hides the inherited bool
      /// IsStreamed, which a PgpPacket or StreamPacket reference still reaches.
      /// </summary>
      public int IsStreamed()
      {
         this.EnsureParsed();
         return format;
      }

      /// <summary>
      /// The cast reaches PgpPacket.MarkDirty, which clears the encoded body; StreamPacket's own
      /// MarkDirty only rewinds the read offset. An unchanged value leaves the cache as it is.
      /// </summary>
      public void SetFormat(int value)
      {
         if (format != value)
         {
            format = value;
            ((PgpPacket)this).MarkDirty();
         }
      }

      public String GetFileName()
      {
         this.EnsureParsed();
         return this.fileName.GetText();
      }

      public void SetFileName(String name)
      {
         // An empty name always rewrites the field and marks the packet dirty; a non-empty name
         // does so only when it differs.
         if (PgpHelper.IsNullOrEmpty(name) || !this.fileName.TextEquals(name))
         {
            this.fileName.SetText(name);
            ((PgpPacket)this).MarkDirty();
         }
      }

      public long GetModificationTime()
      {
         this.EnsureParsed();
         return this.modificationTime;
      }
      /// <summary>
      /// Times are kept in milliseconds. ReadBody fills this from ReadTimestamp, and WriteBody
      /// stores whole seconds, so 1500 is written as 1 and reads back as 1000.
      /// </summary>
      public void SetModificationTime(long time)
      {
         if (this.modificationTime != time)
         {
            this.modificationTime = time;
            ((PgpPacket)this).MarkDirty();
         }
      }

      public byte[] GetData()
      {
         this.EnsureParsed();
         return data.GetBuffer();
      }

      public int GetDataLength()
      {
         this.EnsureParsed();
         return data.CountBytes();
      }

      /// <summary>
      /// Always marks the packet dirty, even when the bytes are identical.
      /// </summary>
      public void SetData(byte[] bytes, int length)
      {
         data.SetFromStart(bytes, length);
         ((PgpPacket)this).MarkDirty();
      }

      public override int GetPacketTag()
      {
         return 2;
      }

      /// <summary>
      /// Adds 4 to the second header byte: a second byte of 5 gives 9.
      /// </summary>
      public int GetHeaderLength(byte[] header)
      {
         return (header[1] & 0xFF) + 4;
      }

      /// <summary>
      /// Writes the format, a one-byte name length, the name, a four-byte timestamp and then the
      /// payload. The length byte counts the UTF-8 bytes of the name, not its characters.
      /// WriteNumber keeps only the low 8 bits, so a name must stay under 256 bytes to round-trip.
      /// </summary>
      protected internal override void WriteBody(ByteBuffer2 target)
      {
         PgpPacket.WriteNumber(target, format, 1);

         if (this.fileName.CountBytes() <= 0)
         {
            PgpPacket.WriteNumber(target, 0, 1);
         }
         else
         {
            byte[] nameBytes = StringUtil2.GetUtf8Bytes(this.fileName.GetText());
            PgpPacket.WriteNumber(target, nameBytes.Length, 1);
            PgpPacket.WriteText(target, this.fileName.GetText());
         }

         PgpPacket.WriteTimestamp(target, this.modificationTime);

         target.SetFromStart(data.GetBuffer(), data.CountBytes());
      }

      /// <summary>
      /// Reads the fields in WriteBody order. Passing -1 to CopyBytes takes every remaining body
      /// byte as the payload.
      /// </summary>
      protected internal override void ReadBody()
      {
         format = this.ReadNumber(1);

         this.fileName.Reset();
         CopyBodyBytes(fileName, this.ReadNumber(1));

         this.modificationTime = ReadTimestamp();

         data.Reset();
         this.CopyBytes(data, -1);
      }

      /// <summary>
      /// Rewinds the buffer and refills it through ReadChunk with at most 131072 bytes. At end of
      /// input bufferedLength stays 0, which ReadByte reports as -1.
      /// </summary>
      protected internal override void FillBuffer()
      {
         readOffset = 0;
         bufferedLength = 0;

         int count = 0;
         count = this.ReadChunk(buffer, 131072);
         if (count > 0)
         {
            bufferedLength = count;
         }
      }

      /// <summary>
      /// Passes the buffered bytes to WriteChunk as one chunk and empties the buffer.
      /// </summary>
      protected internal override void FlushBuffer()
      {
         WriteChunk(buffer, bufferedLength);
         bufferedLength = 0;
      }

      /// <summary>
      /// base.ToString resets summaryBuffer through GetSummary, so the fields are appended after
      /// the summary line. While a stream is attached, the payload is shown only as a placeholder,
      /// plus the remaining length when reading.
      /// </summary>
      public override String ToString()
      {
         base.ToString();

         summaryBuffer.AppendString("\r\n\tFormat: ");
         summaryBuffer.AppendString(PgpHelper.GetLiteralFormatName(this.IsStreamed()));
         summaryBuffer.AppendString("\r\n\tFilename: ");
         summaryBuffer.AppendString(GetFileName());
         summaryBuffer.AppendString("\r\n\tModification Date: ");
         PgpHelper.AppendFormattedDate(this.GetModificationTime(), "dd-MMM-yyyy HH:mm:ss", summaryBuffer);

         summaryBuffer.AppendString("\r\n\tData: ");
         if (this.HasInput() || this.HasOutput())
         {
            summaryBuffer.AppendString("[Dynamic Data]");
            if (this.HasInput())
            {
               summaryBuffer.AppendString(", len = ");
               summaryBuffer.AppendNumber(this.GetBodyLength());
            }
         }
         else if (this.IsStreamed() == 116 || this.IsStreamed() == 117)
         {
            PgpHelper.AppendEncoded(summaryBuffer, GetData(), 0, GetDataLength());
         }
         else
         {
            PgpHelper.AppendSaltString(GetData(), GetDataLength(), summaryBuffer);
         }

         return summaryBuffer.GetText();
      }
   }
}
