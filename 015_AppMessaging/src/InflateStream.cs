/*
 * Ties an InflateDecoder to a ZlibInflateBase stream by registering the stream as the decoder's
 * owner at construction.
 */
using System.IO;

namespace App.Messaging
{
    internal sealed class InflateStream : ZlibInflateBase
    {
        public InflateStream(ByteStream2 input, InflateDecoder inflateDecoder, int bufferSize, int crc, bool verifyCrc) : base(input, inflateDecoder, bufferSize, crc, verifyCrc)
        {
            inflateDecoder.SetOwner(this);
        }
        /// <summary>
        /// Refills the compressed input buffer and ignores an IOException from the underlying read.
        /// </summary>
        public void TryFill()
        {
            try
            {
                FillBuffer();
            }
            catch (System.IO.IOException)
            {
            }
        }
    }
}
