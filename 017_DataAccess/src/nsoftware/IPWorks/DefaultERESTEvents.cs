/*
 * Supplies an IERESTEvents implementation in which each callback is an empty virtual method. The
 * callbacks cover connection, transfer, HTTP status, header and cookie, redirect, SSL, logging and
 * XML parsing notifications. A derived class overrides just the ones it needs, and any it skips do
 * nothing. The protected constructor means instances exist only through subclasses.
 */
namespace nsoftware.IPWorks
{
  public abstract class DefaultERESTEvents : IERESTEvents
  {
    protected DefaultERESTEvents()
    {
    }

    public virtual void FireCharacters(string text)
    {
    }

    public virtual void FireComment(string text)
    {
    }

    public virtual void FireConnected(int statusCode, string description)
    {
    }

    public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
    }

    public virtual void FireDisconnected(int statusCode, string description)
    {
    }

    public virtual void FireEndElement(string nameSpace, string element, string QName, bool isEmpty)
    {
    }

    public virtual void FireEndPrefixMapping(string prefix)
    {
    }

    public virtual void FireEndTransfer(int direction)
    {
    }

    public virtual void FireError(int errorCode, string description)
    {
    }

    /// <summary>
    /// The value array is not touched here, so when an entity is left unhandled, the array keeps
    /// whatever the caller put in it.
    /// </summary>
    public virtual void FireEvalEntity(string entity, string[] value)
    {
    }

    public virtual void FireHeader(string field, string value)
    {
    }

    public virtual void FireIgnorableWhitespace(string text)
    {
    }

    public virtual void FireLog(int logLevel, string message, string logType)
    {
    }

    public virtual void FireMeta(string text)
    {
    }

    public virtual void FirePI(string text)
    {
    }

    /// <summary>
    /// As with the SSL server authentication callback, accept keeps the value the caller set unless
    /// an override writes to it.
    /// </summary>
    public virtual void FireRedirect(string location, bool[] accept)
    {
    }

    public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure)
    {
    }

    public virtual void FireSpecialSection(string sectionId, string text)
    {
    }

    public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
    {
    }

    public virtual void FireSSLStatus(string message)
    {
    }

    public virtual void FireStartElement(string nameSpace, string element, string QName, bool isEmpty)
    {
    }

    public virtual void FireStartPrefixMapping(string prefix, string URI)
    {
    }

    public virtual void FireStartTransfer(int direction)
    {
    }

    public virtual void FireStatus(string HTTPVersion, int statusCode, string description)
    {
    }

    /// <summary>
    /// Unlike the POP counterpart, this transfer callback has no EOL flag, so an override written
    /// for one will not match the other's signature.
    /// </summary>
    public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
    {
    }
  }
}
