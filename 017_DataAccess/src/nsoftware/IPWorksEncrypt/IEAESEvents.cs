/*
 * Declares the callbacks for AES work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEAESEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
