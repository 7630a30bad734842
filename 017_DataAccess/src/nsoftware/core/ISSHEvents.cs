namespace nsoftware.core {
	/// <summary>
	/// SSH callbacks shared by every interface that inherits this one: keyboard-interactive
	/// prompts, status, server authentication and custom authentication packets.
	/// </summary>
	public interface ISSHEvents {
		/// <summary>
		/// response is an array, so the handler's answer reaches the firing code after the call
		/// returns.
		/// </summary>
		void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse);
		void FireSSHStatus(string message);
		void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject,
		string certIssuer, string status, bool[] accept);
		void FireSSHCustomAuth(string[] packet);
	}
}
