/*
 * A CodedException subtype carrying a numeric code and message, optionally wrapping an inner
 * exception.
 */
using System;
namespace App.Messaging
{
internal sealed class MimeFaultException:CodedException
{
    internal MimeFaultException(int code,string message):base(code,message)
    {
    }
    internal MimeFaultException(Exception inner,int code,string message):base(inner,code,message)
    {
    }
}
}
