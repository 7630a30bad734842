/*
 * Deflates data into zlib format by writing the fixed two-byte header, the deflated body from the
 * base class, and a trailer holding the Adler-32 of all uncompressed input.
 */
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Stream that deflates a stream using the zlib format.
    /// </summary>
    internal sealed class ZlibOutputStream2 : ZlibDeflateBase
    {
        private Adler32Checksum2 adler = new Adler32Checksum2();
        public ZlibOutputStream2(ByteStream2 output) : base(output)
        {

        }
        public ZlibOutputStream2(ByteStream2 output, bool option) : base(output)
        {
            B(option);
        }
        public override void Write(byte[] data, int offset, int count)
        {
            base.Write(data, offset, count);
            // The checksum is updated with the caller's uncompressed bytes after the base class
            // has taken them.
            adler.Update(data, offset, count);
        }
        protected internal override void WriteHeader()
        {
            // 0x78 -- deflate with a 32K window, 0x9c -- default compression
            this.a.Write(header, 0, 2);
        }
        protected internal override void WriteTrailer()
        {
            // These bytes form the trailer, so they must come after all compressed data.
            byte[] checksum = adler.GetValueBytes();
            this.a.Write(checksum, 0, checksum.Length);
        }
        private static byte[] header = new byte[] { 0x78, unchecked((byte)0x9c) };
    }
}
