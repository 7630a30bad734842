/*
 * Collects incoming bytes in a buffer and passes chunks of a length held in state to the
 * overridable ProcessChunk. A state of zero means no chunk is awaited, so SetState must supply a
 * length before ReadChunk cuts anything.
 */
namespace DataAccess
{
    internal class ChannelBase
    {
        private int offset;
        private NetworkUtilities.ParseState state;
        private ByteBuffer6 buffer = new ByteBuffer6();

        public ChannelBase()
        {
            this.Reset();
        }

        public bool IsClear()
        {
            return (this.state.Value == 0);
        }

        public void Reset()
        {
            this.buffer.Clear();
            this.offset = 0;
            this.state.Value = 0;
        }

        public void SetState(int value)
        {
            this.state.Value = value;
        }

        /// <summary>
        /// Returns how many input bytes were taken. Each loop pass hands ProcessChunk a chunk of
        /// the current state length, so an override that calls SetState changes or stops later
        /// chunks.
        /// </summary>
        public int ReadChunk(byte[] data, int start, int count)
        {
            int position = start;
            this.buffer.Append(data, count);
            while ((this.state.Value > 0) && (count > 0))
            {
                int available = this.buffer.GetLength() - this.offset;
                // When the buffer holds too few bytes for the chunk, all input counts as consumed
                // and the bytes wait in the buffer for a later call.
                if (this.state.Value > available)
                {
                    position += count;
                    count = 0;
                    break;
                }
                // These are the input bytes that complete the chunk. For example, with an empty
                // buffer, state 4 and count 10, this gives 10+4+0-10 = 4, leaving count 6 and
                // offset 4.
                int consumed = count + this.state.Value + this.offset - this.buffer.GetLength();
                position += consumed;
                count -= consumed;
                int length = this.state.Value;
                this.ProcessChunk(this.buffer.GetBytes(), this.offset, length);
                this.offset += length;
            }
            return (position - start);
        }

        public virtual void ProcessChunk(byte[] data, int index, int length)
        {
        }

        internal sealed class EncodingHolder
        {
            internal MySQL.Core.MySqlCharset encoding;

            internal EncodingHolder()
            {
            }
        }
    }
}
