namespace DataAccess
{
	internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
	{
		/// <summary>
		/// Turns reading from the socket on or off (kept in state.IsComplete, which the connect step
		/// restores); the socket takes it at once only while connected.
		/// </summary>
		internal void ApplyDirtyState(bool value)
		{
			lock (CurrentValue)
			{
				state.IsComplete = value;
				if (state.Position == 2)
					transport.SetReload(value);
			}
		}

		/// <summary>
		/// Gives the socket the connection's line terminator, maximum line length and single-line
		/// mode once the connection is set up, replacing those the proxy handshake used.
		/// </summary>
		private void ApplyLineSettings()
		{
			transport.SetKeyBytes(buffer);
			transport.SetBufferSize(RowCount);
			transport.SetRecording(IsClosed);
		}
	}
}
