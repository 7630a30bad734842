/*
 * Returns a numeric column's precision for data types 2, 7, 8, 10, 11, 12 and 15. A missing or
 * unparsable precision, or any other type, gives null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class ExactNumericPrecisionFormula : IFormula{
public object Evaluate(object info){
int precision=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"NumericPrecision",16),-1),dataType=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"DataType",16),-1);
// Precision is checked before type, so an unknown precision gives null whatever the type.
if(precision<=-1)return null;
switch(dataType){
case 2:
case 7:
case 8:
case 10:
case 11:
case 12:
case 15:
return precision;
default: return null;
}
}
public SqlFormulaColumn GetColumn(){return null;}
public IFunction GetFunction(){return null;}
}
}
