/*
 * Implements SCOPE_IDENTITY by reading the key column's value from the first row held by the
 * connection's metadata loader, for the loader's table. A missing evaluator, connection, loader,
 * key or row, or any exception, gives null.
 */
using System;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class ScopeIdentityFunction:SqlFunctionBase2{
internal static readonly string ScopeIdentityFunctionName="SCOPE_IDENTITY";
public ScopeIdentityFunction():base(ScopeIdentityFunctionName,16,0,0){}
public override object Evaluate(object[] args){
if(args!=null && args.Length>=2){
FormulaEvaluator evaluator = (FormulaEvaluator)args[0];
ConnectionBase connection;QueryState state=null;
if (evaluator!=null) {
connection = evaluator.GetConnection();if (connection!=null) state=connection.GetMetadataLoader();

if(state!=null) {
try {
ColumnInfoCollection columns = connection.FindColumns(state.GetCatalog(), state.GetSchema(),state.GetTableName());
for(int index = 0; index <columns.Count() ; index++ ) {
// Key columns are tried in column order, and a key is passed over when no rows are loaded. The
// value is read under the lowercased key name.
if(columns.IsKeyAt(index)){
string keyName = columns.ColumnNameAt(index);
ItemList<DataRow2> rows = state.LoadResults();
if(rows != null && rows.Size()>0 && keyName!= null  )
{
return rows.Get( 0 ).GetValue(keyName.ToLower());
}
}
}
}catch(Exception){}
}
}
}
return null;
}
}
}
