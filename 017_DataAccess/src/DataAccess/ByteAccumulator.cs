/*
 * Collects bytes written one at a time into an internal array that grows on demand, and returns a
 * copy holding only the bytes written. The field state.Depth is both the next write position and
 * the count of bytes held. WriteByte and ToArray therefore depend on EnsureCapacity keeping the
 * buffer at least Depth long.
 */
namespace DataAccess
{
    using MelmeTro.core.j2cs;
    using MelmeTro.Formatters;
    using System;

    internal sealed class ByteAccumulator

    {
        private byte[] buffer;
        private string encodingName;
        private int marker;
        private QueryCommand2.StateFlags state;

        static ByteAccumulator()
        {

            QueryNormalizer2.RegisterResourceResolver();

        }

        internal ByteAccumulator()
        {

            this.encodingName = SessionWriter.GetWebName(Converter.DefaultEncoding(), 776, 816);

            this.state.IsActive = false;

            this.buffer = new byte[0x100];

            this.marker = -1;

        }

        internal ByteAccumulator WriteByte(byte value)
        {

            this.EnsureCapacity(1);

            // Stores at the current Depth and then advances it, so Depth stays equal to the number
            // of bytes written.
            this.buffer[this.state.Depth++] = value;

            return this;

        }

        private void EnsureCapacity(int extra)

        {

            int num = this.state.Depth + extra;

            if (this.buffer.Length >= num)
            {

                return;

            }

            Array grown;
            // The new size is the needed length plus a quarter: Depth 256 and extra 1 give 257 +
            // 64 = 321 bytes.
            grown = new byte[num + (num / 4)];

            TimeHelper.CopyBlock(this.buffer, 0, grown, 0, this.state.Depth);

            this.buffer = (byte[])grown;

            if (!this.state.IsActive)

            {

                return;

            }

            sha1hash.CollectGarbage('\u0080', 228);

        }

        internal byte[] ToArray()

        {

            // The result is sized to Depth rather than to the buffer, so spare capacity is left
            // out.
            Array baseArray = new byte[this.state.Depth];

            TimeHelper.CopyBlock(this.buffer, 0, baseArray, 0, this.state.Depth);

            return (byte[])baseArray;

        }

    }

}
