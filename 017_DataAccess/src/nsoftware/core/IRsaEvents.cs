namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors and for progress in bytes and percent.
	/// </summary>
	public interface IRsaEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
