/*
 * Passes constant 11 to SymmetricStream and keeps final blocks in its own buffer, bypassing the
 * base WriteFinalBlock.
 */
namespace DataAccess
{
    internal sealed class ChunkedStream : SymmetricStream
    {
        private ByteBuffer6 buffer = new ByteBuffer6();
        public ChunkedStream(object source, object options) : base(source, options, 11) { }
        public override void Reset()
        {
            base.Reset();
            // Emptied on reset so blocks appended earlier are not kept.
            this.buffer.Clear();
        }
        public override void WriteFinalBlock(byte[] data)
        {
            this.buffer.Append(data);
        }
        static ChunkedStream() => QueryNormalizer2.RegisterResourceResolver();
    }
}
