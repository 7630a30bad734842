/*
 * Event callbacks for a web form transfer covering connection lifecycle, HTTP status and headers,
 * redirects, cookies, transfer start, progress and end by direction, logs and errors. It extends
 * ISSLEvents, so implementers must also handle those SSL callbacks.
 */
namespace nsoftware.core {
  public interface IWebformEvents : nsoftware.core.ISSLEvents {
     void FireConnected(int statusCode, string description);
     void FireConnectionStatus(string connectionEvent, int statusCode, string description);
     void FireDisconnected(int statusCode, string description);
     void FireHeader(string field, string value);
     /// <summary>
     /// accept is an array, so a handler can set an element and the caller reads it after the call
     /// returns.
     /// </summary>
     void FireRedirect(string location, bool[] accept);
     void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
     void FireStatus(string HTTPVersion, int statusCode, string description);
     void FireLog(int logLevel, string message, string logType);
     void FireStartTransfer(int direction);
     /// <summary>
     /// Carries direction, a running byte count, a percent and the data bytes in one call.
     /// </summary>
     void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
     void FireEndTransfer(int direction);
     void FireError(int errorCode, string description);
  }
}
