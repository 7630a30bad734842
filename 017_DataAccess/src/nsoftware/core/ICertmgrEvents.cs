/*
 * Declares the callbacks a certificate manager raises: one per certificate in a chain or list, and
 * one per key, per store name and per error.
 */
namespace nsoftware.core {
	public interface ICertmgrEvents {
		void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo);
		void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey);
		void FireKeyList(string keyContainer, int keyType, string algId, int keyLen);
		void FireError(int errorCode, string description);
		void FireStoreList(string certStore);
	}
}
