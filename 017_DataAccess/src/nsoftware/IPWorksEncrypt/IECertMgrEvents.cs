/*
 * Declares the callbacks for a certificate manager: chain walks with trust data, certificate
 * listings, key listings, store listings and errors.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IECertMgrEvents {

		/// <summary>
		/// trustStatus and trustInfo are bare ints whose values are not defined in this interface.
		/// </summary>
		void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, 
			string certSerialNumber, int trustStatus, int trustInfo);

		void FireCertList(byte[] certEncoded, string certSubject, 
			string certIssuer, string certSerialNumber, bool hasPrivateKey);

		void FireError(int errorCode, string description);

		void FireKeyList(string keyContainer, int keyType, string algId, int keyLen);

		void FireStoreList(string certStore);

	}

}
