/*
 * Declares the callbacks for DES work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEDESEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
