/*
 * Describes a computed column: its name, alias, data type, length and the formula that yields its
 * value. The shorter constructors set the alias to the name and leave the formula null.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class FormulaColumnInfo {
internal string Name;
internal int DataType;
internal int Length;
internal string Alias;
internal IFormula Formula;
public FormulaColumnInfo(string name,int dataType,int length):this(name,name,dataType,length){}
public FormulaColumnInfo(string name,string alias,int dataType,int length):this(name,alias,dataType,length,null){}
public FormulaColumnInfo(string name,string alias,int dataType,int length,IFormula formula){
Name=name;
Length=length;
DataType=dataType;
Alias=alias;
Formula=formula;
}
}
}
