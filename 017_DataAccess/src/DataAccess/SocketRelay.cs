/*
 * Forwards a source and target socket pair, a native handle and a transfer count to
 * NativeMethods2.ApplySocketQos when flags or options are nonzero, and later closes that handle.
 */
#pragma warning disable
using System;
using System.Net.Sockets;
namespace DataAccess
{
    internal sealed class SocketRelay
    {
        public static void RelayData(Socket source, Socket target, ref IntPtr handle, short flags, ref int transferred, int options)
        {
            // When flags and options are both zero, nothing is called and handle and transferred
            // stay unchanged.
            if (!(flags == 0 && options == 0))
            {
                NativeMethods2.ApplySocketQos(source, target, null, ref handle, flags, ref transferred, options);
            }
        }

        public static void CloseHandle(ref IntPtr handle)
        {
            if (ScriptBuilder.HandlesDiffer(handle, IntPtr.Zero, 626, 'ȓ'))
            {
                NativeMethods2.CloseQosHandle(handle);
                // Resetting through ref clears the caller's own variable after CloseQosHandle.
                handle = IntPtr.Zero;
            }
        }
    }
}
