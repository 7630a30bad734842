/*
 * Declares the callbacks for Blowfish work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEBlowfishEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
