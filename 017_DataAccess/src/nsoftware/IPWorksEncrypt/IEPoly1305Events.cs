/*
 * Declares the callbacks for Poly1305: errors and progress.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEPoly1305Events {
		void FireError(int errorCode, string description);
		void FireProgress(long bytesProcessed, int percentProcessed);
	}

}
