/*
 * Declares the callbacks for Twofish work: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IETwofishEvents {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
