/*
 * Encodes characters into bytes in a given encoding, UTF-8 by default, passing each filled slice
 * of bytebuf to an IByteSink as soon as it is produced. Strings, char ranges and StringBuilder
 * contents all go through the same Convert loop, with the StringBuilder copied out 256 chars at a
 * time.
 */
using System;

namespace App.Messaging
{
    internal sealed class StreamEncoder
    {

        private IByteSink writer;
        private System.Text.Encoder encoder;
        private byte[] bytebuf;
        private char[] charbuf;

        public StreamEncoder(string characterEncoding, IByteSink writer) : this(4096, characterEncoding, writer)
        {
        }

        public StreamEncoder(int bufferSize, IByteSink writer) : this(bufferSize, "utf-8", writer)
        {
        }

        public StreamEncoder(int bufferSize, string characterEncoding, IByteSink writer)
        {
            // bufferSize sizes the byte buffer, which must hold at least one encoded character or
            // Convert throws.
            bytebuf = new byte[bufferSize];
            encoder = System.Text.Encoding.GetEncoding(StringUtil.NormalizeEncodingName(characterEncoding)).GetEncoder();
            this.writer = writer;
            charbuf = new char[256];
        }

        public void Write(string @string)
        {
            Write(@string.ToCharArray(), 0, @string.Length);
        }

        public void Write(char[] buffer, int offset, int length)
        {
            int restlen = length;
            bool finished = false;
            while (!finished)
            {
                int charsUsed = 0;
                int bytesUsed = 0;
                encoder.Convert(buffer, offset, restlen, bytebuf, 0, bytebuf.Length, false, out charsUsed, out bytesUsed, out finished);
                offset += charsUsed;
                restlen -= charsUsed;
                write(bytesUsed);
            }
        }

        public void WriteStringBuilder(System.Text.StringBuilder sb)
        {
            int offset = 0;
            while (offset < sb.Length)
            {
                // Example: 600 chars are sent as chunks of 256, 256 and 88.
                int restlen = System.Math.Min(sb.Length - offset, charbuf.Length);
                sb.CopyTo(offset, charbuf, 0, restlen);
                Write(charbuf, 0, restlen);
                offset += restlen;
            }
        }

        /// <summary>
        /// Each Write has already handed its bytes to the sink before returning, so this method has
        /// nothing of its own to push.
        /// </summary>
        public void Flush()
        {
        }

        private void write(int bytesUsed)
        {
            if (writer != null && bytesUsed > 0)
            {
                writer.Update(bytebuf, 0, bytesUsed);
            }
        }
    }
}
