/*
 * Declares the callbacks for IDEA work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEIDEAEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
