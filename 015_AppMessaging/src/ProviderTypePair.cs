/*
 * Pairs the source and target types that Acquire sets on an unpooled connection's string builder.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal class ProviderTypePair{
public Type Source;
public Type Target;
public ProviderTypePair(Type source,Type target){
Source=source;
Target=target;
}
}
}
