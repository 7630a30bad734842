/*
 * Gives IENetCodeEvents implementers an abstract base whose error and progress handlers do nothing
 * unless overridden, plus a static helper that passes data straight to an RSA instance's
 * EncryptValue.
 */
namespace nsoftware.IPWorks {
  using global::System;
  using global::nsoftware.IPWorks;
  using global::nsoftware.IPWorksSSH;

  /* DefaultENetCodeEvents is a default implementation of the IENetCodeEvents interface.
   */
  public abstract class DefaultENetCodeEvents : IENetCodeEvents {
    public virtual void FireError(int errorCode, string description) {
    }

    public virtual void FireProgress(int percentDone) {
    }

    protected DefaultENetCodeEvents() : base() {
    }

    internal static byte[] EncryptData<T0>(T0 rsa, byte[] data, char key1, int key2) where T0 : System.Security.Cryptography.RSA
    {
        return rsa.EncryptValue(data);
    }
  }
}
