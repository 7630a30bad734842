/*
 * Declares only an error callback for Elgamal work.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEElgamalEvents {
		void FireError(int errorCode, string description);
	}

}
