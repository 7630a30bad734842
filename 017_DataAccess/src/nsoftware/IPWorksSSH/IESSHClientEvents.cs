/*
 * Declares the callbacks for a general SSH client. It covers connection events and authentication,
 * plus per-channel events keyed by channelId: open requests, opened, data, EOF, ready to send,
 * channel requests and closed.
 */
namespace nsoftware.IPWorksSSH {
	public interface IESSHClientEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireSSHChannelClosed(string channelId);
		void FireSSHChannelData(string channelId, byte[] channelData);
		void FireSSHChannelEOF(string channelId);
		void FireSSHChannelOpened(string channelId);
		/// <summary>
		/// accept is an array the receiver sets to allow or refuse the channel; parameters are raw
		/// bytes.
		/// </summary>
		void FireSSHChannelOpenRequest(string channelId, string service, byte[] parameters, 
			bool[] accept);
		void FireSSHChannelReadyToSend(string channelId);
		/// <summary>
		/// success is an array so the receiver can report whether it handled the request. The
		/// Requested callback below carries the same data without it.
		/// </summary>
		void FireSSHChannelRequest(string channelId, string requestType, byte[] packet,
			bool[] success);
		void FireSSHChannelRequested(string channelId, string requestType, byte[] packet);
		void FireSSHCustomAuth(string[] packet);
		void FireSSHKeyboardInteractive(string name, string instructions, string prompt,
			string[] response, bool echoResponse);
		void FireSSHServerAuthentication(byte[] hostKey, string fingerprint,
			string keyAlgorithm, string certSubject, string certIssuer,
			string status, bool[] accept);
		void FireSSHStatus(string message);

	}
}
