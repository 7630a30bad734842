/*
 * Keeps per-connection state for reading column values. Most of it lives in an embedded header
 * context, and small getters and setters each read or write one field of it. The constructor gives
 * every field a starting value, attaches an event sink when the first parent implements the events
 * interface, then calls ResetHeader, which InitializeSession also runs to clear per-session state.
 * The read methods answer from BoundValue first, then CurrentBinder, and otherwise fall back to
 * stored strings or an exception. The three name checks share one pattern: reject null and two
 * fixed names, the second chosen by IsReservedName, then bind or write the name.
 */
using System.Text;
using TDS.Core;

namespace DataAccess
{
    internal sealed partial class ColumnReader3 : ConnectionHandler2
    {
        private IntStack2 reader;
        /// <summary>
        /// CurrentBinder and BoundValue are set to null on every reset. When both are set, the read
        /// methods prefer BoundValue.
        /// </summary>
        protected internal TreeNode4 CurrentBinder;
        protected internal TreeNode4 BoundValue;
        private StringBuilder buffer;
        private int bufferStart;
        private int modeFlags;
        private bool isCommandMode;
        private bool isPending;
        private bool isClosed;
        private string currentName;
        private int offset;
        private string commandText;
        private char[] charBuffer;
        /// <summary>
        /// Most of the state lives in this context rather than in fields, so many accessors below
        /// only wrap one of its members.
        /// </summary>
        private TDSPacketHeader.EventContext header;

		// Constructor
        public ColumnReader3(object vParent1, object vParent2) : base(vParent2)
        {
            // The header must exist before any of its members are assigned below, and reader must
            // exist before ResetHeader clears it.
            header = new TDSPacketHeader.EventContext();
            reader = new IntStack2();
            header.Source = null;
            CurrentBinder = null;
            BoundValue = null;
            header.Retries = 0;
            header.Timeout = 0;
            buffer = null;
            header.Endpoint = ResponseParser.DecodeStringAlternate(5, 333513047, '\u009F');
            header.Port = 0;
            modeFlags = 0;
            isCommandMode = false;
            header.IsSecure = false;
            header.BufferSize = 0;
            header.IsAsync = false;
            header.IsTracing = true;
            header.Terminator = '\0';
            header.IsConnected = false;
            header.IsAuthenticated = false;
            isPending = false;
            header.CanRead = false;
            header.CanWrite = false;
            header.IsDisposed = true;
            base.UseProxy = false;
            this.PreserveTimestamps = false;
            header.KeepAlive = false;
            this.isClosed = false;
            currentName = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0090');
            offset = 0;
            commandText = ResponseParser.DecodeStringAlternate(2, 333513040, ';');
            header.Host = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0089');
            // Credentials is created here because ResetHeader calls Clear on it, which needs a
            // non-null buffer.
            header.Credentials = new ByteBuffer6();
            header.Attempts = 0;
            header.UseProxy = true;
            header.Events = null;
            charBuffer = new char[100];
            // The type test keeps Events null unless the first parent implements the events
            // interface, so no failing cast can occur.
            if (vParent1 is nsoftware.core.IJsonpEvents)
                header.Events = (nsoftware.core.IJsonpEvents)vParent1;
            // ResetHeader overwrites several values assigned above and sets the server name.
            // Construction therefore ends in the reset state, while the Attempts, UseProxy and
            // Endpoint values set here are kept.
            ResetHeader();
        }

        //==================================================================== Methods
        private void ResetHeader()
        {
            header.Terminator = '\0';
            header.Port = 0;
            header.Retries = 0;
            header.Timeout = 0;
            header.IsConnected = false;
            header.IsAuthenticated = false;
            reader.Clear();
            header.Source = null;
            // Each reset starts bufferStart at 1 and replaces buffer with a new empty builder,
            // discarding earlier content.
            bufferStart = 1;
            buffer = new StringBuilder();
            CurrentBinder = null;
            BoundValue = null;
            header.Credentials.Clear();
            SetServerName(ResponseParser.DecodeStringFromTable(1, 851957641, 'Z'));
        }

        /// <summary>
        /// Beyond the reset, this restores Attempts to 0 and UseProxy to true, assigns a new
        /// Endpoint, and reports a null exception.
        /// </summary>
        public void InitializeSession()
        {
            ResetHeader();
            header.Attempts = 0;
            header.UseProxy = true;
            header.Endpoint = ResponseParser.DecodeStringAlternate(4, 333513046, 'A');
            ReportException(null);
        }

        /// <summary>
        /// Handles one property key itself and passes every other key to the base class. With no
        /// separator it returns the end-of-data flag as text. Otherwise it stores the token
        /// validation result as that flag through SetKeepAlive5 and returns a fixed string.
        /// </summary>
        protected internal override string ReadValue(QueryParser vPropID)
        {
            if (!vPropID.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 4, 675273982)))
                return base.ReadValue(vPropID);
            if (vPropID.HasNoSeparator())
                return SubExpressionWrapper.ToText<object>(IsEndOfData(), '\u0004', 71) as string;
            SetKeepAlive5(vPropID.ValidateTokens());
            return ResponseParser.DecodeStringAlternate(2, 333513040, '\u0001');
        }

        public int GetPacketLength()
        {
            int isom;
            isom = header.Attempts;
            return isom;
        }
        /// <summary>
        /// Accepts 0 to 3 and throws error 202 for anything else. While pending, only 0 is
        /// accepted: 2 throws, 0 is stored. The value goes into header.Attempts, which
        /// GetPacketLength reads back.
        /// </summary>
        public void SetPacketLength(int vColXId)
        {
            if ((vColXId < 0) || (vColXId > 3))
                throw new AppException(202, MelmeTro.core.ConnectionOption.DecodeString(vColXId, 1116066439, 7));
            if (isPending)
            {
                if (vColXId == 0)
                    header.Attempts = vColXId;
                else
                    throw new AppException(202, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'q', 278953443));
            }
            else
                header.Attempts = vColXId;
        }

        public string GetCommandText()
        {
            string value;
            value = commandText;
            return value;
        }
        public void SetCommandText(string vHwInfo)
        {
            commandText = vHwInfo;
        }
        public string GetServerName5()
        {
            string isom;
            isom = header.Host;
            return isom;
        }
        public void SetServerName3(string vInHwInfo)
        {
            header.Host = vInHwInfo;
        }
        /// <summary>
        /// header.IsAsync selects where ReadColumnValue takes its value from.
        /// </summary>
        public bool IsEncrypted4() => header.IsAsync;
        public void SetEncrypted(bool vHasDocProps) => header.IsAsync = vHasDocProps;
        public void SetKeepAlive5(bool vSupportsSortBy) => header.IsDisposed = vSupportsSortBy;
        /// <summary>
        /// True only when modeFlags is exactly 3, so a value with one bit set gives false.
        /// SetCommandMode writes 3 or 0 through SetMode, which keeps the derived flags in step.
        /// </summary>
        public bool IsCommandMode() => modeFlags == 3;
        public void SetCommandMode(bool vLoggedOn) => SetMode(vLoggedOn ? 3 : 0);
        public int GetMode()
        {
            int value;
            value = modeFlags;
            return value;
        }
        /// <summary>
        /// Bit 0 sets isCommandMode and bit 1 sets header.IsSecure. For example, 2 gives
        /// isCommandMode false and IsSecure true. Any higher bits are stored but not interpreted
        /// here.
        /// </summary>
        public void SetMode(int vCurrentStatus)
        {
            modeFlags = vCurrentStatus;
            isCommandMode = (modeFlags & 1) == 1;
            header.IsSecure = (modeFlags & (1 << 1)) == (1 << 1);
        }
        public int GetBufferSize() => header.BufferSize;
        public void SetBufferSize(int vStatus) => header.BufferSize = vStatus;
        public bool IsPending3()
        {
            bool isom;
            isom = isPending;
            return isom;
        }
        public void SetPending(bool vOptAutoColXId)
        {
            isPending = vOptAutoColXId;
        }
        public bool IsLastPacket()
        {
            bool isom;
            isom = header.CanRead;
            return isom;
        }
        public void SetLastPacket(bool vOptDebugPrint) => header.CanRead = vOptDebugPrint;

        /// <summary>
        /// Reads the base class's UseProxy, which is separate from header.UseProxy.
        /// </summary>
        public bool IsBaseActive() => base.UseProxy;

        public void SetBaseActive(bool vbVal) => base.UseProxy = vbVal;
        public bool IsResultAvailable()
        {
            bool isom;
            isom = header.CanWrite;
            return isom;
        }
        public void SetResultAvailable(bool vOptReplaceBR)
        {
            header.CanWrite = vOptReplaceBR;
        }
        /// <summary>
        /// Reports the inherited PreserveTimestamps flag. The isClosed field is read through
        /// IsReady and ReadQueryText instead.
        /// </summary>
        public bool IsClosed()
        {
            bool isom;
            isom = this.PreserveTimestamps;
            return isom;
        }
        public void SetClosed(bool vUseExternalHardwareId)
        {
            this.PreserveTimestamps = vUseExternalHardwareId;
        }
        public bool IsCompressed3()
        {
            bool isom;
            isom = header.KeepAlive;
            return isom;
        }
        public void SetCompressed(bool vShowMalformedViolations)
        {
            header.KeepAlive = vShowMalformedViolations;
        }
        /// <summary>
        /// When this flag is true, ReadQueryText returns a fixed string before looking at any bound
        /// value.
        /// </summary>
        public bool IsReady() => this.isClosed;
        public void SetReady4(bool vOptReturnEmptyFields) => this.isClosed = vOptReturnEmptyFields;
        public bool IsEndOfData() => header.IsDisposed;
        /// <summary>
        /// When header.IsAsync is false, the marker comes from header.Source, which ResetHeader
        /// sets to null, so Source must be assigned before this call. Otherwise the status comes
        /// from BoundValue, then CurrentBinder; with neither set, error 10233 is thrown.
        /// </summary>
        public int ReadColumnValue()
        {
            if (!header.IsAsync)
                return header.Source.GetMarker();
            if (BoundValue != null)
                return BoundValue.GetStatus();
            if (CurrentBinder != null)
                return CurrentBinder.GetStatus();
            throw new AppException(10233, ReturnValueCommand.DecodeTableEntry(1079389924, 10, 6, 8L));
        }
        /// <summary>
        /// Returns an empty list rather than null when nothing is bound.
        /// </summary>
        public ItemList GetCurrentCursor()
        {
            if (BoundValue == null)
                return new ItemList();
            return BoundValue.ExportSubtree();
        }
        /// <summary>
        /// The closed flag is checked first, then the bound value's separator, then the name set in
        /// the constructor.
        /// </summary>
        public string ReadQueryText()
        {
            if (isClosed)
                return ResponseParser.DecodeStringAlternate(6, 333513044, 'i');
            if (BoundValue != null)
                return (string)BoundValue.GetHeaderSeparator();
            return (string)currentName;
        }
        /// <summary>
        /// A fixed string is returned when there is no bound value or no nested node, so the last
        /// line runs only with a non-null nested node.
        /// </summary>
        public string ReadServerText()
        {
            if ((BoundValue == null) || (BoundValue.GetOsMajorVersion() == null))
                return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0017');
            return BoundValue.GetOsMajorVersion().GetHeaderSeparator();
        }
        /// <summary>
        /// Returns 0 when nothing is bound, otherwise the bound node's size.
        /// </summary>
        public int GetResultCode()
        {
            if (BoundValue == null)
                return 0;
            return BoundValue.GetSize();
        }
        /// <summary>
        /// Returns false for null, for the first fixed name, or for the second name, which
        /// IsReservedName selects. A remaining name is valid only when a binder exists and
        /// BindValue returns a non-null result.
        /// </summary>
        public bool IsValidQuery(string vColName)
        {
            bool isom = IsReservedName(vColName);
            if ((vColName == null) ||
                SmpSessionTable.KeysEqual<string, string>(vColName, ResponseParser.DecodeStringAlternate(7, 333513045, '\u001F'), 'Ȥ', 'Ɋ'))
                return false;
            if (SmpSessionTable.KeysEqual<string, string>(vColName, isom ? nsoftware.IPWorks.ECertMgr.Ⴍ(14, 3, 675265717) : TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaVectorEnumeration), 5, 1094158635), '¿', 'Ñ'))
                return false;
            if (CurrentBinder == null)
                return false;
            return BindValue(vColName, isom) != null;
        }
        public string GetHeaderText() => (string)header.Endpoint;
        /// <summary>
        /// Names that are null or fixed return without action. Any other name must be written by
        /// WriteStringValue, or error 10233 is thrown. Unlike CheckQuery, this method does not test
        /// CurrentBinder before writing.
        /// </summary>
        public void ValidateQuery(string vColName)
        {
            bool isom = IsReservedName(vColName);
            if ((vColName == null) || SmpSessionTable.KeysEqual<string, string>(vColName, ResponseParser.DecodeStringAlternate(2, 333513040, 'j'), 'â', '\u008C'))
                return;
            else if (SmpSessionTable.KeysEqual<string, string>(vColName, isom ? nsoftware.IPWorks.ECertMgr.Ⴍ(8, 7, 675265713) : TDS_Token.DecodeCachedString(typeof(ExistsSubQuery), 7, 1094158633), 'Ζ', 'ϸ'))
                return;
            else
            {
                if (!WriteStringValue(vColName, isom))
                    throw new AppException(10233, ReturnValueCommand.DecodeTableEntry(1079389925, 22, 7, 8L));
            }
        }
        /// <summary>
        /// Applies the same filters as ValidateQuery but returns false instead of throwing,
        /// including when no binder is set.
        /// </summary>
        public bool CheckQuery(string vColName)
        {
            bool isom = IsReservedName(vColName);
            if ((vColName == null) || SmpSessionTable.KeysEqual<string, string>(vColName, ResponseParser.DecodeStringAlternate(3, 333513041, 'd'), '̓', 'ͽ'))
                return false;
            else if (SmpSessionTable.KeysEqual<string, string>(vColName, isom ? nsoftware.IPWorks.ECertMgr.Ⴍ(0, 3, 675265717) : TDS_Token.DecodeCachedString(typeof(ConnectionSession), 2, 1094158636), '̛', '͵'))
                return false;
            else
            {
                if (CurrentBinder == null)
                    return false;
                return WriteStringValue(vColName, isom);
            }
        }
    }
}
