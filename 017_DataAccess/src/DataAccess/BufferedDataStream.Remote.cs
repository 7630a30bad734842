namespace DataAccess
{
	internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
	{
		/// <summary>
		/// Set when the transport can take more data (the ready-to-send event), cleared when it
		/// cannot.
		/// </summary>
		private bool ready;

		/// <summary>
		/// The remote host, as the accepted socket's address or the host set before connecting.
		/// </summary>
		public string GetText2()
		{
			return PendingInput;
		}

		/// <summary>
		/// The remote port.
		/// </summary>
		public int GetCursor()
		{
			return PacketId;
		}

		/// <summary>
		/// Position 2 is the connected state: data flows in both directions only there.
		/// </summary>
		public bool IsOpen()
		{
			return state.Position == 2;
		}

		/// <summary>
		/// Disconnects; with wait set the call returns only once the transport has closed.
		/// </summary>
		public void Commit(bool wait)
		{
			Load(false, wait);
		}

		/// <summary>
		/// Sends the bytes to the peer through the transport.
		/// </summary>
		public void WriteWithBuffer(byte[] data, int offset, int length, int flags)
		{
			transport.WriteBlock(data, offset, length, flags);
		}
	}
}
