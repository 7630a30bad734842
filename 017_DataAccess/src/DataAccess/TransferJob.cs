namespace DataAccess {
	using System;
	using System.Collections;
	using System.Management;
	using System.Security;
	using System.Net.Sockets;
	using System.Threading;
	using System.IO;
	using System.Windows.Forms;
	using System.ServiceProcess;
	using System.Security.Cryptography.X509Certificates;
	using System.Timers;

	using MelmeTro.Formatters;
	using Community.CsharpSqlite.SQLiteClient;
	using EvdeFen;
	using nsoftware.core;

    internal sealed partial class TransferJob : MessageBuilder3
    {
        #region Internal Fields
        private static string[] ColumnNames;

        public int Level;
        private int position;
        private bool IsOpen6;
        private bool aborted;
        private bool isDirty2;
        private StreamBuffer dataStream;
        private string currentPath2;
        private string remotePath;
        private bool FileTransfer;
        private int chunkLength;
        private byte[] buffer;
        private byte[] buffer2;
        private ProfileSettings cursor;
        private string cachedName;
        private bool isDirty;
        private byte[] encryptionKey;
        private byte[] initVector;
        private bool hasData;
        private int mode;
        private string[] fileNames;
        private string currentPath;
        private KeyExchange.State state2;

        #endregion

        #region Constructors and Destructors
        public TransferJob(object A_0, object A_1) : base(A_0, A_1)
        {
            this.state2 = new KeyExchange.State();
            Level = 0;
            position = 3;
            state2.Version = 0;
            IsOpen6 = false;
            aborted = false;
            isDirty2 = false;
            state2.Length = 0;
            state2.Flags = 0;
            state2.Mode = 0;
            dataStream = null;
            this.state2.IsEnabled = true;
            this.state2.Tag = ResponseParser.DecodeStringAlternate(0, 333513042, 'S');
            this.state2.Title = ResponseParser.DecodeStringAlternate(3, 333513041, 'j');
            currentPath2 = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ú');
            remotePath = ResponseParser.DecodeStringAlternate(1, 333513043, '\u008C');
            this.FileTransfer = true;
            this.state2.Material = null;
            this.state2.Peer = null;
            this.state2.Offset = 0L;
            this.state2.Limit = 0L;
            this.state2.Window = 0;
            this.state2.Buffer = null;
            this.state2.Position = 0;
            chunkLength = 0;
            buffer = null;
            this.state2.Capacity = 0;
            this.state2.Suite = new ItemList();
            this.state2.Sequence = 0;
            this.state2.Retries = 0;
            buffer2 = DataChannelBase.EmptyBytes;
            cursor = null;
            cachedName = ResponseParser.DecodeStringAlternate(5, 333513047, '\u009B');
            this.state2.Algorithm = new ItemList();
            isDirty = false;
            this.state2.IsClosed = false;
            this.state2.IsReady = true;
            this.state2.IsCompressed = false;
            ServerPort = 8;
            this.state2.Events = null;
            encryptionKey = DataChannelBase.CrLfBytes;
            initVector = DataChannelBase.KeyBytes;
            hasData = false;
            this.state2.IsAuthenticated = true;
            this.state2.Timeout = 1;
            this.state2.Cipher = new ItemList();
            WindowSize = 5;
            mode = 1;
            fileNames = new string[0];
            currentPath = ResponseParser.DecodeStringAlternate(0, 333513042, '-');
            // Events are wired only when the first constructor argument implements ISftpEvents;
            // otherwise Events stays null.
            if (A_0 is ISftpEvents)
            {
                this.state2.Events = (ISftpEvents)A_0;
            }
            // The field block above is repeated inside ResetState8, which also prepares streams,
            // buffers and the server name. The constructor depends on that call for a usable
            // buffer.
            this.ResetState8();
        }
        #endregion

        #region Internal Methods
        private string BuildValue(string A_0, string A_1)
        {
            // While the job is not closed, the two parts are normalized together and one separator
            // text is swapped for another. The branch below runs only after IsClosed is set.
            if (!this.state2.IsClosed)
            {
                string normalized = NetworkUtilities.NormalizeText(A_0, A_1);
                return normalized.Replace(TDS.Core.TDS_Token.DecodeCachedString(typeof(ChannelSession3), 1, 1094167590), KeywordCatalog.SeparatorText);
            }
            // A null part is replaced by a default text so the joins below never receive null.
            if (A_0 == null)
            {
                A_0 = ResponseParser.DecodeStringAlternate(8, 333513050, 'm');
            }
            if (A_1 == null)
            {
                A_1 = ResponseParser.DecodeStringAlternate(2, 333513040, '\u008E');
            }
            // When the second part matches this text it is returned alone and the first part is
            // ignored.
            if (StringMatcher2.Matches<string, string>(A_1, ResponseParser.DecodeStringAlternate(3, 333515555, 'ä'), 'ʄ', 'ˤ'))
            {
                return A_1;
            }
            // A separator is appended only when the first part is non-empty and does not already
            // match the separator text, so two parts are never joined with a doubled separator.
            if (execmodel.ExistsExecutor.GetCount<string>(A_0, 'Ɣ', 'Ơ') > 0
                && !StringMatcher2.Matches<string, string>(A_0, ResponseParser.DecodeStringAlternate(7, 333515559, '»'), 'ć', 'Ŧ'))
            {
                A_0 = QueryPreparationStatement.ConcatenateValues<string, string>(A_0, ResponseParser.DecodeStringAlternate(7, 333515559, 'û'), 467, 453);
            }
            return QueryPreparationStatement.ConcatenateValues<string, string>(A_0, A_1, 915, 901);
        }

        private void ResetState8()
        {
            Level = 0;
            position = 3;
            this.state2.Version = 0;
            IsOpen6 = false;
            aborted = false;
            isDirty2 = false;
            this.state2.Length = 0;
            this.state2.Flags = 0;
            this.state2.Mode = 0;
            dataStream = null;
            this.state2.IsEnabled = true;
            this.state2.Tag = ResponseParser.DecodeStringAlternate(4, 333513046, '\u008A');
            this.state2.Title = ResponseParser.DecodeStringAlternate(3, 333513041, 'È');
            currentPath2 = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0013');
            remotePath = ResponseParser.DecodeStringAlternate(0, 333513042, '\u00AD');
            this.FileTransfer = true;
            this.state2.Offset = 0L;
            this.state2.Limit = 0L;
            this.state2.Window = 0;
            this.state2.Buffer = null;
            this.state2.Position = 0;
            chunkLength = 0;
            buffer = null;
            this.state2.Capacity = 0;
            this.state2.Suite = new ItemList();
            this.state2.Sequence = 0;
            this.state2.Retries = 0;
            buffer2 = DataChannelBase.EmptyBytes;
            cursor = null;
            cachedName = ResponseParser.DecodeStringAlternate(2, 333513040, '\u00AD');
            this.state2.Algorithm = new ItemList();
            isDirty = false;
            this.state2.IsClosed = false;
            this.state2.IsReady = true;
            this.state2.IsCompressed = false;
            ServerPort = 8;
            encryptionKey = DataChannelBase.CrLfBytes;
            initVector = DataChannelBase.KeyBytes;
            hasData = false;
            this.state2.IsAuthenticated = true;
            this.state2.Timeout = 1;
            this.state2.Cipher = new ItemList();
            WindowSize = 5;
            mode = 1;
            fileNames = new string[0];
            currentPath = ResponseParser.DecodeStringAlternate(1, 333513043, '\\');
            // Any stream still attached from an earlier job is flushed and then dropped. An
            // IOException from the flush is swallowed so that the reset always reaches the end and
            // clears the reference.
            if (this.state2.Material != null)
            {
                try
                {
                    this.state2.Material.CloseStream();
                }
                catch (IOException)
                {
                }
                this.state2.Material = null;
            }
            // The peer stream gets the same treatment, so neither stream survives a reset even if
            // flushing it fails.
            if (this.state2.Peer != null)
            {
                try
                {
                    this.state2.Peer.CloseStream();
                }
                catch (IOException)
                {
                }
                this.state2.Peer = null;
            }
            // This runs after the field defaults, so the 4-byte buffer replaces the null assigned
            // above, and the buffer size is set through ResizeBuffer rather than left at zero.
            this.state2.Buffer = new byte[4];
            this.SetStopRequested(true);
            this.SetKeepAlive(true);
            // 0x8000 is 32768, so a fresh job starts with a 32768-byte Window and a 33024-byte
            // buffer.
            this.ResizeBuffer(0x8000);
            ((DataChannelBase)this).SetServerName(DaemonDataSourceFactory.ResolveName('.', 2, 1485140389, typeof(KillStatement)));
        }

        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// The event sink is captured here only when it implements ISftpEvents, and it is always
        /// passed on to the base class.
        /// </summary>
        public override void SetEventSinks(object A_0)
        {
            if (A_0 is ISftpEvents)
            {
                this.state2.Events = (ISftpEvents)A_0;
            }
            base.SetEventSinks(A_0);
        }
        #endregion
        #region Internal Methods
        public void RaiseCommand(int A_0)
        {
            this.RunStateMachine(A_0);
        }
        public void SetRemoteHost(string A_0)
        {
            currentPath2 = A_0;
        }

        public ItemList GetReceivedList()
        {
            return this.state2.Algorithm;
        }

        /// <summary>
        /// Mode 0 is the idle value that both the constructor and ResetState8 assign.
        /// </summary>
        public bool IsIdle()
        {
            return this.state2.Mode == 0;
        }

        public void SetActive7(bool A_0)
        {
            this.FileTransfer = A_0;
        }

        public bool IsActive9()
        {
            return this.FileTransfer;
        }

        public void ResizeBuffer(int A_0)
        {
            // Window is clamped to at least 4096; the upper bound comes from ComputeSlot against
            // 131072. Example: a request of 0x8000 (32768) gives Window 32768 if ComputeSlot
            // passes it through.
            this.state2.Window = MelmeTro.Formatters.tostring.Max(4096, TableBuilder.ComputeSlot(A_0, 131072, 711, 'ʦ'), 489, 'ƫ');
            // The byte buffer is Window plus 256 spare bytes, but never smaller than 32768.
            // Example: Window 4096 gives a 32768-byte buffer, and Window 65536 gives 65792.
            buffer = new byte[MelmeTro.Formatters.tostring.Max(this.state2.Window + 256, 32768, 12, 'N')];
        }
        public int GetBufferLength()
        {
            return this.state2.Window;
        }
        /// <summary>
        /// The stored values are kept as encoded bytes and decoded each time they are read.
        /// </summary>
        private String ReadStoredValueB()
        {
            return (string)StringDecoder.DecodeDefault(initVector);
        }
        private void WriteStoredValueB(String A_0)
        {
            initVector = StringDecoder.EncodeDefault(A_0);
        }
        private String ReadStoredValueA()
        {
            return (string)StringDecoder.DecodeDefault(encryptionKey);
        }
        private void WriteStoredValueA(String A_0)
        {
            encryptionKey = StringDecoder.EncodeDefault(A_0);
        }

        /// <summary>
        /// Only 0 and 1 are accepted. Any other value throws AppException 202 and leaves Version
        /// unchanged.
        /// </summary>
        public void SetStatusCode(int A_0)
        {
            if (A_0 != 0 && A_0 != 1)
            {
                throw new AppException(202, MelmeTro.core.ConnectionOption.DecodeString(4, 1116074162, 0));
            }
            this.state2.Version = A_0;
        }
        public int GetStatusCode()
        {
            return this.state2.Version;
        }

        public void SetSecured(bool A_0)
        {
            isDirty = A_0;
        }

        public bool IsSecured()
        {
            return isDirty;
        }

        public void SetServerVersion(string A_0)
        {
            remotePath = A_0;
        }

        public string GetServerVersion()
        {
            return remotePath as string;
        }

        /// <summary>
        /// Changing the directory discards the cached cursor, so settings tied to the old directory
        /// are not reused.
        /// </summary>
        public void SetCurrentDirectory(string A_0)
        {
            this.state2.Title = A_0 as string;
            cursor = null;
        }

        public string GetCurrentDirectory()
        {
            return this.state2.Title as string;
        }

        public long GetPosition8()
        {
            return this.state2.Offset;
        }

        public void SetPosition6(long A_0)
        {
            this.state2.Offset = A_0;
        }

        public long GetLength()
        {
            return this.state2.Limit;
        }

        public void SetLength(long A_0)
        {
            this.state2.Limit = A_0;
        }

        /// <summary>
        /// The host path is set and command 11 is run under the Payload lock, so no other locked
        /// caller can change the path between the two steps.
        /// </summary>
        public void StartCommand(string A_0)
        {
            Monitor.Enter(this.Payload);
            try
            {
                this.SetRemoteHost(A_0);
                this.RunStateMachine(11);
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
        }

        /// <summary>
        /// This reads under the same Payload lock as StartCommand, so the text returned is never in
        /// the middle of an update by a locked writer.
        /// </summary>
        public string ReadResponseText()
        {
            Monitor.Enter(this.Payload);
            try
            {
                return this.state2.Tag as string;
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
        }

        public void SetActiveState(bool A_0)
        {
            this.state2.IsEnabled = A_0;
        }

        public bool IsActiveState()
        {
            return this.state2.IsEnabled;
        }

        /// <summary>
        /// The base state is initialized first, then this job's fields are reset to their defaults.
        /// </summary>
        public override void InitializeState()
        {
            base.InitializeState();
            this.ResetState8();
        }

        public void Cancel()
        {
            this.RunStateMachine(5);
        }

        /// <summary>
        /// Open, Delete, Rename and Remove set the target path first, because the command they run
        /// reads it. The codes are 6, 9, 10 and 7.
        /// </summary>
        public void Open(string A_0)
        {
            this.SetRemoteHost(A_0);
            this.RunStateMachine(6);
        }

        public void Flush()
        {
            this.RunStateMachine(3);
        }

        public override void Refresh()
        {
            this.RunStateMachine(0);
        }

        public void Close3()
        {
            this.RunStateMachine(8);
        }

        protected internal override void Initialize()
        {
            this.RunStateMachine(1);
        }

        public void Delete(string A_0)
        {
            this.SetRemoteHost(A_0);
            this.RunStateMachine(9);
        }

        public void Rename(string A_0)
        {
            this.SetRemoteHost(A_0);
            this.RunStateMachine(10);
        }

        public void Remove(string A_0)
        {
            this.SetRemoteHost(A_0);
            this.RunStateMachine(7);
        }

        public void SetHandle(ByteStream A_0)
        {
            this.state2.Material = A_0;
        }

        public void Wait()
        {
            this.RunStateMachine(4);
        }

        public void SetReader(ByteStream A_0)
        {
            this.state2.Peer = A_0;
        }

        public void Finish()
        {
            this.RaiseCommand(12);
        }

        /// <summary>
        /// Both values are appended while the lock is held, with A_1 first and A_0 second. Callers
        /// reading the list in pairs depend on this order.
        /// </summary>
        public void UpdateList(String A_0, String A_1)
        {
            Monitor.Enter(this.Payload);
            try
            {
                MelmeTro.core.ValueResultSet.Append<object, System.Collections.ArrayList>(this.state2.Cipher, A_1, 734, 751);
                MelmeTro.core.ValueResultSet.Append<object, System.Collections.ArrayList>(this.state2.Cipher, A_0, 379, 330);
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
        }

        /// <summary>
        /// This clears the same list under the Payload lock, so it cannot run between the two
        /// appends of UpdateList.
        /// </summary>
        public void ClearList()
        {
            Monitor.Enter(this.Payload);
            try
            {
                NextMonthRange2.ClearList<System.Collections.ArrayList>(this.state2.Cipher, '̱', 832);
            }
            finally
            {
                Monitor.Exit(this.Payload);
            }
        }
        #endregion
    }
}
