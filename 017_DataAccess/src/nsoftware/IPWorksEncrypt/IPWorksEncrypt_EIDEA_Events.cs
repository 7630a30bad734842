/*
 * Declares an error-and-progress callback contract and an abstract base whose empty virtual
 * methods ignore both notifications.
 */
namespace nsoftware.IPWorksEncrypt {

  public interface IEIDEAEvents {

    void FireError(int errorCode, string description);
    void FireProgress(long bytesProcessed, int percentProcessed);
  }


  /// <summary>
  /// Subclasses override only the callbacks they need; the rest do nothing.
  /// </summary>
  public abstract class DefaultEIDEAEvents : IEIDEAEvents {

    public virtual void FireError(int errorCode, string description) {
    }
    public virtual void FireProgress(long bytesProcessed, int percentProcessed) {
    }
  }
}
