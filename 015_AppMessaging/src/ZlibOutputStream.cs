/*
 * Extends CompressedWriter to write a zlib-style stream: a two-byte header, then a checksum of all
 * uncompressed data passed to Write2, written as the trailer. The base class decides when the
 * header and trailer are written.
 */
using App.Messaging;
namespace App.Messaging {
    internal sealed class ZlibOutputStream : CompressedWriter
    {
        private static readonly byte[] Header = new byte[] { 0x78, 0x9C };
        private Adler32Checksum checksum = new Adler32Checksum();
        public ZlibOutputStream(ByteStream stream) : base(stream)
        {
        }
        public ZlibOutputStream(ByteStream stream, bool finish) : base(stream)
        {
            this.FinishWrite(finish);
        }
        public override void Write2(byte[] data, int offset, int count)
        {
            base.Write2(data, offset, count);
            // The base write comes first, so the checksum is updated only after it returns.
            this.checksum.Update(data, offset, count);
        }
        protected internal override void WriteHeader()
        {
            output.Write(ZlibOutputStream.Header, 0, 2);
        }
        protected internal override void WriteTrailer()
        {
            byte[] sum = this.checksum.GetValueBytes();
            output.Write(sum, 0, sum.Length);
        }
    }

}
