/*
 * Exposes a connection's properties by name. Reads map a few special names to computed values and
 * otherwise fall back to the connection's own properties. Writes go through only for underscore
 * names.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal class ConnectionPropertyAccessor : CommandParameter{
internal ConnectionBase Connection;
public ConnectionPropertyAccessor(ConnectionBase connection){Connection=connection;}
public string ResolveItem(string name){
string value=null;
if(name.Equals("_hashcode")) value=Connection.GetInstanceId();
else if(StringHelper.EqualsIgnoreCase(name,"connectionobject")) value=Connection.BuildConnectionString(false);
else if(name.Equals("_defaultlocation")){
value = Connection.GetConnectionProperty("Location");
if(value==null || value.Length==0){
try{value=new CommandDetector(Connection.GetDefaultLocation()).GetParent();}catch(Exception){}
} else if(value.StartsWith("file://")){ value=StringUtil.FromFileUri(value);}
} else value=Connection.GetConnectionProperty(name);
return value;
}
public string ToDisplayString(string name,string value){
// Returns null without writing for names that do not start with an underscore, and for _hashcode.
if(!name.StartsWith("_") || name.Equals("_hashcode")) return null;
Connection.SetProperty(name,value);
return value;
}
public string[] GetItemNames(){
ItemList<string> names=Connection.ListConnectionPropertyNames();
// connectionobject resolves but is not among the connection's property names, so it is added here.
names.Add("connectionobject");
return names.ToArray(typeof(string)); 
}
public string GetQueryName(){return "_connection";}
}
}
