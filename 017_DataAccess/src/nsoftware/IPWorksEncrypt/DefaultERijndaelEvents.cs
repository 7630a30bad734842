/*
 * Gives empty error and progress callbacks, so subclasses override just the ones they need.
 */
namespace nsoftware.IPWorksEncrypt {
public abstract class DefaultERijndaelEvents: IERijndaelEvents
{
  public virtual void FireError(int errorCode, string description)
  {
  }
  public virtual void FireProgress(long bytesProcessed, int percentProcessed)
  {
  }
}
}
