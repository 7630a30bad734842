/*
 * Callbacks for errors and for progress, counted both in bytes and in percent.
 */
namespace nsoftware.core {
	public interface IEccEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
