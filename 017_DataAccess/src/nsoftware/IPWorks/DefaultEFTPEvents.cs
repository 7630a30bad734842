/*
 * Supplies empty virtual handlers for the IEFTPEvents members, so a subclass overrides only the
 * events it needs and inherits do-nothing behavior for the rest. Being abstract with a protected
 * constructor, it is used only through a derived type.
 */
namespace nsoftware.IPWorks {
public abstract class DefaultEFTPEvents : IEFTPEvents {
  #region IEFTPEvents Members

  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }
  public virtual void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime) { }
  public virtual void FireEndTransfer(int direction) { }
  public virtual void FireError(int errorCode, string description) { }
  public virtual void FirePITrail(int direction, string message) { }
  /// <summary>
  /// The default body leaves the accept array unchanged, so any decision stored there stays as the
  /// caller set it.
  /// </summary>
  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
  public virtual void FireSSLStatus(string message) { }
  public virtual void FireStartTransfer(int direction) { }
  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }

  #endregion

  protected DefaultEFTPEvents() { }

  /// <summary>
  /// Groups a FileTransfer with an events object as two fields; its internal constructor keeps
  /// creation within this assembly.
  /// </summary>
  internal sealed class EventsHolder {
    internal DataAccess.FileTransfer Shared;
    internal nsoftware.core.IOpmlEvents Events;
    internal EventsHolder() { }
  }
}
}
