/*
 * Declares the callbacks for JWE: errors, header parameters and recipient key info.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEJWEEvents {

		void FireError(int errorCode, string description);

		void FireHeaderParam(string name, string value, int dataType);

		void FireRecipientInfo(string keyId, string algorithm);

	}

}
