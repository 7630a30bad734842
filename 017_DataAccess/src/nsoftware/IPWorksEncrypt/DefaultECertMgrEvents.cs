/*
 * Gives five event callbacks empty virtual bodies, so a subclass overrides only the events it
 * needs.
 */
namespace nsoftware.IPWorksEncrypt {
    /// <summary>
    /// Being abstract, it is only instantiated through a subclass, and any handler left
    /// unoverridden ignores its event.
    /// </summary>
    public abstract class DefaultECertMgrEvents : IECertMgrEvents {
        public virtual void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo) {}
        public virtual void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey) {}
        /// <summary>
        /// Error reports passed here are dropped unless a subclass overrides this handler.
        /// </summary>
        public virtual void FireError(int errorCode, string description) {}
        public virtual void FireKeyList(string keyContainer, int keyType, string algId, int keyLen) {}
        public virtual void FireStoreList(string certStore) {}
    }
}
