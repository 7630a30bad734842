/*
 * HttpServerBase subclass passing an optional ListenerBase, cast to IHttpEventHandler, to its
 * base.
 */
namespace App.Messaging { 
internal class HttpServer : HttpServerBase {

    public HttpServer() : this((ListenerBase)null) { }


    public HttpServer(ListenerBase parms) : base((IHttpEventHandler)parms) { }

}
} 
