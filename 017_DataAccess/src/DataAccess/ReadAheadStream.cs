/*
 * Layers a pushback buffer over another ByteStream, so bytes handed to ReadBuffered come back from
 * later reads before any bytes from the wrapped stream. While the buffer holds bytes, reads drain
 * only the buffer, so one Read can return fewer bytes than requested even when the inner stream
 * has more. Available counts both sources.
 */
using System;

namespace DataAccess;

internal sealed class ReadAheadStream : ByteStream
{
    private int bufferOffset;

    /// <summary>
    /// Number of unread bytes starting at bufferOffset; zero sends reads to the base stream.
    /// </summary>
    private int bufferCount;

    private byte[] buffer;

    internal ReadAheadStream(ByteStream read, int capacity)
        : base(read)
    {
        buffer = new byte[capacity];
        bufferOffset = 0;
        bufferCount = 0;
    }

    public override int ReadByte()
    {
        int result;
        if (bufferCount > 0)
        {
            result = ReadBufferedByte();
        }
        else
        {
            result = base.ReadByte();
        }

        return result;
    }

    public override int Read(byte[] array, int offset, int count)
    {
        int result;
        if (bufferCount > 0)
        {
            result = ReadFromBuffer(array, offset, count);
        }
        else
        {
            result = base.Read(array, offset, count);
        }

        return result;
    }

    public override int Available()
    {
        checked
        {
            int num = bufferCount + base.Available();
            return num;
        }
    }

    private int ReadBufferedByte()
    {
        int result;
        checked
        {
            bufferCount--;
            result = buffer[bufferOffset++];
        }

        return result;
    }

    private int ReadFromBuffer(byte[] array, int offset, int count)
    {
        // Clamped to the buffered count, so with 2 bytes buffered and 5 requested, only 2 are
        // copied and returned.
        count = Math.Min(bufferCount, count);
        Array.Copy(buffer, bufferOffset, array, offset, count);
        checked
        {
            bufferOffset += count;
            bufferCount -= count;
            return count;
        }
    }

    public int ReadBuffered(byte[] array, int offset, int count)
    {
        // Compacts the unread bytes to the front so new ones go after them. For example, offset 3
        // with count 2 moves those bytes to indices 0 and 1, and the new bytes start at index 2;
        // pushed bytes are read after the older ones.
        Array.Copy(buffer, bufferOffset, buffer, 0, bufferCount);
        bufferOffset = 0;
        Array.Copy(array, offset, buffer, bufferCount, count);
        checked
        {
            bufferCount += count;
        }

        return count;
    }
}
