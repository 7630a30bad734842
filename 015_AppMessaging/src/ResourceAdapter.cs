/*
 * MailFacade subclass passing an optional ResourceSettings, cast to IFileSink, to its base.
 */
namespace App.Messaging { 
internal class ResourceAdapter : MailFacade {

    public ResourceAdapter() : this((ResourceSettings)null) { }

    public ResourceAdapter(ResourceSettings parms) : base((IFileSink)parms) { }

}

} 
