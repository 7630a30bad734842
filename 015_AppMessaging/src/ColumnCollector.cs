/*
 * Pulls plain columns out of a parsed SQL condition tree, keeps a process-wide registry of
 * statements under generated ids, and runs page requests with retries and per-connection
 * concurrency limits. ColumnCollector walks conditions, expressions, queries, tables and columns
 * by mutual recursion, adding each general column it reaches to one shared list. StatementRegistry
 * guards a static id-to-entry map with a lock and hands out RegistryEntry copies.
 * RetryingPageSource wraps any IFlushable and repeats Flush or FetchRetrying after validation
 * errors, sleeping between tries. The page request classes resolve their source name and run it;
 * IteratorPageRequest also caps concurrent iterators per connection and query with a semaphore and
 * numbers them through IteratorSlotPool.
 */
using System;
using System.Data.Common;
using System.Threading;
using EvdeFen.Sql;
using App.Messaging;
namespace App.Messaging {
/// <summary>
/// Holds no state; every method is static and appends to the list it is given, with no check for
/// duplicates except within a single comparison condition.
/// </summary>
internal sealed class ColumnCollector {
/// <summary>
/// Starts from an empty list, so the result holds columns in the order the recursion meets them,
/// and is empty when nothing collectable is found.
/// </summary>
public static ItemList<EvdeFen.Sql.SqlColumn> CollectColumns( EvdeFen.Sql.SqlConditionNode condition)
{ItemList<EvdeFen.Sql.SqlColumn> columns;columns = new ItemList<EvdeFen.Sql.SqlColumn>( );CollectFromCondition(columns,condition);return columns;
}
/// <summary>
/// Only general columns are added. Formula columns recurse into each parameter, and subquery and
/// operation columns recurse into their expression. A column of any other kind contributes nothing.
/// </summary>
private static void CollectFromColumn( ItemList<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.SqlColumn column)
{if(column is EvdeFen.Sql.SqlFormulaColumn){foreach( EvdeFen.Sql.SqlExpression parameter in ((EvdeFen.Sql.SqlFormulaColumn)column).GetParameters() )
{CollectFromExpression(columns,parameter);}
}else if(column is EvdeFen.Sql.SqlSubQueryColumn||column is EvdeFen.Sql.SqlOperationColumn){CollectFromExpression(columns,column.GetExpr());
}else if(column is EvdeFen.Sql.SqlGeneralColumn){columns.Add(column);}
}
/// <summary>
/// The table's own query is always walked. The join condition, the joined table and the table-value
/// function are read only when a join exists, and following the joined table recursively walks a
/// whole chain of joins.
/// </summary>
private static void CollectFromTable( ItemList<EvdeFen.Sql.SqlColumn>columns, EvdeFen.Sql.SqlTable table)
{CollectFromQuery(columns,table.GetQuery());EvdeFen.Sql.SqlJoin join = table.GetJoin();if(join!=null){CollectFromCondition(columns,join.GetCondition());CollectFromTable(columns,join.GetTable());CollectFromColumn(columns,table.GetTableValueFunction());}
}
/// <summary>
/// For a union, the left side is collected before the right. For a select, the selected columns
/// come first, then the criteria, then each table. Any other statement kind adds nothing.
/// </summary>
private static void CollectFromQuery( ItemList<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.SqlQueryStatement query)
{if(query is EvdeFen.Sql.SqlSelectUnionStatement){EvdeFen.Sql.SqlSelectUnionStatement union = (EvdeFen.Sql.SqlSelectUnionStatement)query;CollectFromQuery(columns,union.GetLeft());CollectFromQuery(columns,union.GetRight());
}else if(query is EvdeFen.Sql.SqlSelectStatement){EvdeFen.Sql.SqlSelectStatement select = (EvdeFen.Sql.SqlSelectStatement)query;foreach( EvdeFen.Sql.SqlColumn column in select.GetColumns() )
{CollectFromColumn(columns,column);}
CollectFromCondition(columns,select.GetCriteria());foreach( EvdeFen.Sql.SqlTable table in select.GetTables() )
{CollectFromTable(columns,table);}
}
}
/// <summary>
/// Operation expressions contribute both operands, left first. Expression lists contribute each
/// item in order. Expressions of any kind not tested here add nothing.
/// </summary>
private static void CollectFromExpression( ItemList<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.SqlExpression expression)
{if(expression is EvdeFen.Sql.SqlColumn){CollectFromColumn(columns,(EvdeFen.Sql.SqlColumn)expression);}else if(expression is EvdeFen.Sql.SqlSubQueryExpression){CollectFromQuery(columns,((EvdeFen.Sql.SqlSubQueryExpression)expression).GetQuery());}else if(expression is EvdeFen.Sql.SqlOperationExpression){CollectFromExpression(columns,((EvdeFen.Sql.SqlOperationExpression)expression).GetLeft());CollectFromExpression(columns,((EvdeFen.Sql.SqlOperationExpression)expression).GetRight());}else if(expression is EvdeFen.Sql.SqlConditionNode){CollectFromCondition(columns,(EvdeFen.Sql.SqlConditionNode)expression);}else if(expression is EvdeFen.Sql.SqlExpressionList){foreach( EvdeFen.Sql.SqlExpression item in ((EvdeFen.Sql.SqlExpressionList)expression).GetExprList() )
{CollectFromExpression(columns,item);}
}
}
/// <summary>
/// A condition whose logical operator is OR returns at once, so nothing under an OR is collected.
/// NOT walks its inner condition, and EXISTS walks its subquery. IN-select walks its left side, and
/// its right side, when not null, is cast to a subquery expression, so any other expression there
/// throws.
/// </summary>
private static void CollectFromCondition( ItemList<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.SqlConditionNode node)
{if(node is EvdeFen.Sql.SqlCondition){EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition)node;if(condition.GetLogicOp()==EvdeFen.Sql.SqlLogicalOperator.Or){return;}
ItemList<EvdeFen.Sql.SqlColumn> leftColumns = new ItemList<EvdeFen.Sql.SqlColumn>( );ItemList<EvdeFen.Sql.SqlColumn> rightColumns = new ItemList<EvdeFen.Sql.SqlColumn>( );CollectFromExpression(leftColumns,condition.GetLeft());CollectFromExpression(rightColumns,condition.GetRight());KeyValueMap<string,EvdeFen.Sql.SqlColumn> leftByName = new KeyValueMap<string,EvdeFen.Sql.SqlColumn>( );KeyValueMap<string,EvdeFen.Sql.SqlColumn> matchedByName = new KeyValueMap<string,EvdeFen.Sql.SqlColumn>( );foreach( EvdeFen.Sql.SqlColumn leftColumn in leftColumns )
{string name = leftColumn.GetColumnName().ToLower();leftByName.Put(name,leftColumn);}
// Right-side columns with no matching left name are added first. A match is only recorded, which
// makes the left pass skip that name too.
foreach( EvdeFen.Sql.SqlColumn rightColumn in rightColumns )
{string name = rightColumn.GetColumnName().ToLower();if(leftByName.ContainsKey(name)){matchedByName.Put(name,rightColumn);}else{columns.Add(rightColumn);}
}
// Every left column with a recorded name is skipped, including repeated left columns that share
// the name.
foreach( EvdeFen.Sql.SqlColumn leftColumn in leftColumns )
{string name = leftColumn.GetColumnName().ToLower();if(!matchedByName.ContainsKey(name)){columns.Add(leftColumn);}
}
}else if(node is EvdeFen.Sql.SqlConditionNot){EvdeFen.Sql.SqlConditionNot notCondition = (EvdeFen.Sql.SqlConditionNot)node;CollectFromExpression(columns,notCondition.GetCondition());}else if(node is EvdeFen.Sql.SqlConditionExists){EvdeFen.Sql.SqlConditionExists exists = (EvdeFen.Sql.SqlConditionExists)node;CollectFromQuery(columns,exists.GetSubQuery());}else if(node is EvdeFen.Sql.SqlConditionInSelect){EvdeFen.Sql.SqlConditionInSelect inSelect = (EvdeFen.Sql.SqlConditionInSelect)node;CollectFromExpression(columns,inSelect.GetLeft());EvdeFen.Sql.SqlExpression right = inSelect.GetRight();if(right!=null){CollectFromQuery(columns,((EvdeFen.Sql.SqlSubQueryExpression)right).GetQuery());}
}else if(node is EvdeFen.Sql.SqlCriteria){EvdeFen.Sql.SqlCriteria criteria = (EvdeFen.Sql.SqlCriteria)node;if(criteria.GetLeft()!=null){CollectFromExpression(columns,criteria.GetLeft());if(!StringUtil.EqualsIgnoreCase("PREDICT TRUE",criteria.GetCustomOp())){CollectFromExpression(columns,criteria.GetRight());}
}
// The escape expression is walked even when the left operand is null. A "PREDICT TRUE" custom
// operator, compared case-insensitively, keeps the right operand out of the result.
CollectFromExpression(columns,criteria.GetEscape());}
}
public ColumnCollector( ){}}
/// <summary>
/// Every member shares the single static map, and each read or write runs under a lock on that map.
/// </summary>
internal class StatementRegistry {
/// <summary>
/// Uses the statement's own connection id.
/// </summary>
public static string GetOrCreate( StatementBase statement,DateValue owner)
{return GetOrCreate(statement,statement.GetConnection().GetConnectionId(),owner);}
/// <summary>
/// 017's statements (a REPLICATE run) register under their connection's id the same way.
/// </summary>
public static string GetOrCreate( EvdeFen.Sql.IDataStatement statement,string connectionId,DateValue owner)
{lock(entries){RegistryEntry entry = FindByStatement(statement);if(entry==null){entry = new RegistryEntry(statement,connectionId,owner);entries.Put(entry.Id,entry);}
// An existing entry is reused, so one statement object keeps one id while its entry stays. The
// connection id passed in becomes the new entry's Signature, which is the value FindEntries
// filters on.
return entry.Id;}
}
/// <summary>
/// With a non-empty id this is a direct lookup, and a null signature matches any entry. Otherwise
/// every entry is scanned. Results are clones, so changing Pinned or UsageCount on them leaves the
/// registry unchanged.
/// </summary>
public static RegistryEntry[] FindEntries( string signature,string id)
{lock(entries){ItemList<RegistryEntry> found = new ItemList<RegistryEntry>( );if(!StringUtil.IsNullOrEmpty(id)){RegistryEntry entry = GetEntry(id);if(entry!=null&&(signature==null||StringUtil.EqualsIgnoreCase(entry.Signature,signature))){found.Add(entry.Clone());}
}else{IReadable keys = entries.GetKeys();while(keys.HasValue()){RegistryEntry candidate = entries.Get((string)keys.GetValueObject());if(signature==null||StringUtil.EqualsIgnoreCase(signature,candidate.Signature)){if(id==null||StringUtil.EqualsIgnoreCase(id,candidate.Id)){found.Add(candidate.Clone());}
}
}
}
return found.ToArray();}
}
/// <summary>
/// Returns false for a null id and for an id with no entry.
/// </summary>
public static bool IsPinned( string id)
{if(id!=null){lock(entries){RegistryEntry entry = GetEntry(id);if(entry!=null){return entry.Pinned;}
}
}
return false;}
/// <summary>
/// Does nothing for a null or unknown id. The change is made on the stored entry, so it is not
/// reflected in clones already handed out.
/// </summary>
public static void SetPinned( string id,bool pinned)
{if(id!=null){lock(entries){RegistryEntry entry = GetEntry(id);if(entry!=null){entry.Pinned = pinned;}
}
}
}
/// <summary>
/// Adds count as given, so a negative count lowers the total. It does nothing for a null or unknown
/// id.
/// </summary>
public static void AddUsage( string id,long count)
{if(id!=null){lock(entries){RegistryEntry entry = GetEntry(id);if(entry!=null){entry.UsageCount+=count;}
}
}
}
/// <summary>
/// Removing an absent id does nothing.
/// </summary>
public static void Remove( string id)
{lock(entries){if(entries.ContainsKey(id)){entries.RemoveKey(id);}
}
}
/// <summary>
/// Scans all entries and compares statements by reference. It takes no lock of its own; GetOrCreate
/// calls it while holding the map lock.
/// </summary>
public static RegistryEntry FindByStatement( EvdeFen.Sql.IDataStatement statement)
{IReadable keys = entries.GetKeys();while(keys.HasValue()){RegistryEntry entry = entries.Get((string)keys.GetValueObject());if(statement==entry.GetStatement()){return entry;}
}
return null;}
/// <summary>
/// Callers already hold the lock on the map. Monitor locks in C# are reentrant, so this nested lock
/// does not block.
/// </summary>
private static RegistryEntry GetEntry( string id)
{lock(entries){if(entries.ContainsKey(id)){return entries.Get(id);}
return null;}
}
public StatementRegistry( ){}private static KeyValueMap<string,RegistryEntry> entries = new KeyValueMap<string,RegistryEntry>();}
/// <summary>
/// Id, Signature, Owner and OriginalQuery are fixed at construction. Pinned and UsageCount are the
/// only fields that change.
/// </summary>
internal class RegistryEntry {
public readonly string Id;public readonly string Signature;public readonly string OriginalQuery;public readonly DateValue Owner;public bool Pinned;public long UsageCount;private readonly EvdeFen.Sql.IDataStatement statement;
/// <summary>
/// Each new entry gets a fresh GUID string as its id, starts unpinned and has a usage count of
/// zero.
/// </summary>
public RegistryEntry( EvdeFen.Sql.IDataStatement statement,string signature,DateValue owner):this(statement,NewId(),signature,owner,false,0L){}
/// <summary>
/// Reads the query text from the statement at once, so the statement and its query must not be null
/// here.
/// </summary>
private RegistryEntry( EvdeFen.Sql.IDataStatement statement,string id,string signature,DateValue owner,bool pinned,long usageCount){this.statement = statement;this.Id = id;this.Owner = owner;this.Pinned = pinned;this.UsageCount = usageCount;this.Signature = signature;this.OriginalQuery = this.statement.GetQuery().GetOriginal();}
public EvdeFen.Sql.IDataStatement GetStatement( ){return this.statement;}
/// <summary>
/// The copy shares the same id and statement reference and takes the current Pinned and UsageCount
/// values. Later changes to either object do not reach the other.
/// </summary>
public RegistryEntry Clone( ){return new RegistryEntry(this.statement,this.Id,this.Signature,this.Owner,this.Pinned,this.UsageCount);}
private static string NewId( ){return Guid.NewGuid().ToString();}
}
internal partial class RetryingPageSource: IFlushable {
/// <summary>
/// attempts counts failures since the last success, and waitMs is the delay before the next retry.
/// errors keeps every validation failure until a success clears it.
/// </summary>
public const int DefaultWaitMs = 2000;public const int DefaultMaxRetries = 4;private EvdeFen.Sql.IDataConnection connection;private int attempts;private int waitMs;private int maxRetries;private IFlushable inner;private ItemList<ValidationException> errors;
/// <summary>
/// The wait time and retry limit are read once, at construction.
/// </summary>
public RetryingPageSource( EvdeFen.Sql.IDataConnection connection,IFlushable inner){this.connection = connection;this.inner = inner;this.errors = new ItemList<ValidationException>( );this.attempts = 0;this.waitMs = this.GetRetryWaitTime();this.maxRetries = this.GetMaxRetries();}
/// <summary>
/// Retries on a ValidationException, whether thrown directly or nested in a MirorelException. A
/// MirorelException with no nested validation error is rethrown. With the defaults and negative
/// error indexes, the sleeps are 2000, 4000, 8000 and 16000 ms, and after the fourth failure the
/// method returns without throwing.
/// </summary>
public void Flush( ){bool succeeded = false;while(!this.IsExhausted()){ValidationException error = null;try{this.inner.Flush();succeeded = true;this.attempts = 0;this.waitMs = this.GetRetryWaitTime();break;}
catch(ValidationException validationError){error = validationError;}
catch(MirorelException failure){error = this.FindValidationError(failure);if(error==null){throw failure;}
}
// A positive error index replaces the wait for this sleep and keeps it from doubling afterward.
if(error!=null){if(error.GetIndex()>0){this.waitMs = error.GetIndex();}
System.Threading.Thread.Sleep(this.waitMs);this.RecordRetry(error);}
}
// The counters are reset even after giving up, so the next call starts fresh. Errors are cleared
// only on success, which lets callers read the failures from GetErrors once retries run out.
this.attempts = 0;this.waitMs = this.GetRetryWaitTime();if(succeeded){this.errors.Clear();}
}
public void ExecuteInner( ){this.inner.Flush();}
/// <summary>
/// The first try only fetches, relying on an earlier Flush. Every retry re-runs the inner Flush
/// first, and a failure during that re-run is retried the same way.
/// </summary>
public ItemList<DataRow2> FetchRetrying( ){bool succeeded = false;bool reexecute = false;ItemList<DataRow2> rows = null;while(!this.IsExhausted()){ValidationException error = null;try{if(reexecute){this.ExecuteInner();}rows = this.inner.FetchRetrying();succeeded = true;this.attempts = 0;this.waitMs = this.GetRetryWaitTime();break;}
catch(ValidationException validationError){error = validationError;}
catch(MirorelException failure){error = this.FindValidationError(failure);if(error==null){throw failure;}
}
if(error!=null){if(error.GetIndex()>0){this.waitMs = error.GetIndex();}
System.Threading.Thread.Sleep(this.waitMs);this.RecordRetry(error);reexecute = true;}
}
this.attempts = 0;this.waitMs = this.GetRetryWaitTime();if(succeeded){this.errors.Clear();}
// Null when every attempt failed.
return rows;}
public ItemList<ValidationException> GetErrors( ){return this.errors;}
private bool IsExhausted( ){return this.attempts>=this.maxRetries;}
/// <summary>
/// Doubling happens only for a negative error index. An index of zero keeps the current wait
/// unchanged.
/// </summary>
private void RecordRetry( ValidationException error){this.attempts++;if(error.GetIndex()<0){this.waitMs*=2;}
// The retry is logged at level 2 only when the connection is a ConnectionBase.
this.errors.Add(error);if(this.connection is ConnectionBase){((ConnectionBase)this.connection).WriteLog(ResourceMessages.Format("Retrying the request attempt number [{0}] after finding error: {1}",new object[]{this.attempts,StringUtil.GetExceptionMessage(error)}),2);}
}
/// <summary>
/// A connection property set to 0 or more comes first, then the global option, then 2000 ms. A
/// value that cannot be parsed, or an exception while reading it, counts as unset, and 0 gives
/// retries with no wait.
/// </summary>
private int GetRetryWaitTime( ){int waitTime;int configured = 0;try{configured = StringUtil.ParseInt(this.connection.GetConnectionProperty("RetryWaitTime"),-1);}
catch(MirorelException error){configured = -1;}
if(configured>-1){waitTime = configured;}
else if(DataAccessRegistry.OptionBuilder.GetConfigAsInteger(EvdeFen.Sql.DbOptions.RetryWaitTime)>-1){waitTime = DataAccessRegistry.OptionBuilder.GetConfigAsInteger(EvdeFen.Sql.DbOptions.RetryWaitTime);}
else{waitTime = 2000;}
return waitTime;}
/// <summary>
/// Uses the same order of sources as the wait time. Any result of 0 or less becomes 1, so a
/// configured 0 still allows one attempt.
/// </summary>
private int GetMaxRetries( ){int retries;int configured = 0;try{configured = StringUtil.ParseInt(this.connection.GetConnectionProperty("MaximumRequestRetries"),-1);}
catch(MirorelException error){configured = -1;}
if(configured>-1){retries = configured;}
else if(DataAccessRegistry.OptionBuilder.GetConfigAsInteger(EvdeFen.Sql.DbOptions.MaximumRequestRetries)>-1){retries = DataAccessRegistry.OptionBuilder.GetConfigAsInteger(EvdeFen.Sql.DbOptions.MaximumRequestRetries);}
else{retries = 4;}
if(retries<=0){retries = 1;}
return retries;}
/// <summary>
/// Looks only at the inner exception chain, never at the failure itself, and returns the first
/// ValidationException it finds.
/// </summary>
private ValidationException FindValidationError( MirorelException failure){for(Exception cause = failure.InnerException;cause!=null;cause = cause.InnerException){if(cause is ValidationException){return (ValidationException)cause;}
}
return null;}
}
/// <summary>
/// The source is cast to a string name by the subclasses. log is the executor's connection, fixed
/// at construction.
/// </summary>
internal abstract class PageRequestBase: IFlushable {
protected internal ConnectionBase log;protected internal RequestContext2 executor;protected internal RequestContext3 connection;protected internal object source;protected internal PropertyMap parameters;
public abstract  void  Flush(   );
public abstract  ItemList<DataRow2>  FetchRetrying(   );
protected internal PageRequestBase( RequestContext2 executor,RequestContext3 connection,object source,PropertyMap parameters){this.connection = connection;this.source = source;this.parameters = parameters;this.executor = executor;this.log = this.executor.GetConnection();}
public ConnectionBase GetLog( ){return this.log;}
/// <summary>
/// Builds a new instance on each call, and only when the source is a string registered in
/// AdditionalStatementTypes. Otherwise it returns null.
/// </summary>
protected internal CachedQuery FindCachedQuery( ){CachedQuery query = null;if(this.source is string){if(DataAccessRegistry.AdditionalStatementTypes!=null&&DataAccessRegistry.AdditionalStatementTypes.ContainsKey((string)this.source)){query = (CachedQuery)PlatformUtils.CreateInstance(DataAccessRegistry.AdditionalStatementTypes.Get((string)this.source));}
}
return query;}
}
internal sealed class SimplePageRequest: PageRequestBase {
private RowBatch rows;
public SimplePageRequest( RequestContext2 executor,RequestContext3 connection,object source,PropertyMap parameters):base(executor,connection,source,parameters){}
/// <summary>
/// When the name does not resolve, nothing runs and rows stays as it was. The root callback must be
/// set before execution so that results flow into the new batch, and the connection must be a
/// CallFacade or the cast throws.
/// </summary>
public override  void  Flush(   ){ResolvedObjectName name = this.executor.ResolveObjectName((string)this.source);if(name!=null){this.rows = new RowBatch();((CallFacade)this.connection).GetContext().SetRootCallback(new ChainedResultHandler(this.rows));this.executor.ExecuteWithOptions(this.connection,name,this.parameters);}
}
/// <summary>
/// Returns an empty list rather than null when Flush never ran or the batch had nothing to return.
/// </summary>
public override  ItemList<DataRow2>  FetchRetrying(   ){ItemList<DataRow2> result = null;if(this.rows!=null){result = this.rows.TakeRows();}
if(result==null){return new ItemList<DataRow2>( );}
return result;}
}
internal sealed class IteratorPageRequest: PageRequestBase {
/// <summary>
/// An acquire gives up after two minutes of waiting on the semaphore.
/// </summary>
private const int AcquireTimeoutMs = 120000;private IEventTarget eventTarget;private MirorelIterator iterator;private string queryId;private int slot;
/// <summary>
/// A null query gives an empty query id, and the query id becomes part of the semaphore key.
/// </summary>
public IteratorPageRequest( RequestContext2 executor,RequestContext3 connection,object source,PropertyMap parameters,EvdeFen.Sql.SQLQuery query,IEventTarget eventTarget):base(executor,connection,source,parameters){this.eventTarget = eventTarget;if(query!=null){this.queryId = query.GetQueryId();}
else{this.queryId = "";}
}
/// <summary>
/// The slot is acquired before the name is resolved. It is given back in the finally block of
/// FetchRetrying, or at once if Flush fails, so every successful Flush must be followed by a FetchRetrying call.
/// </summary>
public override  void  Flush(   ){this.slot = AcquireSlot(this.log,this.queryId);try{ResolvedObjectName name = this.executor.ResolveObjectName((string)this.source);if(name!=null){PropertyMap options = this.parameters;if(options==null){options = new PropertyMap( );}
// When parameters is not null, options is that same map, so the slot number is written into the
// caller's parameters.
options.Put("iterator@key",System.Convert.ToString(this.slot));this.iterator = this.executor.BuildResult(this.connection,name,options,this.eventTarget);}
// The iterator gets its state listener only when the event target implements ISizeLimited.
if(this.iterator!=null){this.iterator.SetOverflowPolicy(1);this.iterator.SetTimeoutSeconds(-1);if(this.eventTarget is ISizeLimited){this.iterator.SetStateListener((ISizeLimited)this.eventTarget);}
}
}
catch{ReleaseSlot(this.log,this.queryId,this.slot);throw;}
}
/// <summary>
/// Drains the iterator until it finishes or a wait reports no item. The finally block releases the
/// slot that Flush acquired, even when there was no iterator.
/// </summary>
public override  ItemList<DataRow2>  FetchRetrying(   ){try{ItemList<DataRow2> rows = new ItemList<DataRow2>( );if(this.iterator==null){return rows;}
while(!this.iterator.IsFinished()&&this.iterator.WaitForItem(-1)){rows.Add(this.iterator.Next());}
return rows;}
finally{ReleaseSlot(this.log,this.queryId,this.slot);}
}
/// <summary>
/// Returns the connection's released slot numbers as strings and marks them reserved in the same
/// step, so a second call does not return them again. It throws when _userconnection is not set.
/// </summary>
public static ItemList<string> ListIteratorKeys( EvdeFen.Sql.IDataConnection connection)
{string userConnection = connection.GetConnectionProperty("_userconnection");if(StringUtil.IsNullOrEmpty(userConnection)){throw ErrorFactory2.Create("CoreException","Unknown connection: _userconnection is not defined");}
lock(slotPools){if(slotPools.ContainsKey(userConnection)){return slotPools.Get(userConnection).TakeReleased();}
}
return new ItemList<string>( );}
/// <summary>
/// Falls back to 5 when the property is absent or cannot be parsed.
/// </summary>
private static int GetMaxThreads( EvdeFen.Sql.IDataConnection connection)
{int maxThreads = 5;string configured = connection.GetConnectionProperty("MaxThreads");try{maxThreads = StringUtil.ParseInt(configured,5);}
catch(MirorelException error){maxThreads = 5;}
return maxThreads;}
/// <summary>
/// Keeps one semaphore per "userConnection:queryId" key, sized from MaxThreads when the key is
/// first seen, and one slot pool per user connection shared by all of its queries. With MaxThreads
/// 5, a sixth concurrent Flush for the same key blocks until a release, or fails after 120 s.
/// </summary>
private static int AcquireSlot( EvdeFen.Sql.IDataConnection connection,string queryId)
{Semaphore semaphore = null;string userConnection = connection.GetConnectionProperty("_userconnection");if(StringUtil.IsNullOrEmpty(userConnection)){throw ErrorFactory2.Create("mirorel:pageresult:acquire page","Unknown connection: _userconnection is not defined");}
string key = userConnection + ":" + queryId;IteratorSlotPool pool;lock(semaphores){if(!semaphores.ContainsKey(key)){int maxThreads = GetMaxThreads(connection);semaphore = new Semaphore(maxThreads,maxThreads);semaphores.Put(key,semaphore);}
else{semaphore = semaphores.Get(key);}
}
lock(slotPools){if(!slotPools.ContainsKey(userConnection)){pool = new IteratorSlotPool();slotPools.Put(userConnection,pool);}
else{pool = slotPools.Get(userConnection);}
}
// Any exception from waiting is replaced by a generic acquire error.
bool acquired;try{acquired = semaphore.WaitOne(AcquireTimeoutMs);}
catch(Exception error){throw ErrorFactory2.Create("mirorel:iterator","Failed to acquire iterator semaphore.");}
if(!acquired){throw ErrorFactory2.Create("mirorel:iterator","Timeout when acquiring iterator semaphore.");}
// A slot number is assigned only after the semaphore has been entered.
return pool.Acquire();}
/// <summary>
/// Returns the slot to the pool before releasing the semaphore. When the key's semaphore has been
/// removed, only the slot is returned, and a slot number outside the pool's current list throws.
/// </summary>
private static void ReleaseSlot( EvdeFen.Sql.IDataConnection connection,string queryId,int slot)
{Semaphore semaphore = null;string userConnection = connection.GetConnectionProperty("_userconnection");string key = userConnection + ":" + queryId;lock(semaphores){if(semaphores.ContainsKey(key)){semaphore = semaphores.Get(key);}
}
lock(slotPools){if(slotPools.ContainsKey(userConnection)){slotPools.Get(userConnection).Release(slot);}
}
if(semaphore!=null){semaphore.Release(1);}
}
/// <summary>
/// Drops every semaphore whose key starts with this user connection's prefix. Later acquires then
/// create new semaphores at full count.
/// </summary>
public static  void  ReleaseAllIterators( EvdeFen.Sql.IDataConnection connection)
{string userConnection = connection.GetConnectionProperty("_userconnection");lock(semaphores){IReadable keys = semaphores.GetKeys();while(keys.HasValue()){string key = (string)keys.GetValueObject();if(key.StartsWith(userConnection+":")){semaphores.RemoveKey(key);}
}
}
lock(slotPools){IReadable poolKeys = slotPools.GetKeys();while(poolKeys.HasValue()){string key = (string)poolKeys.GetValueObject();if(key.StartsWith(userConnection+":")){slotPools.Get(key).Reset();}
}
}
}
/// <summary>
/// Removes only this query's semaphore. All reserved slots in the connection's pool go back to
/// released, whichever query they came from.
/// </summary>
public static  void  RemoveIteratorKey( EvdeFen.Sql.IDataConnection connection,string queryId)
{string userConnection = connection.GetConnectionProperty("_userconnection");string key = userConnection + ":" + queryId;lock(semaphores){if(semaphores.ContainsKey(key)){semaphores.RemoveKey(key);}
}
lock(slotPools){if(slotPools.ContainsKey(userConnection)){slotPools.Get(userConnection).ReleaseReserved();}
}
}
/// <summary>
/// The two maps are locked separately and never together. slotPools is keyed by user connection and
/// semaphores by "userConnection:queryId".
/// </summary>
private static KeyValueMap<string,IteratorSlotPool> slotPools = new KeyValueMap<string,IteratorSlotPool>();private static KeyValueMap<string,Semaphore> semaphores = new KeyValueMap<string,Semaphore>();}
internal sealed partial class IteratorSlotPool {
/// <summary>
/// Each slot number is an index into slots, and the value stored there is its state. Entries are
/// never removed; only Reset empties the list.
/// </summary>
private static int StateInUse = 1;private static int StateReserved = 2;private static int StateReleased = 3;private object syncRoot;private ItemList<int> slots;
public IteratorSlotPool( ){this.syncRoot = new object();this.slots = new ItemList<int>( );}
/// <summary>
/// Marks every released slot as reserved and returns its number, so a later Acquire cannot reuse
/// those slots.
/// </summary>
public ItemList<string>  TakeReleased(   )
{ItemList<string> keys = new ItemList<string>( );lock(this.syncRoot){for(int index = 0;index<this.slots.Size();index++){if(this.slots.Get(index)==IteratorSlotPool.StateReleased){keys.Add(StringUtil.IntToString(index));this.slots.Set(index,IteratorSlotPool.StateReserved);}
}
}
return keys;}
/// <summary>
/// Reuses the lowest released slot, or appends a new one. For example, states [1,3,1] return slot
/// 1, while [1,1] append a slot and return 2. Reserved slots are never reused here.
/// </summary>
public int  Acquire(   )
{int slot = -1;lock(this.syncRoot){for(int index = 0;index<this.slots.Size();index++){if(this.slots.Get(index)==IteratorSlotPool.StateReleased){slot = index;break;}
}
if(slot<0){this.slots.Add(IteratorSlotPool.StateInUse);slot = this.slots.Size()-1;}
else{this.slots.Set(slot,IteratorSlotPool.StateInUse);}
return slot;}
}
/// <summary>
/// Throws for a number outside the list. Otherwise the slot becomes released, whatever its state
/// was before.
/// </summary>
public  void  Release( int slot)
{lock(this.syncRoot){if(slot<0||slot>=this.slots.Size()){throw new MirorelException("MIRORELIterator","Should not happen.");}
this.slots.Set(slot,IteratorSlotPool.StateReleased);}
}
public  void  ReleaseReserved(    )
{lock(this.syncRoot){for(int index = 0;index<this.slots.Size();index++){if(this.slots.Get(index)==IteratorSlotPool.StateReserved){this.slots.Set(index,IteratorSlotPool.StateReleased);}
}
}
}
/// <summary>
/// Swaps in an empty list, so slot numbering starts again at 0.
/// </summary>
public  void  Reset(    )
{lock(this.syncRoot){this.slots = new ItemList<int>( );}
}
}
/// <summary>
/// Works like IteratorPageRequest without the semaphore and slot bookkeeping, so it does not limit
/// concurrent iterators.
/// </summary>
internal sealed class PagedRequest: PageRequestBase {
private IEventTarget eventTarget;private MirorelIterator iterator;
public PagedRequest( RequestContext2 executor,RequestContext3 connection,object source,PropertyMap parameters,IEventTarget eventTarget):base(executor,connection,source,parameters){this.eventTarget = eventTarget;}
/// <summary>
/// When the name does not resolve, no iterator is built here.
/// </summary>
public override  void  Flush(   ){ResolvedObjectName name = this.executor.ResolveObjectName((string)this.source);if(name!=null){PropertyMap options = this.parameters;if(options==null){options = new PropertyMap( );}
this.iterator = this.executor.BuildResult(this.connection,name,options,this.eventTarget);}
if(this.iterator!=null){this.iterator.SetOverflowPolicy(1);this.iterator.SetTimeoutSeconds(-1);if(this.eventTarget is ISizeLimited){this.iterator.SetStateListener((ISizeLimited)this.eventTarget);}
}
}
/// <summary>
/// Returns an empty list when no iterator exists. Otherwise it collects items until the iterator
/// finishes or a wait fails.
/// </summary>
public override  ItemList<DataRow2>  FetchRetrying(   ){ItemList<DataRow2> rows = new ItemList<DataRow2>( );if(this.iterator==null){return rows;}
while(!this.iterator.IsFinished()&&this.iterator.WaitForItem(-1)){rows.Add(this.iterator.Next());}
return rows;}
}
}
