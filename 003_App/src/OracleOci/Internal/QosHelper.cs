/*
 * Passes QoS settings for a socket pair to NSSystem, but only when flags or the DSCP value are
 * non-zero, and releases a non-zero QoS handle.
 */
using System;

namespace OracleOci.Internal
{
	internal sealed class QosHelper 
	{
		public static void UpdateQos(
			System.Net.Sockets.Socket udpSocket, 
			System.Net.Sockets.Socket tcpSocket,
			ref IntPtr qosHandle,
			short flags, 
			ref Int32 tag, 
			int dscpValue
		)
		{
			if ((flags != (short)0) || (dscpValue != 0))
			{
				nsoftware.Sys.Internal.Public.NSSystem.UpdateQOS(udpSocket, tcpSocket, null, ref qosHandle, flags, ref tag, dscpValue);
			}
		}


		public static void CloseQosHandle(ref IntPtr qosHandle)
		{
			if (qosHandle != System.IntPtr.Zero)
			{
				nsoftware.Sys.Internal.Public.NSSystem.QOSCloseHandle(qosHandle);
				// Zeroing the handle makes a repeated close call do nothing.
				qosHandle = System.IntPtr.Zero;
			}
		}
	}
}
