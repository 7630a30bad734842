/*
 * Connection lifecycle and error callbacks with no base interface, so no SSL callbacks are
 * required.
 */
namespace nsoftware.core {
  public interface IWhoisEvents {
     void FireConnected(int statusCode, string description);
     void FireConnectionStatus(string connectionEvent, int statusCode, string description);
     void FireDisconnected(int statusCode, string description);
     void FireError(int errorCode, string description);
  }
}
