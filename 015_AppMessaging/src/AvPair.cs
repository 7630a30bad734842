namespace App.Messaging
{
	/// <summary>
	/// One AV_PAIR of the NTLM target information (MS-NLMP 2.2.2.1): an id, and data of the length
	/// given. Id 0 (MsvAvEOL) ends the list.
	/// </summary>
	internal sealed class AvPair
	{
		public int Id;

		public byte[] Data;

		/// <summary>The MsvAvEOL pair that ends a list.</summary>
		public AvPair() : this(0, new byte[0])
		{
		}

		public AvPair(int id, byte[] data)
		{
			Id = id;
			Data = data;
		}

		/// <summary>Reads the next pair from the target information (little-endian).</summary>
		public AvPair(PacketBuffer reader)
		{
			Id = reader.ReadInt16Next() & 0xFFFF;
			int length = reader.ReadInt16Next() & 0xFFFF;
			Data = reader.ReadExactBytes(length);
		}

		public byte[] GetBytes()
		{
			LittleEndianPacketBuffer buffer = new LittleEndianPacketBuffer();
			buffer.AppendInt16((short)Id);
			buffer.AppendInt16((short)Data.Length);
			buffer.WriteBytes(Data);
			return buffer.GetBuffer();
		}
	}
}
