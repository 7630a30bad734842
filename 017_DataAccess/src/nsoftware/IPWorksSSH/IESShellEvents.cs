/*
 * Declares the callbacks for an interactive SSH shell: connection events, authentication prompts,
 * host key checks, status text and separate standard error and standard output byte streams.
 */
namespace nsoftware.IPWorksSSH {
	public interface IESShellEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireSSHCustomAuth(string[] packet);
		void FireSSHKeyboardInteractive(string name, string instructions, 
			string prompt, string[] response, bool echoResponse);
		/// <summary>
		/// accept is an array the receiver writes into to approve or reject the host key.
		/// </summary>
		void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, 
			string keyAlgorithm, string certSubject, string certIssuer, 
			string status, bool[] accept);
		void FireSSHStatus(string message);
		void FireStderr(byte[] text);
		void FireStdout(byte[] text);
	}
}
