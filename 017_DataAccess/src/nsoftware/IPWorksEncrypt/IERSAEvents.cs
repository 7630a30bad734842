/*
 * Declares the callbacks for RSA work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IERSAEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
