/*
 * Supplies an abstract base for IECertMgrEvents in which every handler is an empty virtual method,
 * so a subclass overrides only the events it cares about and the rest are ignored. It also nests
 * two internal field-only holder classes that have no behavior of their own.
 */
namespace nsoftware.IPWorksSSH {
public abstract class DefaultECertMgrEvents : IECertMgrEvents {
  public virtual void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo) {
  }

  public virtual void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey) {
  }

  /// <summary>
  /// Errors reported here are dropped unless a subclass overrides this handler.
  /// </summary>
  public virtual void FireError(int errorCode, string description) {
  }

  public virtual void FireKeyList(string keyContainer, int keyType, string algId, int keyLen) {
  }

  public virtual void FireStoreList(string certStore) {
  }

  /// <summary>
  /// Protected, so only derived classes can construct instances.
  /// </summary>
  protected DefaultECertMgrEvents() {
  }

  /// <summary>
  /// Holds three references that start null and are never set by this class.
  /// </summary>
  internal sealed class CertChainBuffers {
    internal MelmeTro.core.j2cs.JavaVector CertEntries;
    internal MelmeTro.core.j2cs.JavaVector KeyEntries;
    internal MelmeTro.core.TDSFieldInfo[] FieldInfos;

    internal CertChainBuffers() {
    }
  }

  /// <summary>
  /// Every field starts at its default (null, false or zero), and nothing here enforces a relation
  /// between them.
  /// </summary>
  internal sealed class XmlWriterState {
    internal nsoftware.core.IXmlwEvents XmlEvents;
    internal string Label;
    internal string Name;
    internal DataAccess.ByteStream Options;
    internal bool IsEnabled;
    internal bool IsOpen;
    internal DataAccess.ByteBuffer7 Reader;
    internal int Depth;
    internal bool IsClosed;

    internal XmlWriterState() {
    }
  }

}
}
