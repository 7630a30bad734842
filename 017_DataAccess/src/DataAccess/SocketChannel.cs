using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DataAccess
{
	/// <summary>
	/// The TCP socket under a connection (the transport a BufferedDataStream creates): it connects to
	/// the remote host, or takes over the socket a listener accepted, applies the socket options,
	/// receives into the channel's ring buffer and sends. SocketTransportHandler routes its events to
	/// the connection. 015's TcpSocketConnection is its twin on 015's channel.
	/// </summary>
	internal abstract class SocketChannel : BufferedSocketChannel, ISettingsStore
	{
		protected BufferedDataStream Options;
		private string remoteHost = string.Empty;
		private IPAddress remoteAddress;
		private int remotePort;
		private string localHost = string.Empty;
		private IPAddress localAddress;
		private int localPort;
		private bool useIPv6;
		private int ipVersion;
		private bool debug;
		private bool lingerEnabled = true;
		private int lingerTime;
		private bool keepAlive;
		private bool outOfBandInline;
		private int keepAliveTime;
		private int keepAliveInterval;
		private int receiveBufferSize = 65536;
		private int sendBufferSize = 65536;
		// Set while a send runs, so OnClose waits for it before shutting the send side.
		private bool sending;

		public SocketChannel(BufferedDataStream stream, Socket socket, object state)
			: base(stream, socket, state)
		{
		}

		public string GetLabel()
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null)
					return ((IPEndPoint)ActiveSocket.LocalEndPoint).Address.ToString();
				return localHost.Length > 0 ? localHost : Dns.GetHostName();
			}
		}

		public void SetLabel2(string value)
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null)
					throw new ProtocolException(107, "LocalHost cannot change while connected.");
				localHost = value == null ? string.Empty : value;
				localAddress = localHost.Length == 0 ? null : NetworkHelper.ResolveAddress(localHost, useIPv6);
			}
		}

		public int GetPort()
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null)
					return ((IPEndPoint)ActiveSocket.LocalEndPoint).Port;
				return localPort;
			}
		}

		public void SetPort(int value)
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null)
					throw new ProtocolException(106, "LocalPort cannot change while connected.");
				localPort = value;
			}
		}

		public string GetHostName()
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
					return ((IPEndPoint)ActiveSocket.RemoteEndPoint).Address.ToString();
				return remoteHost;
			}
		}

		/// <summary>
		/// A literal address is taken as it is; a name is resolved at once, to the family of
		/// UseIPv6. With IP version 2 the family follows the remote address.
		/// </summary>
		public void SetHostName(string value)
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null)
					throw new ProtocolException(101, "RemoteHost cannot change while connected.");
				remoteHost = value == null ? string.Empty : value;
				remoteAddress = null;
				if (remoteHost.Length == 0)
					return;
				if (!IPAddress.TryParse(remoteHost, out remoteAddress))
					remoteAddress = NetworkHelper.ResolveAddress(remoteHost, useIPv6);
				if (ipVersion == 2)
				{
					useIPv6 = NetworkHelper.IsIPv6(remoteAddress);
					if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
						localAddress = null;
				}
			}
		}

		public int GetTimeoutSeconds()
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
					return ((IPEndPoint)ActiveSocket.RemoteEndPoint).Port;
				return remotePort;
			}
		}

		public void SetTimeoutSeconds(int value)
		{
			lock (CurrentValue)
			{
				if (ActiveSocket != null)
					throw new ProtocolException(100, "RemotePort cannot change while connected.");
				remotePort = value;
			}
		}

		public bool GetEnabled() { return IsActive(); }
		public bool GetVerbose() { return debug; }
		public void SetVerbose(bool value) { debug = value; }
		public bool GetStrict() { return useIPv6; }

		public void SetStrict(bool value)
		{
			useIPv6 = value;
			ipVersion = value ? 1 : 0;
		}

		public int GetRetryCount() { return ipVersion; }

		/// <summary>
		/// 0 is IPv4, 1 IPv6, 2 the family of the remote address (a listener then takes both).
		/// </summary>
		public void SetRetryCount(int value)
		{
			if (value < 0 || value > 2)
				throw new ProtocolException(0, "Invalid IPVersion value.");
			ipVersion = value;
			useIPv6 = value != 0;
		}

		public bool GetPriority() { return lingerEnabled; }
		public void SetPriority(bool value) { lingerEnabled = value; }
		public int GetLevel() { return lingerTime; }
		public void SetLevel(int value) { lingerTime = value; }
		public bool IsQuiet() { return outOfBandInline; }
		public void SetQuiet(bool value) { outOfBandInline = value; ApplyOptions(false); }
		public bool IsBlocking() { return Blocking; }
		public void SetBlocking(bool value) { Blocking = value; }
		public bool IsAsync() { return keepAlive; }
		public void SetAsync(bool value) { keepAlive = value; ApplyOptions(false); }
		public int GetWindow() { return keepAliveTime; }
		public void SetWindow(int value) { keepAliveTime = value; ApplyOptions(false); }
		public int GetDepth() { return keepAliveInterval; }
		public void SetDepth(int value) { keepAliveInterval = value; ApplyOptions(false); }
		public int GetOffsetValue() { return receiveBufferSize; }
		public void SetOffsetValue(int value) { receiveBufferSize = value; ApplyOptions(false); }
		public int GetChunkSize() { return sendBufferSize; }
		public void SetChunkSize(int value) { sendBufferSize = value; ApplyOptions(false); }
		public bool IsSigned() { return GetReadPending(); }

		/// <summary>
		/// Sends urgent (out-of-band) data on the connected socket.
		/// </summary>
		public void SetData(byte[] data)
		{
			if (data != null && data.Length != 0 && GetCount())
				ActiveSocket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
		}

		/// <summary>
		/// Takes over the accepted socket, or binds and connects a new one to the remote host on a
		/// worker; the connected socket then gets its options and starts receiving.
		/// </summary>
		protected override void OnOpen()
		{
			Owner.PendingException = null;
			ReadPosition = ScanPosition = SendPosition = 0;
			ConnectionState = 0;
			if (PendingSocket != null)
			{
				ActiveSocket = PendingSocket;
				PendingSocket = null;
			}
			else
			{
				if (remoteAddress == null)
					throw new ProtocolException(102, "The RemoteHost address is invalid.");
				if (localAddress == null)
					localAddress = useIPv6 ? IPAddress.IPv6Any : IPAddress.Any;
				ActiveSocket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			}
			Socket socket = ActiveSocket;
			if (socket.Connected)
				Connected(socket);
			else
				Task.Run(() => Connect(socket));
		}

		private void Connect(Socket socket)
		{
			try
			{
				socket.Bind(new IPEndPoint(localAddress, localPort));
				socket.Connect(new IPEndPoint(remoteAddress, remotePort));
			}
			catch (Exception e)
			{
				LastError = new ProtocolException(e, 700, e.Message);
			}
			Connected(socket);
		}

		private void Connected(Socket socket)
		{
			lock (CurrentValue)
			{
				if (socket != ActiveSocket)
					return;
				if (socket.Connected)
				{
					ApplyOptions(true);
					ConnectionState = 1;
					Closing = Paused = true;
					Shutdown();
					Reload();
				}
				else
				{
					Cleanup();
					HandleError(LastError);
					LastError = null;
				}
				NetworkHelper.PulseAll(CurrentValue);
			}
		}

		private void ApplyOptions(bool all)
		{
			Socket socket = ActiveSocket;
			if (socket == null)
				return;
			try
			{
				if (all)
				{
					socket.Blocking = Blocking;
					socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0);
					socket.LingerState = lingerEnabled ? new LingerOption(lingerTime != 0, lingerTime) : new LingerOption(true, 0);
				}
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, outOfBandInline);
				if (keepAlive && (keepAliveTime > 0 || keepAliveInterval > 0))
				{
					// On, idle time and interval in milliseconds (2 h and 1 s when unset), the
					// layout of KeepAliveValues.
					byte[] values = new byte[12];
					BitConverter.GetBytes(1u).CopyTo(values, 0);
					BitConverter.GetBytes((uint)(keepAliveTime > 0 ? keepAliveTime : 7200000)).CopyTo(values, 4);
					BitConverter.GetBytes((uint)(keepAliveInterval > 0 ? keepAliveInterval : 1000)).CopyTo(values, 8);
					socket.IOControl(IOControlCode.KeepAliveValues, values, null);
				}
				else
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
				if (receiveBufferSize > 2048)
					socket.ReceiveBufferSize = receiveBufferSize;
				if (sendBufferSize > 2048)
					socket.SendBufferSize = sendBufferSize;
			}
			catch (Exception)
			{
				// An option the platform refuses keeps the socket's own value.
			}
		}

		/// <summary>
		/// Starts one receive when none is outstanding (Paused) and the ring has room; the bytes go
		/// to the ring, or to Scratch while a TLS channel is attached, and then to ReceiveLoop.
		/// </summary>
		public override void Release()
		{
			lock (CurrentValue)
			{
				if (!Paused || ActiveSocket == null)
					return;
				int count = GetAvailableCount();
				if (count <= 0)
					return;
				Paused = false;
				byte[] target = ReceiveBuffer;
				int offset = SendPosition;
				if (ActiveRequest != null)
				{
					target = Scratch;
					offset = 0;
					count = Scratch.Length;
				}
				Socket socket = ActiveSocket;
				try
				{
					SocketAsyncEventArgs args = new SocketAsyncEventArgs();
					args.SetBuffer(target, offset, count);
					args.UserToken = socket;
					args.Completed += Received;
					if (!socket.ReceiveAsync(args))
						Task.Run(() => Received(this, args));
				}
				catch (Exception e)
				{
					ReplaceSink(new ProtocolException(e));
					try
					{
						SetPair(false, false);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Received(object sender, SocketAsyncEventArgs args)
		{
			lock (CurrentValue)
			{
				if (args.UserToken != (object)ActiveSocket)
					return;
				SocketError code = args.SocketError;
				if (code != SocketError.Success && Enabled)
				{
					// A connection closed or aborted by either side is an error only during a send.
					bool closed = code == SocketError.OperationAborted || code == SocketError.NetworkReset || code == SocketError.ConnectionAborted || code == SocketError.ConnectionReset;
					if (!closed || sending)
						LastError = new ProtocolException(new SocketException((int)code));
				}
				ReceiveLoop(args.BytesTransferred);
			}
		}

		/// <summary>
		/// Sends the bytes; with waitAll every byte, waiting for the socket to take them. Flags 1
		/// marks the caller's own data; other sends are reported through SetIndexedBytes.
		/// </summary>
		public override void Send(byte[] data, int offset, int count, int flags, bool waitAll)
		{
			Socket socket = ActiveSocket;
			sending = true;
			Sequence = 0;
			try
			{
				while (count > 0)
				{
					lock (CurrentValue)
					{
						if (LastError != null)
							throw LastError;
						ThrowPending();
						if (socket == null || socket != ActiveSocket)
							throw new ProtocolException(1117, "Not connected.");
					}
					int sent;
					try
					{
						sent = socket.Send(data, offset, count, SocketFlags.None);
					}
					catch (SocketException e)
					{
						if (e.ErrorCode != 10035)
						{
							ProtocolException error = new ProtocolException(e);
							lock (CurrentValue)
							{
								sending = false;
								if (socket.Connected)
								{
									OnClose();
									DetachSink(error);
								}
							}
							throw error;
						}
						if (!waitAll)
						{
							OnIdle();
							throw new ProtocolException(135, "Operation would block.");
						}
						while (!socket.Poll(1000, SelectMode.SelectWrite))
							Owner.GetCount();
						continue;
					}
					Owner.CheckTimeout(sent);
					if (flags != 1)
					{
						byte[] part = new byte[sent];
						Array.Copy(data, offset, part, 0, sent);
						SetIndexedBytes(sent, part);
					}
					lock (CurrentValue)
					{
						LastActivityTicks = TimeHelper.GetUnixTimeMilliseconds();
						ByteRate += sent;
					}
					Sequence += sent;
					offset += sent;
					count -= sent;
					if (!waitAll)
						break;
				}
				Closing = true;
			}
			finally
			{
				sending = false;
			}
		}

		/// <summary>
		/// Shuts down both directions (after a running send) and closes the socket; the ring empties.
		/// </summary>
		protected override void OnClose()
		{
			Paused = false;
			Socket socket = ActiveSocket;
			if (socket != null)
			{
				try
				{
					if (socket.Connected)
					{
						socket.Shutdown(SocketShutdown.Receive);
						while (sending && ConnectionState == 1)
							Owner.GetCount();
						socket.Shutdown(SocketShutdown.Send);
					}
				}
				catch (Exception e)
				{
					ReplaceSink(new ProtocolException(e));
				}
				try
				{
					socket.Close();
				}
				catch (Exception e)
				{
					ReplaceSink(new ProtocolException(e));
				}
				ActiveSocket = null;
			}
			ReadPosition = ScanPosition = SendPosition = 0;
			ConnectionState = 0;
		}

		/// <summary>
		/// A type key of the string decoders (ResultSetReader).
		/// </summary>
		internal sealed class CallbackState
		{
		}
	}
}
