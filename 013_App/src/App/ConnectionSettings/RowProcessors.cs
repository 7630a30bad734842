/*
 * Builds layered data-access objects, error objects and request handlers, and defines output
 * writers and row processors that reshape query results on their way into the request's output
 * record. A static constructor fills a type registry and a shared option builder once, and
 * CreateDataAccess wraps a connection in a stack of layers, each holding the layer below it. The
 * handlers read settings from the request, call a hook, do their work, write values with eQ and
 * then call Ub. Each ResultWriter loads path-to-name mappings from indexed request attributes
 * before it opens a record, so its output layout depends on what the request carries. Each
 * RowProcessor is configured from the request, keeps per-row state in OnRow or ProcessRow, reports
 * through ShouldProcess, RequiresRows and AllowsEmptyRows, and may add rows to the output in
 * OnStart.
 */
using System;
using System.Globalization;
using System.Text;
using EvdeFen.Sql;
namespace App.ConnectionSettings
{
    using System.Security.Cryptography;
    
    /// <summary>
    /// Shared static state set up once by the static constructor; the fields are public, so any
    /// caller can change the registry or options for every other caller.
    /// </summary>
    internal class DataAccessFactory
    {
        // Fields
        public static KeyValueMap<string, Type> TypeRegistry;
        /// <summary>
        /// Set to null in the static constructor, and no code here assigns it again.
        /// </summary>
        public static KeyValueMap<string, Type> FallbackTypes;
        public static DbOptionBuilder OptionBuilder;

        // Methods
        static DataAccessFactory()
        {
            DataAccessFactory.TypeRegistry = new KeyValueMap<string, Type>();
            DataAccessFactory.FallbackTypes = null;
            DataAccessFactory.OptionBuilder = new DbOptionBuilder();
            // Six accepted date-time patterns: digit-only forms down to minutes, hours with an
            // offset, seconds with an offset, date only, and one dashed form with a space before
            // the time.
            DataAccessFactory.OptionBuilder.Config(DbOptions.SupportedDateTimeFormats, new string[] { 
                        "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHHzzzz", "yyyyMMddHHmmsszzz", "yyyyMMdd", "yyyy-MM-dd HH:mm:ss"
                     });
            DataAccessFactory.OptionBuilder.Config(DbOptions.NormalizationOptions, NormalizationOption.DEFAULT_NORMALIZATIONS);
            DataAccessFactory.OptionBuilder.Config(DbOptions.SQLCapabilityCriteria, SqlEvaluatorBase.i);
            DataAccessFactory.OptionBuilder.Config(DbOptions.QueryEvaluation, typeof(CriteriaEvaluator));
            DataAccessFactory.OptionBuilder.Config(DbOptions.UseNewResultSetPolicy, true);
            DataAccessFactory.OptionBuilder.Config(DbOptions.QuerySlicer, new ProductQueryRewriter());
            // All six keys share one prefix and differ only in the final verb, which selects the
            // operation type.
            DataAccessFactory.TypeRegistry.p("MELMETRO.DRABEDEXADOOPS.SELECT", typeof(PagedSubtableOperation));
            DataAccessFactory.TypeRegistry.p("MELMETRO.DRABEDEXADOOPS.INSERT", typeof(ResultPageLoader));
            DataAccessFactory.TypeRegistry.p("MELMETRO.DRABEDEXADOOPS.UPDATE", typeof(UpdateResultHandler));
            DataAccessFactory.TypeRegistry.p("MELMETRO.DRABEDEXADOOPS.DELETE", typeof(ResultDataDeleteOperation));
            DataAccessFactory.TypeRegistry.p("MELMETRO.DRABEDEXADOOPS.TESTCONNECTION", typeof(TestConnectionOperation));
            DataAccessFactory.TypeRegistry.p("MELMETRO.DRABEDEXADOOPS.EXECUTEOPERATION", typeof(OperationRouter));
        }

        /// <summary>
        /// Every layer gets the same connection and the layer it wraps, and the innermost Tw gets
        /// null. EnhancedQuery inserts WrappedDataAccess between TP and mN, so it yields five
        /// layers. Any other option value yields four. BrandFilteredDataAccess is the outermost
        /// layer in both cases.
        /// </summary>
        public static IDataAccess CreateDataAccess(IDataConnection connection, DataAccessOptions options)
        {
            IDataAccess result;
            if (options == DataAccessOptions.EnhancedQuery)
            {
                // Order from the inside out: Tw, TP, WrappedDataAccess, mN,
                // BrandFilteredDataAccess.
                IDataAccess baseAccess = new Tw(connection, null);
                IDataAccess typedAccess = new TP(connection, baseAccess);
                IDataAccess wrappedAccess = new WrappedDataAccess(connection, typedAccess);
                IDataAccess mappedAccess = new mN(connection, wrappedAccess);
                result = new BrandFilteredDataAccess(connection, mappedAccess);
            }
            else
            {
                // Order from the inside out: Tw, TP, mN, BrandFilteredDataAccess.
                IDataAccess baseAccess = new Tw(connection, null);
                TP typedAccess = new TP(connection, baseAccess);
                mN mappedAccess = new mN(connection, typedAccess);
                result = new BrandFilteredDataAccess(connection, mappedAccess);
            }
            return result;
        }
    }
}

namespace App.ConnectionSettings
{
    using System.Security.Cryptography;
    
    /// <summary>
    /// The single Instance is passed to ErrorProvider.Q as the source of every error built here.
    /// The messages map starts empty and is only read in this code.
    /// </summary>
    internal class ErrorFactory : ErrorBase
    {
        // Fields
        public static ErrorFactory Instance = new ErrorFactory();
        private KeyValueMap<string, string> messages;

        // Methods
        protected internal ErrorFactory()
        {
            messages = new KeyValueMap<string, string>();
        }

        public static ApiException CreateError(string code, string message)
        {
            // An empty argument array stands for "no arguments" rather than null.
            return BuildError(code, message, new object[0]);
        }

        public static ApiException BuildError(string code, string message, object[] args)
        {
            return ErrorProvider.Q(ErrorFactory.Instance, code, message, args);
        }

        public static ApiException BuildCodedError(string message, params object[] args)
        {
            // The code is fixed at "500"; the caller supplies only the message and its arguments.
            return ErrorProvider.Q(ErrorFactory.Instance, "500", message, args);
        }

        /// <summary>
        /// Returns the caller's message unless code equals ErrorProvider.Y and the map lookup gives
        /// a value for which StringHelper.bw is false. code must be non-null, because Equals is
        /// called on it.
        /// </summary>
        public string LookupMessage(string code, string message)
        {
            string result = message;
            if (code.Equals(ErrorProvider.Y))
            {
                string mapped = messages.j(message);
                if (!StringHelper.bw(mapped))
                {
                    result = mapped;
                }
            }
            return result;
        }
    }

    internal class RecordTransforms
    {
        /// <summary>
        /// Drops every character whose Unicode category is CurrencySymbol, and also '%'. Example:
        /// "$1,234.50%" becomes "1,234.50", because the comma and the period are punctuation, not
        /// currency symbols. value must be non-null.
        /// </summary>
        public static string RemoveCurrencySymbols(string value)
        {
            MessageBuilder builder = new MessageBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                bool isSymbol = char.GetUnicodeCategory(ch) == UnicodeCategory.CurrencySymbol || ch == '%';
                if (!isSymbol)
                {
                    builder.NC(ch);
                }
            }
            return builder.ToString();
        }

        public static void CopyRecordFields(IRecord source, IRecord target)
        {
            // The target is reset with Ux(null) and given the source's Uh() before any field is
            // copied, so values left over from an earlier row are not kept.
            target.Ux(null);
            target.NP(source.Uh());
            string[] names = source.UK();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                // Copies each value of a multi-valued field at its own index. A name with three
                // values calls GD with j = 0, 1 and 2, so the values keep their positions.
                for (int j = 0; j < source.UF(name); j++)
                {
                    target.GD(name, source.Do(name, j), j);
                }
            }
        }
    }

    /// <summary>
    /// Runs the token exchange through sfZ.H. Mode flag 0 is used when AuthMode matches "WEB" under
    /// StringHelper.tH, and flag 1 is used otherwise, including when AuthMode is absent. The
    /// resulting tokens are then written to the output.
    /// </summary>
    internal class OAuthTokenHandler : IRequestHandler
    {
        // Fields
        protected internal sas Session;

        // Methods
        public void ProcessRequest(IRequestMessage request)
        {
            Session = sas.FB(request);
            // scope is copied into the session only when the request gives a value that
            // StringHelper.bw does not flag.
            if (!StringHelper.bw(request.UW("scope")))
            {
                Session.XG().H("scope", request.UW("scope"));
            }
            // The hook runs after scope is copied and before the exchange, so an override sees the
            // scope and can still change the session.
            OnBeforeAuthorize(request, Session);
            string authMode = request.UW("AuthMode");
            
            try
            {
                if (!StringHelper.bw(authMode) && StringHelper.tH(authMode, "WEB"))
                {
                    sfZ.H(Session, request, true, 0);
                }
                else
                {
                    sfZ.H(Session, request, true, 1);
                }
            }
            catch (ApiException error)
            {
                // Only this exact timeout text is replaced by a 500 error that lists likely
                // causes. Any other ApiException is rethrown with throw;, which keeps its stack
                // trace.
                if (error.u().Equals("Timeout. Please try again."))
                {
                    throw ErrorFactory.CreateError("500", "Request timed out. Either there is a server issue, or you've entered wrong credentials or wrong callback url.");
                }
                throw;
            }
            // Reached only when sfZ.H did not throw.
            WriteTokenResponse(request, Session);
        }

        public virtual void OnBeforeAuthorize(IRequestMessage request, sas session)
        {
        }

        /// <summary>
        /// ExpiresIn is turned into text with string.Concat on XZ(). Because the method is virtual,
        /// a subclass can change which values are written.
        /// </summary>
        public virtual void WriteTokenResponse(IRequestMessage request, sas session)
        {
            request.eQ("OAuthAccessToken", session.j());
            request.eQ("OAuthRefreshToken", session.XR());
            request.eQ("ExpiresIn", string.Concat(session.XZ()));
            request.Ub();
        }

        /// <summary>
        /// Returns an empty string, whereas OAuthRefreshHandler and AffectedRowsHandler return
        /// null.
        /// </summary>
        public string GetDefaultOutput()
        {
            return "";
        }
    }

    /// <summary>
    /// Asks sfZ.n for a URL based on the session and returns it as the "url" output value.
    /// </summary>
    internal class RedirectHandler : IRequestHandler
    {
        public string GetDefaultOutput()
        {
            return "";
        }

        public void ProcessRequest(IRequestMessage request)
        {
            sas session = sas.FB(request);
            // The hook runs before sfZ.n, so an override can adjust the session that the URL is
            // built from.
            PrepareRedirect(request, session);
            string url = sfZ.n(session, request, true);
            request.eQ("url", url);
            request.Ub();
        }

        public virtual void PrepareRedirect(IRequestMessage request, sas session)
        {
        }
    }

    /// <summary>
    /// The constructor that takes a request calls the virtual Initialize, so a subclass's
    /// Initialize runs before that subclass's own constructor body. Writer is not built there:
    /// CreateWriter must be called separately, and the XML and JSON overrides need Initialize to
    /// have run first.
    /// </summary>
    internal abstract class ResultWriter
    {
        // Fields
        public IRequestMessage Request;
        /// <summary>
        /// Path-to-name pairs: H receives the path first and the name second.
        /// </summary>
        public NodeSelectorOptions AggregateAttributes = new NodeSelectorOptions();
        public NodeSelectorOptions ElementAttributes = new NodeSelectorOptions();
        public NodeSelectorOptions DelimitedAttributes = new NodeSelectorOptions();
        public ItemList<string> RepeatElementPaths = new ItemList<string>();
        public ItemList<string> SubRepeatElements = new ItemList<string>();
        public ss Writer;
        /// <summary>
        /// Set in Finish by the XML and structured writers. The JSON and text writers leave it at
        /// 0.
        /// </summary>
        protected internal int RowCount;

        // Methods
        public ResultWriter()
        {
        }

        public ResultWriter(IRequestMessage request)
            : this(request, true)
        {
        }

        /// <summary>
        /// BeginRecord must follow Initialize, because it reads RepeatElementPaths, which
        /// Initialize fills through LoadAttributeMappings.
        /// </summary>
        public ResultWriter(IRequestMessage request, bool beginRecord)
        {
            this.Request = request;
            Initialize(request);
            if (beginRecord)
            {
                BeginRecord();
            }
        }

        public virtual void CreateWriter()
        {
            // With a parameterless constructor Request is still null here, unless a caller has set
            // it.
            Writer = new ss(Request);
        }

        /// <summary>
        /// Each loop takes its count from the name attribute and reads the path at the same index.
        /// Two "aggregatename" values give H(aggregatepath[0], aggregatename[0]) and then
        /// H(aggregatepath[1], aggregatename[1]). Entries are appended and never cleared, so a
        /// second call adds the same entries again.
        /// </summary>
        public void LoadAttributeMappings(IRequestMessage request)
        {
            for (int i = 0; i < request.UQ("aggregatename"); i++)
            {
                AggregateAttributes.H(request.eb("aggregatepath", i), request.eb("aggregatename", i));
            }
            for (int i = 0; i < request.UQ("elementname"); i++)
            {
                ElementAttributes.H(request.eb("elementpath", i), request.eb("elementname", i));
            }
            for (int i = 0; i < request.UQ("repeatelementxpath"); i++)
            {
                RepeatElementPaths.Add(request.eb("repeatelementxpath", i));
            }
            for (int i = 0; i < request.UQ("subrepeatelement"); i++)
            {
                SubRepeatElements.Add(request.eb("subrepeatelement", i));
            }
            for (int i = 0; i < request.UQ("delimitedname"); i++)
            {
                DelimitedAttributes.H(request.eb("delimitedpath", i), request.eb("delimitedname", i));
            }
        }

        public abstract void WriteText(string p0);

        public abstract void Initialize(IRequestMessage p0);

        public abstract void WriteObject(object p0);

        public abstract void BeginRecord();

        public abstract void WriteChars(char[] p0, int p1, int p2);

        public abstract void Finish();
    }

    internal class XmlOutputWriter : ResultWriter
    {
        // Fields
        public sl Xml;

        // Methods
        public XmlOutputWriter()
        {
        }

        /// <summary>
        /// Needs Xml to be non-null, which holds only after Initialize has run.
        /// </summary>
        public override void CreateWriter()
        {
            base.CreateWriter();
            Xml.X(Writer);
        }

        public override void WriteText(string text)
        {
            Xml.H(text);
        }

        public override void Initialize(IRequestMessage request)
        {
            // An sl that already exists is reused rather than replaced.
            if (Xml == null)
            {
                Xml = new sl(request);
            }
            Xml.q(true);
            Xml.V(false);
            LoadAttributeMappings(request);
            // A single sub-repeat element goes through B as a plain string. Any other count,
            // including zero, passes the whole list to j.
            if (SubRepeatElements.T() == 1)
            {
                Xml.B(SubRepeatElements.bW(0));
            }
            else
            {
                Xml.j(SubRepeatElements);
            }
            Xml.r(AggregateAttributes);
            Xml.Y(DelimitedAttributes);
        }

        public override void WriteObject(object obj)
        {
            // Only a non-null IResponseEndListener is passed on; any other object is ignored.
            if (!(obj == null || !(obj is IResponseEndListener)))
            {
                Xml.u((IResponseEndListener)obj);
            }
        }

        public override void BeginRecord()
        {
            // Same single-item versus list split as for sub-repeat elements, with the flag set to
            // true in both branches.
            if (RepeatElementPaths.T() == 1)
            {
                Xml.H(ElementAttributes, RepeatElementPaths.bW(0), true);
            }
            else
            {
                Xml.A(ElementAttributes, RepeatElementPaths, true);
            }
        }

        public override void WriteChars(char[] buffer, int offset, int count)
        {
            Xml.y(buffer, offset, count);
        }

        public override void Finish()
        {
            // The row count is read from Xml.Y() before Xml.A() is called.
            RowCount = Xml.Y();
            if (Xml != null)
            {
                Xml.A();
            }
        }
    }

    /// <summary>
    /// The JSON object is chosen by whether aggregate mappings exist: sf when there is at least
    /// one, sK when there are none.
    /// </summary>
    internal class JsonOutputWriter : ResultWriter
    {
        // Fields
        public sK Json;

        // Methods
        public JsonOutputWriter()
        {
        }

        public override void CreateWriter()
        {
            base.CreateWriter();
            Json.BC(Writer);
        }

        public override void WriteText(string text)
        {
            Json.q(text);
        }

        public override void Initialize(IRequestMessage request)
        {
            // Mappings must load before the check below, because the choice of sf or sK depends on
            // how many aggregate entries there are.
            LoadAttributeMappings(request);
            if (Json == null)
            {
                Json = (AggregateAttributes.H() == 0) ? new sK(request) : new sf(request);
            }
            // Sub-repeat elements are passed to RepeatElementPaths.X, whereas the XML writer hands
            // them straight to its sl.
            RepeatElementPaths.X(SubRepeatElements);
            if (AggregateAttributes.H() > 0)
            {
                Json.Ge(AggregateAttributes);
            }
        }

        public override void WriteObject(object obj)
        {
            if (!(obj == null || !(obj is IResponseEndListener)))
            {
                Json.m((IProgressListener)obj);
            }
        }

        public override void BeginRecord()
        {
            // Element mappings go to Ge here. Initialize sends aggregate mappings to Ge only when
            // there are some.
            Json.B(RepeatElementPaths);
            Json.Ge(ElementAttributes);
        }

        public override void WriteChars(char[] buffer, int offset, int count)
        {
            Json.u(buffer, offset, count);
        }

        public override void Finish()
        {
            // Finish leaves RowCount at 0 for this writer.
            if (Json != null)
            {
                Json.c();
            }
        }
    }

    /// <summary>
    /// Collects only the character ranges given to WriteChars and ignores the other write calls.
    /// Finish stores the whole buffer as one output value and calls Ub.
    /// </summary>
    internal class ResponseTextWriter : ResultWriter
    {
        // Fields
        protected internal ResponseBuffer Text;
        private bool enabled;
        /// <summary>
        /// Static, so changing it changes the output attribute name for every instance.
        /// </summary>
        public static string ResponseName = "response";

        // Methods
        public ResponseTextWriter(IRequestMessage request)
            : base(request)
        {
            // Text is created after the base constructor has already run Initialize and
            // BeginRecord. Both are empty here, so nothing touches Text before it exists.
            Text = new ResponseBuffer();
            enabled = true;
        }

        public override void WriteText(string text)
        {
        }

        public override void Initialize(IRequestMessage request)
        {
        }

        public override void WriteObject(object obj)
        {
        }

        public override void BeginRecord()
        {
        }

        public override void WriteChars(char[] buffer, int offset, int count)
        {
            // Copies only buffer[offset] through buffer[offset+count-1], and throws
            // ArgumentOutOfRangeException when that range falls outside the array.
            Text.m(new string(buffer, offset, count));
        }

        public override void Finish()
        {
            // Only the constructor assigns enabled, and it sets it to true.
            if (enabled)
            {
                Request.Uo().NP(true);
                Request.eQ(ResponseTextWriter.ResponseName, Text.B());
                Request.Ub();
            }
        }
    }

    internal class AffectedRowsHandler : IRequestHandler, IProcessingContext
    {
        // Fields
        private readonly bool singleRowResult;
        private IRequestHandler innerHandler;
        private ItemList<IRecord> records;

        // Methods
        public void ProcessRequest(IRequestMessage request)
        {
            IRecord filter = RowFactory.T();
            StringHelper.Ha(request.UG(), filter, false);
            filter.De("FromRecordsAffected", "true");
            request.GP(innerHandler, filter, this);
            // When singleRowResult is true and nothing was collected, the count is reported as 1.
            // Three collected records give 3 whatever the flag is.
            if (singleRowResult && records.T() == 0)
            {
                WriteAffectedRows(request, 1);
            }
            else
            {
                WriteAffectedRows(request, records.T());
            }
            WriteRecords(request, records);
        }

        /// <summary>
        /// Each record is copied into the output record, which CopyRecordFields clears first, and
        /// Ub is then called. The enumerator is disposed in finally, even when a copy throws.
        /// </summary>
        public static void WriteRecords(IRequestMessage request, ItemList<IRecord> items)
        {
            ItemEnumerator<IRecord> enumerator = items.S();
            try
            {
                while (enumerator.MoveNext())
                {
                    IRecord record = enumerator.get_Current();
                    RecordTransforms.CopyRecordFields(record, request.Uo());
                    request.Ub();
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    ((IDisposable)enumerator).Dispose();
                }
            }
        }

        public static void WriteAffectedRows(IRequestMessage request, int count)
        {
            IRecord output = request.Uo();
            output.De("@affectedrows", count.ToString());
            request.Ub();
        }

        public string GetDefaultOutput()
        {
            return null;
        }

        /// <summary>
        /// Records are kept in arrival order, and duplicates are not removed.
        /// </summary>
        public void AddRecord(IRecord record)
        {
            records.Add(record);
        }
    }

    /// <summary>
    /// Marks the session with HV("refresh") and always calls sfZ.H with mode flag 0. Unlike
    /// OAuthTokenHandler, it lets every exception from sfZ.H pass through unchanged.
    /// </summary>
    internal class OAuthRefreshHandler : IRequestHandler
    {
        public string GetDefaultOutput()
        {
            return null;
        }

        public void ProcessRequest(IRequestMessage request)
        {
            sas session = sas.FB(request);
            session.HV("refresh");
            OnBeforeRefresh(request, session);
            sfZ.H(session, request, true, 0);
            WriteTokenResponse(request, session);
        }

        public virtual void OnBeforeRefresh(IRequestMessage request, sas session)
        {
        }

        /// <summary>
        /// Writes the same three values as OAuthTokenHandler, but is not virtual here.
        /// </summary>
        public void WriteTokenResponse(IRequestMessage request, sas session)
        {
            request.eQ("OAuthAccessToken", session.j());
            request.eQ("OAuthRefreshToken", session.XR());
            request.eQ("ExpiresIn", string.Concat(session.XZ()));
            request.Ub();
        }
    }

    internal class EmptyHandler
    {
    }

    /// <summary>
    /// Follows the same steps as XmlOutputWriter but writes to a ResultDocument. Initialize builds
    /// a new ResultDocument on every call instead of reusing one, and there is no CreateWriter
    /// override.
    /// </summary>
    internal class StructuredResultWriter : ResultWriter
    {
        // Fields
        public ResultDocument Writer2;

        // Methods
        public StructuredResultWriter()
        {
        }

        public StructuredResultWriter(IRequestMessage request, bool beginRecord)
            : base(request, beginRecord)
        {
        }

        public override void Initialize(IRequestMessage request)
        {
            Writer2 = new ResultDocument(request);
            Writer2.g(true);
            Writer2.q(false);
            LoadAttributeMappings(request);
            if (SubRepeatElements.T() == 1)
            {
                Writer2.w(SubRepeatElements.bW(0));
            }
            else
            {
                Writer2.p(SubRepeatElements);
            }
            Writer2.E(AggregateAttributes);
            Writer2.X(DelimitedAttributes);
        }

        public override void WriteObject(object obj)
        {
            // Only a non-null IBodyListener is passed on.
            if (!(obj == null || !(obj is IBodyListener)))
            {
                Writer2.LM((IBodyListener)obj);
            }
        }

        public override void WriteText(string value)
        {
            Writer2.V(value);
        }

        public override void BeginRecord()
        {
            if (RepeatElementPaths.T() == 1)
            {
                Writer2.S(ElementAttributes, RepeatElementPaths.bW(0), true);
            }
            else
            {
                Writer2.A(ElementAttributes, RepeatElementPaths, true);
            }
        }

        public override void WriteChars(char[] buffer, int offset, int count)
        {
            Writer2.T(new string(buffer, offset, count));
        }

        public override void Finish()
        {
            // The row count comes from Writer2.p() before Writer2.r() is called.
            RowCount = Writer2.p();
            if (Writer2 != null)
            {
                Writer2.r();
            }
        }
    }

    /// <summary>
    /// Base pipeline step with empty hooks and a ShouldProcess that returns true. Its two
    /// constructor flags set what AllowsEmptyRows and RequiresRows report, unless a subclass
    /// computes them from its own state.
    /// </summary>
    internal abstract class RowProcessor : IPipelineStep
    {
        // Fields
        private bool allowsEmptyRows;
        private bool requiresRows;

        // Methods
        public abstract void ProcessRow(IRecord p0);

        public RowProcessor()
            : this(false, false)
        {
        }

        /// <summary>
        /// SchemaBuilder passes (false, true) and EmptyRowsHandler passes (true, true). The
        /// parameterless constructor passes (false, false).
        /// </summary>
        public RowProcessor(bool allowsEmptyRows, bool requiresRows)
        {
            this.allowsEmptyRows = allowsEmptyRows;
            this.requiresRows = requiresRows;
        }

        public virtual void OnStart(IRequestMessage request)
        {
        }

        public virtual void Configure(IRequestMessage request)
        {
        }

        public virtual void OnRow(IRecord record)
        {
        }

        public virtual bool ShouldProcess()
        {
            return true;
        }

        public virtual bool AllowsEmptyRows()
        {
            return allowsEmptyRows;
        }

        public virtual bool RequiresRows()
        {
            return requiresRows;
        }
    }

    /// <summary>
    /// Configure gathers [name, value] pairs from the column metadata under "other:mirrortooutput".
    /// ProcessRow writes pair[1] as a literal value into field pair[0]; unlike ColumnAliasHandler,
    /// it does not read pair[1] from the record.
    /// </summary>
    internal class MirrorColumnHandler : RowProcessor
    {
        // Fields
        protected internal RecordList<string[]> MirrorColumns;

        // Methods
        public MirrorColumnHandler()
        {
            MirrorColumns = new RecordList<string[]>();
        }

        public override void Configure(IRequestMessage request)
        {
            EvdeFen.Sql.ColumnInfo[] columns = SqlHelper.j(request, request.UW("tablename")).E();
            for (int i = 0; i < columns.Length; i++)
            {
                // SqlHelper.r appends into MirrorColumns, so calling Configure twice adds the same
                // pairs twice.
                SqlHelper.r(columns[i], request, "other:mirrortooutput", MirrorColumns);
            }
        }

        public override void ProcessRow(IRecord record)
        {
            for (int i = 0; i < MirrorColumns.Y(); i++)
            {
                string[] pair = MirrorColumns.Y(i);
                // A pair is skipped when StringHelper.bw flags either of its parts.
                bool incomplete = StringHelper.bw(pair[0]) || StringHelper.bw(pair[1]);
                if (!incomplete)
                {
                    record.De(pair[0], pair[1]);
                }
            }
        }
    }

    /// <summary>
    /// The first row processed builds the ordinal map, and every later row clears the headerRow and
    /// pushDummy flags. Each processed row, the first one included, is given the map through NR.
    /// </summary>
    internal class HeaderRowHandler : RowProcessor
    {
        // Fields
        private bool hasHeader;
        private bool pushDummy;
        private bool headerRow;
        private KeyValueMap<string, int> columnOrdinals;

        // Methods
        public HeaderRowHandler()
        {
            columnOrdinals = new KeyValueMap<string, int>();
        }

        public override void Configure(IRequestMessage request)
        {
            hasHeader = StringHelper.tr(request.UW("header"), false);
            pushDummy = StringHelper.tr(request.UW("transform:pushdummy"), false);
        }

        public override void ProcessRow(IRecord record)
        {
            // The map is empty only before the first row, so that row is read as the header.
            if (columnOrdinals.O() == 0)
            {
                headerRow = true;
                int ordinal = 0;
                // "rows@next" always takes ordinal 0, so the header's own names start at 1.
                // Example: the values "Id", Hfb{"A","B"} and null map to Id 1, A 2, B 3 and "" 4.
                columnOrdinals.p("rows@next", ordinal++);
                foreach (object item in record.Us())
                {
                    // A null header cell is stored under the empty name so that it still uses up
                    // an ordinal.
                    if (item == null)
                    {
                        columnOrdinals.p("", ordinal++);
                    }
                    else if (item is Hfb)
                    {
                        foreach (object name in (Hfb)item)
                        {
                            columnOrdinals.p((string)name, ordinal++);
                        }
                    }
                    else
                    {
                        columnOrdinals.p((string)item, ordinal++);
                    }
                }
            }
            else
            {
                headerRow = false;
                pushDummy = false;
            }
            record.NR(columnOrdinals);
        }

        public override bool ShouldProcess()
        {
            // Depends only on the "header" setting, which defaults to false.
            return hasHeader;
        }

        public override bool RequiresRows()
        {
            // True only while the last row processed was the header row; AllowsEmptyRows below
            // follows the same rule.
            return headerRow;
        }

        public override bool AllowsEmptyRows()
        {
            return headerRow;
        }

        public override void OnStart(IRequestMessage request)
        {
            // pushDummy is still set only if no row after the header has been processed. Example:
            // a map of five entries, "rows@next" included, adds an Hfb of five "a" values through
            // NG. If no row was processed, the Hfb is empty.
            if (pushDummy)
            {
                Hfb dummyRow = new Hfb();
                for (int i = 0; i < columnOrdinals.Count; i++)
                {
                    dummyRow.Add("a");
                }
                request.Uo().NG(dummyRow);
            }
        }
    }

    /// <summary>
    /// Configure lists the columns whose "iscurrency" extra info is true under StringHelper.tr.
    /// ProcessRow then removes currency symbols and '%' from those fields, so "€12.5" becomes
    /// "12.5".
    /// </summary>
    internal class CurrencyStripper : RowProcessor
    {
        // Fields
        internal static int[] columnIndices;
        private ItemList<string> currencyColumns;

        // Methods
        public CurrencyStripper()
        {
            currencyColumns = new ItemList<string>();
        }

        public override void Configure(IRequestMessage request)
        {
            // Takes the column array straight from SqlHelper.I, whereas the other processors call
            // E() on the result of SqlHelper.j.
            EvdeFen.Sql.ColumnInfo[] columns = SqlHelper.I(request, request.UW("tablename"));
            for (int i = 0; i < columns.Length; i++)
            {
                EvdeFen.Sql.ColumnInfo column = columns[i];
                if (StringHelper.tr(column.GetExtraInfo("iscurrency"), false))
                {
                    currencyColumns.Add(column.GetColumnName());
                }
            }
        }

        public override void ProcessRow(IRecord record)
        {
            ItemEnumerator<string> enumerator = currencyColumns.S();
            try
            {
                while (enumerator.MoveNext())
                {
                    string column = enumerator.get_Current();
                    // Fields that UJ returns as null are left alone; empty strings are still
                    // passed through.
                    if (record.UJ(column) != null)
                        record.De(column, RecordTransforms.RemoveCurrencySymbols(record.UJ(column)));
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    ((IDisposable)enumerator).Dispose();
                }
            }
        }
    }

    /// <summary>
    /// For each column whose "other:isInsideAggregate" value splits on "_" into a source and a
    /// field, ProcessRow parses the source column's text and copies that field into the column.
    /// ShouldProcess is false when there are no such columns, so rows skip this step.
    /// </summary>
    internal class JsonColumnMapper : RowProcessor
    {
        // Fields
        protected internal RecordList<string[]> JsonColumns;
        internal sl XmlBuilder;

        // Methods
        public JsonColumnMapper()
        {
            JsonColumns = new RecordList<string[]>();
        }

        public override void Configure(IRequestMessage request)
        {
            sei builderSource = new sei();
            // One sl is built in Configure and reused for every row.
            XmlBuilder = new sl(builderSource.E());
            XmlBuilder.V(false);
            EvdeFen.Sql.ColumnInfo[] columns = SqlHelper.j(request, request.UW("TableName")).E();
            for (int i = 0; i < columns.Length; i++)
            {
                EvdeFen.Sql.ColumnInfo column = columns[i];
                if (!StringHelper.bw(column.GetExtraInfo("other:isInsideAggregate")))
                {
                    // StringHelper.ts splits the metadata value on "_". The first piece names the
                    // source column and the second names the field read from the parsed content.
                    // Example: "Details_price" reads "price" out of the Details column.
                    string[] parts = StringHelper.ts(column.GetExtraInfo("other:isInsideAggregate"), "_");
                    string sourceColumn = parts[0];
                    string jsonField = parts[1];
                    JsonColumns.Add(new string[] { column.GetColumnName(), sourceColumn, jsonField });
                }
            }
        }

        public override void ProcessRow(IRecord record)
        {
            for (int i = 0; i < JsonColumns.Y(); i++)
            {
                string[] mapping = JsonColumns.Y(i);
                if (!StringHelper.bw(record.UJ(mapping[1])))
                {
                    // Each row's source text is parsed again into the same builder under "/json",
                    // and only the first item returned by j() is read.
                    XmlBuilder.x(record.UJ(mapping[1]), "/json");
                    record.De(mapping[0], XmlBuilder.j().bW(0).UJ(mapping[2]));
                }
            }
        }

        public override bool ShouldProcess()
        {
            return JsonColumns.Y() != 0;
        }
    }

    /// <summary>
    /// Profiles the values of up to scanDepth rows through typeDetector and remembers each name's
    /// ordinal from UC(). OnStart then writes one column-description row per detected name, and the
    /// primary key, if one is given, comes first.
    /// </summary>
    internal class SchemaBuilder : RowProcessor
    {
        // Fields
        private KeyValueMap<string, int> columnOrdinals;
        private bO typeDetector;
        private int scanDepth;
        private int rowsScanned;
        private string tableName;
        private string primaryKey;
        private bool useSimpleNames;
        private string typeDetectionScheme;

        // Methods
        public SchemaBuilder()
            : base(false, true)
        {
            columnOrdinals = new KeyValueMap<string, int>();
        }

        public override void Configure(IRequestMessage request)
        {
            typeDetector = new bO();
            // RowScanDepth defaults to 100 when it is missing or not read as a number by
            // StringHelper.tK.
            scanDepth = StringHelper.tK(request.UW("RowScanDepth"), 100);
            rowsScanned = 0;
            tableName = request.UW("TableName");
            useSimpleNames = StringHelper.tr(request.UW("UseSimpleNames"), false);
            primaryKey = StringHelper.tO(request.UW("PrimaryKey"), "");
            typeDetectionScheme = request.UW("TypeDetectionScheme");
            string culture = request.UW("culture");
            if (!StringHelper.bw(culture))
            {
                typeDetector.d(culture);
            }
        }

        public override void OnRow(IRecord record)
        {
            // Counts every row. With the default depth of 100, ShouldProcess is true while the
            // count is 0 through 100 and becomes false when it reaches 101.
            rowsScanned++;
        }

        public override void ProcessRow(IRecord record)
        {
            string[] names = record.UK();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                // Only non-blank names present in the UC() map are profiled. A later row
                // overwrites the stored ordinal.
                if (record.UC().ContainsKey(name) && !StringHelper.bw(name))
                {
                    columnOrdinals.p(name, (int)record.UC()[name]);
                    typeDetector.E(name, record.UJ(name));
                }
            }
        }

        public override bool ShouldProcess()
        {
            return rowsScanned <= scanDepth;
        }

        public override void OnStart(IRequestMessage request)
        {
            // If the output record already holds values, they are profiled before the columns are
            // written.
            if (request.Uo().Us().Count > 0)
            {
                ProcessRow(request.Uo());
            }
            if (!StringHelper.bw(primaryKey))
            {
                // The key column is written first with type "string", and WriteColumn gives it
                // ordinal 1.
                bN keyColumn = new bN(primaryKey);
                keyColumn.l("string");
                WriteColumn(request, keyColumn, 1);
            }
            string[] names = StringHelper.Fg(typeDetector.j().f());
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                // Skips the "rows@next" marker that HeaderRowHandler inserts, and skips the key
                // column, which has already been written.
                if (!(StringHelper.tH(name, "rows@next") || StringHelper.tH(name, primaryKey)))
                {
                    WriteColumn(request, typeDetector.O().j(name), columnOrdinals.j(name));
                }
            }
        }

        /// <summary>
        /// Each call clears the output record with Ux(null), fills one description row and calls
        /// Ub. A TypeDetectionScheme of "none" forces "string" before the checks for unknown and
        /// currency, so nothing can change it after that.
        /// </summary>
        private void WriteColumn(IRequestMessage request, bN column, int ordinal)
        {
            request.Uo().Ux(null);
            string dataType = StringHelper.tH(typeDetectionScheme, "none") ? "string" : column.O();
            string columnName = useSimpleNames ? StringHelper.by(column.u()) : column.u();
            // A column matching the primary key always gets ordinal 1 and IsKey "true", whatever
            // ordinal the caller passed.
            if (StringHelper.tH(columnName, primaryKey))
            {
                request.eQ("ColumnName", columnName);
                ordinal = 1;
                request.eQ("IsKey", "true");
            }
            else
            {
                request.eQ("IsKey", "false");
            }
            request.eQ("Ordinal", string.Concat(ordinal));
            request.eQ("other:Ordinal", string.Concat(ordinal));
            request.eQ("ColumnName", columnName);
            request.eQ("TableName", tableName);
            // "unknown" becomes "string". "currency" becomes "decimal", and the column is also
            // flagged with "other:iscurrency" set to "true".
            if (TextMatcher.X(dataType, "unknown"))
            {
                dataType = "string";
            }
            else
            {
                if (TextMatcher.X(dataType, "currency"))
                {
                    dataType = "decimal";
                    request.eQ("other:iscurrency", "true");
                }
            }
            request.eQ("DataTypeName", dataType);
            request.eQ("IsReadOnly", "false");
            request.eQ("Description", "autogenerated.");
            request.Ub();
        }
    }

    /// <summary>
    /// Marks a row empty when it has no field names. ShouldProcess and RequiresRows are true only
    /// for such a row when showemptyrows is off. ProcessRow does nothing. Example: showemptyrows
    /// false and a row with zero names gives true; a row with fields, or showemptyrows true, gives
    /// false.
    /// </summary>
    internal class EmptyRowsHandler : RowProcessor
    {
        // Fields
        private bool isEmptyRow;
        private bool showEmptyRows;

        // Methods
        public EmptyRowsHandler()
            : base(true, true)
        {
        }

        public override void Configure(IRequestMessage request)
        {
            showEmptyRows = StringHelper.tr(request.UW("showemptyrows"), false);
        }

        public override void OnRow(IRecord record)
        {
            isEmptyRow = record.UK().Length == 0;
        }

        public override void ProcessRow(IRecord record)
        {
        }

        public override bool ShouldProcess()
        {
            return isEmptyRow && !showEmptyRows;
        }

        public override bool RequiresRows()
        {
            return ShouldProcess();
        }
    }

    /// <summary>
    /// Remembers the key of the last processed row. OnStart puts that key into a next-page URL and
    /// hands the URL to the "pageprovider" object.
    /// </summary>
    internal class PagingHandler : RowProcessor
    {
        // Fields
        internal bool IsPaged;
        private string lastKey;
        private string keyAttribute;
        private string urlParameter;
        private int pageSize;
        private int rowCount;
        private static string PageSizeKey = "transform:pageSize";

        // Methods
        public PagingHandler()
        {
            // Configure later sets this to the opposite of isSingleRow, and OnRow overwrites it on
            // every row.
            IsPaged = true;
        }

        public override void Configure(IRequestMessage request)
        {
            keyAttribute = StringHelper.tO(request.UW("KeyAttr"), "Id");
            urlParameter = request.UW("UrlParam");
            rowCount = 0;
            // When transform:pageSize is absent, pageSize is -1.
            pageSize = StringHelper.tK(request.UW(PageSizeKey), -1);
            IsPaged = StringHelper.tr(request.UW("isSingleRow"), false) == false;
        }

        public override void OnRow(IRecord record)
        {
            // Increments rowCount first and then compares it. With pageSize 3, rows 1 and 2 give
            // false and rows from 3 on give true. With the default of -1, the result is true from
            // the first row, so isSingleRow only matters before any row arrives.
            IsPaged = (rowCount = rowCount + 1) >= pageSize;
        }

        public override void ProcessRow(IRecord record)
        {
            // Updated on every processed row, so it holds the key of the latest one.
            lastKey = record.UJ(keyAttribute);
        }

        public override void OnStart(IRequestMessage request)
        {
            string url = request.UW("url");
            // Nothing is written when no key was captured. When one was, url must be non-null,
            // because IndexOf is called on it.
            if (!StringHelper.bw(lastKey))
            {
                string parameter = "&" + urlParameter + "=";
                // Example: url "/items?a=1&page=5&b=2" with UrlParam "page" matches at 10. The
                // first 16 characters, "/items?a=1&page=", are kept and the key is appended, so
                // "&b=2" is not carried over. A match at index 0 is treated as no match.
                int index = url.IndexOf(parameter);
                string nextUrl = "";
                if (index > 0)
                {
                    nextUrl = TextMatcher.l(url, 0, index + parameter.Length) + lastKey;
                }
                else
                {
                    // With no existing parameter, "&name=key" is appended to the URL as it stands.
                    nextUrl = url + parameter + lastKey;
                }
                ((ei)request.Us("pageprovider")).ey(nextUrl);
            }
        }

        public override bool ShouldProcess()
        {
            return IsPaged;
        }
    }

    /// <summary>
    /// Despite its name, it only converts values: columns whose GetDataType() returns 6 are read as
    /// long timestamps, turned into DateValue text, and stored under the output name, or otherwise
    /// the column name, in lower case.
    /// </summary>
    internal class LowercaseColumnHandler : RowProcessor
    {
        // Fields
        private RecordList<string> dateColumns;

        // Methods
        public LowercaseColumnHandler()
        {
            dateColumns = new RecordList<string>();
        }

        public override void Configure(IRequestMessage request)
        {
            EvdeFen.Sql.ColumnInfo[] columns = SqlHelper.j(request, request.UW("query:table")).E();
            for (int i = 0; i < columns.Length; i++)
            {
                EvdeFen.Sql.ColumnInfo column = columns[i];
                string columnName = column.GetColumnName();
                if (column.GetDataType() == 6)
                {
                    // The stored name is lowercased, so the record lookups in ProcessRow use the
                    // lowercase form.
                    dateColumns.Add((StringHelper.bw(column.GetExtraInfo("other:OutputName"))) ? columnName.ToLower() : column.GetExtraInfo("other:OutputName").ToLower());
                }
            }
        }

        public override void ProcessRow(IRecord record)
        {
            foreach (string column in dateColumns)
            {
                string value = record.UJ(column);
                if (!StringHelper.bw(value))
                {
                    // long.Parse throws FormatException on text that is not an integer. Blank
                    // values skip the conversion.
                    long timestamp = long.Parse(value);
                    DateValue date = DateValue.r(timestamp, true);
                    value = date.ToString();
                }
                // Also writes blank values back unchanged, so every listed column is set on every
                // row.
                record.De(column, value);
            }
        }
    }

    /// <summary>
    /// Configure keeps a [name, source] pair for every column, even one without
    /// "other:useoutputname". ProcessRow copies the value of field source into field name and skips
    /// pairs with a blank side.
    /// </summary>
    internal class ColumnAliasHandler : RowProcessor
    {
        // Fields
        private RecordList<string[]> aliases;

        // Methods
        public ColumnAliasHandler()
        {
            aliases = new RecordList<string[]>();
        }

        public override void Configure(IRequestMessage request)
        {
            EvdeFen.Sql.ColumnInfo[] columns = SqlHelper.j(request, request.UW("tablename")).E();
            for (int i = 0; i < columns.Length; i++)
            {
                EvdeFen.Sql.ColumnInfo column = columns[i];
                string[] alias = new string[2];
                alias[0] = column.GetColumnName();
                alias[1] = column.GetExtraInfo("other:useoutputname");
                aliases.Add(alias);
            }
        }

        public override void ProcessRow(IRecord record)
        {
            for (int i = 0; i < aliases.Y(); i++)
            {
                string[] alias = aliases.Y(i);
                if (!(StringHelper.bw(alias[0]) || StringHelper.bw(alias[1])))
                {
                    // Reads the source field's current value, so the result depends on what
                    // earlier steps wrote to that field.
                    record.De(alias[0], record.UJ(alias[1]));
                }
            }
        }
    }

    /// <summary>
    /// Rejects passwords longer than 16 characters and pads shorter ones with spaces to 16. The
    /// padded password is UTF-8 encoded as the AES key, and the Base64 input is decrypted in ECB
    /// mode with PKCS7 padding. Example: "abc" becomes "abc" followed by 13 spaces, which is 16
    /// bytes.
    /// </summary>
    internal class AesDecryption
    {
        // Methods
        public static byte[] DecryptBytes(string password, string encrypted)
        {
            byte[] result;
            if (password.Length > 16)
            {
                throw new Exception("The password of decrypt should be less than 16 bit.");
            }
            if (password.Length < 16)
            {
                password = PadWithChar(password, ' ', 16);
            }
            
            try
            {
                // The 16-character limit counts characters, not bytes. Non-ASCII characters can
                // make the key longer than 16 bytes, and a length AES does not accept fails inside
                // the try block.
                byte[] key = Encoding.UTF8.GetBytes(password);
                AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
                aes.Key = key;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                ICryptoTransform decryptor = aes.CreateDecryptor();
                byte[] input = Convert.FromBase64String(encrypted);
                result = decryptor.TransformFinalBlock(input, 0, input.Length);
            }
            catch (Exception ex)
            {
                // Any failure, such as bad Base64, a bad key size or a padding mismatch, is
                // rethrown as a plain Exception that carries only the original message, not the
                // original exception.
                throw new Exception("Unable to decrypt value: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Appends padChar until the length is reached, and returns a longer value unchanged.
        /// Example: ("ab", ' ', 4) gives "ab  ".
        /// </summary>
        public static string PadWithChar(string value, char padChar, int length)
        {
            string result = value;
            for (int i = value.Length; i < length; i++)
            {
                result += padChar;
            }
            return result;
        }
    }
}
