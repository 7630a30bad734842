/*
 * Keeps received socket bytes in a circular buffer and splits them into records, which it hands to
 * the SetBytesFlag hook. A record ends at a CR or LF when recording is on, at the keyBytes pattern
 * when one is set, or otherwise at a fixed chunk size. ReceiveLoop and ReadBlock append bytes at
 * SendPosition and call Reload. ProcessBuffer then moves ScanPosition forward to find a record and
 * moves ReadPosition up to it once the record is delivered. Sends go out through an attached
 * ChannelBase2 handler or the virtual Send. Subclasses must override OnOpen, OnClose, Release and
 * Send, because the base versions throw. The state is shared under a lock on CurrentValue, and an
 * optional limit on bytes per second is enforced by ThrowPending.
 */
using System;
using System.Net.Sockets;
using System.Threading;
namespace DataAccess
{
    abstract class BufferedSocketChannel : DeferredResult, IStreamBuffer
    {
        /// <summary>
        /// Sends and receives are reported to Owner.Send with tag 0 for outgoing data and 1 for
        /// incoming data; Owner.UpdateTimeout is the call that every wait loop here polls.
        /// </summary>
        protected ConnectionBuffer Owner = null;
        protected Socket ActiveSocket = null;
        protected Socket PendingSocket = null;
        /// <summary>
        /// SendBytes rejects a non-blocking send unless this is true, and both SetPair and
        /// SendBytes reset it to false.
        /// </summary>
        protected bool Closing = false;
        protected bool Blocking = true;
        /// <summary>
        /// WriteRange sets this and GetState returns it; WriteAll passes it to SetIndexedBytes as
        /// the index.
        /// </summary>
        protected int Sequence = 0;
        protected bool Ready = true;
        /// <summary>
        /// 65537 bytes, of which at most 65536 can hold data, because one slot always stays blank
        /// so that a full buffer never looks empty.
        /// </summary>
        protected byte[] ReceiveBuffer = null;
        /// <summary>
        /// Start of the bytes not yet consumed; the buffer is empty exactly when this equals
        /// SendPosition.
        /// </summary>
        protected int ReadPosition = 0;
        /// <summary>
        /// Scan cursor, which lies between ReadPosition and SendPosition; after a record is
        /// delivered, ProcessBuffer copies it into ReadPosition.
        /// </summary>
        protected int ScanPosition = 0;
        /// <summary>
        /// Next slot to write incoming bytes into, which is the end of the buffered data.
        /// </summary>
        protected int SendPosition = 0;
        /// <summary>
        /// 1 lets SetPair's wait finish and makes ProcessBuffer call Release; 2 is set when a
        /// receive returns zero bytes, and ProcessBuffer then drops leftover bytes and cleans up;
        /// with 0, Reload does nothing.
        /// </summary>
        protected int ConnectionState = 0;
        /// <summary>
        /// Set by ReceiveLoop once data has arrived; SetHandler uses it to decide between draining
        /// and releasing.
        /// </summary>
        protected bool Paused = false;
        protected bool Disposed = false;
        protected Thread WorkerThread = null;
        protected ProtocolException LastError;
        protected bool Active = false;
        protected bool Canceled = false;
        protected bool KeepAlive = false;
        protected bool Enabled = true;
        /// <summary>
        /// 0 when SetPair was asked to wait for the connection; in that mode Shutdown and
        /// HandleError also notify the Owner.
        /// </summary>
        private int closeMode = 0;
        private bool activeFlag = false;
        private bool recording = false;
        /// <summary>
        /// Default record size for chunked reads and the largest record size for pattern reads;
        /// SetBufferSize clamps it.
        /// </summary>
        private int bufferSize = 2048;
        private int iterations = 0;
        /// <summary>
        /// The last CR or LF that ended a line, or -1, kept so that a following LF of a CRLF pair
        /// can be skipped.
        /// </summary>
        private int lastTerminator = -1;
        protected long ByteRate = 0;
        protected long LastActivityTicks = 0;
        private CipherBase2.CipherState throttle = new CipherBase2.CipherState();//for network speed control
        private bool processing = false;
        private byte[] keyBytes = DeferredResult.EmptyBytes;
        private bool verified = false;
        private bool readPending = false;
        protected bool Draining = false;
        protected bool Aborted = false;
        /// <summary>
        /// When set, outgoing data goes through this handler and incoming data is written to it
        /// instead of to the ring buffer.
        /// </summary>
        protected ChannelBase2 ActiveRequest = null;
        /// <summary>
        /// 20480-byte receive area used while a handler is attached; its bytes are copied back into
        /// the ring if the handler is aborted.
        /// </summary>
        protected byte[] Scratch = null;
        /// <summary>
        /// Keeps the socket in PendingSocket; nothing is connected until SetPair opens it through
        /// OnOpen.
        /// </summary>
        public BufferedSocketChannel(ConnectionBuffer a, Socket b, object c)
            : base(c)
        {
            IsPending = false;
            throttle.Timestamp = 0;
            throttle.CipherKey = 0;
            Owner = a;
            PendingSocket = b;
            ReceiveBuffer = new byte[65536 + 1];
        }
        /// <summary>
        /// Closes the current connection first, so that ActiveSocket is null and the new socket
        /// waits in PendingSocket; GetTag returns ActiveSocket, not the value stored here.
        /// </summary>
        public void SetTag(Object a)
        {
            SetPair(false, false);
            ActiveSocket = null;
            PendingSocket = (Socket)a;
        }
        public Object GetTag()
        {
            return ActiveSocket;
        }
        #region Properties
        /// <summary>
        /// Turning Ready on reparses the buffered bytes at once, and with Ready off ProcessBuffer
        /// delivers no records.
        /// </summary>
        public void SetReload(bool a)
        {
            lock (CurrentValue)
            {
                Ready = a;
                if (a == true)
                {
                    Reload();
                }
            }
        }
        public bool IsActive()
        {
            return activeFlag;
        }
        public void SetEnabled(bool a)
        {
            activeFlag = a;
        }
        public bool IsCached()
        {
            return IsPending;
        }
        public void SetCached(bool a)
        {
            IsPending = a;
        }
        public bool IsRecording()
        {
            return recording;
        }
        /// <summary>
        /// This setter and the other rule setters below call Reload when Ready is on, so bytes
        /// already buffered are re-split under the new rule.
        /// </summary>
        public void SetRecording(bool a)
        {
            lock (CurrentValue)
            {
                recording = a;
                if (Ready == true)
                {
                    Reload();
                }
            }
        }
        public byte[] GetKeyBytes()
        {
            lock (CurrentValue)
            {
                return keyBytes as byte[];
            }
        }
        public void SetKeyBytes(byte[] a)
        {
            lock (CurrentValue)
            {
                keyBytes = a;
                if (Ready == true)
                {
                    Reload();
                }
            }
        }
        public int GetBufferSize()
        {
            int a;
            lock (CurrentValue)
            {
                a = bufferSize;
            }
            return a;
        }
        public void SetBufferSize(int a)
        {
            lock (CurrentValue)
            {
                // The ring holds at most Length-1 bytes, so a size of 70000 is clamped to 65536.
                if (a >= ReceiveBuffer.Length)
                {
                    a = ReceiveBuffer.Length - 1;
                }

                bufferSize = a;

                if (Ready == true)
                {
                    Reload();
                }
            }
        }
        public int GetIterations()
        {
            int a;
            lock (CurrentValue)
            {
                a = iterations;
            }
            return a;
        }
        public void SetIterations(int a)
        {
            lock (CurrentValue)
            {
                iterations = a;
                if (Ready == true)
                {
                    Reload();
                }
            }
        }
        public bool IsPadded()
        {
            return Active;
        }
        /// <summary>
        /// Clears Canceled as well; ProcessBuffer closes the connection once the buffer drains only
        /// when both Active and Canceled are set.
        /// </summary>
        public void SetPadded(bool a)
        {
            Canceled = false;
            Active = a;
        }
        public bool IsChained()
        {
            return KeepAlive;
        }
        public void SetChained(bool a)
        {
            KeepAlive = a;
        }
        public int GetState()
        {
            return Sequence;
        }
        /// <summary>
        /// The throttle's Active flag, read and written here and nowhere else in this class.
        /// </summary>
        public bool GetSecure()
        {
            bool a = throttle.Active;
            return a;
        }
        public void SetSecure(bool a)
        {
            throttle.Active = a;
        }
        /// <summary>
        /// Largest allowed rate in bytes per second for ThrowPending; zero or below means
        /// unlimited.
        /// </summary>
        public long GetMaxBytes()
        {
            long a = throttle.Timestamp;
            return a;
        }
        public void SetMaxBytes(long a)
        {
            throttle.Timestamp = a;
        }
        public bool GetCompressed()
        {
            return Enabled;
        }
        public void SetCompressed(bool a)
        {
            Enabled = a;
        }
        #endregion

        /// <summary>
        /// Reparses with ProcessBuffer(true), which does nothing while ConnectionState is 0.
        /// </summary>
        public void Reload()
        {
            ProcessBuffer(true);
        }
        /// <summary>
        /// With a true, opens through OnOpen; if b is also true, it polls Owner until
        /// ConnectionState becomes 1, and if the socket disappears first it throws. With a false,
        /// it closes only when a socket is active.
        /// </summary>
        public void SetPair(bool a, bool b)
        {
            object c;
            bool d;
            if (a == true)
            {
                closeMode = b ? 0 : 1;
                Closing = false;

                try
                {
                    OnOpen();

                    if (closeMode == 0)
                    {
                        while (GetCount() == false)
                        {
                            if (ActiveSocket == null)
                            {
                                throw new ProtocolException(1120, DaemonDataSourceFactory.ResolveName('\u0005', 8, 1485169255, typeof(MelmeTro.core.CrossApplyDataAccess.ႠႨ)));
                            }
                            Owner.UpdateTimeout();
                        }
                    }
                }
                catch (ProtocolException e)
                {
                    c = e;
                    // Evaluated before Cleanup; a closed connection with undelivered bytes still
                    // gets DetachSink with LastError before the exception is rethrown.
                    d = ConnectionState == 2 && GetException();
                    Cleanup();
                    if (d == true)
                    {
                        this.DetachSink(LastError);
                    }
                    throw (ProtocolException)c;
                }
            }
            else
            {
                if (ActiveSocket != null)
                {
                    Cleanup();
                    this.DetachSink(LastError);
                }
            }
        }
        public void SetState(byte[] a)
        {
            WriteData(a, 0, a.Length);
        }
        /// <summary>
        /// Throws when no socket is active, then sends with flag 0x01 and the channel's current
        /// Blocking mode.
        /// </summary>
        public void WriteData(byte[] a, int b, int c)
        {
            lock (CurrentValue)
            {
                if (ActiveSocket == null)
                {
                    throw new ProtocolException(1117, ReturnValueCommand.DecodeTableEntry(1079453100, 29, 6, 12L));
                }
            }
            SendBytes(a, b, c, 0x01, Blocking);
        }
        public void WriteBlock(byte[] a, int b, int c, int d)
        {
            SendBytes(a, b, c, d, true);
        }
        /// <summary>
        /// Parameter e is the blocking flag; WriteBlock always passes true, so only WriteData can
        /// be rejected here.
        /// </summary>
        public void SendBytes(byte[] a, int b, int c, int d, bool e)
        {
            lock (CurrentValue)
            {
                // A non-blocking send goes through only when Closing is set; otherwise OnIdle runs
                // and a ProtocolException is thrown.
                if (!(Closing || e))
                {
                    OnIdle();
                    throw new ProtocolException(135, ReturnValueCommand.DecodeTableEntry(1079440768, 17, 1, 2L));
                }
                Closing = false;
            }

            // Owner sees the outgoing bytes before they reach the handler or the subclass.
            Owner.Send(0, a, b, c);

            if (ActiveRequest != null)
            {
                ActiveRequest.Send(a, b, c, d);
            }
            else
            {
                Send(a, b, c, d, e);
            }
        }
        /// <summary>
        /// Copies b bytes starting at ReadPosition, splitting the copy in two when the data wraps
        /// past the end of the array.
        /// </summary>
        protected void CopyFromBuffer(byte[] a, int b)
        {
            int c;
            // When SendPosition is ahead of ReadPosition the data is contiguous; otherwise it may
            // run to the array end and continue at index 0.
            if (SendPosition > ReadPosition)
            {
                Array.Copy(ReceiveBuffer, ReadPosition, a, 0, b);
            }
            else
            {
                if (ReadPosition + b <= ReceiveBuffer.Length)
                {
                    Array.Copy(ReceiveBuffer, ReadPosition, a, 0, b);
                }
                else
                {
                    Array.Copy(ReceiveBuffer, ReadPosition, a, 0, ReceiveBuffer.Length - ReadPosition);
                    c = b - (ReceiveBuffer.Length - ReadPosition);
                    // Example: Length 65537, ReadPosition 65535 and b 5 copy 2 tail bytes, then c
                    // = 3 bytes from index 0 into a at offset 2.
                    Array.Copy(ReceiveBuffer, 0, a, ReceiveBuffer.Length - ReadPosition, c);
                }
            }
        }
        /// <summary>
        /// Returns the bytes before the first match of pattern a and sets b to true, returns
        /// exactly g bytes with b left as it was when g bytes pass with no match, or returns null
        /// when too few bytes remain to test another position.
        /// </summary>
        protected byte[] ReadUntilTerminator(byte[] a, ref bool b)
        {
            byte[] f = null;
            int c, d, e, g, h, i, j;
            c = ScanPosition;
            d = 0;
            e = a.Length;
            g = GetBufferSize();
            if (GetIterations() > 0)
            {
                g = TableBuilder.ComputeSlot(GetIterations(), g, 381, 'Ĝ');
            }
            // The first pass tests ScanPosition itself and later passes step one byte, always
            // needing a.Length bytes available, so a partial match at the tail waits for more
            // data.
            while ((c = IndexOfByte(ScanPosition, d, e)) != -1)
            {
                ScanPosition = c;
                // The size limit is checked before matching, so a record cut at g bytes has no
                // terminator removed.
                if (g > 0 && WrapIndex(ScanPosition, -ReadPosition) == g)
                {
                    f = new byte[g];
                    CopyFromBuffer(f, g);
                    return f;
                }
                //look for the terminator pattern
                h = ScanPosition;
                i = 0;
                while (i < e && ReceiveBuffer[h] == a[i])
                {
                    h = WrapIndex(h, 1);
                    i++;
                }
                if (i == e)
                {
                    // Length of the data before the pattern. Example: ReadPosition 0, buffered
                    // "abXY" and pattern "XY" give a match at 2 and h 4, so j = 4 - 2 = 2,
                    // returning "ab".
                    j = WrapIndex(h, -ReadPosition) - e;
                    f = new byte[j];
                    CopyFromBuffer(f, j);
                    // ScanPosition moves past the pattern, so ProcessBuffer consumes the
                    // terminator without delivering it.
                    ScanPosition = h;
                    b = true;
                    return f;
                }
                d = 1;
            }

            return f;
        }
        /// <summary>
        /// Returns the index a+b, wrapped, when at least c buffered bytes start there, or -1
        /// otherwise; with c 0 it always returns the index.
        /// </summary>
        protected int IndexOfByte(int a, int b, int c)
        {
            int d;
            int e;
            d = WrapIndex(a, b);
            if (WrapIndex(SendPosition, -d) >= c)
            {
                e = d;
            }
            else
            {
                e = -1;
            }
            return e;
        }

        /// <summary>
        /// Wraps only once in each direction, so b must lie between -Length and Length; a negative
        /// offset such as -ReadPosition turns an index into a distance from ReadPosition.
        /// </summary>
        protected int WrapIndex(int a, int b)
        {
            int c;
            c = a + b;
            if (c >= 0)
            {
                if (c >= ReceiveBuffer.Length)
                {
                    c -= ReceiveBuffer.Length;
                }
            }
            else
            {
                c += ReceiveBuffer.Length;
            }

            return c;
        }
        /// <summary>
        /// Returns the bytes before the next CR or LF and leaves ScanPosition past that terminator;
        /// returns null with ScanPosition on the last byte checked when no terminator has arrived.
        /// </summary>
        protected byte[] ReadLine()
        {
            int a;
            int b;
            byte[] c;
            int d;
            int e;
            b = 0;
            c = null;
            while ((a = IndexOfByte(ScanPosition, b, 1)) != -1)
            {
                ScanPosition = a;
                d = ReceiveBuffer[ScanPosition];
                if (d == 0x0A || d == 0x0D)
                {
                    ScanPosition = WrapIndex(ScanPosition, 1);
                    // Example: "AB\r" at index 0 leaves ScanPosition at 3, so e = 3 - 1 = 2 and
                    // "AB" is returned.
                    e = WrapIndex(ScanPosition, -ReadPosition) - 1;  //subtract one to ignore eol
                    c = new byte[e];
                    CopyFromBuffer(c, e);
                    lastTerminator = d;
                    break;
                }
                b = 1;
            }
            return c;
        }
        //get the next packet (starting at ReadPosition) from the data stream
        protected byte[] GetText()
        {
            byte[] a;
            int b;
            int c;
            b = GetBufferSize();
            if (GetIterations() > 0)
            {
                b = TableBuilder.ComputeSlot(GetIterations(), b, 714, 'ʫ');
            }
            // With fewer than b bytes buffered, a pattern mode waits for more data, while plain
            // chunk mode returns everything buffered so far.
            if (WrapIndex(SendPosition, -ReadPosition) < b)  //partial packet
            {
                if (keyBytes.Length != 0)
                {
                    return null;
                }
                c = WrapIndex(SendPosition, -ReadPosition);
                a = new byte[c];
                CopyFromBuffer(a, c);
                ScanPosition = SendPosition;
                return a;
            }
            // A full chunk takes exactly b bytes and leaves any extra bytes for the next pass.
            a = new byte[b];
            CopyFromBuffer(a, b);
            ScanPosition = WrapIndex(ReadPosition, b);
            return a;
        }
        /// <summary>
        /// Counts contiguous free bytes at SendPosition, leaving one slot unused. Example:
        /// ReadPosition 10 and SendPosition 4 give 5; ReadPosition 0 and SendPosition 0 give 65536.
        /// </summary>
        protected int GetAvailableCount()
        {
            int a;
            if (SendPosition >= ReadPosition)
            {
                a = ReceiveBuffer.Length - SendPosition;
                if (ReadPosition == 0)
                {
                    a--;    //if ReadPosition is 0 don't let SendPosition go to the end of the buffer.
                    //If read were to return no bytes the buffer would overflow (ReadPosition==SendPosition means empty buffer)
                }
            }
            else
            {
                a = ReadPosition - SendPosition - 1;  //-1 means leave a blank byte so read can't make the buffer look empty
            }
            return a;
        }
        /// <summary>
        /// True when any byte is buffered but not consumed.
        /// </summary>
        protected bool GetException()
        {
            return ReadPosition != SendPosition;
        }
        /// <summary>
        /// True once ConnectionState is 1, read under the lock because another thread sets it.
        /// </summary>
        protected bool GetCount()
        {
            bool a;
            lock (CurrentValue)
            {
                a = ConnectionState == 1;
            }
            return a;
        }
        /// <summary>
        /// Closes the handler only in state 0 or 2, but always detaches it and always calls
        /// OnClose.
        /// </summary>
        protected void Cleanup()
        {
            lock (CurrentValue)
            {
                if (ActiveRequest != null)
                {
                    if (ConnectionState == 0 || ConnectionState == 2)
                    {
                        ActiveRequest.CloseChannel();
                    }

                    ActiveRequest = null;
                    Scratch = null;
                    Draining = Aborted = false;
                }
                OnClose();
            }
        }
        /// <summary>
        /// In wait mode it wakes waiters, tells Owner about a zero count and passes null to
        /// AttachSink; Clear runs only while a socket is active.
        /// </summary>
        protected void Shutdown()
        {
            if (closeMode == 0)
            {
                NetworkHelper.PulseAll(CurrentValue);
                Owner.CheckTimeout(0);
                this.AttachSink(null);
            }
            if (ActiveSocket != null)
            {
                this.Clear();
            }
        }
        protected void HandleError(ProtocolException a)
        {
            if (closeMode == 0)
            {
                // Only the first error reaches Owner; later ones leave the stored one in place.
                if (Owner.PendingException == null)
                {
                    Owner.PendingException = a;
                }
            }

            this.AttachSink(a);

            NetworkHelper.PulseAll(CurrentValue);
        }
        /// <summary>
        /// Busy-waits while polling Owner until the measured rate drops to the limit; it returns at
        /// once when no limit is set.
        /// </summary>
        protected void ThrowPending()
        {
            long a;
            a = CurrentRate();
            if (a < 0)
            {
                return;
            }
            while (a > throttle.Timestamp)
            {
                Owner.UpdateTimeout();  //keep network socket polled
                a = CurrentRate();
            }
        }
        /// <summary>
        /// Parameter a is the byte count of the last receive; a positive count is routed to the
        /// handler, the Scratch copy or the ring, and zero or less marks the connection as closed.
        /// Exceptions are swallowed.
        /// </summary>
        protected void ReceiveLoop(int a)
        {
            try
            {
                if (a > 0)
                {
                    if (ActiveRequest != null)
                    {
                        if (Draining == true)
                        {
                            ActiveRequest.Write(ReceiveBuffer, ReadPosition, a);
                            Draining = false;
                        }
                        else
                        {
                            ActiveRequest.Write(Scratch, 0, a);
                        }
                        // The handler has taken the bytes, so the ring does not advance for them.
                        a = 0;
                    }
                    // After an abort, bytes received into Scratch go back into the ring; a receive
                    // with no Scratch area counts as zero bytes.
                    if (Aborted == true)
                    {
                        if (Scratch != null)
                        {
                            Array.Copy(Scratch, 0, ReceiveBuffer, SendPosition, a);
                        }
                        else
                        {
                            a = 0;
                        }
                        Aborted = false;
                        ActiveRequest = null;
                        Scratch = null;
                    }
                    if (ActiveRequest == null)
                    {
                        Owner.Send(1, ReceiveBuffer, SendPosition, a);
                    }
                    SendPosition = WrapIndex(SendPosition, a);
                    Paused = true;
                }
                else
                {
                    if (ConnectionState != 0)
                    {
                        ConnectionState = 2;
                    }
                }
                // Runs after both the data case and the closed case, so the new bytes are parsed
                // or the closed connection is cleaned up.
                Reload();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Delivers records one at a time until none is complete or ActiveSocket changes, then
        /// handles shutdown. With a true it is a reparse that does nothing in state 0.
        /// </summary>
        private void ProcessBuffer(bool a)
        {
            object b;
            byte[] c;
            bool d;
            if (a == true && ConnectionState == 0)
            {
                return;
            }
            // Only one pass runs at a time, and only on Owner.Worker when that is set; any other
            // caller just wakes the waiters.
            if (processing == true || !(Owner.Worker == null || (object)EvdeFen.Sql.SqlConditionNot.GetCurrentThread(134, 220) == (object)Owner.Worker))
            {
                NetworkHelper.PulseAll(CurrentValue);
                return;
            }
            this.processing = true;
            try
            {
                b = ActiveSocket;
                do
                {
                    if (lastTerminator != -1 && GetException() == true)
                    {
                        // Skips the LF of a CRLF pair, so "A\r\nB\n" yields "A" and "B" and no
                        // empty line; if the LF has not arrived yet, the check waits for the next
                        // pass.
                        if (lastTerminator == 0x0D && ReceiveBuffer[ScanPosition] == 0x0A)
                        {
                            ScanPosition = ReadPosition = IndexOfByte(ScanPosition, 1, 0);
                        }
                        lastTerminator = -1;
                    }

                    if (Ready == true && GetException() == true)
                    {
                        if (IsRecording() == true)
                        {
                            c = ReadLine();
                            if (c != null)
                            {
                                ReadPosition = ScanPosition;
                                Owner.CheckTimeout(c.Length);
                                this.SetBytesFlag(c, true);
                                continue;
                            }
                        }
                        else
                        {
                            // The pattern search comes first; GetText is the fallback for a record
                            // that reaches full size before the scan gets there.
                            if (keyBytes.Length != 0)
                            {
                                d = false;
                                c = ReadUntilTerminator(keyBytes, ref d);
                                if (c != null)
                                {
                                    ReadPosition = ScanPosition;
                                    Owner.CheckTimeout(c.Length);
                                    this.SetBytesFlag(c, d);
                                    continue;
                                }
                            }
                            c = GetText();
                            if (c != null)
                            {
                                ReadPosition = ScanPosition;
                                Owner.CheckTimeout(c.Length);
                                this.SetBytesFlag(c, false);
                                continue;
                            }
                        }
                    }

                    // Once the peer has closed and no whole record remains, the leftover partial
                    // bytes are discarded.
                    if (a == true && ConnectionState == 2)
                    {
                        ScanPosition = ReadPosition = SendPosition;
                    }
                    break;
                }
                while (b == ActiveSocket);
            }
            finally
            {
                processing = false;
                // Closes the connection when the padded mode was canceled and every byte has been
                // consumed.
                if (Active && Canceled && GetException() == false)
                {
                    Canceled = false;
                    this.SetPair(false, false);
                }
            }

            // A closed and drained connection is cleaned up, and its LastError is reported and
            // cleared.
            if (a == true && ConnectionState == 2 && GetException() == false)
            {
                Cleanup();
                this.DetachSink(LastError);
                LastError = null;
            }
            if (a == true && ConnectionState == 1)
            {
                this.Release();
            }
        }
        /// <summary>
        /// Returns -1 when no limit is set, 0 when no time has passed in the window, and otherwise
        /// ByteRate divided by the seconds elapsed since the window start held in CipherKey; for
        /// example, 50000 after 2500 ms gives 20000.
        /// </summary>
        private long CurrentRate()
        {
            long a;
            lock (CurrentValue)
            {
                a = TimeHelper.GetUnixTimeMilliseconds();
                if (a - LastActivityTicks > 60 * 1000)//if more than a minute go by
                {
                    // The first call also starts a window, because LastActivityTicks begins at 0.
                    LastActivityTicks = a;
                    throttle.CipherKey = a;
                    ByteRate = 0;
                }

                if (throttle.Timestamp <= 0)
                {
                    return -1;
                }

                if (a - throttle.CipherKey <= 0)
                {
                    return 0;
                }
                if (ByteRate < 0)//just in case
                {
                    ByteRate = 0;
                }
                return (long)(ByteRate / ((a - throttle.CipherKey) / 1000.0));
            }
        }
        /// <summary>
        /// Base versions of this and the next four hooks throw, so a subclass must override the
        /// ones it reaches.
        /// </summary>
        protected virtual bool SupportsSend()
        {
            throw new NotSupportedException();
        }
        protected virtual void OnOpen()
        {
            throw new NotSupportedException();
        }
        protected virtual void OnClose()
        {
            throw new NotSupportedException();
        }
        public virtual void Release()
        {
            throw new NotSupportedException();
        }
        public virtual void Send(byte[] a, int b, int c, int d, bool e)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Optional notification hooks, which do nothing in the base class.
        /// </summary>
        public virtual void AttachSink(ProtocolException a)
        {
        }
        public virtual void DetachSink(ProtocolException a)
        {
        }
        public virtual void SetBytesFlag(byte[] a, bool b)
        {
        }
        public virtual void ReplaceSink(ProtocolException a)
        {
        }
        public virtual void Clear()
        {
        }
        public virtual void OnIdle()
        {
        }
        public virtual void SetIndexedBytes(int a, byte[] b)
        {
        }
        /// <summary>
        /// Appends caller bytes at SendPosition as if they had been received, reports them to
        /// Owner, reparses and returns the number copied.
        /// </summary>
        public int ReadBlock(byte[] a, int b, int c)
        {
            int d;
            d = TableBuilder.ComputeSlot(c, GetAvailableCount(), 790, 'ͷ');
            Array.Copy(a, b, ReceiveBuffer, SendPosition, d);
            Owner.Send(1, a, b, d);
            SendPosition = WrapIndex(SendPosition, d);
            Reload();
            return d;
        }
        /// <summary>
        /// Sends in blocking mode, then records e as the value that GetState and WriteAll use.
        /// </summary>
        public void WriteRange(byte[] a, int b, int c, int d, int e)
        {
            Send(a, b, c, d, true);
            Sequence = e;
        }
        public void WriteAll(byte[] a)
        {
            SetIndexedBytes(Sequence, a);
        }
        public void AttachBuffer(ProtocolException a)
        {
        }
        public void FlushBuffer()
        {
        }
        /// <summary>
        /// Detaches the handler and marks it aborted, so the next ReceiveLoop copies Scratch bytes
        /// into the ring; with a true on a verified channel it also marks the connection closed.
        /// </summary>
        public void SetBufferFlag(bool a)
        {
            lock (CurrentValue)
            {
                this.Aborted = true;
                this.Draining = false;
                ActiveRequest = null;
                NetworkHelper.PulseAll(CurrentValue);
            }

            if (a == true && verified == true)
            {
                ConnectionState = 2;
            }
        }
        public void ResetBuffer()
        {
            Owner.UpdateTimeout();
        }
        public ChannelBase2 GetHandler()
        {
            return (ChannelBase2)(ActiveRequest);
        }
        public void SetVerified(bool a)
        {
            verified = a;
        }
        public bool IsVerified()
        {
            bool a = verified;
            return a;
        }
        public void SetSigned(bool a)
        {
            readPending = a;
        }
        public bool GetReadPending()
        {
            return readPending;
        }
        /// <summary>
        /// Attaches a handler that will take over incoming data and sends.
        /// </summary>
        public void SetHandler(ChannelBase2 a)
        {
            BufferedRecord.SetBlocking<Socket>(ActiveSocket, true, 268, 362);
            Scratch = new byte[20480];
            // If no data has arrived yet, the first receive goes to the handler straight from the
            // ring buffer.
            Draining = !Paused;
            Aborted = false;
            ActiveRequest = a;
            ActiveRequest.Open(this);
            // If data has already arrived, the processing guard is cleared and Release runs.
            if (Paused != false)
            {
                this.processing = false;
                this.Release();
            }
        }
        /// <summary>
        /// Closes the handler when readPending is set and aborts it otherwise, then polls Owner
        /// while holding the lock until ActiveRequest is null, and finally restores the socket's
        /// Blocking mode.
        /// </summary>
        public void Validate()
        {
            lock (CurrentValue)
            {
                if (ActiveRequest != null)
                {
                    if (this.readPending == true)
                    {
                        ActiveRequest.CloseChannel();
                    }
                    else
                    {
                        ActiveRequest = null;
                        Aborted = true;
                        Draining = false;
                    }
                }
                while (ActiveRequest != null)
                {
                    Owner.UpdateTimeout();
                }
            }

            if (ActiveSocket != null)
            {
                ActiveSocket.Blocking = Blocking;
            }
        }
        public bool IsTrusted()
        {
            return Paused;
        }
        public void SetTrusted(bool a)
        {
            Paused = a;
        }
        /// <summary>
        /// Holds a factory, a data source and a function list, and contains no logic.
        /// </summary>
        internal sealed class ServiceBinding
        {
            internal MelmeTro.core.IDaemonDSFactory Factory;
            internal MelmeTro.core.DaemonDataSource DataSource;
            internal MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.IFunction> Functions;
            internal ServiceBinding()
            {
            }
        }
    }
}
