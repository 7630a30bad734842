/*
 * Wraps another ByteStream and doubles each "." at the start of a line as bytes are read from
 * innerStream. Unread input and the line-start state carry across calls, and Flush is passed
 * straight to innerStream.
 */
namespace App.Messaging {
internal sealed class DotUnstuffingStream : ByteStream
{
    private const byte Dot = (byte) ('.');
    private const byte Newline = (byte) ('\n');

    private int position;
    private int available;
    internal ByteStream innerStream;

    private byte[] buffer = new byte[0];
    private bool atLineStart = true;

    internal DotUnstuffingStream(ByteStream inner)
    {
        this.innerStream = inner;
    }

    /// <summary>
    /// Goes through Read with a one-byte array, so single-byte reads take the same dot-doubling
    /// path and share its buffer and line state.
    /// </summary>
    public override int ReadByte()
    {
        byte[] single = new byte[1];
        if (this.Read(single, 0, 1) != -1)
        {
            return (single[0] & 255);
        }
        return -1;
    }

    public override int Read(byte[] destination, int offset, int count)
    {
        // The buffer is refilled only when the request exceeds what is left. It is regrown to
        // count, the leftover bytes are moved to its front, and the rest is filled from
        // innerStream. End of input returns -1 only once nothing buffered remains.
        if (count > this.available)
        {
            byte[] previous = this.buffer;
            this.buffer = new byte[count];
            ArrayUtil.Copy(previous, this.position, this.buffer, 0, this.available);
            int read = this.innerStream.Read(this.buffer, this.available, count - this.available);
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

    public override void Flush()
    {
        this.innerStream.Flush();
    }
}
}
