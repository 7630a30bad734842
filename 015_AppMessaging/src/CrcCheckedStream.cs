/*
 * Wraps a byte stream so block reads pass through unchanged. When checkCrc is set, every chunk
 * read is also handed to a Crc32Calculator, and Close compares its result with the expected value.
 * Single-byte reads and Available are refused, so callers must use Read.
 */
namespace App.Messaging
{
	internal sealed class CrcCheckedStream : ByteStream2
	{
		internal ByteStream2 BaseStream;
		internal Crc32Calculator CrcCalculator;
		internal int ExpectedCrc;
		public CrcCheckedStream(ByteStream2 source, int expectedCrc, bool checkCrc)
		{
			BaseStream = source;
			// Without checkCrc no calculator is created, and both Read and Close then skip all
			// checking because they test it for null.
			if (checkCrc)
			{
				CrcCalculator = new Crc32Calculator();
				this.ExpectedCrc = expectedCrc;
			}
		}
		public  override int Available()
		{
			throw new System.IO.IOException("Method not supported");
		}
		public  override int ReadByte()
		{
			throw new System.IO.IOException("Method not supported");
		}
		public  override long Skip(long count)
		{
			return BaseStream.Skip(count);
		}
		public  override int Read(byte[] buffer, int offset, int count)
		{
			int read = BaseStream.Read(buffer, offset, count);
            if (CrcCalculator != null)
                CrcCalculator.fD(buffer, offset, read);
			return read;
		}
		public  override void  Close()
		{
			BaseStream.Close();
			// The expected value is widened through uint, so a negative int compares as its
			// unsigned 32-bit value. The base stream is already closed when the exception is
			// thrown.
			if (CrcCalculator != null && ((long) (uint) this.ExpectedCrc) != CrcCalculator.Pz())
				throw new MailException(127, "The CRC checksum is incorrect.");
		}
	}
}
