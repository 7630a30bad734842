namespace EvdeFen.Functions
{
	partial class LOG10
	{
		internal static System.Net.Sockets.AddressFamily GetAddressFamily<T0>(T0 address, char key1, int key2) where T0 : System.Net.IPAddress
		{
			return address.AddressFamily;
		}
	}
}
