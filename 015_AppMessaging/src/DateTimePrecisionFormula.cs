/*
 * Returns a temporal column's precision. For data types 5 and 6 a missing or unparsable precision
 * defaults to 6, for type 17 it defaults to 0, and other types give null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class DateTimePrecisionFormula : IFormula{
public object Evaluate(object info){
int precision=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"NumericPrecision",16),-1),dataType=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"DataType",16),-1);
switch(dataType){
case 5:
case 6:
return precision<=-1?6:precision;
case 17:
return precision<=-1?0:precision;
default:return null;
}
}
public SqlFormulaColumn GetColumn(){return null;}
public IFunction GetFunction(){return null;}
}
}
