/*
 * Supplies an abstract base for IEPSClientEvents in which every handler is an empty virtual
 * method, so a subclass overrides only the events it cares about.
 */
namespace nsoftware.IPWorksSSH {
	public abstract class DefaultEPSClientEvents : IEPSClientEvents {
		public virtual void FireConnected(int statusCode, string description) {
		}

		public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
		}

		public virtual void FireDisconnected(int statusCode, string description) {
		}

		public virtual void FireError(int errorCode, string description) {
		}

		public virtual void FirePSObject(string baseType, string value) {
		}

		/// <summary>
		/// Since response is an array, an override can write into its elements and the caller sees
		/// the change; this default leaves it untouched.
		/// </summary>
		public virtual void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse) {
		}

		/// <summary>
		/// The accept array is left exactly as the caller passed it, so the caller's own starting
		/// value decides the outcome.
		/// </summary>
		public virtual void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept) {
		}

		public virtual void FireSSHStatus(string message) {
		}
	}
}
