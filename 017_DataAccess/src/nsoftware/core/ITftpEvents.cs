namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors and for the start, progress and end of a transfer, where progress
	/// carries data bytes; there are no SSL callbacks.
	/// </summary>
	public interface ITftpEvents {
		void FireError(int errorCode, string description);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
		void FireEndTransfer(int direction);
	}
}
