/*
 * Callbacks for errors and for progress in bytes and percent.
 */
namespace nsoftware.core {
	public interface IHashEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
