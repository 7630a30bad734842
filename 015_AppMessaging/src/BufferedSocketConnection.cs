/*
 * Buffers bytes received on a TCP socket in a 65537-byte ring and hands them on as lines,
 * delimited chunks or fixed-size blocks. Outgoing data goes through an attached stream protocol
 * when one is set, and otherwise through a subclass's raw send. Incoming bytes arrive through
 * AppendToBuffer, WriteAvailable or CompleteRead, which advance WritePosition and then call Pump.
 * Pump scans from ReadPosition with ReadLine, ReadUntilDelimiter or ReadAvailable, moves ReadMark
 * past each delivered chunk and calls OnLineReceived. Subclasses must override StartConnect,
 * OnReset, OnDataReady, SendRaw and SupportsSend, whose base versions throw NotSupportedException.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace App.Messaging
{
	/*
	 * Base class for TCP socket connections. It contains the socket handling that is
	 * independent of the concrete type of connection.
	 */
	internal abstract class BufferedSocketConnection : PlatformInfo, IRecordHandler
	{

		/// <summary>
		/// Error codes carried by MailException; 104 (written as a literal in Open), 135, 1105,
		/// 1117, 1120 and 5001 are the ones thrown or created in this class.
		/// </summary>
		public const int ErrorNoData = 100;
		public const int ErrorClosed = 101;
		public const int ErrorTimeout = 102;
		public const int ErrorAlreadyConnected = 104;
		public const int ErrorInvalidState = 106;
		public const int ErrorWouldBlock = 135;
		public const int ErrorSocketFault = 5001;
		public const int ErrorSocketClosed = 5002;

		public const int ErrorAlreadyConnecting = 1105;
		public const int ErrorNotConnected = 1117;
		public const int ErrorUnsupported = 1119;
		public const int ErrorRemoteDropped = 1120;

		public const int DefaultRetryCount = 15;

		/// <summary>
		/// Same 60000 ms span that GetReceiveRate uses, as a literal, to restart its measuring
		/// window.
		/// </summary>
		public const long RateWindowMs = 60000L;

		protected const int ModeBlocking = 0;
		protected const int ModeAsync = 1;
		protected const int ReadStateNone = 0;
		protected const int ReadStateLine = 1;
		protected const int ReadStateClosing = 2;

		protected ArchiveEntryBase Host;

		/* The socket used for communications */
		protected Socket CurrentSocket;

		protected Socket BaseSocket;

		/// <summary>
		/// A non-blocking SendInternal call is only allowed while this is true; SendInternal clears
		/// it after each send, and ApplyConnection clears it before connecting.
		/// </summary>
		protected bool OperationPending;

		protected int StoredCode;

		/* Receive buffer (incoming data is added to it) */
		protected byte[] RingBuffer;

		/* Location in the receive buffer where the data starts */
		protected int ReadMark;

		/* Read Pointer */
		protected int ReadPosition;

		/* Write Pointer */
		protected int WritePosition;

		/// <summary>
		/// Compared as 0, 1 and 2: IsConnectedState treats 1 as connected, and CompleteRead sets 2
		/// on a zero-byte read, after which a forced Pump drains the buffer and resets the
		/// connection.
		/// </summary>
		protected int ConnectionState;

		/// <summary>
		/// Set by CompleteRead on the first non-empty read; AttachStream uses it to choose where
		/// the stream's first data comes from.
		/// </summary>
		protected bool ReceivedAny;

		protected bool Closing;


		protected Thread WorkerThread;

		/* The Error which occurred while processing a Socket operation */
		protected MailException LastError;

		protected bool AutoReconnect;

		protected bool ReconnectPending;

		protected bool Suspended;

		/// <summary>
		/// 0 when ApplyConnection waits for the connection, 1 otherwise; FinalizeClose and
		/// HandleFailure act on SyncRoot waiters and the host error only in mode 0.
		/// </summary>
		private int connectMode;

		private bool localEcho, remoteEcho, lineMode;
		private int readLimit;
		private bool keepAlive;
		protected long bytesInWindow;
		private long maxBytesPerSecond;
		private long rateMeasureStart;
		protected long rateWindowStart;
		private bool pumping;
		private bool closeAfterDrain;
		private bool abortOnStop;
		protected bool streamPending;
		protected bool streamBuffered;
		protected TlsProtocolBase ActiveStream;
		protected byte[] streamBuffer;

		private int blockSize = 2048;
		/// <summary>
		/// The CR or LF that ended the last line from ReadLine, or -1; Pump uses it to swallow an
		/// LF that directly follows a CR, so CRLF yields one line, not a line and an empty line.
		/// </summary>
		private int pendingTerminator = -1;
		private byte[] delimiters = PlatformInfo.EmptyBytes;
		protected bool DefaultBlocking = true;
		protected bool AutoProcess = true;
		protected bool AutoRead = true;

		public BufferedSocketConnection(ArchiveEntryBase host, Socket baseSocket, object owner)
			: base(owner)
		{
			Host = host;
			BaseSocket = baseSocket;
			// One slot is always left free so that ReadMark == WritePosition can only mean empty,
			// which caps the buffered data at 65536 bytes.
			RingBuffer = new byte[65537];
		}


		public void ReplaceBaseSocket(object socket)
		{
			// Closes any current connection before the new base socket is swapped in.
			ApplyConnection(false, false);
			CurrentSocket = null;
			BaseSocket = (Socket)socket;
		}

		public void SetCurrentSocket(object socket)
		{
			CurrentSocket = (Socket)socket;
		}

		public object GetCurrentSocket()
		{
			return CurrentSocket;
		}

		public bool HasNoSocket()
		{
			return CurrentSocket == null;
		}

		public bool GetAutoProcess()
		{
			lock (SyncRoot)
			{
				return AutoProcess;
			}
		}

		public void SetAutoProcess(bool value)
		{
			lock (SyncRoot)
			{
				AutoProcess = value;
				if (value)
				{
					// Turning processing on delivers data that is already buffered at once.
					RequestPumpForced();
				}
			}
		}

		public bool GetLocalEcho()
		{
			return localEcho;
		}

		public void SetLocalEcho(bool value)
		{
			localEcho = value;
		}

		public bool GetRemoteEcho()
		{
			return remoteEcho;
		}

		public void SetRemoteEcho(bool value)
		{
			remoteEcho = value;
		}

		public bool GetLineMode()
		{
			return lineMode;
		}

		public void SetLineMode(bool value)
		{
			lock (SyncRoot)
			{
				lineMode = value;
				if (AutoProcess)
				{
					RequestPumpForced();
				}
			}
		}

		public byte[] GetDelimiters()
		{
			lock (SyncRoot)
			{
				return delimiters;
			}
		}

		public void SetDelimiters(byte[] value)
		{
			lock (SyncRoot)
			{
				delimiters = value;
				if (AutoProcess)
				{
					RequestPumpForced();
				}
			}
		}
		public int GetBlockSize()
		{
			lock (SyncRoot)
			{
				return blockSize;
			}
		}
		public void SetBlockSize(int value)
		{
			lock (SyncRoot)
			{
				// The ring can never hold more than Length - 1 bytes, so larger sizes are clamped,
				// e.g. 100000 becomes 65536.
				if (value >= RingBuffer.Length)
				{
					value = RingBuffer.Length - 1;
				}
				blockSize = value;
				if (AutoProcess)
				{
					RequestPumpForced();
				}
			}
		}
		public int GetReadLimit()
		{
			lock (SyncRoot)
			{
				return readLimit;
			}
		}
		public void SetReadLimit(int value)
		{
			lock (SyncRoot)
			{
				readLimit = value;
				if (AutoProcess)
				{
					RequestPumpForced();
				}
			}
		}
		public bool GetAutoReconnect()
		{
			return AutoReconnect;
		}

		public void SetAutoReconnect(bool value)
		{
			// Clears any queued reconnect, so changing this setting never triggers a reconnect
			// that was requested earlier.
			ReconnectPending = false;
			AutoReconnect = value;
		}
		public bool GetSuspended()
		{
			return Suspended;
		}
		public void SetSuspended(bool value)
		{
			Suspended = value;
		}
		public int GetStoredCode()
		{
			return StoredCode;
		}
		public bool GetKeepAlive()
		{
			return keepAlive;
		}
		public void SetKeepAlive(bool value)
		{
			keepAlive = value;
		}
		public long GetMaxBytesPerSecond()
		{
			return maxBytesPerSecond;
		}
		public void SetMaxBytesPerSecond(long value)
		{
			maxBytesPerSecond = value;
		}
		public bool GetAutoRead()
		{
			return AutoRead;
		}
		public void SetAutoRead(bool value)
		{
			AutoRead = value;
		}


		/// <summary>
		/// Unlike the individual setters, writes the fields without taking SyncRoot and without
		/// pumping.
		/// </summary>
		public void ConfigureRead(byte[] delimiters, int blockSize, bool autoProcess)
		{
			this.delimiters = delimiters;
			this.blockSize = blockSize;
			AutoProcess = autoProcess;
		}


		/* Adds incoming data
		 *
		 * Requires data != null.
		 */
		public int AppendToBuffer(byte[] data, int offset, int count)
		{
			// Copies only the contiguous free space before the array end or the read mark, so
			// callers must resend the rest, e.g. count 1000 with 536 free returns 536.
			int copied = System.Math.Min(count, GetFreeSpace());
			Array.Copy(data, offset, RingBuffer, WritePosition, copied);
			Host.c(1, data, offset, copied);
			WritePosition = WrapIndex(WritePosition, copied);
			// Non-forced pump: it delivers data but does not run the closing cleanup or
			// OnDataReady at the end of Pump.
			RequestPump();
			return copied;
		}

		public void RequestPump()
		{
			Pump(false);
		}


		public void RequestPumpForced()
		{
			Pump(true);
		}

		public void Open(bool connect)
		{
			lock (SyncRoot)
			{
				// Connecting again while a socket object exists is refused: 104 if it is
				// connected, 1105 if it is still connecting.
				if (connect && CurrentSocket != null)
				{
					if (CurrentSocket.Connected)
					{
						throw new MailException(104, "Already connected. If you want to reconnect, close the current connection first.");
					}
					throw new MailException(ErrorAlreadyConnecting, "Already connecting. If you want to reconnect, close the current connection first.");
				}
				// Blocks until connected when Host.iel is nonzero.
				ApplyConnection(connect, Host.iel != 0);
			}
		}

		public void ApplyConnection(bool connect, bool wait)
		{
			if (connect)
			{
				// Mode 0 stays in the loop below until IsConnectedState is true; mode 1 returns as
				// soon as StartConnect returns.
				connectMode = wait ? 0 : 1;
				OperationPending = false;
				try
				{
					StartConnect();
					if (connectMode == 0)
					{
						// Each pass calls Host.NN; if CurrentSocket becomes null before the state
						// reaches 1, the attempt fails with 1120.
						while (!IsConnectedState())
						{
							if (CurrentSocket == null)
							{
								throw new MailException(ErrorRemoteDropped, "Connection dropped by remote host.");
							}
							Host.NN();
						}
					}
				}
				catch (MailException ex)
				{
					// Captured before ResetConnection runs; OnDisconnected is raised only if the
					// connection had reached state 2 with undelivered data still buffered.
					bool notify = ConnectionState == 2 && HasPendingData();
					ResetConnection();
					if (notify)
					{
						OnDisconnected(LastError);
					}
					throw ex;
				}
			}
			else
			{
				// Disconnecting without a socket is a no-op and raises no OnDisconnected.
				if (CurrentSocket == null)
					return;
				ResetConnection();
				OnDisconnected(LastError);
			}
		}

		/*
		 * Writes all the data in the array.
		 */
		public void SendAll(byte[] data)
		{
			Send(data, 0, data.Length);
		}

		/*
		 * Writes a given number of bytes to the socket.
		 *
		 * Requires that a connection exists.
		 * Can throw an exception.
		 */
		public void Send(byte[] data, int offset, int count)
		{
			lock (SyncRoot)
			{
				if (CurrentSocket == null)
				{
					throw new MailException(ErrorNotConnected, "Action impossible while not connected.");
				}
			}
			// Always uses mode 1 and the DefaultBlocking setting.
			SendInternal(data, offset, count, 1, DefaultBlocking);
		}

		public void SendWithMode(byte[] data, int offset, int count, int mode)
		{
			// Always blocking, so this path is never refused with 135.
			SendInternal(data, offset, count, mode, true);
		}

		public void SendInternal(byte[] data, int offset, int count, int mode, bool blocking)
		{
			lock (SyncRoot)
			{
				// Example: blocking false with OperationPending false calls OnWouldBlock and
				// throws 135; otherwise the flag is consumed so the next non-blocking send needs
				// it set again.
				if (!OperationPending && !blocking)
				{
					OnWouldBlock();
					throw new MailException(ErrorWouldBlock, "Operation would block.");
				}
				OperationPending = false;
			}
			// Outgoing data passes 0 here, while the receive paths pass 1.
			Host.c(0, data, offset, count);
			// With a stream attached, the bytes go through it instead of SendRaw.
			if (ActiveStream != null)
			{
				ActiveStream.nW(data, offset, count, mode);
			}
			else
			{
				SendRaw(data, offset, count, mode, blocking);
			}
		}

		/* Copies count bytes, starting at the read mark of the receive buffer, into target.
		 */
		protected void CopyOut(byte[] target, int count)
		{
			// Unwrapped data needs one copy; wrapped data needs two, e.g. length 65537, ReadMark
			// 65530, count 10 copies 7 bytes from the end and 3 from index 0.
			if (WritePosition > ReadMark)
			{
				Array.Copy(RingBuffer, ReadMark, target, 0, count);
				return;
			}
			if (ReadMark + count <= RingBuffer.Length)
			{
				Array.Copy(RingBuffer, ReadMark, target, 0, count);
				return;
			}
			Array.Copy(RingBuffer, ReadMark, target, 0, RingBuffer.Length - ReadMark);
			int rest = count - (RingBuffer.Length - ReadMark);
			Array.Copy(RingBuffer, 0, target, RingBuffer.Length - ReadMark, rest);
		}

		/* Looks for the delimiter in the received data and returns the data before it,
		 * or a full block when the block size is reached first. Returns null otherwise.
		 */
		protected byte[] ReadUntilDelimiter(byte[] delimiter, ref bool found)
		{
			int pos = ReadPosition;
			int skip = 0;
			int length = delimiter.Length;
			byte[] result = null;
			// Effective limit is the smaller of block size and read limit when a read limit is
			// positive, e.g. 2048 and 512 give 512.
			int limit = GetBlockSize();
			if (GetReadLimit() > 0)
			{
				limit = System.Math.Min(GetReadLimit(), limit);
			}
			// FindMatchPosition requires the whole delimiter to be buffered from the candidate, so
			// the comparison never reads past WritePosition; the first pass tests ReadPosition
			// itself, later passes step one byte.
			while ((pos = FindMatchPosition(ReadPosition, skip, length)) != -1)
			{
				ReadPosition = pos;
				// Once the bytes between ReadMark and the candidate reach the limit, a limit-sized
				// block is returned with found left false.
				if (limit > 0 && WrapIndex(ReadPosition, -ReadMark) == limit)
				{
					result = new byte[limit];
					CopyOut(result, limit);
					break;
				}
				int cursor = ReadPosition;
				int matched = 0;
				while (matched < length && RingBuffer[cursor] == delimiter[matched])
				{
					cursor = WrapIndex(cursor, 1);
					matched++;
				}
				if (matched == length)
				{
					// Example: ReadMark 0, data "ab\r\n", delimiter "\r\n" matches at 2, cursor
					// ends at 4, size is 4 - 2 = 2, giving "ab".
					int size = WrapIndex(cursor, -ReadMark) - length;
					result = new byte[size];
					CopyOut(result, size);
					ReadPosition = cursor;
					found = true;
					break;
				}
				skip = 1;
			}
			return result;
		}

		/* Returns (start + offset) mod RingBuffer.Length, or -1 if fewer than needed bytes
		 * are left between that position and the write pointer.
		 */
		protected int FindMatchPosition(int start, int offset, int needed)
		{
			int pos = WrapIndex(start, offset);
			// Counts the bytes from pos up to the write pointer, e.g. pos 65535, WritePosition 3
			// gives 5 in a 65537-byte ring.
			if (WrapIndex(WritePosition, -pos) < needed)
			{
				return -1;
			}
			return pos;
		}

		/* Returns (index + offset) mod RingBuffer.Length
		 */
		protected int WrapIndex(int index, int offset)
		{
			// Corrects only once, so it is exact only for offsets smaller than the ring length,
			// e.g. WrapIndex(65530, 10) is 3.
			int result = index + offset;
			if (result < 0)
			{
				result += RingBuffer.Length;
			}
			else if (result >= RingBuffer.Length)
			{
				result -= RingBuffer.Length;
			}
			return result;
		}

		/* Looks for a line termination in the received data (ie. a carriage return or linefeed character).
		 */
		protected byte[] ReadLine()
		{
			int pos = ReadPosition;
			int skip = 0;
			byte[] line = null;
			while ((pos = FindMatchPosition(ReadPosition, skip, 1)) != -1)
			{
				ReadPosition = pos;
				int ch = RingBuffer[ReadPosition];
				// 10 and 13 are LF and CR; either one ends a line.
				if (ch == 10 || ch == 13)
				{
					ReadPosition = WrapIndex(ReadPosition, 1);
					// The terminator is excluded, e.g. ReadMark 0 and "hi\n" leave ReadPosition at
					// 3 and size 2.
					int size = WrapIndex(ReadPosition, -ReadMark) - 1;
					line = new byte[size];
					CopyOut(line, size);
					pendingTerminator = ch;
					break;
				}
				skip = 1;
			}
			return line;
		}

		/* Returns a block of the block size if available. When no delimiters are set,
		 * all available bytes are returned. Otherwise null is returned.
		 */
		protected byte[] ReadAvailable()
		{
			byte[] data;
			int limit = GetBlockSize();
			if (GetReadLimit() > 0)
			{
				limit = System.Math.Min(GetReadLimit(), limit);
			}
			// Example: block size 2048, no read limit and 3000 bytes buffered returns 2048 bytes
			// and leaves 952 for the next pass.
			if (WrapIndex(WritePosition, -ReadMark) >= limit)
			{
				data = new byte[limit];
				CopyOut(data, limit);
				ReadPosition = WrapIndex(ReadMark, limit);
				return data;
			}
			// Without delimiters everything buffered is returned even below the limit; with
			// delimiters a short remainder waits for more data.
			if (delimiters.Length == 0)
			{
				int size = WrapIndex(WritePosition, -ReadMark);
				data = new byte[size];
				CopyOut(data, size);
				ReadPosition = WritePosition;
				return data;
			}
			return null;
		}

		protected int GetFreeSpace()
		{
			int free;
			// Returns contiguous space only; when ReadMark is 0 one byte is held back so the write
			// pointer cannot wrap onto it, e.g. WritePosition 65000 gives 536.
			if (WritePosition >= ReadMark)
			{
				free = RingBuffer.Length - WritePosition;
				if (ReadMark == 0)
				{
					free--;
				}
			}
			else
			{
				free = ReadMark - WritePosition - 1;
			}
			return free;
		}

		protected bool HasPendingData()
		{
			if (ReadMark == WritePosition)
			{
				return false;
			}
			return true;
		}

		protected bool IsConnectedState()
		{
			lock (SyncRoot)
			{
				return ConnectionState == 1;
			}
		}

		protected void ResetConnection()
		{
			lock (SyncRoot)
			{
				if (ActiveStream != null)
				{
					// Sm is called on the stream only when the state is neither 0 nor 2; the
					// stream fields are cleared either way.
					if (ConnectionState != 0 && ConnectionState != 2)
					{
						ActiveStream.Sm();
					}
					ActiveStream = null;
					streamBuffer = null;
					streamBuffered = streamPending = false;
				}
				OnReset();
			}
		}

		protected void FinalizeClose()
		{
			if (connectMode == 0)
			{
				// Waiters on SyncRoot are woken here only for a blocking connect.
				PlatformUtils.PulseAllWaiters(SyncRoot);
			}
			Host.r(0);
			OnFailed(null);
			if (CurrentSocket != null)
			{
				OnSocketReady();
			}
		}


		protected void HandleFailure(MailException error)
		{
			// Only the first error is recorded on the host; later failures still reach OnFailed.
			if (connectMode == 0 && ((PlatformInfo)Host).pendingMailError == null)
			{
				((PlatformInfo)Host).pendingMailError = error;
			}
			OnFailed(error);
			PlatformUtils.PulseAllWaiters(SyncRoot);
		}

		protected void ThrottleReceive()
		{
			long rate;
			// -1 means no limit; otherwise Host.NN is called repeatedly until the measured rate
			// drops to maxBytesPerSecond.
			if ((rate = GetReceiveRate()) != -1L)
			{
				while (rate > maxBytesPerSecond)
				{
					Host.NN();
					rate = GetReceiveRate();
				}
			}
		}

		/* Adjusts internal pointers after a number of bytes has been received
		 * into the receive buffer.
		 */
		protected void CompleteRead(int count)
		{
			try
			{
				if (count > 0)
				{
					// With a stream attached, the received bytes go to it, from the ring at
					// ReadMark while streamPending, otherwise from streamBuffer, and count becomes
					// 0 so the ring does not advance.
					if (ActiveStream != null)
					{
						if (streamPending)
						{
							ActiveStream.fT(RingBuffer, ReadMark, count);
							streamPending = false;
						}
						else
						{
							ActiveStream.fT(streamBuffer, 0, count);
						}
						count = 0;
					}
					// After the stream ends, count bytes of streamBuffer are copied into the ring
					// at the write pointer and the stream is dropped; without a buffer nothing is
					// appended.
					if (streamBuffered)
					{
						if (streamBuffer != null)
						{
							Array.Copy(streamBuffer, 0, RingBuffer, WritePosition, count);
						}
						else
						{
							count = 0;
						}
						streamBuffered = false;
						ActiveStream = null;
						streamBuffer = null;
					}
					if (ActiveStream == null)
					{
						Host.c(1, RingBuffer, WritePosition, count);
					}
					WritePosition = WrapIndex(WritePosition, count);
					ReceivedAny = true;
				}
				else if (ConnectionState != 0)
				{
					// A zero-byte read marks the connection as closing.
					ConnectionState = 2;
				}
				// Forced, so data is delivered and a closing connection can be finished off.
				RequestPumpForced();
			}
			catch (Exception ex)
			{
				// Other exceptions are wrapped with code 5001.
				LastError = ex as MailException ?? new MailException(ErrorSocketFault, ex.Message);
				HandleFailure(LastError);
			}
		}


		/* Hands the received data on as lines, delimited chunks or blocks.
		 */
		private void Pump(bool forced)
		{
			// Forced pumping does nothing while the state is 0.
			if (forced && ConnectionState == 0)
			{
				return;
			}
			// A nested call, or a call from a thread other than Host.iep when that is set, only
			// wakes waiters; the running loop re-checks for pending data on every pass.
			if (pumping || (Host.iep != null && Thread.CurrentThread != Host.iep))
			{
				PlatformUtils.PulseAllWaiters(SyncRoot);
				return;
			}
			pumping = true;
			try
			{
				object socket;
				socket = CurrentSocket;
				byte[] data;
				// The loop ends if a handler replaces CurrentSocket.
				while (socket == (object)CurrentSocket)
				{
					if (pendingTerminator != -1)
					{
						if (!HasPendingData())
							break;
						// Example: "a\r\nb" delivers "a" with ReadPosition on the LF, which is
						// skipped here; with needed 0, FindMatchPosition just returns the next
						// index.
						if (pendingTerminator == 13 && RingBuffer[ReadPosition] == 10)
						{
							int next = FindMatchPosition(ReadPosition, 1, 0);
							ReadMark = ReadPosition = next;
						}
						pendingTerminator = -1;
					}
					// With AutoProcess off, only the pending terminator is handled.
					if (!AutoProcess)
						break;
					if (HasPendingData())
					{
						// Line mode is tried first, then delimiters, then a block or all available
						// bytes.
						if (GetLineMode() && (data = ReadLine()) != null)
						{
							ReadMark = ReadPosition;
							Host.r(data.Length);
							OnLineReceived(data, true);
							continue;
						}
						if (delimiters.Length != 0)
						{
							bool found = false;
							data = ReadUntilDelimiter(delimiters, ref found);
							if (data != null)
							{
								ReadMark = ReadPosition;
								Host.r(data.Length);
								OnLineReceived(data, found);
								continue;
							}
						}
						if ((data = ReadAvailable()) != null)
						{
							ReadMark = ReadPosition;
							Host.r(data.Length);
							OnLineReceived(data, false);
							continue;
						}
					}
					// In state 2 a forced pump discards what could not be delivered, so the reset
					// below can run.
					if (!forced || ConnectionState != 2)
						break;
					ReadPosition = WritePosition;
					ReadMark = ReadPosition;
					break;
				}
			}
			finally
			{
				pumping = false;
				// A queued reconnect request disconnects the current socket, but only once the
				// buffer is empty.
				if (AutoReconnect && ReconnectPending && !HasPendingData())
				{
					ReconnectPending = false;
					ApplyConnection(false, false);
				}
			}
			// Completes a remote close after all data has been delivered; LastError is cleared so
			// it is not reported twice.
			if (forced && ConnectionState == 2 && !HasPendingData())
			{
				ResetConnection();
				OnDisconnected(LastError);
				LastError = null;
			}
			// In the connected state a forced pump ends with OnDataReady.
			if (forced && ConnectionState == 1)
			{
				OnDataReady();
			}
		}

		/*
		 * Returns the receive rate in bytes per second, or -1 when no limit is set.
		 */
		private long GetReceiveRate()
		{
			long now, rate;
			lock (SyncRoot)
			{
				now = Clock.CurrentTimeMillis();
				// After 60000 ms the window restarts and the byte count goes back to zero.
				if (now - rateWindowStart > 60000L)
				{
					rateMeasureStart = rate = now;
					rateWindowStart = rate;
					bytesInWindow = 0L;
				}
				if (maxBytesPerSecond <= 0L)
				{
					return -1L;
				}
				// Returns 0 when no time has passed, which avoids dividing by zero.
				if (now - rateMeasureStart <= 0L)
				{
					return 0L;
				}
				if (bytesInWindow < 0L)
				{
					bytesInWindow = 0L;
				}
				// Example: 120000 bytes over 2000 ms gives 60000 bytes per second.
				rate = (long)(bytesInWindow / ((now - rateMeasureStart) / 1000.0));
			}
			return rate;
		}

		/// <summary>
		/// These base hooks throw, so each subclass must override them.
		/// </summary>
		protected virtual bool SupportsSend()
		{
			throw new NotSupportedException();
		}

		protected virtual void StartConnect()
		{
			throw new NotSupportedException();
		}

		protected virtual void OnReset()
		{
			throw new NotSupportedException();
		}

		public virtual void OnDataReady()
		{
			throw new NotSupportedException();
		}


		public virtual void SendRaw(byte[] data, int offset, int count, int mode, bool blocking)
		{
			throw new NotSupportedException();
		}


		/// <summary>
		/// The remaining hooks do nothing unless overridden.
		/// </summary>
		public virtual void OnFailed(MailException error)
		{

		}

		public virtual void OnDisconnected(MailException error)
		{

		}

		public virtual void OnLineReceived(byte[] data, bool complete)
		{

		}

		public virtual void OnWriteError(MailException error)
		{

		}

		public virtual void OnSocketReady()
		{

		}

		public virtual void OnWouldBlock()
		{

		}

		public virtual void OnDataWithCode(int code, byte[] data)
		{
		}

		/// <summary>
		/// Same as AppendToBuffer, but the pump is forced, so OnDataReady or the closing cleanup
		/// can follow.
		/// </summary>
		public int WriteAvailable(byte[] data, int offset, int count)
		{
			int copied = System.Math.Min(count, GetFreeSpace());
			Array.Copy(data, offset, RingBuffer, WritePosition, copied);
			Host.c(1, data, offset, copied);
			WritePosition = WrapIndex(WritePosition, copied);
			RequestPumpForced();
			return copied;
		}

		public void SendWithCode(byte[] data, int offset, int count, int mode, int code)
		{
			SendRaw(data, offset, count, mode, true);
			// The code is stored only after SendRaw returns; if SendRaw throws, the previous code
			// remains.
			StoredCode = code;
		}

		public void ReplyWithCode(byte[] data)
		{
			// Passes the code stored by SendWithCode along with the data.
			OnDataWithCode(StoredCode, data);
		}

		public void NotifyError(MailException error)
		{
		}

		public void OnIdle()
		{
		}

		public void SetStreamMode(bool close)
		{
			lock (SyncRoot)
			{
				// Ends the stream; being marked buffered makes the next CompleteRead copy
				// streamBuffer into the ring.
				streamBuffered = true;
				streamPending = false;
				ActiveStream = null;
				PlatformUtils.PulseAllWaiters(SyncRoot);
			}
			// With closeAfterDrain set, closing moves the connection to state 2, so the next
			// forced pump finishes it once drained.
			if (close && closeAfterDrain)
			{
				ConnectionState = 2;
			}
		}

		public void Poll()
		{
			Host.NN();
		}

		public TlsProtocolBase GetActiveStream()
		{
			return ActiveStream;
		}

		public void SetCloseAfterDrain(bool value)
		{
			closeAfterDrain = value;
		}

		public bool GetCloseAfterDrain()
		{
			return closeAfterDrain;
		}

		public void SetAbortOnStop(bool value)
		{
			abortOnStop = value;
		}

		public bool GetAbortOnStop()
		{
			return abortOnStop;
		}

		public void AttachStream(TlsProtocolBase stream)
		{
			// The socket stays blocking while a stream is attached; DetachStream restores
			// DefaultBlocking.
			CurrentSocket.Blocking = true;
			streamBuffer = new byte[20480];
			// If nothing has been received yet, the first CompleteRead hands the stream bytes
			// straight from the ring; after that it uses streamBuffer.
			streamPending = !ReceivedAny;
			streamBuffered = false;
			ActiveStream = stream;
			ActiveStream.RDD(this);
			// Data that arrived earlier is handled at once by clearing pumping and calling
			// OnDataReady.
			if (ReceivedAny)
			{
				pumping = false;
				OnDataReady();
			}
		}

		public void DetachStream()
		{
			lock (SyncRoot)
			{
				if (ActiveStream != null)
				{
					// With abortOnStop, Sm is called and the loop below waits for ActiveStream to
					// become null; otherwise the stream is dropped immediately and its buffered
					// bytes go to the ring.
					if (abortOnStop)
					{
						ActiveStream.Sm();
					}
					else
					{
						ActiveStream = null;
						streamBuffered = true;
						streamPending = false;
					}
				}
				// Calls Host.NN while holding SyncRoot until the stream is cleared.
				while (ActiveStream != null)
				{
					Host.NN();
				}
			}

			if (CurrentSocket != null)
			{
				CurrentSocket.Blocking = DefaultBlocking;
			}
		}

		public bool GetReceivedAny()
		{
			return ReceivedAny;
		}

		public void SetReceivedAny(bool value)
		{
			ReceivedAny = value;
		}
	}
}
