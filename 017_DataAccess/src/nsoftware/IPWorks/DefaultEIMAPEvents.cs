/*
 * Base for IMAP event handlers whose handlers are all empty, so a subclass overrides only what it
 * needs.
 */
namespace nsoftware.IPWorks {
public abstract class DefaultEIMAPEvents : IEIMAPEvents {

  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}

  public virtual void FireEndTransfer(int direction) {}

  public virtual void FireError(int errorCode, string description) {}

  public virtual void FireHeader(string field, string value) {}

  /// <summary>
  /// An override can set cancel through the array, which the caller also holds; the default leaves
  /// it unchanged, so the caller's value stands.
  /// </summary>
  public virtual void FireIdleInfo(string message, bool[] cancel) {}

  public virtual void FireMailboxACL(string mailbox, string user, string rights) {}

  public virtual void FireMailboxList(string mailbox, string separator, string flags) {}

  public virtual void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size) {}

  public virtual void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition) {}

  public virtual void FirePITrail(int direction, string message) {}

  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}

  public virtual void FireSSLStatus(string message) {}

  public virtual void FireStartTransfer(int direction) {}

  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, string text) {}

  protected DefaultEIMAPEvents() {}

  /// <summary>
  /// A class rather than a struct, so all code holding the same instance sees changes to Position.
  /// </summary>
  internal sealed class ParseState {
    internal string Text;

    /// <summary>
    /// Starts at zero, since the constructor does not set it.
    /// </summary>
    internal int Position;

    internal ParseState() {}
  }
}

}
