/*
 * Declares the callbacks for DSA work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEDSAEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
