/*
 * Sends zip output to an optional byte stream and an optional checksum sink, holding single bytes
 * from WriteByte in a 1000-byte buffer that every other call flushes first. Write(null, 0, 0) is
 * the internal "flush only" call used by FinishStream, Close and the marker methods. Named restore
 * points and seeking are available only when there is no checksum sink and the stream can seek;
 * RestoreToPoint saves the current position so Rewind can return to it.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Buffers zip output to a stream and an optional checksum sink.
    /// </summary>
    internal sealed class ZipBufferedOutput : ZipWriteSink
    {
        internal long savedPosition;
        private ByteStream2 output;
        private IZipChecksumSink checksumSink;
        /// <summary>
        /// Number of pending bytes at the front of buffer; these always belong before any data
        /// passed to the next Write.
        /// </summary>
        internal int bufferCount;
        private bool closeOnFinish;
        public void SetCloseUnderlying(bool value)
        {
            this.closeOnFinish = value;
        }
        internal ObjectList3 markNames = new ObjectList3();
        internal ObjectList3 markPositions = new ObjectList3();
        internal byte[] buffer = new byte[1000];
        public ZipBufferedOutput(ByteStream2 stream, IZipChecksumSink sink)
        {
            output = stream;
            checksumSink = sink;
        }
        public void Write(byte[] data, int offset, int count)
        {
            // Pending single bytes are flushed before the new data so output and checksum see
            // bytes in the order they were written.
            if (bufferCount != 0)
            {
                if (output != null)
                {
                    output.Write(buffer, 0, bufferCount);
                }
                if (checksumSink != null)
                {
                    checksumSink.WriteSilently(buffer, 0, bufferCount);
                }
                bufferCount = 0;
            }
            // A zero count, as in Write(null, 0, 0), only flushes, so data is never touched when
            // it is null.
            if (count != 0)
            {
                if (output != null)
                {
                    output.Write(data, offset, count);
                }
                if (checksumSink != null)
                {
                    checksumSink.WriteSilently(data, offset, count);
                }
            }
        }
        public void WriteByte(int value)
        {
            // The buffer is flushed only when full and a new byte arrives. For example, 1001 calls
            // write 1000 bytes on the last call and leave one byte buffered at index 0.
            if (bufferCount == buffer.Length)
            {
                if (output != null)
                {
                    output.Write(buffer, 0, buffer.Length);
                }
                if (checksumSink != null)
                {
                    checksumSink.WriteSilently(buffer, 0, buffer.Length);
                }
                bufferCount = 0;
            }
            buffer[bufferCount++] = (byte)value;
        }
        public void FinishStream()
        {
            Write(null, 0, 0);
            if (output != null)
            {
                output.Flush();
            }
        }
        public void Close()
        {
            Write(null, 0, 0);
            if ((output != null) && (this.closeOnFinish == true))
            {
                output.Close();
            }
        }
        public void MarkRestorePoint(string name)
        { // Records a named position in the output
            // Without a checksum sink, seeking back can't undo bytes already fed to it, so markers
            // are recorded only in this case; otherwise the call does nothing.
            if (output != null && checksumSink == null && output.BaseStream.CanSeek)
            {
                // Flushing first makes the recorded Position include bytes still held in the
                // buffer.
                Write(null, 0, 0);
                markNames.Add(name);
                markPositions.Add(output.BaseStream.Position);
            }
        }
        public bool RestoreToPoint(string name)
        { // Seeks back to the most recent marker with the given name
            if (checksumSink != null || output == null || !output.BaseStream.CanSeek)
            {
                return false;
            }
            Write(null, 0, 0);
            // The position before the seek is kept so Rewind can return to the end of the written
            // data.
            savedPosition = output.BaseStream.Position;
            // Searching from the last entry means the most recent marker wins when a name was
            // marked more than once; an unknown name returns false without seeking.
            for (int index = markNames.Size() - 1; index >= 0; index--)
            {
                if (((string)markNames.Get(index)).Equals(name))
                {
                    output.BaseStream.Seek((long)markPositions.Get(index), SeekOrigin.Begin);
                    return true;
                }
            }
            return false;
        }
        public void Rewind()
        { // Moves back to the position saved before the last restore
            if (checksumSink != null || output == null || !output.BaseStream.CanSeek)
            {
                return;
            }
            Write(null, 0, 0);
            output.BaseStream.Seek(savedPosition, SeekOrigin.Begin);
        }
        public bool IsSeekable()
        {
            if ((checksumSink == null) && (output != null) && output.BaseStream.CanSeek)
            {
                return false;
            }
            return true;
        }
    }
}
