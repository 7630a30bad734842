/*
 * Declares the callbacks for Rijndael work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IERijndaelEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
