namespace App.Messaging
{
	/// <summary>
	/// The GSS-API channel bindings (RFC 2744 3.11) that NTLM hashes for extended protection: no
	/// initiator or acceptor address, and the application data ("tls-server-end-point:" and the
	/// hash of the server certificate).
	/// </summary>
	internal sealed class ChannelBindingStruct
	{
		public byte[] ApplicationData = new byte[0];

		/// <summary>
		/// The structure as hashed: address types and lengths (all zero), then the length of the
		/// application data and the data, each number 4 bytes little-endian.
		/// </summary>
		public byte[] GetBytes()
		{
			LittleEndianPacketBuffer buffer = new LittleEndianPacketBuffer();
			buffer.AppendInt32(0);
			buffer.AppendInt32(0);
			buffer.AppendInt32(0);
			buffer.AppendInt32(0);
			buffer.AppendInt32(ApplicationData.Length);
			buffer.WriteBytes(ApplicationData);
			return buffer.GetBuffer();
		}
	}
}
