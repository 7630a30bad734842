/*
 * Supplies empty default handlers for the ESMTP event callbacks, so a subclass overrides only the
 * events it needs and inherits do-nothing bodies for the rest.
 */
namespace nsoftware.IPWorks {
using MelmeTro.core;

public abstract class DefaultESMTPEvents : nsoftware.IPWorks.IESMTPEvents
{
  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}

  public virtual void FireEndTransfer(int direction) {}

  public virtual void FireError(int errorCode, string description) {}

  public virtual void FireExpand(string address) {}

  public virtual void FirePITrail(int direction, string message) {}

  /// <summary>
  /// The default leaves accept unchanged, so whatever the caller put in it decides the outcome.
  /// </summary>
  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}

  public virtual void FireSSLStatus(string message) {}

  public virtual void FireStartTransfer(int direction) {}

  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone) {}

  internal sealed class Properties2
  {
    /// <summary>
    /// The constructor does not assign this, so it stays null until set elsewhere.
    /// </summary>
    internal MelmeTro.core.j2cs.JavaHashtable<string, string> Entries;

    internal Properties2() {}
  }
}

}
