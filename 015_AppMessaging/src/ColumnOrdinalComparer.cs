/*
 * Orders ColumnInfo items by ascending ordinal, using the sign of the ordinal difference, so lower
 * ordinals come first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class ColumnOrdinalComparer : IComparer<EvdeFen.Sql.ColumnInfo>{
public int Compare(ColumnInfo left,ColumnInfo right){return left.GetOrdinal()-right.GetOrdinal();}
}
}
