/*
 * Builds a zlib-style compressed stream in steps, and each call returns only the bytes produced by
 * that call. The two-byte header goes in front of the first output, and input is checksummed and
 * then fed to a deflating transform. Callers pass data to CompressAll or CompressRange, may call
 * Flush to push out pending bytes, and end with Finish. Finish flushes, finalizes the transform
 * and appends the checksum trailer. The header flag, checksum and transform persist across calls,
 * so one instance serves one stream.
 */
using System.IO;
namespace App.Messaging {
    internal sealed class ZlibCompressor
    {
        /// <summary>
        /// Emitted once, ahead of any compressed bytes of the stream.
        /// </summary>
        private static readonly byte[] Header = new byte[] { 0x78, 0x9C };
        private byte[] buffer;
        private TransformBase deflater;
        private bool headerWritten;
        private Adler32Checksum checksum = new Adler32Checksum();
        public ZlibCompressor()
        {
            // Scratch area shared by DrainOutput and Flush, so a single drain returns at most 4096
            // bytes.
            this.buffer = new byte[4096];
            this.deflater = new LzMatchFinder();
        }
        public void SetLevel(int level)
        {
            // Only an LzMatchFinder transform takes a level; with any other transform the call
            // does nothing.
            if (this.deflater is LzMatchFinder)
            {
                ((LzMatchFinder)this.deflater).SetLevel(level);
            }
        }
        private int DrainOutput(ByteBuffer4 output)
        {
            int i = this.deflater.Transform(this.buffer, 0, this.buffer.Length);
            if (i > 0)
            {
                output.AppendRange(this.buffer, 0, i);
            }
            return i;
        }
        public byte[] CompressAll(byte[] data)
        {
            return this.CompressRange(data, 0, data.Length);
        }
        public byte[] CompressRange(byte[] data, int offset, int count)
        {
            ByteBuffer4 result = new ByteBuffer4();
            if (!this.headerWritten)
            {
                this.WriteHeader(result);
                this.headerWritten = true;
            }
            // The checksum covers the raw input, not the compressed bytes, and accumulates across
            // calls until the trailer is written.
            this.checksum.Update(data, offset, count);
            while (count > 0)
            {
                // Input goes to the transform in slices of at most 1000 bytes, so a count of 2500
                // is fed as 1000, 1000 and 500.
                int chunk = (count < 1000) ? count : 1000;
                this.deflater.SetInput(data, offset, chunk);
                while (!this.deflater.IsInputConsumed())
                {
                    // A drain that yields nothing while input remains would loop forever, so it is
                    // reported as an error.
                    if (this.DrainOutput(result) <= 0 && !this.deflater.IsInputConsumed())
                    {
                        throw new IOException("Failed to deflate input.");
                    }
                }
                offset += chunk;
                count -= chunk;
            }
            return result.ToArray();
        }
        public byte[] Finish()
        {
            ByteBuffer4 result = new ByteBuffer4();
            if (!this.headerWritten)
            {
                this.WriteHeader(result);
            }
            // Pending output is pushed out before finishing mode is set, so it precedes the final
            // block.
            result.Append(this.Flush());
            this.deflater.MarkFinishing();
            while (!this.deflater.IsFlushed())
            {
                this.DrainOutput(result);
            }
            this.WriteTrailer(result);
            return result.ToArray();
        }
        public byte[] Flush()
        {
            ByteBuffer4 result = new ByteBuffer4();
            this.deflater.MarkDone();
            while (!this.deflater.IsIdle())
            {
                if (this.DrainOutput(result) <= 0 && !this.deflater.IsIdle())
                {
                    throw new CodedException(0xC7, "Unable to deflate all input.");
                }
            }
            // Once the transform is idle, the bytes it still holds are copied out, up to the
            // buffer length.
            int remaining = this.deflater.FlushRemaining(this.buffer, 0, this.buffer.Length);
            result.AppendRange(this.buffer, 0, remaining);
            return result.ToArray();
        }
        private void WriteHeader(ByteBuffer4 output)
        {
            output.AppendRange(ZlibCompressor.Header, 0, 2);
        }
        private void WriteTrailer(ByteBuffer4 output)
        {
            byte[] sum = this.checksum.GetValueBytes();
            output.AppendRange(sum, 0, sum.Length);
        }
    }

}
