namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors and for progress given only as a percentage.
	/// </summary>
	public interface INetcodeEvents {
		void FireError(int errorCode, string description);
		void FireProgress(int percentDone);
	}
}
