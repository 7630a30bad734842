/*
 * Returns a numeric column's scale for data types 2, 7, 10, 11 and 12; unlike precision, types 8
 * and 15 are excluded. A missing scale or any other type gives null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class NumericScaleFormula : IFormula{
public object Evaluate(object info){
int scale=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"NumericScale",16),-1),dataType=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"DataType",16),-1);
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
