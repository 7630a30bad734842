/*
 * Base for SQL function descriptors. It holds the name, the return data type and the argument
 * count limits, and Prepare builds the result metadata for a call. ServerSideFunction is a variant
 * that evaluates to null locally, reports itself as server-side and can be flagged as an
 * aggregate.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal abstract class SqlFunctionBase2 : IFunction{
private readonly string name;private readonly int returnDataType;private readonly int minArgs;private readonly int maxArgs;
public abstract object Evaluate(object[] args);
public SqlFunctionBase2(string name,int returnDataType,int minArgs,int maxArgs){this.name=name;this.returnDataType=returnDataType;this.minArgs=minArgs;this.maxArgs=maxArgs;}
public string GetName(){return name;}
public int GetReturnDataType(){return returnDataType;}
public int GetMaxArgs(){return maxArgs;}
public int GetMinArgs(){return minArgs;}
public virtual bool IsServerSideFunction(){return false;}
public virtual bool IsAggregateFunction(){return false;}
public virtual  IFunctionArg Prepare(IFunctionArg[] args){
int dataType=GetReturnDataType();                                                                      
// Only an aggregate declared with return type -99 takes its type from its single argument, static
// binding first and then dynamic. If neither binding is set, the type stays -99 when the name
// rules below are applied.
if(dataType==-99 && IsAggregateFunction()){//Aggregate default return type depends on the type of its target
if(args.Length!=1) throw ErrorMessages.CreateException("Function",ErrorMessages.Format("Wrong list of parameters in the aggregate function {0}",new object[]{GetName()}),new object[0]);
if(args[0].GetStaticBinding() !=null)  dataType= args[0].GetStaticBinding().GetDataType();
else if(args[0].GetDynamicBinding()!=null)  dataType= args[0].GetDynamicBinding().GetDataType()  ;
                                                                        
// AVG and MEDIAN turn any type outside 5 to 7, other than 17, into 8, so an argument of type 2
// gives 8. COUNT always gives 11.
if(StringUtil.EqualsIgnoreCase("SUM",GetName())) {
// Example: SUM over type 2 gives 11, and SUM over type 10 or 11 gives 12; other types pass
// through.
if( dataType==2)dataType=11 ;else if( dataType==10 || dataType==11)dataType=12;
}else if(StringUtil.EqualsIgnoreCase("AVG",GetName()) || StringUtil.EqualsIgnoreCase("MEDIAN",GetName())){ if((dataType<5 || dataType>7) && dataType!=17)dataType=8;
}else if(StringUtil.EqualsIgnoreCase("COUNT",GetName())) {
dataType=11;
}
return new FunctionArgument(new MetaInfo(-1,"","","","",GetName(),GetName(),dataType,0,0,0,0,false,false,false,true,true,false,false,null,null,null),null);
}
// Functions that are not aggregates, or that declare a return type other than -99, report their
// declared type.
return new FunctionArgument(new MetaInfo(-1,"","","","",GetName(),GetName(),GetReturnDataType(),0,0,0,0,false,false,false,true,true,false,false,null,null,null),null);
}
}
internal sealed class ServerSideFunction : SqlFunctionBase2{
private bool isAggregate;
public ServerSideFunction(string name, int returnDataType, int minArgs, int maxArgs) : this(name,returnDataType,minArgs,maxArgs,false){}
public ServerSideFunction(string name, int returnDataType, int minArgs, int maxArgs,bool isAggregate) : base(name,returnDataType,minArgs,maxArgs){ this.isAggregate=isAggregate;}
public override object Evaluate(object[] args){return null;}
public override bool IsServerSideFunction(){return true;}
public override bool IsAggregateFunction(){return isAggregate;}
}
}
