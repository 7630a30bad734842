/*
 * Gives the error and progress callbacks of IEBlowfishEvents empty virtual bodies, so subclasses
 * override only those they handle.
 */
namespace nsoftware.IPWorksEncrypt {
using System.Security.Permissions;


public abstract class DefaultEBlowfishEvents : IEBlowfishEvents {
  public virtual void FireError(int errorCode, string description) { }
  public virtual void FireProgress(long bytesProcessed, int percentProcessed) { }
  protected DefaultEBlowfishEvents(){
  }
}

} //end of namespace
