/*
 * Returns a column's Length from its schema info only when its DataType parses to 1 or 16; any
 * other type gives null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class CharacterLengthFormula : IFormula{
public object Evaluate(object info){
// A missing or unparsable value parses to -1, so a type 1 or 16 column with no Length yields -1.
int length=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"Length",16),-1),dataType=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"DataType",16),-1);
switch(dataType) {
case 1:
case 16: return length;
default: return null;
}
}
public SqlFormulaColumn GetColumn(){return null;}
public IFunction GetFunction(){return null;}
}
}
