/*
 * Implements every IERSSEvents callback as an empty virtual method, so a subclass overrides only
 * the events it cares about and all others do nothing. The class is abstract, so it is used only
 * through a subclass.
 */
namespace nsoftware.IPWorks {
public abstract class DefaultERSSEvents : IERSSEvents {

	public virtual void FireConnected(int statusCode, string description) { }

	public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }

	public virtual void FireDisconnected(int statusCode, string description) { }

	public virtual void FireEndTransfer(int direction) { }

	public virtual void FireError(int errorCode, string description) { }

	public virtual void FireHeader(string field, string value) { }

	public virtual void FireLog(int logLevel, string message, string logType) { }

	public virtual void FireOPMLHeader(string field, string value) { }

	public virtual void FireOPMLOutline(int level, string text, string typeName, string title, string URL, string XMLURL, string HTMLURL, string created, string description, string otherAttrs) { }

	/// <summary>
	/// Because accept is an array, an override can set its elements and the caller's array sees the
	/// change; this default leaves it untouched, so the caller's preset value stands.
	/// </summary>
	public virtual void FireRedirect(string location, bool[] accept) { }

	public virtual void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }

	/// <summary>
	/// The accept array works as in FireRedirect: left unchanged here.
	/// </summary>
	public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }

	public virtual void FireSSLStatus(string message) { }

	public virtual void FireStartTransfer(int direction) { }

	public virtual void FireStatus(string HTTPVersion, int statusCode, string description) { }

	public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
}
}
