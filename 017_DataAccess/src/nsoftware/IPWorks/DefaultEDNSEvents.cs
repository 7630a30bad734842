namespace nsoftware.IPWorks {
  /*<summary>
    This class provides a default implementation of IEDNSEvents.
  </summary>*/
  public abstract class DefaultEDNSEvents : IEDNSEvents
  {
    public virtual void FireError(int errorCode, string description) {}

    /// <summary>
    /// Responses are discarded unless overridden. Subclasses must override this to see lookup
    /// results.
    /// </summary>
    public virtual void FireResponse(int requestId, string domain, int statusCode, string description, bool authoritative) {}

    protected DefaultEDNSEvents() {}
  }
}
