/*
 * Builds and sends multipart web uploads and relays transfer events to a listener. Callers queue
 * form fields with AddEntry and file records with AddRecord, then start a send through
 * GetStopRequested or GetValueLength; both run Submit with mode 1. Submit hands every queued item
 * to the owned MimeSession, which writes the body to a temporary file that is then uploaded. A
 * lock on Payload and uploadState.Index allow only one Submit (mode 1 or 2) at a time. The On*,
 * Fire* and Forward* overrides pass connection, header, cookie and progress callbacks to the
 * IWebuploadEvents listener, if the connection given to the constructor implements it.
 */
using System;
using System.Collections;
using MelmeTro.core;
using MelmeTro.Formatters;
using nsoftware.core;
using TDS.Core;
using EvdeFen.Sql;

namespace DataAccess {
    
	internal sealed class WebUploadEventForwarder : ChunkedStreamWriter {
	    /// <summary>
	    /// Queued file records (TextPart). Submit reads them in index order and adds them to the
	    /// MIME parts before the form fields.
	    /// </summary>
	    private ItemList fileParams;
		  
	    protected internal MimeSession Client;
	    /// <summary>
	    /// Stays null unless the constructor's connection implements IWebuploadEvents; every event
	    /// override checks for null first.
	    /// </summary>
	    private IWebuploadEvents _eventHandler;
	    /// <summary>
	    /// Index holds the mode of the Submit in progress, with 0 meaning idle. Kind holds the
	    /// queued form fields (DataConnection).
	    /// </summary>
	    private ConnectionSetting.Descriptor uploadState;

	    internal sealed class UploadContext {
	        internal SqlTable Table;
	        internal CacheOptions Options;

	        internal UploadContext() {
	        }
	    }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// </summary>
        static WebUploadEventForwarder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
	  
        public WebUploadEventForwarder(Object connection, Object executor) : base(connection, executor) {
	    uploadState = new ConnectionSetting.Descriptor();
	    uploadState.Index = 0;
	    uploadState.Kind = new ItemList();
	    fileParams = new ItemList();

            if (connection is IWebuploadEvents) {
                _eventHandler = (IWebuploadEvents)connection;
            }

            // The session gets the same executor as this object, and its state is set before any
            // part is added.
            Client = new MimeSession(null, executor);
            Client.SetReady2(false);
            Client.SetCurrent(-1);
        }
	  
        /// <summary>
        /// Disposes the owned session before the base class tears down.
        /// </summary>
        public override void OnDisposing(bool fireEvents) {
            if (Client != null) {
                Client.Dispose();
            }
            base.OnDisposing(fireEvents);                  
        }
	  
        /// <summary>
        /// Handles two option keys and passes every other key to the base class. The first key is
        /// answered by the session. The second addresses a form field by index: without a separator
        /// it reads that field's label, and with one it sets the label from the source text.
        /// </summary>
        protected internal override String ReadValue(QueryParser idx) {
            if (idx.ContainsValue(ConnectionOption.DecodeString(10, 1116066706, 7))) {
                return Client.ReadValue(idx);
            } else if (idx.ContainsValue(ResponseParser.DecodeStringAlternate(3, 333561399, 'Ü'))) {
                int index = idx.GetIndex();
                if (idx.HasNoSeparator()) {
                    return GetPart(index).GetLabel();
                }
                GetPart(index).SetLabel(idx.GetSourceText());
                return ResponseParser.DecodeStringAlternate(3, 333513041, '\u007F');
            }
            return base.ReadValue(idx);
        }
	  
        /// <summary>
        /// The field is added with no stream and no byte content, so it carries only the name and
        /// value.
        /// </summary>
        public void AddEntry(String name, String value) {
	    ValueResultSet.AddTo<object, ArrayList>(uploadState.Kind, new DataConnection(name, value, (ByteStream)null, (byte[])null), 930, 915);
        }
	  
        public void AddRecord(String strName, String strFileName) {
			ValueResultSet.AddTo<object, ArrayList>(fileParams, new TextPart(strName, strFileName), 756, 709);
        }
	  
        /// <summary>
        /// Mode 0 only flushes pending work; it takes no lock and does not touch uploadState.
        /// </summary>
        public void PumpWorker() {
	    Dispatch(0);
        }
	  
        /// <summary>
        /// Clears both queues, as Submit mode 2 does.
        /// </summary>
        public override void InitializeState() {
	    Dispatch(2);
        }
	  
        public void GetStopRequested() {
	    Dispatch(1);
        }
	  
        /// <summary>
        /// Sets the target before the send, so Submit mode 1 uses this address.
        /// </summary>
        public void GetValueLength(String href) {
	    this.SetFilter(href);
	    Dispatch(1);
        }
	  
        /// <summary>
        /// AppendRecord runs first, so a bad index throws, and a null slot gets an empty TextPart
        /// rather than coming back as null.
        /// </summary>
        public TextPart GetRecord(int idx) {
	    AppendRecord(idx);
	    return ((TextPart)fileParams.GetItem(idx));
        }

        /*
         * Performs bounds checking for the dynamic params.These params are of the TextPart type
         */
        internal void AppendRecord(int idx) {
	    // Valid indexes are 0 to count minus 1; the list never grows here. For example, with 3
	    // records, index 3 throws code 202.
	    if (idx < 0 || idx >= fileParams.CountItems()) {
                throw new AppException(202, TDS_Token.DecodeCachedString(typeof(SqlCheckCacheStatement), 3, 1094145681));
	    }
	    
	    if (((TextPart)fileParams.GetItem(idx)) == null) {
		  fileParams.SetItem(new TextPart(), idx);
	    }
        }

        public ItemList GetStatusText()
	    {
		    return fileParams;
        }

        /// <summary>
        /// Returns the number of file records, which Submit uses as its loop bound.
        /// </summary>
        public int GetWorkerThread() {
            return fileParams.CountItems();
        }

        /// <summary>
        /// Drops every record from idx on; idx 0 empties the list.
        /// </summary>
        private void TrimRecords(int idx) {
	    // bounds checking
	    if (idx < 0) {
                throw new AppException(202, ReturnValueCommand.DecodeTableEntry(1079326714, 25, 3, 3L));
	    } 
	    
	    fileParams.TrimFrom(idx);
	    
        }
	  
        public DataConnection GetPart(int idx) {
	    AppendPart(idx);
            return (DataConnection) uploadState.Kind.GetItem(idx);
        }

        /// <summary>
        /// Works like AppendRecord, but on the form field list.
        /// </summary>
        internal void AppendPart(int idx) {
	    // bounds checking
	    if (idx < 0 || idx >= uploadState.Kind.CountItems()) {
                throw new AppException(202, toitalic.DecodeString(991504373, '\u0090', 2));
            } 
	    
	    if (uploadState.Kind.GetItem(idx) == null) {
		  uploadState.Kind.SetItem(new DataConnection(), idx);
	    }
        }
	  
        public ItemList StopThreads() { 
	    return (ItemList)uploadState.Kind;
        }
	  
        /// <summary>
        /// Returns the number of form fields, which Submit uses as its second loop bound.
        /// </summary>
        public int GetStatusDetail() {
	    return uploadState.Kind.CountItems();
        }

        private void EnsureParts(int idx) {
	    // bounds checking
	    if (idx < 0) {
                throw new AppException(202, ConnectionOption.DecodeString(2, 1116072769, 4));
	    } 

	    // Pads the list with empty DataConnection entries up to idx, or drops the entries from
	    // idx on. For example, with 2 entries and idx 5, it adds entries at 2, 3 and 4.
	    if (idx > uploadState.Kind.CountItems()) {
		  //add empty ones.
		  for (int i = uploadState.Kind.CountItems(); i < idx; i++) {
			ValueResultSet.AddTo<object, ArrayList>(uploadState.Kind, new DataConnection(), 954, 907);
		  }
	    } else {
		  uploadState.Kind.TrimFrom(idx);
	    }
	    
        }
	  
        public void Dispatch(int mode) {
            Submit(mode);
        }
	  
	  /// <summary>
	  /// Each Start method sets the target, then calls Run with its own code: 1 here, 3 buffered, 2
	  /// chunked and 6 range.
	  /// </summary>
	  public override void StartFile(String href) {
	    this.SetFilter(href);
	    Run(1);
	  }
	  
	  public override void StartBuffered(String href) {
	    this.SetFilter(href);
	    Run(3);
	  }

	  public override void StartChunked(String href) {
	    this.SetFilter(href);
	    Run(2);
	  }
	  
	  public override void StartRange(String href) {
	    this.SetFilter(href);
	    Run(6);
	  }

        private void Submit(int mode) {
            // Mode 0 returns before the lock, so it can run while a send is in progress.
            if (mode == 0) {
                FlushPending();
                return;
            }

            lock (Payload) {
                // A nonzero Index means another Submit is running, so a second call fails with
                // code 532 instead of mixing into its state.
                if (uploadState.Index != 0) {
                    throw new AppException(532, DaemonDataSourceFactory.ResolveName('°', 6, 1485165948, typeof(Base64EncodingStream)));
                }
                GetContext();
                uploadState.Index = mode;
            }

            FileLocator tempFile = null;
            try {
                // Session command 5 comes before any part is added to the session's parts holder.
                if (mode == 1) {
                    Client.Dispatch(5);

                    int fileCount = GetWorkerThread();
                    int partCount = GetStatusDetail();

                    ArrayList parts = Client.GetPartsHolder();
                    for (int i = 0; i < fileCount; i++) { 
                        TextPart source = GetRecord(i);
                        // The record text is encoded with the server name before it goes into the
                        // body.
                        source.SetEncodedText(StringDecoder.EncodeValue(source.GetText(), this.GetServerName()));
                        if (source.HasValue()) {
                            source.ResetValue(ResponseParser.DecodeStringAlternate(5, 333513047, 'ç'));
                        }
                        source.SetTransferMode(0);
                        source.SetMethod(ResponseParser.DecodeStringAlternate(3, 333513041, 'þ'));
                        ValueResultSet.AddTo<object, ArrayList>(parts as ItemList, source, 116, 69);
                    }
            
                    for (int i = 0; i < partCount; i++) {
                        DataConnection source2 = GetPart(i);
                        // A field with an empty file name gets a fixed default. A field with an
                        // empty label gets transfer mode 4 and a fixed method; otherwise its label
                        // becomes its method.
                        if (execmodel.ExistsExecutor.GetLength<string>(source2.GetFileName(), 'ʇ', 'ʳ') == 0) {
                            source2.SetFileName(TDS_Token.DecodeCachedString(typeof(DaemonFactory), 7, 1094140945));
                        }
                        if (execmodel.ExistsExecutor.GetLength<string>(source2.GetLabel(), 'ʋ', 'ʿ') == 0) {
                            source2.SetTransferMode(4);
                            source2.SetMethod(ResponseParser.DecodeStringAlternate(4, 333513046, 'W'));
                        } else {
                            source2.SetMethod(source2.GetLabel());
                        }
                        ValueResultSet.AddTo<object, ArrayList>((ItemList)parts, source2, 768, 817);
                    }

                    // A temporary body file is made only if at least one part exists. With 0
                    // records and 0 fields the request goes out with no body file.
                    if (fileCount + partCount > 0) {
                        tempFile = FileLocator.OpenDefault(MIMEPart.DecodeString(null, 1, 'g', 278951895), toitalic.DecodeString(991500011, 'ä', 7));
                        // The session writes the body to the temporary file with command 3, and
                        // that file becomes the upload source.
                        Client.SetBody(StringDecoder.ToPathBytes(tempFile.GetName()));
                        Client.Dispatch(3);
                        this.SetFormattedName(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(10L, null, 994160967, 5), Client.GetCurrentName(), StringResolver.DecodeString(4L, null, 994163251, 5), '>', 84));
                        ((SocketTransfer)this).SetServerAddress(tempFile.GetName());
                    }
                    // Run(2) is called whether or not a body was built.
                    this.Run(2);
                } else if (mode == 2) {
                    // Mode 2 empties fileParams and uploadState.Kind, since TrimFrom(0) drops
                    // every entry.
                    TrimRecords(0);
                    EnsureParts(0);
                    this.Run(4);
                }
            } finally {
                // The temporary file is deleted after Run returns. If that fails, error 304 is
                // recorded with the file path and nothing is thrown.
                if (tempFile != null) {
                    try {
                        tempFile.TryDelete();
                    } catch (Exception) {
                        this.AssignError(new AppException(304, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(mode, 8, 675247807), tempFile.GetPath(), TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.FloatOperand2), 6, 1094186475), 'ϔ', 958)));
                    }
                }

                lock (Payload) {
                    try {
                        if (PendingError != null) {
                            // A pending error with code 201 leads to a results flush whose
                            // AppException is swallowed. Any other pending error is thrown from
                            // here.
                            if (PendingError.GetCode() == 201) {
                                try {
                                    ((ProtocolSession2)this).FlushResults(false, false);
                                } catch (AppException) {
                                }
                            } else {
                                ((DataChannelBase)this).ThrowPendingError();
                            }
                        }
                    } finally {
                        // This runs even when the pending error is thrown, so Index returns to 0
                        // and the next Submit is not blocked by code 532.
                        uploadState.Index = 0;
                        ((ProtocolSession2)this).ResetSession();
                    }
                }
            }
        }
	  
        public override void OnConnected(int Code, String Description) {
            if (_eventHandler != null) {
                _eventHandler.FireConnected(Code, Description);
            }
        }
	  
        /// <summary>
        /// The status line argument is not passed on to the listener.
        /// </summary>
        public override void OnConnectionStatus(String Protocol, int StatusCode, String Description, String StatusLine) {
            if (_eventHandler != null) {
                _eventHandler.FireConnectionStatus(Protocol, StatusCode, Description);
            }
        }
	  
        public override void ForwardRedirect(string location, bool[] result) {
            if (_eventHandler != null) {
                _eventHandler.FireRedirect(location, result);
            }
        }
	  
        /// <summary>
        /// The base class handles the disconnect before the listener is told.
        /// </summary>
        public override void OnDisconnected(int Code, String Description) {
            base.OnDisconnected(Code, Description);
            if (_eventHandler != null) {
                _eventHandler.FireDisconnected(Code, Description);
            }
        }
	  
        public override void FireError(Int32 Code, String Description) {
            if (_eventHandler != null) {
                _eventHandler.FireError(Code, Description);
            }
        }
	  
        /// <summary>
        /// While an error is pending, headers and cookies are not passed on.
        /// </summary>
        public override void ForwardHeader(string token, string value) {
            if (_eventHandler != null &&
                PendingError == null) {
                _eventHandler.FireHeader(token, value);
            }
        }
	  
        public override void ForwardCookie(String Name, String Value, String Path, String Domain, String Expires, bool Secure) {
            if (_eventHandler != null &&
                PendingError == null) {
                _eventHandler.FireSetCookie(Name, Value, Path, Domain, Expires, Secure);
            }
        }
	  
        /// <summary>
        /// Zero bytes reports upload progress 0; any other count starts a transfer with that byte
        /// count.
        /// </summary>
        public override void OnProgress(int numBytes) {
            if (_eventHandler != null) {
                if(numBytes == 0){
                    _eventHandler.FireUploadProgress(0);
                } else {
                    _eventHandler.FireStartTransfer(numBytes);
                }
            }
        }
	  
        /// <summary>
        /// The percentage comes from the slot for this direction. Direction 0 also reports upload
        /// progress, then every direction gets the transfer event.
        /// </summary>
        public override void OnData(int Direction, long progress, byte[] buffer) {
            int transferred = 0;
            if (_eventHandler != null) {
                transferred = Slots[Direction].GetPercent(progress);
                if (Direction == 0) {
                    _eventHandler.FireUploadProgress(transferred);
                }
                _eventHandler.FireTransfer(Direction, progress, transferred, buffer);
            }
        }
	  
        /// <summary>
        /// Direction 0 only reports upload progress 100. FireEndTransfer is raised only for other
        /// directions.
        /// </summary>
        public override void OnEnd(int Direction) {
            if (_eventHandler != null) {
                if(Direction == 0){
                    _eventHandler.FireUploadProgress(100);
                } else {
                    _eventHandler.FireEndTransfer(Direction);
                }
            }
        }
	  
        /// <summary>
        /// Reaches the listener as a log event.
        /// </summary>
        public override void OnSslStatus(int LogLevel, String Message, String LogType) {
            if (_eventHandler != null) {
                _eventHandler.FireLog(LogLevel, Message, LogType);
            }
        }

      public override void ForwardStatus(string Message, int Code, string Param) {
	    if (_eventHandler != null) {
		  _eventHandler.FireStatus(Message, Code, Param);
	    }
        }

    }
}
