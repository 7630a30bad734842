/*
 * Hands out database connections, reusing pooled ones when the merged connection settings turn
 * pooling on and opening a standalone connection otherwise. Pools live in a static map keyed by
 * the connection string plus any extra properties. Writers build a full copy of the map under
 * syncRoot and swap the reference in, so lookups run without locking. A timer prunes idle
 * connections in every pool every three seconds. ReleaseConn returns pooled connections to their
 * pool and closes the rest. ClearPool shuts a pool down and drops it from the map, so the next
 * Acquire for that key builds a new one.
 */
using System;
using System.Data.Common;
using System.Threading;
using EvdeFen.Sql;
namespace App.Messaging{
internal class ConnectionPool : IConnectionPool{
public static readonly string UseConnectionPoolingKey="useconnectionpooling";
public static readonly string PoolMaxSizeKey="poolmaxsize";
public static readonly string PoolMinSizeKey="poolminsize";
public static readonly string PoolWaitTimeKey="poolwaittime";
public static readonly string ConnectionLifetimeKey="connectionlifetime";
public static readonly string PoolIdleTimeoutKey="poolidletimeout";
/// <summary>
/// Used as both the first delay and the period of cleanupTimer, in milliseconds.
/// </summary>
private static readonly int CleanupIntervalMs=3000;
private static ConnectionPool instance;
private ProviderTypePair providerTypes;
private static object syncRoot=new object();
/// <summary>
/// Acquire and ClearPool replace this whole map rather than changing it, so a map already read is
/// not altered under the reader.
/// </summary>
private static KeyValueMap<string,ConnectionPool2> pools=new KeyValueMap<string,ConnectionPool2>();
/// <summary>
/// Created with the static fields, so pruning starts 3000 ms after the type initializes and then
/// repeats every 3000 ms on a thread-pool thread.
/// </summary>
private static Timer cleanupTimer=new Timer(new TimerCallback(CleanupIdlePools),null,CleanupIntervalMs,CleanupIntervalMs);
public ConnectionPool(){}
/// <summary>
/// The unlocked check skips the lock once the instance exists. The check inside the lock covers a
/// thread that waited while another thread created the instance.
/// </summary>
public static ConnectionPool GetInstance(){
if(instance==null){
lock(syncRoot){
if(instance==null){
instance=new ConnectionPool();
}
}
}
return instance;
}
/// <summary>
/// Returns null for a null key or an unknown key. Pools are stored only when pooling is on, so keys
/// of unpooled connection strings also give null.
/// </summary>
public ConnectionPool2 GetPool(string key){
ConnectionPool2 pool=null;
if(key!=null && pools.ContainsKey(key)) {
pool = pools.Get(key);
}
return pool;
}
public IDataConnection Acquire(string name,string connectionString) { return Acquire(name,connectionString,null);}
public IDataConnection Acquire(string name,string connectionString,PropertyMap extra){
// With no extra properties the key is the connection string itself, so identical strings share one
// pool.
string key = BuildPoolKey(connectionString,extra);
ConnectionPool2 pool=null;
if(pools.ContainsKey(key)){
pool=pools.Get(key);
}else{
// Looks the key up again under the lock, because another thread may have added the pool between
// the unlocked check and taking the lock.
lock(syncRoot){
if(pools.ContainsKey(key)){
pool=pools.Get(key);
}else{
// If the merged settings leave pooling off, no pool is created or stored and pool stays null.
PropertyMap settings = ParseConnectionString(connectionString);
settings= MergeProperties(settings,extra);
PoolOptions options = ParsePoolOptions(settings);
if(options.EnablePooling) {
pool=new ConnectionPool2(name,key,connectionString,settings,options);
KeyValueMap<string,ConnectionPool2> copy = CopyPools(null);
copy.Put(key,pool);
pools = copy;
}
}
}
}
// Pooling is off: this opens a fresh connection with no pool, which ReleaseConn later closes
// instead of returning to a pool.
if(pool==null){
PropertyMap props = ProviderHelper.ParseNameValues(connectionString);
props= MergeProperties(props,extra);

PooledConnection connection = new PooledConnection(name);
connection.SetDefaultCatalog(connectionString);
connection.SetDefaultSchema(key);
IReadable names=props.GetKeys();
while(names.HasValue()){
string prop=(string)names.GetValueObject(); 
object value= props.Get(prop); 
connection.SetProperty(prop,value);
}
// Provider types are applied only if SetProviderTypes was called before this.
if(providerTypes!=null){
connection.GetConnectionStringBuilder().SetSourceType(providerTypes.Source);
connection.GetConnectionStringBuilder().SetTargetType(providerTypes.Target);}
connection.Open();
return connection;
}
pool.SetConnectionEvents(providerTypes);
PooledConnection acquired = null;
// A pool that is already shut down, as ClearPool does before removing it, hands out nothing. The
// retry then looks the key up again and, since ClearPool has removed it, builds a new pool. A null
// from a pool still running is returned to the caller as is.
if(!pool.IsShutdown()) {
acquired = pool.GetConnection();
}
if(acquired==null && pool.IsShutdown()) {//쓸 수 있는 커넥션이 없으면 풀 자체로 다시 호출
return Acquire(name,connectionString,extra);
}
return acquired;
}
public void ReleaseConn(IDataConnection connection) {
// This is a direct cast, so a connection of another type throws InvalidCastException. A null
// passes the cast and is ignored.
PooledConnection pooled = (PooledConnection)connection;
if(pooled==null) return;
ConnectionPool2 pool = pooled.GetPool();
if(pool!=null) pool.ReturnConnection(pooled);//poolconnection 에 추가
else if(pooled.GetState()!=PooledConnection.StateClosed) pooled.CloseAndReset();
}
public void ClearAll(){
// Each key goes through ClearPool, which shuts that pool down and removes it from the map.
lock(pools){
IReadable keys=pools.GetKeys();
while(keys.HasValue()){                      
string key=(string)keys.GetValueObject();                        
ClearPool(key)          ;
}  
}
}
public void ClearPool(string key){
if(key == null) return;
lock(syncRoot){
if(pools.ContainsKey(key)){    ConnectionPool2 pool = pools.Get(key);
// Shutdown comes before removal so Acquire stops handing out from this pool. After the map swap,
// the pool's idle connections are drained.
pool.Shutdown();
pools = CopyPools(key);             pool.DrainIdleConnections();
}
}
}
/// <summary>
/// A full copy of the pool map without the pool under skipKey, for the writers to swap in.
/// </summary>
private static KeyValueMap<string,ConnectionPool2> CopyPools(string skipKey){
KeyValueMap<string,ConnectionPool2> copy = new KeyValueMap<string,ConnectionPool2>();
IReadable keys = pools.GetKeys();
while(keys.HasValue()) {
string existing = ((string)keys.GetValueObject());
// A null skipKey matches no key, so CopyPools(null) copies every pool.
if(!existing.Equals(skipKey)) copy.Put(existing,pools.Get(existing));
}
return copy;
}
public void SetProviderTypes(ProviderTypePair value){providerTypes=value;}
/// <summary>
/// Runs as the timer callback. It returns at once when no pools exist; otherwise it prunes idle
/// connections in each pool.
/// </summary>
public static void CleanupIdlePools(object state){
lock(pools) { if( pools.Count==0 ) return; 
foreach (object item in pools.Values)
			{
						((ConnectionPool2)item).PruneIdleConnections();           
}
}
}
/// <summary>
/// Appends each extra key with its value, or with the value's hash code when the value is not a
/// string. Null and empty-string values add nothing, and a null or empty extra gives the plain
/// connection string.
/// </summary>
internal static string BuildPoolKey(string connectionString,PropertyMap extra){ if(extra==null || extra.Size()==0) return connectionString; KeyBuilder builder=new KeyBuilder(); IReadable keys = extra.GetKeys(); while(keys.HasValue()) { string key = (string)keys.GetValueObject(); object value = extra.Get(key); if( value!=null && !"".Equals(value)) { if(value is string) { builder.Append(key); builder.Append((string)value); } else { builder.Append(key); builder.Append(""+value.GetHashCode());} } } return connectionString+builder.Finish(); }
internal static PoolOptions ParsePoolOptions(PropertyMap settings){
// Pooling stays off unless useconnectionpooling parses to true. In that case the options are min
// 1, max 1, all times zero and pooling disabled.
if(!StringUtil.ParseBool((string)settings.Get(UseConnectionPoolingKey),false)) return new PoolOptions(1,1,0,0,0,false);
// Times are read in seconds and stored in milliseconds. Defaults are min 1, max 100, lifetime 0,
// idle timeout 0 and wait 60, so a missing wait setting gives 60000.
int minSize=StringUtil.ParseInt( (string)settings.Get(PoolMinSizeKey),1),
maxSize=StringUtil.ParseInt( (string)settings.Get(PoolMaxSizeKey),100),
lifetime=StringUtil.ParseInt( (string)settings.Get(ConnectionLifetimeKey) ,0)*1000,
idleTimeout=StringUtil.ParseInt( (string)settings.Get(PoolIdleTimeoutKey),0)*1000,
waitTime=StringUtil.ParseInt( (string)settings.Get(PoolWaitTimeKey),60)*1000;
// Example: poolminsize 20 with poolmaxsize 10 gives a minimum of 10.
if(minSize>maxSize) minSize = maxSize;
return new PoolOptions(minSize,maxSize,idleTimeout,lifetime,waitTime,true);
}
/// <summary>
/// With no extra, the settings are returned unchanged. For a key present in both maps, the value
/// from defaults is kept.
/// </summary>
private PropertyMap MergeProperties(PropertyMap defaults,PropertyMap extra){ if(extra==null)return defaults; IReadable keys=extra.GetKeys(); PropertyMap merged=new PropertyMap();
while(keys.HasValue()){ string key = (string)keys.GetValueObject(); if(defaults.ContainsKey(key))merged.Put(key,defaults.Get(key));else merged.Put(key,extra.Get(key));}
return merged;}
/// <summary>
/// Spaces are removed from keys, so "pool max size" is found as "poolmaxsize".
/// </summary>
private static PropertyMap ParseConnectionString(string connectionString){ PropertyMap result=new PropertyMap(); PropertyMap parsed=ProviderHelper.ParseNameValues(connectionString); IReadable keys=parsed.GetKeys();
while(keys.HasValue()){ string key = (string)keys.GetValueObject(); object value = parsed.Get(key);key=key.Replace(" ",string.Empty);result.Put(key,value);}
return result;}
}
}
