/*
 * Names a key and lists its columns. Count is the array length unless the second constructor
 * supplies a different count.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class KeyDefinition{
internal string Name;
internal int Count;
internal ColumnSpec[] Columns;
public KeyDefinition(string name,ColumnSpec[] columns){
Name=name;
Columns=columns;
Count=Columns.Length;
}
public KeyDefinition(string name,ColumnSpec[] columns,int count){
Name=name;
Columns=columns;
Count=count;
}
}
}
