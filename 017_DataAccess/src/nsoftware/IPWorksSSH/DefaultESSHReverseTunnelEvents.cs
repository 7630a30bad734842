/*
 * Gives every callback of IESSHReverseTunnelEvents an empty virtual body, so a subclass overrides
 * only the events it handles. Parameters such as accept, cancel, success and response are arrays
 * through which an overriding handler can pass values back; these defaults write nothing into
 * them.
 */
namespace nsoftware.IPWorksSSH {
    using System;

    public abstract class DefaultESSHReverseTunnelEvents : IESSHReverseTunnelEvents {
        public virtual void FireConnected(int statusCode, string description) {
        }

        public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
        }

        public virtual void FireDisconnected(int statusCode, string description) {
        }

        public virtual void FireError(int errorCode, string description) {
        }

        /// <summary>
        /// A handler can set cancel to report a choice about the reconnect; the default leaves
        /// cancel untouched, so the caller's own initial value decides.
        /// </summary>
        public virtual void FireReconnectAttempt(string host, int port, int retryCount, int retriesRemaining, int maxRetryCount, int retryInterval, int retryType, int remoteListeningPort, bool[] cancel) {
        }

        public virtual void FireSSHChannelClosed(string channelId) {
        }

        public virtual void FireSSHChannelData(string channelId, Byte[] channelData) {
        }

        public virtual void FireSSHChannelEOF(string channelId) {
        }

        public virtual void FireSSHChannelOpened(string channelId) {
        }

        /// <summary>
        /// Because accept is left unchanged, whether the channel open request is taken depends only
        /// on the value the caller put in accept before firing.
        /// </summary>
        public virtual void FireSSHChannelOpenRequest(string channelId, string service, string connectedAddress, int connectedPort, string originAddress, int originPort, bool[] accept) {
        }

        public virtual void FireSSHChannelReadyToSend(string channelId) {
        }

        public virtual void FireSSHChannelRequest(string channelId, string requestType, Byte[] packet, bool[] success) {
        }

        public virtual void FireSSHChannelRequested(string channelId, string requestType, Byte[] packet) {
        }

        public virtual void FireSSHCustomAuth(string[] packet) {
        }

        /// <summary>
        /// response is the array that a handler fills with its answer to prompt; the empty body
        /// returns it exactly as it was passed in.
        /// </summary>
        public virtual void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse) {
        }

        public virtual void FireSSHServerAuthentication(Byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept) {
        }

        public virtual void FireSSHStatus(string message) {
        }
    }
}
