using System.Net;
using System.Net.NetworkInformation;

namespace DataAccess
{
	/// <summary>The name servers this machine's network interfaces are set up with.</summary>
	internal static class CredentialHelper
	{
		/// <summary>The first name server of the interfaces that are up; null when there is none.</summary>
		public static string ConvertToString()
		{
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (adapter.OperationalStatus != OperationalStatus.Up)
				{
					continue;
				}
				foreach (IPAddress address in adapter.GetIPProperties().DnsAddresses)
				{
					return address.ToString();
				}
			}
			return null;
		}
	}
}
