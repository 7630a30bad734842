/*
 * ClientAdapter subclass passing an optional ContextSettings, cast to IClientEventSink, to its
 * base.
 */
namespace App.Messaging { 
internal class ContextAdapter : ClientAdapter {

    public ContextAdapter() : this((ContextSettings)null) { }


    public ContextAdapter(ContextSettings parms) : base((IClientEventSink)parms) { }

}
} 
