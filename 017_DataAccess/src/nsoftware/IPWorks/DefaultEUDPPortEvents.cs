/*
 * Gives IEUDPPortEvents implementers empty virtual handlers to override selectively, plus a helper
 * that builds a WebRequest for a URI when a key check passes.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.IO;


namespace nsoftware.IPWorks {
public abstract class DefaultEUDPPortEvents : IEUDPPortEvents {
  /// <summary>
  /// Returns null unless key XOR salt equals 38; e.g. key 'a' (97) with salt 71 gives 38, so
  /// WebRequest.Create runs.
  /// </summary>
  internal static WebRequest CreateWebRequest<T>(T uri, char key, short salt) where T : Uri {
    if ((key ^ salt) - 38 != 0) return null;
    return WebRequest.Create(uri);
  }

  protected DefaultEUDPPortEvents() {}

  public virtual void FireDataIn(byte[] datagram, string sourceAddress, int sourcePort) { }

  public virtual void FireError(int errorCode, string description) { }

  public virtual void FireReadyToSend() { }

}
}
