/*
 * Provides an abstract IPublisher base in which each of its fourteen publish methods is an empty
 * virtual. A subclass overrides only the notifications it handles and silently ignores the rest.
 * The protected constructor allows creation only through a subclass. ConnectionAdapter does not
 * use this type; its events go to ISender.
 */
#pragma warning disable 219
namespace App.Messaging{internal abstract class ExtendedEventSink:IPublisher{protected ExtendedEventSink(){}
public virtual void PublishTagged(int code,string text){}
public virtual void PublishTriple(string source,int code,string text){}
public virtual void PublishLabeled(int code,string text){}
public virtual void PublishCount(int count){}
public virtual void PublishPair(int code,string text){}
public virtual void PublishKeys(string first,string second){}
public virtual void PublishIndexed(int index,string first,string second){}
public virtual void PublishFlags(string name,bool[]flags){}
public virtual void PublishSix(string first,string second,string third,string fourth,string fifth,bool flag){}
public virtual void PublishBlock(byte[]data,string first,string second,string third,bool[]flags){}
public virtual void PublishName(string name){}
public virtual void PublishLevel(int level){}
public virtual void PublishTriad(string source,int code,string text){}
/// <summary>
/// ticks is a long while the other numeric arguments are int; the empty default discards all three.
/// </summary>
public virtual void PublishTimed(int code,long ticks,int count){}
}
}
#pragma warning restore 108
#pragma warning restore 219
