using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace App.Messaging
{
	/// <summary>The addresses of this machine's network interfaces.</summary>
	internal static class DeviceEnumerator
	{
		/// <summary>The unicast addresses of the interfaces that are up, IPv6 or IPv4 ones.</summary>
		public static DeviceList GetAddresses(bool ipv6)
		{
			DeviceList addresses = new DeviceList();
			AddressFamily family = ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (adapter.OperationalStatus != OperationalStatus.Up)
				{
					continue;
				}
				foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
				{
					if (address.Address.AddressFamily == family)
					{
						addresses.Add(address.Address);
					}
				}
			}
			return addresses;
		}
	}
}
