/*
 * Wraps a byte array with a movable read position and hands out copies of slices of it. Callers
 * set Position themselves, and ReadChunk copies from that position without advancing it. Each copy
 * ends with extra zero-filled bytes, as many as the padding given at construction.
 */
using System;

namespace App.Errors
{
    internal sealed class ByteChunkReader
    {
        private int chunkId;
        internal byte[] data;
        private int position;
        private int padding;
        private bool finished;

        public ByteChunkReader(int chunkId, byte[] data, int padding, bool finished)
        {
            this.chunkId = chunkId;
            this.data = data;
            this.position = 0;
            this.padding = padding;
            this.finished = finished;
        }

        public int ChunkId
        {
            get
            {
                return this.chunkId;
            }
        }

        public int Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
            }
        }

        public int Padding
        {
            get
            {
                return this.padding;
            }
        }

        public bool IsAtEnd
        {
            get
            {
                // Reports the end when the finished flag was set at construction or when the
                // position has reached the array length, so a reader built as finished is at its
                // end even with data left.
                return this.finished || this.position >= this.data.Length;
            }
        }

        public int Remaining
        {
            get
            {
                return Math.Max(0, this.data.Length - this.position);
            }
        }

        public byte[] ReadChunk(int count, byte[] fallback)
        {
            // An out-of-range position or a non-positive count returns the caller's fallback array
            // itself, not a copy.
            if (this.position <= -1 || this.position >= this.data.Length || count <= 0)
            {
                return fallback;
            }

            // The copy is clamped to the bytes left: with 10 bytes, position 8, count 5 and
            // padding 2, it copies 2 bytes into a 4-byte array.
            int length = Math.Min(count, this.data.Length - this.position);
            byte[] chunk = new byte[length + this.padding];
            Array.Copy(this.data, this.position, chunk, 0, length);
            return chunk;
        }
    }
}
