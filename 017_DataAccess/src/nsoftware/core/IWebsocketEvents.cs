/*
 * WebSocket event callbacks on top of ISSLEvents: connection lifecycle, incoming data with a
 * format and end-of-message flag, headers, redirects, cookies, ready-to-send and errors.
 */
namespace nsoftware.core {
  public interface IWebsocketEvents : nsoftware.core.ISSLEvents {
     void FireConnected(int statusCode, string description);
     void FireConnectionStatus(string connectionEvent, int statusCode, string description);
     void FireDataIn(int dataFormat, byte[] text, bool EOM);
     void FireDisconnected(int statusCode, string description);
     void FireError(int errorCode, string description);
     void FireHeader(string field, string value);
     void FireReadyToSend();
     /// <summary>
     /// accept is a writable array shared with the caller.
     /// </summary>
     void FireRedirect(string location, bool[] accept);
     void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
  }
}
