using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using MelmeTro.core;
using TDS.Core;
namespace DataAccess
{
	internal abstract partial class SocketConnection
	{
		internal static int GetErrorCode<T0>(T0 a, int b, int c) where T0 : ExternalException
		{
			// The exception's own code is returned only when b XOR c equals 49; otherwise c is
			// returned.
			return ((b ^ c) - 49 == 0) ? a.ErrorCode : c;
		}
	}
}
