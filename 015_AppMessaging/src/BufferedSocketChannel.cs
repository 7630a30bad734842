/*
 * Buffers bytes received from a socket in a circular array and cuts them into messages for the
 * host: CR/LF lines, runs ending in a delimiter, capped chunks, or whatever is left. Bytes enter
 * through WriteBuffer, WriteAndPump or CommitRead, which advance writePosition and run
 * ProcessReceived. ProcessReceived picks the framing, moves readStart past each delivered piece
 * and reports it through DeliverData and host.OnActivity. Outgoing data goes through SendInternal
 * either to a bound IStreamHandler or to DoSend. Socket-level connect, reset, read notification
 * and send are left to subclasses. Many accessors take lock (base.a), and the framing setters
 * re-pump at once.
 */
using System;
using System.Threading;
using System.Net.Sockets;

namespace App.Messaging
{
	internal abstract class BufferedSocketChannel : AuthenticatorSettings, IBufferedChannel
	{
		public const int ErrCodeOne = 100;
		public const int ErrCodeTwo = 101;
		public const int ErrCodeThree = 102;
		public const int ErrAlreadyConnected = 104;
		public const int ErrCodeSix = 106;
		public const int ErrWouldBlock = 135;
		public const int ErrCodeFiveThousandOne = 5001;
		public const int ErrCodeFiveThousandTwo = 5002;
		private const int MillisecondsPerSecond = 1000;
		public const int ErrAlreadyConnecting = 1105;
		public const int ErrNotConnected = 1117;
		public const int ErrCodeOneOneOneNine = 1119;
		public const int ErrConnectionDropped = 1120;
		public const int DefaultRetries = 15;
		public const long RateWindowMilliseconds = 60000L;
		protected const int ModeIdleA = 0;
		protected const int ModeIdleB = 1;
		protected const int ModeIdleC = 0;
		protected const int StateDisconnected = 1;
		protected const int StateConnected = 2;
		protected ChannelHost host;
		protected System.Net.Sockets.Socket socket;
		protected System.Net.Sockets.Socket pendingSocket;
		protected bool isWaiting;
		protected int sendChannel;
		/// <summary>
		/// Ring of 65537 bytes; at most 65536 are ever unread because GetFreeSpace always keeps one
		/// slot empty.
		/// </summary>
		protected byte[] buffer;
		/// <summary>
		/// When non-null, every framing method copies into this array instead of allocating, and
		/// publishes the length in host.TimeoutValue; ProcessReceived then reports that value
		/// instead of data.Length.
		/// </summary>
		protected byte[] directBuffer;
		/// <summary>
		/// readStart is the first undelivered byte, readPosition the cursor of the framing scan in
		/// progress (between readStart and writePosition), and writePosition the next slot to fill;
		/// readStart == writePosition means empty.
		/// </summary>
		protected int readStart;
		protected int readPosition;
		protected int writePosition;
		/// <summary>
		/// Values as used here: 0 makes forced pumps return at once, 1 is what IsConnectedState
		/// tests for, and 2 is set by a zero-length CommitRead and makes a forced pump drain the
		/// buffer and then signal disconnect.
		/// </summary>
		protected int connectionState;
		protected bool hasReceived;
		protected bool isClosing;
		protected System.Threading.Thread workerThread;
		protected CodedException lastError;
		protected bool isAsync;
		/// <summary>
		/// With isAsync, a set flag disconnects the channel at the end of the first pump that
		/// leaves nothing unread.
		/// </summary>
		protected bool pendingToggle;
		protected bool autoReconnect;
		private int connectMode;
		private bool keepAlive;
		private bool reconnectEnabled;
		private bool appendMode;
		private int maxReadLength;
		private bool isRecording;
		protected long bytesInWindow;
		private long timeoutValue;
		private long rateMeasureStart;
		protected long rateWindowStart;
		private bool isPumping;
		private bool keepOpen;
		private bool suppressEvents;
		protected bool blockingFlag;
		protected bool replaceBuffer;
		protected IStreamHandler activeReader;
		protected byte[] scratchBuffer;
		protected bool defaultBlocking = true;
		protected bool isReadable = true;
		protected bool isCopying = true;
		private int maxChunkSize = 0x0800;
		/// <summary>
		/// -1 when no line was just cut; otherwise the CR (13) or LF (10) that ended the last line,
		/// so the next pump can drop the LF of a CR LF pair.
		/// </summary>
		private int lastLineTerminator = -1;
		/// <summary>
		/// Delimiter used by MatchDelimiter; an empty array turns delimiter framing off and also
		/// lets ReadAvailable hand over partial data.
		/// </summary>
		private byte[] pendingBytes = AuthenticatorSettings.EmptyBytes;
		/// <summary>
		/// The accepted socket is parked in pendingSocket; socket stays null until SetSocket, so
		/// SendRange fails with ErrNotConnected before then.
		/// </summary>
		public BufferedSocketChannel(ChannelHost owner, System.Net.Sockets.Socket acceptedSocket, object settings) : base(settings)
		{
			host = owner;
			pendingSocket = acceptedSocket;
			this.buffer = new byte[65537];
		}
		/// <summary>
		/// Tears down the current connection first, which resets the reader and signals disconnect,
		/// then clears socket and parks the new one; ProcessReceived stops its loop when it sees
		/// socket change.
		/// </summary>
		public void SwapSocket(object newSocket)
		{
			ApplyConnectionState(false, false);
			socket = null;
			pendingSocket = (System.Net.Sockets.Socket)newSocket;
		}
		public void SetSocket(object newSocket)
		{
			socket = (System.Net.Sockets.Socket)newSocket;
		}
		public object GetSocket()
		{
			return socket;
		}
		public bool IsSocketNull()
		{
			return socket == null;
		}
		public bool IsReadEnabled()
		{
			lock (base.a) {
				return isReadable;
			}
		}
		/// <summary>
		/// Enabling runs a forced pump at once so bytes that piled up while disabled are delivered
		/// without waiting for new input.
		/// </summary>
		public void SetReadEnabled(bool enabled)
		{
			lock (base.a) {
				isReadable = enabled;
				if (enabled) {
					this.PumpReadsNow();
				}
			}
		}
		public bool GetKeepAlive()
		{
			return this.keepAlive;
		}
		public void SetKeepAlive(bool value)
		{
			this.keepAlive = value;
		}
		public bool GetReconnectEnabled()
		{
			return reconnectEnabled;
		}
		public void SetReconnectEnabled(bool value)
		{
			reconnectEnabled = value;
		}
		public bool GetAppendMode()
		{
			return this.appendMode;
		}
		/// <summary>
		/// Like the other framing setters, it re-pumps while readable so bytes already buffered are
		/// cut under the new rule.
		/// </summary>
		public void SetAppendMode(bool value)
		{
			lock (base.a) {
				this.appendMode = value;
				if (isReadable) {
					this.PumpReadsNow();
				}
			}
		}
		public byte[] GetPendingBytes()
		{
			lock (base.a) {
				return pendingBytes;
			}
		}
		public void SetPendingBytes(byte[] value)
		{
			lock (base.a) {
				pendingBytes = value;
				if (isReadable) {
					this.PumpReadsNow();
				}
			}
		}
		public int GetMaxChunkSize()
		{
			lock (base.a) {
				return maxChunkSize;
			}
		}
		public void SetMaxChunkSize(int value)
		{
			lock (base.a) {
				// A chunk must fit in the ring, which holds at most buffer.Length - 1 bytes; e.g.
				// 100000 becomes 65536.
				if (value >= this.buffer.Length) {
					value = this.buffer.Length - 1;
				}
				maxChunkSize = value;
				if (isReadable) {
					this.PumpReadsNow();
				}
			}
		}
		public int GetMaxReadLength()
		{
			lock (base.a) {
				return maxReadLength;
			}
		}
		public void SetMaxReadLength(int value)
		{
			lock (base.a) {
				maxReadLength = value;
				if (isReadable) {
					this.PumpReadsNow();
				}
			}
		}
		public bool GetIsAsync()
		{
			return isAsync;
		}
		public void SetIsAsync(bool value)
		{
			// Clearing pendingToggle drops a disconnect queued under the previous mode.
			pendingToggle = false;
			isAsync = value;
		}
		public bool GetAutoReconnect()
		{
			return autoReconnect;
		}
		public void SetAutoReconnect(bool value)
		{
			autoReconnect = value;
		}
		public int GetSendChannel()
		{
			return sendChannel;
		}
		public bool GetIsRecording()
		{
			return isRecording;
		}
		public void SetIsRecording(bool value)
		{
			isRecording = value;
		}
		public long GetTimeoutValue()
		{
			return timeoutValue;
		}
		public void SetTimeoutValue(long value)
		{
			timeoutValue = value;
		}
		public bool GetIsCopying()
		{
			return isCopying;
		}
		public void SetIsCopying(bool value)
		{
			isCopying = value;
		}
		/// <summary>
		/// Sets all three fields without pumping, unlike the single setters.
		/// </summary>
		public void SetReadState(byte[] delimiter, int chunkSize, bool readable)
		{
			pendingBytes = delimiter;
			maxChunkSize = chunkSize;
			isReadable = readable;
		}
		/// <summary>
		/// Copies only into the contiguous free run, so the copy never wraps; e.g. 1000 bytes with
		/// 600 free returns 600 and the caller must resend the other 400. Received data is recorded
		/// with 1, sent data with 0.
		/// </summary>
		public int WriteBuffer(byte[] data, int offset, int length)
		{
			int count = System.Math.Min(length, GetFreeSpace());
			System.Array.Copy(data, offset, buffer, writePosition, count);
			host.Record(1, data, offset, count);
			writePosition = WrapIndex(writePosition, count);
			PumpReads();
			return count;
		}
		public void PumpReads()
		{
			ProcessReceived(false);
		}
		/// <summary>
		/// The forced pump is the only one that discards leftovers, signals disconnect on state 2
		/// or calls OnReadable on state 1.
		/// </summary>
		public void PumpReadsNow()
		{
			ProcessReceived(true);
		}
		/// <summary>
		/// Refuses while any socket exists: 104 if it is connected, ErrAlreadyConnecting if not
		/// yet. The connect blocks only when host.timeout is non-zero.
		/// </summary>
		public void Connect(bool connect)
		{
			lock (base.a) {
				if (connect && socket != null) {
					if (socket.Connected) {
						throw new CodedException(104, "Already connected. If you want to reconnect, close the current connection first.");
					} else {
						throw new CodedException(ErrAlreadyConnecting, "Already connecting. If you want to reconnect, close the current connection first.");
					}
				}
				ApplyConnectionState(connect, host.timeout != 0);
			}
		}
		/// <summary>
		/// On connect, connectMode 0 means blocking and 1 non-blocking; a blocking connect returns
		/// only once the state reaches 1. A CodedException resets the reader and is rethrown. On
		/// disconnect, nothing happens without a socket; otherwise the reader is reset and
		/// lastError is reported.
		/// </summary>
		public void ApplyConnectionState(bool connect, bool blocking)
		{
			if (connect) {
				this.connectMode = blocking ? ModeIdleC : StateDisconnected;
				isWaiting = false;
				try {
					this.DoConnect();
					if (this.connectMode == ModeIdleC) {
						// Polls through host.WaitForTimeout; a socket cleared meanwhile becomes
						// ErrConnectionDropped instead of an endless wait.
						while (!IsConnectedState()) {
							if (socket == null) {
								throw new CodedException(ErrConnectionDropped, "Connection dropped by remote host.");
							}
							host.WaitForTimeout();
						}
					}
				}
				catch (CodedException ex) {
					// Read before ResetReader so it reflects the failure-time buffer; disconnect
					// is signalled only when state 2 still had unread bytes.
					bool hadData = connectionState == StateConnected && this.HasUnreadData();
					ResetReader();
					if (hadData) {
						SignalDisconnect(lastError);
					}
					throw ex;
				}
			} else {
				if (socket == null) {
					return;
				}
				ResetReader();
				SignalDisconnect(lastError);
			}
		}
		public void Send(byte[] data)
		{
			SendRange(data, 0, data.Length);
		}
		public void SendRange(byte[] data, int offset, int length)
		{
			lock (base.a) {
				if (socket == null) {
					throw new CodedException(BufferedSocketChannel.ErrNotConnected, "Action impossible while not connected.");
				}
			}
			// Sends use defaultBlocking, which is true unless a subclass changes it.
			SendInternal(data, offset, length, 1, defaultBlocking);
		}
		public void SendWithFlags(byte[] data, int offset, int length, int flags)
		{
			// Always blocking, so this path never raises ErrWouldBlock.
			SendInternal(data, offset, length, flags, true);
		}
		public void SendInternal(byte[] data, int offset, int length, int flags, bool blocking)
		{
			lock (base.a) {
				// A non-blocking send is allowed only while isWaiting is set, and each send clears
				// it, so every non-blocking send needs it set again.
				if (!isWaiting && !blocking) {
					SignalWouldBlock();
					throw new CodedException(BufferedSocketChannel.ErrWouldBlock, "Operation would block.");
				}
				isWaiting = false;
			}
			host.Record(ModeIdleC, data, offset, length);
			// A bound reader takes the data along with flags; DoSend is bypassed entirely.
			if (activeReader != null) {
				activeReader.WriteApplicationData(data, offset, length, flags);
			} else {
				DoSend(data, offset, length, flags, blocking);
			}
		}
		/// <summary>
		/// Copies length bytes starting at readStart, split in two when the unread region wraps;
		/// e.g. with 65537 slots, readStart 65530 and length 10, 7 bytes come from the end and 3
		/// from index 0.
		/// </summary>
		protected void CopyFromBuffer(byte[] target, int length)
		{
			if (writePosition > this.readStart) {
				System.Array.Copy(buffer, this.readStart, target, 0, length);
			} else {
				if (this.readStart + length <= this.buffer.Length) {
					System.Array.Copy(buffer, this.readStart, target, 0, length);
				} else {
					System.Array.Copy(buffer, this.readStart, target, 0, this.buffer.Length - this.readStart);
					int rest = length - (this.buffer.Length - this.readStart);
					System.Array.Copy(buffer, 0, target, this.buffer.Length - this.readStart, rest);
				}
			}
		}
		/// <summary>
		/// Scans from readPosition, which keeps its place between pumps, so bytes already rejected
		/// are not rescanned. It returns a limit-sized chunk with found false if the scanned span
		/// reaches the limit. It returns data before the delimiter, with found true and
		/// readPosition past the delimiter, on a match. Otherwise it returns null.
		/// </summary>
		protected byte[] MatchDelimiter(byte[] delimiter, ref bool found)
		{
			int position = readPosition;
			int step = 0;
			int delimiterLength = delimiter.Length;
			byte[] result = null;
			int limit = GetMaxChunkSize();
			if (GetMaxReadLength() > 0) {
				limit = System.Math.Min(GetMaxReadLength(), limit);
			}
			while (true) {
				// FindByteRun only yields a position when delimiterLength bytes are available
				// there, so an incomplete delimiter waits for more data.
				if ((position = FindByteRun(readPosition, step, delimiterLength)) != -1) {
					readPosition = position;
					if (limit > 0 && WrapIndex(readPosition, -this.readStart) == limit) {
						if (directBuffer != null) {
							result = directBuffer;
							host.TimeoutValue = limit;
						} else {
							result = new byte[limit];
						}
						CopyFromBuffer(result, limit);
						break;
					}
					int scan = readPosition;
					int matched = 0;
					for (; matched < delimiterLength && this.buffer[scan] == delimiter[matched]; scan = WrapIndex(scan, 1), matched++) {
					}
					if (matched == delimiterLength) {
						// Span from readStart to the end of the delimiter, minus the delimiter;
						// e.g. readStart 0 and "ab\r\n" with delimiter "\r\n" gives scan 4 and
						// length 2, "ab".
						int length = WrapIndex(scan, -this.readStart) - delimiterLength;
						if (directBuffer != null) {
							result = directBuffer;
							host.TimeoutValue = length;
						} else {
							result = new byte[length];
						}
						CopyFromBuffer(result, length);
						readPosition = scan;
						found = true;
						break;
					}
					step = 1;
					continue;
				}
				break;
			}
			return result;
		}
		/// <summary>
		/// Advances start by step and returns it only if at least needed bytes lie between it and
		/// writePosition; with needed 0 it always returns the advanced index.
		/// </summary>
		protected int FindByteRun(int start, int step, int needed)
		{
			int next = WrapIndex(start, step);
			if (WrapIndex(writePosition, -next) < needed) {
				return -1;
			}
			return next;
		}
		/// <summary>
		/// Wraps only once, so |delta| must stay below buffer.Length; e.g. WrapIndex(65536, 1) is 0
		/// and WrapIndex(10, -20) is 65527.
		/// </summary>
		protected int WrapIndex(int index, int delta)
		{
			int result = index + delta;
			if (result < 0) {
				result += this.buffer.Length;
			} else if (result >= this.buffer.Length) {
				result -= this.buffer.Length;
			}
			return result;
		}
		/// <summary>
		/// Stops at the first CR or LF and returns the bytes before it; e.g. "hi\r\n" gives "hi",
		/// readPosition 3 and lastLineTerminator 13, and the next pump skips the LF.
		/// </summary>
		protected byte[] ReadLine()
		{
			int position = readPosition;
			int step = 0;
			byte[] result = null;
			for (; (position = FindByteRun(readPosition, step, 1)) != -1; step = 1) {
				readPosition = position;
				int value = this.buffer[readPosition];
				if (value == 10 || value == 13) {
					readPosition = WrapIndex(readPosition, 1);
					int length = WrapIndex(readPosition, -this.readStart) - 1;
					if (directBuffer != null) {
						result = directBuffer;
						host.TimeoutValue = length;
					} else {
						result = new byte[length];
					}
					CopyFromBuffer(result, length);
					this.lastLineTerminator = value;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Delivers exactly size bytes when that many are unread. With no delimiter it delivers
		/// everything unread. Otherwise it returns null so MatchDelimiter can wait for the
		/// delimiter.
		/// </summary>
		protected byte[] ReadAvailable()
		{
			byte[] result;
			int size = GetMaxChunkSize();
			if (GetMaxReadLength() > 0) {
				size = System.Math.Min(GetMaxReadLength(), size);
			}
			if (WrapIndex(writePosition, -this.readStart) >= size) {
				if (directBuffer != null) {
					result = directBuffer;
					host.TimeoutValue = size;
				} else {
					result = new byte[size];
				}
				CopyFromBuffer(result, size);
				readPosition = WrapIndex(this.readStart, size);
				return result;
			}
			if (pendingBytes.Length == 0) {
				int available = WrapIndex(writePosition, -this.readStart);
				if (directBuffer != null) {
					result = directBuffer;
					host.TimeoutValue = available;
				} else {
					result = new byte[available];
				}
				CopyFromBuffer(result, available);
				readPosition = writePosition;
				return result;
			}
			return null;
		}
		/// <summary>
		/// Counts only the contiguous run after writePosition; e.g. readStart 100 and writePosition
		/// 65000 give 537, readStart 0 gives 536 so writePosition cannot wrap onto readStart, and
		/// writePosition 50 below readStart 100 gives 49.
		/// </summary>
		protected int GetFreeSpace()
		{
			int free;
			if (writePosition >= this.readStart) {
				free = this.buffer.Length - writePosition;
				if (this.readStart == 0) {
					free--;
				}
			} else {
				free = this.readStart - writePosition - 1;
			}
			return free;
		}
		protected bool HasUnreadData()
		{
			return !(this.readStart == writePosition);
		}
		protected bool IsConnectedState()
		{
			lock (base.a) {
				return connectionState == StateDisconnected;
			}
		}
		/// <summary>
		/// The reader's connection is closed only in states other than 0 and 2. DoReset runs
		/// whether or not a reader was bound.
		/// </summary>
		protected void ResetReader()
		{
			lock (base.a) {
				if (activeReader != null) {
					if (connectionState != ModeIdleC && connectionState != StateConnected) {
						activeReader.CloseConnection();
					}
					activeReader = null;
					scratchBuffer = null;
					replaceBuffer = blockingFlag = false;
				}
				DoReset();
			}
		}
		/// <summary>
		/// SignalError(null) reports a successful connect before SignalConnected, and
		/// SignalConnected is skipped if the socket was cleared meanwhile.
		/// </summary>
		protected void FinishConnect()
		{
			if (this.connectMode == ModeIdleC) {
				Platform.PulseAll(base.a);
			}
			host.OnActivity(ModeIdleC);
			SignalError(null);
			if (socket != null) {
				SignalConnected();
			}
		}
		protected void FailConnection(CodedException error)
		{
			// Only the first error is stored, and only for blocking connects.
			if (this.connectMode == ModeIdleC && host.o == null) {
				host.o = error;
			}
			SignalError(error);
			Platform.PulseAll(base.a);
		}
		/// <summary>
		/// Returns at once when no limit is set (rate -1); otherwise yields through the host until
		/// the measured rate drops to timeoutValue.
		/// </summary>
		protected void WaitForTimeout()
		{
			long rate = GetTransferRate();
			if (rate < 0L) {
				return;
			}
			while (rate > timeoutValue) {
				host.WaitForTimeout();
				rate = GetTransferRate();
			}
		}
		protected void CommitRead(int count)
		{
			try {
				if (count > 0) {
					if (activeReader != null) {
						// blockingFlag means the bytes were read straight into the ring at
						// readStart before the reader bound, so they are passed from there once;
						// later reads come from scratchBuffer.
						if (blockingFlag) {
							activeReader.ReceiveRecords(this.buffer, this.readStart, count);
							blockingFlag = false;
						} else {
							activeReader.ReceiveRecords(scratchBuffer, 0, count);
						}
						// Reader-consumed bytes must not advance writePosition.
						count = 0;
					}
					// replaceBuffer marks the reader as detached; data left in scratchBuffer is
					// copied into the ring and the reader state is dropped.
					if (replaceBuffer) {
						if (scratchBuffer != null) {
							System.Array.Copy(scratchBuffer, 0, this.buffer, writePosition, count);
						} else {
							count = 0;
						}
						replaceBuffer = false;
						activeReader = null;
						scratchBuffer = null;
					}
					if (activeReader == null) {
						host.Record(1, this.buffer, writePosition, count);
					}
					writePosition = WrapIndex(writePosition, count);
					hasReceived = true;
				} else if (connectionState != ModeIdleC) {
					connectionState = StateConnected;
				}
				this.PumpReadsNow();
			}
			catch {
			}
		}
		private void ProcessReceived(bool force)
		{
			if (force && connectionState == ModeIdleC) {
				return;
			}
			// Prevents re-entry and, when host.masterThread is set, runs only on that thread;
			// other callers just pulse waiters.
			if (isPumping || host.masterThread != null && System.Threading.Thread.CurrentThread != host.masterThread) {
				Platform.PulseAll(base.a);
				return;
			}
			isPumping = true;
			try {
				object currentSocket = socket;
				// Stops as soon as socket is swapped, so bytes from the old connection are not
				// framed as the new one's.
				while (currentSocket == socket) {
					if (this.lastLineTerminator != -1) {
						if (!this.HasUnreadData()) {
							break;
						}
						if (this.lastLineTerminator == 13 && this.buffer[readPosition] == 10) {
							// Drops the LF after a CR-terminated line; FindByteRun with needed 0
							// simply advances by one.
							this.readStart = readPosition = FindByteRun(readPosition, 1, 0);
						}
						this.lastLineTerminator = -1;
					}
					if (!isReadable) {
						break;
					}
					byte[] data;
					if (this.HasUnreadData()) {
						// Line mode is tried first, then the delimiter, then raw chunks; each
						// delivery loops to cut the next piece.
						if (GetAppendMode()) {
							data = ReadLine();
							if (data != null) {
								this.readStart = readPosition;
								host.OnActivity(data == directBuffer ? host.TimeoutValue : data.Length);
								this.DeliverData(data, true);
								continue;
							}
						}
						if (pendingBytes.Length != 0) {
							bool found = false;
							data = MatchDelimiter(pendingBytes, ref found);
							if (data != null) {
								this.readStart = readPosition;
								host.OnActivity(data == directBuffer ? host.TimeoutValue : data.Length);
								this.DeliverData(data, found);
								continue;
							}
						}
						data = ReadAvailable();
						if (data != null) {
							this.readStart = readPosition;
							host.OnActivity(data == directBuffer ? host.TimeoutValue : data.Length);
							this.DeliverData(data, false);
							continue;
						}
					}
					if (!force || connectionState != StateConnected) {
						break;
					}
					// Only a forced pump in state 2 gets here with bytes no rule could cut, and it
					// discards them.
					this.readStart = readPosition = writePosition;
					break;
				}
			}
			finally {
				isPumping = false;
				// Runs even if delivery throws, so isPumping never stays set.
				if (isAsync && pendingToggle && !this.HasUnreadData()) {
					pendingToggle = false;
					ApplyConnectionState(false, false);
				}
			}
			if (force && connectionState == StateConnected && !this.HasUnreadData()) {
				ResetReader();
				SignalDisconnect(lastError);
				lastError = null;
			}
			if (force && connectionState == StateDisconnected) {
				OnReadable();
			}
		}
		/// <summary>
		/// Every 60000-unit span, the window restarts and bytesInWindow is zeroed. The rate is
		/// bytes divided by (elapsed / 1000.0); e.g. 30000 bytes over an elapsed 1500 gives 20000.
		/// It is -1 when timeoutValue is not positive, and 0 right after a restart.
		/// </summary>
		private long GetTransferRate()
		{
			long now, rate;
			lock (base.a) {
				now = ArrayUtil.y();
				if (now - rateWindowStart > 60000L) {
					rateMeasureStart = rate = now;
					rateWindowStart = rate;
					bytesInWindow = 0L;
				}
				if (timeoutValue <= 0L) {
					rate = -1L;
				} else if (now - rateMeasureStart <= 0L) {
					rate = 0L;
				} else {
					if (bytesInWindow < 0L) {
						bytesInWindow = 0L;
					}
					rate = (long)(bytesInWindow / ((now - rateMeasureStart) / 1000.0));
				}
			}
			return rate;
		}
		/// <summary>
		/// Subclasses must override these five; the base versions throw NotSupportedException.
		/// </summary>
		protected virtual bool TryOpen()
		{
			throw new System.NotSupportedException();
		}
		protected virtual void DoConnect()
		{
			throw new System.NotSupportedException();
		}
		protected virtual void DoReset()
		{
			throw new System.NotSupportedException();
		}
		public virtual void OnReadable()
		{
			throw new System.NotSupportedException();
		}
		public virtual void DoSend(byte[] data, int offset, int length, int flags, bool blocking)
		{
			throw new System.NotSupportedException();
		}
		/// <summary>
		/// These hooks only forward to host callbacks and can be overridden.
		/// </summary>
		public virtual void SignalError(CodedException error)
		{
			host.OnSocketConnected(error);
		}
		public virtual void SignalDisconnect(CodedException error)
		{
			host.OnSocketClosed(error);
		}
		public virtual void DeliverData(byte[] data, bool endOfLine)
		{
			host.OnDataArrived(data, endOfLine);
		}
		public virtual void SignalFailure(CodedException error)
		{
			host.OnSocketError(error);
		}
		public virtual void SignalConnected()
		{
			host.OnReadyToSend();
		}
		public virtual void SignalWouldBlock()
		{
			host.GetTimeout();
		}
		public virtual void SendDirect(int channel, byte[] data)
		{
			host.OnSend(channel, data);
		}
		/// <summary>
		/// Same as WriteBuffer but pumps with force, so end-of-stream and OnReadable handling also
		/// run.
		/// </summary>
		public int WriteAndPump(byte[] data, int offset, int length)
		{
			int count = System.Math.Min(length, GetFreeSpace());
			System.Array.Copy(data, offset, this.buffer, writePosition, count);
			host.Record(1, data, offset, count);
			writePosition = WrapIndex(writePosition, count);
			this.PumpReadsNow();
			return count;
		}
		public void SendWithId(byte[] data, int offset, int length, int flags, int channel)
		{
			DoSend(data, offset, length, flags, true);
			// The channel is stored only after DoSend returns, so a throwing send leaves the
			// previous one for SendPending.
			sendChannel = channel;
		}
		public void SendPending(byte[] data)
		{
			SendDirect(sendChannel, data);
		}
		public void OnError(CodedException error)
		{
		}
		public void OnClose()
		{
		}
		/// <summary>
		/// Detaches the reader and pulses waiters such as UnbindReader's loop; with keepOpen, a
		/// closing reader leaves the channel in state 2.
		/// </summary>
		public void ResetChannel(bool closing)
		{
			lock (base.a) {
				replaceBuffer = true;
				blockingFlag = false;
				activeReader = null;
				Platform.PulseAll(base.a);
			}
			if (closing && keepOpen) {
				connectionState = StateConnected;
			}
		}
		public void YieldToHost()
		{
			host.WaitForTimeout();
		}
		public IStreamHandler GetActiveReader()
		{
			return activeReader;
		}
		public void SetKeepOpen(bool value)
		{
			keepOpen = value;
		}
		public bool GetKeepOpen()
		{
			return keepOpen;
		}
		public void SetSuppressEvents(bool value)
		{
			this.suppressEvents = value;
		}
		public bool GetSuppressEvents()
		{
			return this.suppressEvents;
		}
		/// <summary>
		/// Switches the socket to blocking and gives the reader a 20480-byte scratch array. If
		/// nothing was received yet, the first read goes straight into the ring. Otherwise
		/// OnReadable is called at once so the handshake sees waiting data.
		/// </summary>
		public void BindReader(IStreamHandler reader)
		{
			socket.Blocking = true;
			scratchBuffer = new byte[20480];
			blockingFlag = !hasReceived;
			replaceBuffer = false;
			activeReader = reader;
			activeReader.BeginHandshake(this);
			if (hasReceived) {
				isPumping = false;
				OnReadable();
			}
		}
		public void UnbindReader()
		{
			lock (base.a) {
				if (activeReader != null) {
					// With suppressEvents set, the reader is asked to close and the loop waits
					// until something clears activeReader; otherwise it is detached at once.
					if (this.suppressEvents) {
						activeReader.CloseConnection();
					} else {
						activeReader = null;
						replaceBuffer = true;
						blockingFlag = false;
					}
				}
				while (activeReader != null) {
					host.WaitForTimeout();
				}
			}
			if (socket != null) {
				// Restores the blocking mode that BindReader overrode.
				socket.Blocking = defaultBlocking;
			}
		}
		public bool GetHasReceived()
		{
			return hasReceived;
		}
		public void SetHasReceived(bool value)
		{
			hasReceived = value;
		}
	}
}
