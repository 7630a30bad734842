/*
 * Supplies empty virtual handlers for the certificate manager's events, so a subclass overrides
 * only those it needs while the rest do nothing and return.
 */
namespace nsoftware.IPWorks {
  /*<summary>
    This class provides a default implementation of IECertMgrEvents.
  </summary>*/
  public abstract class DefaultECertMgrEvents : IECertMgrEvents
  {
    public virtual void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo) {}

    public virtual void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey) {}

    public virtual void FireError(int errorCode, string description) {}

    public virtual void FireKeyList(string keyContainer, int keyType, string algId, int keyLen) {}

    public virtual void FireStoreList(string certStore) {}

    protected DefaultECertMgrEvents() {}

    /// <summary>
    /// Returns the table's entry count and ignores both keys, so a table of three entries gives 3
    /// for any key pair.
    /// </summary>
    internal static int CalculateEntryCount<T0>(T0 table, int key1, int key2) where T0 : System.Collections.Hashtable
    {
        return table.Count;
    }
  }
}
