/*
 * Holds a column's name, size and collation; the two-argument constructor sets Collation to an
 * empty string.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class ColumnSpec{
internal string Name;
internal int Size;
internal string Collation;
public ColumnSpec(string name,int size):this(name,"",size){}
public ColumnSpec(string name,string collation,int size){
Name=name;
Size=size;
Collation=collation;
}
}
}
