using System;

namespace App.Messaging
{
   /// <summary>
   /// Literal data packet, tag 11, whose content can be streamed through a 128 KiB buffer.
   /// </summary>
   sealed class LiteralDataPacket : StreamPacket
   {
      private int format;
      private long modificationTime;
      private ByteBuffer2 fileName = new ByteBuffer2();
      private ByteBuffer2 data = new ByteBuffer2();

      public LiteralDataPacket()
      {
         SetTag(11);

         // The default format is 98; the modification time starts at the current time.
         format = 98;
         this.modificationTime = PgpHelper.GetCurrentUnixTime();
      }

      public int IsStreamed()
      {
         this.EnsureParsed();
         return format;
      }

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
         return this.fileName.B();
      }

      public void SetFileName(String name)
      {
         // An empty name is always stored and marks the packet dirty, even when it does not
         // change.
         if (PgpHelper.IsNullOrEmpty(name) || !this.fileName.wd(name))
         {
            this.fileName.y(name);
            ((PgpPacket)this).MarkDirty();
         }
      }

      public long GetModificationTime()
      {
         this.EnsureParsed();
         return this.modificationTime;
      }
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
         return data.F();
      }

      public int GetDataLength()
      {
         this.EnsureParsed();
         return data.w();
      }

      public void SetData(byte[] bytes, int length)
      {
         data.p(bytes, length);
         ((PgpPacket)this).MarkDirty();
      }

      public override int GetPacketTag()
      {
         return 2;
      }

      /// <summary>
      /// The name length byte comes after the format byte, so the header length is that length plus
      /// 4 bytes of other fixed fields.
      /// </summary>
      public int GetHeaderLength(byte[] header)
      {
         return (header[1] & 0xFF) + 4;
      }

      protected internal override void WriteBody(ByteBuffer2 target)
      {
         PgpPacket.WriteNumber(target, format, 1);

         // The name field is a length byte followed by the text, so names longer than 255 bytes do
         // not fit.
         if (this.fileName.w() <= 0)
         {
            PgpPacket.WriteNumber(target, 0, 1);
         }
         else
         {
            byte[] nameBytes = StringUtil2.GetUtf8Bytes(this.fileName.B());
            PgpPacket.WriteNumber(target, nameBytes.Length, 1);
            PgpPacket.WriteText(target, this.fileName.B());
         }

         // Stored in milliseconds and written as whole seconds, so sub-second precision is lost;
         // for example 1500 ms is written as 1.
         PgpPacket.WriteTimestamp(target, this.modificationTime);

         target.y(data.F(), data.w());
      }

      protected internal override void ReadBody()
      {
         format = this.ReadNumber(1);

         this.fileName.u();
         CopyBodyBytes(fileName, this.ReadNumber(1));

         this.modificationTime = ReadTimestamp();

         data.u();
         // A count of -1 takes every byte left in the body as data.
         this.CopyBytes(data, -1);
      }

      protected internal override void FillBuffer()
      {
         readOffset = 0;
         bufferedLength = 0;

         int count = 0;
         // A count of 0 or less leaves bufferedLength at 0, which readers treat as end of data.
         count = this.ReadChunk(buffer, 131072);
         if (count > 0)
         {
            bufferedLength = count;
         }
      }

      protected internal override void FlushBuffer()
      {
         WriteChunk(buffer, bufferedLength);
         bufferedLength = 0;
      }

      public override String ToString()
      {
         base.ToString();

         summaryBuffer.w("\r\n\tFormat: ");
         summaryBuffer.w(PgpHelper.GetLiteralFormatName(this.IsStreamed()));
         summaryBuffer.w("\r\n\tFilename: ");
         summaryBuffer.w(GetFileName());
         summaryBuffer.w("\r\n\tModification Date: ");
         PgpHelper.AppendFormattedDate(this.GetModificationTime(), "dd-MMM-yyyy HH:mm:ss", summaryBuffer);

         summaryBuffer.w("\r\n\tData: ");
         if (this.HasInput() || this.HasOutput())
         {
            summaryBuffer.w("[Dynamic Data]");
            if (this.HasInput())
            {
               summaryBuffer.w(", len = ");
               summaryBuffer.M(this.GetBodyLength());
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

         return summaryBuffer.B();
      }
   }
}
