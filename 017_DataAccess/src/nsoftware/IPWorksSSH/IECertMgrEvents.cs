/*
 * Declares the same certificate manager callbacks in a second namespace: chain entries with trust
 * ints, certificate listings, key listings, store names and errors.
 */
namespace nsoftware.IPWorksSSH
{
	public interface IECertMgrEvents {

		void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, 
			string certSerialNumber, int trustStatus, int trustInfo);

		void FireCertList(byte[] certEncoded, string certSubject, 
			string certIssuer, string certSerialNumber, bool hasPrivateKey);

		void FireError(int errorCode, string description);

		/// <summary>
		/// keyType and keyLen are ints; algId arrives as a string.
		/// </summary>
		void FireKeyList(string keyContainer, int keyType, string algId, int keyLen);

		void FireStoreList(string certStore);

	}
}
