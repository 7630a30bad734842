/*
 * Declares the contracts shared across the program, with no behavior of their own. They cover
 * callback sinks for status, log, progress, certificate and parse events; request and response
 * accessors; row, column and expression contracts for query evaluation; storage, archive, checksum
 * and codec contracts; and the enums these use. Only ProductInfo holds values, so every behavior
 * comes from implementing classes, and each class must supply every member an interface lists,
 * including members inherited from base interfaces. Many sinks take a bool array, and since arrays
 * are reference objects, the callee can set an element that the caller reads after the call
 * returns.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Receives the events of one transfer. These are a header with host, port and text; integer
    /// status, message, detail and code values; a data block with subject, issuer and status
    /// strings; and progress given as direction, byte count and percent.
    /// </summary>
    internal interface IFileSink
    {
        void WriteHeader(string host, int port, string text);

        void SetStatus(int status);

        void SetMessage(int code, string message);

        void SetDetail(int code, string detail);

        /// <summary>
        /// Whatever the implementer writes into accept is visible to the caller once the call
        /// returns. An implementation that leaves the array alone hands back the caller's own
        /// initial values.
        /// </summary>
        void WriteBlock(byte[] data, string subject, string issuer, string status, bool[] accept);

        void Flush(string text);

        void SetCode(int code);

        /// <summary>
        /// Here the progress report carries no data bytes. IFileWriter and IReportWriter add a byte
        /// array to the same three values.
        /// </summary>
        void WriteRange(int direction, long bytes, int percent);
    }

    /// <summary>
    /// Has the members of IFileSink plus WriteRecord, but does not inherit from it. Its WriteRange
    /// takes an extra byte array, so a class implementing both interfaces needs two WriteRange
    /// overloads.
    /// </summary>
    internal interface IFileWriter
    {
        void WriteHeader(string host, int port, string text);

        /// <summary>
        /// Size is a long, so entries larger than int.MaxValue bytes fit. The time arrives as text,
        /// so any parsing into a date belongs to the implementer.
        /// </summary>
        void WriteRecord(string name, string path, bool isDirectory, long size, string time);

        void SetStatus(int status);

        void SetMessage(int code, string message);

        void SetDetail(int code, string detail);

        void WriteBlock(byte[] data, string subject, string issuer, string status, bool[] accept);

        void Flush(string text);

        void SetCode(int code);

        void WriteRange(int direction, long bytes, int percent, byte[] data);
    }

    /// <summary>
    /// Carries a wider event set than IFileSink. It adds a flag with text, named text and line
    /// values, an indexed name-value pair, four-string records, a six-field group with a secure
    /// flag, and options with an accept array.
    /// </summary>
    internal interface IFileReporter
    {
        void SetFlag(int code, string text);

        void WriteHeader(string host, int port, string text);

        void SetCode(int code, string text);

        void SetStatus(int status);

        void SetMessage(int code, string message);

        void WriteText(string name, string value);

        void WriteRecord(string first, string second, string third, string fourth);

        void WriteLine(string name, string value);

        void WriteIndexed(int index, string name, string value);

        /// <summary>
        /// The last parameter is a plain bool, not an array, so the implementer cannot report
        /// anything back through this call.
        /// </summary>
        void WriteFields(string name, string value, string domain, string path, string expires, bool secure);

        void SetOptions(string location, bool[] accept);

        void WriteBlock(byte[] data, string subject, string issuer, string status, bool[] accept);

        void Flush(string text);

        void SetLevel(int level);

        /// <summary>
        /// This member takes host, port and text, the same shape as WriteHeader. The direction,
        /// byte count and percent form is the separate WriteRangeData.
        /// </summary>
        void WriteRange(string host, int port, string text);

        void WriteRangeData(int direction, long bytes, int percent, byte[] data);
    }

    /// <summary>
    /// Holds status-style output: a coded message, a named on/off switch, a progress range and a
    /// label.
    /// </summary>
    internal interface IStatusSink
    {
        void SetMessage(int code, string message);

        void SetEnabled(string name, bool enabled);

        /// <summary>
        /// The byte count and percent come before the direction here, unlike the other sinks, so
        /// arguments must be reordered when code moves between interfaces. The cancel array lets
        /// the implementer signal back through its elements.
        /// </summary>
        void WriteRange(long bytes, int percent, int direction, bool[] cancel);

        void SetLabel(string label);
    }

    /// <summary>
    /// Accepts data in two shapes that share the subject, issuer and status strings. One takes a
    /// slice of a larger array; the other takes whole arrays with an end marker.
    /// </summary>
    internal interface IChunkWriter
    {
        /// <summary>
        /// The offset and length select part of data, so an implementer must touch only that range.
        /// For example, offset 4 and length 8 cover elements 4 to 11.
        /// </summary>
        void WriteBlock(byte[] data, string subject, string issuer, string status, int offset, int length);

        /// <summary>
        /// Passes the whole array, with last set on the final piece. This lets the implementer
        /// finish its output without a separate call.
        /// </summary>
        void WriteChunk(byte[] data, string subject, string issuer, string status, bool last);

        void SetMessage(int code, string message);

        void WriteRecord(string name, int code, string text, int length);

        void SetLabel(string label);
    }

    internal interface IProgressSink
    {
        void SetMessage(int code, string message);

        /// <summary>
        /// The index and last flag let an implementer tell where an event falls in a series without
        /// counting calls itself.
        /// </summary>
        void WriteEvent(int code, string name, int index, string text, bool last);
    }

    /// <summary>
    /// Combines the header, code, message, options and block members of the file sinks with title,
    /// label, level and event members.
    /// </summary>
    internal interface IReportWriter
    {
        /// <summary>
        /// SetMessage2 and SetMessage have the same signature. An implementer must still provide
        /// both names, and each may behave differently.
        /// </summary>
        void SetMessage2(int code, string message);

        void WriteHeader(string host, int port, string text);

        void SetCode(int code);

        void SetMessage(int code, string message);

        void SetDetail(int code, string detail);

        void SetTitle(string name, string value);

        void WriteIndexed(int index, string name, string value);

        void SetOptions(string location, bool[] accept);

        void WriteEvent(string name, string value, string domain, string path, string expires, bool secure);

        void WriteBlock(byte[] data, string subject, string issuer, string status, bool[] accept);

        void SetLabel(string label);

        void SetLevel(int level);

        /// <summary>
        /// WriteRecord here takes host, port and text, the same shape as WriteHeader. It has
        /// nothing in common with the WriteRecord members of IFileWriter or IReportWriter's
        /// listing-style calls.
        /// </summary>
        void WriteRecord(string host, int port, string text);

        /// <summary>
        /// This progress form includes the data bytes, matching IFileWriter.WriteRange rather than
        /// IFileSink.WriteRange.
        /// </summary>
        void WriteRange(int direction, long bytes, int percent, byte[] data);
    }

    internal interface IVisitor
    {
        void Visit(ConnectionHolder holder);
    }

    /// <summary>
    /// Each call returns a FlagHolder. Whether the instance is new or shared depends on the
    /// implementing class.
    /// </summary>
    internal interface IFactory
    {
        FlagHolder Create();
    }

    /// <summary>
    /// Holds evaluation contexts. GetItems returns a single IEvaluationContext, which is itself a
    /// list of IValue, rather than a sequence of contexts.
    /// </summary>
    internal interface IBatchCollection
    {
        void Add(IEvaluationContext context);

        void Remove(IEvaluationContext context);

        IEvaluationContext GetItems();

        /// <summary>
        /// Returns int, so the collection's size is reported up to int.MaxValue.
        /// </summary>
        int GetCount();

        void Clear();
    }

    /// <summary>
    /// Numbered from 1, so default(ReportKind), a zeroed field, or the out value of a failed
    /// Enum.TryParse falls on 0, which names no member. A switch over a value read from outside
    /// therefore needs a default branch.
    /// </summary>
    internal enum ReportKind
    {
        Summary = 0x1,
        Detail = 0x2,
        /// <summary>
        /// The values run 1 to 5 consecutively and are not bits, so Summary | Detail gives 3, which
        /// is Totals and not a combination of the two.
        /// </summary>
        Totals = 0x3,
        Errors = 0x4,
        Warnings = 0x5
    }

    /// <summary>
    /// Resolves and binds DataRow2 rows by name, with Reset and Commit as separate steps around
    /// them.
    /// </summary>
    internal interface IQueryBuilder
    {
        void Reset();

        void Commit();

        DataRow2 Resolve(string name);

        void Bind(string name, DataRow2 row);
    }

    /// <summary>
    /// Closed is 0, so a new field or default(ConnectionState2) reads as Closed. The values are
    /// plain states, not bits, and cannot be combined.
    /// </summary>
    internal enum ConnectionState2
    {
        Closed = 0x0,
        Open = 0x1,
        Connecting = 0x2,
        Executing = 0x3,
        Fetching = 0x4,
        Broken = 0x5,
        Disposed = 0x6
    }

    /// <summary>
    /// Added is 0, so a record state that is never assigned reads as Added, not Unchanged or
    /// Detached. Any code that creates records without setting a state sees them as Added.
    /// </summary>
    internal enum RecordState
    {
        Added = 0x0,
        Modified = 0x1,
        Deleted = 0x2,
        Unchanged = 0x3,
        Detached = 0x4,
        Invalid = 0x5
    }

    /// <summary>
    /// The members are consecutive integers, not bits. Shared | Exclusive gives 3, which names no
    /// member.
    /// </summary>
    internal enum LockMode
    {
        None = 0x0,
        Shared = 0x1,
        Exclusive = 0x2
    }

    /// <summary>
    /// Ascending is 0 and therefore the default. Unsorted is only in effect when a caller sets it
    /// explicitly.
    /// </summary>
    internal enum SortOrder2
    {
        Ascending = 0x0,
        Descending = 0x1,
        Unsorted = 0x2
    }

    /// <summary>
    /// Inner is 0, so a join kind that is never set reads as Inner.
    /// </summary>
    internal enum JoinKind
    {
        Inner = 0x0,
        Outer = 0x1,
        Cross = 0x2
    }

    /// <summary>
    /// Produces a DataRecord from the request context, reading the request through the given string
    /// accessor.
    /// </summary>
    internal interface IColumnResolver
    {
        DataRecord Resolve(RequestContext context, IStringAccessor accessor);
    }

    /// <summary>
    /// Extends IDataSource, so an implementer must also supply GetTable and FindColumn. C# allows
    /// the derived interface to be declared before its base.
    /// </summary>
    internal interface IExtendedTable : IDataSource
    {
        RequestOptions2 GetColumns();
    }

    /// <summary>
    /// FindColumn has the same signature and return type as IDataSource.FindColumn. A class
    /// implementing both interfaces can satisfy both with one public method.
    /// </summary>
    internal interface ISchemaLookup
    {
        void RegisterName(string name, string alias, string value);

        ResolvedTarget FindColumn(string name, int index);
    }

    /// <summary>
    /// Returns rows as a ScriptBlock and applies a filter against a request context, with no return
    /// value from the filter step.
    /// </summary>
    internal interface IRowSource
    {
        ScriptBlock GetRows();

        void Filter(RequestContext context);
    }

    /// <summary>
    /// GetTable returns another IDataSource, so sources can nest. Each level answers FindColumn
    /// with a name and an integer index.
    /// </summary>
    internal interface IDataSource
    {
        IDataSource GetTable(string name);

        ResolvedTarget FindColumn(string name, int index);
    }

    /// <summary>
    /// Full is 0, so a sync mode that is never set is treated as Full, not Incremental.
    /// </summary>
    internal enum SyncMode
    {
        Full = 0x0,
        Incremental = 0x1
    }

    /// <summary>
    /// Receives text together with a separate length, so an implementer can use fewer characters
    /// than the string holds.
    /// </summary>
    internal interface ITextSink
    {
        void WriteText(string text, int length);
    }

    /// <summary>
    /// Turns a result set and its SQL table into a ResultTable, shaped by ResultOptions.
    /// </summary>
    internal interface IRowTransformer
    {
        ResultTable Transform(EvdeFen.Sql.IResultSet results, EvdeFen.Sql.SqlTable table, ResultOptions options);
    }

    /// <summary>
    /// Looks up OperationInfo by request context, toggles a context's active state, and removes
    /// entries by name.
    /// </summary>
    internal interface IRecordStore
    {
        void Remove(string name);

        void SetActive(RequestContext context, bool active);

        OperationInfo GetRecord(RequestContext context);
    }

    /// <summary>
    /// Stores PropertyMap arrays under a name. Getting and setting work on the whole array, not
    /// single entries.
    /// </summary>
    internal interface IParameterBag
    {
        PropertyMap[] GetParameters(string name);

        void SetParameters(string name, PropertyMap[] parameters);
    }

    /// <summary>
    /// Because delegates are multicast, invoking a combined RowFilterHandler returns only the last
    /// subscriber's bool. The earlier results are discarded.
    /// </summary>
    internal delegate bool RowFilterHandler(MirorelException exception, RequestContext context);

    internal interface IRowCommitter
    {
        void Commit(RequestContext context);
    }

    internal interface IExpressionWriter
    {
        void WriteExpression(ElementNode node);
    }

    /// <summary>
    /// Builds script text from request contexts and code-builder clauses, then returns the
    /// accumulated result through ToText.
    /// </summary>
    internal interface IScriptBuilder
    {
        void Append(RequestContext context);

        void AppendClause(CodeBuilder builder);

        string ToText();
    }

    internal interface IEventTarget
    {
        void Handle(RequestContext context, DataRecord record);
    }

    /// <summary>
    /// Inherits Handle from IEventTarget and adds Begin, Apply and End. Every implementer supplies
    /// all four, while callers holding only IEventTarget can reach just Handle.
    /// </summary>
    internal interface IExtendedEventTarget : IEventTarget
    {
        void Begin(RequestContext context);

        /// <summary>
        /// Apply receives the exception alongside the context, so an implementer can react to a
        /// failure without catching it itself.
        /// </summary>
        void Apply(RequestContext context, MirorelException exception);

        void End(RequestContext context);
    }

    internal interface ISizeLimited
    {
        void SetLimit(int limit);
    }

    /// <summary>
    /// A multicast RecordAction runs its subscribers in turn. An exception from one stops the rest
    /// from running.
    /// </summary>
    internal delegate void RecordAction(RequestContext context);

    /// <summary>
    /// Extends FileService, so implementers also supply its stream, move, delete, directory, name
    /// and size members. Most members here take a path plus a name, while Rename and Copy take one
    /// source and one target string.
    /// </summary>
    internal interface IStorage : FileService
    {
        void Write(string path, string name, string content);

        void Rename(string source, string target);

        void Copy(string source, string target);

        /// <summary>
        /// Returns an array, so an empty folder or no match can come back as an empty array. The
        /// mask and options are passed as raw strings for the implementer to interpret.
        /// </summary>
        FileEntry[] ListFiles(string path, string mask, string options);

        bool Exists(string path, string name);

        string ReadText(string path, string name);

        string ReadAll(string path);

        /// <summary>
        /// Differs from Write only by name in its signature. Both take path, name and content, so
        /// the difference lies in the implementing class.
        /// </summary>
        void Append(string path, string name, string content);
    }

    /// <summary>
    /// Writes a response: attributes, named values, keys, text, footers and raw bytes, plus length,
    /// position, flag and open-state queries. It also carries the short-named response members
    /// described further down.
    /// </summary>
    internal interface IStreamWriter
    {
        void WriteAttribute(string name, string value);

        void SetValue(string name, string value);

        void Reset();

        void SetCode(int code, string text);

        bool IsOpen();

        void SetLength(int length);

        int GetPosition();

        void WriteText(string text);

        void WriteKey(string key);

        void WriteFooter(string text);

        /// <summary>
        /// Uses the buffer, offset, count parameter order of Stream.Write. Callers pass the start
        /// index and the number of bytes rather than an end index.
        /// </summary>
        void WriteBytes(byte[] buffer, int offset, int count);

        void SetFlag(bool flag);

        string GetText();

        // the response as the script elements write it: status code, status with text, end,
        // redirect, header, buffering, content type, charset, raw bytes
        int I();

        /// <summary>
        /// GetStatusCode and SetStatusCode form an explicit get and set pair over an int status
        /// code, declared as methods rather than a property.
        /// </summary>
        int GetStatusCode();

        void SetStatusCode(int code);

        void n(int code);

        void c(int code, string text);

        void r();

        void F(string path);

        string L();

        void L(string name, string value);

        bool U();

        void g(bool buffered);

        void W(string contentType);

        void k(string charset);

        void y(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// Reads and reshapes request strings. Most members return a string or string array;
    /// GetMetadata alone returns a ByteStream2, and SetValue is the only member with no return
    /// value.
    /// </summary>
    internal interface IStringAccessor
    {
        bool IsEmpty();

        bool HasKey(string key);

        string GetRaw();

        string[] GetArray();

        /// <summary>
        /// Trim, Format, Decode, Escape, Encode and Resolve each take one string and return one.
        /// Callers must use the returned value, because .NET strings cannot be changed in place.
        /// </summary>
        string Trim(string text);

        string GetValue();

        string[] GetParts();

        string Format(string text);

        string GetHeader();

        string GetName();

        string GetId();

        string Decode(string text);

        string[] GetFields();

        /// <summary>
        /// Returns int, so the count is limited to int.MaxValue. An empty source would be expected
        /// to give 0, though the interface cannot enforce that.
        /// </summary>
        int GetCount();

        string GetCode();

        string GetOwner();

        string GetText();

        string GetKey();

        /// <summary>
        /// The only member that hands back a ByteStream2 instead of text.
        /// </summary>
        ByteStream2 GetMetadata();

        string Escape(string text);

        string[] GetItems();

        string[] SplitKeys(string text);

        string Encode(string text);

        string Resolve(string text);

        string[] GetNames();

        string[] GetSegments();

        string GetLabel();

        string GetDescription();

        void SetValue(string value);

        // the request as the script elements read it: a header, a server variable (or the header
        // names), a query parameter, the query text, the URL, the path, the script path, the HTTP
        // method, the client address, the query and form keys, the posted data and its size
        string F(string name);

        string u(string name);

        string[] u();

        string w(string name);

        string GetVariable(string name);

        string D();

        string c();

        string N();

        string i();

        string h();

        string o();

        string[] P();

        string j();

        long a();
    }

    /// <summary>
    /// Links one record to a key, a path, the request reader, the response writer and a schema
    /// writer. One view gives script code access to all of them.
    /// </summary>
    internal interface IRecordView
    {
        string GetKey();

        IStringAccessor GetSource();

        /// <summary>
        /// The IStreamWriter returned here is the same contract that carries the response-writing
        /// members, so writes through it go to whatever response that writer wraps.
        /// </summary>
        IStreamWriter GetWriter();

        ISchemaWriter GetSchema();

        // the signed-in user, and whether the user is in a role
        string s();

        bool s(string role);

        string GetPath();

        bool IsValid();

        /// <summary>
        /// Takes a path and answers with a bool. The path matching rules belong to the implementer.
        /// </summary>
        bool HasPath(string path);

        string Pad(string text);
    }

    /// <summary>
    /// Keeps named string values. GetNames lists the names and Lookup and SetName read and write
    /// one value each.
    /// </summary>
    internal interface ISchemaWriter
    {
        string[] GetNames();

        string Lookup(string name);

        void SetName(string name, string value);
    }

    /// <summary>
    /// Registers IDisposer handlers under names, looks them up again, and clears them through
    /// Reset.
    /// </summary>
    internal interface IPageHandler
    {
        void Register(string name, IDisposer handler);

        IDisposer GetHandler(string name);

        void Reset();
    }

    /// <summary>
    /// Maps one name to another and lists the known schema names in an ItemList.
    /// </summary>
    internal interface INameMapper
    {
        string MapName(string name);

        ItemList<string> ListSchemaNames();
    }

    internal interface ITransformListener
    {
        void OnStart(EvdeFen.Sql.TransformEventArgs args);

        void OnEnd(EvdeFen.Sql.TransformEventArgs args);
    }

    internal interface IMessageSink
    {
        void Post(string message);
    }

    internal interface ICounter
    {
        int Count();
    }

    /// <summary>
    /// Returns an array, so one query can be rewritten into several queries, or into none when the
    /// array is empty.
    /// </summary>
    internal interface IQueryRewriter
    {
        EvdeFen.Sql.SQLQuery[] Rewrite(ConnectionBase connection, EvdeFen.Sql.SQLQuery query);
    }

    /// <summary>
    /// Not System.IDisposable, so an IDisposer cannot be used in a using statement. Callers must
    /// call Dispose themselves, for example in a finally block.
    /// </summary>
    internal interface IDisposer
    {
        void Dispose();
    }

    internal interface IPlanBuilder
    {
        /// <summary>
        /// Builds a StatementBase from the connection, an integer mode and the statement text.
        /// </summary>
        StatementBase BuildPlan(ConnectionBase connection, int mode, string text);
    }

    internal interface IKeyComposer
    {
        string Compose(string first, string second);
    }

    internal interface IWaitable
    {
        void Wait(string name, int timeout);
    }

    /// <summary>
    /// Get and set pairs for name, value kind and column info. SetValues has no matching getter, so
    /// the values can only be supplied, not read back through this interface.
    /// </summary>
    internal interface IColumnDescriptor
    {
        string GetName();

        ProviderHelper.ValueKind GetView();

        EvdeFen.Sql.ColumnInfo GetInfo();

        void SetName(string name);

        void SetView(ProviderHelper.ValueKind kind);

        void SetInfo(EvdeFen.Sql.ColumnInfo info);

        void SetValues(ItemList<string> values);
    }

    internal interface IValueResolver
    {
        ByteStream2 Resolve(ConnectionBase connection, EvdeFen.Sql.ColumnInfo column, DataRow2 row);
    }

    /// <summary>
    /// Pairs a plain Flush with FetchRetrying, which returns the fetched rows as an ItemList.
    /// </summary>
    internal interface IFlushable
    {
        void Flush();

        ItemList<DataRow2> FetchRetrying();
    }

    internal interface IFormulaFactory
    {
        EvdeFen.Sql.IFormula CreateFormula(string text);

        EvdeFen.Sql.SqlValue CreateValue(string text);
    }

    internal interface ICloseable
    {
        void Close();
    }

    /// <summary>
    /// Has Reset, MoveNext and a current value like an enumerator but no GetEnumerator. foreach
    /// cannot loop over an IQueryCursor directly, and callers drive MoveNext themselves.
    /// </summary>
    internal interface IQueryCursor
    {
        void Reset();

        bool MoveNext();

        ColumnInfoCollection GetCurrent();

        ItemList<DataRow2> FetchRows();

        ItemList<DataRow2> GetSchemaRows();
    }

    /// <summary>
    /// Severity rises with the numeric value, so relational tests work. For example, level &gt;=
    /// ErrorLevel.Warning is true for Warning, Error and Fatal, and false for None and Info.
    /// </summary>
    internal enum ErrorLevel
    {
        None = 0x0,
        Info = 0x1,
        Warning = 0x2,
        Error = 0x3,
        Fatal = 0x4
    }

    internal interface ITextFormatter
    {
        string Format(string text);
    }

    /// <summary>
    /// Each named value above None is one bit, so values combine. For example, ReadOnly | Archive
    /// is 0x5 and Hidden | Compressed is 0xA.
    /// </summary>
    [Flags]
    internal enum FileAttributes2
    {
        /// <summary>
        /// None is 0, so attributes.HasFlag(None) is true for every value. A test for no attributes
        /// has to compare with None using ==.
        /// </summary>
        None = 0x0,
        ReadOnly = 0x1,
        Hidden = 0x2,
        Archive = 0x4,
        Compressed = 0x8
    }

    /// <summary>
    /// WriteChars takes a whole array, while WriteCharRange writes only count characters starting
    /// at offset.
    /// </summary>
    internal interface ICharWriter
    {
        void WriteChars(char[] buffer);

        void WriteCharRange(char[] buffer, int offset, int count);

        void Flush();

        void Close();
    }

    internal interface ILogWriter
    {
        void WriteLog(string text);

        void ClearLog();
    }

    /// <summary>
    /// Value is typed object, so a value type stored here is boxed on set and has to be cast back
    /// on get.
    /// </summary>
    internal interface IValueHolder
    {
        object Value { get; set; }
    }

    internal interface IPathWriter
    {
        void WritePath(string path);
    }

    /// <summary>
    /// This two-argument Equals differs in arity from object.Equals(object), so it neither
    /// overrides nor hides it. A one-argument Equals call on an implementer still reaches
    /// object.Equals.
    /// </summary>
    internal interface IColumnComparer
    {
        bool Equals(EvdeFen.Sql.SqlColumn first, EvdeFen.Sql.SqlColumn second);
    }

    /// <summary>
    /// Builds an SQL expression for a column and separately reports whether the column counts as a
    /// key.
    /// </summary>
    internal interface IColumnExpressionBuilder
    {
        EvdeFen.Sql.SqlExpression BuildExpression(EvdeFen.Sql.SqlColumn column);

        bool IsKey(EvdeFen.Sql.SqlColumn column);
    }

    /// <summary>
    /// The same arity rule as IColumnComparer applies: this Equals stands beside object.Equals, not
    /// in place of it.
    /// </summary>
    internal interface ITableComparer
    {
        bool Equals(EvdeFen.Sql.SqlTable first, EvdeFen.Sql.SqlTable second);
    }

    /// <summary>
    /// Visits SQL columns and cross applies while answering distinct and alias questions.
    /// VisitCrossApply returns a bool for the caller to act on.
    /// </summary>
    internal interface ISqlVisitor
    {
        void SetFlag(bool flag);

        bool IsDistinct();

        bool HasAlias();

        string GetAlias(string name);

        EvdeFen.Sql.SqlColumnDefinition VisitColumn(EvdeFen.Sql.SqlColumn column);

        bool VisitCrossApply(EvdeFen.Sql.SqlCrossApply crossApply);
    }

    /// <summary>
    /// HasNext takes no result set, while ReadValue and ReadText do, so an implementer must track
    /// its position on its own.
    /// </summary>
    internal interface IResultReader
    {
        bool HasNext();

        object ReadValue(EvdeFen.Sql.IResultSet results, int index);

        string ReadText(EvdeFen.Sql.IResultSet results);

        EvdeFen.Sql.ColumnInfo GetInfo();
    }

    /// <summary>
    /// None is 1, not 0, so default(CacheLevel) or a zeroed field holds 0, which is not None and
    /// names no member. A test against None misses levels that were never set.
    /// </summary>
    internal enum CacheLevel
    {
        None = 0x1,
        Memory = 0x2,
        Disk = 0x3,
        Shared = 0x4,
        Remote = 0x5
    }

    /// <summary>
    /// Inherits IDisposable, so implementers supply Dispose and instances can be used in a using
    /// statement.
    /// </summary>
    internal interface IStreamCodec : IDisposable
    {
        bool CanRead { get; }

        int BlockSize { get; }

        int OutputBlockSize { get; }

        /// <summary>
        /// Writes its result into a caller-supplied output array starting at outputOffset and
        /// returns an int. Process instead returns its result as an array.
        /// </summary>
        int Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        byte[] Process(byte[] input, int offset, int count);
    }

    /// <summary>
    /// Adds buffer access to IStreamCodec. Listing IDisposable again is redundant, because
    /// IStreamCodec already inherits it.
    /// </summary>
    internal interface IBufferedCodec : IStreamCodec, IDisposable
    {
        byte[] GetBuffer();

        void SetBuffer(byte[] buffer);
    }

    /// <summary>
    /// These are const strings, so the compiler copies them into every calling assembly. Changing
    /// them has no effect on callers until those callers are rebuilt.
    /// </summary>
    internal static class ProductInfo
    {
        public const string Version = "19.0.7040.0";

        public const string Vendor = "EvdeFen";

        public const string Product = "DrabeDex";
    }

    internal interface IStatusCallback
    {
        void OnStatus(int code, string message);
    }

    /// <summary>
    /// Receives tokens, values, indexed entries, comments and warnings as strings, one call per
    /// item.
    /// </summary>
    internal interface IJsonHandler
    {
        void OnValue(string value);

        void OnEndToken(string token);

        void HandleIndex(int index, string text);

        void HandleComment(string text);

        void HandleWarning(string text);

        void OnStartToken(string token);
    }

    /// <summary>
    /// Collects connection events: status, log, error, warning and notice codes, indexed item
    /// start, end and check, headers, received data with a byte array, and certificates.
    /// OnItemCheck and OnCertificate take accept arrays for answers back to the caller.
    /// </summary>
    internal interface IConnectionEventSink
    {
        void OnStatus(int code, string message);

        void OnLog(string host, int level, string text);

        void OnError(int code, string message);

        void OnWarning(int code, string message);

        void OnDataReceived(int index, string name, int code, string status, string text, byte[] data);

        void OnHeader(int index, string name, string value);

        void OnItemStart(int index, string name, int code, string text);

        void OnItemEnd(int index, string name, int code, string text);

        void OnItemCheck(int index, string name, int code, string text, bool[] accept);

        void OnNotice(int code, string message);

        void OnFailure(int code, string message);

        void OnCertificate(byte[] data, string subject, string issuer, string status, bool[] accept);

        void OnMessage(string text);
    }

    /// <summary>
    /// Every member takes a host string first, so a single handler can tell apart events coming
    /// from different hosts.
    /// </summary>
    internal interface IHttpEventHandler
    {
        void OnConnected(string host, int code, string text);

        /// <summary>
        /// The accept array is the only way this handler can answer an incoming connection back to
        /// the caller.
        /// </summary>
        void OnAccepted(string host, int port, bool[] accept);

        void OnDataReceived(string host, byte[] data, bool last);

        void OnClosed(string host, int code, string text);

        void OnHeaderReceived(string host, int code, string text);

        void OnIdle(string host);

        void OnDataSent(string host, byte[] data, string subject, string issuer, string status, bool[] accept);

        void OnMessage(string host, string text);
    }

    /// <summary>
    /// Writes entries, codes, fields and flags, plus three-part, five-part and nine-part records.
    /// WriteTimed carries a long time and WriteFullRecord a long size.
    /// </summary>
    internal interface RecordSink
    {
        void WriteEntry(string host, int port, string text);

        void SetLevel(int level);

        void WriteCode(int code, string text);

        void WriteField(string name, string value);

        void WriteFlags(string name, bool[] flags);

        void WriteRecord(string first, string second, string third);

        void WriteBlock(string first, string second, string third);

        void WriteTimed(string first, string second, string third, string fourth, string fifth, long time);

        /// <summary>
        /// Takes nine arguments with seven of them plain strings, so positional mistakes compile
        /// silently. Named arguments at call sites guard against swapping them.
        /// </summary>
        void WriteFullRecord(string name, long size, string first, string second, string third, string fourth, string fifth, string sixth, string seventh);

        void WriteNote(int code, string text);

        void WriteBinary(byte[] data, string subject, string issuer, string status, bool[] accept);

        void WriteMarker(string marker);

        void WriteCount(int count);

        void WriteRange(int direction, long bytes, int percent, string text);
    }

    /// <summary>
    /// OnDataReceived passes each piece of data with a last flag, and OnCompleted marks the end of
    /// the whole operation as a separate call.
    /// </summary>
    internal interface IClientEventSink
    {
        void OnStatus(int code, string message);

        void OnLog(string host, int level, string text);

        void OnDataReceived(byte[] data, bool last);

        void OnError(int code, string message);

        void OnWarning(int code, string message);

        void OnCompleted();

        void OnCertificate(byte[] data, string subject, string issuer, string status, bool[] accept);

        void OnMessage(string text);
    }

    internal interface IListingSink
    {
        void OnError(int code, string message);

        /// <summary>
        /// Size is an int here, so entries above int.MaxValue bytes cannot be reported through this
        /// sink, unlike the long sizes elsewhere.
        /// </summary>
        void OnEntry(int index, string name, string path, int kind, int size, int flags, string time, bool isDirectory);
    }

    /// <summary>
    /// HttpBase.SetCallback takes this type, so an implementation receives the status, header,
    /// redirect, cookie, content and data events of the HTTP requests made through that client.
    /// </summary>
    internal interface IHttpEventSink
    {
        void OnStatusReceived(int code, string message);

        void OnConnectionLog(string host, int level, string text);

        void OnSending(int code, string message);

        void OnRequestComplete(int code);

        void OnErrorStatus(int code, string message);

        void OnHeaderReceived(string name, string value);

        void OnAuthLog(int code, string name, string value);

        /// <summary>
        /// The accept array lets the implementer answer a redirect back to the caller.
        /// </summary>
        void OnRedirect(string location, bool[] accept);

        void OnCookieSet(string name, string value, string domain, string path, string expires, bool secure);

        void OnContentReceived(byte[] data, string subject, string issuer, string status, bool[] accept);

        void OnMessage(string text);

        void OnRequestStarted(int code);

        void OnResponseStatus(string host, int code, string text);

        void OnDataReceived(int direction, long bytes, int percent, byte[] data);
    }

    internal interface ISegmentSink
    {
        void OnError(int code, string message);

        /// <summary>
        /// Delivers each segment with its index and name. OnEnd carries only the index, so the
        /// implementer matches it to earlier segments by that number.
        /// </summary>
        void OnSegment(int index, string name, byte[] data);

        void OnEnd(int index);
    }

    /// <summary>
    /// Handles XML parse events. Start and end elements carry namespace, local name, qualified name
    /// and an isEmpty flag, and attributes, default attributes, entities and the different
    /// whitespace kinds each have their own call.
    /// </summary>
    internal interface IXmlHandler
    {
        void OnText(string text);

        void OnComment(string text);

        void OnElementEnd(string ns, string element, string qualifiedName, bool isEmpty);

        void OnProcessingInstruction(string text);

        void OnWarning(int code, string message);

        void OnEntity(string name, string[] values);

        void OnEvdefenSection(string text);

        void OnWhitespace(string text);

        void OnSignificantWhitespace(string text);

        void OnAttribute(string name, string value);

        void OnElementStart(string ns, string element, string qualifiedName, bool isEmpty);

        void OnDefaultAttribute(string name, string value);
    }

    internal interface IErrorSink
    {
        void OnError(int code, string message);
    }

    /// <summary>
    /// Its four members have the same signatures as OnStatus, OnLog, OnError and OnWarning in
    /// IClientEventSink, so one class can satisfy both interfaces with a single set of methods.
    /// </summary>
    internal interface ILogEventSink
    {
        void OnError(int code, string message);

        void OnLog(string host, int level, string text);

        void OnStatus(int code, string message);

        void OnWarning(int code, string message);
    }

    /// <summary>
    /// OnStartTransfer and OnEndTransfer bracket a transfer by direction, while OnTransfer and
    /// OnProgress report its progress in between.
    /// </summary>
    internal interface IRequestEventSink
    {
        void OnConnected(int code, string message);

        void OnConnectionLog(string host, int level, string text);

        void OnDisconnected(int code, string message);

        void OnEndTransfer(int direction);

        void OnError(int code, string message);

        void OnHeader(string name, string value);

        void OnLog(int level, string message, string type);

        void OnRedirect(string location, bool[] accept);

        void OnCookieSet(string name, string value, string domain, string path, string expires, bool secure);

        void OnCertificate(byte[] data, string subject, string issuer, string status, bool[] accept);

        void OnMessage(string text);

        void OnStartTransfer(int direction);

        void OnStatus(string version, int code, string text);

        void OnTransfer(int direction, long bytes, int percent, byte[] data);

        void OnProgress(int percent);
    }

    /// <summary>
    /// Has every member of IXmlHandler plus OnEvalEnd but does not inherit from it, so an
    /// ISaxHandler cannot be passed where an IXmlHandler is expected without also implementing that
    /// interface.
    /// </summary>
    internal interface ISaxHandler
    {
        void OnText(string text);

        void OnComment(string text);

        void OnElementEnd(string ns, string element, string qualifiedName, bool isEmpty);

        void OnProcessingInstruction(string text);

        void OnWarning(int code, string message);

        void OnEntity(string name, string[] values);

        void OnEvdefenSection(string text);

        void OnWhitespace(string text);

        void OnSignificantWhitespace(string text);

        void OnAttribute(string name, string value);

        void OnElementStart(string ns, string element, string qualifiedName, bool isEmpty);

        void OnDefaultAttribute(string name, string value);

        void OnEvalEnd(string text);
    }

    /// <summary>
    /// Stores entries with values, blocks, properties, flags, users and imported records. Rename
    /// and remove take a code and a name rather than an old and new name pair.
    /// </summary>
    internal interface IEntryStore
    {
        void OnEntryChanged(int code, string name);

        void SaveValue(string name, int index, string value);

        /// <summary>
        /// The last flag on each block tells the store when an entry's data is complete.
        /// </summary>
        void WriteBlock(int index, byte[] data, bool last);

        void RemoveEntry(int code, string name);

        void RenameEntry(int code, string name);

        void SetProperty(string name, string value);

        void Reset();

        void SetFlags(string name, bool[] flags);

        void RegisterUser(string name, string value, string domain, string path, string expires, bool secure);

        void ImportRecord(byte[] data, string subject, string issuer, string status, bool[] accept);

        void LogMessage(string text);
    }

    /// <summary>
    /// Reports transfer events. OnFileInfo gives the size as a string, while OnFileEntry and
    /// OnTransfer use a long, so the two report sizes in different forms.
    /// </summary>
    internal interface ITransferEventSink
    {
        void OnBegin(int code);

        void OnStatus(int code, string message);

        void OnLog(string host, int level, string text);

        void OnError(int code, string message);

        void OnResponse(int code, string name, string value, bool last);

        void OnWarning(int code, string message);

        void OnValidate(string first, string second, string third, string fourth, bool[] accept);

        void OnFileInfo(string name, string path, string owner, string group, int mode, string size, string created, string modified, string accessed, string flags);

        void OnNotice(int code, string message);

        void OnRequest(string name, string value, string text, int code, string status);

        void OnCompleted();

        void OnCertificate(byte[] data, string subject, string issuer, string status, bool[] accept);

        void OnMessage(string text);

        void OnFileEntry(int index, string name, string path, string owner, string group, string[] values, string time, long size, bool[] accept);

        void OnAuth(string user, string method, bool[] accept);

        void OnReset();

        /// <summary>
        /// Carries both the data bytes and a cancel array, so the implementer can see each piece
        /// and ask the caller to stop.
        /// </summary>
        void OnTransfer(int direction, string name, string path, long bytes, int percent, byte[] data, bool[] cancel);
    }

    /// <summary>
    /// Numbering as System.Security.Cryptography.CipherMode, from 1; default(CipherMode2) is 0
    /// and matches no mode. The short names are the ones the cipher classes use: y the default
    /// CBC, r CFB, w OFB, f CTS.
    /// </summary>
    internal enum CipherMode2
    {
        CBC = 0x1,
        ECB = 0x2,
        OFB = 0x3,
        CFB = 0x4,
        CTS = 0x5,
        /// <summary>
        /// Cbc, Ecb, Ofb, Cfb and the one-letter names share values with the upper-case members. A
        /// switch can therefore use only one name per value, and case CBC beside case Cbc is
        /// rejected by the compiler; ToString on such a value does not guarantee which of the names
        /// it returns.
        /// </summary>
        Cbc = CBC,
        Ecb = ECB,
        Ofb = OFB,
        Cfb = CFB,
        y = CBC,
        r = CFB,
        w = OFB,
        f = CTS
    }

    /// <summary>
    /// Wraps one raw value with replacement, converted-value caching, null testing, comparison and
    /// integer type and format codes.
    /// </summary>
    internal interface IValue
    {
        object GetRawValue();

        void Replace(object value);

        void CacheConverted(object value);

        bool IsNull();

        /// <summary>
        /// Returns an int. The sign convention and the handling of nulls belong to each implementer
        /// and are not fixed by this contract.
        /// </summary>
        int CompareValues(IValue other);

        int GetTypeCode();

        int GetFormatCode();
    }

    /// <summary>
    /// Describes a joinable row source that chains to the next source through SetNextJoin and
    /// HasNextJoin. It sets offset, limit, page size and row cap through SetLimits, and moves block
    /// by block with MoveNextBlock.
    /// </summary>
    internal interface IJoinSource
    {
        void SetLimits(int offset, int limit, int pageSize, int maxRows);

        IRowSource2 AsRowSource();

        int GetOutputCount();

        void Initialize(QueryContext2 context, int index, EvdeFen.Sql.ColumnInfo[] columns);

        void CloseJoin(bool force);

        void SetNextJoin(IJoinSource next);

        void SetWatcher(EvdeFen.Sql.INextPageWatcher watcher);

        /// <summary>
        /// Returns a bool rather than void, so the caller learns whether the fetch-all setting took
        /// effect.
        /// </summary>
        bool SetFetchAll(bool fetchAll);

        int GetColumnCount2();

        EvdeFen.Sql.ColumnInfo[] GetColumnInfos();

        bool MoveNextBlock(bool first);

        bool HasNextJoin();

        IEvaluationContext AddPadding(IEvaluationContext context);

        ItemList<IEvaluationContext> JoinAll(ItemList<IEvaluationContext> rows);

        ItemList<IEvaluationContext> GetAllRows();
    }

    internal interface IFileFilter
    {
        bool Accept(FileHandle file, string pattern);
    }

    /// <summary>
    /// Repeats the list interfaces that IEvaluationContext already inherits, which changes nothing.
    /// CompareTo here is not IComparable, so List.Sort without an explicit comparer cannot use it.
    /// </summary>
    internal interface IRowList : IEvaluationContext, System.Collections.Generic.IList<IValue>, System.Collections.Generic.ICollection<IValue>, System.Collections.Generic.IEnumerable<IValue>, System.Collections.IEnumerable
    {
        int CompareTo(IRowList other);

        IRowList Clone();

        void CopyFrom(IRowList other);
    }

    internal interface IGetOperation
    {
        void PrepareGet(RequestContext3 context);

        void Execute();

        void BuildRequest();
    }

    internal interface IConfigurableOperation
    {
        void Configure(RequestContext3 context);

        void OnInitialize();

        void ResolveSchema();

        string SerializeValues(object value, string format);
    }

    /// <summary>
    /// Deletes rows: Configure2 takes the request context, BuildDeleteStatement and ExecuteDelete
    /// do the work, and per-row and batch callbacks follow the rows affected.
    /// </summary>
    internal interface IDeleteOperation
    {
        void Configure2(RequestContext3 context);

        void ExecuteDelete();

        void BuildDeleteStatement();

        void OnDeleteRows(DataRow2[] rows);

        void OnDeleteRow(DataRow2 row);

        void FinishRecord(DataRow2 row);
    }

    internal interface IRecordConfigurer
    {
        void ConfigureRecord(RequestContext3 context, EvdeFen.Sql.IDataConnection connection, DataRow2 row);

        void OnConfigured();
    }

    /// <summary>
    /// Maps columns and condition lists to SQL tables. ResolveMap groups them back per table,
    /// starting at a column offset.
    /// </summary>
    internal interface IJoinPushdown
    {
        void AddMapping(EvdeFen.Sql.SqlTable table, ColumnNode column, FlaggedList conditions, bool joinCondition);

        GroupedColumns<ColumnNode, FlaggedList> ResolveMap(EvdeFen.Sql.SqlTable table, int columnOffset);

        void Clear();
    }

    /// <summary>
    /// Inherits Write from IArchiveSink and adds SetDownstream, so an encoder can pass its output
    /// to another IArchiveSink and form a chain.
    /// </summary>
    internal interface IEncoder : IArchiveSink
    {
        void SetDownstream(IArchiveSink sink);
    }

    internal interface IDecoderStream
    {
        long Position();
    }

    internal interface IReadProgress
    {
        void OnReadProgress(long bytes, int percent);
    }

    /// <summary>
    /// Despite carrying no error member, it reports progress with data, the list of names with an
    /// accept array, per-item completion, status and skipped indexes.
    /// </summary>
    internal interface IErrorHandler
    {
        void OnProgress(byte[] data, string name, long bytes, int percent);

        void OnNames(string[] names, bool[] accept);

        void OnItemDone(string name, int index, int code, string text, bool[] accept);

        void OnStatus(int code, bool[] accept);

        void OnSkip(int index);
    }

    internal interface IArchiveSink
    {
        void Write(byte[] buffer, int offset, int count);
    }

    internal interface IWriteProgress
    {
        void OnWriteProgress(long bytes, int percent);
    }

    /// <summary>
    /// Has the same two members as IRowSink, but the two are separate types. One class can
    /// implement both with a single pair of methods.
    /// </summary>
    internal interface IRecordSink
    {
        void OnRowRead(RequestContext3 context);

        void OnRecords(ItemList<DataRow2> records);
    }

    internal interface ErrorParserBase
    {
        void OnStartElement(TextBuilder element);

        void OnEndElement(TextBuilder element, TextBuilder text);
    }

    /// <summary>
    /// An HTTP client contract. Each verb appears twice, once using the stored request URL and once
    /// taking a URL, and each returns a string; the rest are get and set pairs for request, proxy,
    /// firewall, cookie and redirect settings.
    /// </summary>
    internal interface HttpBase
    {
        /// <summary>
        /// The callback receives the client's events through the IHttpEventSink members.
        /// </summary>
        void SetCallback(IHttpEventSink callback);

        void AddFormField(string name, string value);

        void SetContent(string content, string contentType);

        void AddHeader(string name, string value);

        string Get();

        string GetUrl(string url);

        string Post();

        string PostUrl(string url);

        string Put();

        string PutUrl(string url);

        string Delete();

        string DeleteUrl(string url);

        string Head();

        string HeadUrl(string url);

        string UploadUrl(string url);

        void Reset();

        string ReadText();

        int GetStatusCode();

        string ReadStatusText();

        string ReadBodyString();

        string ReadResponse();

        /// <summary>
        /// The response can be read as text, bytes or a Stream. Whether more than one form can be
        /// read for the same response is up to the implementer.
        /// </summary>
        byte[] ReadResponseBytes();

        System.IO.Stream ReadResponseStream();

        PropertyMap GetAttachments();

        PropertyMap GetParameters();

        string GetSubmitLabel();

        string GetClientId();

        string GetHttpVersion();

        void SetHttpVersion(string version);

        string GetRequestUrl();

        void SetRequestUrl(string url);

        PropertyMap GetHeaders();

        void SetHeaders(PropertyMap headers);

        string GetUserName();

        void SetUserName(string userName);

        string GetPassword();

        void SetPassword(string password);

        string GetPayload();

        void SetPayload(string payload);

        string GetProxyServer();

        void SetProxyServer(string server);

        int GetProxyPort();

        void SetProxyPort(int port);

        string GetProxyUser();

        void SetProxyUser(string user);

        string GetProxyPassword();

        void SetProxyPassword(string password);

        string GetProxyDomain();

        void SetProxyDomain(string domain);

        string GetProxyAuthToken();

        void SetProxyAuthToken(string token);

        void SetProxySslType(string sslType);

        string GetProxySslType();

        string GetFirewallServer();

        void SetFirewallServer(string server);

        int GetFirewallPort();

        void SetFirewallPort(int port);

        void SetFirewallUser(string user);

        string GetFirewallUser();

        void SetFirewallPassword(string password);

        string GetFirewallPassword();

        string GetFirewallType();

        void SetFirewallType(string type);

        PropertyMap GetCookies();

        void SetCookies(PropertyMap cookies);

        void AddCookie(string name, string value);

        int GetTimeout();

        void SetTimeout(int timeout);

        string GetContentType();

        void SetPostData(string data);

        string GetPostData();

        void SetData(string data);

        string GetRequestBody();

        void SetIfModifiedSince(string value);

        string GetIfModifiedSince();

        bool GetFollowRedirects();

        void SetFollowRedirects(bool follow);

        string GetReferer();

        void SetReferer(string referer);
    }

    internal interface IRowSink
    {
        void OnRowRead(RequestContext3 context);

        void OnRecords(ItemList<DataRow2> records);
    }

    internal interface RowHandler
    {
        void OnStart(RequestContext3 context);

        void OnFinish(RequestContext3 context);
    }

    /// <summary>
    /// OnRowRead matches the member of the same name in IRecordSink and IRowSink, so one method can
    /// serve all three interfaces.
    /// </summary>
    internal interface ItemConsumer
    {
        void OnRowRead(RequestContext3 context);
    }

    /// <summary>
    /// A row transform with settings read from the context, per-row and apply steps, capability
    /// flags, and a completion call taking the context.
    /// </summary>
    internal interface ITransform
    {
        void ReadSettings(RequestContext3 context);

        void OnRow(DataRow2 row);

        void Apply(DataRow2 row);

        bool CanProcess();

        bool StopsOnApply();

        bool SignalsProgress();

        void Complete(RequestContext3 context);
    }

    internal interface DriverFactory
    {
        System.Type ResolveType(string name);

        object GetOptionValue(string name);
    }

    /// <summary>
    /// Combines ResponseBase with every IHttpEventSink member and adds SetHeader, so an implementer
    /// carries the whole event sink as well.
    /// </summary>
    internal interface IHttpResponseSink : ResponseBase, IHttpEventSink
    {
        void SetHeader(string name, string value);
    }

    /// <summary>
    /// A list of IValue that also offers named accessors. GetCount, GetItem, Get and GetValueAt
    /// stand beside the Count property and indexer from IList, so an implementer must keep all of
    /// them consistent.
    /// </summary>
    internal interface IEvaluationContext : System.Collections.Generic.IList<IValue>, System.Collections.Generic.ICollection<IValue>, System.Collections.Generic.IEnumerable<IValue>, System.Collections.IEnumerable
    {
        int GetCount();

        int GetDepth();

        int GetIdentity();

        IValue GetItem(int index);

        void AddItem(IValue value);

        void Prepend(IValue value);

        /// <summary>
        /// Returns a new IEvaluationContext, and GetDepth reports an integer depth next to it.
        /// </summary>
        IEvaluationContext Nest();

        int ComputeHash();

        void AppendAll(IEvaluationContext context);

        IValue Get(int index);

        IValue GetValueAt(int index);
    }

    /// <summary>
    /// A row of named, multi-valued string attributes. Most reads and writes come in a by-name form
    /// and a by-position form, each with an optional index into the values, and the contents can be
    /// swapped out as a Hashtable or an ArrayList.
    /// </summary>
    internal interface DataRow2
    {
        string GetValueAt(string name, int index);

        int GetCount(string name);

        void ClearAttribute(string name);

        string[] GetNamesWithPrefix(string prefix);

        string[] GetNames();

        string GetValue(string name);

        void SetValueAtName(string name, string value, int index);

        void SetValueAtIndex(int position, string value, int index);

        void SetAttributeValue(string name, string value);

        string GetNameOf(string name);

        void AppendValue(string name, string value);

        System.Collections.Hashtable GetHashtable();

        void SetHashtable(System.Collections.Hashtable table);

        int IndexOfName(string name);

        void SetValueWithPrefix(string name, string value);

        void SetValueList(string name, System.Collections.ArrayList values);

        void SetArrayList(System.Collections.ArrayList list);

        string GetValueByIndex(int position);

        string GetValueAtIndex(int position, int index);

        int GetCountAt(int position);

        void SetValueByIndex(int position, string value);

        bool IsIndexed();

        System.Collections.ArrayList GetArrayList();

        /// <summary>
        /// Takes a bool for case sensitivity, so lookups by name may or may not treat names that
        /// differ only in case as the same.
        /// </summary>
        void SetItemCaseSensitive(bool caseSensitive);

        void CopyFrom(DataRow2 other);
    }

    internal interface ElementFormatterBase
    {
        string GetValue(string[] names, string[] values);

        string Describe();
    }

    internal interface IRowBatchHandler
    {
        void OnRows(DataRow2[] rows);
    }

    /// <summary>
    /// The request context passed to operations. Call, async call and query members come in steps
    /// that each add one argument: name, item, callback, output, second output. Most also have a
    /// CachedQuery overload.
    /// </summary>
    internal interface RequestContext3
    {
        int GetValueCount(string name);

        DataRow2 GetInputItem();

        string GetValue(string name);

        string GetValueAt(string name, int index);

        void SetIndexedField(string name, string value, int index);

        void SetField(string name, string value);

        DataRow2 GetWorkItem();

        void PushResults();

        void RemoveValue(string name);

        DataRow2 CreateItem();

        void PushWithTitle(string name, string title);

        void CallByName(string name);

        string ResolvePath(string path);

        void CallWithItem(string name, DataRow2 item);

        void CallWithCallback(string name, DataRow2 item, EventSource callback);

        void CallWithOutput(string name, DataRow2 item, EventSource callback, DataRow2 output);

        void CallWithTwoOutputs(string name, DataRow2 item, EventSource callback, DataRow2 output, DataRow2 secondOutput);

        DataRow2 GetOutputItem();

        void CallAsync(string name);

        void CallAsyncWithItem(string name, DataRow2 item);

        void CallAsyncWithCallback(string name, DataRow2 item, EventSource callback);

        void CallAsyncWithOutput(string name, DataRow2 item, EventSource callback, DataRow2 output);

        void CallAsyncCore(string name, DataRow2 item, EventSource callback, DataRow2 output, DataRow2 secondOutput);

        /// <summary>
        /// Returns the rows as an array, while the Call members return nothing and deliver rows
        /// through the EventSource callback.
        /// </summary>
        DataRow2[] QueryItems(string name, DataRow2 item);

        DataRow2[] QueryItemsWithOutput(string name, DataRow2 item, DataRow2 output);

        object GetContextValue(string name);

        void CallByReference(CachedQuery query);

        void CallWithItem(CachedQuery query, DataRow2 item);

        void CallWithCallback(CachedQuery query, DataRow2 item, EventSource callback);

        void CallWithOutput(CachedQuery query, DataRow2 item, EventSource callback, DataRow2 output);

        DataRow2[] QueryItems(CachedQuery query, DataRow2 item);

        DataRow2[] QueryItemsWithOutput(CachedQuery query, DataRow2 item, DataRow2 output);

        object GetContextAttribute(string name);

        void SetContextAttribute(string name, object value);

        IScriptEnumerator CreateEnumerator(string name, DataRow2 item);

        IScriptEnumerator CreateEnumerator(CachedQuery query, DataRow2 item);
    }

    internal interface CachedQuery
    {
        string GetDescription();

        void Execute(RequestContext3 context);
    }

    internal interface IValueTriple
    {
        object GetFirst();

        object GetSecond();

        object GetThird();
    }

    /// <summary>
    /// Implements IEnumerable of DataRow2, so foreach works over it. It also exposes queue size,
    /// overflow policy, a timeout in seconds, and stop and abort control.
    /// </summary>
    internal interface IScriptEnumerator : System.Collections.Generic.IEnumerable<DataRow2>, System.Collections.IEnumerable
    {
        bool MoveNextAvailable();

        bool WaitForItem(int timeout);

        DataRow2 Next();

        DataRow2 Peek();

        void Attach(RequestContext3 context);

        void Stop();

        /// <summary>
        /// Takes the exception that ends the enumeration, so a consumer can be told why the rows
        /// stopped.
        /// </summary>
        void Abort(MirorelException exception);

        DataRow2 GetInfo();

        bool IsFinished();

        int GetQueueSize();

        void SetQueueSize(int size);

        int GetOverflowPolicy();

        void SetOverflowPolicy(int policy);

        int GetTimeoutSeconds();

        void SetTimeoutSeconds(int seconds);
    }

    internal interface LogService
    {
        void LogException(System.Exception exception);

        void LogMessage(string message);

        void Write(string category, string message);
    }

    internal interface ResponseContext
    {
        void WriteOutput(string text);

        void ExecuteQuery(string name, string query, string format);

        string FormatAttribute(string name, string[] names, string[] values);

        string FormatChildren(string name, DataRow2 item, string[] values);

        string FormatUnsupported(string name, string text, string[] values);

        DataRow2 GetItem(string name);

        void SetItem(string name, DataRow2 item);
    }

    internal interface EventSource
    {
        void AddRow(DataRow2 row);
    }

    internal interface ItemFormatter
    {
        string FormatChildren(DataRow2 item, string[] values);

        string Describe();
    }

    /// <summary>
    /// The two Query overloads differ in how rows come back: through an IRowBatchHandler in
    /// batches, or as a single array.
    /// </summary>
    internal interface IQueryService
    {
        void Query(string name, DataRow2 item, IRowBatchHandler handler);

        DataRow2[] Query(string name, DataRow2 item);
    }

    /// <summary>
    /// Stream access plus move, delete, directory, name and size. OpenRead takes a shared flag and
    /// OpenWrite an append flag.
    /// </summary>
    internal interface FileService
    {
        System.IO.Stream OpenRead(string path, string name, bool shared);

        System.IO.Stream OpenWrite(string path, string name, bool append);

        void Move(string source, string target);

        void Delete(string path);

        void CreateDirectory(string path);

        string GetFileName(string path);

        /// <summary>
        /// Returns a long, so sizes above int.MaxValue bytes are carried in full.
        /// </summary>
        long GetFileSize(string path);
    }

    internal interface FeedFormatter
    {
        string Header(DataRow2 item, string[] values);

        string FormatTable(DataRow2 item);

        string Footer();

        string Describe();
    }

    internal interface CommandParameter
    {
        string ResolveItem(string name);

        string ToDisplayString(string name, string value);

        string[] GetItemNames();

        string GetQueryName();
    }

    internal interface IParameterContext
    {
        EvdeFen.Sql.QueryParameter FindParameter(string name);

        EvdeFen.Sql.QueryParameterCollection GetParameters();

        QueryCapabilityAnalyzer GetStatement();

        int GetParameterMode();
    }

    /// <summary>
    /// Describes an expression tree node with child setting, parent and path access, and flags for
    /// correlation, distinct, grouping, windowing, aggregation and ordering. Result index and
    /// ordinal have get and set pairs, and values are read per evaluation row.
    /// </summary>
    internal interface ExpressionNode : IColumnMeta
    {
        string GetName2();

        void SetChildren(ExpressionBase left, ExpressionBase right);

        bool HasExpression();

        bool IsCorrelated();

        bool IsDistinct();

        bool IsGrouped();

        bool IsWindowed();

        bool IsAggregate();

        bool IsOrdered();

        string GetColumnAlias();

        string GetTableAlias();

        int GetResultIndex();

        void SetResultIndex(int index);

        int GetOrdinal();

        void SetOrdinal(int ordinal);

        EvdeFen.Sql.ColumnInfo GetColumnInfo(int index, int ordinal);

        void Resolve(QueryContext2 context);

        /// <summary>
        /// GetValueForRow and GetRowValue share one signature. Implementers supply both, and each
        /// may read the row differently.
        /// </summary>
        IValue GetValueForRow(IEvaluationContext row);

        IValue GetRowValue(IEvaluationContext row);

        ExpressionNode[] GetPath();

        bool IsSameAs(ExpressionNode other);

        void SetValue(IValue value);

        IValue GetNullValue();

        ExpressionNode GetParent();

        ItemList<ExpressionBase> GetChildren();
    }

    /// <summary>
    /// Joins ExpressionNode with IValue, so an expression can be evaluated and also compared,
    /// tested for null and replaced as a value.
    /// </summary>
    internal interface ExpressionBase : ExpressionNode, IColumnMeta, IValue
    {
        bool IsPseudoColumn();

        bool IsLeaf();
    }

    internal interface DigestSink
    {
        void AddInput(string name, byte[] buffer, int offset, int count);

        bool HasResult();

        void AddOutput(string name, byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// Four layer writers share the buffer, offset, count and last shape. Only the final call for
    /// each layer passes last as true.
    /// </summary>
    internal interface ICmsProcessor
    {
        void WriteDecryptionLayer(byte[] buffer, int offset, int count, bool last);

        void WriteDecompressionLayer(byte[] buffer, int offset, int count, bool last);

        void WriteSignatureLayer(byte[] buffer, int offset, int count, bool last);

        void WriteContentLayer(byte[] buffer, int offset, int count, bool last);

        void SetContentType(string contentType);
    }

    /// <summary>
    /// Inherits the notify members of CmsSettings and adds Configure with a name, a value and three
    /// bools.
    /// </summary>
    internal interface ICmsOptions : CmsSettings
    {
        void Configure(string name, string value, bool first, bool second, bool third);
    }

    internal interface CmsSettings
    {
        void NotifyError(int code, string message);

        void NotifyStatus(string name, string value, string text);

        void NotifyDetail(string name, string value);
    }

    /// <summary>
    /// A column expression that keeps its SQL table, column name, value and source expressions, row
    /// index and source location. CloneWithPosition returns a copy tied to a new position and
    /// entry.
    /// </summary>
    internal interface ColumnNode : ExpressionBase, ExpressionNode, IColumnMeta, IValue
    {
        EvdeFen.Sql.SqlTable GetTable();

        string GetColumnName();

        EvdeFen.Sql.SqlExpression GetValueExpression();

        EvdeFen.Sql.SqlExpression GetSourceExpression();

        bool IsParameter();

        int GetRowIndex();

        int GetSortOrder();

        QueryResolver.ColumnMap.ColumnEntry GetSourceLocation();

        /// <summary>
        /// Returns a TextBuilder, so calls can be chained while appending this column's SQL.
        /// </summary>
        TextBuilder AppendSql(TextBuilder builder);

        void SetTable(EvdeFen.Sql.SqlTable table);

        void SetRowIndex(int index);

        void Bind(int index, EvdeFen.Sql.ColumnInfo info);

        void SetOwner(ExpressionNode owner);

        void CopyStateFrom(ColumnNode other);

        ColumnNode CloneWithPosition(int position, QueryResolver.ColumnMap.ColumnEntry entry);
    }

    internal interface DataSink
    {
        void p(byte[] data);

        void u(byte[] data);
    }

    /// <summary>
    /// Merges the progress, name, status and skip members of IErrorHandler with the XML events of
    /// IXmlHandler. It inherits from neither, so neither interface type can stand in for it.
    /// </summary>
    internal interface IParseEventSink
    {
        void OnProgress(byte[] data, string name, long bytes, int percent);

        void OnNames(string[] names, bool[] accept);

        void OnStatus(int code, bool[] accept);

        void OnSkip(int index);

        void OnWarning(int code, string message);

        void OnText(string text);

        void OnComment(string text);

        void OnElementEnd(string ns, string element, string qualifiedName, bool isEmpty);

        void OnProcessingInstruction(string text);

        void OnEntity(string name, string[] values);

        void OnEvdefenSection(string text);

        void OnWhitespace(string text);

        void OnSignificantWhitespace(string text);

        void OnAttribute(string name, string value);

        void OnElementStart(string ns, string element, string qualifiedName, bool isEmpty);

        void OnDefaultAttribute(string name, string value);
    }

    /// <summary>
    /// Inherits all IErrorHandler members and adds OnItems with a count and the names array.
    /// </summary>
    internal interface IProgressHandler : IErrorHandler
    {
        void OnItems(int count, string[] names);
    }

    internal interface IItemProgress
    {
        /// <summary>
        /// Has the same signature as IErrorHandler.OnItemDone, so one method can serve both
        /// interfaces.
        /// </summary>
        void OnItemDone(string name, int index, int code, string text, bool[] accept);

        void OnItemProgress(string name, long bytes, int percent);
    }

    internal interface ClauseNodes
    {
        int GetCount();

        void SetCurrentIndex(int index);

        void Add(ColumnNode node);

        ItemList<ColumnNode> AsList();
    }

    /// <summary>
    /// Both parameters are typed object, so any value passes at compile time. Type checks happen
    /// inside the implementer.
    /// </summary>
    internal interface IColumnMeta
    {
        void Accept(object visitor);

        bool ReferencesExpression(object expression);
    }

    /// <summary>
    /// Write and WriteByte mirror Stream, but WriteByte takes an int. Callers pass the byte value
    /// widened to int.
    /// </summary>
    internal interface IDeflateOutput
    {
        void SetCloseOnFinish(bool finish);

        void Write(byte[] buffer, int offset, int count);

        void WriteByte(int value);

        void Flush();

        void Close();

        void SetComment(string comment);

        bool HasEntry(string name);

        void Reset();

        bool IsFinished();
    }

    /// <summary>
    /// Writes archive entries: ZipEntry headers, a compression method and switch, Zip64 use, data
    /// bytes, StartEntry and EndEntry around each entry, a comment, and truncation to a long
    /// length.
    /// </summary>
    internal interface IArchiveWriter
    {
        void SetCompressionMethod(int method);

        void SetUseZip64(bool useZip64);

        void AppendEntry(ZipEntry entry);

        void EndEntry();

        void SetCompressionEnabled(bool enabled);

        void Write(byte[] buffer, int offset, int count);

        void WriteByte(int value);

        void StartEntry();

        void Close();

        void SetComment(string comment);

        void TruncateAt(long length);
    }

    /// <summary>
    /// Generic over the result and item types, so each implementation fixes both when it declares
    /// the interface.
    /// </summary>
    internal interface IResultBuilder<TResult, TItem>
    {
        TResult Build2222(ResultSet<TItem> results, TItem item);
    }

    internal interface ICharSink
    {
        void OnChars(char[] buffer, int offset, int count);
    }

    internal interface IByteSink
    {
        /// <summary>
        /// Has the same signature as IChecksum.Update, so a checksum class can satisfy IByteSink
        /// with its existing method.
        /// </summary>
        void Update(byte[] buffer, int offset, int count);
    }

    internal interface IConnectionOptions : IClientEvents
    {
        void OnLogMessage(int level, string message);

        void OnHostKeyCheck(string host, int port, string key);

        void OnDataReceived(byte[] data, bool last);

        void OnCommandFailed(int code, string message);

        void OnStatusChanged(int code, string message);

        void OnCompleted();
    }

    internal interface PartEventSink
    {
        void OnEnd(int index);

        void OnError(int code, string message);

        void OnPart(int index, string name, byte[] data);

        void OnProgress(int percent);
    }

    /// <summary>
    /// Inherits from IClientEvents and adds log, warning, error, state, transfer and progress
    /// callbacks.
    /// </summary>
    internal interface HtmlParserSink : IClientEvents
    {
        void OnLogMessage(string host, int level, string text);

        void OnWarning(int code, string message);

        void OnError(int code, string message);

        void OnStateChanged(int state);

        void OnTransferProgress(int direction, long bytes, int percent);

        void OnProgress(int percent);
    }

    /// <summary>
    /// Identifies each event by a connection id string rather than a host, except OnAccepted, which
    /// takes host and port with an accept array for answering back.
    /// </summary>
    internal interface IServerEventSink : IServerEvents
    {
        void OnConnected(string connectionId, int code, string text);

        void OnAccepted(string host, int port, bool[] accept);

        void OnDataReceived(string connectionId, byte[] data, bool last);

        void OnClosed(string connectionId, int code, string text);

        void OnError(string connectionId, int code, string text);

        void OnIdle(string connectionId);
    }

    /// <summary>
    /// Feeds bytes through Update and reads the result either as a long or as a byte array.
    /// </summary>
    internal interface IChecksum
    {
        void Update(byte[] buffer, int offset, int count);

        byte[] GetValueBytes();

        long GetValue();
    }

    internal interface MailClientBase : IClientEvents
    {
        void OnDebugLog(string host, int level, string text);

        void OnServerResponse(int code, string message);

        void OnCommandFailed(int code, string message);

        void OnMessageCount(int count);

        void OnDataTransferred(int direction, long bytes, int percent);

        void OnProgress(int percent);
    }

    /// <summary>
    /// Every member is a Raise call. Implementers are expected to turn each one into its own event,
    /// and the parameter shapes repeat those of the HTTP sinks above.
    /// </summary>
    internal interface ParseListener : IClientEvents
    {
        void RaiseOnStatus(int code, string message);

        void RaiseOnHeader(string host, int code, string text);

        void RaiseOnData(int code, string message);

        void RaiseOnProgress(int percent);

        void RaiseOnError(int code, string message);

        void RaiseOnCookie(string name, string value);

        void RaiseOnRedirect(int code, string name, string value);

        void RaiseOnCertificate(string location, bool[] accept);

        void RaiseOnComplete(string name, string value, string domain, string path, string expires, bool secure);

        void RaiseOnCode(int code);

        void RaiseOnDetail(string host, int code, string text);

        void RaiseOnTransfer(int direction, long bytes, int percent, byte[] data);
    }
}
