/*
 * Declares the callbacks for RC2 work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IERC2Events {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
