/*
 * Handles delete, delivery-status-change and routed operation requests, and runs HTTP calls whose
 * responses are streamed into result writers. DeleteOperationBase either prepares a result-data
 * request or reads a table's records, then dispatches through cnb.GP with itself as the processing
 * context. ChainedRequestHandler wraps a dispatch with pipeline steps before and after it.
 * HttpRequestExecutor extends it by building a request, sending it and receiving headers, bytes
 * and completion through listener callbacks; these callbacks store failures in LastError for
 * HandleError to raise after the call. ResponseParsingExecutor reads XML result_data replies and
 * turns error codes and paging counts into exceptions or request values, while
 * SqlStatementBuilderBase walks a parsed SQL statement and collects filter and column values into
 * Parameters for subclasses to turn into text through BuildSql.
 */
namespace App.ConnectionSettings {
    /// <summary>
    /// Subclasses supply LoadResult and either ApplyRecords and ApplyRecord or CollectRecord;
    /// Handle runs ConfigureRequest before ExecuteDelete.
    /// </summary>
    internal abstract class DeleteOperationBase : FilterValueFormatter , IRequestPipeline, IProcessingContext, IRequestHandler {
        /// <summary>
        /// Passed to SqlHelper.n on the DataSource path and left null unless a subclass assigns it.
        /// </summary>
        protected EvdeFen.Sql.ColumnInfo[] KeyColumns = null;
        /// <summary>
        /// Assigned in ExecuteDelete on the select branch; whether it is null later decides both
        /// the output step after dispatch and whether HandleRecord applies or collects a record.
        /// </summary>
        protected ResultReader DataSource;
        protected string TableName;
        public abstract void LoadResult();
        /// <summary>
        /// ConfigureRequest writes defaults that ExecuteDelete may replace through LoadResult, so
        /// it has to run first or its defaults would overwrite LoadResult's values.
        /// </summary>
        public virtual void Handle(IRequestMessage request) {
            ConfigureRequest(request);
            ExecuteDelete();
        }
        public virtual void ConfigureRequest(IRequestMessage request) {
            sC(request);
            // These are defaults: requesttype becomes "delete" and the repeat path "/", unless
            // LoadResult later sets T to "result_data".
            cnc="delete";
            this.T="/";
        }
        /// <summary>
        /// For example, a delete without a select on ResultDataDeleteOperation takes the LoadResult
        /// branch and sends repeatelementxpath "result_data" instead of "/"; with a select, the
        /// table's records are read and passed to ApplyRecords before the same url, path and
        /// request type are written into C.
        /// </summary>
        public virtual void ExecuteDelete() {
            if(U.GetDelete().GetSelect()==null) {
                LoadResult();
            } else {
                TableName=U.GetDelete().GetSelect().GetTableName();
                this.DataSource=this.K.T();
                IRecord[] records;
                try {
                    // When StringHelper.bw accepts the table name, no read is attempted and
                    // ApplyRecords receives null.
                    if(StringHelper.bw(TableName)) {
                        records=null;
                    } else {
                        records=DataSource.g(TableName);
                    }
                } catch(System.Exception exc) {
                    // Any failure while reading records is rethrown as a DataAccessException built
                    // from ErrorMessage.X, so callers see one exception type from this step.
                    throw new DataAccessException(ErrorMessage.X(exc));
                }
                ApplyRecords(records);
            }
            C.De("url", N);
            C.De("repeatelementxpath", this.T);
            C.De("requesttype", cnc);
            // This object is passed as the processing context, and its HandleRecord either applies
            // records or collects them into cne before the output step below.
            cnb.GP(f, C, this);
            // With a DataSource, the key columns, Records and table name go to SqlHelper.n;
            // without one, output is written only when cne.T() is above zero, affected rows first
            // and then the records.
            if(DataSource!=null) {
                SqlHelper.n(KeyColumns, DataSource, Records, cnb, TableName);
            } else if(cne.T()>0) {
                AffectedRowsHandler.WriteAffectedRows(cnb, (int) cne.T());
                AffectedRowsHandler.WriteRecords(cnb, cne);
            }
        }
        /// <summary>
        /// The base versions throw ApiException, so a subclass that reaches the select branch, or
        /// HandleRecord with a DataSource, must override them.
        /// </summary>
        public virtual void ApplyRecords(IRecord[] records) {
            throw new ApiException("Generic Delete", "You must override this method.");
        }
        public virtual void ApplyRecord(IRecord record) {
            throw new ApiException("Generic Delete", "You must override this method.");
        }
        /// <summary>
        /// Uses the same DataSource test as ExecuteDelete's output step: with a source the record
        /// is applied, otherwise it is collected.
        /// </summary>
        public virtual void HandleRecord(IRecord record) {
            if(DataSource!=null) {
                ApplyRecord(record);
            } else {
                CollectRecord(record);
            }
        }
        /// <summary>
        /// The default ignores the record and calls cnb.Ub(); ResultDataDeleteOperation overrides
        /// it to keep the record.
        /// </summary>
        public virtual void CollectRecord(IRecord record) {
            cnb.Ub();
        }
        public string GetLabel() {
            string message=null;
            return message;
        }
        /// <summary>
        /// Handed to SqlHelper.n on the DataSource path; nothing in this class adds to it.
        /// </summary>
        protected RecordList<IRecord> Records=new RecordList<IRecord>();
    }
    internal class ResultDataDeleteOperation : DeleteOperationBase {
        /// <summary>
        /// Sets the repeat path to result_data, then calls cnd.E() before reading N from cnd.I()
        /// and passing cnd.q() to d.
        /// </summary>
        public override void LoadResult() {
            this.T="result_data";
            cnd.E();
            N=cnd.I();
            d(cnd.q());
        }
        /// <summary>
        /// Collected records build up cne, which ExecuteDelete writes out as affected rows and
        /// records once its count is above zero.
        /// </summary>
        public override void CollectRecord(IRecord record) {
            cne.Add(record);
        }
    }
    /// <summary>
    /// Builds a POST for a delivery status change from the request's connection properties and
    /// dispatches it through a ResponseParsingExecutor.
    /// </summary>
    internal class DeliveryStatusChangeHandler : IRequestHandler {
        private IRecord properties;
        public string GetLabel() {
            string message=null;
            return message;
        }
        public void Handle(IRequestMessage request) {
            // properties comes from request.UD() and is then filled by StringHelper.Ha from
            // request.UG() before any value is read from it.
            properties=request.UD();
            StringHelper.Ha(request.UG(), properties, false);
            // Initialize runs before operationEndpoints is read, and the path looked up for
            // deliverystatuschange is appended to a fixed base address.
            ApiConfiguration.Initialize();
            string url="https://www.makeshop.jp/api/"+ ApiConfiguration.operationEndpoints.j("deliverystatuschange");
            string access_code=properties.UJ("ordersaccesscode");
            // The access code is mandatory: when StringHelper.bw accepts it, a 500 error naming
            // the ordersaccesscode property is thrown before any parameter is built.
            if(StringHelper.bw(access_code)) {
                throw ErrorFactory.BuildError("500", "{0} connection property is required.", new string[] {StringHelper.bI("ordersaccesscode")});
            }
            // Keys are the names sent in the request, while each QueryFilterCondition carries the
            // property name; for example, key ordernum holds OrderNumber's value, and send_mail is
            // fixed at "1".
            KeyValueMap<string, QueryFilterCondition> parameters=new KeyValueMap<string, QueryFilterCondition>();
            parameters.p("shopid",new QueryFilterCondition("shopid", properties.UJ("shopid"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            parameters.p("token",new QueryFilterCondition("token", access_code, EvdeFen.Sql.ComparisonType.EQUAL, null));
            parameters.p("cmd",new QueryFilterCondition("cmd", properties.UJ("cmd"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            parameters.p("send_mail",new QueryFilterCondition("SendMail", "1", EvdeFen.Sql.ComparisonType.EQUAL, null));
            parameters.p("ordernum",new QueryFilterCondition("OrderNumber", properties.UJ("OrderNumber"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            parameters.p("deliveryid",new QueryFilterCondition("DeliveryId", properties.UJ("DeliveryId"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            parameters.p("status",new QueryFilterCondition("DeliveryStatus", properties.UJ("DeliveryStatus"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            // Carrier, DeliveryNumber and CancelReason are added only when StringHelper.bw rejects
            // their value, and CancelReason is sent under the key result.
            if(!StringHelper.bw(properties.UJ("Carrier"))) {
                parameters.p("carrier",new QueryFilterCondition("Carrier", properties.UJ("Carrier"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            }
            if(!StringHelper.bw(properties.UJ("DeliveryNumber"))) {
                parameters.p("deliverynum",new QueryFilterCondition("DeliveryNumber", properties.UJ("DeliveryNumber"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            }
            if(!StringHelper.bw(properties.UJ("CancelReason"))) {
                parameters.p("result",new QueryFilterCondition("CancelReason", properties.UJ("CancelReason"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            }
            // The map is serialized into the POST body, and requesttype, postData and url are
            // written into properties so that the executor receives them in the same record it is
            // dispatched with.
            string postdata=FilterValueFormatter.q(parameters);
            ResponseParsingExecutor executor=new ResponseParsingExecutor();
            properties.De("requesttype", "post");
            properties.De("postData", postdata);
            properties.De("url", url);
            request.eU(executor, properties);
            // If eU throws, Success is not set and Ub is not called.
            request.eQ("Success", "true");
            request.Ub();
        }
    }
    /// <summary>
    /// Chooses a handler by comparing operationName with four names and dispatches it with C after
    /// sC(request); a name matching none of them dispatches nothing.
    /// </summary>
    internal class OperationRouter : FilterValueFormatter , IRequestHandler {
        public void Handle(IRequestMessage request) {
            sC(request);
            string op=request.UW("operationName");
            if(StringHelper.tH(op, "orderstatuschange")) {
                request.eU(new OrderStatusChangeOperation(), C);
            }
            if(StringHelper.tH(op, "deliverystatuschange")) {
                request.eU(new DeliveryStatusChangeHandler(), C);
            }
            if(StringHelper.tH(op, "memberauthenticationconfirm")) {
                request.eU(new MemberAuthConfirmOperation(), C);
            } else if(StringHelper.tH(op, "productuploadoperations")) {
                request.eU(new ProductUploadOperation(), C);
            }
        }
        public string GetLabel() {
            string message="";
            return message;
        }
    }
    /// <summary>
    /// Wraps one dispatch with pipeline steps: the io of every step runs before DispatchNext and
    /// its ib after, in list order; if DispatchNext throws, the after-pass is skipped.
    /// </summary>
    internal class ChainedRequestHandler : IRequestHandler, IProcessingContext {
        protected internal IRequestMessage Request;
        private IRequestHandler handler;
        /// <summary>
        /// Iterated by Handle and HandleRecord; nothing in this class adds to it.
        /// </summary>
        private ItemList<IPipelineStep> steps=new ItemList<IPipelineStep>();
        public ChainedRequestHandler() {
        }
        public virtual void Handle(IRequestMessage request) {
            Request=request;
            ItemEnumerator<IPipelineStep> it = steps.S();
            while(it.MoveNext()) {
                it.get_Current().io(Request);
            }
            DispatchNext();
            it=steps.S();
            while(it.MoveNext()) {
                it.get_Current().ib(request);
            }
        }
        /// <summary>
        /// With no handler this throws, so subclasses override it, as HttpRequestExecutor does;
        /// with a handler, it dispatches through Request.GP and passes this as the context.
        /// </summary>
        public virtual void DispatchNext() {
            if(handler==null) {
                throw ErrorFactory.BuildCodedError("You must override this method.", new object[0]);
            }
            Request.GP(handler, Request.UG(), this);
        }
        /// <summary>
        /// Every step sees the record through ie; a step for which sJ holds then gets iD, can mark
        /// the record updatable through sa and can end the pass through sF. Request.Ub() runs only
        /// when no step marked it; for example, a single step with sJ false leaves isUpdatable
        /// false, so Ub runs.
        /// </summary>
        public void HandleRecord(IRecord record) {
            bool isUpdatable=false;
            ItemEnumerator<IPipelineStep> it = steps.S();
            while(it.MoveNext()) {
                IPipelineStep currTrans=it.get_Current();
                currTrans.ie(record);
                if(currTrans.sJ()) {
                    currTrans.iD(record);
                    if(currTrans.sa()) {
                        isUpdatable=true;
                    }
                    if(currTrans.sF()) {
                        break;
                    }
                }
            }
            if(!isUpdatable) {
                Request.Ub();
            }
        }
        public string GetLabel() {
            string message="";
            return message;
        }
    }
    /// <summary>
    /// Errors raised inside callbacks are stored in LastError rather than thrown, and Send or
    /// ExecuteRequest raise them through HandleError after Client.U() has run.
    /// </summary>
    internal class HttpRequestExecutor : ChainedRequestHandler , IResponseHeaderListener , IResponseDataListener , IErrorListener , IResponseEndListener , IBodyListener, IProgressListener {
        public HttpClientSession Client;
        public HttpRequestBuilder RequestBuilder;
        /// <summary>
        /// Created by CreateProcessor in DispatchNext; ConfigureContentTypes checks its type, so it
        /// has to exist before InitializeRequest runs.
        /// </summary>
        public ResultWriter ResponseProcessor;
        /// <summary>
        /// Set by OnData and RunProcessor; once it is set, OnData ignores further data.
        /// </summary>
        protected internal System.Exception LastError=null;
        private TextDecoder decoder;
        /// <summary>
        /// Holds the raw response bytes read by GetResponseText and by HandleError's test result.
        /// </summary>
        protected internal ResponseBuffer ResponseBuffer=new ResponseBuffer();
        /// <summary>
        /// OnData appends to ResponseBuffer only while ResponseBuffer.E() is below this value;
        /// decoding continues regardless.
        /// </summary>
        private int maxBufferSize=1024;
        /// <summary>
        /// With Request still null here, InitializeDecoder falls back to utf-8.
        /// </summary>
        public HttpRequestExecutor() {
            InitializeDecoder();
        }
        /// <summary>
        /// Request is assigned before InitializeDecoder so that the charset request value can be
        /// used.
        /// </summary>
        public HttpRequestExecutor(IRequestMessage request, ResultWriter trans) {
            Request=request;
            ResponseProcessor=trans;
            InitializeDecoder();
        }
        /// <summary>
        /// The processor is created first because ConfigureContentTypes, reached through Configure,
        /// inspects its type, and Configure builds Client before Send uses it. When StringHelper.tr
        /// accepts usetransformsink (fallback false), this executor is also written into the
        /// processor.
        /// </summary>
        public override void DispatchNext() {
            ResponseProcessor=CreateProcessor();
            if(StringHelper.tr(Request.UW("usetransformsink"), false)) {
                ResponseProcessor.WriteObject(this);
            }
            Configure(Request.UW("postdata"), Request.UW("url"));
            Send(Request.UW("requesttype"));
        }
        public virtual void Configure(string postOrStrData, string url) {
            InitializeRequest(url);
            SetBodyText(postOrStrData);
        }
        /// <summary>
        /// HandleError rethrows an ApiException from the call, and Client.U() runs in finally
        /// either way. The trailing HandleError(LastError) then raises callback errors, or, when
        /// there are none, inspects the processor's writer and row count.
        /// </summary>
        public virtual void Send(string requestMethod) {
            try {
                Client.x(requestMethod);
            } catch(ApiException apiException) {
                HandleError(apiException);
            } finally {
                Client.U();
            }
            HandleError(LastError);
        }
        public string ExecuteUtf8(string defaultCharset) {
            string response=ExecuteRequest(defaultCharset, "utf-8");
            return response;
        }
        /// <summary>
        /// Uses the same error handling as Send but returns the text from HttpCallExecutor.O, which
        /// is reached only if neither HandleError call throws.
        /// </summary>
        public string ExecuteRequest(string defaultCharset, string defaultWebMethodCharset) {
            string response=null;
            try {
                response=new HttpCallExecutor().O(Client, defaultCharset, defaultWebMethodCharset);
            } catch(ApiException apiException) {
                HandleError(apiException);
            } finally {
                Client.U();
            }
            HandleError(LastError);
            return response;
        }
        /// <summary>
        /// The builder is created from Request.UG() and given the url, and 10000 goes to ii only
        /// when StringHelper.bw accepts both __genhttptestfile and __httptestfile. Content types
        /// are set before authentication.
        /// </summary>
        public virtual void InitializeRequest(string url) {
            this.RequestBuilder=new HttpRequestBuilder(Request.UG());
            this.RequestBuilder.ic(url);
            this.RequestBuilder.mm(true);
            if(StringHelper.bw(Request.UW("__genhttptestfile")) && StringHelper.bw(Request.UW("__httptestfile"))) {
                this.RequestBuilder.ii(10000);
            }
            ConfigureContentTypes();
            ApplyAuthentication();
        }
        /// <summary>
        /// Each call creates a new Client from the current RequestBuilder and registers this
        /// executor as its listener, so InitializeRequest has to run first; SetBodyBytes does the
        /// same with a byte body.
        /// </summary>
        public virtual void SetBodyText(string post_data) {
            Client=new HttpClientSession(this.RequestBuilder);
            Client.A(this);
            Client.F(post_data);
        }
        public virtual void SetBodyBytes(byte[] bytes) {
            Client=new HttpClientSession(this.RequestBuilder);
            Client.A(this);
            Client.B(bytes);
        }
        /// <summary>
        /// Because this runs from the OnCompleted callback, an ApiException from Finish is kept in
        /// LastError instead of thrown, and Send raises it afterwards.
        /// </summary>
        public virtual void RunProcessor() {
            try {
                ResponseProcessor.Finish();
            } catch(ApiException ex) {
                LastError=ex;
            }
        }
        /// <summary>
        /// XmlOutputWriter and JsonOutputWriter get application/json and StructuredResultWriter
        /// gets application/xml; any other processor type leaves the builder unchanged.
        /// </summary>
        public virtual void ConfigureContentTypes() {
            if((ResponseProcessor is XmlOutputWriter) || (ResponseProcessor is JsonOutputWriter)) {
                RequestBuilder.mB("application/json");
                RequestBuilder.g("application/json");
            } else if(ResponseProcessor is StructuredResultWriter) {
                RequestBuilder.mB("application/xml");
                RequestBuilder.g("application/xml");
            }
        }
        public virtual ResultWriter CreateProcessor() {
            throw ErrorFactory.CreateError("500", "You must override this method.");
        }
        /// <summary>
        /// Three cases are checked in order. A passed exception is rethrown, wrapped in
        /// ApiException unless it already is one. Otherwise, a non-null ResponseProcessor.Writer is
        /// checked for a stored exception. Otherwise, when RowCount is 0 or 1, a message from an
        /// HttpTestResult built from the response and buffer is thrown as a 500 ApiException; with
        /// RowCount 2, nothing is checked.
        /// </summary>
        public virtual void HandleError(System.Exception exObj) {
            if(exObj!=null) {
                if(exObj is ApiException) {
                    throw (ApiException) exObj;
                }
                throw new ApiException("ExecuteRequest", StringHelper.vF(exObj));
            } else if(ResponseProcessor.Writer!=null) {
                System.Exception ex=ResponseProcessor.Writer.g();
                if(ex!=null) {
                    throw new ApiException("ExecuteRequest", StringHelper.vF(ex));
                }
            } else if(ResponseProcessor.RowCount==0 || ResponseProcessor.RowCount==1) {
                HttpTestResult testResult=new HttpTestResult(Client.w(), RequestBuilder);
                testResult.c(true);
                testResult.T(ResponseBuffer.c());
                if(!StringHelper.bw(Request.UW("__httptestfile"))) {
                    ResponseBuffer.w();
                }
                if(!StringHelper.bw(testResult.A())) {
                    throw new ApiException("500", testResult.A());
                }
            }
        }
        /// <summary>
        /// Precedence is token, then authtoken, then user and password. For example, user "a" and
        /// password "b" with no token send "Basic " plus StringHelper.FD("a:b"); a null user with
        /// password "b" still takes the Basic branch with ":b". With none of these values, an error
        /// is thrown.
        /// </summary>
        public virtual void ApplyAuthentication() {
            string token=Request.UW("token");
            if(StringHelper.bw(token)) {
                token=Request.UW("authtoken");
            }
            string user=Request.UW("user");
            string password=Request.UW("password");
            if(!StringHelper.bw(token)) {
                RequestBuilder.d("Bearer "+ token);
            } else if(user!=null || password!=null) {
                RequestBuilder.d("Basic "+ StringHelper.FD(user+ ":"+ password));
            } else {
                throw ErrorFactory.CreateError("500", "You must provide the OAuth access token. Refer to the help documentation to obtain the access token.");
            }
        }
        public string GetResponseText() {
            return this.ResponseBuffer.B();
        }
        /// <summary>
        /// An ApiException while reading charset is ignored and utf-8 is kept; this executor is
        /// passed to the TextDecoder along with the charset.
        /// </summary>
        private void InitializeDecoder() {
            string charset="utf-8";
            if(Request!=null) {
                try {
                    string configuredCharset=Request.UW("charset");
                    if(!StringHelper.bw(configuredCharset)) {
                        charset=configuredCharset;
                    }
                } catch(ApiException) {
                }
            }
            this.decoder=new TextDecoder(charset, this);
        }
        public virtual void OnInfo(int _type_, string _value_) {
        }
        public virtual void OnNamedInfo(string name, int code, string value) {
        }
        public virtual void OnWarning(int _type_, string _value_) {
        }
        /// <summary>
        /// Only a value of 1 runs RunProcessor; other values do nothing.
        /// </summary>
        public virtual void OnCompleted(int _num_) {
            if(_num_==1) {
                RunProcessor();
            }
        }
        public virtual void OnCode(int _num_, string _value_) {
        }
        /// <summary>
        /// Only a header whose name StringHelper.tH matches with Content-Type is forwarded to the
        /// processor as text.
        /// </summary>
        public virtual void OnHeader(string name, string value) {
            if(StringHelper.tH(name, "Content-Type")) {
                ResponseProcessor.WriteText(value);
            }
        }
        public virtual void OnWarningDetail(int _type_, string _value_, string detail) {
        }
        public virtual void OnFlags(string name, bool[] log) {
        }
        public virtual void OnDocumentStart(string stag, string dtag, string value, string matchtag, string index_data, bool flag) {
        }
        public virtual void OnMultipart(byte[] bytes, string stag, string dtag, string matchtag, bool[] bLogArray) {
        }
        public virtual void OnHeaderName(string str) {
        }
        public virtual void OnBufferRead(int ch2) {
            ResponseBuffer.w();
        }
        public virtual void OnNamedCode(string name, int code, string value) {
        }
        /// <summary>
        /// Handles only type 1 and stops after the first stored error. The bytes go to the decoder
        /// regardless of the buffer limit, and any exception becomes LastError for Send to raise.
        /// </summary>
        public virtual void OnData(int _type_, long position, int _len_, byte[] trimBytes) {
            if(_type_!=1 || LastError!=null) {
                return;
            }
            try {
                if(this.ResponseBuffer.E()<maxBufferSize) {
                    this.ResponseBuffer.A(trimBytes);
                }
                this.decoder.V(trimBytes, 0, trimBytes.Length);
            } catch(System.Exception ex) {
                this.LastError=ex;
            }
        }
        /// <summary>
        /// Characters are written straight to ResponseProcessor, so it must already exist when data
        /// arrives.
        /// </summary>
        public virtual void OnChars(char[] characterArray, int offset, int length) {
            ResponseProcessor.WriteChars(characterArray, offset, length);
        }
        /// <summary>
        /// Feeds request.Uo() into the inherited HandleRecord step pipeline.
        /// </summary>
        public virtual void OnRequest(IRequestMessage request) {
            HandleRecord(request.Uo());
        }
        public virtual void OnRecords(ItemList<IRecord> records) {
        }
    }
    internal class ResponseParsingExecutor : HttpRequestExecutor {
        public ResponseParsingExecutor() {
        }
        public ResponseParsingExecutor(IRequestMessage request, ResultWriter trans) : base(request, trans) {
        }
        /// <summary>
        /// Builds a StructuredResultWriter, maps four result_data paths to the column names that
        /// CheckPaging reads, and calls BeginRecord before returning it.
        /// </summary>
        public override ResultWriter CreateProcessor() {
            StructuredResultWriter processor=new StructuredResultWriter(Request, false);
            processor.Writer2.z(false);
            processor.Writer2.Y(true);
            MapResultColumns(processor);
            processor.BeginRecord();
            ResultWriter transformSink=processor;
            return transformSink;
        }
        private void MapResultColumns(ResultWriter _transformSink_) {
            // For example, the value at result_data/total_count lands in column totalcount.
            _transformSink_.ElementAttributes.H("result_data/total_count", "totalcount");
            _transformSink_.ElementAttributes.H("result_data/status_code", "statuscode");
            _transformSink_.ElementAttributes.H("result_data/display_record_from", "offset");
            _transformSink_.ElementAttributes.H("result_data/display_record_to", "resultcount");
        }
        /// <summary>
        /// Adds no Authorization header, so the base error for missing credentials is not reached;
        /// DeliveryStatusChangeHandler sends its access code as the token form field instead.
        /// </summary>
        public override void ApplyAuthentication() {
        }
        public override void ConfigureContentTypes() {
            // The accepttype and contenttype request values replace the defaults application/xml
            // and application/x-www-form-urlencoded.
            this.RequestBuilder.g(!StringHelper.bw(Request.UW("accepttype"))?Request.UW("accepttype"):"application/xml");
            this.RequestBuilder.mB(!StringHelper.bw(Request.UW("contenttype"))?Request.UW("contenttype"):"application/x-www-form-urlencoded");
        }
        /// <summary>
        /// Only an exception from the base check is examined. A "404" in its text becomes a 401 for
        /// testconnection and memberauthenticationconfirm calls; for example, callingoperation
        /// "testconnection" yields the shop ID message. Otherwise, response codes and paging are
        /// checked, and if neither throws, the caught exception is not rethrown.
        /// </summary>
        public override void HandleError(System.Exception exObj) {
            try {
                base.HandleError(exObj);
            } catch(ApiException apiException) {
                string ErrorMsg=StringHelper.vF(apiException);
                string callingOperation=StringHelper.tO(Request.UW("callingoperation"), "");
                if(callingOperation.Equals("testconnection") && ErrorMsg.Contains("404")) {
                    throw ErrorMessages.CreateError("401", "The shop ID or authorization code is wrong.");
                }
                if(callingOperation.Equals("memberauthenticationconfirm") && ErrorMsg.Contains("404")) {
                    throw ErrorMessages.CreateError("401", "The MemberId or MemberPassword is wrong.");
                }
                CheckResponseErrors();
                CheckPaging();
            }
        }
        /// <summary>
        /// Runs only when responeTrans.p() is 0 and both mapped columns hold values, each read
        /// through StringHelper.tK with 0 as its second argument. With total_count 250 and
        /// display_record_to 100, 250 &gt; 100, so childpagingrow becomes "250" and Request.Ub()
        /// runs; with 100 and 100, nothing happens.
        /// </summary>
        private void CheckPaging() {
            string TotalCountColumn="totalcount";
            string DisplayRecordEndColumn="resultcount";
            ResultDocument responeTrans=((StructuredResultWriter)ResponseProcessor).Writer2;
            if(responeTrans.p()==0 && responeTrans.q().ContainsKey(TotalCountColumn) && responeTrans.q().ContainsKey(DisplayRecordEndColumn) && !StringHelper.bw(responeTrans.q().j(TotalCountColumn).Y(0)) && !StringHelper.bw(responeTrans.q().j(DisplayRecordEndColumn).Y(0))) {
                int TotalCount=StringHelper.tK(responeTrans.q().j(TotalCountColumn).Y(0), 0);
                int DisplayRecordEnd=StringHelper.tK(responeTrans.q().j(DisplayRecordEndColumn).Y(0), 0);
                if(TotalCount>DisplayRecordEnd) {
                    Request.eQ("childpagingrow", responeTrans.q().j(TotalCountColumn).Y(0));
                    Request.Ub();
                }
            }
        }
        /// <summary>
        /// Applies only when StringHelper.Y matches Client.w() with application/xml or text/xml,
        /// and then only if p() is 0 or the first record's statuscode is not "200". The raw
        /// response text is then reparsed at /result_data/ and at /response/ to gather code and
        /// message pairs.
        /// </summary>
        private void CheckResponseErrors() {
            ResultDocument response_gh=((StructuredResultWriter)ResponseProcessor).Writer2;
            if(StringHelper.Y(Client.w(), "application/xml", true) || StringHelper.Y(Client.w(), "text/xml", true)) {
                if(response_gh.p()==0 || (response_gh.p()>0 && !StringHelper.tH(response_gh.H().bW(0).UJ("statuscode"), "200"))) {
                    string reponse_data=GetResponseText();
                    MessageBuilder errMsg=new MessageBuilder();
                    ResultDocument responseTrans=new ResultDocument(this.Request);
                    responseTrans.g(true);
                    string[] columns=new string[2]{"/result_data/", "/response/"};
                    ItemList<string> specilaStatusCode=new ItemList<string>();
                    specilaStatusCode.Add("406");
                    specilaStatusCode.Add("903");
                    specilaStatusCode.Add("E03");
                    // Declared outside the path loop, so the throw happens at the end of the first
                    // pass that leaves it true, carrying every message gathered so far.
                    bool isError=false;
                    string[] columnPaths=columns;
                    for(int jindex=0; jindex<columnPaths.Length; jindex++) {
                        string column_name=columnPaths[jindex];
                        responseTrans.S(new NodeSelectorOptions(), column_name, true);
                        responseTrans.T(reponse_data);
                        ItemList<IRecord> ckArray=responseTrans.H();
                        ItemEnumerator<IRecord> it = ckArray.S();
                        while(it.MoveNext()) {
                            IRecord ckObj=it.get_Current();
                            string code="";
                            // code takes precedence over status_code; a record for which neither
                            // test holds leaves code empty but still appends "[] " to the message.
                            if(!StringHelper.bw(ckObj.UJ("code")) && !StringHelper.tH(ckObj.UJ("code"), "200")) {
                                code=ckObj.UJ("code");
                                isError=true;
                            } else if(!StringHelper.bw(ckObj.UJ("status_code")) && !StringHelper.tH(ckObj.UJ("status_code"), "200")) {
                                code=ckObj.UJ("status_code");
                                isError=true;
                            }
                            // Codes 406, 903 and E03 end the check with ResourceNotFoundException
                            // instead of ApiException, even after other records were read.
                            if(specilaStatusCode.Contains(code)) {
                                throw new ResourceNotFoundException("The resource was not found");
                            }
                            // Each record appends "[code] " and then message or, failing that,
                            // error_message with a newline; for example, code 500 with message "x"
                            // gives "[500] " followed by StringHelper.bc("x") and "\n".
                            errMsg.NC("["+ code+ "] ");
                            if(!StringHelper.bw(ckObj.UJ("message"))) {
                                errMsg.NC(StringHelper.bc(ckObj.UJ("message"))+ "\n");
                            } else if(!StringHelper.bw(ckObj.UJ("error_message"))) {
                                errMsg.NC(StringHelper.bc(ckObj.UJ("error_message"))+ "\n");
                            }
                        }
                        // A path with no error moves on to the next; when /response/ also has
                        // none, the method returns without throwing.
                        if(!isError) {
                            continue;
                        }
                        throw new ApiException("ExecuteRequest", errMsg.ToString());
                    }
                }
            }
        }
    }
    /// <summary>
    /// Turns one parsed statement into filter and column parameters plus SQL text; SetStatement,
    /// SetStatementType and SetDataAccessor have to be called before BuildStatement, and subclasses
    /// supply BuildSql.
    /// </summary>
    internal class SqlStatementBuilderBase {
        protected TableDescriptor Accessor;
        protected EvdeFen.Sql.SqlStatement statement;
        protected EvdeFen.Sql.StatementType statementType;
        protected string TableName;
        protected string sql;
        /// <summary>
        /// Keyed by lower-cased column or field name, filled by AddFilter and CollectColumnValues,
        /// and returned by GetValues.
        /// </summary>
        protected KeyValueMap<string, QueryFilterCondition> Parameters=new KeyValueMap<string, QueryFilterCondition>();
        /// <summary>
        /// When false, BuildCriteria skips OR conditions entirely; when true, it tries each side of
        /// an OR.
        /// </summary>
        protected bool AllowPartialFilters=false;
        public SqlStatementBuilderBase() {
        }
        /// <summary>
        /// A statement type other than the four handled leaves sql unchanged.
        /// </summary>
        public virtual void BuildStatement() {
            if(statementType==EvdeFen.Sql.StatementType.SELECT) {
                BuildSelect(statement);
            } else if(statementType==EvdeFen.Sql.StatementType.INSERT) {
                BuildInsert();
            } else if(statementType==EvdeFen.Sql.StatementType.UPDATE) {
                BuildUpdate();
            } else if(statementType==EvdeFen.Sql.StatementType.DELETE) {
                BuildDelete();
            }
        }
        /// <summary>
        /// Criteria are walked only for their effect on Parameters; the args list is local and
        /// dropped.
        /// </summary>
        public virtual void BuildDelete() {
            if(statement.GetCriteria()!=null) {
                ItemList<QueryFilterCondition> args=new ItemList<QueryFilterCondition>();
                BuildCriteria((EvdeFen.Sql.SqlExpression) statement.GetCriteria(), args, false);
            }
            sql=BuildSql();
        }
        /// <summary>
        /// Criteria filters are collected before column values, and both reach Parameters before
        /// BuildSql runs.
        /// </summary>
        public virtual void BuildUpdate() {
            if(statement.GetCriteria()!=null) {
                ItemList<QueryFilterCondition> args=new ItemList<QueryFilterCondition>();
                BuildCriteria((EvdeFen.Sql.SqlExpression) statement.GetCriteria(), args, false);
            }
            CollectColumnValues();
            sql=BuildSql();
        }
        public virtual void BuildInsert() {
            CollectColumnValues();
            sql=BuildSql();
        }
        /// <summary>
        /// Each column whose value SqlHelper.V resolves to non-null becomes a parameter for the
        /// column found through Accessor.p. Data types 5 and 6 are reformatted with the pattern
        /// yyyy-MM-dd'T'HH:mm:ssZ, and OnColumnValue can adjust the parameter before it is stored.
        /// </summary>
        public virtual void CollectColumnValues() {
            EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlColumn> columnEnum=statement.GetColumns().GetEnumerator();
            while(columnEnum.MoveNext()) {
                EvdeFen.Sql.SqlColumn column=columnEnum.Current;
                ValueHolder objRs=new ValueHolder();
                SqlHelper.V((EvdeFen.Sql.SqlValueExpression) column.GetValueExpr(), objRs);
                if(objRs.g!=null) {
                    QueryFilterCondition param=new QueryFilterCondition();
                    EvdeFen.Sql.ColumnInfo colObj=(EvdeFen.Sql.ColumnInfo) Accessor.p(column.GetColumnName());
                    param.SetFieldName(colObj.GetColumnName());
                    param.SetColumn(colObj);
                    if(colObj.GetDataType()==5 || colObj.GetDataType()==6) {
                        objRs.g=DateValue.Y(objRs.g, false, true).UJ("yyyy-MM-dd'T'HH:mm:ssZ");
                    }
                    param.SetFieldValue(objRs.g);
                    OnColumnValue(param);
                    Parameters.p(param.GetFieldName().ToLower(), param);
                }
            }
        }
        public virtual void OnColumnValue(QueryFilterCondition param) {
        }
        /// <summary>
        /// The order is columns, criteria, limit, offset, FinishQuery and then BuildSql, so the
        /// hooks see Parameters before the SQL text is built.
        /// </summary>
        public virtual void BuildSelect(EvdeFen.Sql.SqlStatement stmt) {
            ProcessColumns((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>) stmt.GetColumns());
            if(((EvdeFen.Sql.SqlQueryStatement) stmt).GetCriteria()!=null) {
                ItemList<QueryFilterCondition> args=new ItemList<QueryFilterCondition>();
                BuildCriteria((EvdeFen.Sql.SqlExpression) stmt.GetCriteria(), args, false);
            }
            if(((EvdeFen.Sql.SqlQueryStatement) stmt).GetLimitExpr()!=null) {
                SupportsLimit(((EvdeFen.Sql.SqlQueryStatement) stmt).GetLimitExpr());
            }
            if(((EvdeFen.Sql.SqlQueryStatement) stmt).GetOffsetExpr()!=null) {
                SupportsOffset(((EvdeFen.Sql.SqlQueryStatement) stmt).GetOffsetExpr());
            }
            FinishQuery();
            sql=BuildSql();
        }
        /// <summary>
        /// Every Build path ends here, so a subclass has to override it.
        /// </summary>
        public virtual string BuildSql() {
            throw new ApiException("Generic Core", "You must override this method.");
        }
        public virtual void ProcessColumns(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns) {
        }
        /// <summary>
        /// Returns true only when both sides of a condition became filters. For And, both sides are
        /// built. For Or with AllowPartialFilters false, neither side is visited and false is
        /// returned, so "a=1 OR b=2" adds nothing; with it true, the right side is tried only after
        /// the left succeeded. The left side fills a fresh list, while the right side uses args.
        /// </summary>
        public virtual bool BuildCriteria(EvdeFen.Sql.SqlExpression expr, ItemList<QueryFilterCondition> args, bool isNegated) {
            if(expr is EvdeFen.Sql.SqlCondition) {
                EvdeFen.Sql.SqlCondition condition=(EvdeFen.Sql.SqlCondition) expr;
                EvdeFen.Sql.SqlLogicalOperator logicOp=condition.GetLogicOp();
                ItemList<QueryFilterCondition> _param_left=new ItemList<QueryFilterCondition>();
                bool hasLogicalLeft=false;
                if(logicOp==EvdeFen.Sql.SqlLogicalOperator.And || AllowPartialFilters) {
                    hasLogicalLeft=BuildCriteria(condition.GetLeft(), _param_left, isNegated);
                }
                bool hasLogicalRight=false;
                if(logicOp==EvdeFen.Sql.SqlLogicalOperator.And || (hasLogicalLeft && AllowPartialFilters)) {
                    hasLogicalRight=BuildCriteria(condition.GetRight(), args, isNegated);
                }
                return hasLogicalRight && hasLogicalLeft;
            } else if(expr is EvdeFen.Sql.SqlConditionNot) {
                // NOT is passed down as a flag only; a nested NOT is still treated as negated, so
                // double negation is not undone.
                return BuildCriteria(((EvdeFen.Sql.SqlConditionNot) expr).GetCondition(), args, true);
            } else {
                // A leaf is a SqlCriteria; SqlHelper.t fills the two value holders with the key
                // "other:internalname", and a false result adds nothing.
                EvdeFen.Sql.SqlCriteria criteria=(EvdeFen.Sql.SqlCriteria) expr;
                EvdeFen.Sql.ComparisonType op=criteria.GetOperator();
                ValueHolder objRs=new ValueHolder();
                ValueHolder objRs2=new ValueHolder();
                if(SqlHelper.t(criteria, objRs, objRs2, Accessor, op, "other:internalname")) {
                    return AddFilter(op, objRs, objRs2, isNegated);
                }
                return false;
            }
        }
        /// <summary>
        /// The stored condition pairs leftValue.g and rightValue.g with the operator and the
        /// column, keyed by the lower-cased column name.
        /// </summary>
        public virtual bool AddFilter(EvdeFen.Sql.ComparisonType op, ValueHolder leftValue, ValueHolder rightValue, bool isNegated) {
            bool flag=true;
            // Negated conditions and columns without the "other:filterable" extra info are never
            // sent; returning false marks the condition as not pushed to the API.
            if(isNegated || !StringHelper.tr(leftValue.x.GetExtraInfo("other:filterable"), false)) {
                flag=false;
            } else {
                Parameters.p(leftValue.x.GetColumnName().ToLower(), new QueryFilterCondition(leftValue.g, rightValue.g, op, leftValue.x));
            }
            return flag;
        }
        /// <summary>
        /// The default hooks do nothing and return true.
        /// </summary>
        public virtual bool FinishQuery() {
            return true;
        }
        public virtual bool SupportsLimit(EvdeFen.Sql.SqlExpression expr) {
            return true;
        }
        public virtual bool SupportsOffset(EvdeFen.Sql.SqlExpression expr) {
            return true;
        }
        /// <summary>
        /// With conditions a and b this gives "?a=…&amp;b=…", each value passed through
        /// StringHelper.bk and the last pair written without "&amp;"; an empty list gives an empty
        /// string.
        /// </summary>
        public virtual string BuildQueryString(ItemList<QueryFilterCondition> restParams) {
            MessageBuilder builder=new MessageBuilder();
            int count=restParams.T();
            if(count>0) {
                builder.NC("?");
            }
            for(int i=0; i<count; i++) {
                string record=restParams.bW(i).GetFieldName()+ "="+ StringHelper.bk(restParams.bW(i).GetFieldValue());
                builder.NC(i==(count - 1) ? record : record+ "&");
            }
            return builder.ToString();
        }
        public void SetStatement(EvdeFen.Sql.SqlStatement stmt) {
            this.statement=stmt;
        }
        public void SetDataAccessor(TableDescriptor connCore) {
            this.Accessor=connCore;
        }
        /// <summary>
        /// The url argument is stored as TableName.
        /// </summary>
        public void SetTableName(string url) {
            this.TableName=url;
        }
        public void SetStatementType(EvdeFen.Sql.StatementType stmtType) {
            this.statementType=stmtType;
        }
        public string GetSql() {
            return sql;
        }
        public KeyValueMap<string, QueryFilterCondition> GetValues() {
            return this.Parameters;
        }
    }
}
