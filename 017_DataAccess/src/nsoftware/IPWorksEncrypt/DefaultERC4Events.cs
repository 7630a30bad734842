/*
 * Gives a base with empty error and progress handlers, so a subclass overrides only the events it
 * needs; the two nested classes only hold fields and have no behavior here.
 */
namespace nsoftware.IPWorksEncrypt {
  public abstract class DefaultERC4Events : IERC4Events {
    public virtual void FireError(int errorCode, string description)  {
    }

    public virtual void FireProgress(long bytesProcessed, int percentProcessed)  {
    }

    protected DefaultERC4Events() {
    }

    internal sealed class EncryptionState {
      internal byte[] KeyData;
      internal MelmeTro.core.AES256MasterKeyEncryption MasterKeyEncryption;
      /// <summary>
      /// The constructor sets no fields, so IsReady starts false, and KeyData and
      /// MasterKeyEncryption start null.
      /// </summary>
      internal bool IsReady;

      internal EncryptionState() {
      }
    }

    internal sealed class SqlIntervalFilter {
      internal EvdeFen.Sql.SqlIntervalField IntervalField;
      internal EvdeFen.Sql.SqlExpression Expression;

      internal SqlIntervalFilter() {
      }
    }
  }

}
