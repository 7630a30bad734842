using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace DataAccess
{
	/// <summary>
	/// The socket state SocketChannel2 keeps (ShellEventRelay itself is left out of the build, see README).
	/// </summary>
	internal sealed partial class ShellEventRelay
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ConnectionContext
		{
			internal int RetryCount;

			internal string Label;

			internal int TimeoutMs;

			internal int Port;

			internal bool IsClosed;

			internal bool IsBusy;

			internal bool IsSecure;

			internal AsyncCallback Callback;

			internal WaitCallback Waiter;

			internal AddressFamily Family;

			internal IntPtr Handle;

			internal int HandleCount;
		}
	}
}
