/*
 * Supplies a base for NNTP event handlers in which every handler of the interface is an empty
 * virtual method, so a subclass overrides only the events it needs and the rest are ignored.
 */
namespace nsoftware.IPWorks {
public abstract class DefaultENNTPEvents : IENNTPEvents {
  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }
  public virtual void FireEndTransfer(int direction) { }
  public virtual void FireError(int errorCode, string description) { }
  public virtual void FireGroupList(string group, long firstArticle, long lastArticle, bool canPost) { }
  public virtual void FireGroupOverview(long articleNumber, string subject, string from, string articleDate, string messageId, string references, long articleSize, long articleLines, string otherHeaders) { }
  public virtual void FireGroupSearch(long articleNumber, string header) { }
  public virtual void FireHeader(string field, string value) { }
  public virtual void FirePITrail(int direction, string message) { }
  /// <summary>
  /// The empty default never writes to accept, so whatever value the caller placed in it stands as
  /// the decision.
  /// </summary>
  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
  public virtual void FireSSLStatus(string message) { }
  public virtual void FireStartTransfer(int direction) { }
  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL) { }
  /// <summary>
  /// Protected, so instances arise only through derived classes.
  /// </summary>
  protected DefaultENNTPEvents() {}
}
}
