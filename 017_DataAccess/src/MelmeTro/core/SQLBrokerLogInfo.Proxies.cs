namespace MelmeTro.core
{
	partial class SQLBrokerLogInfo
	{
		internal static System.Globalization.CultureInfo GetInvariantCulture(int key1, int key2)
		{
			return System.Globalization.CultureInfo.InvariantCulture;
		}
	}
}
