/*
 * Buffers received bytes in a circular array and splits them into blocks before passing each one
 * to the session through OnDataReceived. A block can be a line ended by CR or LF, a run ended by a
 * delimiter byte sequence, or a fixed-size chunk. Bytes enter through ConsumeBytes, after a
 * subclass has written into the array, or through ReadCodec. Both advance ReceiveEnd and call
 * FlushPending, whose loop in ProcessBuffer takes blocks from ReceiveStart onward. Outgoing bytes
 * go through SendBytes to an attached IStreamCodec or to the subclass's SendMessage. Shared state
 * is changed under lock on Payload, and RequestState (0, 1 or 2) decides whether flushing runs,
 * whether a graceful close waits, and when leftover bytes are dropped.
 */
using System;
using System.Net.Sockets;

namespace DataAccess
{
    /// <summary>
    /// Subclasses have to override OnConnect, OnDisconnect, ProcessPending and SendMessage, because
    /// the base versions throw NotSupportedException. ConnectionHelper, ResetHandler,
    /// ProcessBuffer, AttachHandler, SendBytes and WriteCodec all call these.
    /// </summary>
    internal abstract class BufferedSocketBase : DataChannelBase, IBlockCodec
    {
        protected ProtocolSession2 Session = null;
        /// <summary>
        /// Socket in use. ProcessBuffer stops delivering as soon as this reference changes, and
        /// WriteBytes refuses to send while it is null.
        /// </summary>
        protected Socket ActiveSocket = null;
        protected Socket PendingSocket = null;
        /// <summary>
        /// Lets one non-blocking send through. SendBytes clears it after each send, and
        /// ConnectionHelper clears it on a graceful close.
        /// </summary>
        protected bool writePending = false;
        protected bool UseBlockingIo = true;
        protected int PendingOffset = 0;
        /// <summary>
        /// Auto-flush gate. While false, ProcessBuffer still handles a pending CR/LF pair but
        /// delivers no blocks.
        /// </summary>
        protected bool IsReady = true;
        /// <summary>
        /// Ring buffer of 65537 bytes. AvailableBytes keeps one slot free, so a full buffer is
        /// never mistaken for an empty one (ReceiveStart == ReceiveEnd).
        /// </summary>
        protected byte[] ReceiveBuffer = null;
        /// <summary>
        /// When set, each extracted block is copied here instead of into a new array, and its
        /// length goes to Session.PendingBytes, because the array length does not match the block.
        /// </summary>
        protected byte[] UserBuffer = null;
        /// <summary>
        /// Index of the first unconsumed byte. It moves to ScanPosition only after a block has been
        /// delivered.
        /// </summary>
        protected int ReceiveStart = 0;
        /// <summary>
        /// Scan cursor between ReceiveStart and ReceiveEnd. ReadPacket and ReadLine leave it where
        /// they stopped, so the next call carries on from there instead of rescanning.
        /// </summary>
        protected int ScanPosition = 0;
        /// <summary>
        /// Index one past the last received byte. ConsumeBytes and ReadCodec are the only methods
        /// that advance it.
        /// </summary>
        protected int ReceiveEnd = 0;
        /// <summary>
        /// 0 means flushing is skipped, 1 means a read is outstanding (IsReadPending), and 2 means
        /// input has ended, so leftovers are dropped and the channel is reset once the buffer is
        /// empty.
        /// </summary>
        protected int RequestState = 0;
        protected bool IsDataPending = false;
        protected bool IsClosing = false;
        protected System.Threading.Thread WorkerThread = null;
        protected AppException PendingError2 = null;
        protected bool IsSending = false;
        protected bool IsFlushed = false;
        protected bool IsClosed = false;
        protected bool isActive = true;
        private bool secured = false;
        private int packetSize = 2048;
        /// <summary>
        /// Terminator (10 or 13) of the last line ReadLine returned, or -1. ProcessBuffer uses it
        /// to skip the LF of a CRLF pair on the next pass.
        /// </summary>
        private int lastTerminator = -1;
        protected long ByteCount = 0;
        /// <summary>
        /// Bytes-per-second limit used by ProcessTimeouts. A value of zero or less turns throttling
        /// off.
        /// </summary>
        private long maxRate = 0;
        private long rateWindowStart = 0;
        protected long LastActivityTicks = 0;
        /// <summary>
        /// Byte sequence that ends a packet. While it is non-empty, ReadAvailable stops handing out
        /// partial data.
        /// </summary>
        private byte[] delimiter = DataChannelBase.EmptyBytes;
        protected bool IsBuffered = false;
        protected bool IsFlushing = false;
        protected IStreamCodec CurrentHandler = null;
        /// <summary>
        /// 20480-byte buffer created by AttachHandler. It holds received bytes meant for
        /// CurrentHandler, and holds them again when a detach moves them back into the ring.
        /// </summary>
        protected byte[] WriteBuffer8 = null;
        private bool compressed = false;
        private int batchSize = 0;
        /// <summary>
        /// 0 when a graceful close waits for the outstanding read to finish, 1 otherwise.
        /// CloseSession and HandleError only dispose Payload and record the session error in mode
        /// 0.
        /// </summary>
        private int closeMode = 0;

        /// <summary>
        /// The socket is stored as PendingSocket, not ActiveSocket, so writes and socket-bound
        /// delivery cannot start until something else promotes it.
        /// </summary>
        public BufferedSocketBase(ProtocolSession2 session, Socket socket, Object state) : base(state)
        {
            this.HasData = false;
            this.CanWrite = false;
            this.IsSecure = false;
            this.IsEndOfStream = false;
            this.Session = session;
            this.PendingSocket = socket;
            this.ReceiveBuffer = new byte[65537];
        }

        public void SetSocket(object socket)
        {
            // Closes the current socket without waiting first. This runs before ActiveSocket is
            // cleared, so an error is reported only when a socket really was active.
            this.ConnectionHelper(false, false);
            this.ActiveSocket = null;
            this.PendingSocket = (Socket)socket;
        }

        public object GetSocket()
        {
            object socket = this.ActiveSocket;
            return socket;
        }

        public void SetAutoFlush(bool value)
        {
            // Changing the gate runs FlushPending at once, so data held back while the gate was
            // off is delivered in the same call.
            lock (this.Payload)
            {
                this.IsReady = value;
                if (value)
                {
                    this.FlushPending();
                }
            }
        }

        public bool IsSecured()
        {
            bool result;
            result = this.secured;
            return result;
        }

        public void IndexTable(bool value)
        {
            this.secured = value;
        }

        public bool IsNotified()
        {
            bool result = this.HasData;
            return result;
        }

        public void SetNotified(bool value)
        {
            this.HasData = value;
        }

        public bool IsCompressed()
        {
            bool result;
            result = this.compressed;
            return result;
        }

        public void SetCompressed(bool value)
        {
            // Each framing setter re-runs FlushPending, so bytes already buffered are split again
            // under the new rule. This flag makes ProcessBuffer read CR/LF-ended lines instead of
            // delimited packets.
            lock (this.Payload)
            {
                this.compressed = value;
                if (this.IsReady)
                {
                    this.FlushPending();
                }
            }
        }

        public byte[] GetPayload4()
        {
            object result;
            lock (this.Payload)
            {
                result = this.delimiter;
            }
            return result as byte[];
        }

        public void SetPayload(byte[] value)
        {
            lock (this.Payload)
            {
                this.delimiter = value;
                if (this.IsReady)
                {
                    this.FlushPending();
                }
            }
        }

        public int GetPacketSize()
        {
            int result;
            lock (this.Payload)
            {
                result = this.packetSize;
            }
            return result;
        }

        public void SetPacketSize(int value)
        {
            // The size is capped at ReceiveBuffer.Length - 1 (65536), the most unread bytes the
            // ring can hold. A larger size could never fill up, and no block would be produced.
            lock (this.Payload)
            {
                if (value >= this.ReceiveBuffer.Length)
                {
                    value = this.ReceiveBuffer.Length - 1;
                }

                this.packetSize = value;
                if (this.IsReady)
                {
                    this.FlushPending();
                }
            }
        }

        public int GetBatchSize()
        {
            int result;
            lock (this.Payload)
            {
                result = this.batchSize;
            }
            return result;
        }

        /// <summary>
        /// A positive batch size tightens the packet size: ReadPacket and ReadAvailable use the
        /// smaller of the two. Zero or less leaves the packet size as it is.
        /// </summary>
        public void SetBatchSize(int value)
        {
            lock (this.Payload)
            {
                this.batchSize = value;
                if (this.IsReady)
                {
                    this.FlushPending();
                }
            }
        }

        public bool GetIsSending()
        {
            bool result = this.IsSending;
            return result;
        }

        /// <summary>
        /// Starting or stopping sending clears IsFlushed. The close in ProcessBuffer's finally
        /// block needs both flags set with the buffer empty.
        /// </summary>
        public void SetSending(bool value)
        {
            this.IsFlushed = false;
            this.IsSending = value;
        }

        public bool GetIsClosed()
        {
            bool result = this.IsClosed;
            return result;
        }

        public void SetClosed(bool value)
        {
            this.IsClosed = value;
        }

        public int GetPendingOffset()
        {
            int result = this.PendingOffset;
            return result;
        }

        public bool IsPendingClose()
        {
            bool result;
            result = this.CanRead;
            return result;
        }

        public void SetPendingClose(bool value)
        {
            this.CanRead = value;
        }

        public long GetTimeoutTicks()
        {
            long result = this.maxRate;
            return result;
        }

        public void SetTimeoutTicks(long value)
        {
            this.maxRate = value;
        }

        public bool GetIsActive()
        {
            bool result;
            result = this.isActive;
            return result;
        }

        public void SetActive(bool value)
        {
            this.isActive = value;
        }

        public void FlushPending()
        {
            // Returns without doing anything while RequestState is 0. The framing setters call
            // this method too, but nothing happens before a read has started.
            this.ProcessBuffer(true);
        }

        /// <summary>
        /// With graceful false, this drops the handler and reports PendingError2 if a socket is
        /// active, then returns. With graceful true, it calls OnConnect and, when wait is true,
        /// calls Session.ScheduleCheck repeatedly until RequestState leaves 1.
        /// </summary>
        public void ConnectionHelper(bool graceful, bool wait)
        {
            if (!graceful)
            {
                if (this.ActiveSocket != null)
                {
                    this.ResetHandler();
                    this.ReportError(this.PendingError2);
                }
                return;
            }

            this.closeMode = wait ? 0 : 1;
            this.writePending = false;
            try
            {
                this.OnConnect();
                if (this.closeMode == 0)
                {
                    while (this.IsReadPending())
                    {
                        if (this.ActiveSocket == null)
                        {
                            // The socket was cleared while the wait was running, so the loop fails
                            // with error 1120 instead of spinning forever.
                            throw new AppException(1120, DaemonDataSourceFactory.ResolveName('\u0015', 1, 1485169262, typeof(TDS.Core.TDSProtocol)));
                        }

                        this.Session.ScheduleCheck();
                    }
                }
            }
            catch (AppException)
            {
                // This is computed before ResetHandler, so it reflects the state at the moment of
                // failure: input had ended and unread bytes were still buffered.
                bool hadData = this.RequestState == 2 && this.HasBufferedData();
                this.ResetHandler();
                if (hadData)
                {
                    this.ReportError(this.PendingError2);
                }

                throw;
            }
        }

        public void Write(byte[] buffer)
        {
            WriteBytes(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Checks ActiveSocket under the lock, then sends with flags 1 and the channel's own
        /// blocking mode.
        /// </summary>
        public void WriteBytes(byte[] buffer, int offset, int count)
        {
            lock (this.Payload)
            {
                if (this.ActiveSocket == null)
                {
                    throw new AppException(1117, ReturnValueCommand.DecodeTableEntry(1079453098, 3, 0, 3L));
                }
            }

            this.SendBytes(buffer, offset, count, 1, this.UseBlockingIo);
        }

        public void WriteChunk(byte[] buffer, int offset, int count, int flags)
        {
            this.SendBytes(buffer, offset, count, flags, true);
        }

        /// <summary>
        /// A non-blocking send without writePending set calls OnClosed and throws error 135.
        /// Otherwise the bytes go to Session.WriteChunk (first argument 0), then to the attached
        /// codec or to SendMessage.
        /// </summary>
        public void SendBytes(byte[] buffer, int offset, int count, int flags, bool blocking)
        {
            lock (this.Payload)
            {
                if (!this.writePending && !blocking)
                {
                    this.OnClosed();
                    throw new AppException(135, ReturnValueCommand.DecodeTableEntry(1079440774, 31, 7, 5L));
                }

                this.writePending = false;
            }

            this.Session.WriteChunk(0, buffer, offset, count);
            if (this.CurrentHandler != null)
            {
                this.CurrentHandler.WriteStreamBlock(buffer, offset, count, flags);
            }
            else
            {
                this.SendMessage(buffer, offset, count, flags, blocking);
            }
        }

        /// <summary>
        /// Copies count bytes starting at ReceiveStart and handles wrap-around. For example, with
        /// length 65537, ReceiveStart 65530 and count 10, seven bytes come from the end of the
        /// array and three from index 0.
        /// </summary>
        protected void CopyFromReceiveBuffer(byte[] target, int count)
        {
            int remaining;

            if (this.ReceiveEnd > this.ReceiveStart)
            {
                System.Array.Copy(this.ReceiveBuffer, this.ReceiveStart, target, 0, count);
            }
            else if (this.ReceiveStart + count > this.ReceiveBuffer.Length)
            {
                System.Array.Copy(this.ReceiveBuffer, this.ReceiveStart, target, 0, this.ReceiveBuffer.Length - this.ReceiveStart);
                remaining = count - (this.ReceiveBuffer.Length - this.ReceiveStart);

                System.Array.Copy(this.ReceiveBuffer, 0, target, this.ReceiveBuffer.Length - this.ReceiveStart, remaining);
            }
            else
            {
                System.Array.Copy(this.ReceiveBuffer, this.ReceiveStart, target, 0, count);
            }
        }

        /// <summary>
        /// Scans from ScanPosition for pattern. It returns a fixed-size block (found stays false)
        /// once the bytes scanned reach the packet size, the bytes before a full pattern match
        /// (found set to true) when one is found, or null when too few bytes remain to test the
        /// next position.
        /// </summary>
        protected byte[] ReadPacket(byte[] pattern, ref bool found)
        {
            byte[] result = null;
            int position = this.ScanPosition;
            int size = this.GetPacketSize();
            if (this.GetBatchSize() > 0)
            {
                size = Math.Min(this.GetBatchSize(), size);
            }

            while (true)
            {
                this.ScanPosition = position;
                // The distance from ReceiveStart to the cursor equals the size, so a full chunk is
                // returned even though no delimiter was seen.
                if (size > 0 && this.WrapIndex(this.ScanPosition, -this.ReceiveStart) == size)
                {
                    if (this.UserBuffer != null)
                    {
                        result = this.UserBuffer;
                        this.Session.PendingBytes = size;
                    }
                    else
                    {
                        result = new byte[size];
                    }

                    this.CopyFromReceiveBuffer(result, size);
                    return result;
                }

                int index = this.ScanPosition;
                int matched = 0;
                while (matched < pattern.Length && this.ReceiveBuffer[index] == pattern[matched])
                {
                    index = this.WrapIndex(index, 1);
                    matched++;
                }

                if (matched == pattern.Length)
                {
                    // The delimiter is excluded from the block. With ReceiveStart 100, pattern
                    // length 2 and a match ending at index 110, the length is 10 - 2 = 8.
                    // ScanPosition moves past the delimiter, so it is consumed too.
                    int length = this.WrapIndex(index, -this.ReceiveStart) - pattern.Length;
                    if (this.UserBuffer != null)
                    {
                        result = this.UserBuffer;
                        this.Session.PendingBytes = length;
                    }
                    else
                    {
                        result = new byte[length];
                    }

                    this.CopyFromReceiveBuffer(result, length);
                    this.ScanPosition = index;
                    found = true;
                    return result;
                }

                // Moves one byte forward, but only if at least pattern.Length bytes lie between
                // the new position and ReceiveEnd. Otherwise it returns null and leaves
                // ScanPosition for the next call.
                position = this.FindDelimiter(this.ScanPosition, 1, pattern.Length);
                if (position == -1)
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns start + offset (wrapped) when at least length bytes lie between that position
        /// and ReceiveEnd, and -1 otherwise. With length 0 it never returns -1, because WrapIndex
        /// yields a value from 0 up to ReceiveBuffer.Length - 1.
        /// </summary>
        protected int FindDelimiter(int start, int offset, int length)
        {
            int position;

            position = this.WrapIndex(start, offset);
            if (this.WrapIndex(this.ReceiveEnd, -position) >= length)
            {
                return position;
            }

            return -1;
        }

        /// <summary>
        /// Handles only one lap of wrap-around, so offsets must lie strictly between
        /// -ReceiveBuffer.Length and ReceiveBuffer.Length. With negative offsets it gives the
        /// forward distance, for example WrapIndex(5, -65530) = 12.
        /// </summary>
        protected int WrapIndex(int position, int offset)
        {
            int index = position + offset;

            if (index < 0)
            {
                index += this.ReceiveBuffer.Length;
            }
            else if (index >= this.ReceiveBuffer.Length)
            {
                index -= this.ReceiveBuffer.Length;
            }

            return index;
        }

        /// <summary>
        /// Finds the next CR or LF. The first check uses offset 0 so that the byte at ScanPosition
        /// itself is tested, and later checks move one byte at a time. The returned line leaves out
        /// its terminator.
        /// </summary>
        protected byte[] ReadLine()
        {
            byte[] line = null;
            int offset = 0;
            int position;

            while ((position = this.FindDelimiter(this.ScanPosition, offset, 1)) != -1)
            {
                this.ScanPosition = position;
                int value = this.ReceiveBuffer[this.ScanPosition];
                if (value == 10 || value == 13)
                {
                    this.ScanPosition = this.WrapIndex(this.ScanPosition, 1);
                    // ScanPosition already points past the terminator, so subtracting 1 leaves it
                    // out of the line length.
                    int length = this.WrapIndex(this.ScanPosition, -this.ReceiveStart) - 1;
                    if (this.UserBuffer != null)
                    {
                        line = this.UserBuffer;
                        this.Session.PendingBytes = length;
                    }
                    else
                    {
                        line = new byte[length];
                    }

                    this.CopyFromReceiveBuffer(line, length);
                    this.lastTerminator = value;
                    return line;
                }

                offset = 1;
            }

            return line;
        }

        /// <summary>
        /// Gives out a block of the packet size when that many bytes are buffered. Otherwise it
        /// returns null when a delimiter is set, since the delimiter must end the block, or else
        /// everything buffered.
        /// </summary>
        protected byte[] ReadAvailable()
        {
            byte[] data;
            int size = this.GetPacketSize();
            if (this.GetBatchSize() > 0)
            {
                size = Math.Min(this.GetBatchSize(), size);
            }

            if (this.WrapIndex(this.ReceiveEnd, -this.ReceiveStart) >= size)
            {
                if (this.UserBuffer != null)
                {
                    data = this.UserBuffer;
                    this.Session.PendingBytes = size;
                }
                else
                {
                    data = new byte[size];
                }

                this.CopyFromReceiveBuffer(data, size);
                this.ScanPosition = this.WrapIndex(this.ReceiveStart, size);
                return data;
            }

            if (this.delimiter.Length != 0)
            {
                return null;
            }

            int count = this.WrapIndex(this.ReceiveEnd, -this.ReceiveStart);
            if (this.UserBuffer != null)
            {
                data = this.UserBuffer;
                this.Session.PendingBytes = count;
            }
            else
            {
                data = new byte[count];
            }

            this.CopyFromReceiveBuffer(data, count);
            this.ScanPosition = this.ReceiveEnd;
            return data;
        }

        /// <summary>
        /// Gives the contiguous free space starting at ReceiveEnd, not the total free space. With
        /// ReceiveStart 10 and ReceiveEnd 5 it is 4. With ReceiveStart 0 and ReceiveEnd 0 it is
        /// 65536.
        /// </summary>
        protected int AvailableBytes()
        {
            int free;

            if (this.ReceiveEnd < this.ReceiveStart)
            {
                free = this.ReceiveStart - this.ReceiveEnd - 1;
            }
            else
            {
                free = this.ReceiveBuffer.Length - this.ReceiveEnd;
                if (this.ReceiveStart == 0)
                {
                    free--;
                }
            }

            return free;
        }

        protected bool HasBufferedData()
        {
            bool result;
            result = this.ReceiveStart != this.ReceiveEnd;
            return result;
        }

        protected bool IsReadPending()
        {
            bool result;
            lock (this.Payload)
            {
                result = (this.RequestState == 1);
            }
            return result;
        }

        /// <summary>
        /// Calls StartStream on the attached codec only while RequestState is 1, then drops the
        /// codec and its buffer. OnDisconnect runs whether a codec was attached or not.
        /// </summary>
        protected void ResetHandler()
        {
            lock (this.Payload)
            {
                if (this.CurrentHandler != null)
                {
                    if (this.RequestState != 0 && this.RequestState != 2)
                    {
                        this.CurrentHandler.StartStream();
                    }

                    this.CurrentHandler = null;
                    this.WriteBuffer8 = null;
                    this.IsBuffered = this.IsFlushing = false;
                }

                this.OnDisconnect();
            }
        }

        protected void CloseSession()
        {
            if (this.closeMode == 0)
            {
                NetworkUtilities.DisposeObject(this.Payload);
            }

            this.Session.Tick(0);
            this.OnError(null);
            if (this.ActiveSocket != null)
            {
                this.OnCompleted();
            }
        }

        /// <summary>
        /// Records the error on the session only in close mode 0, and only when no earlier error is
        /// stored, so the first error is kept.
        /// </summary>
        protected void HandleError(AppException error)
        {
            if (this.closeMode == 0 && this.Session.PendingError == null)
            {
                this.Session.PendingError = error;
            }

            this.OnError(error);
            NetworkUtilities.DisposeObject(this.Payload);
        }

        /// <summary>
        /// Calls Session.ScheduleCheck repeatedly until the measured rate falls to maxRate or
        /// below. ComputeRate returns -1 when no limit is set, so the loop is skipped then.
        /// </summary>
        protected void ProcessTimeouts()
        {
            long rate = this.ComputeRate();
            if (rate >= 0)
            {
                while (rate > this.maxRate)
                {
                    this.Session.ScheduleCheck();
                    rate = this.ComputeRate();
                }
            }
        }

        /// <summary>
        /// Takes count newly received bytes. A count of zero or less ends input (RequestState 2)
        /// unless no read has started. A positive count goes to an attached codec, is moved back
        /// from WriteBuffer8 after a detach, or just advances ReceiveEnd.
        /// </summary>
        protected void ConsumeBytes(int count)
        {
            try
            {
                if (count <= 0)
                {
                    if (this.RequestState != 0)
                    {
                        this.RequestState = 2;
                    }
                }
                else
                {
                    if (this.CurrentHandler != null)
                    {
                        if (this.IsBuffered)
                        {
                            this.CurrentHandler.WriteStream(this.ReceiveBuffer, this.ReceiveStart, count);
                            this.IsBuffered = false;
                        }
                        else
                        {
                            this.CurrentHandler.WriteStream(this.WriteBuffer8, 0, count);
                        }

                        // The codec has taken these bytes, so the ring buffer must not advance
                        // over them.
                        count = 0;
                    }

                    if (this.IsFlushing)
                    {
                        if (this.WriteBuffer8 != null)
                        {
                            // After SetCodecFlag, bytes read into the codec buffer are placed at
                            // ReceiveEnd, so the ring parser sees them as normal input.
                            System.Array.Copy(this.WriteBuffer8, 0, this.ReceiveBuffer, this.ReceiveEnd, count);
                        }
                        else
                        {
                            count = 0;
                        }

                        this.IsFlushing = false;
                        this.CurrentHandler = null;
                        this.WriteBuffer8 = null;
                    }

                    if (this.CurrentHandler == null)
                    {
                        // Passes the received bytes to the session with first argument 1, as
                        // ReadCodec does. SendBytes uses 0 for outgoing bytes.
                        this.Session.WriteChunk(1, this.ReceiveBuffer, this.ReceiveEnd, count);
                    }

                    this.ReceiveEnd = this.WrapIndex(this.ReceiveEnd, count);
                    this.IsDataPending = true;
                }

                this.FlushPending();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delivery loop. CanWrite guards against re-entry while it runs. It stops when the socket
        /// changes, when IsReady is false, or when no full block is available, and then handles the
        /// end-of-input and outstanding-read follow-ups.
        /// </summary>
        private void ProcessBuffer(bool flush)
        {
            if (flush && this.RequestState == 0)
            {
                return;
            }

            // A nested or blocked call does not run the loop. It calls
            // NetworkUtilities.DisposeObject on Payload and returns.
            if (this.CanWrite || (this.Session.StateText != null && (object)EvdeFen.Sql.SqlConditionNot.DecodeString(451, 409) != (object)this.Session.StateText))
            {
                NetworkUtilities.DisposeObject(this.Payload);
                return;
            }

            this.CanWrite = true;
            try
            {
                object socket = this.ActiveSocket;
                while (socket == (object)this.ActiveSocket)
                {
                    if (this.lastTerminator != -1)
                    {
                        if (!this.HasBufferedData())
                        {
                            break;
                        }

                        // A CR followed by LF forms one terminator. The LF is consumed by moving
                        // both indexes one byte forward. If no byte is buffered yet, the loop
                        // breaks above with lastTerminator kept.
                        if (this.lastTerminator == 13 && this.ReceiveBuffer[this.ScanPosition] == 10)
                        {
                            int next = this.FindDelimiter(this.ScanPosition, 1, 0);
                            this.ScanPosition = next;
                            this.ReceiveStart = next;
                        }

                        this.lastTerminator = -1;
                    }

                    if (!this.IsReady)
                    {
                        break;
                    }

                    if (this.HasBufferedData())
                    {
                        byte[] data;
                        if (this.IsCompressed())
                        {
                            data = this.ReadLine();
                            if (data != null)
                            {
                                this.ReceiveStart = this.ScanPosition;
                                // When the block was copied into UserBuffer, the array length is
                                // not the block length, so the count comes from
                                // Session.PendingBytes.
                                this.Session.Tick(data == this.UserBuffer ? this.Session.PendingBytes : data.Length);
                                this.OnDataReceived(data, true);
                                continue;
                            }
                        }
                        else
                        {
                            if (this.delimiter.Length != 0)
                            {
                                bool found = false;
                                data = this.ReadPacket(this.delimiter, ref found);
                                if (data != null)
                                {
                                    this.ReceiveStart = this.ScanPosition;
                                    this.Session.Tick(data == this.UserBuffer ? this.Session.PendingBytes : data.Length);
                                    this.OnDataReceived(data, found);
                                    continue;
                                }
                            }

                            // Runs when no delimiter is set or ReadPacket found nothing. With a
                            // delimiter set, it still returns packet-size blocks but never partial
                            // ones.
                            data = this.ReadAvailable();
                            if (data != null)
                            {
                                this.ReceiveStart = this.ScanPosition;
                                this.Session.Tick(data == this.UserBuffer ? this.Session.PendingBytes : data.Length);
                                this.OnDataReceived(data, false);
                                continue;
                            }
                        }
                    }

                    // Input has ended and no further block can be made, so the remaining bytes are
                    // dropped.
                    if (flush && this.RequestState == 2)
                    {
                        this.ScanPosition = this.ReceiveEnd;
                        this.ReceiveStart = this.ReceiveEnd;
                    }

                    break;
                }
            }
            finally
            {
                this.CanWrite = false;
                // Closes the socket without waiting once sending is on, IsFlushed is set, and
                // every buffered byte has been delivered.
                if (this.IsSending && this.IsFlushed && !this.HasBufferedData())
                {
                    this.IsFlushed = false;
                    this.ConnectionHelper(false, false);
                }
            }

            if (flush && this.RequestState == 2 && !this.HasBufferedData())
            {
                this.ResetHandler();
                this.ReportError(this.PendingError2);
                this.PendingError2 = null;
            }

            if (flush && this.RequestState == 1)
            {
                this.ProcessPending();
            }
        }

        /// <summary>
        /// Returns -1 when throttling is off, 0 when no time has passed, and otherwise ByteCount
        /// per second since rateWindowStart. For example, 50000 bytes over 2500 ms gives 20000.
        /// After 60 seconds without activity the window and the count restart.
        /// </summary>
        private long ComputeRate()
        {
            long now;

            lock (this.Payload)
            {
                now = TimeHelper.GetUnixTimeMilliseconds();
                if (now - this.LastActivityTicks > 60000)
                {
                    this.rateWindowStart = now;
                    this.LastActivityTicks = now;
                    this.ByteCount = 0;
                }

                if (this.maxRate <= 0)
                {
                    return -1;
                }

                if (now - this.rateWindowStart <= 0)
                {
                    return 0;
                }

                if (this.ByteCount < 0)
                {
                    this.ByteCount = 0;
                }

                return (long)(this.ByteCount / ((now - this.rateWindowStart) / 1000.0));
            }
        }

        protected virtual bool TryParseMessage()
        {
            throw new NotSupportedException();
        }

        protected virtual void OnConnect()
        {
            throw new NotSupportedException();
        }

        protected virtual void OnDisconnect()
        {
            throw new NotSupportedException();
        }

        public virtual void ProcessPending()
        {
            throw new NotSupportedException();
        }

        public virtual void SendMessage(byte[] buffer, int offset, int count, int flags, bool blocking)
        {
            throw new NotSupportedException();
        }

        public virtual void OnError(AppException error)
        {
            this.Session.Execute(error);
        }

        public virtual void ReportError(AppException error)
        {
            this.Session.HandleError(error);
        }

        public virtual void OnDataReceived(byte[] data, bool complete)
        {
            this.Session.WriteBuffer3(data, complete);
        }

        public virtual void OnWarning(AppException error)
        {
            this.Session.AbortWithError(error);
        }

        public virtual void OnCompleted()
        {
            this.Session.ValidateState();
        }

        public virtual void OnClosed()
        {
            this.Session.ResetReady();
        }

        public virtual void OnSend(int offset, byte[] data)
        {
            this.Session.OnCertificateReceived(offset, data);
        }

        /// <summary>
        /// Copies at most the contiguous free space and returns how many bytes were taken, so the
        /// caller has to offer the rest again. With 4 bytes free and count 10, it returns 4.
        /// </summary>
        public int ReadCodec(byte[] buffer, int offset, int count)
        {
            int copied;

            copied = Math.Min(count, this.AvailableBytes());
            System.Array.Copy(buffer, offset, this.ReceiveBuffer, this.ReceiveEnd, copied);
            this.Session.WriteChunk(1, buffer, offset, copied);
            this.ReceiveEnd = this.WrapIndex(this.ReceiveEnd, copied);

            this.FlushPending();

            return copied;
        }

        /// <summary>
        /// Sends blocking through SendMessage, then stores pendingOffset for the next
        /// WriteCodecBytes call, which passes it to OnSend.
        /// </summary>
        public void WriteCodec(byte[] buffer, int offset, int count, int flags, int pendingOffset)
        {
            this.SendMessage(buffer, offset, count, flags, true);
            this.PendingOffset = pendingOffset;
        }

        public void WriteCodecBytes(byte[] data)
        {
            this.OnSend(this.PendingOffset, data);
        }

        public void AttachCodec(AppException error)
        {
        }

        public void ResetCodec()
        {
        }

        /// <summary>
        /// Detaches the codec and marks the buffer so the next ConsumeBytes moves WriteBuffer8
        /// bytes into the ring. With flag set on a secure channel, input is also marked as ended.
        /// </summary>
        public void SetCodecFlag(bool flag)
        {
            lock (this.Payload)
            {
                this.IsFlushing = true;
                this.IsBuffered = false;
                this.CurrentHandler = null;
                NetworkUtilities.DisposeObject(this.Payload);
            }

            if (flag && this.IsSecure)
            {
                this.RequestState = 2;
            }
        }

        public void FinishCodec()
        {
            this.Session.ScheduleCheck();
        }

        public IStreamCodec GetCurrentHandler()
        {
            object handler = this.CurrentHandler;
            return handler as IStreamCodec;
        }

        public void SetCacheable(bool value)
        {
            this.IsSecure = value;
        }

        public bool IsCacheable()
        {
            bool result = this.IsSecure;
            return result;
        }

        public void SetPendingFlush(bool value)
        {
            this.IsEndOfStream = value;
        }

        public bool IsPendingFlush()
        {
            bool result;
            result = this.IsEndOfStream;
            return result;
        }

        /// <summary>
        /// Requires an active socket, which it switches to blocking mode. IsBuffered is set when no
        /// data is pending yet, so the next ConsumeBytes passes bytes to the codec straight from
        /// ReceiveBuffer. If data is already pending, CanWrite is cleared and ProcessPending runs.
        /// </summary>
        public void AttachHandler(IStreamCodec handler)
        {
            this.ActiveSocket.Blocking = true;
            this.WriteBuffer8 = new byte[20480];
            this.IsBuffered = !this.IsDataPending;
            this.IsFlushing = false;
            this.CurrentHandler = handler;

            this.CurrentHandler.AttachStreamCodec(this);

            if (this.IsDataPending)
            {
                this.CanWrite = false;
                this.ProcessPending();
            }
        }

        /// <summary>
        /// At end of stream this detaches the codec itself. Otherwise it calls
        /// Session.ScheduleCheck repeatedly until something else clears CurrentHandler. It then
        /// sets the socket back to UseBlockingIo, reversing AttachHandler.
        /// </summary>
        public void CloseAndReset()
        {
            lock (this.Payload)
            {
                if (this.CurrentHandler != null)
                {
                    if (this.IsEndOfStream)
                    {
                        this.CurrentHandler.StartStream();
                        this.CurrentHandler = null;
                        this.IsFlushing = true;
                        this.IsBuffered = false;
                    }

                    while (this.CurrentHandler != null)
                    {
                        this.Session.ScheduleCheck();
                    }
                }
            }

            if (this.ActiveSocket != null)
            {
                this.ActiveSocket.Blocking = this.UseBlockingIo;
            }
        }

        public bool IsDataPending2()
        {
            bool result = this.IsDataPending;
            return result;
        }

        public void SetDataPending(bool value)
        {
            this.IsDataPending = value;
        }

        internal sealed class ReadContext
        {
            internal CommandExecutor Owner;
            internal long Position;
            internal DeflateCodec Status;
        }
    }
}
