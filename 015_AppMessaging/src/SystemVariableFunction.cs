/*
 * Answers SYSTEM_VARIABLE only for @@ROWCOUNT, matched case-insensitively against the third
 * argument, by returning the metadata loader's record count. A negative count or any other name
 * gives null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class SystemVariableFunction: SqlFunctionBase2{
internal static readonly string SystemVariableFunctionName="SYSTEM_VARIABLE";
public SystemVariableFunction():base(SystemVariableFunctionName,11,1,1){}
public override object Evaluate(object[] args){
if(args!=null && args.Length>=3){
//ServerSide Function rowcount 
FormulaEvaluator evaluator = (FormulaEvaluator)args[0];
ConnectionBase connection;QueryState state=null;
if (evaluator!=null) {
connection = evaluator.GetConnection();if (connection!=null) state=connection.GetMetadataLoader();
}
if(state!=null && (StringHelper.EqualsIgnoreCase((string)args[2],"@@ROWCOUNT"))) {
int count = state.GetRecordCount();
return count<=-1?null:(object)count;
}
}
return null;
}
}
}
