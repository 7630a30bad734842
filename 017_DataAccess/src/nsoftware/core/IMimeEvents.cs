namespace nsoftware.core {
	/// <summary>
	/// Callbacks for percent progress, for errors, and for each header of a numbered part, whose
	/// value comes as raw bytes.
	/// </summary>
	public interface IMimeEvents {
		void FireProgress(int percentDone);
		void FireError(int errorCode, string description);
		void FireHeader(int partIndex, string field, byte[] value);
	}
}
