using System;
using System.Net;
using System.Net.Sockets;

namespace App.Messaging
{
	/// <summary>
	/// Host and address lookups in the manner of Java's InetAddress: GetByName gives the address of a
	/// literal or a host name (IPv4 first), GetAnyAddress the wildcard address. An unknown host throws
	/// IpAddressException.
	/// </summary>
	internal static class IpAddressConverter
	{
		public static IPAddress GetByName(string host)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address))
			{
				return address;
			}
			try
			{
				IPAddress[] addresses = Dns.GetHostAddresses(host);
				foreach (IPAddress candidate in addresses)
				{
					if (candidate.AddressFamily == AddressFamily.InterNetwork)
					{
						return candidate;
					}
				}
				if (addresses.Length > 0)
				{
					return addresses[0];
				}
			}
			catch (SocketException e)
			{
				throw new IpAddressException(host, e);
			}
			catch (ArgumentException e)
			{
				throw new IpAddressException(host, e);
			}
			throw new IpAddressException(host, null);
		}

		public static IPAddress GetAnyAddress()
		{
			return IPAddress.Any;
		}
	}

	internal sealed class IpAddressException : Exception
	{
		public IpAddressException(string host, Exception inner) : base("Unknown host: " + host, inner)
		{
		}
	}
}
