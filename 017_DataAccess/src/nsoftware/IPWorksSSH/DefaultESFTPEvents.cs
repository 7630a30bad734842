/*
 * Supplies empty default handlers for every IESFTPEvents callback, so a subclass overrides only
 * the events it cares about and ignores the rest. Handlers that return a decision, such as accept,
 * cancel or response, get it through arrays that these defaults leave as the caller filled them.
 */
namespace nsoftware.IPWorksSSH
{
	public abstract partial class DefaultESFTPEvents : IESFTPEvents {
		public virtual void FireConnected(int statusCode, string description) {
		}

		public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
		}

		public virtual void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime) {
		}

		public virtual void FireDisconnected(int statusCode, string description) {
		}

		public virtual void FireEndTransfer(int direction, string localFile, string remoteFile) {
		}

		public virtual void FireError(int errorCode, string description, string localFile, string remoteFile) {
		}

		public virtual void FireSSHCustomAuth(string[] packet) {
		}

		public virtual void FireSSHKeyboardInteractive(string name, string instructions, string prompt, string[] response, bool echoResponse) {
		}

		/// <summary>
		/// Leaves accept untouched, so the outcome rests on whatever value the caller placed there
		/// before raising the event.
		/// </summary>
		public virtual void FireSSHServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept) {
		}

		public virtual void FireSSHStatus(string message) {
		}

		public virtual void FireStartTransfer(int direction, string localFile, string remoteFile) {
		}

		/// <summary>
		/// Leaves cancel untouched, so the transfer goes on unless the caller preset it.
		/// </summary>
		public virtual void FireTransfer(int direction, string localFile, string remoteFile, long bytesTransferred, int percentDone, byte[] text, bool[] cancel) {
		}

		protected DefaultESFTPEvents() {
		}

		/// <summary>
		/// Decodes the whole array with the given encoding; a null array makes GetString throw
		/// ArgumentNullException.
		/// </summary>
		internal static string DecodeBytes<T0>(T0 encoding, byte[] bytes, int key1, int key2) where T0 : System.Text.Encoding
		{
			return encoding.GetString(bytes);
		}
	}
}
