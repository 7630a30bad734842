/*
 * Exposes the window from start to start + length of a random-access reader as a forward-only byte
 * stream. Each read first seeks the reader to CurrentOffset, so several segments sharing one
 * reader don't disturb one another between calls.
 */
using System.Runtime.CompilerServices;
using App.Messaging;

namespace App.Messaging
{
  internal sealed class ArchiveSegmentStream : ByteStream
  {
    internal RandomAccessReader Reader;

    /// <summary>
    /// Next absolute position in the reader to read; it only grows and never passes EndOffset.
    /// </summary>
    internal long CurrentOffset;

    /// <summary>
    /// Absolute position just past the window; once CurrentOffset reaches it, reads report end of
    /// stream.
    /// </summary>
    internal long EndOffset;

    public ArchiveSegmentStream(RandomAccessReader reader, long start, long length)
    {
      Reader = reader;
      CurrentOffset = start;
      EndOffset = start + length;
    }

    public ArchiveSegmentStream(StreamSource source, long start, long length)
    {
      Reader = new RandomAccessReader(source);
      CurrentOffset = start;
      EndOffset = start + length;
    }

    public override int Available()
    {
      return (int)(EndOffset - CurrentOffset);
    }

    public override int ReadByte()
    {
      if (CurrentOffset == EndOffset)
      {
        return -1;
      }
      RandomAccessReader reader = Reader;
      long position = CurrentOffset;
      CurrentOffset = position + 1;
      reader.Seek(position);
      return Reader.ReadByte() & 0xFF;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      // Clamps count to the bytes left in the window; when none are left, it reports end of stream
      // with -1.
      if (count > EndOffset - CurrentOffset)
      {
        count = (int)(EndOffset - CurrentOffset);
        if (count == 0)
        {
          return -1;
        }
      }
      Reader.Seek(CurrentOffset);
      int read = Reader.Read(buffer, offset, count);
      if (read > 0)
      {
        CurrentOffset += read;
      }
      return read;
    }

    /// <summary>
    /// Moves forward without reading, clamped to the window, and returns the distance moved; a
    /// negative count moves nothing. Example: EndOffset 150, CurrentOffset 140, Seek(20) moves 10
    /// and returns 10.
    /// </summary>
    public override long Seek(long count)
    {
      if (count < 0)
      {
        return 0L;
      }
      if (count > EndOffset - CurrentOffset)
      {
        count = EndOffset - CurrentOffset;
      }
      CurrentOffset += count;
      return count;
    }
  }
}
