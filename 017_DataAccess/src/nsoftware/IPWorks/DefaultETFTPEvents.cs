/*
 * Supplies empty virtual implementations of the IETFTPEvents handlers, so a subclass overrides
 * only the events it handles and the rest do nothing.
 */
using System.Net.Mail;
using System.Net.Security;


namespace nsoftware.IPWorks {
public abstract class DefaultETFTPEvents : IETFTPEvents {
  protected DefaultETFTPEvents() {}

  public virtual void FireEndTransfer(int direction) { }

  public virtual void FireError(int errorCode, string description) { }

  public virtual void FireStartTransfer(int direction) { }

  public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }

}
}
