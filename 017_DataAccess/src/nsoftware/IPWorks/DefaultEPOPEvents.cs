/*
 * Gives an IEPOPEvents implementation in which every handler is an empty virtual method, so a
 * subclass overrides only the callbacks it cares about and the rest do nothing. Because the class
 * is abstract and its constructor is protected, it is only ever used through a derived class.
 */
namespace nsoftware.IPWorks
{
  public abstract class DefaultEPOPEvents : IEPOPEvents
  {
    protected DefaultEPOPEvents()
    {
    }

    public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
    }

    public virtual void FireEndTransfer(int direction)
    {
    }

    public virtual void FireError(int errorCode, string description)
    {
    }

    public virtual void FireHeader(string field, string value)
    {
    }

    public virtual void FireMessageList(int messageNumber, string messageUID, int messageSize)
    {
    }

    public virtual void FirePITrail(int direction, string message)
    {
    }

    /// <summary>
    /// Unless an override writes to it, accept's contents are left unchanged, so whatever the
    /// caller placed there stands.
    /// </summary>
    public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
    {
    }

    public virtual void FireSSLStatus(string message)
    {
    }

    public virtual void FireStartTransfer(int direction)
    {
    }

    public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL)
    {
    }
  }
}
