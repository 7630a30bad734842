/*
 * Declares the callbacks for JWS: errors, header parameters and signer key info.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEJWSEvents {

		void FireError(int errorCode, string description);

		void FireHeaderParam(string name, string value, int dataType);

		void FireSignerInfo(string keyId, string algorithm);

	}

}
