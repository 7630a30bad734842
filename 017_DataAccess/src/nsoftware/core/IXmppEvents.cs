/*
 * Messaging event callbacks on top of ISSLEvents for connection lifecycle, ready-to-send, errors
 * and a protocol trail by direction. They also cover incoming messages with sender parts, type,
 * subject, thread and text and HTML bodies, presence, subscription requests, IQ stanzas, sync and
 * buddy updates by index. File transfer start, progress and end are keyed by file id. Several
 * callbacks take arrays (accept, ignore, cancel, filename) that the handler can write into for the
 * caller.
 */
namespace nsoftware.core {
  public interface IXmppEvents : nsoftware.core.ISSLEvents {
     void FireConnectionStatus(string connectionEvent, int statusCode, string description);
     void FireConnected(int statusCode, string description);
     void FireDisconnected(int statusCode, string description);
     void FireReadyToSend();
     void FireError(int errorCode, string description);
     void FirePITrail(int direction, string pi);
     void FireMessageIn(string messageId, string from, string domain, string resource, int messageType, string subject, string messageThread, string messageText, string messageHTML, string other);
     void FirePresence(string user, string domain, string resource, int availability, string status);
     void FireSubscriptionRequest(string from, string domain, bool[] accept);
     void FireIQ(string iq, string id, string from, string iqType, bool[] ignore);
     void FireSync();
     void FireBuddyUpdate(int buddyIdx);
     /// <summary>
     /// filename is a string array here, unlike in FireTransfer and FireEndTransfer, so a start
     /// handler can put a different name into it for the caller.
     /// </summary>
     void FireStartTransfer(int direction, string fileId, string user, string domain, string resource, string[] filename, string datetime, long size, bool[] accept);
     void FireTransfer(int direction, string fileId, string filename, long bytesTransferred, int percentDone, byte[] text, bool[] cancel);
     void FireEndTransfer(int direction, string fileId, string filename, bool success);
  }
}
