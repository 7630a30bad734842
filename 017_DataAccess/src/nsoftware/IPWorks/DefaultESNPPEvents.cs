/*
 * Supplies empty default handlers for the ESNPP event callbacks, so subclasses override only what
 * they need, and adds a small batch struct.
 */
namespace nsoftware.IPWorks {
using System.Runtime.InteropServices;
using MelmeTro.core;

public abstract class DefaultESNPPEvents : nsoftware.IPWorks.IESNPPEvents
{
  public virtual void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}

  public virtual void FireError(int errorCode, string description) {}

  public virtual void FirePITrail(int direction, string message) {}

  public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {}

  public virtual void FireSSLStatus(string message) {}

  /// <summary>
  /// Auto layout lets the runtime reorder the fields, so this struct cannot be marshaled to
  /// unmanaged code.
  /// </summary>
  [StructLayout(LayoutKind.Auto)]
  internal struct OperationBatch
  {
    /// <summary>
    /// In a default struct both reference fields are null until assigned.
    /// </summary>
    internal MelmeTro.core.j2cs.JavaArrayList<BatchOperation> Operations;
    internal MemoryTable Rows;
  }
}

}
