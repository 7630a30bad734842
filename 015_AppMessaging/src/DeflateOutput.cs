using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Buffers compressed output to a stream and an optional sink; the twin of ZipBufferedOutput
    /// for the ByteStream writers.
    /// </summary>
    internal sealed class DeflateOutput : IDeflateOutput
    {
        /// <summary>
        /// Bytes from WriteByte sit in the 1000 byte buffer. Every other operation first flushes it
        /// with Write(null, 0, 0).
        /// </summary>
        internal long savedPosition;
        private ByteStream output;
        private IArchiveSink sink;
        internal int bufferCount;
        private bool closeOnFinish;
        internal ObjectList3 markNames = new ObjectList3();
        internal ObjectList3 markPositions = new ObjectList3();
        internal byte[] buffer = new byte[1000];
        public DeflateOutput(ByteStream stream, IArchiveSink sink)
        {
            output = stream;
            this.sink = sink;
        }
        public void SetCloseOnFinish(bool value)
        {
            this.closeOnFinish = value;
        }
        public void Write(byte[] data, int offset, int count)
        {
            // Buffered single bytes are flushed before new data so the output keeps its order.
            if (bufferCount != 0)
            {
                if (output != null)
                {
                    output.Write(buffer, 0, bufferCount);
                }
                if (sink != null)
                {
                    sink.Write(buffer, 0, bufferCount);
                }
                bufferCount = 0;
            }
            if (count != 0)
            {
                if (output != null)
                {
                    output.Write(data, offset, count);
                }
                if (sink != null)
                {
                    sink.Write(data, offset, count);
                }
            }
        }
        public void WriteByte(int value)
        {
            if (bufferCount == buffer.Length)
            {
                Write(null, 0, 0);
            }
            buffer[bufferCount++] = (byte)value;
        }
        public void Flush()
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
            if (output != null && this.closeOnFinish)
            {
                output.Close();
            }
        }
        public void SetComment(string name)
        { // Records a named position in the output
            // Marks are not recorded when a sink is present, because a rollback would leave the
            // sink's data out of step.
            if (output != null && sink == null)
            {
                Write(null, 0, 0);
                markNames.Add(name);
                markPositions.Add(output.Position);
            }
        }
        public bool HasEntry(string name)
        { // Seeks back to the most recent marker with the given name
            if (sink != null || output == null || !output.CanSeek)
            {
                return false;
            }
            Write(null, 0, 0);
            savedPosition = output.Position;
            for (int index = markNames.Size() - 1; index >= 0; index--)
            {
                if (((string)markNames.Get(index)).Equals(name))
                {
                    output.Seek((long)markPositions.Get(index), SeekOrigin.Begin);
                    return true;
                }
            }
            return false;
        }
        public void Reset()
        { // Moves back to the position saved before the last restore
            if (sink != null || output == null || !output.CanSeek)
            {
                return;
            }
            Write(null, 0, 0);
            output.Seek(savedPosition, SeekOrigin.Begin);
        }
        /// <summary>
        /// This is inverted: it returns true when the headers cannot be patched.
        /// </summary>
        public bool IsFinished()
        {
            return !(sink == null && output != null && output.CanSeek);
        }
    }
}
