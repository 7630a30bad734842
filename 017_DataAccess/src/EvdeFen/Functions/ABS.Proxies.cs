namespace EvdeFen.Functions
{
	partial class ABS
	{
		internal static bool ContainsKey<T0, T1>(T1 table, T0 key, int key1, int key2) where T0 : class where T1 : System.Collections.Hashtable
		{
			return table.ContainsKey(key);
		}
	}
}
