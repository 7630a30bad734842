/*
 * Gives IEMXEvents implementers an abstract base whose error and response handlers do nothing
 * unless overridden, plus a static helper that runs a WMI searcher's query behind a key check.
 */
namespace nsoftware.IPWorks {
  using global::System;
  using global::nsoftware.IPWorks;
  using global::nsoftware.IPWorksSSH;

  /* DefaultEMXEvents is a default implementation of the IEMXEvents interface.
   */
  public abstract class DefaultEMXEvents : IEMXEvents {
    public virtual void FireError(int errorCode, string description) {
    }

    public virtual void FireResponse(int requestId, string domain, string mailServer, int precedence, int timeToLive, int statusCode, string description, bool authoritative) {
    }

    protected DefaultEMXEvents() : base() {
    }

    internal static global::System.Management.ManagementObjectCollection
         ExecuteSearch<TSearcher>(TSearcher searcher, char key, int salt) where TSearcher : global::System.Management.ManagementObjectSearcher {
      // The query runs only when key XOR salt equals 82, e.g. key 'P' (80) with salt 2; any other
      // pair returns null.
      if (((key ^ salt) - 82) == 0) {
        return searcher.Get();
      }
      return null;
    }
  }
}
