/*
 * Declares only an error callback for EzRand.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEEzRandEvents {
		void FireError(int errorCode, string description);
	}
}
