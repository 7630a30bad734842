/*
 * Exposes a DeflateInflateEngine as a readable ByteStream2. Read asks the engine for output, and
 * when it needs input, refills buffer from baseStream and passes it on through SetInputRange.
 * totalBytesRead counts bytes taken from baseStream, including those read by ReadHeaderByte,
 * ReadInt32 and ReadFooter, the helpers for data around the compressed stream. With verifyCrc, a
 * Crc32Calculator runs over every inflated byte, and Close compares it with the expected value.
 * Close then calls FinishStream if the engine has finished, and closes baseStream if asked.
 */
using System;
using System.IO;
using System.Linq;

namespace App.Messaging
{
    internal class ZlibInflateBase : ByteStream2, CountingStream
    {
        protected internal bool isClosed;
        protected internal DeflateInflateEngine decoder;
        /// <summary>
        /// Compressed input handed to the engine. FillBuffer overwrites it, so it is refilled only
        /// after the engine reports NeedsInput.
        /// </summary>
        protected internal byte[] buffer;
        protected internal int bytesRead;
        protected internal long totalBytesRead;
        protected internal IChunkReader checksum;
        internal int expectedCrc;
        protected internal bool closeUnderlying;
        protected internal ByteStream2 baseStream;
        /// <summary>
        /// When set, an empty refill makes Read return 0 instead of trying again.
        /// </summary>
        private bool stopOnEmpty;
        private bool finished;
        public void SetCloseUnderlying(bool value)
        {
            closeUnderlying = value;
        }
        private byte[] singleByte = new byte[1];
        public ZlibInflateBase(ByteStream2 input)
        {
            this.baseStream = input;
            decoder = new DeflateInflateEngine();
            this.bytesRead = 0;
            buffer = new byte[4096];
            this.isClosed = false;
        }
        public ZlibInflateBase(ByteStream2 input, DeflateInflateEngine engine, int bufferSize)
        {
            this.baseStream = input;
            decoder = engine;
            this.bytesRead = 0;
            buffer = new byte[bufferSize];
            expectedCrc = 0;
            this.isClosed = false;
        }
        public ZlibInflateBase(ByteStream2 input, DeflateInflateEngine engine, int bufferSize, int crc, bool verifyCrc)
        {
            this.baseStream = input;
            decoder = engine;
            this.bytesRead = 0;
            buffer = new byte[bufferSize];
            // Without verifyCrc, checksum stays null and Close skips the comparison.
            if (verifyCrc)
            {
                checksum = new Crc32Calculator();
                expectedCrc = crc;
            }
            this.isClosed = false;
        }
        public override int Available()
        {
            // Returns 1 while more output may follow. It is not a byte count.
            if (this.isClosed)
            {
                throw new System.IO.IOException("Input stream was already closed.");
            }
            if (decoder.IsStreamFinished())
            {
                return 0;
            }
            return 1;
        }
        public override void Close()
        {
            if (this.isClosed)
            {
                return;
            }
            // An expected value of zero skips the check. It is compared as unsigned 32 bits with
            // checksum.GetValue(). A mismatch throws before anything is closed.
            if (expectedCrc != 0 && checksum != null && (long) (uint) expectedCrc != checksum.GetValue())
            {
                throw new MailException(127, "The CRC checksum is incorrect.");
            }
            if (decoder.IsStreamFinished())
            {
                FinishStream();
            }
            if (closeUnderlying)
            {
                this.baseStream.Close();
            }
            this.isClosed = true;
        }
        public void MarkFinished(bool value)
        {
            finished = true;
        }
        protected internal int FillBuffer()
        {
            this.bytesRead = this.baseStream.Read(buffer, 0, buffer.Length);
            totalBytesRead += this.bytesRead;
            // After MarkFinished, an empty or ended read returns 0 without telling the engine.
            if (finished && this.bytesRead <= 0)
            {
                return 0;
            }
            // A negative count means baseStream ended, which is passed to the engine through
            // OnEndedEarly.
            if (this.bytesRead < 0)
            {
                decoder.OnEndedEarly();
            }
            else if (this.bytesRead > -1)
            {
                decoder.SetInputRange(buffer, 0, this.bytesRead);
            }
            return this.bytesRead;
        }
        public override int ReadByte()
        {
            if (Read(singleByte, 0, 1) > 0)
            {
                return singleByte[0] & 255;
            }
            return -1;
        }
        public override int Read(byte[] output, int offset, int count)
        {
            if (this.isClosed)
            {
                throw new System.IO.IOException("Input stream was already closed.");
            }
            if (offset < 0 || offset + count > output.Length)
            {
                throw new System.Exception("Array index out of bounds.");
            }
            while (true)
            {
                int inflated = decoder.Inflate(output, offset, count);
                if (checksum != null)
                {
                    // The checksum covers each chunk of produced bytes before they are returned.
                    checksum.Update(output, offset, inflated);
                }
                if (inflated > 0)
                {
                    return inflated;
                }
                // No output at the end of the stream gives -1, the end marker.
                if (decoder.IsStreamFinished())
                {
                    return -1;
                }
                // No output, not finished, and no need for input: the loop exits to the internal
                // error below.
                if (!decoder.NeedsInput())
                {
                    break;
                }
                try
                {
                    // Otherwise the loop inflates again using the newly filled input.
                    if (FillBuffer() == 0 && stopOnEmpty)
                    {
                        return 0;
                    }
                }
                catch (MailException ex)
                {
                    if (inflated > 0)
                    {
                        return inflated;
                    }
                    throw ex;
                }
            }
            throw new MailException(199, "Internal error.");
        }
        public override long Skip(long count)
        {
            byte[] scratch = new byte[1000];
            int read = 0;
            long requested = count;
            // Reads through a 1000-byte scratch array, so skipping 2500 reads 1000, 1000, then
            // 500. End of stream stops early, and the return is the count actually skipped.
            while ((read = Read(scratch, 0, (int) (count > 1000 ? 1000 : count))) > 0)
            {
                count -= read;
                if (count == 0)
                {
                    return requested;
                }
            }
            return requested - count;
        }
        public long GetBytesRead()
        {
            return totalBytesRead;
        }
        public void SetStopOnEmpty(bool value)
        {
            stopOnEmpty = value;
        }
        protected internal int ReadInt32()
        {
            byte[] bytes = new byte[4];
            for (int index = 0; index < 4; index++)
            {
                int value = this.baseStream.ReadByte();
                totalBytesRead++;
                if (value == -1)
                {
                    throw new System.IO.IOException("Could not read from underlying input stream.");
                }
                bytes[index] = (byte) value;
            }
            // Little-endian: bytes 01 02 03 04 give 0x04030201.
            return BytesToInt(bytes, 0, 4);
        }
        protected internal int BytesToInt(byte[] bytes, int offset, int length)
        {
            int result = 0;
            // Walks from the last byte down, so the first byte ends up least significant.
            for (int index = length - 1; index >= 0; index--)
            {
                result = (result << 8) + (bytes[offset + index] & 255);
            }
            return result;
        }
        protected internal virtual void FinishStream()
        {
        }
        protected internal void ReadHeaderByte()
        {
            // The byte's value is discarded; only its presence is checked.
            if (this.baseStream.ReadByte() == -1)
            {
                throw new MailException(102, "The header is invalid.");
            }
            totalBytesRead++;
        }
        protected internal byte[] ReadFooter(int length)
        {
            byte[] footer = new byte[length];
            // What decoder.ExtractBytes(length) returns fills the start of the footer. Only the
            // shortfall is read from baseStream, and each byte read is counted in totalBytesRead.
            byte[] remaining = decoder.ExtractBytes(length);
            ArrayUtil.Copy(remaining, 0, footer, 0, remaining.Length);
            if (remaining.Length < length)
            {
                try
                {
                    for (int index = remaining.Length; index < length; index++)
                    {
                        int value = this.baseStream.ReadByte();
                        totalBytesRead++;
                        if (value == -1)
                        {
                            throw new MailException(127, "The footer is truncated or absent.");
                        }
                        footer[index] = (byte) value;
                    }
                }
                catch (System.IO.IOException)
                {
                    // A read failure is reported the same way as a short footer, as MailException
                    // 127.
                    throw new MailException(127, "The footer is truncated or absent.");
                }
            }
            return footer;
        }
    }
}
