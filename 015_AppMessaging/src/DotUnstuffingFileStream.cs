/*
 * Reads a file through the base stream and doubles every "." that begins a line, so ".a\n.b" comes
 * out as "..a\n..b". Bytes read ahead of what the caller asked for stay in a private buffer for
 * the next call.
 */
using System;
namespace App.Messaging {
internal sealed class DotUnstuffingFileStream : StreamSource
{
    private const byte Dot = (byte) ('.');
    private const byte Newline = (byte) ('\n');

    private int position;
    private int available;

    private byte[] buffer = new byte[0];
    /// <summary>
    /// True at the start, so a dot as the very first byte of the file counts as beginning a line.
    /// </summary>
    private bool atLineStart = true;

    internal DotUnstuffingFileStream(String path) : base(path, "r")
    {
    }

    public override int ReadInto(byte[] destination, int offset, int count)
    {
        if (count > this.available)
        {
            byte[] previous = this.buffer;
            this.buffer = new byte[count];
            ArrayUtil.Copy(previous, this.position, this.buffer, 0, this.available);
            int read = base.ReadInto(this.buffer, this.available, count - this.available);
            if (read == -1)
            {
                if (this.available == 0)
                {
                    return -1;
                }
            }
            else
            {
                this.available += read;
            }
            this.position = 0;
        }
        int written = 0;
        int end = this.position + this.available;
        while (written < count && this.position < end)
        {
            // The dot is written here without advancing position; the next pass sees the same byte
            // with atLineStart now false and copies it, which produces the doubled dot.
            if (this.buffer[this.position] == Dot && this.atLineStart)
            {
                destination[offset + written++] = (byte) ('.');
                this.atLineStart = false;
            }
            else
            {
                this.atLineStart = (this.buffer[this.position] == Newline);
                destination[offset + written++] = this.buffer[this.position++];
            }
        }
        this.available = end - this.position;
        return written;
    }
}
}
