/*
 * Gives each of its sixteen event methods an empty virtual body that returns nothing and ignores
 * its arguments. A subclass overrides just the events it needs and inherits the empty bodies for
 * the rest.
 */
namespace nsoftware.IPWorks {
  /// <summary>
  /// Because the class is abstract, only a subclass of it can serve as an IEOAuthEvents handler.
  /// </summary>
  public abstract class DefaultEOAuthEvents : IEOAuthEvents {
    public virtual void FireConnected(int statusCode, string description) {}
    public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
    public virtual void FireDisconnected(int statusCode, string description) {}
    public virtual void FireEndTransfer(int direction) {}
    public virtual void FireError(int errorCode, string description) {}
    public virtual void FireHeader(string field, string value) {}
    public virtual void FireLaunchBrowser(string[] URL, string[] command) {}
    public virtual void FireLog(int logLevel, string message, string logType) {}
    /// <summary>
    /// These methods return void, so an override can only pass a decision back by writing into an
    /// element of the accept array.
    /// </summary>
    public virtual void FireRedirect(string location, bool[] accept) {}
    public virtual void FireReturnURL(string URLPath, string queryString, string[] responseHeaders, string[] responseBody) {}
    public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {}
    /// <summary>
    /// The empty body never touches accept, so the caller sees whatever value it put there itself.
    /// </summary>
    public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}
    public virtual void FireSSLStatus(string message) {}
    public virtual void FireStartTransfer(int direction) {}
    public virtual void FireStatus(string HTTPVersion, int statusCode, string description) {}
    public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {}
  }
}
