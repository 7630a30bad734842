/*
 * Wraps a TCP socket as a buffered messaging connection: it holds endpoint and socket-option
 * settings, opens the connection, receives into the base class's ring buffer and sends with
 * blocking or non-blocking behaviour. Host names given to the setters are resolved on a background
 * task while the caller pumps host events until an address or an error appears. DoConnect creates
 * or adopts the socket and hands off to OnSocketConnected on a task, which binds and connects;
 * OnConnectContinue then applies the stored options and starts reading. The socket object doubles
 * as an identity token, so callbacks from a replaced or closed socket return without acting.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace App.Messaging
{
internal sealed class TcpSocketConnection :
	BufferedSocketChannel,
	IConnection
{
	/// <summary>
	/// Identity token of the remote resolution in flight; ResolveRemoteHost acts only if the token
	/// it was given is still this one.
	/// </summary>
	private object remoteResolveToken;
	/// <summary>
	/// Address used by DoConnect; stays null until a literal parses or resolution succeeds, and
	/// DoConnect throws while it is null.
	/// </summary>
	private IPAddress remoteAddress;
	private object localResolveToken;
	/// <summary>
	/// Null means "any": DoConnect replaces it with the IPv4 or IPv6 wildcard that matches useIPv6.
	/// </summary>
	private IPAddress localAddress;
	private int remotePort;
	private bool useIPv6;
	/// <summary>
	/// Takes 0, 1 or 2 (SetIPVersion rejects anything else); with 2, useIPv6 follows the family of
	/// the remote address each time it is parsed or resolved.
	/// </summary>
	private int ipVersion;
	private int localPort;
	private int lingerTime;
	private bool debug;
	private bool keepAlive;
	private int keepAliveTime;
	private int keepAliveInterval;
	/// <summary>
	/// True while OnSocketConnected is binding and connecting, so DoReset skips the shutdown calls
	/// on a socket that has not connected yet.
	/// </summary>
	private bool isConnecting;
	/// <summary>
	/// Host text exactly as passed to SetRemoteHost, returned by GetRemoteHost while no socket
	/// exists.
	/// </summary>
	private string RemotehostAsGiven = "";
	private string LocalhostAsGiven = "";
	/// <summary>
	/// Defaults are 64 KiB when PlatformLevel() is below 6 and 1 MiB otherwise; the send default
	/// below is 64 KiB or 256 KiB under the same test.
	/// </summary>
	private int receiveBufferSize = EmptyArrays.PlatformLevel() < 6 ? 65536 : 1048576;
	private int sendBufferSize = EmptyArrays.PlatformLevel() < 6 ? 65536 : 262144;
	private bool lingerEnabled = true;

	/// <summary>
	/// Adopts an already existing socket through the base class; DoConnect then either uses
	/// pendingSocket or creates a new socket.
	/// </summary>
	internal TcpSocketConnection(ChannelHost grantor, Socket existingSocket, object state) : base(grantor, existingSocket, state)
	{
	}
	/// <summary>Gets the address of the remote host we are, or will, connect with.</summary>
	public string GetRemoteHost()
	{
		lock (SyncRoot)
		{
			// A live endpoint takes priority over the configured text, so once connected this
			// reports the resolved numeric address, not the name that was set.
			if (socket != null && socket.RemoteEndPoint != null)
			{
				try
				{
					return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
				}
				catch (Exception ex)
				{
					throw new CodedException(ex);
				}
			}
			return RemotehostAsGiven;
		}
	}
	/// <summary>Sets the address of the remote host we will connect with.</summary>
	/// <param name="value">The name or IP Address of the remote host.</param>
	public void SetRemoteHost(string value)
	{
		lock (SyncRoot)
		{
			// Changing the host is refused while any socket object exists, connected or still
			// connecting.
			if (socket != null)
			{
				throw new CodedException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
			}
			RemotehostAsGiven = value != null ? value : "";
			remoteAddress = null;
			if (RemotehostAsGiven.Length == 0)
			{
				return;
			}
			// An IP literal needs no lookup. For example, "::1" with ipVersion 2 sets useIPv6 to
			// true and drops an IPv4 localAddress so both ends share one family.
			if (IPAddress.TryParse(RemotehostAsGiven, out remoteAddress))
			{
				if (ipVersion == 2)
				{
					useIPv6 = (remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
					if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
					{
						localAddress = null;
					}
				}
				return;
			}
			remoteAddress = null;
			// A fresh token per call ensures a resolver started by an earlier call finds a
			// mismatch and returns without touching remoteAddress.
			remoteResolveToken = new object();
			try
			{
				host.GetDate();
				Task.Run(() => ResolveRemoteHost(remoteResolveToken));
				// Blocks this caller, pumping host events, until the resolver sets remoteAddress
				// or records host.pendingError; the token is cleared afterwards in every case.
				while (remoteAddress == null && host.pendingError == null)
				{
					host.DoEvents();
				}
			}
			finally
			{
				remoteResolveToken = null;
			}
		}
	}
	/// <summary>Gets the port number of the remote host we are, or will, connect with.</summary>
	public int GetRemotePort()
	{
		lock (SyncRoot)
		{
			if (socket != null && socket.RemoteEndPoint != null)
			{
				try
				{
					return ((IPEndPoint)socket.RemoteEndPoint).Port;
				}
				catch (Exception ex)
				{
					throw new CodedException(ex);
				}
			}
			return remotePort;
		}
	}
	/// <summary>Gets the address our TCP connection is bound to.</summary>
	public string GetLocalHost()
	{
		lock (SyncRoot)
		{
			if (socket != null && socket.LocalEndPoint != null)
			{
				try
				{
					return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
				}
				catch (Exception ex)
				{
					throw new CodedException(ex);
				}
			}
			if (LocalhostAsGiven.Length > 0)
			{
				return LocalhostAsGiven;
			}
			// With nothing bound and nothing configured, the machine's own host name is reported
			// instead of an empty string.
			return Dns.GetHostName();
		}
	}
	/// <summary>Sets the address our TCP connection should bind.</summary>
	/// <param name="value">The name or IP Address to bind to TCP connections.</param>
	public void SetLocalHost(string value)
	{
		lock (SyncRoot)
		{
			if (socket != null)
			{
				string message = "Cannot change the LocalHost at this time. A connection is in progress.";
				throw new CodedException(ErrCodeOneOneOneNine, message);
			}
			if (value == null)
			{
				value = "";
			}
			LocalhostAsGiven = value;
			localAddress = null;
			if (LocalhostAsGiven.Length == 0)
			{
				return;
			}
			// A literal address is stored directly; names go through ResolveLocalHost with the
			// same token-and-pump wait as SetRemoteHost.
			if (IPAddress.TryParse(LocalhostAsGiven, out localAddress))
			{
				return;
			}
			localResolveToken = new object();
			try
			{
				host.GetDate();
				Task.Run(() => ResolveLocalHost(localResolveToken));
				while (localAddress == null && host.pendingError == null)
				{
					host.DoEvents();
				}
			}
			finally
			{
				localResolveToken = null;
			}
		}
	}
	/// <summary>Gets the TCP port number to which our TCP connection is bound.</summary>
	public int GetLocalPort()
	{
		lock (SyncRoot)
		{
			if (socket != null && socket.LocalEndPoint != null)
			{
				try
				{
					return ((IPEndPoint)socket.LocalEndPoint).Port;
				}
				catch (Exception ex)
				{
					throw new CodedException(ex);
				}
			}
			return localPort;
		}
	}
	/// <summary>Sets the port number of the remote host we will connect with.</summary>
	/// <param name="value">The TCP port number of the remote host.</param>
	public void SetRemotePort(int value)
	{
		lock (SyncRoot)
		{
			// Unlike the host setters this throws only when a socket exists; the port is read by
			// OnSocketConnected at bind and connect time.
			if (socket == null)
			{
				remotePort = value;
			}
			else
			{
				string message = "Cannot change the RemotePort at this time. A connection is in progress.";
				throw new CodedException(100, message);
			}
		}
	}
	/// <summary>Sets the port number our TCP connection should bind.</summary>
	/// <param name="value">The TCP port to bind to TCP connection.</param>
	public void SetLocalPort(int value)
	{
		lock (SyncRoot)
		{
			if (socket != null)
			{
				string message = "Cannot change the LocalPort at this time. A connection is in progress.";
				throw new CodedException(106, message);
			}
			localPort = value;
		}
	}
	/// <summary>Sets the IP version is used by this connection. If true, the protocol supports both IPv4 and IPv6. Otherwise, only IPv4 is supported.</summary>
	public void SetUseIPv6(bool value)
	{
		useIPv6 = value;
		// Maps true to ipVersion 1 and false to 0, so calling this discards a previous setting of
		// 2.
		ipVersion = (value ? 1 : 0);
	}
	/// <summary>Gets the IP version is used by this connection. If true, the protocol supports both IPv4 and IPv6. Otherwise, only IPv4 is supported.</summary>
	public bool GetUseIPv6()
	{
		return useIPv6;
	}
	/// <summary>Sets the IP version is used by this connection.</summary>
	public void SetIPVersion(int value)
	{
		if (value != 0 && value != 1 && value != 2)
		{
			throw new Exception("Invalid IPVersion value.");
		}
		ipVersion = value;
		// Both 1 and 2 enable IPv6 here; with 2 the flag is later rewritten to match the remote
		// address family.
		useIPv6 = (value == 1 || value == 2);
	}
	/// <summary>Gets the IP version is used by this connection.</summary>
	public int GetIPVersion()
	{
		return ipVersion;
	}
	/// <summary>Returns the size of the receive buffer.</summary>
	public int GetFreeSpace()
	{
		lock (SyncRoot)
		{
			return buffer.Length;
		}
	}
	/// <summary>Sets the size, in bytes, of receive buffer.</summary>
	public void SetReceiveBufferSize(int value)
	{
		lock (SyncRoot)
		{
			// Rejected only on a connected socket; a socket that exists but is not connected has
			// the OS option changed immediately.
			if (socket != null && socket.Connected)
			{
				throw new CodedException(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
			}
			if (socket != null)
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
			}
			receiveBufferSize = value;
			// Both arrays are reallocated at the new size, so any bytes still held in the old
			// buffers are lost.
			buffer = new byte[value];
			scratchBuffer = new byte[value];
		}
	}
	/// <summary>Sets the size, in bytes, of receive buffer.</summary>
	public void ApplyReceiveBufferSize(int value)
	{
		lock (SyncRoot)
		{
			// Unlike SetReceiveBufferSize, this never reallocates the managed buffers; it pushes
			// values above 2048 to a connected socket, ignores OS failures and stores the value
			// either way, and ApplySocketOptions applies it at the next connect.
			if (socket != null && socket.Connected)
			{
				try
				{
					if (value > 2048)
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
					}
				}
				catch
				{
				}
			}
			receiveBufferSize = value;
		}
	}
	/// <summary>Gets number of bytes currently configured as the receive buffer size.</summary>
	public int GetReceiveBufferSize()
	{
		lock (SyncRoot)
		{
			return receiveBufferSize;
		}
	}
	/// <summary>Sets the size, in bytes, of send buffer.</summary>
	public void ApplySendBufferSize(int value)
	{
		lock (SyncRoot)
		{
			// Values of 2048 or less are stored but not pushed to the socket, matching the
			// threshold ApplySocketOptions uses.
			if (socket != null && socket.Connected)
			{
				try
				{
					if (value > 2048)
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
					}
				}
				catch
				{
				}
			}
			sendBufferSize = value;
		}
	}
	/// <summary>Gets number of bytes currently configured as the send buffer size.</summary>
	public int GetSendBufferSize()
	{
		lock (SyncRoot)
		{
			return sendBufferSize;
		}
	}
	/// <summary>Sets if urgent data are sent and received in the normal data stream.</summary>
	public void SetOutOfBandInline(bool value)
	{
		lock (SyncRoot)
		{
			// Applies only to a connected socket and stores nothing, so a value set before
			// connecting has no effect.
			if (IsConnectedState())
			{
				try
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, (value ? 1 : 0));
				}
				catch (Exception ex)
				{
					string message = "Could not set OutOfBand: " + ex.Message;
					throw new CodedException(202, message);
				}
			}
		}
	}
	/// <summary>Gets if urgent data are sent and received in the normal data stream.</summary>
	public bool GetOutOfBandInline()
	{
		lock (SyncRoot)
		{
			// Reports false whenever there is no connected socket, whatever was set before.
			if (!IsConnectedState())
			{
				return false;
			}
			return (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
		}
	}
	/// <summary>Sets if lingering is used.</summary>
	public void SetLingerEnabled(bool value)
	{
		lock (SyncRoot)
		{
			if (socket != null && socket.Connected)
			{
				try
				{
					// A true value with lingerTime 0 turns lingering off, keeping the ordinary
					// graceful close; a true value with a time lingers that many seconds; a false
					// value means linger on with zero timeout, which makes Close reset the
					// connection at once.
					LingerOption optionValue = null;
					if (value)
					{
						if (lingerTime == 0)
						{
							optionValue = new LingerOption(false, 0);
						}
						else
						{
							optionValue = new LingerOption(true, lingerTime);
						}
					}
					else
					{
						optionValue = new LingerOption(true, 0);
					}
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, optionValue);
				}
				catch
				{
				}
			}
			// The flag is stored even when the socket call fails or no socket exists, and
			// ApplySocketOptions uses it at connect time.
			lingerEnabled = value;
		}
	}
	/// <summary>Gets if lingering is used.</summary>
	public bool GetLingerEnabled()
	{
		lock (SyncRoot)
		{
			return lingerEnabled;
		}
	}
	/// <summary>Sets the linger time if lingering is used.</summary>
	public void SetLingerTime(int value)
	{
		lingerTime = value;
		// Re-running the linger setter pushes the new time to a connected socket right away.
		SetLingerEnabled(lingerEnabled);
	}
	/// <summary>Gets the linger time if lingering is used.</summary>
	public int GetLingerTime()
	{
		lock (SyncRoot)
		{
			return lingerTime;
		}
	}
	/// <summary>Sets if keep-alives are sent.</summary>
	public void ApplyKeepAlive(bool value)
	{
		lock (SyncRoot)
		{
			if (socket != null && socket.Connected)
			{
				try
				{
					// Timing values need the IOControl form, whose 12-byte block holds three
					// 32-bit values: on/off, idle time in ms, probe interval in ms. For example,
					// keepAliveTime 0 and keepAliveInterval 500 give 1, 7200000 (two hours) and
					// 500.
					if (value && (keepAliveTime > 0 || keepAliveInterval > 0))
					{
						byte[] array = new byte[12];
						BitConverter.GetBytes((uint)(value ? 1u : 0u)).CopyTo(array, 0);
						BitConverter.GetBytes((uint)((keepAliveTime > 0) ? keepAliveTime : 7200000)).CopyTo(array, 4);
						BitConverter.GetBytes((uint)((keepAliveInterval > 0) ? keepAliveInterval : 1000)).CopyTo(array, 8);
						socket.IOControl(IOControlCode.KeepAliveValues, array, null);
					}
					else
					{
						// Without timing values, or when disabling, only the plain on/off option
						// is set and the OS keeps its own timings.
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
					}
				}
				catch
				{
				}
			}
			keepAlive = value;
		}
	}
	/// <summary>Gets if keep-alives are sent.</summary>
	public bool GetKeepAlive2()
	{
		lock (SyncRoot)
		{
			return keepAlive;
		}
	}
	/// <summary>Sets the Keep-Alive time.</summary>
	public void SetKeepAliveTime(int value)
	{
		lock (SyncRoot)
		{
			keepAliveTime = value;
			// A positive time turns keep-alive on; setting it to 0 turns it off only if the
			// interval is also 0 and keep-alive was not already on.
			ApplyKeepAlive(value > 0 || keepAliveInterval > 0 || keepAlive);
		}
	}
	/// <summary>Gets the Keep-Alive time.</summary>
	public int GetKeepAliveTime()
	{
		lock (SyncRoot)
		{
			return keepAliveTime;
		}
	}
	/// <summary>Sets the Keep-Alive interval.</summary>
	public void SetKeepAliveInterval(int value)
	{
		lock (SyncRoot)
		{
			keepAliveInterval = value;
			// Mirrors SetKeepAliveTime: a positive interval enables keep-alive with the stored
			// time, or the two-hour default when the time is 0.
			ApplyKeepAlive(keepAliveTime > 0 || value > 0 || keepAlive);
		}
	}
	/// <summary>Gets the Keep-Alive interval.</summary>
	public int GetKeepAliveInterval()
	{
		lock (SyncRoot)
		{
			return keepAliveInterval;
		}
	}
	/// <summary>Sets the debug option of the socket.</summary>
	public void SetDebug(bool value)
	{
		lock (SyncRoot)
		{
			if (socket != null && socket.Connected)
			{
				try
				{
					socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
				}
				catch
				{
				}
			}
			debug = value;
		}
	}
	/// <summary>Gets the debug option of the socket.</summary>
	public bool GetDebug()
	{
		lock (SyncRoot)
		{
			return debug;
		}
	}
	/// <summary>Sets if this connection is blocking.</summary>
	public void SetBlocking(bool value)
	{
		lock (SyncRoot)
		{
			if (IsConnectedState())
			{
				socket.Blocking = value;
			}
			// The stored default is what ApplySocketOptions writes to each new socket at connect
			// time.
			defaultBlocking = value;
		}
	}
	/// <summary>Gets if this connection is blocking.</summary>
	public bool GetBlocking()
	{
		lock (SyncRoot)
		{
			if (socket != null)
			{
				// Any socket, connected or not, reports its own mode rather than the stored
				// default.
				return socket.Blocking;
			}
			return defaultBlocking;
		}
	}
	public bool ShouldContinueReceive()
	{
		return HasUnreadData();
	}
	/// <summary>Queues a receive operation on the socket.</summary>
	public override void OnReadable()
	{
		// hasReceived works as a "no receive outstanding" flag; it is cleared before a receive is
		// issued, so at most one receive runs at a time.
		if (!hasReceived)
		{
			return;
		}
		// Calls the base class's free-space count of the ring buffer, not this class's
		// GetFreeSpace, which returns the whole buffer length.
		int num = base.GetFreeSpace();
		if (num <= 0)
		{
			return;
		}
		hasReceived = false;
		byte[] array = buffer;
		int num2 = writePosition;
		if (activeReader != null)
		{
			// Data the active reader already holds is copied into the ring at writePosition and
			// processed at once, without a socket read; hasReceived is set again so the next call
			// can read more.
			if (activeReader.HasPendingAppData())
			{
				int num3 = activeReader.ReadPendingAppData(array, num2, num);
				host.Record(1, array, num2, num3);
				writePosition = WrapIndex(writePosition, num3);
				hasReceived = true;
				PumpReadsNow();
				return;
			}
			// With an active reader, socket bytes go into scratchBuffer from offset 0, using its
			// full length, rather than straight into the ring.
			array = scratchBuffer;
			num2 = 0;
			num = scratchBuffer.Length;
		}
		try
		{
			byte[] buff = array;
			int bufOffset = num2;
			int bufSize = num;
			SocketAsyncEventArgs sae = new SocketAsyncEventArgs();
			sae.SetBuffer(buff, bufOffset, bufSize);
			sae.SocketFlags = SocketFlags.None;
			sae.Completed += OnReceiveCompleted;
			sae.UserToken = socket;
			// ReceiveAsync returns false when it finished synchronously, and in that case the
			// Completed event does not fire, so the handler is run on a task instead.
			if (!socket.ReceiveAsync(sae))
			{
				Task.Run(delegate
				{
					OnReceiveCompleted(this, sae);
				});
			}
		}
		catch (Exception ex)
		{
			SignalFailure(new CodedException(ex));
			try
			{
				// After a failed receive, an async connection that still has unread data is
				// flagged with pendingToggle; otherwise ApplyConnectionState(false, false) is
				// called, and errors from either step are swallowed.
				if (isAsync && ShouldContinueReceive())
				{
					pendingToggle = true;
				}
				else
				{
					ApplyConnectionState(false, false);
				}
			}
			catch
			{
			}
		}
	}
	/// <summary>Sends urgent data.</summary>
	public void SendOutOfBandData(byte[] buffer)
	{
		// Null or empty buffers, or no connected socket, make this a silent no-op.
		if (buffer != null && buffer.Length != 0 && IsConnectedState())
		{
			try
			{
				socket.Send(buffer, 0, buffer.Length, SocketFlags.OutOfBand);
			}
			catch (Exception ex)
			{
				string message = "Error sending TCP urgent data: " + ex.Message;
				throw new CodedException(0, message);
			}
		}
	}
	/// <summary>Sends the specified number of bytes from the buffer on the active TCP connection.</summary>
	/// <param name="buffer">Data buffer containing the bytes to send.</param>
	/// <param name="offset">Zero-based offset in the buffer parameter at which to begin sending data.</param>
	/// <param name="size">Number of bytes from the buffer parameter to send.</param>
	/// <param name="waitAll">value indicating if all the bytes should have been sent before return.</param>
	public override void DoSend(byte[] buffer, int offset, int size, int osLevel, bool waitAll)
	{
		// sendChannel counts bytes sent by this call; isClosing marks a send in progress so
		// DoReset on another thread waits for it.
		sendChannel = 0;
		try
		{
			isClosing = true;
			workerThread = Platform.CurrentThread();
			// The socket is captured once; if DoReset or a reconnect replaces socket mid-loop, the
			// next pass throws not-connected.
			Socket sendSocket = socket;
			object obj;
			while (size > 0)
			{
				obj = SyncRoot;
				bool flag = false;
				try
				{
					Monitor.Enter(obj, ref flag);
					// With waitAll, the loop polls for writability in 1 ms steps while pumping
					// host events, and stops on an error or a socket change.
					while (lastError == null & waitAll && socket != null && sendSocket == socket)
					{
						if (socket.Poll(1000, SelectMode.SelectWrite))
						{
							break;
						}
						host.DoEvents();
					}
					if (lastError != null)
					{
						throw lastError;
					}
					base.WaitForTimeout();
					if (sendSocket != socket || socket == null)
					{
						throw new CodedException(ErrNotConnected, "Action impossible while not connected.");
					}
				}
				finally
				{
					if (flag)
					{
						Monitor.Exit(obj);
					}
				}
				try
				{
					// The send happens outside the lock, and Socket.Send may accept fewer than
					// size bytes; the loop then advances offset and size by the count sent.
					int num2 = socket.Send(buffer, offset, size, SocketFlags.None);
					host.OnActivity(num2);
					// For osLevel values other than 1, the sent bytes are also passed to
					// SendDirect, copied into their own array when fewer bytes were sent than the
					// buffer length.
					if (osLevel != 1)
					{
						byte[] bTc;
						if (num2 < buffer.Length)
						{
							bTc = StringUtil2.CopyRange(buffer, offset, num2);
						}
						else
						{
							bTc = buffer;
						}
						SendDirect(num2, bTc);
					}
					sendChannel += num2;
					offset += num2;
					size -= num2;
					obj = SyncRoot;
					flag = false;
					try
					{
						Monitor.Enter(obj, ref flag);
						// The rate window start is reset on each send and the bytes are added to
						// its running count.
						rateWindowStart = ArrayUtil.Now();
						bytesInWindow += num2;
					}
					finally
					{
						if (flag)
						{
							Monitor.Exit(obj);
						}
					}
					// Without waitAll only one send is made, so the caller may get a partial send
					// and reads sendChannel for the count.
					if (!waitAll)
					{
						break;
					}
				}
				catch (Exception exLast)
				{
					// Socket error 10035, the Winsock would-block code, leads to a retry; any
					// other failure resets and disconnects a still-connected socket, then throws.
					if (!(exLast is SocketException) || CodedException.GetErrorCode(exLast) != 10035)
					{
						CodedException sendError = new CodedException(exLast);
						obj = SyncRoot;
						flag = false;
						try
						{
							Monitor.Enter(obj, ref flag);
							isClosing = false;
							if (socket != null && socket.Connected)
							{
								DoReset();
								SignalDisconnect(sendError);
							}
						}
						finally
						{
							if (flag)
							{
								Monitor.Exit(obj);
							}
						}
						throw sendError;
					}
					obj = SyncRoot;
					flag = false;
					try
					{
						Monitor.Enter(obj, ref flag);
						// The poller gets the current socket as token and waitAll as its IsAsync
						// value, so it can tell when its socket has been replaced.
						ReceiveState state = new ReceiveState(socket, waitAll);
						Task.Run(() => OnSendHadLeftWriteBuffer(state));
						// Non-blocking senders get a would-block signal and error 135 at once; the
						// background poller keeps watching for writability.
						if (!waitAll)
						{
							SignalWouldBlock();
							throw new CodedException(135, "Operation would block.");
						}
						// Blocking senders pump host events until the poller sets isWaiting after
						// the socket turns writable; it is cleared before the retry. If pumping
						// throws, IsAsync is cleared first so the poller raises SignalConnected
						// instead.
						while (!isWaiting)
						{
							try
							{
								host.DoEvents();
							}
							catch (Exception expToThrow)
							{
								state.IsAsync = false;
								throw expToThrow;
							}
						}
						isWaiting = false;
					}
					finally
					{
						if (flag)
						{
							Monitor.Exit(obj);
						}
					}
				}
			}
			// Leaves isWaiting set for the next send; OnConnectContinue also sets it after each
			// connect.
			isWaiting = true;
		}
		finally
		{
			isClosing = false;
			workerThread = null;
		}
	}
	/// <summary>Starts connecting to the remote host.</summary>
	protected override void DoConnect()
	{
		host.pendingError = null;
		// A new connection starts with empty ring positions and state 0, the same reset DoReset
		// performs.
		readStart = (readPosition = (writePosition = 0));
		connectionState = 0;
		if (remoteAddress == null)
		{
			throw new CodedException(102, "The RemoteHost address is invalid.");
		}
		if (localAddress == null)
		{
			localAddress = ((!useIPv6) ? IPAddress.Any : IPAddress.IPv6Any);
		}
		// An adopted socket is used once; pendingSocket is cleared so the next connect builds a
		// fresh socket.
		if (pendingSocket != null)
		{
			socket = pendingSocket;
			pendingSocket = null;
		}
		else
		{
			// The socket family comes from the remote address, so an IPv4 remote gets an IPv4
			// socket even when useIPv6 is set.
			socket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			GetAutoReconnect();
		}
		if (!socket.Connected)
		{
			// Binding and the blocking Connect run on a task; the socket object is passed as the
			// token so a stale attempt can notice a replacement.
			Task.Run(() => OnSocketConnected(socket));
			return;
		}
		OnConnectContinue(socket);
	}
	/// <summary>Resolves the local host name.</summary>
	private void ResolveLocalHost(object registered)
	{
		lock (SyncRoot)
		{
			// A resolution whose token was replaced or cleared by a later SetLocalHost returns
			// without changing anything.
			if (registered != localResolveToken)
			{
				return;
			}
			try
			{
				Task<IPHostEntry> hostEntryAsync = Dns.GetHostEntryAsync(LocalhostAsGiven);
				// Waits on the lookup task while calling host.UpdateConnections(1) each spin.
				while (!hostEntryAsync.IsCompleted)
				{
					host.UpdateConnections(1);
				}
				IPHostEntry result = hostEntryAsync.Result;
				// The first address is the fallback; the loop replaces it with the first entry
				// matching the family that useIPv6 chooses. An empty list throws here, and the
				// error goes to host.pendingError.
				localAddress = result.AddressList[0];
				for (int i = 0; i < result.AddressList.Length; i++)
				{
					if (result.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
					{
						localAddress = result.AddressList[i];
						break;
					}
				}
			}
			catch (Exception ex)
			{
				host.pendingError = new CodedException(ex);
			}
			localResolveToken = null;
			// Wakes any thread waiting on SyncRoot, whether the lookup succeeded or failed.
			Platform.PulseAll(SyncRoot);
		}
	}
	/// <summary>Resolves the remote host name.</summary>
	private void ResolveRemoteHost(object registered)
	{
		lock (SyncRoot)
		{
			if (registered != this.remoteResolveToken)
			{
				return;
			}
			try
			{
				Task<IPHostEntry> hostEntryAsync = Dns.GetHostEntryAsync(RemotehostAsGiven);
				while (!hostEntryAsync.IsCompleted)
				{
					host.UpdateConnections(1);
				}
				IPHostEntry result = hostEntryAsync.Result;
				// As for the local host: the first entry unless one matches the preferred family;
				// with ipVersion 2 the flag then follows the chosen address.
				remoteAddress = result.AddressList[0];
				for (int i = 0; i < result.AddressList.Length; i++)
				{
					if (result.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
					{
						remoteAddress = result.AddressList[i];
						break;
					}
				}
				if (ipVersion == 2)
				{
					useIPv6 = (remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
					if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
					{
						localAddress = null;
					}
				}
			}
			catch (Exception ex)
			{
				host.pendingError = new CodedException(ex);
			}
			Platform.PulseAll(SyncRoot);
		}
	}
	/// <summary>Performes the connection for a TCP connection.</summary>
	private void OnSocketConnected(object registered)
	{
		lock (SyncRoot)
		{
			// Only the current socket is connected; a task started for an earlier socket returns
			// here.
			if (registered != (object)socket)
			{
				return;
			}
			isConnecting = true;
		}
		try
		{
			if (!socket.Connected)
			{
				// When localPort is 0 and GetKeepAlive() is true, ports are tried one by one from
				// a start between 512 and 811 up to 999. For example, Now() % 300 == 123 starts at
				// 635 and tries 635 through 999 until a Bind succeeds.
				if (localPort == 0 && GetKeepAlive())
				{
					bool flag = false;
					for (int i = 512 + (int)(ArrayUtil.Now() % 300L); !flag && i < 1000; i++)
					{
						try
						{
							socket.Bind(new IPEndPoint(localAddress, i));
							flag = true;
						}
						catch (SocketException)
						{
							host.OnActivity(0);
						}
					}
					if (!flag)
					{
						lastError = new CodedException(5001, "All addresses are in use at this moment.");
					}
				}
				else
				{
					try
					{
						socket.Bind(new IPEndPoint(localAddress, localPort));
					}
					catch (Exception ex)
					{
						// A failed bind to an ephemeral port is ignored only when
						// IgnoreBindFailures() allows it; a fixed LocalPort failure is always
						// recorded as 5001.
						if (!AuthenticatorSettings.IgnoreBindFailures() || localPort != 0)
						{
							if (localPort == 0)
							{
								lastError = new CodedException(ex, 5001, "Could not bind to LocalAddress.");
							}
							else
							{
								lastError = new CodedException(ex, 5001, "Could not bind to LocalAddress or LocalPort.");
							}
						}
					}
				}
				// Connect runs only if binding left no error; failures are stored in lastError,
				// and OnConnectContinue passes them on to FailConnection.
				if (lastError == null)
				{
					try
					{
						socket.Connect(new IPEndPoint(remoteAddress, remotePort));
					}
					catch (Exception ex2)
					{
						lastError = new CodedException(ex2, 700, "Connection failed: " + ex2.Message);
					}
				}
			}
			// A direct buffer the size of the ring buffer is allocated only when the host asks for
			// reduced memory allocation.
			directBuffer = (host.ReduceMemoryAllocation ? new byte[buffer.Length] : null);
			OnConnectContinue(socket);
		}
		catch
		{
		}
	}
	/// <summary>Sets the socket options.</summary>
	private void ApplySocketOptions()
	{
		// Each option is tried in turn; when setting one fails, the OS value is read back into the
		// field so the getters report what the socket really uses.
		socket.Blocking = defaultBlocking;
		try
		{
			socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0);
		}
		catch
		{
			try
			{
				debug = ((int)socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1);
			}
			catch
			{
			}
		}
		try
		{
			ApplyKeepAlive(keepAlive);
		}
		catch
		{
			try
			{
				keepAlive = ((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1);
			}
			catch
			{
			}
		}
		try
		{
			// Sizes of 2048 or less are kept as stored values but never sent to the OS.
			if (receiveBufferSize > 2048)
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
			}
		}
		catch
		{
			try
			{
				receiveBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
			}
			catch
			{
			}
		}
		try
		{
			if (sendBufferSize > 2048)
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
			}
		}
		catch
		{
			try
			{
				sendBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
			}
			catch
			{
			}
		}
		LingerOption optionValue = null;
		try
		{
			// Same linger mapping as SetLingerEnabled; failures are ignored and nothing is read
			// back.
			if (lingerEnabled)
			{
				if (lingerTime == 0)
				{
					optionValue = new LingerOption(false, 0);
				}
				else
				{
					optionValue = new LingerOption(true, lingerTime);
				}
			}
			else
			{
				optionValue = new LingerOption(true, 0);
			}
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, optionValue);
		}
		catch
		{
		}
	}
	/// <summary>Disconnects from the remote host.</summary>
	protected override void DoReset()
	{
		hasReceived = (isReadable = false);
		if (socket != null)
		{
			// A socket still in OnSocketConnected and not yet connected skips shutdown and is only
			// closed.
			if (!isConnecting || socket.Connected)
			{
				try
				{
					// Receive is shut down first; the wait then lets a DoSend on another thread
					// finish before the send side closes. The same thread never waits on itself,
					// which matters when DoSend's error path calls DoReset.
					socket.Shutdown(SocketShutdown.Receive);
				}
				catch (Exception ex)
				{
					SignalFailure(new CodedException(ex));
				}
				while (isClosing && (connectionState != 0 && connectionState != 2) && (object)workerThread != (object)Platform.CurrentThread())
				{
					host.DoEvents();
				}
				try
				{
					socket.Shutdown(SocketShutdown.Send);
				}
				catch (Exception ex2)
				{
					SignalFailure(new CodedException(ex2));
				}
			}
			// Errors from shutdown or close are reported through SignalFailure and do not stop
			// teardown; socket is always nulled.
			try
			{
				socket.Close();
			}
			catch (Exception ex3)
			{
				SignalFailure(new CodedException(ex3));
			}
			socket = null;
		}
		readStart = (readPosition = (writePosition = 0));
		connectionState = 0;
	}
	/// <summary>Called when receive operation completes.</summary>
	private void OnReceiveCompleted(object sender, SocketAsyncEventArgs e)
	{
		lock (SyncRoot)
		{
			// Completions from a replaced socket are ignored, using the socket stored in UserToken
			// by OnReadable.
			if (e.UserToken == (object)socket)
			{
				int bytesTransferred = e.BytesTransferred;
				SocketException expToThrow = null;
				// Errors count only while GetIsCopying() is true; abort and reset codes are
				// treated as a normal close unless a send is in progress, marked by isClosing.
				if (e.SocketError != SocketError.Success && GetIsCopying())
				{
					expToThrow = new SocketException((int)e.SocketError);
					SocketError errorCode = e.SocketError;
					if (errorCode == SocketError.OperationAborted || errorCode == SocketError.NetworkReset || errorCode == SocketError.ConnectionAborted || errorCode == SocketError.ConnectionReset)
					{
						if (!isClosing)
						{
							expToThrow = null;
						}
					}
					if (expToThrow != null)
					{
						lastError = new CodedException(expToThrow);
					}
				}
				// The transferred count, which can be zero on close or error, is always committed
				// to the base buffer.
				base.CommitRead(bytesTransferred);
			}
		}
	}

	/// <summary>Waits until the socket can be written to.</summary>
	private void OnSendHadLeftWriteBuffer(object registered)
	{
		ReceiveState state = (ReceiveState)registered;
		object obj = state.Token;
		lock (SyncRoot)
		{
			// Polls for writability in 1 ms steps, waits up to 10 ms on SyncRoot between polls and
			// returns early if the socket is gone or replaced; exceptions only cause another pass.
			while (!isWaiting)
			{
				if (socket == null || obj != (object)socket)
				{
					return;
				}
				try
				{
					isWaiting = socket.Poll(1000, SelectMode.SelectWrite);
					Platform.WaitFor(SyncRoot, 10);
					if (!state.IsAsync)
					{
						host.UpdateConnections(1);
					}
				}
				catch (Exception)
				{
				}
			}
			if (obj != (object)socket)
			{
				return;
			}
			isWaiting = true;
			// For non-blocking senders, or a blocking sender whose event pump threw, writability
			// is reported through SignalConnected; the PulseAll wakes lock waiters either way.
			if (!state.IsAsync)
			{
				SignalConnected();
			}
			Platform.PulseAll(SyncRoot);
		}
	}
	/// <summary>Called when connection is made. If async this is called from separate thread.</summary>
	private void OnConnectContinue(object connectedSocket)
	{
		try
		{
			lock (SyncRoot)
			{
				isConnecting = false;
				// Success is judged only by socket.Connected, so an error from binding or
				// connecting surfaces through FailConnection, and lastError is cleared after it is
				// passed on.
				if (socket != null && socket.Connected)
				{
					ApplySocketOptions();
					connectionState = 1;
					// Setting both flags lets the first send proceed without a would-block wait
					// and lets OnReadable issue the first receive.
					isWaiting = (hasReceived = true);
					FinishConnect();
					// If FinishConnect led to a new socket, this older call stops before pumping
					// reads.
					if (connectedSocket != (object)socket)
					{
						return;
					}
					PumpReadsNow();
				}
				else
				{
					ResetReader();
					FailConnection(lastError);
					lastError = null;
				}
				Platform.PulseAll(SyncRoot);
			}
		}
		catch
		{
		}
	}
	/// <summary>
	/// Passed to OnSendHadLeftWriteBuffer: Token is the socket that hit would-block, and IsAsync
	/// starts as the sender's waitAll value.
	/// </summary>
	private sealed class ReceiveState
	{
		public object Token;

		public bool IsAsync;

		public ReceiveState(object token, bool isAsync)
		{
			Token = token;
			IsAsync = isAsync;
		}
	}
}
}
