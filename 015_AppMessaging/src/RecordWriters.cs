/*
 * Turns request settings into record output for a messaging connection. AffectedRowsHandler runs
 * an inner query with a marker record, collects the rows that come back through AddRow, then
 * pushes an affected-row count followed by the rows. The RecordWriter2 subclasses wrap streaming
 * XML or JSON readers: the context constructor reads the paired path and name settings through
 * Initialize and usually applies repeat paths through WriteEnd. After that, CreateTransport,
 * WriteValue, chunked WriteChars calls and Finish are expected in that order. ResponseBodyWriter
 * keeps the raw text instead, and ConnectionSettingsBase and SqlRequestHandlerBase copy connection
 * properties, OAuth URLs, error paths and schema into the request before a statement is sent.
 */
using System;

namespace App.Messaging
{
    partial class AffectedRowsHandler : CachedQuery, EventSource
    {
        /// <summary>
        /// When true, a call that collected no rows is still reported as one affected row.
        /// </summary>
        private readonly bool mIsQuery;

        /// <summary>
        /// The query run by Execute with the marked input record; its rows come back through
        /// AddRow.
        /// </summary>
        private CachedQuery mConnection;

        public AffectedRowsHandler(CachedQuery connection) : this(connection, false)
        {
        }

        public AffectedRowsHandler(CachedQuery connection, bool isQuery)
        {
            // Starts the list that AddRow fills while the inner query runs.
            this.mRecords = new ItemList<DataRow2>();
            this.mConnection = connection;
            this.mIsQuery = isQuery;
        }

        public void Execute(RequestContext3 context)
        {
            // The marker is set on a separate record built from the input, not on the input item
            // itself.
            DataRow2 props = RecordFactory.CreateEmptyRecord();
            StringUtil.CopyItem(context.GetInputItem(), props, false);

            // The inner query can detect this marker through IsFromRecordsAffected.
            props.SetAttributeValue("FromRecordsAffected", "true");
            context.CallWithCallback(mConnection, props, this);

            // Worked cases: a query that collected 0 rows writes @affectedrows 1, and one with 3
            // rows writes 3. A non-query with 0 rows writes 0.
            if (mIsQuery && this.mRecords.Size() == 0)
            {
                AffectedRowsHandler.WriteAffectedRows(context, 1);
            }
            else
            {
                AffectedRowsHandler.WriteAffectedRows(context, this.mRecords.Size());
            }

            // The count row is pushed first, then one row per collected record.
            AffectedRowsHandler.WriteRecords(context, this.mRecords);
        }

        public static void WriteRecords(RequestContext3 context, ItemList<DataRow2> rows)
        {
            using (ItemEnumerator2<DataRow2> enumerator = rows.Iterate())
            {
                while (enumerator.MoveNext())
                {
                    // Every record is written through the shared work item, with one push per
                    // record.
                    ConnectionHelper.CopyRecord(enumerator.Current, context.GetWorkItem());
                    context.PushResults();
                }
            }
        }

        public static void WriteAffectedRows(RequestContext3 context, int affectedRows)
        {
            // The count is stored as text under @affectedrows and pushed as its own result row.
            context.GetWorkItem().SetAttributeValue("@affectedrows", "" + affectedRows);
            context.PushResults();
        }

        public static bool IsFromRecordsAffected(DataRow2 prop)
        {
            // A missing or unparsable marker reads as false.
            return StringUtil.ParseBool(prop.GetValue("FromRecordsAffected"), false);
        }

        public String GetDescription()
        {
            return null;
        }

        /// <summary>
        /// Called for each row the inner query returns during CallWithCallback in Execute.
        /// </summary>
        public void AddRow(DataRow2 row)
        {
            mRecords.Add(row);
        }
    }

    /// <summary>
    /// Lower-case keys for request values and HTTP verbs. ReadNames uses the path and name keys in
    /// pairs, read by the same index.
    /// </summary>
    class RequestKeys {
    public const string HttpGet = "get";
    public const string HttpPost = "post";
    public const string HttpPut = "put";
    public const string HttpPatch = "patch";
    public const string HttpDelete = "delete";
    public const string FormatJson = "json";
    public const string FormatXml = "xml";
    public const string PostData = "postdata";
    public const string RepeatElementXPath = "repeatelementxpath";
    public const string RequestType = "requesttype";
    public const string SubRepeatElement = "subrepeatelement";
    public const string Url = "url";
    public const string ContentType = "contenttype";
    public const string AggregatePath = "aggregatepath";
    public const string AggregateName = "aggregatename";
    public const string ElementPath = "elementpath";
    public const string ElementName = "elementname";
    public const string DelimitedPath = "delimitedpath";
    public const string DelimitedName = "delimitedname";
    public const string Charset = "charset";

    public RequestKeys() { }
}


    abstract partial class RecordWriter2
    {
        /// <summary>
        /// Path-to-name maps and path lists filled by ReadNames and handed to the underlying
        /// reader. recordCount is set by Finish in the reader-backed subclasses.
        /// </summary>
        public PropertyMap aggregateNames;
        public PropertyMap elementNames;
        public PropertyMap delimitedNames;
        public RequestContext3 context;
        public ResponseErrorParser transport;
        protected internal int recordCount;

        /// <summary>
        /// In the XML and JSON subclasses, WriteString sets the expected root or content type and
        /// WriteValue attaches a sink. WriteEnd applies the repeat paths, WriteChars feeds text,
        /// and Finish completes the parse.
        /// </summary>
        public abstract void WriteString(string str);
        public abstract void Initialize(RequestContext3 context);
        public abstract void WriteValue(object obj);
        public abstract void WriteEnd();
        public abstract void WriteChars(char[] value, int start, int len);
        public abstract void Finish();

        /// <summary>
        /// The parameterless form only builds empty maps and lists. Initialize and WriteEnd are not
        /// called, and no context is set.
        /// </summary>
        public RecordWriter2()
        {
            this.aggregateNames = new PropertyMap();
            this.elementNames = new PropertyMap();
            this.delimitedNames = new PropertyMap();
            repeatPaths = new ItemList<string>();
            subRepeatPaths = new ItemList<string>();
        }

        public RecordWriter2(RequestContext3 context) : this(context, true)
        {
        }

        /// <summary>
        /// Initialize runs from the base constructor, before any subclass constructor body, so it
        /// can rely only on state set before construction reaches it.
        /// </summary>
        public RecordWriter2(RequestContext3 context, bool initColumns)
        {
            this.aggregateNames = new PropertyMap();
            this.elementNames = new PropertyMap();
            this.delimitedNames = new PropertyMap();
            repeatPaths = new ItemList<string>();
            subRepeatPaths = new ItemList<string>();

            this.context = context;

            Initialize(context);

            // With initColumns false, the repeat paths are not applied here and WriteEnd is left
            // for the caller.
            if (initColumns)
            {
                WriteEnd();
            }
        }

        /// <summary>
        /// Must run after Initialize, because the JSON subclasses register the new parser with a
        /// reader created there.
        /// </summary>
        public virtual void CreateTransport()
        {
            this.transport = new ResponseErrorParser(context);
        }

        public void ReadNames(RequestContext3 context)
        {
            // Paths and names are paired by index, and the loop bound counts the name values.
            // Example: names A and B with paths /x and /y put /x to A and /y to B.
            for (int i = 0; i < context.GetValueCount("aggregatename"); i++)
            {
                aggregateNames.Put(context.GetValueAt(
                    RequestKeys.AggregatePath, i), context.GetValueAt(
                        RequestKeys.AggregateName, i));
            }

            for (int i = 0; i < context.GetValueCount("elementname"); i++)
            {
                elementNames.Put(context.GetValueAt(
                    RequestKeys.ElementPath, i), context.GetValueAt(
                        RequestKeys.ElementName, i));

            }

            // Repeat and sub-repeat paths are plain lists with no paired name.
            for (int i = 0; i < context.GetValueCount("repeatelementxpath"); i++)
            {
                repeatPaths.Add(context.GetValueAt(
                    RequestKeys.RepeatElementXPath, i));
            }

            for (int i = 0; i < context.GetValueCount("subrepeatelement"); i++)
            {
                subRepeatPaths.Add(context.GetValueAt(
                    RequestKeys.SubRepeatElement, i));
            }

            // Delimited paths become the type or array alias map passed to the readers.
            for (int i = 0; i < context.GetValueCount("delimitedname"); i++)
            {
                delimitedNames.Put(context.GetValueAt(
                    RequestKeys.DelimitedPath, i), context.GetValueAt(
                        RequestKeys.DelimitedName, i));
            }
        }

        /// <summary>
        /// Zero until Finish. The JSON stream writer's Finish never assigns it.
        /// </summary>
        public int GetRecordCount()
        {
            return recordCount;
        }
    }

    /// <summary>
    /// Drives an XmlRecordReader: Initialize configures it from the request names, WriteChars
    /// streams text into it, and Finish counts the records and flushes.
    /// </summary>
    class StreamRecordWriter : RecordWriter2
    {
        public XmlRecordReader xmlWriter;

        /// <summary>
        /// Leaves the reader null until Initialize is called; Finish checks for that.
        /// </summary>
        public StreamRecordWriter() { }

        public StreamRecordWriter(RequestContext3 context) : base(context)
        {
        }

        public StreamRecordWriter(RequestContext3 context, bool initColumns) : base(context, initColumns)
        {
        }

        public override void Initialize(RequestContext3 context)
        {
            this.xmlWriter = new XmlRecordReader(context);
            this.xmlWriter.SetRawMode(true);
            this.xmlWriter.SetCaptureOrder(false);
            // Names must be read before the ignore paths and maps below are applied, since those
            // come from ReadNames.
            this.ReadNames(context);

            // A single sub-repeat path goes through the single-path call. Any other count,
            // including zero, goes through the list call.
            if (subRepeatPaths.Size() == 1)
            {
                this.xmlWriter.AddIgnorePath(subRepeatPaths.Get(0));
            }
            else
            {
                this.xmlWriter.AddIgnorePaths(subRepeatPaths);
            }

            this.xmlWriter.SetCollapseMap(aggregateNames);
            this.xmlWriter.SetTypeMap(delimitedNames);
        }

        /// <summary>
        /// Null and objects that are not IRecordSink are ignored, leaving any earlier sink in
        /// place.
        /// </summary>
        public override void WriteValue(object record)
        {
            if (record != null && record is IRecordSink)
            {
                this.xmlWriter.SetRecordSink((IRecordSink)record);
            }
        }

        /// <summary>
        /// For this writer the string names the root element expected in the document.
        /// </summary>
        public override void WriteString(string str)
        {
            this.xmlWriter.SetExpectedRoot(str);
        }

        public override void WriteEnd()
        {
            // As with sub-repeat paths, exactly one path uses the single-path setup, and any other
            // count uses the list setup.
            if (repeatPaths.Size() == 1)
            {
                this.xmlWriter.ConfigureWithPath(elementNames, repeatPaths.Get(0), true);
            }
            else
            {
                this.xmlWriter.ConfigureParser(elementNames, repeatPaths, true);
            }
        }

        /// <summary>
        /// Each chunk is fed to the reader's streaming parser, so a document may arrive split at
        /// any character boundary.
        /// </summary>
        public override void WriteChars(char[] value, int start, int len)
        {
            this.xmlWriter.FeedBuffer(value, start, len);
        }

        public override void Finish()
        {
            // The null check covers a writer built with the parameterless constructor and never
            // initialized. The count is read before FlushPending.
            if (xmlWriter != null)
            {
                recordCount = this.xmlWriter.CountRecords();
                this.xmlWriter.FlushPending();
            }
        }
    }

    /// <summary>
    /// JSON counterpart of the XML writer. It drives a JsonRecordReader with the same maps and path
    /// lists.
    /// </summary>
    class ResultSetRecordWriter : RecordWriter2
    {
        public JsonRecordReader resultWriter;

        public ResultSetRecordWriter() { }

        public ResultSetRecordWriter(RequestContext3 context) : base(context)
        {
        }

        public ResultSetRecordWriter(RequestContext3 context, bool initColumns) : base(context, initColumns)
        {
        }

        /// <summary>
        /// Calls the base to build the parser, then registers it as the reader's record observer.
        /// The reader must already exist from Initialize.
        /// </summary>
        public override void CreateTransport()
        {
            base.CreateTransport();
            resultWriter.SetRecordObserver(this.transport);
        }

        public override void WriteString(string str)
        {
            resultWriter.SetExpectedRoot(str);
        }

        public override void Initialize(RequestContext3 context)
        {
            // The reader is created only on the first Initialize; later calls reconfigure the same
            // instance.
            if (resultWriter == null)
            {
                resultWriter = new JsonRecordReader(context);
            }

            resultWriter.SetNormalizeNames(true);
            resultWriter.SetEmitElementOrder(false);
            ReadNames(context);

            // Same rule as the XML writer: exactly one sub-repeat path uses the single-path call.
            if (subRepeatPaths.Size() == 1)
            {
                resultWriter.AddFilterPath(subRepeatPaths.Get(0));
            }
            else
            {
                resultWriter.AddFilterPaths(subRepeatPaths);
            }

            resultWriter.SetNodeAliases(aggregateNames);
            resultWriter.SetArrayAliases(this.delimitedNames);
        }

        /// <summary>
        /// Null and objects that are not IRowSink are ignored.
        /// </summary>
        public override void WriteValue(object record)
        {
            if (record != null && record is IRowSink)
            {
                resultWriter.SetRecordCallback((IRowSink)record);
            }
        }

        /// <summary>
        /// The early return keeps the single-path and list configurations exclusive.
        /// </summary>
        public override void WriteEnd()
        {
            if (repeatPaths.Size() == 1)
            {
                resultWriter.ConfigureWithPath(this.elementNames, repeatPaths.Get(0), true);
                return;
            }

            resultWriter.Configure(this.elementNames, repeatPaths, true);
        }

        public override void WriteChars(char[] value, int start, int len)
        {
            resultWriter.ParseBuffer(value, start, len);
        }

        public override void Finish()
        {
            if (resultWriter != null)
            {
                recordCount = resultWriter.GetRecordCount();
                resultWriter.FlushPending();
            }
        }
    }

    /// <summary>
    /// Uses a JsonStreamBase, or a JsonAggregateStream when any aggregate name is given.
    /// </summary>
    class JsonRecordWriter : RecordWriter2
    {
        public JsonStreamBase JsonWriter;

        public JsonRecordWriter() { }

        public JsonRecordWriter(RequestContext3 context) : base(context)
        {
        }

        public JsonRecordWriter(RequestContext3 context, bool initColumns) : base(context, initColumns)
        {
        }

        public override void CreateTransport()
        {
            base.CreateTransport();
            this.JsonWriter.SetErrorParser(this.transport);
        }

        public override void WriteString(string str)
        {
            this.JsonWriter.SetContentType(str);
        }

        public override void Initialize(RequestContext3 context)
        {
            // Names are read before the stream is chosen, because the choice depends on whether
            // any aggregate path was supplied.
            ReadNames(context);

            if (this.JsonWriter == null)
            {
                this.JsonWriter = aggregateNames.Size() == 0
                    ? new JsonStreamBase(context)
                    : new JsonAggregateStream(context);
            }

            // Sub-repeat paths are merged into the repeat list. The other writers pass them to a
            // separate ignore or filter list instead.
            repeatPaths.AddAll(subRepeatPaths);

            if (aggregateNames.Size() > 0)
            {
                // Aggregate names go to RecordArrayKeys here; element names go through the same
                // call in WriteEnd.
                this.JsonWriter.RecordArrayKeys(aggregateNames);
            }
        }

        /// <summary>
        /// The value must be an IRowSink and is then used as an ItemConsumer; an object that is
        /// only an IRowSink is ignored.
        /// </summary>
        public override void WriteValue(object record)
        {
            if (record != null && record is IRowSink && record is ItemConsumer)
            {
                this.JsonWriter.SetConsumer((ItemConsumer)record);
            }
        }

        public override void WriteEnd()
        {
            this.JsonWriter.SetRepeatPaths(repeatPaths);
            this.JsonWriter.RecordArrayKeys(elementNames);
        }

        public override void WriteChars(char[] value, int start, int len)
        {
            this.JsonWriter.ParseChunk(value, start, len);
        }

        public override void Finish()
        {
            // Complete is called only if a stream was created; recordCount is left unchanged.
            if (this.JsonWriter != null)
            {
                this.JsonWriter.Complete();
            }
        }
    }

    /// <summary>
    /// Collects the raw response text instead of parsing records. Finish writes it as one result
    /// field.
    /// </summary>
    class ResponseBodyWriter : RecordWriter2
    {
        /// <summary>
        /// Allocated at construction; every WriteChars chunk is appended to it.
        /// </summary>
        protected internal ByteBuffer Buffer = new ByteBuffer();

        /// <summary>
        /// When false, Finish writes nothing and the text stays available through GetText and
        /// GetBytes.
        /// </summary>
        private bool sendResponse = true;

        /// <summary>
        /// Output field name for the body. It is a static, writable field, so a change affects
        /// every instance.
        /// </summary>
        public static string ResponseKey = "response";

        public ResponseBodyWriter(RequestContext3 context) : base(context)
        {
        }

        public void SetSendResponse(bool send)
        {
            sendResponse = send;
        }

        public string GetText()
        {
            return Buffer.TakeLastChar();
        }

        public byte[] GetBytes()
        {
            return Buffer.ToArray();
        }

        public override void WriteString(string str)
        {
        }

        public override void Initialize(RequestContext3 context)
        {
        }

        public override void WriteValue(object record)
        {
        }

        public override void WriteEnd()
        {
        }

        /// <summary>
        /// The chunk becomes a string and is appended; e.g. value abcdef with start 2 and len 3
        /// appends cde.
        /// </summary>
        public override void WriteChars(char[] value, int start, int len)
        {
            Buffer.AppendString(new string(value, start, len));
        }

        public override void Finish()
        {
            if (sendResponse)
            {
                // The work item is switched to case-sensitive before the body field is set on it.
                context.GetWorkItem().SetItemCaseSensitive(true);
                // The whole body goes into one field under ResponseKey and is pushed as a single
                // row.
                context.SetField(ResponseKey, Buffer.TakeLastChar());
                context.PushResults();
            }
        }
    }


    /// <summary>
    /// Connection settings for a provider. Subclasses fill the OAuth URLs, scope and version, then
    /// ConfigureRecord copies them into the request properties along with HTTP options.
    /// </summary>
    abstract class ConnectionSettingsBase : IConnectionSettings
    {
        public enum OAuthVersion
        {
            None = 0,
            OAuth1 = 1,
            OAuth2 = 2
        }

        protected String authorizeUrl;
        protected String requestTokenUrl;
        protected String accessTokenUrl;
        protected String scope;

        /// <summary>
        /// Left at None, the enum's zero value, unless a subclass sets it.
        /// </summary>
        protected OAuthVersion version;

        protected EvdeFen.Sql.IDataConnection connection;
        protected DataRow2 properties;
        protected string tableName;
        protected string dummyName;

        public virtual void ConfigureRecord(RequestContext3 context, EvdeFen.Sql.IDataConnection connection, DataRow2 props)
        {
            this.connection = connection;
            properties = props;

            // HTTP options are built first, whatever the version.
            ProviderHelper.BuildHttpOptions(props, connection);

            // The None branch adds OAuth 2 tokens and two URLs, and OAuth1 adds the legacy tokens
            // and four values. OAuth2 matches neither branch, so only the HTTP options and
            // OnConfigured apply to it.
            if (version == OAuthVersion.None)
            {
                OAuthParameterBuilder.AddOAuth2Tokens(connection, props, tableName, dummyName, null);

                props.SetAttributeValue("access_token_url", accessTokenUrl);
                props.SetAttributeValue("authorize_url", authorizeUrl);
            }
            else if (version == OAuthVersion.OAuth1)
            {
                // OAuth flow 1.0

                OAuthParameterBuilder.AddLegacyTokens(connection, props, tableName, dummyName, null);

                props.SetAttributeValue("authorize_url", authorizeUrl);
                props.SetAttributeValue("request_token_url", requestTokenUrl);
                props.SetAttributeValue("access_token_url", accessTokenUrl);
                props.SetAttributeValue("scope", scope);
            }

            // Runs last, after the version-specific values are set, so a subclass can read or
            // override them.
            OnConfigured();
        }

        public virtual void OnConfigured() { }

        /// <summary>
        /// All overloads below end in the four-argument ReadProperty. A required read passes
        /// process true, so a missing value raises an error.
        /// </summary>
        protected void ReadRequiredProperty(string attrName)
        {
            ReadProperty(attrName, true);
        }

        /// <summary>
        /// Reads an optional property whose value must equal one of the comma-separated entries in
        /// key.
        /// </summary>
        protected void ReadPropertyWithPrefix(string attrName, string key)
        {
            ReadProperty(attrName, false, key);
        }

        protected void ReadProperty(string attrName, bool process)
        {
            ReadProperty(attrName, process, null, false);
        }

        protected void ReadProperty(string attrName, bool process, string key)
        {
            ReadProperty(attrName, process, key, false);
        }

        protected void ReadProperty(string attrName, bool process, bool sanitize)
        {
            ReadProperty(attrName, process, null, sanitize);
        }

        /// <summary>
        /// Example: a connection value abc/ with sanitize true is first checked against key, then
        /// trimmed to abc, and stored only if the request has no value yet.
        /// </summary>
        protected void ReadProperty(string attrName, bool process, string key, bool sanitize)
        {
            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty(attrName)))
            {
                string attrValue = connection.GetConnectionProperty(attrName);

                CheckForValidation(attrName, attrValue, key);

                attrValue = Sanitize(attrValue, sanitize);
                // A non-empty request value already present wins, so the connection value never
                // overwrites it. The lookup uses attrName and the write uses the mapped name.
                if (StringUtil.IsNullOrEmpty(properties.GetValue(attrName)))
                {
                    properties.SetAttributeValue(MapPropertyName(attrName), attrValue);
                }
            }
            else if (process)
            {
                // An empty or missing connection value fails only when process is true; otherwise
                // nothing is set.
                throw ErrorMessages4.CreateWithArgs(
                    "500", "{0} connection property is required.", new string[] { attrName });
            }
        }

        protected virtual string Sanitize(string sVal, bool sanitize)
        {
            if (sanitize)
            {
                // Only one trailing slash is removed, so a// becomes a/.
                if (sVal.EndsWith("/"))
                {
                    return sVal.Substring(0, sVal.Length - 1);
                }
                else
                {
                    return sVal;
                }
            }
            else
            {
                return sVal;
            }
        }

        /// <summary>
        /// Subclasses can rename the attribute stored in the request properties; by default the
        /// name is unchanged.
        /// </summary>
        protected virtual string MapPropertyName(string attrName)
        {
            return attrName;
        }

        private void CheckForValidation(string attrName, string attrValue, string key)
        {
            // With no key list any value is accepted. Otherwise the value must equal one of the
            // comma-separated entries: key A,B accepts B and rejects C.
            if (key != null)
            {
                bool isValid = false;
                foreach (string s in StringUtil.Split(key, ","))
                {
                    isValid = isValid || StringUtil.AreEqual(s, attrValue);
                }

                if (!isValid)
                {
                    throw ErrorMessages4.CreateWithArgs(
                        "500",
                        "The specified value: [{0}] is not valid for property: [{1}].",
                        new string[] { connection.GetConnectionProperty(attrName), attrName });
                }
            }
        }

        protected ConnectionSettingsBase() { }
    }

    abstract partial class SqlRequestHandlerBase : ISqlRequestHandler
    {
        /// <summary>
        /// Column extra-info keys and the date pattern used when reading schema columns and
        /// formatting values.
        /// </summary>
        public const string InternalNameAttribute = "other:internalname";
        public const string MirrorAttribute = "other:mirror";
        public const string AggregateAttribute = "other:aggregate";
        public const string DelimitedXPathAttribute = "other:delimitedxpath";
        public const string FilterableAttribute = "other:filterable";
        public const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ssZ";
        public const string FilterNameAttribute = "other:filtername";

        public RequestContext3 request;
        public ConnectionBase connection;
        public EvdeFen.Sql.SqlParser query;
        public DataRow2 properties;
        public ColumnInfoCollection schema;
        public string tableName;
        public string lastError;
        public string url;
        public string requestType;
        public string repeatElementXPath;
        public SqlStatementTranslator statementTranslator;
        public ConnectionSettingsBase settings;
        public HttpRequestExecutor responder;
        public EvdeFen.Sql.ILogger logger;

        /// <summary>
        /// Defaults passed to ApplyErrorSettings by Configure. They are static, so a change is
        /// shared by every handler instance.
        /// </summary>
        protected static string[] errorMessagePath = new string[] { "/json/error/message" };
        protected static string[] errorCodePath = new string[] { "/json/error/code" };
        protected static string[] aggregatePaths = null;
        protected static string[] delimitedPaths = null;
        protected static string errorSuffix = null;
        protected static string[] filterPaths = null;
        protected static string[] arrayPaths = null;
        protected static string textValue = null;

        /// <summary>
        /// The schema starts empty, so a handler that skips ResolveSchema still has a collection.
        /// </summary>
        protected SqlRequestHandlerBase()
        {
            schema = new ColumnInfoCollection();
            lastError = "";
            resultRecords = new ItemList<DataRow2>();
        }

        /// <summary>
        /// Order matters: the properties and table name exist before OnInitialize runs. settings is
        /// consulted only after OnInitialize, so a subclass can assign it there, and schema
        /// resolution follows ConfigureRecord.
        /// </summary>
        public virtual void Configure(RequestContext3 context)
        {
            this.request = context;
            this.connection = (ConnectionBase)context.GetContextAttribute("connection");
            this.query = (EvdeFen.Sql.SqlParser)context.GetContextAttribute("query");

            this.properties = context.CreateItem();
            StringUtil.CopyItem(context.GetInputItem(), this.properties, false);

            // The parsed statement's table name wins. Without a query or statement, the tablename
            // input is used instead.
            this.tableName = this.query == null ||
                this.query.GetStatement() == null
              ? this.properties.GetValue("tablename")
              : this.query.GetStatement().GetTableName();

            OnInitialize();

            if (settings != null)
            {
                settings.ConfigureRecord(this.request, this.connection, this.properties);
            }

            // Schema resolution is skipped for stored procedures and when the connection's
            // transport flag is set. Any other statement must pass IsSupportedStatement or
            // Configure throws.
            if (this.query != null)
            {
                if (!this.query.IsStoredProcedure() &&
                    !this.connection.GetTransportFlag())
                {
                    if (IsSupportedStatement(this.query.GetStatementType()))
                    {
                        ResolveSchema();
                    }
                    else
                    {
                        throw ErrorMessages4.CreateWithArgs("Generic Core",
                            "The SQL statement '{0}' is not supported.",
                            new string[] { ProviderHelper.StatementTypeName(this.query.GetStatementType()) });
                    }
                }
            }

            StringUtil.ApplyErrorSettings(this.properties, errorMessagePath,
                errorCodePath, aggregatePaths, delimitedPaths,
                errorSuffix, filterPaths, arrayPaths, textValue);

            // The logger is read last, so OnInitialize and ResolveSchema run before it is set.
            this.logger = this.connection.GetLogger();
        }

        public virtual void ResolveSchema()
        {
            // The translator, if any, receives the statement, schema, table name and type here,
            // ready for Translate.
            this.schema = ProviderHelper.GetColumnSetFromConnection(this.connection, this.tableName);
            if (statementTranslator != null)
            {
                statementTranslator.SetStatement(this.query.GetStatement());
                statementTranslator.SetSchema(this.schema);
                statementTranslator.SetTableName(this.query.GetStatement().GetTableName());
                statementTranslator.SetStatementType(this.query.GetStatementType());
            }
        }

        /// <summary>
        /// Body must be a KeyValueMap of FilterCriterion; each criterion's extra info is used as
        /// the path and its value as the content. Only Format equal to xml yields XML; any other
        /// value yields JSON.
        /// </summary>
        public virtual string SerializeValues(object Body, string Format)
        {
            XmlDocumentBuilder xmlProcess =
                new XmlDocumentBuilder();
            JsonTreeBuilder jsonProcess =
                new JsonTreeBuilder();

            bool bIsXML = StringUtil.AreEqual(RequestKeys.FormatXml, Format);

            IReadable p = ((KeyValueMap<string, FilterCriterion>)Body).Keys();
            while (p.HasValue())
            {
                FilterCriterion current = ((KeyValueMap<string, FilterCriterion>)Body).Get(
                    (string)p.GetValueObject());

                if (bIsXML)
                {
                    xmlProcess.AddValue(current.GetExtraInfo(), current.GetValue());
                }
                else
                {
                    // JSON values are typed through MapDataTypeCode from the column data type,
                    // with RawValue passed as the node kind argument.
                    jsonProcess.AddTypedPathValue(current.GetExtraInfo(), current.GetValue(),
                        ProviderHelper.MapDataTypeCode(current.GetColumnInfo().GetDataType(),
                            NodeKinds<JsonNode>.RawValue));
                }
            }

            if (!bIsXML)
            {
                return jsonProcess.ToString();
            }
            else
            {
                return xmlProcess.ToString();
            }
        }

        /// <summary>
        /// Sets the xPath and column name together so the path and name stay paired; each key is
        /// the element key with a '#' appended.
        /// </summary>
        protected static void SetElementNames(DataRow2 props, string columnName, string xPath)
        {
            props.SetAttributeValue(RequestKeys.ElementPath + '#', xPath);
            props.SetAttributeValue(RequestKeys.ElementName + '#', columnName);
        }

        public virtual void OnInitialize()
        {

        }

        #region Misc


        /// <summary>
        /// Only SELECT, INSERT, UPDATE and DELETE pass; any other type makes Configure throw.
        /// </summary>
        public virtual bool IsSupportedStatement(EvdeFen.Sql.StatementType type)
        {
            switch (type)
            {
                case EvdeFen.Sql.StatementType.SELECT:
                case EvdeFen.Sql.StatementType.INSERT:
                case EvdeFen.Sql.StatementType.UPDATE:
                case EvdeFen.Sql.StatementType.DELETE:
                    return true;
                default:
                    return false;
            }
        }
        #endregion
    }
}
