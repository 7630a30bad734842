/*
 * Declares the callbacks for TripleDES work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IETripleDESEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
