/*
 * Inflates a zlib-wrapped deflate stream, checking the two-byte header either in the constructor
 * or on the first Read, and feeding every inflated byte into a running Adler-32. VerifyChecksum
 * compares that running value with the four trailer bytes, so it only matches once all data has
 * been read.
 */
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Stream that inflates a stream using the zlib format.
    /// </summary>
    internal sealed class ZlibInputStream : ZlibInflateBase
    {
        private bool headerRead;
        private Adler32Checksum2 adler;
        public ZlibInputStream(ByteStream2 input) : this(input, true)
        {

        }
        public ZlibInputStream(ByteStream2 input, bool readHeader) : base(input, new DeflateInflateEngine(), 4096)
        {
            adler = new Adler32Checksum2();
            if (readHeader)
            {
                ReadZlibHeader();
            }
        }
        public void ReadZlibHeader()
        {
            // A result of -1 from either read is treated as input ending inside the header.
            int first = c.Pb();
            // first byte of header: compression method and window size
            if (first == -1)
            {
                throw new IOException("The ZLIB header is invalid.");
            }
            int second = c.Pb();
            // second byte of header: check bits and dictionary flag
            if (second == -1)
            {
                throw new IOException("The ZLIB header is invalid.");
            }
            // The low four bits must give compression method 8 (deflate). Any first byte above 127
            // has a window field above 7, which is rejected.
            if ((first & 0xF) != 8)
            {
                throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
            }
            if (first > 127)
            {
                throw new IOException("Unsupported LZ77 window size.");
            }
            if ((second & 32) == 32)
            {
                throw new IOException("Dictionaries are not supported.");
            }
            // The two bytes read as a big-endian number must divide by 31. For example, 0x78 0x9C
            // gives 30876, which is 31 × 996.
            if ((((first << 8) + second) % 31) != 0)
            {
                throw new IOException("FCHECK value is incorrect.");
            }
            U += 2;
            headerRead = true;
        }
        /// <summary>
        /// Passing false makes the next Read parse a header again. Passing true skips header
        /// parsing entirely.
        /// </summary>
        public void SetHeaderRead(bool value)
        {
            headerRead = value;
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!headerRead)
            {
                ReadZlibHeader();
            }
            int read = base.Read(buffer, offset, count);
            if (read > 0)
            {
                // The checksum covers the inflated output, not the compressed input, and only the
                // bytes actually returned.
                adler.Update(buffer, offset, read);
            }
            return read;
        }
        protected internal override void VerifyChecksum()
        {
            byte[] expected = N(TrailerSize);
            byte[] actual = adler.GetValueBytes();
            // Each expected byte is compared in order, and the first difference throws error 127.
            for (int index = 0; index < expected.Length; index++)
            {
                if (expected[index] != actual[index])
                {
                    throw new MailException(127, "The Adler-32 checksum is incorrect.");
                }
            }
        }

        private static int TrailerSize = 4;
    }
}
