/*
 * Passes bulk reads through from Source, feeding each chunk into a CRC-32 when verification is on,
 * and compares the result with ExpectedCrc on Close. Only Read and Seek are supported, and the
 * check covers only the bytes read before Close.
 */
using System.IO;
using System.Runtime.CompilerServices;
using App.Messaging;

namespace App.Messaging
{
  internal sealed class CrcVerifyStream : ByteStream
  {
    internal ByteStream Source;

    internal Crc32 Crc;

    internal int ExpectedCrc;

    public CrcVerifyStream(ByteStream source, int expectedCrc, bool verify)
    {
      Source = source;
      // Crc stays null when verify is false, which turns off both the updates in Read and the
      // check in Close.
      if (verify)
      {
        Crc = new Crc32();
        ExpectedCrc = expectedCrc;
      }
    }

    public override int Available()
    {
      throw new IOException("Method not supported");
    }

    public override int ReadByte()
    {
      throw new IOException("Method not supported");
    }

    public override long Seek(long count)
    {
      return Source.Seek(count);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      int read = Source.Read(buffer, offset, count);
      if (Crc != null)
      {
        Crc.Update(buffer, offset, read);
      }
      return read;
    }

    public override void Close()
    {
      Source.Close();
      // ExpectedCrc is compared as unsigned, so a CRC with its top bit set still matches.
      if (Crc != null && (uint)ExpectedCrc != Crc.GetValue())
      {
        throw new CodedException(127, "The CRC checksum is incorrect.");
      }
    }
  }
}
