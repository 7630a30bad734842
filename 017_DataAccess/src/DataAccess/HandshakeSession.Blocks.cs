namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// Reads a list of entries behind a length of lengthSize bytes (extensions, key shares,
		/// certificate authorities): each entry is a type of typeSize bytes (none when 0) and a
		/// value with a length of valueLengthSize bytes. Returns the bytes read, the length
		/// included.
		/// </summary>
		private int ReadBlock(ByteBuffer3 buffer, int lengthSize, int typeSize, int valueLengthSize, ItemList types, ItemList values)
		{
			int length = (int)buffer.ReadInteger(lengthSize);
			int end = buffer.GetPosition() + length;
			while (buffer.GetPosition() < end)
			{
				if (typeSize > 0)
				{
					types.Add((int)buffer.ReadInteger(typeSize));
				}
				values.Add(buffer.ReadByteArray((int)buffer.ReadInteger(valueLengthSize)));
			}
			return lengthSize + length;
		}

		/// <summary>
		/// Reads a list of numbers of itemSize bytes behind a length of lengthSize bytes (groups,
		/// signature schemes, versions). Returns the bytes read, the length included.
		/// </summary>
		private int ReadSegment(ByteBuffer3 buffer, int lengthSize, int itemSize, ItemList items)
		{
			int length = (int)buffer.ReadInteger(lengthSize);
			for (int read = 0; read + itemSize <= length; read += itemSize)
			{
				items.Add((int)buffer.ReadInteger(itemSize));
			}
			return lengthSize + length;
		}
	}
}
