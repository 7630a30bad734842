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
		public void Disconnect(bool wait)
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

		/// <summary>
		/// The local port to bind (a listener's port); it cannot change while connected.
		/// </summary>
		public virtual void SetIndex(int value)
		{
			lock (CurrentValue)
			{
				if (state.Position != 0 && state.Position != 3)
					throw new ProtocolException(106, "LocalPort cannot change while connected.");
				transport.SetPort(value);
			}
		}

		public virtual int GetStatus()
		{
			return transport.GetPort();
		}

		/// <summary>
		/// The local address to bind; while connected ResolvePath gives the one set here, if any,
		/// else the socket's.
		/// </summary>
		public virtual void SetPath(string value)
		{
			lock (CurrentValue)
			{
				if (state.Position != 0 && state.Position != 3)
					throw new ProtocolException(107, "LocalHost cannot change while connected.");
				CurrentToken = value;
				transport.SetLabel2(value == null ? string.Empty : value);
			}
		}

		public virtual string ResolvePath()
		{
			return state.Position == 2 && CurrentToken != null && CurrentToken.Length > 0 ? CurrentToken : transport.GetLabel();
		}
	}
}
