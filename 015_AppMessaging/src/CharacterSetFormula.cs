/*
 * Returns the character set "UNICODE" for columns whose DataType parses to 16; any other or
 * unparsable type gives null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class CharacterSetFormula : IFormula{
public object Evaluate(object info){
int dataType=StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(info,"DataType",16),-1); 
switch(dataType) {
case 16: return "UNICODE";
default: return null;
}
}
public SqlFormulaColumn GetColumn(){return null;}
public IFunction GetFunction(){return null;}
}
}
