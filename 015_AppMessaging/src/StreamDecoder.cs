/*
 * Decodes bytes that may arrive in arbitrary chunks into characters in a given encoding, UTF-8 by
 * default, handing each batch of decoded characters to an ICharSink. A System.Text.Decoder carries
 * partial multi-byte sequences between Write calls. Bytes it leaves unconsumed are saved in
 * bytebuf and decoded first on the next Write. Complete(false), also reached through Flush, pushes
 * out whatever the decoder still holds and belongs after the last Write.
 */
using System;

namespace App.Messaging
{
    internal sealed class StreamDecoder
    {

        private ICharSink output;
        private System.Text.Decoder decoder;
        private byte[] bytebuf;
        private char[] charbuf;

        public StreamDecoder(string characterEncoding, ICharSink output) : this(4096, characterEncoding, output)
        {
        }

        public StreamDecoder(int bufferSize, ICharSink output) : this(bufferSize, "utf-8", output)
        {
        }

        public StreamDecoder(int bufferSize, string characterEncoding, ICharSink output)
        {
            this.output = output;
            this.decoder = System.Text.Encoding.GetEncoding(StringUtil.NormalizeEncodingName(characterEncoding)).GetDecoder();
            // bufferSize sizes only the char buffer; bytebuf stays null until some input is left
            // over.
            this.charbuf = new char[bufferSize];
        }

        public void Write(byte[] buffer, int offset, int length)
        {
            if (this.bytebuf != null)
            {
                this.DecodePending();
            }
            int restlen = length;
            bool finished = false;
            // Each pass fills at most charbuf.Length chars; for example, 10000 bytes of ASCII with
            // the default 4096 chars take passes of 4096, 4096 and 1808.
            while (!finished)
            {
                int bytesUsed = 0;
                int charsUsed = 0;
                decoder.Convert(buffer, offset, restlen, charbuf, 0, charbuf.Length, false, out bytesUsed, out charsUsed, out finished);
                offset += bytesUsed;
                restlen -= bytesUsed;
                write(charsUsed);
            }
            if (restlen > 0)
            {
                this.bytebuf = new byte[restlen];
                System.Array.Copy(buffer, offset, bytebuf, 0, restlen);
            }
            else
            {
                this.bytebuf = null;
            }
        }

        public void Flush()
        {
            Complete(false);
        }

        public void Complete(bool discard)
        {
            if (discard)
            {
                this.bytebuf = null;
            }
            else
            {
                byte[] dummy = new byte[0];
                bool finished = false;
                int bytesUsed;
                int charsUsed;
                // Passing flush=true on empty input makes the decoder emit, and then clear, any
                // bytes it still holds from an incomplete sequence at the end.
                decoder.Convert(dummy, 0, 0, charbuf, 0, charbuf.Length, true, out bytesUsed, out charsUsed, out finished);
                write(charsUsed);
            }
        }

        private void DecodePending()
        {
            bool finished = false;
            int bytesUsed;
            int charsUsed;
            decoder.Convert(bytebuf, 0, bytebuf.Length, charbuf, 0, charbuf.Length, false, out bytesUsed, out charsUsed, out finished);
            write(charsUsed);
        }

        private void write(int charsUsed)
        {
            // A null sink discards the output.
            if (output != null && charsUsed > 0)
            {
                output.OnChars(charbuf, 0, charsUsed);
            }
        }
    }
}
