/*
 * Declares the callbacks for a PowerShell-over-SSH client: connection events, errors, returned
 * objects by type and value, keyboard-interactive prompts, host key checks and SSH status text.
 */
namespace nsoftware.IPWorksSSH {
	public interface IEPSClientEvents {
		void FireConnected(int statusCode, string description);

		void FireConnectionStatus(string connectionEvent, int statusCode, string description);

		void FireDisconnected(int statusCode, string description);

		void FireError(int errorCode, string description);

		void FirePSObject(string baseType, string value);

		/// <summary>
		/// response is an array so the receiver can write its answer to prompt. echoResponse only
		/// tells the receiver whether the answer may be shown.
		/// </summary>
		void FireSSHKeyboardInteractive(string name, string instructions, string prompt, 
			string[] response, bool echoResponse);

		/// <summary>
		/// accept is an array the receiver writes into to approve or reject the host key, after
		/// checking fingerprint and keyAlgorithm.
		/// </summary>
		void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, 
			string certSubject, string certIssuer, string status, bool[] accept);

		void FireSSHStatus(string message);

	}
}
