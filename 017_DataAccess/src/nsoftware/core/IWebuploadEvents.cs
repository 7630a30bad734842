/*
 * Upload event callbacks on top of ISSLEvents, so those SSL callbacks are required too. They cover
 * connection lifecycle, status, headers, redirects, cookies, transfer stages, logs and errors, and
 * add FireUploadProgress.
 */
namespace nsoftware.core {
  public interface IWebuploadEvents : nsoftware.core.ISSLEvents {
     void FireConnected(int statusCode, string description);
     void FireConnectionStatus(string connectionEvent, int statusCode, string description);
     void FireDisconnected(int statusCode, string description);
     void FireHeader(string field, string value);
     void FireRedirect(string location, bool[] accept);
     void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
     /// <summary>
     /// Reports only a percent, unlike FireTransfer, which also carries direction, byte count and
     /// data.
     /// </summary>
     void FireUploadProgress(int percentDone);
     void FireStatus(string HTTPVersion, int statusCode, string description);
     void FireStartTransfer(int direction);
     void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
     void FireEndTransfer(int direction);
     void FireError(int errorCode, string description);
     void FireLog(int logLevel, string message, string logType);
  }
}
