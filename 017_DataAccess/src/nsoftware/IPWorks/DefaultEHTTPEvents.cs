/*
 * Base for HTTP event handlers with all handlers empty, so a subclass overrides only the events it
 * needs.
 */
using System.Runtime.InteropServices;

namespace nsoftware.IPWorks {
public abstract class DefaultEHTTPEvents : IEHTTPEvents {

  public virtual void FireConnected(int statusCode, string description) {}

  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}

  public virtual void FireDisconnected(int statusCode, string description) {}

  public virtual void FireEndTransfer(int direction) {}

  public virtual void FireError(int errorCode, string description) {}

  public virtual void FireHeader(string field, string value) {}

  public virtual void FireLog(int logLevel, string message, string logType) {}

  /// <summary>
  /// Since arrays are references, an override can set an element of accept and the caller sees it;
  /// this default leaves it unchanged.
  /// </summary>
  public virtual void FireRedirect(string location, bool[] accept) {}

  public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {}

  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}

  public virtual void FireSSLStatus(string message) {}

  public virtual void FireStartTransfer(int direction) {}

  public virtual void FireStatus(string HTTPVersion, int statusCode, string description) {}

  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {}

  /// <summary>
  /// Protected, so only subclasses are created.
  /// </summary>
  protected DefaultEHTTPEvents() {}

  /// <summary>
  /// Auto layout lets the runtime reorder fields, so this struct cannot be marshaled to unmanaged
  /// code.
  /// </summary>
  [StructLayout(LayoutKind.Auto)]
  internal struct CallbackHolder {
    internal DataAccess.ByteStream Context;

  }
}

}
