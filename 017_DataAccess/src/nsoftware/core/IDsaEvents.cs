/*
 * Callbacks for errors and for progress, given in both bytes and percent.
 */
namespace nsoftware.core {
	public interface IDsaEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
