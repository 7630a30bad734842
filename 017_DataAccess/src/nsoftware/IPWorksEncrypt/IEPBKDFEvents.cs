/*
 * Declares only an error callback for PBKDF.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEPBKDFEvents {

		void FireError(int errorCode, string description);

	}

}
