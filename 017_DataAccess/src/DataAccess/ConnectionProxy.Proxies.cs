namespace DataAccess
{
	// The proxy of ConnectionProxy (ConnectionProxy.cs, left out of the build) that the number operands,
	// ConnectionSettings and MySqlValueConverter call.
	internal sealed partial class ConnectionProxy
	{
		internal static double ParseNumber<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return double.Parse((string)(object)text);
		}
	}
}
