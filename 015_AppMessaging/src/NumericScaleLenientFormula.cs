/*
 * Returns the parsed scale value for data types 2, 7, 10, 11 and 12. A negative or unparsable
 * value, or any other type, gives null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class NumericScaleLenientFormula : IFormula{
public object Evaluate(object info){
int scale=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"NumbericScale",16),-1),dataType=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"DataType",16),-1);
if(scale<=-1)return null;
switch(dataType) {
case 2:
case 7:
case 10:
case 11:
case 12:
return scale;
default: return null;
}
}
public SqlFormulaColumn GetColumn(){return null;}
public IFunction GetFunction(){return null;}
}
}
