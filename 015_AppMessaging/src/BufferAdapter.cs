/*
 * HttpConnection subclass passing an optional ResponseBase, cast to IHttpEventSink, to its base.
 */
namespace App.Messaging { 
internal class BufferAdapter : HttpConnection {

    public BufferAdapter() : this((ResponseBase)null) { }


    public BufferAdapter(ResponseBase parms) : base((IHttpEventSink)parms) { }

}
} 
