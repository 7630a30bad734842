/*
 * Supplies empty handlers for the IETripleDESEvents error and progress events, so subclasses
 * override only those they need.
 */
#pragma warning disable 1591

namespace nsoftware.IPWorksEncrypt {


  public abstract class DefaultETripleDESEvents : IETripleDESEvents {
    public virtual void FireError(int errorCode, string description){ }

    public virtual void FireProgress(long bytesProcessed, int percentProcessed){ }

    protected DefaultETripleDESEvents() : base() { }
  }

}
