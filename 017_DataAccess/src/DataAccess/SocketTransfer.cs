/*
 * Runs a command-and-reply session over the base protocol channel and moves bulk data in both
 * directions. Commands are written as text plus a terminator, and the caller then blocks in
 * FinishSend until incoming bytes, collected in Buffer by OnDataIn, contain a full terminated
 * reply, which is then decoded into DecodedText. Uploads read from the Next stream, or from the
 * file at FilePath when Next is null, and copy in chunks through WriteRange. Downloads go to
 * Stream when it is set, otherwise to the file at HostName2, which SetStreamLength opens through
 * channelWriter. Each data chunk written with a mode other than 1 advances Position and is
 * reported through the OnData hook.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace DataAccess
{
    internal class SocketTransfer : ProtocolSession2
    {
        /// <summary>
        /// Shared by every instance and assigned once, in the static constructor.
        /// </summary>
        protected internal static byte[] SecretKey;
        protected internal static byte[] SecretIv;
        /// <summary>
        /// Holds received bytes that have not yet been taken as a reply; ReadResponse removes each
        /// reply together with its terminator.
        /// </summary>
        protected internal ByteBuffer7 Buffer;
        /// <summary>
        /// Set to the last complete reply, and reset to null by FinishSend and CloseAndReset, so
        /// null means no reply has arrived yet for the current wait.
        /// </summary>
        protected internal string DecodedText;
        /// <summary>
        /// When non-null, this is the upload source and FilePath is ignored; a non-empty FilePath
        /// set through SetServerAddress clears it.
        /// </summary>
        protected internal ByteStream Next;
        protected internal string FilePath;
        protected internal string HostName2;
        protected internal int Mode;
        /// <summary>
        /// When non-null, this is the download sink and takes precedence over the HostName2 file; a
        /// non-empty HostName2 set through SetStateText clears it.
        /// </summary>
        protected internal ByteStream Stream;
        protected internal int TransferTimeout;
        /// <summary>
        /// Running byte total passed as the offset to OnData; the constructor starts it at zero.
        /// </summary>
        internal long Position;
        protected internal ProgressTracker[] Slots;
        internal int EmptyState;
        /// <summary>
        /// Its Output is the open download file, or null when no file sink is open.
        /// </summary>
        private EvdeFen.Functions.PI.ChannelWriter channelWriter;
        internal int Attempts;
        internal bool IsOpen3;
        internal string ContentType2;
        internal bool IsEncrypted3;
        internal bool IsCompressed2;
        internal bool IsBinary;
        internal string Host3;
        internal string UserName3;
        internal string Password2;
        internal string Database;
        internal bool UseSsl2;
        internal bool KeepAlive;
        internal bool IsSecure4;
        internal string Domain;
        internal string ProxyHost;
        internal string ProxyUser;
        internal string ProxyPassword;
        internal bool ProxyEnabled;
        internal ConnectionConfig4 Header;
        internal string Label4;
        internal string Version;
        internal string ReplyText;
        internal string Signature;
        internal ItemList Request;
        internal string SessionId;
        internal int MaxRetries;
        internal byte[] Payload3;
        internal bool ExtractValue;
        internal bool IsAborted;
        internal bool IsConnected8;
        internal bool IsAuthenticated3;
        internal int Port4;
        internal bool Verbose;
        internal string LocalPath;
        internal string RemotePath;
        internal int BufferSize3;
        internal string Folder;
        internal string FileName;
        internal bool IsDirectory;
        internal bool Recursive;
        internal bool Overwrite;
        internal bool Append4;
        internal bool Flush;
        internal bool IsTemporary;
        internal string Alias;
        internal string Scheme;
        internal string Realm;
        internal string Nonce;
        internal string Cookie;
        internal string UserAgent;
        internal string Referrer;
        internal string Accept;
        internal string Origin;
        internal string HttpMethod;
        internal string Url;
        internal bool IsSynchronous;
        internal bool IsDisposed3;
        internal string Description;
        internal bool IsLocked2;
        internal bool IsClosed3;
        internal int Priority;
        internal string Comment2;
        internal string Title3;
        internal bool ShowProgress2;
        internal string[] Files;
        internal string Prefix;
        internal string Suffix;
        internal bool Hidden;
        internal string Group;
        internal string[] Tags;
        internal string Owner;
        internal bool IsEnabled;

        /// <summary>
        /// Delegates with a null socket.
        /// </summary>
        internal SocketTransfer(object owner, object handler) : this(owner, (Socket)null, handler)
        {
        }

        /// <summary>
        /// Later assignments set defaults: both stream slots are empty, no reply is pending,
        /// Position and Mode are zero, and the two paths start from fixed decoded values.
        /// </summary>
        internal SocketTransfer(object owner, Socket socket, object handler) : base(owner, socket, handler)
        {
            channelWriter = new EvdeFen.Functions.PI.ChannelWriter();
            Buffer = new ByteBuffer7();
            DecodedText = null;
            Next = null;
            FilePath = ResponseParser.DecodeStringAlternate(5, 333513047, '\u001B');
            HostName2 = ResponseParser.DecodeStringAlternate(4, 333513046, '<');
            Mode = 0;
            Stream = null;
            channelWriter.Output = null;
            Position = 0L;
            Slots = new ProgressTracker[] { new ProgressTracker(), new ProgressTracker() };
            EmptyState = 0;
            SetCounter(60);
            SetStopRequested(true);
        }

        /// <summary>
        /// A non-zero GetMode2 result is used as it is. Otherwise the version is 2 when GetCount
        /// equals EmptyState, which is zero by default, and 1 when it does not.
        /// </summary>
        internal override void UpdateChunkSize()
        {
            ProtocolVersion = GetMode2();
            if (ProtocolVersion == 0)
                ProtocolVersion = GetCount() == EmptyState ? 2 : 1;
        }

        public int GetStatusDetail()
        {
            return TransferTimeout;
        }

        public virtual void SetTimeout(int value)
        {
            TransferTimeout = value;
        }

        public string GetWorkerThread()
        {
            // Falls back to a fixed decoded string while no reply is held.
            return DecodedText != null ? DecodedText : ResponseParser.DecodeStringAlternate(7, 333513045, 'Ð');
        }

        public string StopThreads()
        {
            return HostName2;
        }

        public void SetStateText(string value)
        {
            // A non-empty path makes the file the download sink by dropping any Stream, while an
            // empty path leaves Stream untouched.
            HostName2 = StringDecoder.CopyString(value);
            if (HostName2.Length != 0)
                Stream = null;
        }

        public void SetStream(ByteStream stream)
        {
            Stream = stream;
        }

        public string GetStatusText()
        {
            return FilePath;
        }

        public void SetServerAddress(string value)
        {
            // A non-empty path makes the file the upload source by dropping any Next stream.
            FilePath = StringDecoder.CopyString(value);
            if (FilePath.Length != 0)
                Next = null;
        }

        public void SetNext(ByteStream stream)
        {
            Next = stream;
        }

        internal void GetKeepAlive()
        {
            ResetState();
            SessionState = 1;
        }

        /// <summary>
        /// Sends with mode 1, so no progress is reported, and then blocks until the reply arrives.
        /// </summary>
        internal void SendBytes2(byte[] data)
        {
            SendBytes(data, 1);
            FinishSend();
        }

        internal void SendText(string command, string terminator)
        {
            SendFormatted(command, null, terminator);
        }

        /// <summary>
        /// When command is null, nothing is sent, but FinishSend still waits for a reply. A
        /// separator goes between the command and the argument only when the argument is non-empty,
        /// and the terminator is always appended after both.
        /// </summary>
        internal void SendFormatted(string command, string argument, string terminator)
        {
            if (command != null)
            {
                if (argument != null && argument.Length > 0)
                    command = command + ReturnValueCommand.DecodeTableEntry(1079453761, 28, 6, 4L) + argument;
                SetServerName(command + terminator);
            }
            FinishSend();
        }

        internal void SendEncodedText(string text, int mode)
        {
            SendBytes(StringUtil.GetBytes(text), mode);
        }

        internal void SetServerName(string text)
        {
            // A null target sends the text over the connection instead of a local stream, and mode
            // 1 keeps commands out of progress reporting.
            SendStringTo(text, null);
        }

        internal void SendStringTo(string text, ByteStream target)
        {
            WriteBytesTo(StringUtil.GetBytes(text), 1, target);
        }

        internal void SendData(byte[] data)
        {
            SendBytes(data, 1);
        }

        private void SendBytes(byte[] data, int mode)
        {
            WriteRange(data, 0, data.Length, mode, null);
        }

        internal void WriteBytesTo(byte[] data, int mode, ByteStream target)
        {
            WriteRange(data, 0, data.Length, mode, target);
        }

        /// <summary>
        /// With no target, the bytes go to the WriteBlock overload that takes an int mode. With a
        /// target, they are written to it, and only modes other than 1 count toward progress. An
        /// IOException becomes AppException 304 carrying the original message.
        /// </summary>
        internal void WriteRange(byte[] buffer, int offset, int count, int mode, ByteStream target)
        {
            if (target == null)
            {
                WriteBlock(buffer, offset, count, mode);
                return;
            }
            try
            {
                target.Write(buffer, offset, count);
                if (mode != 1)
                    OnCertificateReceived(count, buffer);
            }
            catch (IOException ex)
            {
                throw new AppException(304, ex.Message);
            }
        }

        internal void PumpWorker()
        {
            // Runs under the Payload lock, which CloseAndReset also takes. It does nothing once
            // IsStateComplete is true, and otherwise it disables the transport, trims Buffer and
            // flushes results.
            lock (Payload)
            {
                if (IsStateComplete())
                    return;
                SetTransportEnabled(false);
                Buffer.Trim();
                base.FlushResults(true, true);
            }
        }

        protected internal static string ParseNumber(string value)
        {
            // Null and empty input both return a fixed decoded value.
            if (value == null || value.Length == 0)
                return ResponseParser.DecodeStringAlternate(4, 333513046, '|');

            string text;
            // One of two suffixes is chosen by whether the value contains a given substring. The
            // text is then cut relative to a marker's index plus 2, and an absent marker gives an
            // index of -1, so the cut uses 1.
            if (StringMatcher3.Contains(value, ReturnValueCommand.DecodeTableEntry(1079443481, 4, 2, 15L), 'Ũ', 'ĉ'))
                text = value + ResponseParser.DecodeStringFromTable(4, 851921596, '\u008D');
            else
                text = value + ReturnValueCommand.DecodeTableEntry(1079440685, 31, 0, 8L);

            int index = text.IndexOf(ReturnValueCommand.DecodeTableEntry(1079440683, 19, 6, 8L));
            return StringDecoder.Substring(text, 0, index + 2);
        }

        internal byte[] BuildMessage(byte[] challenge, string user, string secret)
        {
            // The encoder is built over the same Payload object, is fed the challenge bytes, and
            // its GetActive result is what gets signed with the secret's bytes as the key.
            ArchiveReader2 encoder = new ArchiveReader2(null, Payload);
            encoder.Mode = 1;
            encoder.SetFinalFlag(false);
            encoder.SetOutputBytes(challenge);
            encoder.GetKeepAlive();
            byte[] digest = new HmacSigner(StringDecoder.GetBytes(secret)).ComputeSignature(encoder.GetActive());

            string hex = ResponseParser.DecodeStringAlternate(6, 333513044, 'ð');
            // Each digest byte is masked to 0–255 and turned into text, and a one-character result
            // gets a prefix before being appended.
            for (int i = 0; i < digest.Length; i++)
            {
                string part = StringConverter2.Normalize(StringDecoder.IntToLabel(digest[i] & 255), 'C', 'Y');
                hex = hex + (part.Length == 1 ? MelmeTro.core.ConnectionOption.DecodeString(13, 1116023728, 0) + part : part);
            }

            // The reply is the user name, a separator and the digest text, passed through the
            // encoder and returned as bytes.
            encoder.StoreBytes(StringDecoder.GetBytes(user + ReturnValueCommand.DecodeTableEntry(1079453763, 29, 4, 4L) + hex));
            encoder.PumpWorker();
            return (byte[])encoder.GetStopRequested();
        }

        protected internal bool GetStopRequested()
        {
            // True when either download sink is configured: a Stream, or a non-empty HostName2
            // path.
            return Stream != null || HostName2.Length != 0;
        }

        /// <summary>
        /// Gives the number of upload bytes left to read. For Next this is Length minus Position on
        /// its base stream, so a length of 1000 at position 200 gives 800. An IOException falls
        /// back to Available(). Any other failure gives 0, including a base stream that is not a
        /// System.IO.Stream, which makes inner null.
        /// </summary>
        protected internal long GetActive()
        {
            long size;
            if (Next != null)
            {
                try
                {
                    try
                    {
                        System.IO.Stream inner = Next.BaseStream as System.IO.Stream;
                        size = inner.Length - inner.Position;
                    }
                    catch (IOException)
                    {
                        size = Next.Available();
                    }
                }
                catch (Exception)
                {
                    size = 0L;
                }
                return size;
            }

            // With no Next stream and no path there is nothing to upload, and a path whose file is
            // missing raises AppException 303.
            if (FilePath == null || FilePath.Length <= 0)
                return 0L;

            FileLocator file = new FileLocator(FilePath);
            if (!file.HasFile())
                throw new AppException(303, MelmeTro.core.MIMEPart.DecodeString(null, 6, 'â', 278923877));
            return file.Size();
        }

        /// <summary>
        /// Opens the HostName2 file for download. A length of 0 deletes any existing file so the
        /// transfer starts fresh, while a positive length seeks to that offset and sets the file to
        /// that length so writing resumes from there.
        /// </summary>
        protected internal virtual void SetStreamLength(long length)
        {
            try
            {
                if (length == 0L)
                {
                    FileLocator existing = new FileLocator(HostName2);
                    if (existing.HasFile())
                        existing.TryDelete();
                }
                channelWriter.Output = new FileBackedStream(HostName2, ReturnValueCommand.DecodeTableEntry(1079453604, 10, 2, length));
                channelWriter.Output.Seek(length);
                if (length > 0L)
                    channelWriter.Output.SetLength(length);
            }
            catch (IOException)
            {
                AppException error = new AppException(304, MelmeTro.core.ConnectionOption.DecodeString(7, 1116050136, 7) + HostName2 + TDS.Core.TDS_Token.DecodeCachedString(typeof(FeedParser), 0, 1094186477));
                // Mode selects how an open failure is handled: 0 throws it, 1 stores it through
                // AssignError, and any other value ignores it.
                switch (Mode)
                {
                    case 0:
                        throw error;
                    case 1:
                        AssignError(error);
                        break;
                }
            }
        }

        /// <summary>
        /// The trailer must be non-null, because WriteBlock reads its Length, and an empty array
        /// adds nothing.
        /// </summary>
        protected internal void WriteAll(byte[] data, byte[] trailer)
        {
            WriteBlock(data, 0, data.Length, trailer);
        }

        /// <summary>
        /// Writes to Stream first. When Stream is null, it writes to the open download file, and
        /// when neither is open the data is dropped without error. A write failure closes both
        /// sinks through GetStatusMessage before raising AppException 304.
        /// </summary>
        protected internal void WriteBlock(byte[] buffer, int offset, int count, byte[] trailer)
        {
            if (Stream != null)
            {
                try
                {
                    Stream.Write(buffer, offset, count);
                    if (trailer.Length > 0)
                        Stream.Write(trailer);
                }
                catch (IOException)
                {
                    GetStatusMessage();
                    throw new AppException(304, nsoftware.IPWorks.ECertMgr.DecodeString(count, 7, 675231817));
                }
                return;
            }

            if (channelWriter.Output == null)
                return;

            try
            {
                channelWriter.Output.WriteRange(buffer, offset, count);
                if (trailer.Length > 0)
                    channelWriter.Output.Write(trailer);
            }
            catch (IOException)
            {
                GetStatusMessage();
                throw new AppException(304, ResponseParser.DecodeStringAlternate(2, 333549361, 'S') + HostName2 + TDS.Core.TDS_Token.DecodeCachedString(typeof(BodyFilter), 8, 1094186469));
            }
        }

        /// <summary>
        /// Closes and clears Stream only when IsActive5 is true, otherwise leaving it set. The
        /// download file is always closed and cleared, and IOExceptions from either close are
        /// ignored.
        /// </summary>
        protected internal void GetStatusMessage()
        {
            if (Stream != null && IsActive5())
            {
                try
                {
                    Stream.CloseStream();
                }
                catch (IOException)
                {
                }
                finally
                {
                    Stream = null;
                }
            }

            if (channelWriter.Output != null)
            {
                try
                {
                    channelWriter.Output.Close();
                }
                catch (IOException)
                {
                }
                finally
                {
                    channelWriter.Output = null;
                }
            }
        }

        protected internal void ConnectTo(string path, int mode, int type, bool flag)
        {
            ConnectWithHandler(path, mode, type, flag, null);
        }

        /// <summary>
        /// Uploads from Next when it is set, otherwise from the file at path.
        /// </summary>
        protected internal void ConnectWithHandler(string path, int mode, int type, bool flag, ByteStream target)
        {
            if (Next != null)
                WriteToStream(Next, mode, type, flag, target);
            else
                OpenFileStream(path, mode, type, flag, target);
        }

        /// <summary>
        /// Type 1 adds an extra BufferedReadStream2 layer over the file stream. An IOException, in
        /// practice from opening the file, becomes AppException 303 naming HostName2.
        /// </summary>
        protected internal void OpenFileStream(string path, int mode, int type, bool flag, ByteStream target)
        {
            ByteStream source = null;
            try
            {
                try
                {
                    source = (ByteStream)(System.IO.Stream)new BufferedStreamWrapper(new FileBuffer(path));
                    if (type == 1)
                        source = new BufferedReadStream2(source);
                    WriteToStream(source, mode, type, flag, target);
                }
                catch (IOException)
                {
                    throw new AppException(303, DaemonDataSourceFactory.ResolveName('\u0094', 5, 1485111959, typeof(BatchResultSet.BatchCursor)) + HostName2 + TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ReplicateLock), 6, 1094186475));
                }
            }
            finally
            {
                // WriteToStream has normally closed the source already, and any exception from
                // this second close is ignored, including the one raised when the open failed and
                // source is still null.
                try
                {
                    source.CloseStream();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The source is closed after copying when it is a file opened here (Next is null) or when
        /// IsActive5 is true. Otherwise a caller-supplied Next stream is left open.
        /// </summary>
        protected internal void WriteToStream(ByteStream source, int mode, int type, bool flag, ByteStream target)
        {
            try
            {
                CopyStream(source, mode, target);
            }
            finally
            {
                if (Next == null || IsActive5())
                {
                    try
                    {
                        source.CloseStream();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The chunk size is GetMaxSize, or 65536 when that returns 0. Reading stops when Read
        /// returns -1, not 0, and a read IOException becomes AppException 305.
        /// </summary>
        private void CopyStream(ByteStream source, int mode, ByteStream target)
        {
            byte[] buffer = new byte[GetMaxSize() == 0 ? 65536 : GetMaxSize()];
            while (true)
            {
                int read;
                try
                {
                    read = source.Read(buffer, 0, buffer.Length);
                }
                catch (IOException ex)
                {
                    throw new AppException(305, ex.Message);
                }
                if (read == -1)
                    break;
                WriteRange(buffer, 0, read, mode, target);
            }
        }

        internal bool GetCounter()
        {
            return ReadResponse(true);
        }

        /// <summary>
        /// With an empty terminator, a reply is never found. When consume is true and a two-byte
        /// terminator sits at index 6, bytes 0–5 become DecodedText and 8 bytes are removed from
        /// Buffer, leaving any later bytes for the next reply.
        /// </summary>
        internal bool ReadResponse(bool consume)
        {
            int index = -1;
            int length = 0;
            byte[] terminator = GetPayload2();
            if (terminator.Length > 0)
            {
                index = Buffer.FindFirst(terminator);
                length = terminator.Length;
            }
            if (index != -1 && consume)
            {
                DecodedText = DecodeBytes(Buffer.GetBuffer(), 0, index);
                Buffer.RemoveRange(0, index + length);
            }
            return index != -1;
        }

        /// <summary>
        /// Throws any stored error first. A reply already waiting in Buffer returns at once.
        /// Otherwise it enables the transport and polls with ScheduleCheck until OnDataIn sets
        /// DecodedText. If IsStateComplete turns false, the wait ends with PendingError when one is
        /// set, else AppException 32000.
        /// </summary>
        internal virtual void FinishSend()
        {
            ((DataChannelBase)this).ThrowPendingError();
            DecodedText = null;
            if (Buffer.GetPosition() > 0 && GetCounter())
                return;

            SetTransportEnabled(true);
            WaitForDelay(0);
            do
            {
                if (!IsStateComplete())
                {
                    if (PendingError != null)
                        throw PendingError;
                    throw new AppException(32000, nsoftware.IPWorks.ECertMgr.DecodeString(4, 4, 675233435));
                }
                ScheduleCheck();
            }
            while (DecodedText == null);
        }

        /// <summary>
        /// Works like FinishSend under the Payload lock, but runs ScheduleCheck only once and then
        /// disables the transport, so DecodedText can still be null on return.
        /// </summary>
        internal virtual void CloseAndReset()
        {
            lock (Payload)
            {
                ((DataChannelBase)this).ThrowPendingError();
                DecodedText = null;
                if (Buffer.GetPosition() > 0 && GetCounter())
                    return;
                SetTransportEnabled(true);
                ScheduleCheck();
                SetTransportEnabled(false);
            }
        }

        protected internal virtual string DecodeBytes(byte[] data, int offset, int count)
        {
            return StringDecoder.DecodePlatform(data, offset, count);
        }

        /// <summary>
        /// When Buffer is empty and the chunk is complete, the whole chunk is taken as the reply
        /// without buffering. Otherwise the chunk is appended, and a complete chunk is followed by
        /// the terminator so ReadResponse can find it. The transport is paused as soon as a full
        /// reply is extracted.
        /// </summary>
        public override void OnDataIn(byte[] data, bool complete)
        {
            if (Buffer.GetPosition() == 0 && complete)
            {
                DecodedText = DecodeBytes(data, 0, data.Length);
                SetTransportEnabled(false);
                return;
            }

            Buffer.WriteAll(data);
            if (complete)
                Buffer.WriteText(StringDecoder.DecodeDefault(GetPayload2()));
            if (GetCounter())
                SetTransportEnabled(false);
        }

        /// <summary>
        /// Ignored once an error is pending. Two 4096-byte chunks give OnData offsets 4096 and then
        /// 8192, always with code 0.
        /// </summary>
        public override void OnCertificateReceived(int count, byte[] data)
        {
            if (PendingError == null)
            {
                Position += count;
                OnData(0, Position, data);
            }
        }

        public override void FireError(int code, string description)
        {
        }

        public virtual void OnStatus(int code, string text)
        {
        }

        public virtual void OnProgress(int percent)
        {
        }

        /// <summary>
        /// Copies only the count bytes starting at start before passing them to OnData.
        /// </summary>
        public virtual void OnBlockReceived(int code, long offset, byte[] data, int start, int count)
        {
            OnData(code, offset, StringDecoder.SliceBytes(data, start, count));
        }

        public virtual void OnData(int code, long offset, byte[] data)
        {
        }

        public virtual void OnEnd(int code)
        {
        }

        /// <summary>
        /// Runs once before any instance is used, and registers the resolver before the key and IV
        /// are encoded.
        /// </summary>
        static SocketTransfer()
        {
            QueryNormalizer2.RegisterResourceResolver();
            SecretKey = StringDecoder.EncodeDefault(ReturnValueCommand.DecodeTableEntry(1079453763, 25, 4, 8L));
            SecretIv = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(2, 1116017347, 0));
        }
    }
}
