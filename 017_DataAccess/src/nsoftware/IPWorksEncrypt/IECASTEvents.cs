/*
 * Declares the callbacks for CAST work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IECASTEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
