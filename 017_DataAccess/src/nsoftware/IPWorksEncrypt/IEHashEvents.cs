/*
 * Declares the callbacks for hashing: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEHashEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
