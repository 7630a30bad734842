namespace nsoftware.core {
	/// <summary>
	/// Remote shell client callbacks: connect, status, disconnect, errors, each returned object as
	/// a base type and value, and SSH status, keyboard-interactive and server authentication. These
	/// SSH callbacks are repeated here rather than inherited from ISSHEvents, and there is no
	/// FireSSHCustomAuth.
	/// </summary>
	public interface IPsclientEvents {
		void FireError(int errorCode, string description);
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FirePSObject(string baseType, string value);
		/// <summary>
		/// response is an array, so the handler's answer to the prompt reaches the firing code
		/// after the call returns.
		/// </summary>
		void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse);
		void FireSSHStatus(string message);
		void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept);
	}
}
