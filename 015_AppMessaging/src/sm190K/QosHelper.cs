/*
 * Applies quality-of-service settings to a socket and its peer through NSSystem, skipping the call
 * when both priority and traffic type are zero, and closes a held QOS handle.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Net.Sockets;

namespace sm190K
{
	internal sealed class QosHelper
	{
		public static void UpdateQos(Socket socket, Socket peerSocket, ref IntPtr qosHandle, short priority, ref int flowId, int trafficType)
		{
			bool hasSettings = priority != 0 || trafficType != 0;
			if (hasSettings)
			{
				NSSystem.UpdateQOS(socket, peerSocket, null, ref qosHandle, priority, ref flowId, trafficType);
			}
		}

		public static void CloseQosHandle(ref IntPtr qosHandle)
		{
			bool isOpen = qosHandle != IntPtr.Zero;
			if (isOpen)
			{
				NSSystem.QOSCloseHandle(qosHandle);
				// Zeroing the caller's handle makes a repeated close call a no-op.
				qosHandle = IntPtr.Zero;
			}
		}
	}
}
