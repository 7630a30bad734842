/*
 * Abstract base implementing IEFileMailerEvents with every handler an empty virtual method, so a
 * subclass overrides only the events it needs and ignores the rest.
 */
namespace nsoftware.IPWorks {
public abstract class DefaultEFileMailerEvents : IEFileMailerEvents {
  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
  public virtual void FireEndTransfer(int direction) {}
  public virtual void FireError(int errorCode, string description) {}
  public virtual void FirePITrail(int direction, string message) {}
  /// <summary>
  /// The empty body leaves the accept array untouched, so the caller's existing value stands.
  /// </summary>
  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}
  public virtual void FireSSLStatus(string message) {}
  public virtual void FireStartTransfer(int direction) {}
  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone) {}
  /// <summary>
  /// Protected, so instances come only through subclasses.
  /// </summary>
  protected DefaultEFileMailerEvents() {}
};

} // end namespace nsoftware.IPWorks
