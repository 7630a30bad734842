/*
 * Hands QoS settings for a socket pair to native calls, passing the handle and flow id by ref so
 * they can be updated, and later closes that handle.
 */
namespace App.ConnectionSettings
{
   using System;
   using System.Net.Sockets;
   using nsoftware.Sys.Internal.Public;

    internal sealed class SocketQosHelper
    {
		public static void UpdateQos(Socket localSocket, Socket remoteSocket, ref IntPtr qosHandle, short trafficType, ref int flowId, int flags)
		{
		  // Zero traffic type and zero flags skip the call, leaving both ref values unchanged.
		  if ( trafficType != 0 || flags != 0 )
			nsoftware.Sys.Internal.Public.NSSystem.UpdateQOS(localSocket, remoteSocket, null, ref qosHandle, trafficType, ref flowId, flags);
		}

		public static void ReleaseQosHandle(ref IntPtr qosHandle)
		{
		  // Zeroing after closing makes later releases do nothing.
		  if ( qosHandle != IntPtr.Zero )
		  { nsoftware.Sys.Internal.Public.NSSystem.QOSCloseHandle(qosHandle); qosHandle = IntPtr.Zero; }
		}

    }
}
