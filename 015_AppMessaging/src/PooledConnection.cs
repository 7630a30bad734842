using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
/// <summary>
/// State moves Idle, Busy, Closed, Released; GetState returns that state code.
/// </summary>
internal class PooledConnection :ConnectionBase , ICloseable{
internal static readonly int StateIdle=0;
internal static readonly int StateBusy=1;
internal static readonly int StateClosed=2;
internal static readonly int StateReleased=3;

internal static readonly string DriverConfigSection="Driver Config";
private int state;
private long idleSince;
private long createdAt;
private ConnectionPool2 pool;
public PooledConnection(string name):base(name){createdAt=Clock.CurrentTimeMillis();}
public override IPlanBuilder CreateProviderInfo(){return new CommandFactory();}
public int GetState(){return state;}
public long GetIdleSince(){return idleSince;}
public long GetCreatedAt(){return createdAt;}
public void SetState(int value){state=value;}
public void SetIdleSince(long value){idleSince=value;}
public override void Open(){
// A connection whose builder names the "Driver Config" section skips the real open.
if(StringUtil.EqualsIgnoreCase(DriverConfigSection,connectionStringBuilder.GetName()))return;
base.Open();
}
internal ConnectionPool2 GetPool(){return pool;}
public PropertyMap GetConnectionProperties(){
PropertyMap result=new PropertyMap();
IReadable keys=properties.GetKeys();
while(keys.HasValue()){string key=((string)keys.GetValueObject()); 
result.Put(key,properties.Get(key));
}
return result;
}
public void SetConnectionProperties(PropertyMap values){
// Replaces all properties rather than merging, then notifies the watcher once.
properties.Clear();
IReadable keys=values.GetKeys();
while(keys.HasValue()){
string key=((string)keys.GetValueObject()); 
properties.Put(key,values.Get(key)) ;
}
PropertyWatcher.RefreshFingerprint(false);
}
internal void SetPool(ConnectionPool2 value){ pool=value;}
public void Close(){ 
// Closes the underlying connection only once; a second Close does not call CloseAndReset again.
if(state!=StateClosed)CloseAndReset();
// CloseAndReset sets the state to Closed first, so this Released transition is not reached after the call
// above.
if(pool!=null && state==StateIdle) state=StateReleased;
}
public override void CloseAndReset(){ state=StateClosed;base.CloseAndReset();}
}
}
