/*
 * Declares the callbacks for EzCrypt: errors and byte progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEEzCryptEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}
}
