/*
 * Declares the callbacks for TEA work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IETEAEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
