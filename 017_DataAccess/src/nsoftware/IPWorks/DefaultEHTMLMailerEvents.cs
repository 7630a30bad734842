/*
 * Base for mailer event handlers where every handler is empty, so a subclass overrides only the
 * events it cares about.
 */
namespace nsoftware.IPWorks {
public abstract class DefaultEHTMLMailerEvents : IEHTMLMailerEvents {

  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}

  public virtual void FireEndTransfer(int direction) {}

  public virtual void FireError(int errorCode, string description) {}

  public virtual void FirePITrail(int direction, string message) {}

  /// <summary>
  /// Left empty, the accept array keeps whatever value the caller placed in it.
  /// </summary>
  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}

  public virtual void FireSSLStatus(string message) {}

  public virtual void FireStartTransfer(int direction) {}

  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone) {}

  /// <summary>
  /// Protected, so only a subclass can be created.
  /// </summary>
  protected DefaultEHTMLMailerEvents() {}
}

}
