/*
 * Event callbacks for the ECertMgr component listing certificate chains, certificates, keys and
 * stores, with each certificate given as encoded bytes plus subject, issuer and serial number;
 * errors arrive with a code and description.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of ECertMgr event.
     */
    public interface IECertMgrEvents
    {
        void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo);
        void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey);
        void FireError(int errorCode, string description);
        void FireKeyList(string keyContainer, int keyType, string algId, int keyLen);
        void FireStoreList(string certStore);
    }
}
