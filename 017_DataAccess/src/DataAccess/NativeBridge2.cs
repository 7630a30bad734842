using System;
using System.Net;

namespace DataAccess
{
	/// <summary>
	/// The system's automatic proxy settings that a connection asks for the proxy of a URL
	/// (BufferedDataStream.TryStart and ResolveEndpoint), read through the framework's system
	/// proxy.
	/// </summary>
	internal static class NativeBridge2
	{
		private static IWebProxy proxy;

		internal static bool Start()
		{
			proxy = WebRequest.GetSystemWebProxy();
			return proxy != null;
		}

		/// <summary>
		/// Sets host and port to the proxy the system names for the URL; a direct connection leaves
		/// them as they are.
		/// </summary>
		internal static void ResolveEndpoint(string address, ref string host, ref int port)
		{
			Uri target = new Uri(address);
			Uri via = (proxy ?? WebRequest.GetSystemWebProxy()).GetProxy(target);
			if (via != null && via != target)
			{
				host = via.Host;
				port = via.Port;
			}
		}
	}
}
