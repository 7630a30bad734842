/*
 * Provides a do-nothing implementation of the IECalDAVEvents callbacks, so a subclass overrides
 * only the events it needs and every other event is silently ignored. A nested holder class
 * carries a single WinFrameOption value.
 */
using EvdeFen.Sql;

namespace nsoftware.IPWorks {


public abstract class DefaultECalDAVEvents : IECalDAVEvents {
  public virtual void FireConnected(int statusCode, string description) { }
  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }
  public virtual void FireDisconnected(int statusCode, string description) { }
  public virtual void FireEndTransfer(int direction) { }
  public virtual void FireError(int errorCode, string description) { }
  public virtual void FireEventDetails(string resourceURI, string responseStatus, string ETag, string calendarData) { }
  public virtual void FireFreeBusy(string busyType, string busyRange) { }
  public virtual void FireHeader(string field, string value) { }
  public virtual void FireLog(int logLevel, string message, string logType) { }
  /// <summary>
  /// The default body leaves the accept array unchanged, so a subclass must override this to write
  /// a decision into it.
  /// </summary>
  public virtual void FireRedirect(string location, bool[] accept) { }
  public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }
  /// <summary>
  /// As with FireRedirect, any accept decision is left to an override.
  /// </summary>
  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
  public virtual void FireSSLStatus(string message) { }
  public virtual void FireStartTransfer(int direction) { }
  public virtual void FireStatus(string HTTPVersion, int statusCode, string description) { }
  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }

  /// <summary>
  /// Only derived classes can call this constructor, since the class is abstract.
  /// </summary>
  protected DefaultECalDAVEvents() { }

  /// <summary>
  /// Wraps one mutable WinFrameOption field, which starts at the type's default value until
  /// assigned.
  /// </summary>
  internal sealed class FrameOptionHolder {
    internal WinFrameOption FrameOption;
    internal FrameOptionHolder() { }
  }
}

}
