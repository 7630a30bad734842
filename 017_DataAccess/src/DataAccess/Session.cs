/*
 * Wraps a pair of SessionHandler5 objects, primary and context, and routes reads, writes, hashing,
 * binding and signing calls to whichever of them exists. A session is usually filled by handing
 * text or bytes to a fresh DataExporter and then looking up a Session by key in that exporter; the
 * found session's two handler references are copied in. Most read methods return empty or zero
 * while neither handler is set, whereas the write and crypto methods call RefreshHandlers first
 * and throw an AppException when the handler they need is missing. GetContext creates a context on
 * demand from an existing primary, so calls that go through it can add a context as a side effect.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// Holds at most two handlers: primary, reached through GetDispatcher, and context.
	/// ResolveHandler(true) prefers primary, while ResolveHandler(false) prefers context.
	/// </summary>
	internal sealed class Session : RecordBase
{
    #region ==== FIELDS ====

        private SessionHandler5 primary;
        private SessionHandler5 context;
        private DataExporter exporter;
        private OpenpgpEngine reader;
        private OpenpgpComponentBase listener;
        /// <summary>
        /// Receives each lookup key through AppendText. It is never cleared in this class, and
        /// GetOsMajorVersion returns its text.
        /// </summary>
        private ByteBuffer6 keyBuffer;
        /// <summary>
        /// Reused by BuildDescription, which clears it at the start of every call.
        /// </summary>
        private ByteBuffer6 descriptionBuffer;
        /// <summary>
        /// The text of state.Context is what GetHeaderSeparator returns and what FillRecordValue
        /// hands to the dispatcher as its name.
        /// </summary>
        private PageHandle.StateHolder state;

        #endregion
    #region === CONSTRUCTORS ===

    /// <summary>
    /// Runs once for the type, before any instance is created, so the resolver is registered before
    /// any constructor can call Configure.
    /// </summary>
    static Session()
    {
    QueryNormalizer2.RegisterResourceResolver();
    }
    /// <summary>
    /// Leaves both handlers null, so HasNoPending is true and the guarded read methods return empty
    /// or zero results until a handler is set.
    /// </summary>
    public Session()
    {
    state = new PageHandle.StateHolder();
    state.Context = new ByteBuffer6();
    keyBuffer = new ByteBuffer6();
    descriptionBuffer = new ByteBuffer6();
    // Clearing the reader here also means a later ResetDispatcher gives the new exporter no output
    // until SetReader is called.
    context = null;
    primary = null;
    exporter = null;
    reader = null;
    listener = null;
    }
    /// <summary>
    /// Chains to the (string, string) constructor, passing a fixed second argument.
    /// </summary>
    public Session(string value) : this(value, ResponseParser.DecodeStringFromTable(8, 851956672, '¥')) {}
    public Session(byte[] value) : this(value, ResponseParser.DecodeStringFromTable(4, 851956684, '3')) {}
    /// <summary>
    /// The text is passed to Configure as its first argument and psPwd as its fourth, so psPwd is
    /// the key used for the record lookup.
    /// </summary>
    public Session(string value, string psPwd)
    {
    state = new PageHandle.StateHolder();
    state.Context = new ByteBuffer6();
    keyBuffer = new ByteBuffer6();
    descriptionBuffer = new ByteBuffer6();
    Configure(value, DaemonDataSourceFactory.ResolveName('Q', 0, 1485159914, typeof(MelmeTro.core.FunctionResolver)), DaemonDataSourceFactory.ResolveName('ß', 5, 1485159901, typeof(PagingDefaults)), psPwd);
    }
    /// <summary>
    /// Configure uses its fourth argument as the key, so port is both appended to keyBuffer and
    /// used to find the record.
    /// </summary>
    public Session(string host, string user, string pPassword, string port)
    {
    state = new PageHandle.StateHolder();
    state.Context = new ByteBuffer6();
    keyBuffer = new ByteBuffer6();
    descriptionBuffer = new ByteBuffer6();
    Configure(host, user, pPassword, port);
    }
    public Session(byte[] value, string psPwd)
    {
    state = new PageHandle.StateHolder();
    state.Context = new ByteBuffer6();
    keyBuffer = new ByteBuffer6();
    descriptionBuffer = new ByteBuffer6();
    // The whole array is written, because piLen is value.Length. A null array fails here, before
    // ConfigureFromBytes runs.
    ConfigureFromBytes(value, value.Length, psPwd);
    }

        #endregion
    #region === METHODS ===

    /// <summary>
    /// Steps run in a fixed order: record the key, replace the exporter, write the three texts,
    /// look up the key, then copy the found session's handlers. Without the earlier
    /// ResetDispatcher, WriteTriple and FindRecord would throw error 508. If no Session is found,
    /// error 114 is thrown and this session's handlers stay as they were.
    /// </summary>
    public void Configure(string psStr, string psPwd, string pbUseBaseCP, string pbUseAsync)
    {
    keyBuffer.AppendText(pbUseAsync);
    ResetDispatcher();
    WriteTriple(psStr, psPwd, pbUseBaseCP);
    var objFound = FindRecord(pbUseAsync);
    if (objFound == null) throw new AppException(114, CryptoHelpers2.LookupTypeName(114));
    CopyFrom(objFound);
    }
    /// <summary>
    /// Follows the same order as Configure, but writes piLen bytes instead of three texts; psPwd is
    /// the lookup key.
    /// </summary>
    public void ConfigureFromBytes(byte[] psBytes, int piLen, string psPwd)
    {
    keyBuffer.AppendText(psPwd);
    ResetDispatcher();
    WriteBuffer(psBytes, piLen);
    var objFound = FindRecord(psPwd);
    if (objFound == null) throw new AppException(114, CryptoHelpers2.LookupTypeName(114));
    CopyFrom(objFound);
    }

    public string GetOsMajorVersion() { return (string)keyBuffer.GetText(); }
    public string ReadStagedText()
    {
    // Each of these string readers writes into a fresh buffer through its paired method and
    // returns that buffer's text, so nothing is kept between calls.
    var objcLink = new ByteBuffer6(); ForwardToContext(objcLink);
    return (string)objcLink.GetText();
    }
    public void ForwardToContext(ByteBuffer6 pobjcLink)
    {
    // Does nothing while no handler exists; otherwise it uses primary if set and falls back to
    // context.
    if (!HasNoPending()) ResolveHandler(true).WriteHeader(pobjcLink);
    }
    public string GetQuoteString()
    {
    var objcLink = new ByteBuffer6(); ExportAllTo(objcLink);
    return (string)objcLink.GetText();
    }
    public void ExportAllTo(ByteBuffer6 pobjcLink)
    {
    if (!HasNoPending()) ResolveHandler(true).WriteRows(pobjcLink);
    }
    public string ReadKeyText()
    {
    var objcLink = new ByteBuffer6(); ApplyToContext(objcLink);
    return (string)objcLink.GetText();
    }
    public void ApplyToContext(ByteBuffer6 pobjcLink)
    {
    if (!HasNoPending()) ResolveHandler(true).WriteColumns(pobjcLink);
    }
    public string ReadCloneText()
    {
    var objcLink = new ByteBuffer6(); AppendTo(objcLink);
    return (string)objcLink.GetText();
    }
    public void AppendTo(ByteBuffer6 pobjcLink)
    {
    // Records are first written into a private buffer so that PadBuffer pads only this output
    // before it is appended to the caller's buffer with an explicit length.
    if (HasNoPending()) return;
    var objBuffer = new ByteBuffer6();
    ResolveHandler(true).WriteRecords(objBuffer);
    CryptoHelpers2.PadBuffer(objBuffer);
    pobjcLink.AppendText(objBuffer.GetText(), objBuffer.GetLength());
    }
    /// <summary>
    /// Returns whatever text has been appended to state.Context through SetHolderValue or Create.
    /// </summary>
    public string GetHeaderSeparator()
    {
    var psValue = state.Context.GetText();
    return psValue;
    }
    public void SetHolderValue(string value)
    {
    state.Context.AppendText(value);
    }
    public string GetCrLf()
    {
    var objcLink = new ByteBuffer6(); FillBuffer(objcLink);
    return (string)objcLink.GetText();
    }
    public void FillBuffer(ByteBuffer6 pobjcLink)
    {
    if (!HasNoPending()) ResolveHandler(true).FlushOutput(pobjcLink);
    }
    public string ReadTokenText()
    {
    if (!HasNoPending()) return ResolveHandler(true).ReadText();
    // With no handler, a fixed string is returned instead of null.
    return ResponseParser.DecodeStringAlternate(8, 333513050, '\u001D');
    }
    public int ReadCount()
    {
    if (HasNoPending()) return 0;
    return ResolveHandler(true).GetQuoteString();
    }
    public int ReadLength()
    {
    if (HasNoPending()) return 0;
    return ResolveHandler(true).ReadBitCount();
    }
    public bool HasDispatch() {
    return (primary != null);
    }
    public bool HasActiveContext() {
    return ((bool)(context != null));
    }
    public bool HasPendingValue()
    {
    bool blnReturn;
    if ((context != null)) {
        // Returns false when there is no context, even if primary holds data.
        blnReturn = context.HasPendingData(); } else blnReturn = false;    return blnReturn; }
    public string ReadRecordText()
    {
    var objcLink = new ByteBuffer6(); ExportRecord(objcLink);
    return objcLink.GetText() as string;
    }
    /// <summary>
    /// Writes nothing when no handler exists; otherwise it formats the integer that ReadFlagValue
    /// returns.
    /// </summary>
    public void ExportRecord(ByteBuffer6 pobjcLink) { if (!HasNoPending()) CryptoHelpers2.WriteFlags(ReadFlagValue(), pobjcLink); }
    public int ReadFlagValue()
    {
    if (HasNoPending()) return 0;
    return ResolveHandler(true).GetOsMajorVersion();
    }
    public int ReadFirstCount()
    {int returnValue = 0;

        SessionHandler5 objEffective;

        if (HasNoPending()) return returnValue;

        // Passing false makes context win over primary here, unlike most readers above.
        objEffective = ResolveHandler(false);
        returnValue = objEffective.FirstCount();

        return returnValue;
    }
    public string ReadLabelText()
    {
    var objcLink = new ByteBuffer6(); PullFrom(objcLink);
    return (string)objcLink.GetText();
    }
    public void PullFrom(ByteBuffer6 pobjcLink) {
    if (!HasNoPending()) ResolveHandler(true).WriteFooter(pobjcLink);
    }
    /// <summary>
    /// An assigned reader takes precedence: the key is only opened there and the handlers are left
    /// alone. Without a reader or an exporter the call does nothing. Otherwise the current exporter
    /// is searched without being reset, and error 114 is thrown when no Session matches.
    /// </summary>
    public void StoreEntry(string psIntegratedCP) {
        Session objEffective;
        if (reader != null) { reader.Open(psIntegratedCP); return; }
        if (exporter == null) return;
        keyBuffer.AppendText(psIntegratedCP);
        objEffective = FindRecord(psIntegratedCP);
        if (objEffective == null) throw new AppException(114, CryptoHelpers2.LookupTypeName(114));
        CopyFrom(objEffective);
    }
    public string ReadIdentifierText()
    {
    var objcLink = new ByteBuffer6(); ExportIdentifier(objcLink);
    return (string)objcLink.GetText();
    }
    public void ExportIdentifier(ByteBuffer6 pobjcLink)
    {
    // Proceeds if either handler exists. GetContext then creates a context from primary when
    // context is still null, so this reader can add a context.
    if (!HasActiveContext() && !HasDispatch()) return;
    var objBuffer = new ByteBuffer6();
    SessionHandler5.CopyRows(GetContext(), objBuffer);
    PagedStreamBuffer.CopyStream(pobjcLink, objBuffer.GetBytes(), objBuffer.GetLength(), 1);
    }
    public string ReadTextResult()
    {
    var objcLink = new ByteBuffer6(); WriteTextResult(objcLink);
    return (string)objcLink.GetText();
    }
    public void WriteTextResult(ByteBuffer6 pobjcLink)
    {
    if (!HasDispatch()) return;
    var objBuffer = new ByteBuffer6();
    SessionHandler5.CopyRows(GetDispatcher(), objBuffer);
    // Uses copy mode 2 and only the primary handler, while ExportIdentifier uses mode 1 and the
    // context.
    PagedStreamBuffer.CopyStream(pobjcLink, objBuffer.GetBytes(), objBuffer.GetLength(), 2);
    }
    public byte[] ReadBytes() {
    var objcLink = new ByteBuffer6(); WriteBytesResult(objcLink);
    return (byte[])objcLink.GetBytes();
    }
    public void WriteBytesResult(ByteBuffer6 pobjcLink)
    {
    // Each existing handler is added to the list, context first and then primary. The caller's
    // buffer is written only when at least one handler was added.
    var objpsConn = new ItemList();
    if (HasActiveContext()) MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(objpsConn, GetContext(), 781, 828);
    if (HasDispatch()) MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(objpsConn, GetDispatcher(), 157, 172);
    if (objpsConn.CountItems() > 0) SessionHandler5.CopyItems(objpsConn, pobjcLink);
    }
    public void WriteBytes(byte[] psConnBytes)
    {
    WriteRange(psConnBytes, 0, psConnBytes.Length);
    }
    public void WriteRange(byte[] psConnBytes, int piFrom, int piReadLen) {
    // Returns without changes for a null array or a non-positive length. Otherwise it replaces the
    // exporter, writes only the selected slice, and looks up a fixed key.
    if (!(psConnBytes != null) || piReadLen <= 0) return;
    keyBuffer.AppendText(ResponseParser.DecodeStringFromTable(4, 851956684, '?'));
    ResetDispatcher();
    WriteBuffer(StringDecoder.SliceBytes(psConnBytes, piFrom, piReadLen), piReadLen);
    var objFound = FindRecord(ResponseParser.DecodeStringFromTable(5, 851956685, 'á'));
    if (objFound == null) throw new AppException(114, CryptoHelpers2.LookupTypeName(114));
    CopyFrom(objFound);
    }
    public void ForwardRecordTo(ByteBuffer6 pobjcLink) {
    // These three forwarders have no HasNoPending guard, so with both handlers null ResolveHandler
    // throws error 508 instead of returning quietly.
    SessionHandler5 objDummy = ResolveHandler(true);
    objDummy.ClearRowsTo(pobjcLink);
    }
    public void ForwardToDispatcher(ByteBuffer6 pobjcLink) {
    SessionHandler5 objDummy = ResolveHandler(true);
    objDummy.ClearValues(pobjcLink);
    }
    public void ForwardToPrimary(ByteBuffer6 pobjcLink) {
    SessionHandler5 objDummy = ResolveHandler(true);
    objDummy.ApplyColumns(pobjcLink);
    }
    public bool HasSelectableValue()
    {
    // Prefers context, and throws error 508 when neither handler exists.
    var objEffective = ResolveHandler(false);
    return (objEffective.GetHeaderSeparator());
    }
    public string ReadValueText() { var objcLink = new ByteBuffer6(); ExportValue(objcLink);
    return objcLink.GetText() as string;}
    public void ExportValue(ByteBuffer6 pobjcLink)
    {
    if (!HasNoPending()) ResolveHandler(false).WriteSchema(pobjcLink);
    }
    public int ReadSizeValue()
    {
    if (HasNoPending()) return 0;
    var objEffective = ResolveHandler(false);
    return objEffective.ReadItemCount();                }
    public string ReadSizeText()
    {
    var objcLink = new ByteBuffer6(); ExportSize(objcLink);
    return (string)objcLink.GetText();
    }
    public void ExportSize(ByteBuffer6 pobjcLink)
    {
    if (!HasNoPending()) ResolveHandler(false).WriteItems(pobjcLink);
    }
    /// <summary>
    /// True only when both handlers are null; every guarded reader returns early in that case.
    /// </summary>
    public bool HasNoPending() {
    return (primary == null && context == null);
    }
    public void WriteByte(byte pbMask, ChannelState pobjcStyle, int piLen) {
    // RefreshCache runs on the existing handlers before the check, so it happens even when the
    // call then fails for lack of a primary.
    RefreshHandlers();
    if (!HasDispatch()) throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312892, 4, 2, 1L));
    GetDispatcher().Emit(pbMask, pobjcStyle, ResolveKeyName(piLen), piLen);
    }
    public void ComputeHash(HashAlgorithm pobjHash, byte pbMask
        , HandshakeSession2 pobjcSHM, int piLen) {
    RefreshHandlers();
    // A null hash algorithm returns silently, before the primary check, so it never raises error
    // 114.
    if (pobjHash == null) return;
    if (!HasDispatch()) throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312890, 26, 4, 12L));
    var objBuffer = new ByteBuffer6();
    FillRecordValue(objBuffer);
    // The record name written by FillRecordValue is passed as text, together with the key name
    // chosen by ResolveKeyName from piLen.
    GetDispatcher().ComputeChecksum(pobjHash, pbMask, objBuffer.GetText(), pobjcSHM, ResolveKeyName(piLen), piLen);
    }

    public bool VerifyHash(HandshakeSession2 pobjcBytes, string psRef, HashAlgorithm pobjHash) {
    RefreshHandlers();
    // Null input gives false rather than an exception. A missing handler is an error, and the
    // check lets through a session that only has a primary, since GetContext then builds the
    // context.
    if (pobjcBytes == null || pobjHash == null) return false;
    if (!HasActiveContext() && !HasDispatch()) throw new AppException(114, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 4, 675240375));
    return GetContext().TryCompute(pobjcBytes, psRef, pobjHash);
    }

    internal Session FindContext(string psKey)
    {
    // Returns null when no exporter exists, instead of letting FindRecord throw error 508.
    if (exporter == null) return null;
    else return (FindRecord(psKey));
    }
    internal void CopyRecordTo(SecureChannel2 pobjbHash)
    {
    RefreshHandlers();
    if (pobjbHash == null) return;
    // FillRecordValue dereferences the primary, so this check must come before it.
    if (!(HasDispatch()))      throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312888, 20, 6, 4L));
    var objBuffer = new ByteBuffer6();
    FillRecordValue(objBuffer);
    GetDispatcher().ReadTagged(pobjbHash, objBuffer.GetText());
    }
    internal void WriteRecordField(SecureChannel2 pobjbHash, int piRead)
    {
    RefreshHandlers();
    if (pobjbHash == null) return;
    if (!HasActiveContext() && !HasDispatch()) throw new AppException(114, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 3, 675240368));
    GetContext().ReadChecked(pobjbHash, ResolveKeyName(piRead), piRead);
    }
    internal void SendRecord(string psTable, Session pobjcFromConn, byte pbMask, int piLen)
    {
    RefreshHandlers();
    // Only the source session needs a primary. This session may have either handler, or neither,
    // in which case nothing is written.
    if (!(pobjcFromConn.HasDispatch()))
        throw new AppException(114, nsoftware.IPWorks.ECertMgr.Ⴍ(piLen, 7, 675240394));
    var objEffective = new ByteBuffer6();
    pobjcFromConn.FillRecordValue(objEffective);
    var objstrType = ResolveKeyName(piLen);
    // Writes into the context first and then into primary. When only a primary exists, a new empty
    // context is created afterwards and handed to the primary's CopyFrom.
    if (HasActiveContext())
        GetContext().Serialize(pobjcFromConn.GetDispatcher(), objEffective.GetText(), pbMask, psTable, objstrType, piLen);
    if (HasDispatch())
    {
        GetDispatcher().Serialize(pobjcFromConn.GetDispatcher(), objEffective.GetText(), pbMask, psTable, objstrType, piLen);
        if (!HasActiveContext())
        {
            SetContext(new SessionHandler5());
            GetDispatcher().CopyFrom(GetContext());
        }
    }
    }
    internal void LoadRecordSet()
    {
    RefreshHandlers();
    // Every row is handed to the reader, so a reader must be set through SetReader first;
    // otherwise error 508 is thrown.
    if (reader == null) throw new AppException(508, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 3, 675239941));
    var objX = new ByteBuffer6();
    var objV = new ByteBuffer6();
    var objI = new ByteBuffer6();
    // The rows come from primary if set, otherwise from context. The cast yields null when GetRows
    // does not return an ItemList.
    var objXchg = ResolveHandler(true).GetRows() as ItemList;
    for (int idxX = 0; idxX < objXchg.CountItems(); idxX++)
    {
    var objParam = (CursorSession)objXchg.GetValueAt(idxX);
    long lngStamp = objParam.GetHeaderSeparator();
    // The three buffers are reused across rows and cleared each time, so no text from a previous
    // row reaches Encrypt.
    objX.Clear();
    objV.Clear();
    objI.Clear();
    CryptoHelpers2.WriteFlags(objParam.GetOsMajorVersion(), objI);
    // The same timestamp drives both the formatted timestamp and the timeout text.
    CryptoHelpers2.WriteTimestampValue(lngStamp, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 8, 675232941), objX);
    CryptoHelpers2.WriteTimeoutValue(objParam.GetKind(), lngStamp, objV);
    reader.Encrypt(objParam.GetQuoteString(), objParam.ReadName(), CryptoHelpers2.LookupCharName(objParam.GetIndex()), objParam.GetStatus(), objParam.GetOsMajorVersion(), objI.GetText(), objX.GetText(), objV.GetText(), objParam.CheckRows());
    }
    }
    /// <summary>
    /// Works in two passes over the handler that ResolveHandler(false) picks, context first. One
    /// pass covers records and one covers column cursors. Each referenced session is looked up in
    /// the reader and then in the exporter, and the result is stored as a state code. Code 1 means
    /// ProcessNode succeeded, 2 means it returned false, and 3 means no session was found. Records
    /// that already have state 2 or 4 are not processed again. A reader is required.
    /// </summary>
    internal void LoadJoinedRecords()
    {
    RefreshHandlers();
    if (reader == null) throw new AppException(508, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675239936));
    var objTemp1 = new ByteBuffer6(); var objTemp2 = new ByteBuffer6();
    var objTemp3 = new ByteBuffer6();
    var objParams = ResolveHandler(false);
    var objAggr = objParams.GetRecords() as ItemList;
    for (int idx = 0; idx < objAggr.CountItems(); idx++)
    {
    objTemp2.Clear();
    objTemp3.Clear();
    var objRec = (ReaderSession)objAggr.GetValueAt(idx);
    // Lookup order: the reader's LoadKey first, then the exporter when one exists. A result that
    // is not a Session counts as not found.
    var objRow = reader.LoadKey(objRec.ReadString()) as Session;
    if (objRow == null && exporter != null) objRow = FindRecord(objRec.ReadString());
    if (objRow == null)
    {
        objTemp3.AppendText(objRec.ReadString());
        // For a missing session, objTemp3 holds the unresolved name and objTemp2 stays empty.
        objRec.SetState(3);
    }
    else
    {
        objRow.PullFrom(objTemp2);
        objRow.ApplyToContext(objTemp3);
        if (objRec.GetState() != 2 && objRec.GetState() != 4)
        {
            // Matches this session's context against the found session's context. GetContext may
            // create either context from its primary.
            if (!GetContext().ProcessNode(objRow.GetContext(), objRec.GetCrLf(), objRec.GetCommandBuffer()))
                objRec.SetState(2);
            else
                objRec.SetState(1);
        }
    }
    objTemp1.Clear();
    CryptoHelpers2.WriteTimestampValue(objRec.GetOsMajorVersion(), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 0, 675232933), objTemp1);
    // objTemp2 is not cleared here, so whatever the matched session wrote into it stays in front
    // of this session's footer.
    PullFrom(objTemp2);
    reader.Sign(objTemp2.GetText(), objTemp3.GetText(), objTemp2.GetText(), CryptoHelpers2.LookupCharName(objRec.ReadNextSize()), CryptoHelpers2.GetCodeName(objRec.GetHeaderSeparator()), objTemp1.GetText(), objRec.GetQuoteString(), objRec.GetState());
    }
    var objCols = objParams.GetColumns() as ItemList;
    for (int idx = 0; idx < objCols.CountItems(); idx++)
    {
    var objCursor = (QueryCursor)objCols.GetValueAt(idx);
    string strName = objCursor.GetCrLf() as string;
    // A cursor at its end gets one extra Sign call that carries this session's records and footer,
    // with fixed values 19 and 2.
    if (objCursor.AtEnd())
    {
        objTemp3.Clear();
        AppendTo(objTemp3);
        objTemp2.Clear();
        PullFrom(objTemp2);
        objTemp1.Clear();
        CryptoHelpers2.WriteTimestampValue(objCursor.GetQuoteString(), nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675232929), objTemp1);
        reader.Sign(strName, objTemp3.GetText(), objTemp2.GetText(), CryptoHelpers2.LookupCharName(objCursor.ReadIndex()), CryptoHelpers2.GetCodeName(objCursor.ReadSize()), objTemp1.GetText(), 19, 2);
    }
    for (int idxN = 0; idxN < objCursor.ReadTotal(); idxN++)
    {
        // Only entries with value 0 are resolved. Entries that already have a code keep it, but
        // every entry is still signed below.
        if (objCursor.GetValue(idxN) == 0)
        {
            var objRow = reader.LoadKey(objCursor.GetText(idxN)) as Session;
            if (objRow == null && exporter != null) objRow = FindRecord(objCursor.GetText(idxN));
            if (objRow == null)
                objCursor.SetValue(idxN, 3);
            else
            {
                if (!GetContext().ProcessNode(objRow.GetContext(), objCursor.GetRow(idxN), objCursor.GetHeaderSeparator()))
                    objCursor.SetValue(idxN, 2);
                else
                    objCursor.SetValue(idxN, 1);
                objTemp2.Clear();
                objRow.PullFrom(objTemp2);
                // The found session's footer text is stored back into the cursor as that entry's
                // name.
                objCursor.SetName(idxN, objTemp2.GetText());
            }
        }
        objTemp1.Clear();
        CryptoHelpers2.WriteTimestampValue(objCursor.GetLong(idxN), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 3, 675232934), objTemp1);
        reader.Sign(strName, objCursor.GetText(idxN), objCursor.GetName(idxN), CryptoHelpers2.LookupCharName(objCursor.GetLength(idxN)), CryptoHelpers2.GetCodeName(objCursor.GetFlags(idxN)), objTemp1.GetText(), objCursor.GetInt(idxN), objCursor.GetValue(idxN));
    }
    }
    }
    internal void WriteIndexedRecord(int piProviderType)
    {
    var objDummy = new ByteBuffer6();
    RefreshHandlers();
    // The notification text is built from two fixed strings around the provider type. It goes to
    // the reader before the primary check, so the reader may be notified even when the call then
    // throws.
    objDummy.AppendText(MelmeTro.Formatters.toitalic.Ⴃ(991509887, 'I', 1)); objDummy.AppendInt(piProviderType); objDummy.AppendText(ResponseParser.DecodeStringFromTable(1, 851904938, '®'));
    NotifyReader(objDummy.GetText());
    if (!HasDispatch()) throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312889, 1, 7, 7L));
    var objBuffer = new ByteBuffer6();
    FillRecordValue(objBuffer);
    GetDispatcher().BindCount(GetDispatcher(), objBuffer.GetText(), piProviderType);
    // If a context already exists, it is replaced with a new empty one. Otherwise GetContext
    // creates one from primary and it is bound with the same values.
    if (HasActiveContext())
    {
        SetContext(new SessionHandler5());
        GetDispatcher().CopyFrom(GetContext());
    }
    else
        GetContext().BindCount(GetDispatcher(), objBuffer.GetText(), piProviderType);
    NotifyReader(ResponseParser.DecodeStringFromTable(7, 851904932, '\n'));
    }
    internal void WriteNamedRecord(string pstrFilename, byte pbMask)
    {
    RefreshHandlers();
    if (!HasDispatch()) throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312893, 22, 3, 11L));
    // Checks run in order: a missing primary gives error 114 before a malformed name gives error
    // 121.
    if (!CryptoHelpers2.IsWellFormedName(pstrFilename)) throw new AppException(121, CryptoHelpers2.LookupTypeName(121));
    var objBuffer = new ByteBuffer6();
    FillRecordValue(objBuffer);
    GetDispatcher().Bind(GetDispatcher(), objBuffer.GetText(), pbMask, pstrFilename);
    // An existing context is bound as well. Otherwise a new empty context is created and handed to
    // the primary's CopyFrom, without being bound.
    if (HasActiveContext())
        GetContext().Bind(GetDispatcher(), objBuffer.GetText(), pbMask, pstrFilename);
    else
    {
        SetContext(new SessionHandler5());
        GetDispatcher().CopyFrom(GetContext());
    }
    }
    internal void SendChildRecord(Session pobjSelf, bool pbIgnore, byte pbMask, int piLen)
    {
    var objTmp2 = new ByteBuffer6();
    RefreshHandlers(); pobjSelf.RefreshHandlers();
    // The other session's column text becomes the entry name used in the check and in both writes.
    pobjSelf.ApplyToContext(objTmp2);
    if (!HasDispatch()) throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312895, 14, 1, 5L));
    // Throws error 114 when the primary's IsValidName returns true for that name, so nothing is
    // written in that case.
    if (GetDispatcher().IsValidName(objTmp2.GetText())) throw new AppException(114, MelmeTro.Formatters.toitalic.Ⴃ(991509658, '¥', 4));
    var objTmp1 = new ByteBuffer6();
    var objstrType = ResolveKeyName(piLen);
    FillRecordValue(objTmp1);
    GetDispatcher().WriteEntry(GetDispatcher(), objTmp1.GetText(), pbMask, objTmp2.GetText(), pbIgnore, (string)objstrType, piLen);
    if (HasActiveContext())
        GetContext().WriteEntry(GetDispatcher(), objTmp1.GetText(), pbMask, objTmp2.GetText(), pbIgnore, (string)objstrType, piLen);
    else
    {
        SetContext(new SessionHandler5());
        GetDispatcher().CopyFrom(GetContext());
    }
    }
    internal void CopyChildRecord(Session pobjSelf)
    {
    // The source must have a context that reports pending data. This session's handlers are used
    // directly, with no on-demand creation, so a missing one is skipped.
    if (!(pobjSelf.HasPendingValue() && pobjSelf.HasActiveContext()))
        throw new AppException(508, MelmeTro.core.ConnectionOption.DecodeString(5, 1116070237, 4));
    if (HasActiveContext())
        context.LoadRecords(pobjSelf.GetContext());
    if (HasDispatch())
        primary.LoadRecords(pobjSelf.GetContext());
    }
    /// <summary>
    /// Follows the same pattern as SendRecord: the source supplies the record name and primary, and
    /// this session writes into whichever handlers it has.
    /// </summary>
    internal void SendKeyedRecord(Session pobjSource, string psName, byte pbMask, int piIndex, string psValue, int piLen)
    {
    RefreshHandlers(); pobjSource.RefreshHandlers();
    if (!pobjSource.HasDispatch()) throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312886, 19, 8, 15L));
    var objBuffer = new ByteBuffer6();
    pobjSource.FillRecordValue(objBuffer);
    var objstrType = ResolveKeyName(piLen);
    if (HasActiveContext())
        GetContext().WriteRecord(pobjSource.GetDispatcher(), objBuffer.GetText(), psName, pbMask, piIndex, psValue, objstrType, piLen);
    if (HasDispatch())
    {
        GetDispatcher().WriteRecord(pobjSource.GetDispatcher(), objBuffer.GetText(), psName, pbMask, piIndex, psValue, objstrType, piLen);
        if (!HasActiveContext())
        {
            SetContext(new SessionHandler5());
            GetDispatcher().CopyFrom(GetContext());
        }
    }
    }
    internal void StoreKeyedValue(string psKey, ByteBuffer6 pobjcLink)
    {
    // The key must exist in primary or context. GetContext then parses it, creating a context from
    // primary if needed.
    if (!HasEntry(psKey)) throw new AppException(508, ResponseParser.DecodeStringAlternate(2, 333563457, '\u0014'));
    GetContext().ParseRow(psKey, pobjcLink);
    }
    internal void WriteStringValue(string psText)
    {
    RefreshHandlers();
    // The reader, if any, is notified before and after the pair is stored. If the primary check
    // fails, only the first notification is sent.
    NotifyReader(StringResolver.DecodeString(0L, null, 994109079, 2));
    if (!HasDispatch()) throw new AppException(114, ReturnValueCommand.DecodeTableEntry(1079312889, 4, 7, 7L));
    var objBuffer = new ByteBuffer6();
    FillRecordValue(objBuffer);
    GetDispatcher().SetPair(objBuffer.GetText(), psText);
    NotifyReader(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 3, 675239983));
    }
    /// <summary>
    /// Callers must ensure a primary exists, because GetDispatcher is dereferenced without a check.
    /// With a listener set, the text passed to Process is the whole buffer after the separator is
    /// appended, and the buffer then also gets the listener's result. Without a listener, the
    /// separator itself becomes the primary's name.
    /// </summary>
    internal void FillRecordValue(ByteBuffer6 pobjcLink)
    {
    RefreshHandlers();
    if (!(listener == null)) {
        pobjcLink.AppendText(this.GetHeaderSeparator());
        string[] arg1 = new string[1];
        arg1[0] = pobjcLink.GetText();
        var objArg1 = (string[])arg1;
        var objTmp2 = new ByteBuffer6();
        var objTmp3 = new ByteBuffer6();
        PullFrom(objTmp2); AppendTo(objTmp3);
        listener.Process((objTmp2).GetText(), (objTmp3).GetText(), objArg1);
        // Process receives a one-element array and may replace its only item. The primary's name
        // is taken from that item.
        GetDispatcher().SetName(objArg1[0]);
        pobjcLink.AppendText(objArg1[0]);
        } else {
        GetDispatcher().SetName(this.GetHeaderSeparator());
        pobjcLink.AppendText(this.GetHeaderSeparator());
        }
    }
    internal bool TryStoreValue(string psText)
    {
    RefreshHandlers();
    // Returns false instead of throwing, both when there is no primary and when SetName raises any
    // exception.
    if (GetDispatcher() == null) return false;
    try {
        GetDispatcher().SetName(psText);
        } catch (Exception) {
        return false;
        }
    return true;
    }
    /// <summary>
    /// When context is null and a primary exists, a new context is created and passed to the
    /// primary's CopyFrom. With no primary it returns null.
    /// </summary>
    internal SessionHandler5 GetContext()
    {
    if ((context == null) && HasDispatch()) {
        context = new SessionHandler5();
        GetDispatcher().CopyFrom(this.context);
        } return context;
    }
    internal void SetContext(SessionHandler5 pvarParams)
    {
    context = pvarParams;
    }
    internal SessionHandler5 GetDispatcher()
    {
    return primary;
    }
    internal void SetPrimary(SessionHandler5 pobjParams)
    {
    primary = pobjParams;
    }
    internal void SetReader(OpenpgpEngine pobjAggregate)
    {
    reader = pobjAggregate;
    }
    internal void SetListener(OpenpgpComponentBase pobjCcis)
    {
    listener = pobjCcis;
    }
    internal bool HasKeyValue(string psKey)
    {
    // Either handler can satisfy the check, primary first; with both null the result is false.
    if ((primary != null))
    {
    if (primary.ContainsName(psKey)) { return true; }
    }
    if ((context != null))
    {
    if (context.ContainsName(psKey)) { return true; }
    }
    return false;
    }
    internal bool HasEntry(string psKey)
    {
    if ((primary != null))
    {
    if (primary.HasKey(psKey)) { return true; }
    }
    if ((context != null))
    {
    if (context.HasKey(psKey)) { return true; }
    }
    return false;
    }
    /// <summary>
    /// Does nothing unless both handlers exist. A value of 1 collects into the context from
    /// primary, 2 does the reverse, and any other value does nothing.
    /// </summary>
    internal void WriteFlag(int piWhich)
    {
    if (HasActiveContext())
        {
    if (HasDispatch())
        {
    if (piWhich == 1)
    {
        context.CollectItems(primary);
        }
    if (piWhich == 2)
    {
        primary.CollectItems(context);
        }
    }
    }
    }
    /// <summary>
    /// The flag only decides whether primary may win over context. If both are null, error 508 is
    /// thrown.
    /// </summary>
    private SessionHandler5 ResolveHandler(bool pbTest)
    {
    if (pbTest && primary != null) return primary;
    if (context != null) return context;
    if (primary != null) return primary;
    throw new AppException(508, DaemonDataSourceFactory.ResolveName('j', 6, 1485159487, typeof(Community.CsharpSqlite.Sqlite3.Lookaside)));
    }
    private string ResolveKeyName(int piLen)
    {object objReturn = null;
    // A length of 99 selects the text accumulated in keyBuffer. Any other length selects a fixed
    // name.
    if (piLen == 99)
        objReturn = GetOsMajorVersion(); else objReturn = ResponseParser.DecodeStringFromTable(5, 851956685, '~');
    return objReturn as string;
    }
    /// <summary>
    /// Copies the two handler references, so this session and the source then share the same
    /// handler objects.
    /// </summary>
    private void CopyFrom(Session objcSource)
    {
    SetPrimary(objcSource.primary);
    SetContext(objcSource.context);
    }
    private void RefreshHandlers()
        {
        if ((context != null)) {
    context.RefreshCache(); }
        if ((primary != null)) {
    primary.RefreshCache(); }
    }
    private void NotifyReader(string psText)
    {
    if (reader == null) return;
    reader.Close(psText);
    }
    /// <summary>
    /// Every call replaces the exporter, which discards anything written to the previous one. The
    /// new exporter's output is whatever reader is set at that moment.
    /// </summary>
    internal void ResetDispatcher()
        {
        exporter = new DataExporter();
        exporter.SetOutput(reader);
        }
    internal void WriteTriple(string psILK, string pbPeer, string pbIsTemp)
        {
            if (!(exporter != null)) throw new AppException(508, DaemonDataSourceFactory.ResolveName('û', 7, 1485159454, typeof(nsoftware.IPWorks.IPWorksException)));
            // The summary is written before the data, with the same three arguments.
            exporter.ExportSummary(psILK, pbPeer, pbIsTemp);
            exporter.ExportData(psILK, pbPeer, pbIsTemp);
        }
    internal void WriteBuffer(byte[] pobjPS, int piLen)
        {
            if (exporter == null) throw new AppException(508, DaemonDataSourceFactory.ResolveName('\0', 4, 1485159453, typeof(EvdeFen.Sql.TokenKind)));
            exporter.WriteBytes(pobjPS, piLen);
        }
    internal Session FindRecord(string obj_cs_string)
        { object objReturn;
            if (exporter == null) throw new AppException(508, DaemonDataSourceFactory.ResolveName('E', 1, 1485159448, typeof(RecordEncoder)));
            // A row that is not a Session comes back as null, which callers report as error 114.
            objReturn = exporter.FindRow(obj_cs_string);
            return objReturn as Session;
        }
    /// <summary>
    /// The text consists of a fixed header, this session's records, then primary and context
    /// listings chosen by pbEffective and pbConn. Each requested but missing handler gets a fixed
    /// placeholder. Records are only appended when a handler exists.
    /// </summary>
    public string BuildDescription(bool pbWorking, bool pbConn, bool pbEffective)
        {
        object objBuff_string;

        descriptionBuffer.Clear();
        descriptionBuffer.AppendText(DaemonDataSourceFactory.ResolveName('\u009C', 2, 1485159509, typeof(MelmeTro.Formatters.log)));
        AppendTo(descriptionBuffer);
        descriptionBuffer.AppendText(StringResolver.DecodeString(11L, null, 994138629, 8));

        if ((pbEffective)) { if ((primary != null)) {
        descriptionBuffer.AppendText(DaemonDataSourceFactory.ResolveName('\u0085', 7, 1485159501, typeof(EvdeFen.Functions.DAY)));
        var objLink = new ItemList();
        SessionHandler5.CollectRows(primary, false, objLink);
        Envelope2.WriteList(descriptionBuffer, objLink, pbWorking);
        } else descriptionBuffer.AppendText(MelmeTro.core.ConnectionOption.DecodeString(9, 1116070275, 3));  }
        if ((pbConn)) { if ((context != null)) {
        descriptionBuffer.AppendText(StringResolver.DecodeString(8L, null, 994109099, 6));
        var objLink = new ItemList();
        SessionHandler5.CollectRows(context, false, objLink);
        Envelope2.WriteList(descriptionBuffer, objLink, pbWorking);
        } else descriptionBuffer.AppendText(MelmeTro.Formatters.toitalic.Ⴃ(991509728, '/', 8));  }

        objBuff_string = descriptionBuffer.GetText();
        return objBuff_string as string;
        }
    public override string ToString()
    {
    // Builds the full description, including both handlers and the pbWorking detail.
    return BuildDescription(true, true, true);
    }

    #endregion
    #region ===== STATIC =====

    /// <summary>
    /// Builds a session without an exporter: an empty context, a primary built from the given
    /// values, and util as the separator text. FindRecord and the methods that depend on it would
    /// therefore throw error 508 until ResetDispatcher is called.
    /// </summary>
    public static Session Create(string lord, string util, int cells,
        byte nav, byte mil, byte hum, int tran, int rh, int flow,
        bool boost, bool boon)
    {
    object objReturn;
    Session objDummy = new Session();
    objDummy.context = new SessionHandler5();
    objDummy.primary = SessionHandler5.Create(lord, util,
        cells, nav, mil, hum, tran, rh, flow,
        boost, boon);
    objDummy.state.Context.AppendText(util);
    // The new empty context is handed to the primary's CopyFrom, as GetContext does for an
    // on-demand context.
    objDummy.primary.CopyFrom(objDummy.context);
    objReturn = (Session)(objDummy);
    return objReturn as Session;
    }

    #endregion
}
}
