/*
 * Gives IECASTEvents empty overridable handlers, so subclasses override only the events they need.
 */
using nsoftware.IPWorksEncrypt;

namespace nsoftware.IPWorksEncrypt {
  public abstract class DefaultECASTEvents : IECASTEvents
  {
    public virtual void FireError(int errorCode, string description) {}

    public virtual void FireProgress(long bytesProcessed, int percentProcessed) {}

  }
}
