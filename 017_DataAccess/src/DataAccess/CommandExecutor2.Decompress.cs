/*
 * Decompresses one incoming chunk with the configured decoder, or returns it unchanged when no
 * decoder is set. For gzip input it first gathers chunks in a shared header buffer until the whole
 * gzip header can be skipped, then sets a parsed flag so later chunks go straight to the decoder.
 * Decoded output passes through the reusable Payload5 scratch array into an output buffer that is
 * emptied on every call.
 */
using System.Linq;
using System.Text;
using System.IO.Compression;

namespace DataAccess
{
    internal sealed partial class CommandExecutor2 : TransferChannel
    {
        /// <summary>
        /// a is the received chunk; when b is non-empty, b[0] is set to false each time the header
        /// is still incomplete and the chunk is returned undecoded.
        /// </summary>
        private byte[] Decompress(byte[] a, bool[] b)
        {
            bool canReport = b != null && b.Length > 0;

            if (this.options.Decoder == null)
            {
                return a;
            }

            if (this.options.Format == PagingDefaults.Gzip && !this.options.HeaderParsed)
            {
                // Appending before parsing lets a header split across chunks be re-parsed from
                // offset 0 on each call until it is complete.
                this.options.HeaderBuffer.Append(a);
                int pos = 0;
                byte[] header = this.options.HeaderBuffer.GetBytes();

                if (pos + 3 > header.Length)
                {
                    if (canReport)
                    {
                        b[0] = false;
                    }
                    return a;
                }

                // The bytes 31 and 139 are the gzip magic and 8 is the deflate method; any other
                // value throws.
                if (header[pos++] != 31 || header[pos++] != 139 || header[pos++] != 8)
                {
                    throw new ProtocolException(102, StringResolver.DecodeString(4L, null, 994091240, 1));
                }

                // The seven bytes are the flag byte, a four-byte modification time, the
                // extra-flags byte and the OS byte, all skipped below.
                if (pos + 7 > header.Length)
                {
                    if (canReport)
                    {
                        b[0] = false;
                    }
                    return a;
                }

                int flags = header[pos++];
                // Any reserved flag bit (5, 6 or 7, mask 224) causes the whole stream to be rejected.
                if ((flags & 224) != 0)
                {
                    throw new ProtocolException(102, StringResolver.DecodeString(6L, null, 994091245, 4));
                }
                pos += 4;
                pos++;
                pos++;

                if ((flags & 4) != 0)
                {
                    if (pos + 2 > header.Length)
                    {
                        if (canReport)
                        {
                            b[0] = false;
                        }
                        return a;
                    }
                    int low = header[pos++];
                    int high = header[pos++];
                    // The extra-field length is little-endian, so low 16 and high 1 give 16 + 256
                    // = 272 bytes to skip.
                    int extraLength = low + (high << 8);
                    if (pos + extraLength > header.Length)
                    {
                        if (canReport)
                        {
                            b[0] = false;
                        }
                        return a;
                    }
                    pos += extraLength;
                }

                if ((flags & 8) != 0)
                {
                    // Skips the zero-terminated file name; reaching the buffer end means more
                    // chunks are needed.
                    while (pos < header.Length && header[pos++] != 0)
                    {
                    }
                    if (pos >= header.Length)
                    {
                        if (canReport)
                        {
                            b[0] = false;
                        }
                        return a;
                    }
                }

                if ((flags & 16) != 0)
                {
                    // Skips the zero-terminated comment the same way.
                    while (pos < header.Length && header[pos++] != 0)
                    {
                    }
                    if (pos >= header.Length)
                    {
                        if (canReport)
                        {
                            b[0] = false;
                        }
                        return a;
                    }
                }

                if ((flags & 2) != 0)
                {
                    if (pos + 2 > header.Length)
                    {
                        if (canReport)
                        {
                            b[0] = false;
                        }
                        return a;
                    }
                    // The two header CRC bytes are skipped without being checked.
                    pos++;
                    pos++;
                }

                this.options.HeaderParsed = true;
                // Only bytes after the header reach the decoder, and the buffer is cleared so the
                // header is not parsed again.
                a = ByteConverter.SliceBytes(header, pos, header.Length - pos);
                this.options.HeaderBuffer.Clear();
            }

            this.options.Decoder.SetInput(a, 0, a.Length);
            int count = 0;
            // Inflate runs at least once and repeats while GetAvailable reports more, so output
            // larger than Payload5 is collected piece by piece.
            do
            {
                count = this.options.Decoder.Inflate(this.Payload5, 0, this.Payload5.Length);
                this.options.OutputBuffer.Write(this.Payload5, 0, count);
            }
            while (this.options.Decoder.GetAvailable() > 0);

            a = this.options.OutputBuffer.ToBytes();
            // Resetting after copying makes the next call start with empty output.
            this.options.OutputBuffer.Reset();
            return a;
        }
    }
}
