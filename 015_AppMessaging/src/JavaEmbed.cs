/*
 * Provides an abstract ISender base in which all five send methods are empty virtuals. A subclass
 * overrides only the events it needs, and the protected constructor allows creation only through a
 * subclass.
 */
#pragma warning disable 219
namespace App.Messaging{internal abstract class EventSink2:ISender{protected EventSink2(){}
public virtual void SendTriple(string source,int code,string text){}
public virtual void SendTagged(int code,string text){}
public virtual void SendLabeled(int code,string text){}
/// <summary>
/// Receives ConnectionAdapter's certificate callback arguments unchanged, including the flags
/// array.
/// </summary>
public virtual void SendBlock(byte[]data,string first,string second,string third,bool[]flags){}
public virtual void SendName(string name){}
}
}
#pragma warning restore 108
#pragma warning restore 219
