/*
 * Declares the callbacks for RC4 work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IERC4Events {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
