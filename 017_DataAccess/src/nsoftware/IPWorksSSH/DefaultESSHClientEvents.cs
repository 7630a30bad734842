/*
 * Supplies a do-nothing base for the SSH client event interface: every handler is virtual with an
 * empty body, so a subclass overrides only the events it needs and the rest are ignored.
 */
namespace nsoftware.IPWorksSSH {
public abstract class DefaultESSHClientEvents : IESSHClientEvents {
public virtual void FireConnected(int statusCode, string description) {
}
public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
}
public virtual void FireDisconnected(int statusCode, string description) {
}
public virtual void FireError(int errorCode, string description) {
}
public virtual void FireSSHChannelClosed(string channelId) {
}
public virtual void FireSSHChannelData(string channelId, byte[] channelData) {
}
public virtual void FireSSHChannelEOF(string channelId) {
}
public virtual void FireSSHChannelOpened(string channelId) {
}
/// <summary>
/// The empty body leaves the accept array untouched, so the outcome is whatever value the caller
/// stored there before firing.
/// </summary>
public virtual void FireSSHChannelOpenRequest(string channelId, string service, byte[] parameters, bool[] accept) {
}
public virtual void FireSSHChannelReadyToSend(string channelId) {
}
public virtual void FireSSHChannelRequest(string channelId, string requestType, byte[] packet, bool[] success) {
}
public virtual void FireSSHChannelRequested(string channelId, string requestType, byte[] packet) {
}
public virtual void FireSSHCustomAuth(string[] packet) {
}
/// <summary>
/// Nothing is written to the response array here, so any prompt goes unanswered unless overridden.
/// </summary>
public virtual void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse) {
}
public virtual void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept) {
}
public virtual void FireSSHStatus(string message) {
}
}
}
