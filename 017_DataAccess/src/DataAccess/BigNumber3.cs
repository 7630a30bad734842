namespace DataAccess
{
	internal static class BigNumber3
	{
		internal static object LookupValue<T0, T1>(T0 table, T1 key, int key1, int key2) where T0 : System.Collections.Hashtable where T1 : class
		{
			return table[key];
		}

		internal static void SetThreadCulture<T0, T1>(T1 thread, T0 culture, int key1, int key2) where T0 : System.Globalization.CultureInfo where T1 : class
		{
			if ((key1 ^ key2) == 124)
			{
				((System.Threading.Thread)(object)thread).CurrentUICulture = culture;
				return;
			}
			((System.Threading.Thread)(object)thread).CurrentCulture = culture;
		}
	}
}
