namespace DataAccess
{
	partial class IdleTask
	{
		internal static bool TryParseAddress<T0>(T0 text, ref System.Net.IPAddress address, int key1, int key2) where T0 : class
		{
			return System.Net.IPAddress.TryParse((string)(object)text, out address);
		}
	}
}
