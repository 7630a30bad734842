/*
 * Pages through query results using continuation tokens. PageProviderBase holds the shared state
 * and FetchRows, which caches the current page, splits off schema rows or builds column metadata
 * for stored-procedure results, and trims the page according to the mode flags.
 * SequentialPageProvider fetches one page per call and queues the token found in the last row.
 * ThreadedPageProvider has a background worker that starts requests for queued tokens in a ring of
 * slots, limited by a semaphore, while FetchNextPage reads the slots in order.
 * MultiQueryPageProvider chains providers across several queries, and ThreadPolicy decides when
 * parallel paging drops back to sequential.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace App.Messaging {
  internal abstract partial class PageProviderBase : IQueryCursor, IMessageSink {
    /// <summary>
    /// Name of both the row value and the request argument that carries the continuation token.
    /// BuildColumns never turns a value with this name into a column.
    /// </summary>
    public const string NextRowsKey = "rows@next";
    public const string PageTokenKey = "pagetoken";
    public const string IteratorIdKey = "iteratorid";
    /// <summary>
    /// Session attribute holding an IPageHandler. Its "tokenlist" handler supplies extra tokens to
    /// queue, and Reset resets it.
    /// </summary>
    public const string StateStoreKey = "statestore";
    protected internal DataAccessBase sourceFactory;
    protected internal ConnectionBase connection;
    protected internal RequestContext3 session;
    protected internal object state;
    protected internal EvdeFen.Sql.SQLQuery query;
    /// <summary>
    /// Flags checked with ResultFlags.IsStrict and IsNullable. Strict empties each page, Nullable
    /// keeps only the first row, and any other mode returns the whole page.
    /// </summary>
    protected internal int mode;
    protected internal int rowCount;
    protected internal long lastTimestamp;
    /// <summary>
    /// Set to the construction time. LogPage writes the query summary only on a page with no next
    /// token and only while this value is positive.
    /// </summary>
    protected internal long logThreshold;
    /// <summary>
    /// Once true, FetchRows skips schema handling and only skips past empty pages.
    /// </summary>
    protected internal bool exhausted;
    protected internal PropertyMap parameters;
    protected internal ColumnInfoCollection schema;
    /// <summary>
    /// Continuation tokens waiting to be fetched, taken in first-in, first-out order.
    /// </summary>
    protected internal Queue<string> pendingTokens;
    /// <summary>
    /// The current page's data rows, kept until MoveNext or Reset.
    /// </summary>
    protected internal ItemList<DataRow2> currentPage;
    /// <summary>
    /// The schema rows split off the front of the first page.
    /// </summary>
    protected internal ItemList<DataRow2> schemaRows;
    protected internal abstract ItemList<DataRow2> FetchNextPage();
    public abstract bool MoveNext();
    public abstract void Post(string tokenValue);
    /// <summary>
    /// The constructor registers the provider as the session's "pageprovider" attribute, so
    /// connectionContext must not be null.
    /// </summary>
    protected internal PageProviderBase(DataAccessBase dataAccess, ConnectionBase connection, RequestContext3 connectionContext, PropertyMap args, EvdeFen.Sql.SQLQuery query, object blob, int action) {
      sourceFactory = dataAccess;
      this.connection = connection;
      this.parameters = args;
      this.query = query;
      mode = action;
      this.session = connectionContext;
      state = blob;
      exhausted = false;
      logThreshold = Clock.CurrentTimeMillis();
      pendingTokens = new Queue<string>();
      this.session.SetContextAttribute("pageprovider", this);
    }
    public ItemList<DataRow2> GetSchemaRows() {
      return schemaRows;
    }
    public ColumnInfoCollection GetCurrent() {
      return schema;
    }
    /// <summary>
    /// A cached page is returned as it is. Otherwise a page is fetched; on the first pass the loop
    /// repeats until it gets a page with rows or there are no more pages, applying schema handling
    /// and mode trimming on each pass.
    /// </summary>
    public ItemList<DataRow2> FetchRows() {
      if (currentPage != null) {
        return currentPage;
      }
      ItemList<DataRow2> results = FetchNextPage();
      // After the first page, empty pages are skipped by calling MoveNext and fetching again,
      // until a page has rows or MoveNext returns false.
      if (exhausted) {
        while ((results == null || results.Size() == 0) && MoveNext()) {
          results = FetchNextPage();
        }
        // The result is cached in currentPage; later calls return it until MoveNext or Reset clears it.
        currentPage = results;
        return currentPage;
      }
      while (!exhausted) {
        // Checked on every pass. Column metadata is built from procedure parameters and row values
        // only when the page has no schema rows.
        bool retrieveSchema = ProviderHelper.IsStoredProcedureQuery(this.query, this.connection);
        if (ContainsSchemaRows(results)) {
          bool schemaPrepended = true;
          schemaRows = new ItemList<DataRow2>();
          ItemList<DataRow2> filteredResults = new ItemList<DataRow2>();
          for (int i = 0; i < results.Size(); i++) {
            DataRow2 row = results.Get(i);
            // Rows marked @isschema go to schemaRows until a data row appears after at least one
            // schema row. For example, S,S,D,S gives schemaRows S,S and data D,S, while D,S gives
            // schemaRows S and data D.
            if(schemaPrepended && row.GetValue("@isschema") != null) {
              schemaRows.Add(row);
            } else {
              if (schemaRows.Size() > 0) {
                schemaPrepended = false;
              }
              filteredResults.Add(row);
            }
          }
          // In Nullable mode with no data rows, currentPage is left as it was rather than set to
          // an empty list.
          if (ResultFlags.IsStrict(mode)) {
            currentPage = new ItemList<DataRow2>();
          } else if (ResultFlags.IsNullable(mode)) {
            if(filteredResults != null && filteredResults.Size() > 0) {
              ItemList<DataRow2> row = new ItemList<DataRow2>();
              row.Add(filteredResults.Get(0));
              currentPage = row;
            }
          } else {
            currentPage = filteredResults;
          }
        } else if (retrieveSchema) {
          EvdeFen.Sql.SqlTable table = null;
          // When the query has no parsed statement, the procedure name is parsed from the original
          // SQL text and the third token, if there is one, is used as the table name.
          if (this.query.GetQuery().GetStatement() == null) {
            string[] tokens = EvdeFen.Sql.ExpressionParser.ParseProcedureName(new EvdeFen.Sql.SqlTokenizer(this.query.GetQuery().GetOriginal()));
            if (tokens.Length >= 3) {
              table = new EvdeFen.Sql.SqlTable(tokens[2]);
            }
          } else {
            table = this.query.GetQuery().GetStatement().GetTable();
          }
          // If no table can be found, a table named DUMMY is used, so BuildColumns always receives
          // a name.
          if (table == null) {
            table = new EvdeFen.Sql.SqlTable("DUMMY");
          }
          schema = BuildColumns(table.GetCatalog(), table.GetSchema(), table.GetName(), results);
          if (ResultFlags.IsStrict(mode)) {
            currentPage = new ItemList<DataRow2>();
          } else if (ResultFlags.IsNullable(mode)) {
            if(results != null && results.Size() > 0) {
              ItemList<DataRow2> row = new ItemList<DataRow2>();
              row.Add(results.Get(0));
              currentPage = row;
            }
          } else {
            currentPage = results;
          }
        } else if (ResultFlags.IsStrict(mode)) {
          currentPage = new ItemList<DataRow2>();
        } else if (ResultFlags.IsNullable(mode)) {
          if(results != null && results.Size() > 0) {
            ItemList<DataRow2> row = new ItemList<DataRow2>();
            row.Add(results.Get(0));
            currentPage = row;
          }
        } else {
          currentPage = results;
        }
        // A page with rows ends the loop; on an empty page, hitting the end also ends it and
        // leaves currentPage as the empty or null page.
        if (results != null && results.Size() > 0) {
          exhausted = true;
        } else if (MoveNext()) {
          results = FetchNextPage();
        } else {
          exhausted = true;
        }
      }
      return currentPage;
    }
    /// <summary>
    /// The first validation error collected during the flush is thrown; any further errors are not
    /// reported.
    /// </summary>
    protected internal static void ExecuteAndCheck(ConnectionBase conn, IFlushable connectorParams) {
      RetryingPageSource data = new RetryingPageSource(conn, connectorParams);
      data.Flush();
      ItemList<ValidationException> errors = data.GetErrors();
      if (errors.Size() > 0) {
        throw errors.Get(0);
      }
    }
    /// <summary>
    /// Rows are fetched first. If any error was collected, the first one is thrown and the rows are
    /// discarded.
    /// </summary>
    protected internal ItemList<DataRow2> CollectRows(RetryingPageSource data) {
      ItemList<DataRow2> recordSet = data.FetchRetrying();
      ItemList<ValidationException> errors = data.GetErrors();
      if (errors.Size() > 0) {
        throw errors.Get(0);
      }
      return recordSet;
    }
    /// <summary>
    /// Copies every key/value pair into a new map, so a per-request token can be added without
    /// changing the shared parameters. A null map gives an empty one.
    /// </summary>
    protected internal static PropertyMap CopyParameters(PropertyMap args) {
      if (args == null) {
        return new PropertyMap();
      }
      PropertyMap newParams = new PropertyMap();
      IReadable iter = args.GetKeys();
      while (iter.HasValue()) {
        object key = iter.GetValueObject();
        newParams.Put(key, args.Get(key));
      }
      return newParams;
    }
    /// <summary>
    /// Drops the cached page so the next FetchRows fetches again, and resets the state-store
    /// handler if the session has one.
    /// </summary>
    public virtual void Reset() {
      if (currentPage != null) {
        currentPage = null;
      }
      IPageHandler ss = (IPageHandler)this.session.GetContextAttribute(StateStoreKey);
      if (ss != null) {
        ss.Reset();
      }
    }
    /// <summary>
    /// A row whose value lookup throws MirorelException counts as a non-schema row rather than failing
    /// the check.
    /// </summary>
    protected internal bool ContainsSchemaRows(ItemList<DataRow2> rows) {
      if(rows != null && rows.Size() > 0) {
        for (int i = 0; i < rows.Size(); i++) {
          DataRow2 rs = rows.Get(i);
          try {
            if (rs.GetValue("@isschema") != null) {
              return true;
            }
          } catch (MirorelException) {
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Columns come first from procedure parameters with type code 4, in parameter order. Then they
    /// come from the first row's indexed hashtable keys in sorted order, or otherwise from the
    /// value names of every row. A name that is already present, compared without case, is skipped.
    /// Columns added from rows are strings of size 2000 with ordinals counting up from 0.
    /// </summary>
    private ColumnInfoCollection BuildColumns(string catalog, string schema, string table, ItemList<DataRow2> rs) {
      ParameterInfoList meta = this.connection.FindProcedureParameters(catalog, schema, table);
      ItemList<EvdeFen.Sql.ColumnInfo> pos = new ItemList<EvdeFen.Sql.ColumnInfo>();
      ItemList<string> names = new ItemList<string>();
      if (meta.Count() > 0) {
        for (int i = 0; i < meta.Count(); i++) {
          if (meta.GetParamTypeAt(i) == 4) {
            string col_catalog = meta.GetParamCatalogAt(i);
            string col_schema = meta.GetParamSchemaAt(i);
            string col_table = meta.GetParamProcedureAt(i);
            string col_column = meta.GetParameterNameAt(i);
            int col_size = meta.GetColumnSizeAt(i);
            int col_ordinal = meta.GetOrdinalAt(i);
            string col_type = SqlMetadataHelper.MapCodeToTypeName(meta.GetDataTypeAt(i));
            pos.Add(SqlMetadataHelper.CreateColumnInfoFull(col_catalog, col_schema, col_table, col_column, string.Concat(col_size), col_ordinal, col_type, false, true, null, "", "", "", false, null, false));
            names.Add(col_column);
          }
        }
      }
      // A table with no catalog or schema takes the connection's catalog and schema names.
      string queryCatalog = catalog;
      if (queryCatalog == null) {
        queryCatalog = this.connection.GetCatalogName();
      }
      string querySchema = schema;
      if (querySchema == null) {
        querySchema = this.connection.GetSchemaName();
      }
      int queryOrdinal = 0;
      Hashtable returnColumns = null;
      // Only the first row is checked. The cast throws if that row is not a MirorelItemView.
      if (rs != null && rs.Size() > 0 && ((MirorelItemView)(object)rs.Get(0)).IsIndexed()) {
        returnColumns = ((MirorelItemView)(object)rs.Get(0)).GetHashtable();
      }
      if (returnColumns != null) {
        KeyOrderComparer metadata = new KeyOrderComparer(returnColumns);
        metadata.Sort();
        for (int i = 0; i < metadata.Count(); i++ ) {
          string key = metadata.GetItem(i);
          if (!ContainsName(names, key)) {
            pos.Add(SqlMetadataHelper.CreateColumnInfoFull(queryCatalog, querySchema, table, metadata.GetItem(i), "2000", queryOrdinal++, "string", false, true, null, "", "", "", false, null, false));
            names.Add(key);
          }
        }
      } else if (rs != null) {
        using (ItemEnumerator2<DataRow2> rowEnum = rs.Iterate()) {
          while (rowEnum.MoveNext()) {
            DataRow2 row = rowEnum.s;
            foreach (string name in row.GetNames()) {
              // returnColumns is always null in this branch, so size is the number of values the
              // row holds for the name. With tracing on, size is capped to 0 or 1.
              int size = returnColumns == null ? row.GetCount(name) : 1;
              if (this.connection.IsTraceEnabled()) {
                size = (size > 0 ? 1 : 0);
              }
              // A name with several values gets a "name#" column and then "name#1" up to "name#n".
              // For example, a count of 3 for tag gives tag#, tag#1, tag#2 and tag#3; a count of 0
              // adds nothing.
              if (size > 1) {
                string key = name + "#";
                if (!ContainsName(names, key)) {
                  pos.Add(SqlMetadataHelper.CreateColumnInfoFull(queryCatalog, querySchema, table, key, "2000", queryOrdinal++, "string", false, true, null, "", "", "", false, null, false));
                  names.Add(key);
                }
              }
              for (int i = 0; i < size; i++) {
                string key;
                if (size > 1) {
                  key = name + "#" + StringUtil.IntToString(i + 1);
                } else {
                  key = name;
                }
                if (!StringUtil.EqualsIgnoreCase(key, NextRowsKey)) {
                  if (!ContainsName(names, key)) {
                    pos.Add(SqlMetadataHelper.CreateColumnInfoFull(queryCatalog, querySchema, table, key, "2000", queryOrdinal++, "string", false, true, null, "", "", "", false, null, false));
                    names.Add(key);
                  }
                }
              }
            }
          }
        }
      }
      return new ColumnInfoCollection(pos.ToArray(typeof(EvdeFen.Sql.ColumnInfo)));
    }
    /// <summary>
    /// Linear, case-insensitive search through the names list.
    /// </summary>
    private bool ContainsName(ItemList<string> names, string name) {
      using (ItemEnumerator2<string> nameEnum = names.Iterate()) {
        while (nameEnum.MoveNext()) {
          if (StringUtil.EqualsIgnoreCase(nameEnum.s, name)) {
            return true;
          }
        }
      }
      return false;
    }
  }
  internal sealed partial class ThreadedPageProvider : PageProviderBase {
    /// <summary>
    /// Lock that guards pendingTokens and activeTokens; the worker waits on it for new tokens.
    /// </summary>
    private object syncRoot = new object();
    public const int Idle = 0;
    public const int Busy = 1;
    public const int Cooldown = 2;
    /// <summary>
    /// A ring of MaxThreads slots. writeIndex on the worker side and readIndex on the reader side
    /// pick slots modulo its length.
    /// </summary>
    private WorkerSlot[] slots;
    private bool closed;
    private int readIndex;
    /// <summary>
    /// StartPage increments this before using it, so the first token goes to slot 1. That matches
    /// readIndex after the first MoveNext, while page 0 is read from slot 0.
    /// </summary>
    private int writeIndex;
    private int maxThreads;
    /// <summary>
    /// Counts free slots, with MaxThreads permits. A permit is taken when a request starts and
    /// given back in FetchNextPage's finally block once that slot's rows have been read.
    /// </summary>
    private Semaphore semaphore;
    private string lastToken;
    /// <summary>
    /// Tokens taken off the queue whose pages have not been read yet. MoveNext treats a non-empty
    /// list as more pages to come.
    /// </summary>
    private LinkedList<string> activeTokens;
    private int timeoutSeconds;
    private Thread worker;
    public ThreadedPageProvider(DataAccessBase dataAccess, ConnectionBase connection, RequestContext3 connectionContext, PropertyMap args, EvdeFen.Sql.SQLQuery query, object blob, int action) : base(dataAccess, connection, connectionContext, args, query, blob, action) {
      readIndex = 0;
      writeIndex = 0;
      maxThreads = connection.GetIntProperty("MaxThreads", 5);
      this.slots = new WorkerSlot[maxThreads];
      int rst = base.connection.GetTimeoutSeconds();
      // A timeout of zero or less from the connection is replaced by 30 seconds.
      timeoutSeconds = rst > 0 ? rst : 30;
      activeTokens = new LinkedList<string>();
      this.semaphore = new Semaphore(maxThreads, maxThreads);
      for (int i = 0; i < maxThreads; i++) {
        this.slots[i] = new WorkerSlot(this);
        this.slots[i].slotIndex = i;
      }
      // Starts the worker that runs RunWorker. As a background thread it does not keep the process
      // alive.
      if (worker == null) {
        worker = new Thread(RunWorker);
        worker.IsBackground = true;
        worker.Start();
      }
    }
    /// <summary>
    /// Reads the slot at readIndex. An Idle slot (state 0), such as slot 0 for the first page, has
    /// its request started here with the base parameters. A Cooldown slot (state 2) has already
    /// been read, so the reader polls every 20 ms for up to timeoutSeconds for the worker to
    /// restart it, and returns null if it never does. A Busy slot is read directly.
    /// </summary>
    protected internal override ItemList<DataRow2> FetchNextPage() {
      ItemList<DataRow2> rsResults;
      int slot = readIndex % this.slots.Length;
      WorkerSlot block = this.slots[slot];
      lock (block) {
        if (block.slotState == 0) {
          this.semaphore.WaitOne();
          block.nextToken = null;
          block.startTicks = Clock.CurrentTimeMillis();
          IFlushable request = sourceFactory.CreateRowSourceForApi(base.session, base.state, this.query, base.parameters, block);
          block.reader = new RetryingPageSource(base.connection, request);
          block.reader.ExecuteInner();
          block.pendingRequest = request;
          block.slotState = 1;
        } else if (block.slotState == 2) {
          long deadline = timeoutSeconds * 1000 + Clock.CurrentTimeMillis();
          while (block.slotState == 2 && Clock.CurrentTimeMillis() < deadline) {
            PlatformUtils.WaitWithTimeout(block, 20);
          }
          if (block.slotState == 2) {
            return null;
          }
        }
        try {
          block.pageRows = base.CollectRows(block.reader);
          rsResults = block.pageRows;
          // Tokens left in the state-store token list are queued after each page.
          CollectPendingTokens();
        } catch (InternalException ex) {
          block.slotState = 2;
          throw ex;
        } finally {
          // Runs on success and on failure: the slot's token leaves activeTokens, the slot is
          // marked Cooldown and its semaphore permit is released.
          if (!StringUtil.IsNullOrEmpty(block.token)) {
            ReleaseToken(block.token);
          }
          block.slotState = 2;
          this.semaphore.Release(1);
        }
        LogPage(block);
        block.pageRows = null;
      }
      return rsResults;
    }
    /// <summary>
    /// Returns false only when no tokens are queued or in flight. Otherwise it advances readIndex
    /// and polls every 20 ms until that slot is Busy, returning false if the provider closes while
    /// it waits. Clearing currentPage makes the next FetchRows fetch that slot.
    /// </summary>
    public override bool MoveNext() {
      lock (syncRoot) {
        if (pendingTokens.Count == 0 && activeTokens.Count == 0) {
          return false;
        }
      }
      Interlocked.Increment(ref readIndex);
      int slot = readIndex % this.slots.Length;
      WorkerSlot block = this.slots[slot];
      while(block.slotState != Busy) {
        if (closed) {
          return false;
        }
        lock (block) {
          PlatformUtils.WaitWithTimeout(block, 20);
        }
      }
      currentPage = null;
      return true;
    }
    /// <summary>
    /// Setting closed stops the worker and any MoveNext that is waiting. Busy slots have their
    /// pending requests read out with FetchRetrying before the iterator key is removed and the
    /// close request is built.
    /// </summary>
    public override void Reset() {
      base.Reset();
      closed = true;
      for (int i = 0; i < this.slots.Length; i++) {
        if (this.slots[i].slotState == Busy) {
          this.slots[i].pendingRequest.FetchRetrying();
        }
      }
      IteratorPageRequest.RemoveIteratorKey(base.connection, this.query.GetQueryId());
      CloseResultSets();
    }
    /// <summary>
    /// Empty tokens and a repeat of the last posted or discovered token are ignored. Queuing a
    /// token wakes the worker.
    /// </summary>
    public override void Post(string tokenValue) {
      if (StringUtil.IsNullOrEmpty(tokenValue)) {
        return;
      }
      if (!StringUtil.IsNullOrEmpty(lastToken) && lastToken.Equals(tokenValue)) {
        return;
      }
      EnqueueToken(tokenValue);
      lastToken = tokenValue;
    }
    /// <summary>
    /// Collects the tokens of Busy slots and the connection's iterator keys as arguments for
    /// sys_resultset_close.rsd. The request context is created only if the executor resolves that
    /// name.
    /// </summary>
    private void CloseResultSets() {
      ItemList<string> rq = null;
      for (int i = 0; i < this.slots.Length; i++) {
        if (this.slots[i].slotState == Busy) {
          if (rq == null) {
            rq = new ItemList<string>();
          }
          rq.Add(this.slots[i].token);
        }
      }
      PropertyMap newArgs = new PropertyMap();
      if (rq != null) {
        newArgs.Put(PageProviderBase.PageTokenKey, rq);
      }
      ItemList<string> li = IteratorPageRequest.ListIteratorKeys(base.connection);
      if (li != null) {
        newArgs.Put(PageProviderBase.IteratorIdKey, li);
      }
      QueryRequest closeRsd = QueryRequest.Create("sys_resultset_close.rsd", newArgs);
      RequestContext2 rsds = sourceFactory.GetQueryExecutor();
      ResolvedObjectName rsdFile = rsds.ResolveObjectName((string)closeRsd.GetTarget());
      if (rsdFile != null) {
        RequestContext3 closeContext = rsds.CreateRequest(closeRsd, null);
        rsds.ApplyObjectName(closeContext, rsdFile);
      }
    }
    private void EnqueueToken(string tokenValue) {
      lock (syncRoot) {
        pendingTokens.Enqueue(tokenValue);
        PlatformUtils.PulseAllWaiters(syncRoot);
      }
    }
    private void EnqueueTokens(string[] stringValues) {
      lock (syncRoot) {
        foreach (string val in stringValues) {
          pendingTokens.Enqueue(val);
        }
        PlatformUtils.PulseAllWaiters(syncRoot);
      }
    }
    private void ReleaseToken(string tokenValue) {
      lock (syncRoot) {
        activeTokens.Remove(tokenValue);
      }
    }
    /// <summary>
    /// Moves the token to activeTokens, so MoveNext counts it as in flight until FetchNextPage
    /// releases it. Returns null when the queue is empty.
    /// </summary>
    private string DequeueToken() {
      string nextPage = null;
      lock (syncRoot) {
        if (pendingTokens.Count > 0) {
          nextPage = pendingTokens.Dequeue();
          activeTokens.AddFirst(nextPage);
        }
      }
      return nextPage;
    }
    private void CollectPendingTokens() {
      if(base.session.GetContextAttribute(PageProviderBase.StateStoreKey) != null) {
        TokenList tokenList = (TokenList)((IPageHandler)base.session.GetContextAttribute(PageProviderBase.StateStoreKey)).GetHandler("tokenlist");
        if(tokenList != null) {
          string[] tokens = tokenList.TakeTokens();
          this.EnqueueTokens(tokens);
        }
      }
    }
    /// <summary>
    /// Called for each record through WorkerSlot.Handle. Strict and Nullable modes never queue more
    /// pages. A token equal to the last one seen, or to this slot's own next token, is skipped so
    /// the same page is not fetched twice.
    /// </summary>
    private void OnNextPage(WorkerSlot slot, DataRecord record) {
      if (ResultFlags.IsStrict(mode) || ResultFlags.IsNullable(mode)) {
        return;
      }
      string nextPage = record.GetAttr("rows@next", false);
      if (StringUtil.IsNullOrEmpty(nextPage) || closed) {
        return;
      } else {
        if (!StringUtil.IsNullOrEmpty(lastToken) && lastToken.Equals(nextPage)) {
          return;
        }
        if (slot.nextToken != null && slot.nextToken.Equals(nextPage)) {
          return;
        }
        slot.nextToken = nextPage;
        lastToken = nextPage;
        EnqueueToken(nextPage);
      }
    }
    /// <summary>
    /// Runs on the worker thread. Holding the slots lock, it picks the next slot by writeIndex,
    /// takes a semaphore permit and polls until the slot is no longer Busy, meaning the reader has
    /// consumed it. It then starts a request with the base parameters plus this token. A null or
    /// empty token returns at once.
    /// </summary>
    private void StartPage(string tokenValue) {
      if (StringUtil.IsNullOrEmpty(tokenValue)) {
        return;
      }
      try {
        lock (this.slots) {
          int slot = Interlocked.Increment(ref writeIndex) % this.slots.Length;
          WorkerSlot block = this.slots[slot];
          this.semaphore.WaitOne();
          while(block.slotState == 1) {
            lock (block) {
              PlatformUtils.WaitWithTimeout(block, 20);
            }
          }
          lock (block) {
            base.lastTimestamp = Clock.CurrentTimeMillis();
            PropertyMap newArgs = PageProviderBase.CopyParameters(base.parameters);
            newArgs.Put(PageProviderBase.NextRowsKey, tokenValue);
            block.nextToken = null;
            block.token = tokenValue;
            block.startTicks = Clock.CurrentTimeMillis();
            IFlushable request = sourceFactory.CreateRowSourceForApi(base.session, base.state, this.query, newArgs, block);
            block.reader = new RetryingPageSource(base.connection, request);
            block.reader.ExecuteInner();
            block.pendingRequest = request;
            block.slotState = 1;
          }
        }
      } catch (Exception ex) {
        LogError(ex);
        // The error is logged, then rethrown as MirorelException; RunWorker catches it and stops the
        // worker.
        throw new MirorelException("", MailException.GetMessage(ex));
      }
    }
    private void LogError(Exception th) {
      base.connection.WriteLog("Error: " + StringUtil.GetExceptionMessage(th), 0);
    }
    /// <summary>
    /// For a page with no next token while logThreshold is positive, the query summary reports
    /// rowCount plus this page. For example, pages of 10, 10 and 5 rows give rowCount 20 and a
    /// summary of 25. Other pages add their size to rowCount.
    /// </summary>
    private void LogPage(WorkerSlot slot) {
      if(StringUtil.IsNullOrEmpty(slot.nextToken) && logThreshold > 0) {
        LogPageSuccess(base.connection, slot);
        LogQueryExecuted(base.connection, this.query.GetQuery(), 0, slot, rowCount);
      } else {
        rowCount += slot.pageRows.Size();
        LogPageSuccess(base.connection, slot);
      }
    }
    private static void LogPageSuccess(ConnectionBase conn, WorkerSlot slot) {
      TextBuilder sb = new TextBuilder();
      sb.Append(ResourceMessages.Format("Page successful: {0} results ({1} ms).", new object[] { slot.pageRows.Size(), slot.endTicks - slot.startTicks }));
      if (slot.nextToken != null) {
        sb.Append(" ").Append(ResourceMessages.Format("NextPage: [{0}].", new object[] { slot.nextToken }));
      }
      conn.WriteLog(sb.ToString(), 2);
    }
    private static void LogQueryExecuted(ConnectionBase conn, EvdeFen.Sql.SqlParser parser, int method, WorkerSlot slot, int rows) {
      TextBuilder sb = new TextBuilder();
      sb.Append(ResourceMessages.Format("Executed query: [{0}].", new object[] { parser.GetOriginal() }));
      if (ResultFlags.IsStrict(method)) {
        sb.Append(" ").Append(ResourceMessages.Format("Mode: [Schema Only].", new object[0]));
      }
      if (parser.GetSelect() != null) {
        sb.Append(" ").Append(ResourceMessages.Format("Success: {0} results ({1} ms).", new object[] { rows + slot.pageRows.Size(), slot.endTicks - slot.startTicks }));
      } else {
        sb.Append(" ").Append(ResourceMessages.Format("Success: ({0} ms).", new object[] { slot.endTicks - slot.startTicks }));
      }
      conn.WriteLog(sb.ToString(), 2);
    }
    /// <summary>
    /// Polls syncRoot every 200 ms until a token is queued or the provider is closed. Any exception
    /// closes the provider, so the loop ends on its next check and a waiting MoveNext returns
    /// false.
    /// </summary>
    private void RunWorker() {
      while (true) {
        try {
          lock (syncRoot) {
            while(!closed && pendingTokens.Count == 0) {
              PlatformUtils.WaitWithTimeout(syncRoot, 200);
            }
          }
          if (closed) {
            break;
          }
          this.StartPage(DequeueToken());
        } catch (Exception ex) {
          closed = true;
          LogError(ex);
        }
      }
    }
    internal sealed partial class WorkerSlot : IEventTarget, ISizeLimited {
      private ThreadedPageProvider owner;
      /// <summary>
      /// One of Idle (0), Busy (1, request started and not yet read) or Cooldown (2, rows already
      /// read).
      /// </summary>
      public int slotState;
      public IFlushable pendingRequest;
      public ItemList<DataRow2> pageRows;
      public RetryingPageSource reader;
      /// <summary>
      /// The next-page token seen in this slot's records, cleared when a request starts. Null at
      /// logging time marks the last page.
      /// </summary>
      public string nextToken;
      /// <summary>
      /// Set only by StartPage, so it stays null for the request FetchNextPage starts in an Idle
      /// slot.
      /// </summary>
      public string token;
      public int slotIndex;
      public long startTicks;
      public long endTicks;
      public WorkerSlot(ThreadedPageProvider provider) {
        pageRows = new ItemList<DataRow2>();
        this.owner = provider;
      }
      public void Handle(RequestContext context, DataRecord record) {
        this.owner.OnNextPage(this, record);
      }
      /// <summary>
      /// Only code 3 records endTicks, which page and query logs subtract startTicks from to get
      /// the duration.
      /// </summary>
      public void SetLimit(int code) {
        if (code == 3) {
          endTicks = Clock.CurrentTimeMillis();
        }
      }
    }
  }
  internal sealed class SequentialPageProvider : PageProviderBase, IQueryCursor {
    private string lastToken;
    public SequentialPageProvider(DataAccessBase dataAccess, ConnectionBase connection, RequestContext3 connectionContext, PropertyMap args, EvdeFen.Sql.SQLQuery query, object blob, int action) : base(dataAccess, connection, connectionContext, args, query, blob, action) {
    }
    /// <summary>
    /// Returns the cached page if there is one. Otherwise it runs one request, with the next queued
    /// token added to a copy of the parameters or with the base parameters when no token is queued.
    /// The last row's next token is queued unless it equals lastToken, and any state-store tokens
    /// are appended after it.
    /// </summary>
    protected internal override ItemList<DataRow2> FetchNextPage() {
      if (currentPage != null) {
        return currentPage;
      }
      PropertyMap args;
      string nextToken = null;
      if (pendingTokens.Count > 0) {
        nextToken = pendingTokens.Dequeue();
      }
      if (!StringUtil.IsNullOrEmpty(nextToken)) {
        args = PageProviderBase.CopyParameters(parameters);
        args.Put(PageProviderBase.NextRowsKey, nextToken);
        lastToken = nextToken;
      } else {
        args = parameters;
      }
      // Zero only before the first page. It is reset after each page, so each logged duration runs
      // from the end of the previous page.
      if (lastTimestamp == 0) {
        lastTimestamp = Clock.CurrentTimeMillis();
      }
      IFlushable request = sourceFactory.CreateRowSource(this.session, state, args);
      PageProviderBase.ExecuteAndCheck(this.connection, request);
      currentPage = request.FetchRetrying();
      if (currentPage.Size() > 0) {
        nextToken = currentPage.Get(currentPage.Size() - 1).GetValue(NextRowsKey);
        if (!StringUtil.IsNullOrEmpty(nextToken)) {
          if (StringUtil.IsNullOrEmpty(lastToken) || !lastToken.Equals(nextToken)) {
            pendingTokens.Enqueue(nextToken);
          }
        }
      }
      if(this.session.GetContextAttribute(PageProviderBase.StateStoreKey) != null) {
        TokenList tokenList = (TokenList)((IPageHandler)this.session.GetContextAttribute(PageProviderBase.StateStoreKey)).GetHandler("tokenlist");
        if(tokenList != null) {
          string[] tokens = tokenList.TakeTokens();
          for (int i = 0; i < tokens.Length; i++) {
            pendingTokens.Enqueue(tokens[i]);
          }
        }
      }
      LogPage(nextToken, currentPage.Size());
      lastTimestamp = Clock.CurrentTimeMillis();
      return currentPage;
    }
    /// <summary>
    /// Strict and Nullable modes always stop after one page. Clearing currentPage makes the next
    /// FetchNextPage send a request instead of returning the cache.
    /// </summary>
    public override bool MoveNext() {
      if (ResultFlags.IsStrict(mode) || ResultFlags.IsNullable(mode)) {
        return false;
      }
      if (pendingTokens.Count > 0) {
        currentPage = null;
        return true;
      }
      return false;
    }
    /// <summary>
    /// Tokens still queued and never fetched are passed under "pagetoken" to
    /// sys_resultset_close.rsd. The request context is created only if that name resolves.
    /// </summary>
    public override void Reset() {
      base.Reset();
      PropertyMap newArgs = new PropertyMap();
      ItemList<string> rq = null;
      if (pendingTokens.Count > 0) {
        string[] tokens = pendingTokens.ToArray();
        for (int i = 0; i < tokens.Length; i++) {
          if (rq == null) {
            rq = new ItemList<string>();
          }
          rq.Add(tokens[i]);
        }
      }
      if (rq != null) {
        newArgs.Put(PageProviderBase.PageTokenKey, rq);
      }
      QueryRequest closeRsd = QueryRequest.Create("sys_resultset_close.rsd", newArgs);
      RequestContext2 rsds = sourceFactory.GetQueryExecutor();
      ResolvedObjectName rsdFile = rsds.ResolveObjectName((string)closeRsd.GetTarget());
      if (rsdFile != null) {
        RequestContext3 closeContext = rsds.CreateRequest(closeRsd, null);
        rsds.ApplyObjectName(closeContext, rsdFile);
      }
    }
    /// <summary>
    /// Empty tokens and a repeat of the last token are ignored.
    /// </summary>
    public override void Post(string tokenValue) {
      if (StringUtil.IsNullOrEmpty(tokenValue)) {
        return;
      }
      if (!StringUtil.IsNullOrEmpty(lastToken) && lastToken.Equals(tokenValue)) {
        return;
      }
      pendingTokens.Enqueue(tokenValue);
      lastToken = tokenValue;
    }
    /// <summary>
    /// On a page with no next token and a positive logThreshold, the summary reports rowCount plus
    /// this page without adding to rowCount; otherwise this page's rows are added to rowCount.
    /// </summary>
    private void LogPage(string nextPage, int rows) {
      if (StringUtil.IsNullOrEmpty(nextPage) && logThreshold > 0) {
        ProviderHelper.LogPageSuccess(this.connection, nextPage, rows, lastTimestamp);
        ProviderHelper.LogQueryExecuted(this.connection, this.query.GetQuery(), 0, rowCount + rows, logThreshold);
      } else {
        rowCount += rows;
        ProviderHelper.LogPageSuccess(this.connection, nextPage, rows, lastTimestamp);
      }
    }
  }
  /// <summary>
  /// Presents several queries as one cursor, building a new provider for each query once the
  /// previous one has no more pages.
  /// </summary>
  internal sealed class MultiQueryPageProvider : IQueryCursor, IMessageSink {
    private int index;
    private EvdeFen.Sql.SQLQuery[] queries;
    private PageProviderBase current;
    private DataAccessBase dataAccess;
    private EvdeFen.Sql.QueryParameterCollection parameters;
    private int mode;
    private int maxRows;
    private string command;
    private PropertyMap args;
    public MultiQueryPageProvider(DataAccessBase dataAccess, EvdeFen.Sql.SQLQuery[] queryArray, EvdeFen.Sql.QueryParameterCollection parameters, int action, int rows, string cmd, PropertyMap args) {
      index = 0;
      command = cmd;
      queries = queryArray;
      this.dataAccess = dataAccess;
      mode = action;
      maxRows = rows;
      this.args = args;
      this.parameters = parameters;
      // queryArray must have at least one query; the provider built for it is cast to
      // PageProviderBase.
      current = (PageProviderBase)this.dataAccess.BuildPagedResult(queries[index], this.parameters, mode, maxRows, command, this.args);
    }
    /// <summary>
    /// An InternalException is rethrown when ThrowsKeyNotFound is true. Otherwise the cursor moves
    /// to the next page or query and tries again, and returns an empty list when nothing is left.
    /// Empty results are then skipped while MoveNext succeeds.
    /// </summary>
    public ItemList<DataRow2> FetchRows() {
      ItemList<DataRow2> results;
      try {
        results = current.FetchRows();
      } catch (InternalException ex) {
        if(dataAccess.ConnectionHandle.GetBoolProperty("ThrowsKeyNotFound", false)) {
          throw ex;
        } else {
          if(MoveNext()) {
            results = FetchRows();
          } else {
            results = new ItemList<DataRow2>();
          }
        }
      }
      while((results == null || results.Size() == 0) && MoveNext()) {
        results = current.FetchRows();
      }
      return results;
    }
    public ItemList<DataRow2> GetSchemaRows() {
      return current.GetSchemaRows();
    }
    public ColumnInfoCollection GetCurrent() {
      return current.GetCurrent();
    }
    /// <summary>
    /// Pages of the current query come first. When they run out, the next query gets a fresh
    /// provider and true is returned without checking for rows; FetchRows skips any that turn out
    /// empty.
    /// </summary>
    public bool MoveNext() {
      if (current.MoveNext()) {
        return true;
      }
      if (index + 1 >= queries.Length) {
        return false;
      }
      index++;
      EvdeFen.Sql.SQLQuery query = queries[index];
      this.current = (PageProviderBase)dataAccess.BuildPagedResult(query, parameters, mode, maxRows, command, args);
      return true;
    }
    /// <summary>
    /// Only the current provider is reset; providers for earlier queries are not kept.
    /// </summary>
    public void Reset() {
      current.Reset();
    }
    public void Post(string tokenValue) {
      current.Post(tokenValue);
    }
  }
  internal partial class TokenList : IDisposer {
    private ItemList<string> tokens;
    public void AddToken(string token) {
      this.tokens.Add(token);
    }
    /// <summary>
    /// Returns the tokens and clears the list, so each token is handed out only once.
    /// </summary>
    public string[] TakeTokens() {
      string [] m = this.tokens.ToArray();
      this.tokens.Clear();
      return m;
    }
    public void Dispose() {
      this.tokens.Clear();
    }
    public TokenList() {
      this.tokens = new ItemList<string>();
    }
  }
  internal sealed class ThreadPolicy {
    public static int SequentialMode = 0;
    public static int ParallelMode = 1;
    public static ThreadPolicy ParallelPolicy = new ThreadPolicy(ParallelMode);
    public static ThreadPolicy SequentialPolicy = new ThreadPolicy(SequentialMode);
    private int mode;
    public ThreadPolicy(int paging) {
      mode = paging;
    }
    protected internal ThreadPolicy() : this(SequentialMode) {
    }
    /// <summary>
    /// Parallel mode is kept only if MaxThreads is above 1 (default 5, with an unparsable value
    /// read as 5), neither HTTP test-file property is set and the statement is a SELECT or
    /// GETDELETED. Sequential mode is always returned unchanged.
    /// </summary>
    public int ResolveThreadCount(EvdeFen.Sql.IDataConnection conn, EvdeFen.Sql.SQLQuery query) {
      if (mode == ParallelMode) {
        if(ParseIntOrDefault(conn.GetConnectionProperty("MaxThreads"), 5) <= 1) {
          return SequentialMode;
        }
        if(!StringUtil.IsNullOrEmpty(conn.GetConnectionProperty("HTTPTestFile"))) {
          return SequentialMode;
        }
        if(!StringUtil.IsNullOrEmpty(conn.GetConnectionProperty("GenerateHTTPTestFile"))) {
          return SequentialMode;
        }
        switch (query.GetQuery().GetStatementType()) {
          case EvdeFen.Sql.StatementType.SELECT:
          case EvdeFen.Sql.StatementType.GETDELETED:
            break;
          default:
            return SequentialMode;
        }
      }
      return mode;
    }
    /// <summary>
    /// Any exception from parsing gives the default value.
    /// </summary>
    protected internal static int ParseIntOrDefault(string s, int i){
      try {
        return StringUtil.ParseInt(s, i);
      } catch (Exception) {
        return i;
      }
    }
    protected internal static bool ParseBoolOrDefault(string s, bool b){
      try {
        return StringUtil.ParseBool(s, b);
      } catch (Exception) {
        return b;
      }
    }
  }
}
