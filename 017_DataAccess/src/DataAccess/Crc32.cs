namespace DataAccess
{
	/// <summary>
	/// The running CRC-32 of the zip streams (Crc322's): WriteBuffer adds bytes, GetLength gives
	/// the finished checksum, Reset starts over; CrcStep is the raw single-byte step the zip
	/// password keys use.
	/// </summary>
	internal sealed class Crc32
	{
		private Crc322 checksum = new Crc322();

		public void Reset()
		{
			checksum = new Crc322();
		}

		public long GetLength()
		{
			return checksum.GetValue();
		}

		public void WriteBuffer(byte[] buffer, int offset, int count)
		{
			checksum.Update(buffer, offset, count);
		}

		public static uint CrcStep(uint seed, byte value)
		{
			return Crc322.UpdateCrc(seed, value);
		}
	}
}
