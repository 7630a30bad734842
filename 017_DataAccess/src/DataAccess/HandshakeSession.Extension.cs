namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>Writes a typed, length-prefixed block of bytes to the buffer.</summary>
		/// <param name="buffer">The buffer to write to.</param>
		/// <param name="type">The type code written first.</param>
		/// <param name="data">The bytes to write.</param>
		/// <param name="lengthSize">The size of the inner length prefix: 1 for one byte, otherwise two bytes.</param>
		private void WriteBytes(ByteBuffer3 buffer, int type, byte[] data, int lengthSize)
		{
			buffer.WriteInt16(type);
			// Outer length covers the inner prefix plus data, e.g. 10 data bytes with a one-byte
			// prefix gives 11; the type code and this field are not counted.
			buffer.WriteInt16(data.Length+lengthSize);
			// Any lengthSize other than 1 writes a two-byte prefix, so the outer length then adds
			// 2.
			if (lengthSize == 1)
			{
				buffer.WriteInt8(data.Length);
			}
			else
			{
				buffer.WriteInt16(data.Length);
			}
			buffer.WriteBytes(data);
		}
	}
}
