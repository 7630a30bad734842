/*
 * Moves data between a socket and an owning CommandExecutor, keeping the owner, a running byte
 * position and an optional DeflateCodec in one shared ReadContext. SetState stores a transfer
 * mode, and the rest of the class branches on it. Mode 2 pumps inputStream into the socket inside
 * OnConnected, mode 3 writes received bytes to outputStream, mode 1 hands raw bytes to the owner,
 * and modes 4 to 6 decode text replies through DispatchReply. While a codec exists, outgoing
 * chunks are compressed and incoming ones decompressed. OnDisconnected finishes the codec and
 * resets the mode to 0, so the streams and mode must be set again before the next transfer.
 */
namespace DataAccess
{
    internal sealed class BufferedTransport : SocketConnection
    {
        /// <summary>
        /// Transfer mode read by OnConnected, OnDataIn and OnDisconnected; 0 means idle, and it is
        /// reset to 0 on disconnect.
        /// </summary>
        private int transferMode;
        private ByteStream inputStream;
        private ByteStream outputStream;
        /// <summary>
        /// Trailing fragment of a split reply, held while a codec is active and joined to the first
        /// piece of the next reply.
        /// </summary>
        private string pendingPrefix;
        /// <summary>
        /// When true, the send loop keeps polling an empty input stream until its deadline, and
        /// OnData receives -1 instead of the position.
        /// </summary>
        private bool closed;
        /// <summary>
        /// Passed to AddDays to form the idle deadline of the send loop; starts at 1.
        /// </summary>
        private int flags;
        /// <summary>
        /// Shared state: Owner receives every callback, Position counts transferred bytes, and
        /// Status holds the codec or null.
        /// </summary>
        private BufferedSocketBase.ReadContext context;

        static BufferedTransport()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Resets every field and assigns the owner last, then starts with the handshake state on
        /// and a timeout of 65536.
        /// </summary>
        public BufferedTransport(CommandExecutor instance, object syncObj)
            : base(syncObj)
        {
            context = new BufferedSocketBase.ReadContext();
            context.Owner = null;
            context.Position = 0;
            this.transferMode = 0;
            this.inputStream = null;
            this.outputStream = null;
            Suspended = false;
            context.Status = null;
            this.pendingPrefix = null;
            closed = false;
            flags = 1;
            context.Owner = instance;
            SetHandshakeState(true);
            SetTimeout2(65536);
        }

        /// <summary>
        /// Clearing the owner first makes ReportException stop forwarding; any exception from base
        /// disposal is swallowed.
        /// </summary>
        public override void OnDisposing(bool closeAll)
        {
            context.Owner = null;
            try
            {
                base.OnDisposing(closeAll);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the owner's settings onto the connection, setting the host name only when the
        /// owner's doc is not empty, then leaves the transport disabled and Suspended set before
        /// flushing.
        /// </summary>
        public void GetStatusDetail()
        {
            SetPooled(context.Owner.GetStopRequested());

            if (context.Owner.GetStatusText())
            {
                SetStateValue(((ProtocolSession2)context.Owner).PumpWorker());
            }

            base.SetConnected4(context.Owner.GetKeepAlive());

            if (!StringDecoder.IsNullOrEmpty(context.Owner.doc))
            {
                this.SetHostName(context.Owner.GetHostName2());
            }

            SetTransportEnabled(false);
            Suspended = true;
            base.FlushResults(true, false);
        }

        /// <summary>
        /// Same copying as GetStatusDetail, except that the host name is always set and Suspended
        /// is set only when closeAll is true.
        /// </summary>
        public override void Connect3(bool closeAll)
        {
            SetPooled(context.Owner.GetStopRequested());

            if (context.Owner.GetStatusText())
            {
                SetStateValue(((ProtocolSession2)context.Owner).PumpWorker());
            }

            base.SetConnected4(context.Owner.GetKeepAlive());

            SetHostName(context.Owner.GetHostName2());

            SetTransportEnabled(false);

            if (closeAll)
            {
                Suspended = true;
            }

            base.Connect3(closeAll);
        }

        /// <summary>
        /// With Suspended cleared, OnConnected no longer takes its early suspended path.
        /// </summary>
        public void StopThreads()
        {
            Suspended = false;
        }

        public override void SetCounter(int size)
        {
            base.SetCounter(size);
        }

        public void SetInputStream(ByteStream data)
        {
            this.inputStream = data;
        }

        public void SetOutputStream(ByteStream data)
        {
            this.outputStream = data;
        }

        public void SetPosition3(long offset)
        {
            context.Position = offset;
        }

        public override void ReportException(System.Exception error)
        {
            if (error != null && context.Owner != null)
            {
                context.Owner.ReportException(error);
            }
        }

        public int GetStatusText()
        {
            return transferMode;
        }

        /// <summary>
        /// Modes 1 to 3 turn the handshake state off and use an empty payload, while modes 4 to 6
        /// use a CRLF payload and turn it on. Any other value is only stored; for example,
        /// SetState(5) selects CRLF, and OnDataIn then routes data to DispatchReply.
        /// </summary>
        public void SetState(int direction)
        {
            transferMode = direction;

            switch (direction)
            {
                case 1:
                case 2:
                case 3:
                    SetHandshakeState(false);
                    SetPayload(DataChannelBase.EmptyBytes);
                    break;

                case 4:
                case 5:
                case 6:
                    SetPayload(DataChannelBase.CrLfBytes);
                    SetHandshakeState(true);

                    break;
            }
        }

        /// <summary>
        /// When closeAll is true, a fresh codec replaces any existing one. Its level is
        /// inactivityTimeout/9*6, truncated: 9 gives 6, and 4 gives 2 from 2.67. When closeAll is
        /// false, only an existing codec is finished and dropped.
        /// </summary>
        public void InitializeStream(bool closeAll, int inactivityTimeout)
        {
            if (closeAll)
            {
                context.Status = new DeflateCodec();
                context.Status.SetLevel((int) (inactivityTimeout/9.0*6.0));
                SetHandshakeState(false);
                SetPayload(DataChannelBase.EmptyBytes);
                // A new codec must not join its replies to a fragment left from before.
                this.pendingPrefix = null;
            }
            else if (context.Status != null)
            {
                context.Status.Finish();
                context.Status = null;
            }
        }

        public bool GetStopRequested()
        {
            return closed;
        }

        public void SetClosed(bool value)
        {
            closed = value;
        }

        public int GetWorkerThread()
        {
            return flags;
        }

        public void SetFlags(int value)
        {
            flags = value;
        }

        /// <summary>
        /// Decodes the buffer with the owner's Cursor. Without a codec, the whole string goes to
        /// ProcessReply. With one, the string is split; the first piece gets pendingPrefix, and the
        /// last piece is held back unless the match check succeeds. For example, pieces a, b, c
        /// with prefix x send xa and b, then keep c.
        /// </summary>
        private void DispatchReply(byte[] buffer, int direction)
        {
            System.IConvertible request = context.Owner.Cursor.Decode(buffer);

            if (context.Status != null)
            {
                var findReq = StringDecoder.SplitStringSimple((string) request,
                    DaemonDataSourceFactory.ResolveName('D', 8, 1485138182, typeof(CipherEngine2)));
                for (var index = 0; index < ((string[]) findReq).Length; ++index)
                {
                    if (index == 0 && this.pendingPrefix != null)
                    {
                        ((string[]) findReq)[index] = QueryPreparationStatement.ConcatenateValues<string, string>(this.pendingPrefix,
                                                                                       ((string[]) findReq)[index],
                                                                                       286, 264);

                        this.pendingPrefix = null;
                    }

                    if (index == ((string[]) findReq).Length - 1 &&
                        !StringMatcher3.Matches<string, string>((string) request,
                            DaemonDataSourceFactory.ResolveName('\u0003', 2, 1485138188, typeof(CryptoAlgorithmFactory)),
                            '̑', 'Ͱ'))
                    {
                        this.pendingPrefix = ((string[]) findReq)[index];
                        continue;
                    }

                    context.Owner.ProcessReply(((string[]) findReq)[index], direction);
                }
            }
            else
            {
                context.Owner.ProcessReply((string) request, direction);
            }
        }
        
        /// <summary>
        /// Connecting is allowed only while the state is not complete.
        /// </summary>
        protected internal override bool TryConnect()
        {
            return !IsStateComplete();
        }

        /// <summary>
        /// Targets the stored path when the socket's address differs from ReadResponse and either
        /// equals the stored path or the owner's GetStatusText is false; otherwise it targets the
        /// socket's own address. It always returns true.
        /// </summary>
        protected internal override bool TryConfigureSocket(System.Net.Sockets.Socket socket)
        {
            var address = NetworkUtilities.GetSocketEndpointAddress(socket);

            if (!SmpSessionTable.KeysEqual<string, string>((string) address, context.Owner.ReadResponse(), 'ť', 'ċ') &&
                (SmpSessionTable.KeysEqual<string, string>((string) address, context.Owner.GetStoredPath(), 'Ś', 'Ĵ') ||
                 !context.Owner.GetStatusText()))
            {
                OpenTarget(context.Owner.GetStoredPath());
            }
            else
            {
                OpenTarget((string) address);
            }

            this.SetSessionValue(NetworkUtilities.GetSocketPortValue(socket));
            // The previous link is shut down before the new socket is attached and results are
            // flushed.
            Shutdown(false);
            this.AttachSocket(socket);
            base.FlushResults(true, false);

            return true;
        }

        public override void OnConnected(int direction, string s)
        {
            int headerSize;

            this.ScheduleCheck();

            // Once suspended and complete, direction 0 returns at once; any other direction resets
            // the mode to 0, which leads to the receive branch below.
            if (Suspended && this.IsStateComplete())
            {
                if (direction == 0)
                {
                    return;
                }

                transferMode = 0;
            }

            // A complete session outside mode 2 that is still in state 0 is marked 2 and closed
            // with a retry.
            if (this.IsStateComplete() && this.GetMode2() != 2 && this.SessionState == 0)
            {
                this.SessionState = 2;
                this.CloseWithRetry(0);
                return;
            }

            if (context.Owner == null)
            {
                return;
            }

            if (transferMode == 2)
            {
                try
                {
                    context.Owner.OnProgress(0);
                    // Chunk size is GetMaxSize, or 65536 when that is 0.
                    headerSize = (this.GetMaxSize() != 0) ? this.GetMaxSize() : 65536;
                    byte[] header = new byte[headerSize];
                    int headerLen = 0;
                    var deadline = new DateValue().AddDays(flags);
                    bool waiting = false;

                    while (true)
                    {
                        if ((headerLen = inputStream.Read(header, 0, header.Length)) > 0)
                        {
                            // Sending continues only while the state stays complete.
                            if (!this.IsStateComplete())
                            {
                                break;
                            }

                            // Position counts uncompressed bytes, even when compressed blocks are
                            // written.
                            if (context.Status != null)
                            {
                                byte[] packed = context.Status.CompressRange(header, 0, headerLen);
                                this.WriteBlock(packed, 0, packed.Length, 3);
                            }
                            else
                            {
                                this.WriteBlock(header, 0, headerLen, 3);
                            }

                            context.Position += headerLen;
                            context.Owner.OnData(0, closed ? -1 : context.Position, DataChannelBase.EmptyBytes);
                            // The deadline restarts after each chunk, so it measures idle time,
                            // not total time.
                            deadline = new DateValue().AddDays(flags);
                            continue;
                        }

                        // A read of 0 or less ends the loop unless closed is set; in that case the
                        // loop polls through the owner's ScheduleCheck until the deadline passes.
                        if (!closed)
                        {
                            break;
                        }

                        waiting = deadline.CompareTo(DateValue.Create()) > 0;

                        if (!waiting)
                        {
                            break;
                        }

                        context.Owner.ScheduleCheck();
                    }
                }
                catch (System.IO.IOException error)
                {
                    System.IO.IOException ioEx = error;
                    var errMsg = QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('B', 1, 1485166346, typeof (SessionConfig)), AppException.GetMessage(ioEx), 351, 329);
                    context.Owner.ReportException(new AppException(303, errMsg));
                }
                catch (System.Exception ex)
                {
                    context.Owner.FireError(303, prirolor.FileMakerDataAccess.Describe<System.Exception>(ex, 'ɽ', 628));
                }
                finally
                {
                    // The owner always gets OnEnd(0) and results are flushed, whether the send
                    // succeeded or failed.
                    context.Owner.OnEnd(0);
                    base.FlushResults(false, false);
                }
            }
            else
            {
                // Every mode other than 2 waits for incoming data, so the transport is enabled.
                context.Owner.OnProgress(1);
                SetTransportEnabled(true);
            }
        }

        public override void OnDisconnected(int direction, string s)
        {
            // Only a sending transfer gets a closing OnEnd(1) here.
            if (transferMode == 2)
            {
                context.Owner.OnEnd(1);
            }

            if (context.Status != null)
            {
                context.Status.Finish();
                context.Status = null;
            }

            transferMode = 0;
        }

        /// <summary>
        /// Decompresses first, so Position counts decompressed bytes. Mode 3 writes to outputStream
        /// and mode 1 forwards the bytes to the owner. Modes 4 to 6 decode replies, and other modes
        /// only advance the position.
        /// </summary>
        public override void OnDataIn(byte[] buffer, bool plainText)
        {
            if (context.Status != null)
            {
                buffer = context.Status.DecompressRange(buffer, 0, buffer.Length);
            }

            context.Position += buffer.Length;
            
            switch (transferMode)
            {
                case 3: // we receive data
                    try
                    {
                        outputStream.Write(buffer, 0, buffer.Length);
                        context.Owner.OnData(1, context.Position, DataChannelBase.EmptyBytes);

                    }
                    catch (System.IO.IOException ex)
                    {
                        var errMsg = QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u0099',3, 1485166443, typeof(EvdeFen.Sql.SqlLogicalOperator)), AppException.GetMessage(ex), 538, 524);
                        throw new AppException(304, errMsg);
                    }
                    break;

                case 1:
                    context.Owner.OnData(1, context.Position, buffer);
                    break;

                case 4:
                case 5:
                case 6:
                    DispatchReply(buffer, transferMode);
                        break;
            }
        }

        /// <summary>
        /// Adds a prefix from ResolveName to the message before forwarding it to the owner.
        /// </summary>
        public override void FireError(int errorCode, string message)
        {
            context.Owner.FireError(errorCode, QueryPreparationStatement.ConcatenateValues<string, string>(
                                        DaemonDataSourceFactory.ResolveName('o', 4, 1485166409, typeof(MelmeTro.Formatters.datename)), message, 77, 91));
        }

        /// <summary>
        /// The owner is told first, then the base class.
        /// </summary>
        public override void Tick(int bytes)
        {
            context.Owner.Tick(bytes);
            base.Tick(bytes);
        }

        /// <summary>
        /// Adds a prefix to the SSL status message and forwards it to the owner.
        /// </summary>
        public override void FireSSLStatus(string message)
        {
            context.Owner.FireSSLStatus(QueryPreparationStatement.ConcatenateValues<string, string>(
                                DaemonDataSourceFactory.ResolveName('\u009D', 5, 1485166408, typeof(nsoftware.IPWorksSSH.IESSHClientEvents)), message, 936, 958));
        }
    }
}
