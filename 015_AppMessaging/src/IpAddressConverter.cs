using System.Net;

namespace App.Messaging
{
	/// <summary>
	/// Turns dotted addresses into IPAddress values and their octets. k and Parse take the text
	/// form (no name lookup), Q gives the octets in network order, GetAnyAddress the IPv4 wildcard.
	/// </summary>
	internal static class IpAddressConverter
	{
		public static IPAddress k(string address)
		{
			IPAddress result;
			if (address == null || !IPAddress.TryParse(address.Trim(), out result))
			{
				throw new IpAddressException("Unknown IP address: " + address);
			}
			return result;
		}

		public static byte[] Q(IPAddress address)
		{
			return address.GetAddressBytes();
		}

		public static IPAddress Parse(string address)
		{
			return k(address);
		}

		public static IPAddress GetAnyAddress()
		{
			return IPAddress.Any;
		}
	}

	/// <summary>An address that can not be read.</summary>
	internal sealed class IpAddressException : System.Exception
	{
		public IpAddressException(string message) : base(message)
		{
		}
	}
}
