/*
 * Applies quality-of-service settings to an IPv4/IPv6 socket pair through NSSystem, and releases
 * the flow handle those calls keep in the caller's reference.
 */
using System;
using Sockets = System.Net.Sockets;
using nsoftware.Sys.Internal.Public;



namespace App.Errors
{
  internal sealed class SocketQos
  {
    public static void UpdateSocketQos(Sockets.Socket xSkt, Sockets.Socket xSktv6, ref IntPtr pQOSFlowId, short iTokenRate, ref Int32 iQOS, Int32 iPriority)
    {
      // When both token rate and priority are zero, NSSystem is not called and the flow handle and
      // iQOS stay as they were.
      bool f = iTokenRate == 0 && iPriority == 0;
      if (!f) {
        NSSystem.UpdateQOS(xSkt, xSktv6, null, ref pQOSFlowId, iTokenRate, ref iQOS, iPriority);
      }
    }
    public static void CloseQosHandle(ref IntPtr pQOSFlowId)
    {
      bool f = pQOSFlowId == IntPtr.Zero;
      if (!f) {
        NSSystem.QOSCloseHandle(pQOSFlowId);
        // Zeroing the handle makes a repeated close do nothing.
        pQOSFlowId = IntPtr.Zero;
      }
    }
  }
}
