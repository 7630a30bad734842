/*
 * Streaming base for packets whose payload passes through rather than being held in the body. It
 * implements IPacketSource and IPacketSink itself, and sits between an input source or output sink
 * and its caller. Reading pulls input into a 131072-byte buffer through the subclass FillBuffer
 * and ReadChunk, and ReadNextLength follows new-format partial length headers as each chunk runs
 * out. Writing fills the same buffer, and FlushBuffer hands it to WriteChunk, which emits the
 * header and the fixed body first and then the data in partial-length chunks; Finish writes the
 * last chunk. Several members hide PgpPacket members of the same name but different meaning.
 */
namespace App.Messaging
{
   abstract class StreamPacket : PgpPacket, IPacketSource, IPacketSink
   {
      protected internal const int BufferSize = 131072;

      /// <summary>
      /// Bytes left in the current input chunk. A value of -1 means unbounded, and ReadChunk then
      /// applies no limit.
      /// </summary>
      private int remainingLength;

      /// <summary>
      /// Whether the current input chunk is partial, so another length header follows it. Set by
      /// this class's SetNewFormat and read back through Reset.
      /// </summary>
      private bool partialLength = false;

      private IPacketSource input = null;
      /// <summary>
      /// True until the first WriteChunk has emitted the header and the fixed body.
      /// </summary>
      private bool headerPending = true;

      private IPacketSink output = null;

      protected internal byte[] buffer = new byte[BufferSize];
      protected internal int readOffset;   // current position
      protected internal int bufferedLength;   // current length
      /// <summary>
      /// Output bytes not yet emitted in new format. They wait here until a full chunk is available
      /// or Finish writes the remainder.
      /// </summary>
      private ByteBuffer2 pendingChunks = new ByteBuffer2();

      public StreamPacket()
      {
         remainingLength = 0;
         partialLength = false;
         input = null;
         headerPending = true;
         output = null;
         readOffset = 0;
         bufferedLength = 0;
         pendingChunks.Reset();
      }

      public abstract int GetPacketTag();

      protected internal abstract void FillBuffer();

      protected internal abstract void FlushBuffer();

      public override bool IsStreamed()
      {
         return true;
      }

      /// <summary>
      /// Any negative length is stored as -1.
      /// </summary>
      public void SetRemainingLength(int length)
      {
         if (length < 0)
         {
            length = -1;
         }

         remainingLength = length;
      }

      /// <summary>
      /// Sets the partial-length flag, not the base format flag that IsNewFormat returns.
      /// </summary>
      public void SetNewFormat(bool value)
      {
         partialLength = value;
      }

      public void SetInput(IPacketSource source)
      {
         input = source;
      }
      public void SetOutput(IPacketSink sink)
      {
         output = sink;
      }

      /// <summary>
      /// Hides the base GetBodyLength; here it returns the remaining length of the input chunk.
      /// </summary>
      protected internal int GetBodyLength()
      {
         return remainingLength;
      }

      protected internal bool Reset()
      {
         return partialLength;
      }
      protected internal bool HasInput()
      {
         return input != null;
      }
      protected internal bool HasOutput()
      {
         return output != null;
      }

      protected internal IPacketSource GetInput()
      {
         return input;
      }

      public int GetStreamVersion()
      {
         return 1;
      }

      /// <summary>
      /// Refills the buffer when it is used up, and returns -1 once FillBuffer yields nothing.
      /// </summary>
      public int ReadByte()
      {
         int value = -1;

         if (readOffset >= bufferedLength)
         {
            FillBuffer();
            if (bufferedLength == 0)
            {
               return value;
            }
         }

         value = buffer[readOffset++] & 0xFF;

         return value;
      }

      /// <summary>
      /// Reads the first byte through ReadByte, so end of input gives -1, then copies in
      /// buffer-sized steps. A smaller count comes back when input ends early.
      /// </summary>
      public int ReadBytes(byte[] data, int count)
      {
         int read = ReadByte();
         if (read == -1)
         {
            return read;
         }

         data[0] = (byte)read;
         read = 1; count--;

         int chunk = 0;
         while (count > 0)
         {
            if (readOffset >= bufferedLength)
            {
               FillBuffer();
               if (bufferedLength == 0)
               {
                  return read;
               }
            }
            chunk = (count < bufferedLength - readOffset) ? count : (bufferedLength - readOffset);
            PgpHelper.CopyBytes(buffer, readOffset, data, read, chunk);
            count -= chunk;
            readOffset += chunk;
            read += chunk;
         }

         return read;
      }

      /// <summary>
      /// Only rewinds the read offset. PgpPacket.MarkDirty is hidden by this method and must be
      /// reached through a cast.
      /// </summary>
      public void MarkDirty()
      {
         readOffset = 0;
      }

      /// <summary>
      /// Copies into the buffer and flushes the whole chain each time the buffer is full.
      /// </summary>
      public void WriteBytes(byte[] data, int count)
      {
         int offset = 0;
         while (count > 0)
         {
            if (bufferedLength >= BufferSize)
            {
               FlushAll();
            }

            int chunk = PgpHelper.MinOf(count, BufferSize - bufferedLength);
            PgpHelper.CopyBytes(data, offset, buffer, bufferedLength, chunk);
            bufferedLength += chunk;
            offset += chunk;
            count -= chunk;
         }
      }

      public void WriteByte(int value)
      {
         if (bufferedLength >= BufferSize)
         {
            FlushAll();
         }

         buffer[bufferedLength++] = (byte)(value & 0xFF);
      }

      /// <summary>
      /// Flushes this buffer and then the output, so output must be set.
      /// </summary>
      public void FlushAll()
      {
         FlushBuffer();
         this.output.FlushAll();
      }

      /// <summary>
      /// The last chunk must follow every partial chunk. So leftover pending bytes are written here
      /// with a normal length, after the final flush and the OnFinish hook. The output is finished
      /// only when closeOutput is true.
      /// </summary>
      public void Finish(bool closeOutput)
      {
         FlushAll();
         OnFinish();

         if (pendingChunks.CountBytes() > 0)
         {
            ByteBuffer2 lengthBytes = new ByteBuffer2();
            PgpPacket.WriteLength(lengthBytes, pendingChunks.CountBytes(), false);
            this.output.WriteBytes(lengthBytes.GetBuffer(), lengthBytes.CountBytes());
            this.output.WriteBytes(pendingChunks.GetBuffer(), pendingChunks.CountBytes());
            pendingChunks.Reset();
         }
         if (closeOutput)
         {
            this.output.Finish(closeOutput);
         }
      }

      /// <summary>
      /// Reads at most the remaining chunk length. It returns -1 when the bounded chunk is used up
      /// or input ends, and throws 105 when no input is set. When a bounded chunk reaches 0, the
      /// next length header is read so the following call continues.
      /// </summary>
      protected internal int ReadChunk(byte[] data, int count)
      {
         int read = -1;
         if (this.input == null)
         {
            throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
         }
         if (this.GetBodyLength() >= 0)
         {
            count = PgpHelper.MinOf(count, this.GetBodyLength());
         }
         if (count <= 0)
         {
            return read;
         }

         read = input.ReadBytes(data, count);
         if (read < 0)
         {
            return read;
         }
         if (this.GetBodyLength() >= 0)
         {
            this.SetRemainingLength(this.GetBodyLength() - read);
            if (this.GetBodyLength() == 0)
            {
               ReadNextLength();
            }
         }

         return read;
      }


      protected internal virtual void OnFinish()
      {
      }

      /// <summary>
      /// The first call writes the header byte and the fixed body from GetBody, sized by
      /// base.GetBodyLength because this class's GetBodyLength is the input chunk length. In new
      /// format the body is queued in pendingChunks ahead of the data, and each full 131072 bytes
      /// queued goes out behind a partial length header while the rest waits. In old format the
      /// body and data are written raw, with no lengths.
      /// </summary>
      protected internal void WriteChunk(byte[] data, int count)
      {
         if (headerPending)
         {
            ByteBuffer2 header = new ByteBuffer2();
            this.WritePacketHeader(header);
            output.WriteBytes(header.GetBuffer(), header.CountBytes());
            pendingChunks.Reset();
            if (this.IsNewFormat())
            {
               pendingChunks.SetFromStart(GetBody(), base.GetBodyLength());
            }
            else
            {
               output.WriteBytes(GetBody(), base.GetBodyLength());
            }
            headerPending = false;
         }

         if (this.IsNewFormat())
         {
            pendingChunks.SetFromStart(data, count);
            while (pendingChunks.CountBytes() > BufferSize)
            {
               ByteBuffer2 lengthBytes = new ByteBuffer2();
               PgpPacket.WriteLength(lengthBytes, BufferSize, true);
               output.WriteBytes(lengthBytes.GetBuffer(), lengthBytes.CountBytes());
               output.WriteBytes(pendingChunks.GetBuffer(), BufferSize);
               pendingChunks.RemoveHead(BufferSize);
            }
            return;
         }
         this.output.WriteBytes(data, count);
      }

      /// <summary>
      /// Runs only for a partial chunk in new format with an input set. It reads the first length
      /// byte, asks ParseLength how many more follow, reads those, and sets the new chunk length
      /// and partial flag; EOF at any point throws 105. A next byte of 100 starts a final 100-byte
      /// chunk, after which no further header is read.
      /// </summary>
      private void ReadNextLength()
      {
         if (!this.IsNewFormat() || !Reset() || !HasInput())
         {
            return;
         }

         byte[] header = new byte[5];

         int value = 0;
         value = this.input.ReadByte();
         if (value < 0) // unexpected EOF
         {
            throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
         }
         header[0] = (byte)value;
         int extraBytes = PgpPacket.ParseLength(header, this.IsNewFormat(), true);
         for (int index = 0; index < extraBytes; index++)
         {
            value = this.input.ReadByte();
            if (value < 0)
            {
               throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
            }
            header[index + 1] = (byte)value;
         }

         int length = PgpPacket.ParseLength(header, this.IsNewFormat(), false);
         SetRemainingLength(length);
         SetNewFormat(PgpPacket.IsPartialLengthByte(header[0]));
      }

      /// <summary>
      /// Writes only the tag byte, no length. New format sets 0xC0 plus a 6-bit tag, so tag 11
      /// gives 0xCB. Old format puts a 4-bit tag in bits 2..5 with length type 3, giving 0xAF for
      /// tag 11, a type that ParseLength maps to -1.
      /// </summary>
      private void WritePacketHeader(ByteBuffer2 header)
      {
         int first = 0x80;
         if (this.IsNewFormat()) // new format
         {
            first |= 0x40;
            first |= GetTag() & 0x3F;
            header.AppendByte((byte)(first & 0xFF));
         }
         else
         {
            first |= (GetTag() & 0x0F) << 2;
            first |= 0x03;
            header.AppendByte((byte)(first & 0xFF));
         }
      }
   }
}
