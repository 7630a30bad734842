/*
 * Declares the callbacks for ChaCha work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEChaChaEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
