namespace DataAccess
{
	/// <summary>
	/// The little-endian byte order NativeBinaryBuffer reads and writes its fixed-width integers in,
	/// beside DefaultBufferBackend's big-endian one.
	/// </summary>
	internal sealed partial class StreamAdapter : BufferBackend
	{
		public override void WriteValue(long value, byte[] buffer, int offset, int size)
		{
			ByteConverter.WriteLittleEndian(value, buffer, offset, size);
		}

		public override long ReadValue(byte[] buffer, int offset, int size)
		{
			return ByteConverter.ReadTrailingLong(buffer, offset, size);
		}
	}
}
